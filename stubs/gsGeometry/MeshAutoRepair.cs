// Stand-in for gsGeometry's MeshAutoRepair: a plain repair that welds vertices closer than RepairTolerance and drops
// degenerate triangles. ErosionIterations and RemoveMode are kept but not acted on.
using System;
using System.Collections.Generic;
using System.Linq;
using g3;

namespace gs
{
    public class MeshAutoRepair
    {
        // the three modes of removing parts; the stand-in removes none
        public enum RemoveModes
        {
            Mode0 = 0,
            Mode1 = 1,
            Mode2 = 2,
        }

        public double RepairTolerance = 1e-6;
        public double MinEdgeLengthTol = 1e-4;
        public int ErosionIterations = 5;
        public RemoveModes RemoveMode = RemoveModes.Mode0;

        readonly DMesh3 Mesh;

        public MeshAutoRepair(DMesh3 mesh)
        {
            Mesh = mesh;
        }

        /// <summary>Repairs the mesh in place: each vertex within RepairTolerance of an earlier one is replaced by it,
        /// and a triangle is dropped when two of its corners become one or its height is within RepairTolerance.
        /// The triangles are then rebuilt with their groups, on new vertex ids.</summary>
        public bool Apply()
        {
            double tol = RepairTolerance;
            var cells = new Dictionary<(double, double, double), List<int>>();
            var weld = new Dictionary<int, int>();
            foreach (int vid in Mesh.VertexIndices())
            {
                Vector3d v = Mesh.GetVertex(vid);
                var cell = (Math.Floor(v.x / tol), Math.Floor(v.y / tol), Math.Floor(v.z / tol));
                int found = DMesh3.InvalidID;
                for (int i = -1; i <= 1; i++)
                    for (int j = -1; j <= 1; j++)
                        for (int k = -1; k <= 1; k++)
                            if (cells.TryGetValue((cell.Item1 + i, cell.Item2 + j, cell.Item3 + k), out List<int> near))
                                foreach (int u in near)
                                    if (found < 0 && Distance(Mesh.GetVertex(u), v) <= tol) found = u;
                weld[vid] = found >= 0 ? found : vid;
                if (found < 0)
                {
                    if (!cells.ContainsKey(cell)) cells[cell] = new List<int>();
                    cells[cell].Add(vid);
                }
            }

            var kept = new List<(Index3i, int)>();
            var infos = new Dictionary<int, NewVertexInfo>();
            foreach (int tid in Mesh.TriangleIndices().ToList())
            {
                Index3i t = Mesh.GetTriangle(tid);
                t = new Index3i(weld[t.a], weld[t.b], weld[t.c]);
                if (t.a == t.b || t.b == t.c || t.c == t.a || Flat(t)) continue;
                kept.Add((t, Mesh.GetTriangleGroup(tid)));
                for (int j = 0; j < 3; j++) infos[t[j]] = Info(t[j]);
            }
            foreach (int tid in Mesh.TriangleIndices().ToList())
                Mesh.RemoveTriangle(tid, true, false);

            var ids = new Dictionary<int, int>();
            foreach (var (t, gid) in kept)
            {
                for (int j = 0; j < 3; j++)
                    if (!ids.ContainsKey(t[j])) ids[t[j]] = Mesh.AppendVertex(infos[t[j]]);
                Mesh.AppendTriangle(new Index3i(ids[t.a], ids[t.b], ids[t.c]), gid);
            }
            return true;
        }

        NewVertexInfo Info(int vid) => new NewVertexInfo(Mesh.GetVertex(vid), Mesh.GetVertexNormal(vid), Mesh.GetVertexColor(vid))
            { bHaveN = Mesh.HasVertexNormals, bHaveC = Mesh.HasVertexColors };

        static double Distance(Vector3d a, Vector3d b) =>
            Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));

        // twice the area over the longest edge is the smallest height
        bool Flat(Index3i t)
        {
            Vector3d a = Mesh.GetVertex(t.a), b = Mesh.GetVertex(t.b), c = Mesh.GetVertex(t.c);
            double ux = b.x - a.x, uy = b.y - a.y, uz = b.z - a.z, vx = c.x - a.x, vy = c.y - a.y, vz = c.z - a.z;
            double cross = Math.Sqrt(Math.Pow(uy * vz - uz * vy, 2) + Math.Pow(uz * vx - ux * vz, 2) + Math.Pow(ux * vy - uy * vx, 2));
            double longest = Math.Max(Distance(a, b), Math.Max(Distance(b, c), Distance(c, a)));
            return cross <= RepairTolerance * longest;
        }
    }
}
