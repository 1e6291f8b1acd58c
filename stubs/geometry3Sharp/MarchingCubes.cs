// Stand-in for geometry3Sharp (g3): the zero surface of a field over a box, by marching tetrahedra (six a cube),
// with triangles facing the positive (outside) side.
using System;
using System.Collections.Generic;

namespace g3
{
    public class MarchingCubes
    {
        public ImplicitFunction3d Implicit;
        public AxisAlignedBox3d Bounds;
        public double CubeSize = 0.1;
        public DMesh3 Mesh;

        static readonly int[,] Tets = { { 0, 5, 1, 6 }, { 0, 1, 2, 6 }, { 0, 2, 3, 6 }, { 0, 3, 7, 6 }, { 0, 7, 4, 6 }, { 0, 4, 5, 6 } };
        static readonly int[,] Corners = { { 0, 0, 0 }, { 1, 0, 0 }, { 1, 1, 0 }, { 0, 1, 0 }, { 0, 0, 1 }, { 1, 0, 1 }, { 1, 1, 1 }, { 0, 1, 1 } };

        int ni, nj;
        double[] values;
        Dictionary<long, int> edgeVertices;

        public void Generate()
        {
            Mesh = new DMesh3(false);
            edgeVertices = new Dictionary<long, int>();
            Vector3d size = Bounds.Diagonal;
            ni = Math.Max(1, (int)Math.Ceiling(size.x / CubeSize)) + 1;
            nj = Math.Max(1, (int)Math.Ceiling(size.y / CubeSize)) + 1;
            int nk = Math.Max(1, (int)Math.Ceiling(size.z / CubeSize)) + 1;
            values = new double[ni * nj * nk];
            for (int g = 0; g < values.Length; g++)
            {
                Vector3d p = Position(g);
                values[g] = Implicit.Value(ref p);
            }
            var tet = new int[4];
            for (int k = 0; k + 1 < nk; k++)
                for (int j = 0; j + 1 < nj; j++)
                    for (int i = 0; i + 1 < ni; i++)
                        for (int t = 0; t < 6; t++)
                        {
                            for (int c = 0; c < 4; c++)
                            {
                                int corner = Tets[t, c];
                                tet[c] = ((k + Corners[corner, 2]) * nj + j + Corners[corner, 1]) * ni + i + Corners[corner, 0];
                            }
                            Polygonise(tet);
                        }
        }

        Vector3d Position(int g) => Bounds.Min + new Vector3d(g % ni, g / ni % nj, g / (ni * nj)) * CubeSize;

        void Polygonise(int[] tet)
        {
            var inside = new List<int>();
            var outside = new List<int>();
            // The split is always at zero in this stub; g3's MarchingCubes has an IsoValue field
            // for extracting another level.
            foreach (int g in tet) (values[g] < 0 ? inside : outside).Add(g);
            if (inside.Count == 0 || outside.Count == 0) return;
            Vector3d dir = Vector3d.Zero;
            foreach (int g in outside) dir += Position(g) / outside.Count;
            foreach (int g in inside) dir -= Position(g) / inside.Count;
            if (inside.Count == 2)
            {
                int q0 = EdgeVertex(inside[0], outside[0]), q1 = EdgeVertex(inside[0], outside[1]);
                int q2 = EdgeVertex(inside[1], outside[1]), q3 = EdgeVertex(inside[1], outside[0]);
                AddTriangle(q0, q1, q2, dir);
                AddTriangle(q0, q2, q3, dir);
                return;
            }
            List<int> lone = inside.Count == 1 ? inside : outside, rest = inside.Count == 1 ? outside : inside;
            AddTriangle(EdgeVertex(lone[0], rest[0]), EdgeVertex(lone[0], rest[1]), EdgeVertex(lone[0], rest[2]), dir);
        }

        int EdgeVertex(int ga, int gb)
        {
            long key = (long)Math.Min(ga, gb) * values.Length + Math.Max(ga, gb);
            if (!edgeVertices.TryGetValue(key, out int vid))
            {
                double t = values[ga] / (values[ga] - values[gb]);
                Vector3d pa = Position(ga);
                edgeVertices[key] = vid = Mesh.AppendVertex(pa + (Position(gb) - pa) * t);
            }
            return vid;
        }

        void AddTriangle(int a, int b, int c, Vector3d dir)
        {
            Vector3d pa = Mesh.GetVertex(a);
            if (Vector3d.Cross(Mesh.GetVertex(b) - pa, Mesh.GetVertex(c) - pa).Dot(dir) < 0) Mesh.AppendTriangle(a, c, b);
            else Mesh.AppendTriangle(a, b, c);
        }
    }
}
