// Stand-in for geometry3Sharp (g3): scalar fields in space (negative inside), bounded ones, and an offset field.
namespace g3
{
    public interface ImplicitFunction3d
    {
        double Value(ref Vector3d pt);
    }

    public interface BoundedImplicitFunction3d : ImplicitFunction3d
    {
        AxisAlignedBox3d Bounds();
    }

    /// <summary>The field A moved outward by Offset.</summary>
    public class ImplicitOffset3d : BoundedImplicitFunction3d
    {
        public BoundedImplicitFunction3d A;
        public double Offset;

        public double Value(ref Vector3d pt) => A.Value(ref pt) - Offset;

        public AxisAlignedBox3d Bounds() => A.Bounds().Expanded(Offset);
    }
}
