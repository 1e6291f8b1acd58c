/*
 * Defines the payload and Prism event for pointer actions in the 3D viewport. Pointer3DEventArgs
 * wraps a Helix mouse hit and derives the hit scene node and a surface sample from it. It also
 * carries viewport access and the mutable Radius and HitMeshChanged values, which can be set after
 * the args are built.
 */
using System;
using HelixToolkit.SharpDX.Core.Model.Scene;
using HelixToolkit.Wpf.SharpDX;
using Prism.Events;
using Ralvirix.Environment.HelixExtensions;

namespace Ralvirix.Environment.Events;

public class Pointer3DEventArgs
{
    public Pointer3DEventArgs(ePointer3DAction action, Mouse3DEventArgs hit,
        IViewportAccess viewportContentAccess)
    {
        Action = action;
        HitData = hit;
        ViewportAccess = viewportContentAccess;
        // SurfaceSample is filled only when there is a hit test result and the hit model is a
        // SceneNode; otherwise it stays null.
        if (HitSomething && HitSceneNode!=null)
            SurfaceSample = new()
            {
                Position = hit.HitTestResult.PointHit,
                Normal = hit.HitTestResult.NormalAtHit,
            };
    }

    public ePointer3DAction Action { get; }

    [Obsolete("we handle the mouse manually now. add important data as new properties")]
    public Mouse3DEventArgs HitData { get; }
    /// <summary>
    /// The as cast gives null when the hit model is not a SceneNode.
    /// </summary>
    public SceneNode HitSceneNode => HitData?.HitTestResult?.ModelHit as SceneNode;
    public SurfaceSample SurfaceSample { get; }
    public IViewportAccess ViewportAccess { get; }
    public float Radius { get; set; }

    public bool HitMeshChanged { get; set; }
    /// <summary>
    /// false if no hit was in the viewport
    /// </summary>
    public bool HitSomething => HitData?.HitTestResult!=null;
}

public class Pointer3DEvent : PubSubEvent<Pointer3DEventArgs>
{

}
