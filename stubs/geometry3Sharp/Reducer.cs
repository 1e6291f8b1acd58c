// Plain stand-in for g3's mesh reducer: it takes the constraints but leaves the mesh as it is (no simplification).
namespace g3
{
    public class Reducer
    {
        public Reducer(DMesh3 mesh) { }

        public bool PreserveBoundaryShape { get; set; }

        public MeshConstraints Constraints { get; private set; }

        public void SetExternalConstraints(MeshConstraints constraints) { Constraints = constraints; }

        public void ReduceToTriangleCount(int count) { }
    }
}
