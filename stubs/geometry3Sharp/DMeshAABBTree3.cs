// Stand-in for geometry3Sharp (g3): nearest-triangle and nearest-vertex queries on a mesh, by brute force.
namespace g3
{
    public interface ISpatial
    {
        int FindNearestTriangle(Vector3d p, double fMaxDist = double.MaxValue);
    }

    public class DMeshAABBTree3 : ISpatial
    {
        public DMeshAABBTree3(DMesh3 mesh, bool autoBuild = false) { Mesh = mesh; }

        public DMesh3 Mesh { get; }

        /// <summary>The triangle closest to p within fMaxDist, or InvalidID.</summary>
        public int FindNearestTriangle(Vector3d p, double fMaxDist = double.MaxValue)
        {
            int best = DMesh3.InvalidID;
            double bestD = fMaxDist * fMaxDist;
            foreach (int tid in Mesh.TriangleIndices())
            {
                Triangle3d t = Mesh.GetTriangle3d(tid);
                double d = (DistPoint3Triangle3.Closest(p, t.V0, t.V1, t.V2) - p).LengthSquared;
                if (d < bestD) { bestD = d; best = tid; }
            }
            return best;
        }

        /// <summary>The vertex closest to p within fMaxDist, or InvalidID.</summary>
        public int FindNearestVertex(Vector3d p, double fMaxDist = double.MaxValue)
        {
            int best = DMesh3.InvalidID;
            double bestD = fMaxDist * fMaxDist;
            foreach (int vid in Mesh.VertexIndices())
            {
                double d = (Mesh.GetVertex(vid) - p).LengthSquared;
                if (d < bestD) { bestD = d; best = vid; }
            }
            return best;
        }
    }
}
