// Plain stand-in for g3's constraint helpers: the Reducer stand-in moves no edge, so nothing needs fixing.
namespace g3
{
    public static class MeshConstraintUtil
    {
        public static void FixAllBoundaryEdges(MeshConstraints constraints, DMesh3 mesh) { }
    }
}
