using HelixToolkit.Wpf.SharpDX;

namespace Ralvirix.Environment.HelixExtensions;

/// <summary>
/// Manipulates its target in the target's own frame. It takes its placement from the target whenever the target
/// is set; dragging its handles needs a renderer's mouse input.
/// </summary>
public class LocalTransformManipulator3D : Element3D
{
    private Element3D _Target;
    public Element3D Target
    {
        get => _Target;
        set
        {
            _Target = value;
            if (value != null) Transform = value.Transform;
        }
    }

    public bool EnableScaling { get; set; } = true;
}
