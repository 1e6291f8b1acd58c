// Stand-in for geometry3Sharp (g3): a triangle in space.
namespace g3
{
    public struct Triangle3d
    {
        public Vector3d V0, V1, V2;

        public Triangle3d(Vector3d v0, Vector3d v1, Vector3d v2) { V0 = v0; V1 = v1; V2 = v2; }

        /// <summary>Unit normal of the counter-clockwise winding V0, V1, V2.</summary>
        public Vector3d Normal => Vector3d.Cross(V1 - V0, V2 - V0).Normalized;
    }
}
