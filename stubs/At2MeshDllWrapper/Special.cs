// Stand-in for At2MeshDllWrapper: plain stand-ins of the dental operations, each giving a valid mesh built from its input.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace At2MeshDllWrapper.Special
{
    public static class Stumps
    {
        public struct DetectParams
        {
            public float[] Values;
        }

        public static DetectParams DetectParamsNamed(float p0, float p1, float p2, float p3, float p4, float p5) =>
            new DetectParams { Values = new[] { p0, p1, p2, p3, p4, p5 } };

        /// <summary>The vertices reached from the start vertices while the vertex normal keeps a cosine of at least
        /// Values[0] to the start's mean normal.</summary>
        public static int[] DetectTriangleMeshStump(MeshHandle mesh, int[] startVertices, DetectParams parameters)
        {
            float[] n = MeshOps.Normals(mesh);
            Vector3 N(int v) => new Vector3(n[3 * v], n[3 * v + 1], n[3 * v + 2]);
            Vector3 reference = Vector3.Normalize(startVertices.Aggregate(Vector3.Zero, (s, v) => s + N(v)));
            HashSet<int>[] neighbours = MeshOps.Neighbours(mesh);
            var region = new HashSet<int>(startVertices);
            var queue = new Queue<int>(startVertices);
            while (queue.Count > 0)
                foreach (int w in neighbours[queue.Dequeue()])
                    if (Vector3.Dot(N(w), reference) >= parameters.Values[0] && region.Add(w)) queue.Enqueue(w);
            return region.OrderBy(v => v).ToArray();
        }

        /// <summary>A copy of the lid with its holes filled.</summary>
        public static MeshHandle CreateStump(MeshHandle lid, float[] parameters)
        {
            if (lid == null || lid.Triangles.Length == 0) throw new InvalidOperationException("the lid has no triangles");
            MeshHandle stump = Editing.Copy.CopyTriangleMesh(lid);
            foreach (List<int> hole in MeshOps.BoundaryLoops(lid.Triangles)) MeshOps.FillFan(stump, hole);
            return stump;
        }
    }

    public static class Jaws
    {
        /// <summary>In place: the longest border is carried, widened by socketExpansion, to a flat socket socketHeight beyond
        /// the scan (against its mean normal) and closed there; other holes are filled.</summary>
        public static void CreateBase(MeshHandle jaw, float socketHeight, float socketExpansion)
        {
            List<List<int>> loops = MeshOps.BoundaryLoops(jaw.Triangles).OrderByDescending(l => l.Count).ToList();
            if (loops.Count == 0) return;
            float[] n = MeshOps.Normals(jaw);
            Vector3 up = Vector3.Zero;
            for (int v = 0; v < n.Length / 3; v++) up += new Vector3(n[3 * v], n[3 * v + 1], n[3 * v + 2]);
            Vector3 down = up == Vector3.Zero ? -Vector3.UnitY : -Vector3.Normalize(up);
            float level = Enumerable.Range(0, MeshOps.VertexCount(jaw)).Max(v => Vector3.Dot(MeshOps.V(jaw, v), down)) + socketHeight;
            List<int> border = loops[0];
            Vector3 centre = border.Aggregate(Vector3.Zero, (s, v) => s + MeshOps.V(jaw, v)) / border.Count;
            var ring = new List<int>();
            foreach (int v in border)
            {
                Vector3 p = MeshOps.V(jaw, v), q = p + down * (level - Vector3.Dot(p, down)), outward = q - centre;
                outward -= down * Vector3.Dot(outward, down);
                ring.Add(MeshOps.AddVertex(jaw, outward == Vector3.Zero ? q : q + Vector3.Normalize(outward) * socketExpansion));
            }
            jaw.Triangles = jaw.Triangles.Concat(Enumerable.Range(0, border.Count).SelectMany(i =>
            {
                int j = (i + 1) % border.Count;
                return new[] { border[j], border[i], ring[i], border[j], ring[i], ring[j] };
            })).ToArray();
            MeshOps.FillFan(jaw, ring);
            foreach (List<int> hole in loops.Skip(1)) MeshOps.FillFan(jaw, hole);
        }
    }

    public static class Implants
    {
        /// <summary>In place: moves the vertices out by clearance along their normals and the lower half down by length.</summary>
        public static void ExtrudeModellanalog(MeshHandle mesh, float length = 20, float clearance = 0)
        {
            float[] n = MeshOps.Normals(mesh), p = mesh.Positions;
            float middle = p.Length == 0 ? 0 : (p.Where((_, i) => i % 3 == 1).Min() + p.Where((_, i) => i % 3 == 1).Max()) / 2;
            for (int i = 0; i < p.Length; i++) p[i] += n[i] * clearance;
            for (int i = 1; i < p.Length; i += 3) if (p[i] < middle) p[i] -= length;
        }
    }

    public static class Gingivas
    {
        /// <summary>A copy of the lid moved in by spacing against its normals.</summary>
        public static MeshHandle CreateGingivaStamp(MeshHandle lid, float longRunEps, float spacing, float fullSpacing, float depthFactor)
        {
            MeshHandle stamp = Editing.Copy.CopyTriangleMesh(lid);
            float[] n = MeshOps.Normals(lid);
            for (int i = 0; i < n.Length; i++) stamp.Positions[i] -= n[i] * spacing;
            return stamp;
        }
    }
}
