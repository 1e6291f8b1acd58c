/*
 * Exposes a Helix SharpDX viewport, its scene group and a WPF Canvas, along with set-only switches
 * for projection, axes and pointer visibility, and events for camera rotation and rendering.
 */
using System;
using System.Windows.Controls;
using HelixToolkit.Wpf.SharpDX;

namespace Ralvirix.Environment.HelixExtensions {
    public interface IViewportAccess {
        Viewport3DX TheViewport { get; }
        SceneNodeGroupModel3D TheScene { get; }
        Canvas TheCanvas { get; }
        bool OrthographicProjection { set; }
        bool AxesKnown { set; }
        float AutoOperationZoomFactor { get; set; }
        event Action CameraRotationPerformed;
        event Action Rendered;
        bool PointerVisible { set; }
        bool AutoCam { get; set; }
    }
}
