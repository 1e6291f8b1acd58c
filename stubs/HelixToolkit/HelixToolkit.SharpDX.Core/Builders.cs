// Stand-in for HelixToolkit.SharpDX.Core: the mesh and line builders and the normals helper.
using System;
using System.Collections.Generic;
using SharpDX;

namespace HelixToolkit.SharpDX.Core
{
    [Flags]
    public enum BoxFaces { Top = 1, Bottom = 2, Left = 4, Right = 8, Front = 16, Back = 32, All = 63 }

    /// <summary>Collects positions, triangle indices and (when generateNormals) normals; texture coordinates and
    /// tangents are not produced, nothing reads them.</summary>
    public sealed class MeshBuilder
    {
        readonly List<Vector3> _positions = new List<Vector3>();
        readonly List<Vector3> _normals;
        readonly List<int> _indices = new List<int>();

        public MeshBuilder(bool generateNormals = true, bool generateTexCoords = true, bool tangentSpace = false)
        {
            if (generateNormals) _normals = new List<Vector3>();
        }

        int Add(Vector3 p, Vector3 n)
        {
            _positions.Add(p);
            _normals?.Add(n);
            return _positions.Count - 1;
        }

        void Tri(int a, int b, int c)
        {
            _indices.Add(a);
            _indices.Add(b);
            _indices.Add(c);
        }

        /// <summary>Adds the triangles (p0,p1,p2) and (p2,p3,p0) with their own vertices.</summary>
        public void AddQuad(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
        {
            var n = Vector3.Normalize(Vector3.Cross(p2 - p0, p3 - p1));
            int i = Add(p0, n);
            Add(p1, n);
            Add(p2, n);
            Add(p3, n);
            Tri(i, i + 1, i + 2);
            Tri(i + 2, i + 3, i);
        }

        /// <summary>The unit cube about the origin; Top is +Y, Front is +Z, Right is +X.</summary>
        public void AddCube(BoxFaces faces)
        {
            void Face(BoxFaces f, Vector3 n, Vector3 up)
            {
                if ((faces & f) == 0) return;
                var r = Vector3.Cross(up, n) * 0.5f;
                var c = n * 0.5f;
                up *= 0.5f;
                AddQuad(c - r - up, c + r - up, c + r + up, c - r + up);
            }
            Face(BoxFaces.Right, Vector3.UnitX, Vector3.UnitY);
            Face(BoxFaces.Left, -Vector3.UnitX, Vector3.UnitY);
            Face(BoxFaces.Top, Vector3.UnitY, Vector3.UnitZ);
            Face(BoxFaces.Bottom, -Vector3.UnitY, Vector3.UnitZ);
            Face(BoxFaces.Front, Vector3.UnitZ, Vector3.UnitY);
            Face(BoxFaces.Back, -Vector3.UnitZ, Vector3.UnitY);
        }

        /// <summary>A closed latitude-longitude sphere about the Z axis.</summary>
        public void AddSphere(Vector3 center, float radius = 1, int thetaDiv = 32, int phiDiv = 32)
        {
            int s = _positions.Count;
            for (int i = 0; i <= phiDiv; i++)
            {
                double phi = Math.PI * i / phiDiv, sp = i == phiDiv ? 0 : Math.Sin(phi);
                for (int j = 0; j <= thetaDiv; j++)
                {
                    double theta = 2 * Math.PI * (j % thetaDiv) / thetaDiv;
                    var d = new Vector3((float)(Math.Cos(theta) * sp), (float)(Math.Sin(theta) * sp), (float)Math.Cos(phi));
                    Add(center + d * radius, d);
                }
            }
            for (int i = 0; i < phiDiv; i++)
                for (int j = 0; j < thetaDiv; j++)
                {
                    int a = s + i * (thetaDiv + 1) + j, b = a + thetaDiv + 1;
                    if (i < phiDiv - 1) Tri(a, b, b + 1);
                    if (i > 0) Tri(a, b + 1, a + 1);
                }
        }

        /// <summary>A capped tube of the given diameter along each index pair.</summary>
        public void AddEdges(IList<Vector3> points, IList<int> edges, float diameter, int thetaDiv)
        {
            for (int i = 0; i + 1 < edges.Count; i += 2) AddTube(points[edges[i]], points[edges[i + 1]], diameter * 0.5f, thetaDiv);
        }

        void AddTube(Vector3 p1, Vector3 p2, float r, int div)
        {
            var axis = p2 - p1;
            if (axis.LengthSquared() == 0) return;
            axis.Normalize();
            var u = Vector3.Normalize(Vector3.Cross(axis, Math.Abs(axis.X) < 0.9f ? Vector3.UnitX : Vector3.UnitY));
            var v = Vector3.Cross(axis, u);
            var ring = new Vector3[div];
            for (int j = 0; j < div; j++) ring[j] = u * (float)Math.Cos(2 * Math.PI * j / div) + v * (float)Math.Sin(2 * Math.PI * j / div);
            int s = _positions.Count;
            foreach (var n in ring)
            {
                Add(p1 + n * r, n);
                Add(p2 + n * r, n);
            }
            for (int j = 0; j < div; j++)
            {
                int a = s + 2 * j, b = s + 2 * ((j + 1) % div);
                Tri(a, b, b + 1);
                Tri(a, b + 1, a + 1);
            }
            foreach (var (p, n, top) in new[] { (p1, -axis, false), (p2, axis, true) })
            {
                int c = Add(p, n);
                foreach (var d in ring) Add(p + d * r, n);
                for (int j = 0; j < div; j++)
                {
                    int a = c + 1 + j, b = c + 1 + (j + 1) % div;
                    if (top) Tri(c, a, b); else Tri(c, b, a);
                }
            }
        }

        /// <summary>Splits each triangle into 4 at its edge midpoints (shared between triangles), or with barycentric
        /// into 3 at its centroid.</summary>
        public void SubdivideLinear(bool barycentric = false)
        {
            var tOld = _indices.ToArray();
            _indices.Clear();
            var tMids = new Dictionary<(int, int), int>();
            int Mid(params int[] v)
            {
                var p = Vector3.Zero;
                var n = Vector3.Zero;
                foreach (var i in v)
                {
                    p += _positions[i];
                    if (_normals != null) n += _normals[i];
                }
                return Add(p / v.Length, Vector3.Normalize(n));
            }
            int Edge(int a, int b)
            {
                var k = a < b ? (a, b) : (b, a);
                if (!tMids.TryGetValue(k, out int m)) tMids[k] = m = Mid(a, b);
                return m;
            }
            for (int t = 0; t + 2 < tOld.Length; t += 3)
            {
                int a = tOld[t], b = tOld[t + 1], c = tOld[t + 2];
                if (barycentric)
                {
                    int m = Mid(a, b, c);
                    Tri(a, b, m);
                    Tri(b, c, m);
                    Tri(c, a, m);
                    continue;
                }
                int ab = Edge(a, b), bc = Edge(b, c), ca = Edge(c, a);
                Tri(a, ab, ca);
                Tri(ab, b, bc);
                Tri(ca, bc, c);
                Tri(ab, bc, ca);
            }
        }

        /// <summary>Appends a mesh, offsetting its indices by the current vertex count; missing normals are computed.</summary>
        public void Append(IList<Vector3> positionsToAppend, IList<int> triangleIndicesToAppend, IList<Vector3> normalsToAppend = null, IList<Vector2> textureCoordinatesToAppend = null)
        {
            int s = _positions.Count;
            _positions.AddRange(positionsToAppend);
            _normals?.AddRange(normalsToAppend ?? MeshGeometryHelper.CalculateNormals(positionsToAppend, triangleIndicesToAppend));
            foreach (var i in triangleIndicesToAppend) _indices.Add(s + i);
        }

        public MeshGeometry3D ToMeshGeometry3D() => new MeshGeometry3D
        {
            Positions = new Vector3Collection(_positions),
            TriangleIndices = new IntCollection(_indices),
            Normals = _normals == null ? null : new Vector3Collection(_normals),
        };
    }

