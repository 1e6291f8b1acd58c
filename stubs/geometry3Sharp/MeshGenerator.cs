// Stand-in for geometry3Sharp (g3): mesh generators (rectangle, discs, cylinders, tube, triangulated polygon) and the
// flat SimpleMesh. Flat shapes wind counter-clockwise about their normal, cylinders towards their inside, tubes
// towards their outside; Clockwise reverses the winding. Normals are area-weighted from the faces.
using System;
using System.Collections.Generic;
using System.Linq;

namespace g3
{
    public abstract class MeshGenerator
    {
        /// <summary>
        /// Nothing in this stub reads WantUVs or NoSharedVertices, so it makes no UVs and always
        /// shares vertices where caps meet sides; g3's generators honour both flags.
        /// </summary>
        public bool WantUVs = true, WantNormals = true, Clockwise = false, NoSharedVertices = false;

        protected List<Vector3d> vertices = new List<Vector3d>();
        protected List<Index3i> triangles = new List<Index3i>();
        Vector3d[] normals;

        public abstract MeshGenerator Generate();

        /// <summary>Adds triangle abc wound so that its normal points along <paramref name="facing"/>.</summary>
        protected void AddTriangle(int a, int b, int c, Vector3d facing)
        {
            bool flip = Vector3d.Cross(vertices[b] - vertices[a], vertices[c] - vertices[a]).Dot(facing) < 0;
            triangles.Add(flip ? new Index3i(a, c, b) : new Index3i(a, b, c));
        }

        protected void AddQuad(int a, int b, int c, int d, Vector3d facing)
        {
            AddTriangle(a, b, c, facing);
            AddTriangle(a, c, d, facing);
        }

        /// <summary>Starts a new shape; vertices and triangles are cleared.</summary>
        protected void Reset()
        {
            vertices.Clear();
            triangles.Clear();
            normals = null;
        }

        /// <summary>
        /// These normals are averaged from the faces, so a vertex shared by a side and a cap gets a
        /// blended normal; g3's generators set each vertex's normal from the shape itself.
        /// </summary>
        Vector3d[] Normals()
        {
            if (normals != null) return normals;
            normals = new Vector3d[vertices.Count];
            foreach (Index3i t in triangles)
            {
                Vector3d n = Vector3d.Cross(vertices[t.b] - vertices[t.a], vertices[t.c] - vertices[t.a]);
                for (int j = 0; j < 3; j++) normals[t[j]] += n;
            }
            return normals = normals.Select(n => n.Normalized).ToArray();
        }

        Index3i Wound(Index3i t) => Clockwise ? new Index3i(t.a, t.c, t.b) : t;

        public DMesh3 MakeDMesh()
        {
            var mesh = new DMesh3(WantNormals);
            for (int i = 0; i < vertices.Count; i++)
                mesh.AppendVertex(new NewVertexInfo(vertices[i], (Vector3f)Normals()[i], default(Vector3f)) { bHaveC = false });
            foreach (Index3i t in triangles) mesh.AppendTriangle(Wound(t));
            return mesh;
        }

        public SimpleMesh MakeSimpleMesh()
        {
            var mesh = new SimpleMesh();
            foreach (Vector3d v in vertices) { mesh.Vertices.Add(v.x); mesh.Vertices.Add(v.y); mesh.Vertices.Add(v.z); }
            if (WantNormals)
                foreach (Vector3d n in Normals()) { mesh.Normals.Add((float)n.x); mesh.Normals.Add((float)n.y); mesh.Normals.Add((float)n.z); }
            foreach (Index3i t in triangles.Select(Wound)) { mesh.Triangles.Add(t.a); mesh.Triangles.Add(t.b); mesh.Triangles.Add(t.c); }
            return mesh;
        }

        protected static Vector3d OnCircle(double r, double angleRad, double y) => new Vector3d(r * Math.Cos(angleRad), y, r * Math.Sin(angleRad));
    }

    /// <summary>Flat xyz vertices, flat normals and index triples.</summary>
    public class SimpleMesh
    {
        public DVector<double> Vertices = new DVector<double>();
        public DVector<float> Normals = new DVector<float>();
        public DVector<int> Triangles = new DVector<int>();

        public bool HasVertexNormals => Normals.Length > 0;
    }

    /// <summary>A Width (x) by Height (z) rectangle centred on the origin, facing +y.</summary>
    public class TrivialRectGenerator : MeshGenerator
    {
        public float Width = 1, Height = 1;

        public override MeshGenerator Generate()
        {
            Reset();
            foreach (var c in new[] { (-1, -1), (1, -1), (1, 1), (-1, 1) }) vertices.Add(new Vector3d(c.Item1 * Width / 2, 0, c.Item2 * Height / 2));
            AddQuad(0, 1, 2, 3, Vector3d.AxisY);
            return this;
        }
    }

    /// <summary>A disc in the xz plane facing +y; vertex 0 is the centre.</summary>
    public class TrivialDiscGenerator : MeshGenerator
    {
        public float Radius = 1;
        public int Slices = 32;

        public override MeshGenerator Generate()
        {
            Reset();
            vertices.Add(Vector3d.Zero);
            for (int k = 0; k < Slices; k++) vertices.Add(OnCircle(Radius, 2 * Math.PI * k / Slices, 0));
            for (int k = 0; k < Slices; k++) AddTriangle(0, 1 + k, 1 + (k + 1) % Slices, Vector3d.AxisY);
            return this;
        }
    }

