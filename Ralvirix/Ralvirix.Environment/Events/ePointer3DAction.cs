/*
 * Lists four kinds of 3D pointer interaction: hover, press, move and release.
 */
using System;
using HelixToolkit.Wpf.SharpDX;
using Geometry3D = System.Windows.Media.Media3D.Geometry3D;

namespace Ralvirix.Environment.Events {
    public enum ePointer3DAction { HOVER, PRESS, MOVE, RELEASE };
}
