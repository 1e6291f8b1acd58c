// Stand-in for geometry3Sharp (g3): the distance from a point to a triangle and the closest point on it.

namespace g3
{
    public class DistPoint3Triangle3
    {
        public Vector3d Point;
        public Triangle3d Triangle;
        public Vector3d TriangleClosest;
        public double DistanceSquared;

        public DistPoint3Triangle3(Vector3d point, Triangle3d triangle) { Point = point; Triangle = triangle; }

        public DistPoint3Triangle3 Compute()
        {
            TriangleClosest = Closest(Point, Triangle.V0, Triangle.V1, Triangle.V2);
            // Only TriangleClosest and DistanceSquared are set here; g3's Compute also fills the
            // barycentric coordinates of the closest point (TriangleBaryCoords).
            DistanceSquared = (TriangleClosest - Point).LengthSquared;
            return this;
        }

        /// <summary>Closest point on triangle abc, found by the Voronoi region of p (vertex, edge or face).</summary>
        internal static Vector3d Closest(Vector3d p, Vector3d a, Vector3d b, Vector3d c)
        {
            Vector3d ab = b - a, ac = c - a, ap = p - a, bp = p - b, cp = p - c;
            double d1 = ab.Dot(ap), d2 = ac.Dot(ap), d3 = ab.Dot(bp), d4 = ac.Dot(bp), d5 = ab.Dot(cp), d6 = ac.Dot(cp);
            if (d1 <= 0 && d2 <= 0) return a;
            if (d3 >= 0 && d4 <= d3) return b;
            if (d6 >= 0 && d5 <= d6) return c;
            double vc = d1 * d4 - d3 * d2, vb = d5 * d2 - d1 * d6, va = d3 * d6 - d5 * d4;
            if (vc <= 0 && d1 >= 0 && d3 <= 0) return a + ab * (d1 / (d1 - d3));
            if (vb <= 0 && d2 >= 0 && d6 <= 0) return a + ac * (d2 / (d2 - d6));
            if (va <= 0 && d4 - d3 >= 0 && d5 - d6 >= 0) return b + (c - b) * ((d4 - d3) / (d4 - d3 + d5 - d6));
            double den = va + vb + vc;
            return den == 0 ? a : a + ab * (vb / den) + ac * (vc / den);
        }
    }

    public static class MeshQueries
    {
        public static DistPoint3Triangle3 TriangleDistance(DMesh3 mesh, int ti, Vector3d point) =>
            new DistPoint3Triangle3(point, mesh.GetTriangle3d(ti)).Compute();
    }
}