    /// <summary>A ring between InnerRadius and OuterRadius in the xz plane facing +y.</summary>
    public class PuncturedDiscGenerator : MeshGenerator
    {
        public float OuterRadius = 1, InnerRadius = 0.5f;
        public int Slices = 32;

        public override MeshGenerator Generate()
        {
            Reset();
            for (int k = 0; k < Slices; k++) vertices.Add(OnCircle(InnerRadius, 2 * Math.PI * k / Slices, 0));
            for (int k = 0; k < Slices; k++) vertices.Add(OnCircle(OuterRadius, 2 * Math.PI * k / Slices, 0));
            for (int k = 0; k < Slices; k++)
            {
                int n = (k + 1) % Slices;
                AddQuad(k, n, Slices + n, Slices + k, Vector3d.AxisY);
            }
            return this;
        }
    }

    /// <summary>The side of a cylinder along +y from 0 to Height, between StartAngleDeg and EndAngleDeg; Slices vertices
    /// a ring.</summary>
    public class OpenCylinderGenerator : MeshGenerator
    {
        public float BaseRadius = 1, TopRadius = 1, Height = 1, StartAngleDeg = 0, EndAngleDeg = 360;
        public int Slices = 16;

        protected bool Full => EndAngleDeg - StartAngleDeg > 359.99f;

        public override MeshGenerator Generate()
        {
            Reset();
            int segments = Full ? Slices : Slices - 1;
            for (int ring = 0; ring < 2; ring++)
                for (int k = 0; k < Slices; k++)
                    vertices.Add(OnCircle(ring == 0 ? BaseRadius : TopRadius, (StartAngleDeg + (EndAngleDeg - StartAngleDeg) * k / (double)segments) * Math.PI / 180, ring * Height));
            for (int k = 0; k < segments; k++)
            {
                int n = (k + 1) % Slices;
                Vector3d mid = (vertices[k] + vertices[n]) * -0.5;
                AddQuad(k, n, Slices + n, Slices + k, new Vector3d(mid.x, 0, mid.z));
            }
            return this;
        }
    }

    /// <summary>An open cylinder closed by a fan at each end and, when partial, by its two flat sides.</summary>
    public class CappedCylinderGenerator : OpenCylinderGenerator
    {
        public override MeshGenerator Generate()
        {
            base.Generate();
            int cb = vertices.Count, ct = cb + 1, last = Slices - 1;
            vertices.Add(Vector3d.Zero);
            vertices.Add(new Vector3d(0, Height, 0));
            for (int k = 0; k < (Full ? Slices : last); k++)
            {
                AddTriangle(cb, k, (k + 1) % Slices, Vector3d.AxisY);
                AddTriangle(ct, Slices + k, Slices + (k + 1) % Slices, -Vector3d.AxisY);
            }
            if (!Full)
            {
                AddQuad(0, cb, ct, Slices, OnCircle(1, (StartAngleDeg + 90) * Math.PI / 180, 0));
                AddQuad(last, cb, ct, Slices + last, OnCircle(1, (EndAngleDeg - 90) * Math.PI / 180, 0));
            }
            return this;
        }
    }

    /// <summary>The section polygon swept along a curve (rings turned by parallel transport), capped at open ends
    /// when Capped.</summary>
    public class TubeGenerator : MeshGenerator
    {
        public DCurve3 Path;
        public Polygon2d Shape;
        public bool Capped = true, ClosedLoop = false;

        public TubeGenerator(DCurve3 tubePath, Polygon2d tubeShape) { Path = tubePath; Shape = tubeShape; }

        public override MeshGenerator Generate()
        {
            Reset();
            List<Vector3d> path = Path.Vertices;
            int n = path.Count, m = Shape.VertexCount;
            Vector3d Tangent(int i) => ClosedLoop ? path[(i + 1) % n] - path[(i + n - 1) % n] : path[Math.Min(i + 1, n - 1)] - path[Math.Max(i - 1, 0)];
            Vector3d t0 = Tangent(0).Normalized;
            Vector3d normal = Vector3d.Cross(t0, Math.Abs(t0.x) < 0.9 ? Vector3d.AxisX : Vector3d.AxisY).Normalized;
            for (int i = 0; i < n; i++)
            {
                Vector3d t = Tangent(i).Normalized;
                normal = (normal - t * normal.Dot(t)).Normalized;
                Vector3d binormal = Vector3d.Cross(t, normal);
                foreach (Vector2d p in Shape.Vertices) vertices.Add(path[i] + normal * p.x + binormal * p.y);
            }
            for (int i = 0; i < (ClosedLoop ? n : n - 1); i++)
                for (int j = 0; j < m; j++)
                {
                    int r0 = i * m, r1 = (i + 1) % n * m, jn = (j + 1) % m;
                    AddQuad(r0 + j, r0 + jn, r1 + jn, r1 + j, vertices[r0 + j] - path[i]);
                }
            if (Capped && !ClosedLoop)
            {
                for (int end = 0; end < 2; end++)
                {
                    int i = end * (n - 1), c = vertices.Count;
                    vertices.Add(path[i]);
                    for (int j = 0; j < m; j++) AddTriangle(c, i * m + j, i * m + (j + 1) % m, Tangent(i) * (end == 0 ? -1 : 1));
                }
            }
            return this;
        }
    }
}