    public class LineBuilder
    {
        readonly List<Vector3> _positions = new List<Vector3>();
        readonly List<int> _indices = new List<int>();

        /// <summary>Adds 2 points and 1 segment; so no vertex is shared whatever unshareVertices says.</summary>
        public void AddLine(Vector3 p0, Vector3 p1)
        {
            _indices.Add(_positions.Count);
            _positions.Add(p0);
            _indices.Add(_positions.Count);
            _positions.Add(p1);
        }

        public LineGeometry3D ToLineGeometry3D(bool unshareVertices = false) => new LineGeometry3D
        {
            Positions = new Vector3Collection(_positions),
            Indices = new IntCollection(_indices),
        };
    }

    public static class MeshGeometryHelper
    {
        /// <summary>One normal per vertex: the normalized sum of the (area-weighted) adjacent face normals.</summary>
        public static Vector3Collection CalculateNormals(MeshGeometry3D mesh) => CalculateNormals(mesh.Positions, mesh.TriangleIndices);

        internal static Vector3Collection CalculateNormals(IList<Vector3> positions, IList<int> indices)
        {
            var n = new Vector3Collection(positions.Count);
            n.Resize(positions.Count);
            for (int t = 0; t + 2 < indices.Count; t += 3)
            {
                int a = indices[t], b = indices[t + 1], c = indices[t + 2];
                var f = Vector3.Cross(positions[b] - positions[a], positions[c] - positions[a]);
                n[a] += f;
                n[b] += f;
                n[c] += f;
            }
            for (int i = 0; i < n.Count; i++) n[i] = Vector3.Normalize(n[i]);
            return n;
        }
    }
}
