// Stand-in for HelixToolkit.Wpf.SharpDX: the transform manipulator, with the members its callers use and no handles drawn.
namespace HelixToolkit.Wpf.SharpDX
{
    /// <summary>
    /// Manipulates its target in the target's own frame. It takes its placement from the target whenever the target
    /// is set; dragging its handles needs a renderer's mouse input.
    /// </summary>
    public class TransformManipulator3D : Element3D
    {
        private Element3D _target;
        public Element3D Target
        {
            get => _target;
            set
            {
                _target = value;
                if (value != null) Transform = value.Transform;
            }
        }

        public bool EnableScaling { get; set; } = true;
    }
}
