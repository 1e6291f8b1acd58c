// Stand-in for At2MeshDllWrapper: the managed mesh work shared by the stand-in's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace At2MeshDllWrapper
{
    static class MeshOps
    {
        internal static Vector3 V(MeshHandle m, int i) => new Vector3(m.Positions[3 * i], m.Positions[3 * i + 1], m.Positions[3 * i + 2]);

        internal static int VertexCount(MeshHandle m) => m.Positions.Length / 3;

        /// <summary>Area-weighted vertex normals, flat xyz.</summary>
        internal static float[] Normals(MeshHandle m)
        {
            var n = new Vector3[VertexCount(m)];
            int[] t = m.Triangles;
            for (int i = 0; i + 2 < t.Length; i += 3)
            {
                Vector3 f = Vector3.Cross(V(m, t[i + 1]) - V(m, t[i]), V(m, t[i + 2]) - V(m, t[i]));
                for (int j = 0; j < 3; j++) n[t[i + j]] += f;
            }
            return n.SelectMany(v => { Vector3 u = v == Vector3.Zero ? v : Vector3.Normalize(v); return new[] { u.X, u.Y, u.Z }; }).ToArray();
        }

        /// <summary>Positions times a row-major float[16] with the translation in 12..14 (identity when null).</summary>
        internal static float[] Transformed(float[] p, float[] m)
        {
            var r = (float[])p.Clone();
            if (m == null) return r;
            for (int i = 0; i + 2 < p.Length; i += 3)
                for (int c = 0; c < 3; c++) r[i + c] = p[i] * m[c] + p[i + 1] * m[4 + c] + p[i + 2] * m[8 + c] + m[12 + c];
            return r;
        }

        internal static void Append(MeshHandle m, float[] positions, int[] triangles)
        {
            int offset = VertexCount(m);
            m.Positions = m.Positions.Concat(positions).ToArray();
            m.Triangles = m.Triangles.Concat(triangles.Select(i => i + offset)).ToArray();
        }

        internal static int AddVertex(MeshHandle m, Vector3 v)
        {
            Append(m, new[] { v.X, v.Y, v.Z }, new int[0]);
            return VertexCount(m) - 1;
        }

        internal static HashSet<int>[] Neighbours(MeshHandle m)
        {
            var n = Enumerable.Range(0, VertexCount(m)).Select(_ => new HashSet<int>()).ToArray();
            int[] t = m.Triangles;
            for (int i = 0; i + 2 < t.Length; i += 3)
                for (int j = 0; j < 3; j++) { n[t[i + j]].Add(t[i + (j + 1) % 3]); n[t[i + (j + 1) % 3]].Add(t[i + j]); }
            return n;
        }

        /// <summary>The closed loops of triangle edges that no triangle runs the other way, each vertex followed by the next
        /// as the triangles run them.</summary>
        internal static List<List<int>> BoundaryLoops(IList<int> t)
        {
            var directed = new HashSet<(int, int)>();
            for (int i = 0; i + 2 < t.Count; i += 3)
                for (int j = 0; j < 3; j++) directed.Add((t[i + j], t[i + (j + 1) % 3]));
            var next = new Dictionary<int, List<int>>();
            foreach ((int a, int b) in directed.Where(e => !directed.Contains((e.Item2, e.Item1))))
            {
                if (!next.ContainsKey(a)) next[a] = new List<int>();
                next[a].Add(b);
            }
            var loops = new List<List<int>>();
            foreach (int start in next.Keys.ToList())
                while (next[start].Count > 0)
                {
                    var loop = new List<int>();
                    for (int v = start; next.TryGetValue(v, out List<int> to) && to.Count > 0;)
                    {
                        loop.Add(v);
                        int w = to.Contains(start) ? start : to[0];
                        to.Remove(w);
                        v = w;
                        if (v == start) break;
                    }
                    loops.Add(loop);
                }
            return loops;
        }

        /// <summary>Closes a boundary loop with a fan around its centroid.</summary>
        internal static void FillFan(MeshHandle m, IList<int> loop)
        {
            if (loop.Count < 3) return;
            int c = AddVertex(m, loop.Aggregate(Vector3.Zero, (s, v) => s + V(m, v)) / loop.Count);
            m.Triangles = m.Triangles.Concat(Enumerable.Range(0, loop.Count).SelectMany(i => new[] { c, loop[(i + 1) % loop.Count], loop[i] })).ToArray();
        }

        /// <summary>Keeps the triangles that <paramref name="keep"/> accepts (by first index) and the vertices they use.</summary>
        internal static void Keep(MeshHandle m, Func<int, bool> keep)
        {
            var map = new Dictionary<int, int>();
            var positions = new List<float>();
            var triangles = new List<int>();
            for (int i = 0; i + 2 < m.Triangles.Length; i += 3)
            {
                if (!keep(i)) continue;
                for (int j = 0; j < 3; j++)
                {
                    int v = m.Triangles[i + j];
                    if (!map.TryGetValue(v, out int n))
                    {
                        map[v] = n = map.Count;
                        for (int c = 0; c < 3; c++) positions.Add(m.Positions[3 * v + c]);
                    }
                    triangles.Add(n);
                }
            }
            m.Positions = positions.ToArray();
            m.Triangles = triangles.ToArray();
        }
    }
}
