// Stand-in for geometry3Sharp (g3): a closed loop of mesh edges, its vertices running as its triangles run them.
using System.Collections.Generic;
using System.Linq;

namespace g3
{
    public class EdgeLoop
    {
        public DMesh3 Mesh;
        public int[] Vertices;
        public int[] Edges;

        public EdgeLoop(DMesh3 mesh, int[] vertices, int[] edges) { Mesh = mesh; Vertices = vertices; Edges = edges; }

        /// <summary>The loop through <paramref name="vertices"/>, with the edge from each vertex to the next.</summary>
        public static EdgeLoop FromVertices(DMesh3 mesh, IList<int> vertices) => new EdgeLoop(mesh, vertices.ToArray(),
            vertices.Select((v, i) => mesh.FindEdge(v, vertices[(i + 1) % vertices.Count])).ToArray());

        public AxisAlignedBox3d GetBounds()
        {
            AxisAlignedBox3d box = AxisAlignedBox3d.Empty;
            foreach (int v in Vertices) box.Contain(Mesh.GetVertex(v));
            return box;
        }
    }

    /// <summary>The boundary loops of a mesh, found when constructed.</summary>
    public class MeshBoundaryLoops : IEnumerable<EdgeLoop>
    {
        public DMesh3 Mesh;
        public List<EdgeLoop> Loops = new List<EdgeLoop>();

        public MeshBoundaryLoops(DMesh3 mesh, bool bAutoCompute = true)
        {
            Mesh = mesh;
            if (bAutoCompute) Compute();
        }

        public bool Compute()
        {
            Loops.Clear();
            var starting = new Dictionary<int, List<int>>();
            List<int> boundary = Mesh.EdgeIndices().Where(Mesh.IsBoundaryEdge).ToList();
            foreach (int e in boundary)
            {
                int a = Mesh.BoundaryEdgeV(e).a;
                if (!starting.ContainsKey(a)) starting[a] = new List<int>();
                starting[a].Add(e);
            }
            var used = new HashSet<int>();
            foreach (int first in boundary)
            {
                var vertices = new List<int>();
                var edges = new List<int>();
                for (int e = first; e >= 0 && used.Add(e);)
                {
                    (int a, int b) = Mesh.BoundaryEdgeV(e);
                    vertices.Add(a);
                    edges.Add(e);
                    e = -1;
                    if (starting.TryGetValue(b, out List<int> next) && !next.Contains(first))
                        foreach (int x in next) if (!used.Contains(x)) { e = x; break; }
                }
                if (vertices.Count > 0) Loops.Add(new EdgeLoop(Mesh, vertices.ToArray(), edges.ToArray()));
            }
            // This stub always reports success, and keeps a chain that does not close as a loop;
            // g3's Compute instead reports failure on boundaries it cannot close or on bowtie
            // vertices it cannot resolve.
            return true;
        }

        public IEnumerator<EdgeLoop> GetEnumerator() => Loops.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
