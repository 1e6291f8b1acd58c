// Stand-in for geometry3Sharp (g3): per-vertex normals of a DMesh3, averaged over each vertex's one-ring.
namespace g3
{
    public class MeshNormals
    {
        public enum NormalsTypes
        {
            Vertex_OneRingFaceAverage_AreaWeighted
        }

        readonly DMesh3 Mesh;
        public DVector<Vector3d> Normals;

        public MeshNormals(DMesh3 mesh, NormalsTypes eType = NormalsTypes.Vertex_OneRingFaceAverage_AreaWeighted)
        {
            Mesh = mesh;
        }

        /// <summary>Fills Normals, by vertex id: the sum of the adjacent triangles' normals, each weighted by its area
        /// (the unnormalised cross product is twice the area), then normalised.</summary>
        public void Compute()
        {
            Normals = new DVector<Vector3d>();
            for (int i = 0; i < Mesh.MaxVertexID; i++) Normals.Add(new Vector3d(0, 0, 0));
            foreach (int tid in Mesh.TriangleIndices())
            {
                Index3i t = Mesh.GetTriangle(tid);
                Vector3d a = Mesh.GetVertex(t.a), b = Mesh.GetVertex(t.b), c = Mesh.GetVertex(t.c);
                double ux = b.x - a.x, uy = b.y - a.y, uz = b.z - a.z, vx = c.x - a.x, vy = c.y - a.y, vz = c.z - a.z;
                var n = new Vector3d(uy * vz - uz * vy, uz * vx - ux * vz, ux * vy - uy * vx);
                for (int j = 0; j < 3; j++)
                {
                    Vector3d s = Normals[t[j]];
                    Normals[t[j]] = new Vector3d(s.x + n.x, s.y + n.y, s.z + n.z);
                }
            }
            for (int i = 0; i < Mesh.MaxVertexID; i++)
            {
                Vector3d s = Normals[i];
                double len = System.Math.Sqrt(s.x * s.x + s.y * s.y + s.z * s.z);
                if (len > 0) Normals[i] = new Vector3d(s.x / len, s.y / len, s.z / len);
            }
        }
    }
}
