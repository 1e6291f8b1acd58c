using System.Windows.Media.Media3D;
using HelixToolkit.Wpf.SharpDX;

namespace Ralvirix.Environment.HelixExtensions;

/// <summary>
/// A version of the TransformManipulator3D that does more or less what you'd expect:
/// It has a simple Move(Transform3D)-Method that allows you to move the manipulator to a given location.
/// </summary>
public class TransformManipulator3DThatMakesSense : TransformManipulator3D
{
    public void Move(Transform3D to)
    {
        // The target is detached before the transform is set and attached again afterwards, so the
        // manipulator picks up the new position instead of keeping its old offset.
        if (Target == null) return;
        var previous = Target;
        Target = null;
        previous.Transform = to;
        Target = previous;
    }
}
