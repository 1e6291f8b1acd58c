// Stand-in for geometry3Sharp (g3): a signed distance grid around a closed mesh, computed by brute force over every
// grid point (both inside modes use the winding number; the narrow band is not narrowed).
using System;

namespace g3
{
    public class MeshSignedDistanceGrid
    {
        public enum InsideModes { CrossingCount = 0, ParityCount = 1 }

        public enum ComputeModes { FullGrid = 0, NarrowBandOnly = 1 }

        public DMesh3 Mesh;
        public double CellSize;
        public ComputeModes ComputeMode = ComputeModes.NarrowBandOnly;
        public InsideModes InsideMode = InsideModes.ParityCount;
        public int ExactBandWidth = 2;
        public Vector3d GridOrigin;
        public int Ni, Nj, Nk;
        double[] grid;

        public MeshSignedDistanceGrid(DMesh3 mesh, double cellSize, DMeshAABBTree3 spatial = null) { Mesh = mesh; CellSize = cellSize; }

        /// <summary>
        /// Gives doubles here, while g3's indexer returns floats from its float grid.
        /// </summary>
        public double this[int i, int j, int k] => grid[(k * Nj + j) * Ni + i];

        public void Compute()
        {
            AxisAlignedBox3d box = Mesh.CachedBounds.Expanded(ExactBandWidth * CellSize);
            GridOrigin = box.Min;
            Ni = (int)Math.Ceiling(box.Diagonal.x / CellSize) + 1;
            Nj = (int)Math.Ceiling(box.Diagonal.y / CellSize) + 1;
            Nk = (int)Math.Ceiling(box.Diagonal.z / CellSize) + 1;
            grid = new double[Ni * Nj * Nk];
            var tris = new Triangle3d[Mesh.TriangleCount];
            int n = 0;
            foreach (int tid in Mesh.TriangleIndices()) tris[n++] = Mesh.GetTriangle3d(tid);
            for (int k = 0; k < Nk; k++)
                for (int j = 0; j < Nj; j++)
                    for (int i = 0; i < Ni; i++)
                    {
                        Vector3d p = GridOrigin + new Vector3d(i, j, k) * CellSize;
                        double d2 = double.MaxValue, winding = 0;
                        foreach (Triangle3d t in tris)
                        {
                            d2 = Math.Min(d2, (DistPoint3Triangle3.Closest(p, t.V0, t.V1, t.V2) - p).LengthSquared);
                            winding += SolidAngle(t.V0 - p, t.V1 - p, t.V2 - p);
                        }
                        grid[(k * Nj + j) * Ni + i] = Math.Sqrt(d2) * (winding > 2 * Math.PI ? -1 : 1);
                    }
        }

        /// <summary>The signed solid angle that triangle abc (relative to the point) covers.</summary>
        static double SolidAngle(Vector3d a, Vector3d b, Vector3d c)
        {
            double la = a.Length, lb = b.Length, lc = c.Length;
            return 2 * Math.Atan2(a.Dot(b.Cross(c)), la * lb * lc + a.Dot(b) * lc + b.Dot(c) * la + c.Dot(a) * lb);
        }
    }

    /// <summary>Samples a computed distance grid trilinearly; outside the grid it is Outside.</summary>
    public class DenseGridTrilinearImplicit : BoundedImplicitFunction3d
    {
        public MeshSignedDistanceGrid Grid;
        public double Outside = 1e6;

        public DenseGridTrilinearImplicit(MeshSignedDistanceGrid grid) { Grid = grid; }

        public AxisAlignedBox3d Bounds() => new AxisAlignedBox3d(Grid.GridOrigin,
            Grid.GridOrigin + new Vector3d(Grid.Ni - 1, Grid.Nj - 1, Grid.Nk - 1) * Grid.CellSize);

        public double Value(ref Vector3d pt)
        {
            Vector3d f = (pt - Grid.GridOrigin) / Grid.CellSize;
            int[] n = { Grid.Ni, Grid.Nj, Grid.Nk }, c = new int[3];
            double[] t = new double[3];
            for (int a = 0; a < 3; a++)
            {
                if (f[a] < 0 || f[a] > n[a] - 1) return Outside;
                c[a] = Math.Min((int)f[a], Math.Max(n[a] - 2, 0));
                t[a] = f[a] - c[a];
            }
            double v = 0;
            for (int corner = 0; corner < 8; corner++)
            {
                int di = corner & 1, dj = (corner >> 1) & 1, dk = corner >> 2;
                double w = (di == 1 ? t[0] : 1 - t[0]) * (dj == 1 ? t[1] : 1 - t[1]) * (dk == 1 ? t[2] : 1 - t[2]);
                if (w != 0) v += w * Grid[c[0] + di, c[1] + dj, c[2] + dk];
            }
            return v;
        }
    }
}
