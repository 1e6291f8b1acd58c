// Stand-in for At2MeshDllWrapper: shortest paths along a managed mesh's edges (the subdivision is not applied).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace At2MeshDllWrapper
{
    public class GraphHandle : UnmanagedWrapper<IntPtr>
    {
        internal MeshHandle Mesh;

        internal GraphHandle(MeshHandle mesh)
        {
            Mesh = mesh;
            Value = mesh.Value;
            OwnsValue = true;
        }
    }

    public static class Graph
    {
        public static GraphHandle CreateTriangleGraph(MeshHandle mesh, int subdivisions) => new GraphHandle(mesh);

        public static void UpdateTriangleGraph(GraphHandle graph, int subdivisions, MeshHandle mesh) => graph.Mesh = mesh;

        /// <summary>Snaps each xyz waypoint to its nearest vertex and joins them by shortest edge paths; per path vertex
        /// it gives a triangle holding it, its xyz and its normal.</summary>
        public static void TriangleGraphFindPathDijkstra(GraphHandle graph, float[] waypoints, out int[] faces, out float[] positions, out float[] normals)
        {
            MeshHandle m = graph.Mesh;
            int count = MeshOps.VertexCount(m);
            HashSet<int>[] neighbours = MeshOps.Neighbours(m);
            int Nearest(int w)
            {
                var p = new Vector3(waypoints[3 * w], waypoints[3 * w + 1], waypoints[3 * w + 2]);
                return Enumerable.Range(0, count).OrderBy(v => Vector3.DistanceSquared(p, MeshOps.V(m, v))).First();
            }
            var path = new List<int> { Nearest(0) };
            for (int w = 1; w < waypoints.Length / 3; w++)
            {
                int from = path[path.Count - 1], to = Nearest(w);
                var distance = Enumerable.Repeat(float.MaxValue, count).ToArray();
                var previous = new int[count];
                var queue = new PriorityQueue<int, float>();
                distance[from] = 0;
                queue.Enqueue(from, 0);
                while (queue.TryDequeue(out int v, out float d) && v != to)
                {
                    if (d > distance[v]) continue;
                    foreach (int u in neighbours[v])
                    {
                        float du = d + Vector3.Distance(MeshOps.V(m, v), MeshOps.V(m, u));
                        if (du < distance[u]) { distance[u] = du; previous[u] = v; queue.Enqueue(u, du); }
                    }
                }
                if (distance[to] == float.MaxValue) throw new InvalidOperationException("the waypoints are not connected on the mesh");
                var segment = new List<int>();
                for (int v = to; v != from; v = previous[v]) segment.Add(v);
                segment.Reverse();
                path.AddRange(segment);
            }
            float[] n = MeshOps.Normals(m);
            int[] face = new int[count];
            for (int i = m.Triangles.Length - 1; i >= 0; i--) face[m.Triangles[i]] = i / 3;
            faces = path.Select(v => face[v]).ToArray();
            positions = path.SelectMany(v => m.Positions.Skip(3 * v).Take(3)).ToArray();
            normals = path.SelectMany(v => n.Skip(3 * v).Take(3)).ToArray();
        }
    }
}
