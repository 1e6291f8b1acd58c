// Stand-in for geometry3Sharp (g3): a dynamic indexed triangle mesh with per-vertex normals, colours and UVs,
// triangle groups, and edge topology (each edge knows its two vertices and up to two triangles).
using System.Collections.Generic;

namespace g3
{
    public struct NewVertexInfo
    {
        public Vector3d v;
        public Vector3f n, c;
        public bool bHaveN, bHaveC;

        public NewVertexInfo(Vector3d v, Vector3f n, Vector3f c)
        {
            this.v = v; this.n = n; this.c = c;
            bHaveN = bHaveC = true;
        }
    }

    public interface IMesh
    {
        int MaxVertexID { get; }
        IEnumerable<int> VertexIndices();
        IEnumerable<int> TriangleIndices();
        Vector3d GetVertex(int vID);
        Vector3f GetVertexNormal(int vID);
        Index3i GetTriangle(int tID);
    }

    public class DMesh3 : IMesh
    {
        public const int InvalidID = -1;
        public const int NonManifoldID = -2;

        readonly List<double> vertices = new List<double>();
        List<float> normals, colors, uvs;
        readonly List<bool> vertexAlive = new List<bool>();
        readonly List<List<int>> vertexEdges = new List<List<int>>();

        readonly List<int> triangles = new List<int>();
        readonly List<int> triangleEdges = new List<int>();
        List<int> triangleGroups;
        readonly List<bool> triangleAlive = new List<bool>();

        // four ints an edge: vertex a, vertex b, triangle 0, triangle 1 (InvalidID when absent)
        readonly List<int> edges = new List<int>();
        readonly List<bool> edgeAlive = new List<bool>();

        int vertexCount, triangleCount;

        public DMesh3(bool bWantNormals = true, bool bWantColors = false, bool bWantUVs = false, bool bWantTriGroups = false)
        {
            if (bWantNormals) normals = new List<float>();
            if (bWantColors) colors = new List<float>();
            if (bWantUVs) uvs = new List<float>();
            if (bWantTriGroups) triangleGroups = new List<int>();
        }

        /// <summary>Copies <paramref name="copy"/> with dense ids, keeping the attributes that both meshes have.</summary>
        public DMesh3(DMesh3 copy, bool bCompact = true, bool bWantNormals = true, bool bWantColors = true, bool bWantUVs = true)
            : this(bWantNormals && copy.HasVertexNormals, bWantColors && copy.HasVertexColors, bWantUVs && copy.HasVertexUVs, copy.HasTriangleGroups)
        {
            // bCompact is ignored here, so ids are always made dense, whereas geometry3Sharp keeps
            // the source mesh's ids when bCompact is false.
            CompactCopy(copy);
        }

        /// <summary>Appends the vertices and triangles of <paramref name="copy"/> with dense ids.</summary>
        public void CompactCopy(DMesh3 copy)
        {
            var map = new Dictionary<int, int>();
            foreach (int vid in copy.VertexIndices())
            {
                map[vid] = AppendVertex(new NewVertexInfo(copy.GetVertex(vid), copy.GetVertexNormal(vid), copy.GetVertexColor(vid))
                    { bHaveN = copy.HasVertexNormals, bHaveC = copy.HasVertexColors });
                if (uvs != null)
                {
                    Vector2f uv = copy.GetVertexUV(vid);
                    uvs[2 * map[vid]] = uv.x; uvs[2 * map[vid] + 1] = uv.y;
                }
            }
            foreach (int tid in copy.TriangleIndices())
            {
                Index3i t = copy.GetTriangle(tid);
                AppendTriangle(new Index3i(map[t.a], map[t.b], map[t.c]), copy.GetTriangleGroup(tid));
            }
        }

        public int VertexCount => vertexCount;
        public int TriangleCount => triangleCount;
        public int MaxVertexID => vertexAlive.Count;
        public int MaxEdgeID => edgeAlive.Count;
        /// <summary>
        /// Only vertex and triangle ids are checked here, whereas geometry3Sharp's IsCompact also
        /// requires the edge ids to be dense.
        /// </summary>
        public bool IsCompact => vertexCount == vertexAlive.Count && triangleCount == triangleAlive.Count;

