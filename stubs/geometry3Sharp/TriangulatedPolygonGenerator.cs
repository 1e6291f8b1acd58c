// Stand-in for geometry3Sharp (g3): a polygon with holes triangulated in the xy plane (facing +z), by joining each
// hole to the outline with a bridge and clipping ears.
using System.Collections.Generic;
using System.Linq;

namespace g3
{
    public class TriangulatedPolygonGenerator : MeshGenerator
    {
        /// <summary>
        /// Unlike g3's generator, this one has no FixedNormal setting, and every triangle is added
        /// with +z.
        /// </summary>
        public GeneralPolygon2d Polygon;

        public override MeshGenerator Generate()
        {
            Reset();
            var points = new List<Vector2d>();
            List<int> Add(Polygon2d p, bool ccw)
            {
                var ids = Enumerable.Range(points.Count, p.VertexCount).ToList();
                points.AddRange(p.Vertices);
                if (p.IsClockwise == ccw) ids.Reverse();
                return ids;
            }
            List<int> ring = Add(Polygon.Outer, true);
            List<List<int>> holes = Polygon.Holes.Where(h => h.VertexCount >= 3).Select(h => Add(h, false)).ToList();
            holes.Sort((a, b) => a.Max(i => points[i].x).CompareTo(b.Max(i => points[i].x)));
            for (int h = holes.Count - 1; h >= 0; h--)
            {
                List<int> hole = holes[h];
                int start = hole.IndexOf(hole.OrderBy(i => -points[i].x).First());
                Vector2d p = points[hole[start]];
                var edges = new List<(int, int)>();
                foreach (List<int> loop in holes.Take(h + 1).Append(ring))
                    edges.AddRange(loop.Select((v, i) => (v, loop[(i + 1) % loop.Count])));
                int at = Enumerable.Range(0, ring.Count).OrderBy(i => (points[ring[i]] - p).LengthSquared)
                    .FirstOrDefault(i => !edges.Any(e => Crosses(p, points[ring[i]], points[e.Item1], points[e.Item2])));
                ring.InsertRange(at + 1, hole.Skip(start).Concat(hole.Take(start + 1)).Append(ring[at]));
            }
            vertices.AddRange(points.Select(v => new Vector3d(v.x, v.y, 0)));
            while (ring.Count > 3)
            {
                int n = ring.Count, ear = -1, flattest = 0;
                double flattestTurn = double.MaxValue;
                for (int i = 0; i < n && ear < 0; i++)
                {
                    Vector2d a = points[ring[(i + n - 1) % n]], b = points[ring[i]], c = points[ring[(i + 1) % n]];
                    double turn = Vector2d.Cross(b - a, c - b);
                    if (System.Math.Abs(turn) < flattestTurn) { flattestTurn = System.Math.Abs(turn); flattest = i; }
                    if (turn > 0 && !ring.Any(k => !Same(points[k], a) && !Same(points[k], b) && !Same(points[k], c) && Inside(points[k], a, b, c))) ear = i;
                }
                if (ear >= 0) AddTriangle(ring[(ear + n - 1) % n], ring[ear], ring[(ear + 1) % n], Vector3d.AxisZ);
                ring.RemoveAt(ear >= 0 ? ear : flattest);
            }
            if (ring.Count == 3) AddTriangle(ring[0], ring[1], ring[2], Vector3d.AxisZ);
            return this;
        }

        static bool Same(Vector2d a, Vector2d b) => a.x == b.x && a.y == b.y;

        static bool Inside(Vector2d p, Vector2d a, Vector2d b, Vector2d c) =>
            Vector2d.Cross(b - a, p - a) >= 0 && Vector2d.Cross(c - b, p - b) >= 0 && Vector2d.Cross(a - c, p - c) >= 0;

        /// <summary>Whether segments pq and ab cross at a point inside both.</summary>
        static bool Crosses(Vector2d p, Vector2d q, Vector2d a, Vector2d b) =>
            Vector2d.Cross(b - a, p - a) * Vector2d.Cross(b - a, q - a) < 0 && Vector2d.Cross(q - p, a - p) * Vector2d.Cross(q - p, b - p) < 0;
    }
}
