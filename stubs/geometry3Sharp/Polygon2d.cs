// Stand-in for geometry3Sharp (g3): 2D polygons, polygons with holes, the solid regions of a set of outlines,
// and 3D polylines.
using System;
using System.Collections.Generic;
using System.Linq;

namespace g3
{
    public class Polygon2d
    {
        public List<Vector2d> Vertices;

        public Polygon2d(IEnumerable<Vector2d> vertices) { Vertices = vertices.ToList(); }

        public int VertexCount => Vertices.Count;

        /// <summary>Positive when the vertices run counter-clockwise.</summary>
        public double SignedArea => Vertices.Select((v, i) => Vector2d.Cross(v, Vertices[(i + 1) % Vertices.Count])).Sum() / 2;

        public bool IsClockwise => SignedArea < 0;

        public void Reverse() => Vertices.Reverse();

        /// <summary>Whether p lies inside (even-odd rule).</summary>
        public bool Contains(Vector2d p)
        {
            bool inside = false;
            for (int i = 0, j = Vertices.Count - 1; i < Vertices.Count; j = i++)
            {
                Vector2d a = Vertices[i], b = Vertices[j];
                if ((a.y > p.y) != (b.y > p.y) && p.x < a.x + (b.x - a.x) * (p.y - a.y) / (b.y - a.y)) inside = !inside;
            }
            return inside;
        }

        public void Transform(Func<Vector2d, Vector2d> transformF)
        {
            for (int i = 0; i < Vertices.Count; i++) Vertices[i] = transformF(Vertices[i]);
        }

        /// <summary>A counter-clockwise circle of <paramref name="steps"/> vertices.</summary>
        public static Polygon2d MakeCircle(double radius, int steps) => new Polygon2d(Enumerable.Range(0, steps)
            .Select(k => new Vector2d(radius * Math.Cos(2 * Math.PI * k / steps), radius * Math.Sin(2 * Math.PI * k / steps))));
    }

    /// <summary>An outer polygon and the holes in it.</summary>
    public class GeneralPolygon2d
    {
        public Polygon2d Outer;
        public List<Polygon2d> Holes = new List<Polygon2d>();

        public GeneralPolygon2d(Polygon2d outer) { Outer = outer; }

        public void AddHole(Polygon2d hole) => Holes.Add(hole);

        public void Transform(Func<Vector2d, Vector2d> transformF)
        {
            Outer.Transform(transformF);
            foreach (Polygon2d h in Holes) h.Transform(transformF);
        }
    }

    /// <summary>Closed outlines, sorted by nesting into solid regions: an outline inside an even number of others is an
    /// outer boundary (made counter-clockwise), one inside an odd number is a hole (clockwise) of the outline around it.</summary>
    public class PlanarComplex
    {
        readonly List<Polygon2d> polygons = new List<Polygon2d>();

        public void Add(Polygon2d polygon) => polygons.Add(polygon);

        public class SolidRegionInfo
        {
            public List<GeneralPolygon2d> Polygons = new List<GeneralPolygon2d>();
        }

        public SolidRegionInfo FindSolidRegions(double fSimplifyDeviationTol = 0.1, bool bWantCurveSolids = true)
        {
            List<Polygon2d> all = polygons.Where(p => p.VertexCount >= 3).Select(p => new Polygon2d(p.Vertices)).ToList();
            List<Polygon2d> Around(Polygon2d p) => all.Where(q => q != p && q.Contains(p.Vertices[0])).ToList();
            var info = new SolidRegionInfo();
            var solids = new Dictionary<Polygon2d, GeneralPolygon2d>();
            foreach (Polygon2d p in all.Where(p => Around(p).Count % 2 == 0))
            {
                if (p.IsClockwise) p.Reverse();
                info.Polygons.Add(solids[p] = new GeneralPolygon2d(p));
            }
            foreach (Polygon2d p in all.Where(p => Around(p).Count % 2 == 1))
            {
                int depth = Around(p).Count;
                Polygon2d parent = Around(p).First(q => Around(q).Count == depth - 1);
                if (!p.IsClockwise) p.Reverse();
                solids[parent].AddHole(p);
            }
            return info;
        }
    }

    public class DCurve3
    {
        public List<Vector3d> Vertices;
        public bool Closed;

        public DCurve3(IEnumerable<Vector3d> vertices, bool bClosed) { Vertices = vertices.ToList(); Closed = bClosed; }
    }
}