        public bool HasVertexNormals => normals != null;
        public bool HasVertexColors => colors != null;
        public bool HasVertexUVs => uvs != null;
        public bool HasTriangleGroups => triangleGroups != null;

        public bool IsVertex(int vID) => vID >= 0 && vID < vertexAlive.Count && vertexAlive[vID];
        public bool IsTriangle(int tID) => tID >= 0 && tID < triangleAlive.Count && triangleAlive[tID];
        public bool IsEdge(int eID) => eID >= 0 && eID < edgeAlive.Count && edgeAlive[eID];

        public IEnumerable<int> VertexIndices()
        {
            for (int i = 0; i < vertexAlive.Count; i++) if (vertexAlive[i]) yield return i;
        }

        public IEnumerable<int> TriangleIndices()
        {
            for (int i = 0; i < triangleAlive.Count; i++) if (triangleAlive[i]) yield return i;
        }

        public IEnumerable<int> EdgeIndices()
        {
            for (int i = 0; i < edgeAlive.Count; i++) if (edgeAlive[i]) yield return i;
        }

        public int AppendVertex(Vector3d v)
        {
            return AppendVertex(new NewVertexInfo(v, new Vector3f(0, 1, 0), new Vector3f(1, 1, 1)) { bHaveN = false, bHaveC = false });
        }

        public int AppendVertex(NewVertexInfo info)
        {
            int vid = vertexAlive.Count;
            vertices.Add(info.v.x); vertices.Add(info.v.y); vertices.Add(info.v.z);
            if (normals != null)
            {
                Vector3f n = info.bHaveN ? info.n : new Vector3f(0, 1, 0);
                normals.Add(n.x); normals.Add(n.y); normals.Add(n.z);
            }
            if (colors != null)
            {
                Vector3f c = info.bHaveC ? info.c : new Vector3f(1, 1, 1);
                colors.Add(c.x); colors.Add(c.y); colors.Add(c.z);
            }
            if (uvs != null) { uvs.Add(0); uvs.Add(0); }
            vertexAlive.Add(true);
            vertexEdges.Add(new List<int>());
            vertexCount++;
            return vid;
        }

        public Vector3d GetVertex(int vID) => new Vector3d(vertices[3 * vID], vertices[3 * vID + 1], vertices[3 * vID + 2]);

        public void SetVertex(int vID, Vector3d v)
        {
            vertices[3 * vID] = v.x; vertices[3 * vID + 1] = v.y; vertices[3 * vID + 2] = v.z;
        }

        public Vector3f GetVertexNormal(int vID) =>
            normals == null ? new Vector3f(0, 1, 0) : new Vector3f(normals[3 * vID], normals[3 * vID + 1], normals[3 * vID + 2]);

        public void SetVertexNormal(int vID, Vector3f n)
        {
            if (normals == null) return;
            normals[3 * vID] = n.x; normals[3 * vID + 1] = n.y; normals[3 * vID + 2] = n.z;
        }

        public Vector3f GetVertexColor(int vID) =>
            colors == null ? new Vector3f(1, 1, 1) : new Vector3f(colors[3 * vID], colors[3 * vID + 1], colors[3 * vID + 2]);

        public Vector2f GetVertexUV(int vID) => uvs == null ? default(Vector2f) : new Vector2f(uvs[2 * vID], uvs[2 * vID + 1]);

        public int AppendTriangle(int v0, int v1, int v2, int gid = -1) => AppendTriangle(new Index3i(v0, v1, v2), gid);

        /// <summary>Returns the new triangle's id, InvalidID for a missing or repeated vertex, NonManifoldID when an edge
        /// already has two triangles.</summary>
        public int AppendTriangle(Index3i tv, int gid = -1)
        {
            if (!IsVertex(tv.a) || !IsVertex(tv.b) || !IsVertex(tv.c)) return InvalidID;
            if (tv.a == tv.b || tv.b == tv.c || tv.c == tv.a) return InvalidID;
            int[] v = { tv.a, tv.b, tv.c };
            int[] e = new int[3];
            for (int j = 0; j < 3; j++)
            {
                e[j] = FindEdge(v[j], v[(j + 1) % 3]);
                if (e[j] != InvalidID && edges[4 * e[j] + 3] != InvalidID) return NonManifoldID;
            }
            int tid = triangleAlive.Count;
            triangles.Add(tv.a); triangles.Add(tv.b); triangles.Add(tv.c);
            triangleAlive.Add(true);
            triangleGroups?.Add(gid < 0 ? 0 : gid);
            for (int j = 0; j < 3; j++)
            {
                if (e[j] == InvalidID) e[j] = AddEdge(v[j], v[(j + 1) % 3], tid);
                else edges[4 * e[j] + 3] = tid;
                triangleEdges.Add(e[j]);
            }
            triangleCount++;
            return tid;
        }

        int AddEdge(int a, int b, int tid)
        {
            if (b < a) { int t = a; a = b; b = t; }
            int eid = edgeAlive.Count;
            edges.Add(a); edges.Add(b); edges.Add(tid); edges.Add(InvalidID);
            edgeAlive.Add(true);
            vertexEdges[a].Add(eid);
            vertexEdges[b].Add(eid);
            return eid;
        }

        public int FindEdge(int a, int b)
        {
            foreach (int eid in vertexEdges[a])
                if (edges[4 * eid] == b || edges[4 * eid + 1] == b) return eid;
            return InvalidID;
        }

        public Index3i GetTriangle(int tID) => new Index3i(triangles[3 * tID], triangles[3 * tID + 1], triangles[3 * tID + 2]);

        public int GetTriangleGroup(int tID) => triangleGroups == null ? 0 : triangleGroups[tID];

        public Vector3d GetTriCentroid(int tID)
        {
            Index3i t = GetTriangle(tID);
            return (GetVertex(t.a) + GetVertex(t.b) + GetVertex(t.c)) / 3;
        }

        public Triangle3d GetTriangle3d(int tID)
        {
            Index3i t = GetTriangle(tID);
            return new Triangle3d(GetVertex(t.a), GetVertex(t.b), GetVertex(t.c));
        }

        /// <summary>The bounds of the live vertices (computed on each call).</summary>
        public AxisAlignedBox3d CachedBounds
        {
            // geometry3Sharp keeps this box and recomputes it only after the mesh changes, whereas
            // this stub rebuilds it on every read.
            get
            {
                AxisAlignedBox3d box = AxisAlignedBox3d.Empty;
                foreach (int vid in VertexIndices()) box.Contain(GetVertex(vid));
                return box;
            }
        }

        /// <summary>Flat xyz of every vertex slot, a writable view on the mesh's own storage.</summary>
        public DVector<double> VerticesBuffer => new DVector<double>(vertices, true);

        /// <summary>Flat vertex triples of every triangle slot, a view on the mesh's own storage.</summary>
        public DVector<int> TrianglesBuffer => new DVector<int>(triangles, true);

        /// <summary>The vertices of a boundary edge in the order its one triangle runs them.</summary>
        internal (int a, int b) BoundaryEdgeV(int eID)
        {
            int a = edges[4 * eID], b = edges[4 * eID + 1];
            Index3i t = GetTriangle(edges[4 * eID + 2]);
            for (int j = 0; j < 3; j++) if (t[j] == b && t[(j + 1) % 3] == a) return (b, a);
            return (a, b);
        }

        internal bool IsBoundaryEdge(int eID) => edges[4 * eID + 3] == InvalidID;

        internal (int a, int b) GetEdgeV(int eID) => (edges[4 * eID], edges[4 * eID + 1]);

        /// <summary>Splits edge a-b at a + t(b-a) and both its triangles; the edge keeps its id and now ends at the new vertex.</summary>
        public MeshResult SplitEdge(int eab, out EdgeSplitInfo split, double t = 0.5)
        {
            split = default(EdgeSplitInfo);
            if (!IsEdge(eab)) return MeshResult.Failed_NotAnEdge;
            int a = edges[4 * eab], b = edges[4 * eab + 1];
            Vector3d L(Vector3d p, Vector3d q) => p + (q - p) * t;
            int m = AppendVertex(new NewVertexInfo(L(GetVertex(a), GetVertex(b)), (Vector3f)L(GetVertexNormal(a), GetVertexNormal(b)),
                (Vector3f)L(GetVertexColor(a), GetVertexColor(b))) { bHaveN = HasVertexNormals, bHaveC = HasVertexColors });
            if (uvs != null)
                for (int k = 0; k < 2; k++) uvs[2 * m + k] = (float)(uvs[2 * a + k] + (uvs[2 * b + k] - uvs[2 * a + k]) * t);
            int[] tris = { edges[4 * eab + 2], edges[4 * eab + 3] };
            var tv = new Index3i[2];
            for (int k = 0; k < 2; k++) if (tris[k] >= 0) { tv[k] = GetTriangle(tris[k]); Unlink(tris[k]); }
            edges[4 * eab + 1] = m;
            vertexEdges[b].Remove(eab);
            vertexEdges[m].Add(eab);
            for (int k = 0; k < 2; k++)
            {
                if (tris[k] < 0) continue;
                Index3i t1 = tv[k], t2 = tv[k];
                for (int j = 0; j < 3; j++) { if (t1[j] == b) t1[j] = m; if (t2[j] == a) t2[j] = m; }
                Link(tris[k], t1);
                AppendTriangle(t2, GetTriangleGroup(tris[k]));
            }
            // Only vNew and eNewBN are set, whereas geometry3Sharp also fills the split's other
            // fields, such as the other new edges and triangles, which stay default here.
            split.vNew = m;
            split.eNewBN = FindEdge(m, b);
            return MeshResult.Ok;
        }

        /// <summary>Removes a triangle and the edges left without one; bPreserveManifold is not checked.</summary>
        public MeshResult RemoveTriangle(int tID, bool bRemoveIsolatedVertices = true, bool bPreserveManifold = false)
        {
            // geometry3Sharp refuses the removal when bPreserveManifold is true and it would leave
            // a bowtie vertex, whereas this stub always removes the triangle.
            if (!IsTriangle(tID)) return MeshResult.Failed_NotATriangle;
            Unlink(tID);
            for (int j = 0; j < 3; j++)
            {
                int e = triangleEdges[3 * tID + j];
                if (edges[4 * e + 2] != InvalidID) continue;
                edgeAlive[e] = false;
                for (int k = 0; k < 2; k++)
                {
                    int v = edges[4 * e + k];
                    vertexEdges[v].Remove(e);
                    if (bRemoveIsolatedVertices && vertexEdges[v].Count == 0 && vertexAlive[v]) { vertexAlive[v] = false; vertexCount--; }
                }
            }
            triangleAlive[tID] = false;
            triangleCount--;
            return MeshResult.Ok;
        }

        public void ReverseOrientation(bool bFlipNormals = true)
        {
            foreach (int tid in TriangleIndices())
            {
                int v = triangles[3 * tid + 1], e = triangleEdges[3 * tid];
                triangles[3 * tid + 1] = triangles[3 * tid + 2]; triangles[3 * tid + 2] = v;
                triangleEdges[3 * tid] = triangleEdges[3 * tid + 2]; triangleEdges[3 * tid + 2] = e;
            }
            if (bFlipNormals && normals != null)
                for (int i = 0; i < normals.Count; i++) normals[i] = -normals[i];
        }

        void Unlink(int tID)
        {
            for (int j = 0; j < 3; j++)
            {
                int e = triangleEdges[3 * tID + j];
                if (edges[4 * e + 2] == tID) edges[4 * e + 2] = edges[4 * e + 3];
                edges[4 * e + 3] = InvalidID;
            }
        }

        void Link(int tID, Index3i tv)
        {
            for (int j = 0; j < 3; j++)
            {
                int a = tv[j], b = tv[(j + 1) % 3], e = FindEdge(a, b);
                triangles[3 * tID + j] = a;
                if (e == InvalidID) e = AddEdge(a, b, tID);
                else edges[4 * e + (edges[4 * e + 2] == InvalidID ? 2 : 3)] = tID;
                triangleEdges[3 * tID + j] = e;
            }
        }
    }
}
