// Stand-in for At2MeshDllWrapper: editing managed meshes (copy, transform, weld, artifact removal, holes, selections).
using System;
using System.Collections.Generic;
using System.Linq;
using At2MeshDllWrapper.CommonTypes;

namespace At2MeshDllWrapper.Editing
{
    public static class Copy
    {
        public static MeshHandle CopyTriangleMesh(MeshHandle mesh) => new MeshHandle((float[])mesh.Positions.Clone(), (int[])mesh.Triangles.Clone());
    }

    public static class Transform
    {
        /// <summary>Moves the vertices by a row-major float[16] (translation in 12..14), in place.</summary>
        public static void TransformMesh(MeshHandle mesh, float[] matrix) => mesh.Positions = MeshOps.Transformed(mesh.Positions, matrix);
    }

    public static class Delete
    {
        /// <summary>Removes the connected pieces with fewer than <paramref name="threshold"/> vertices; the largest piece stays.</summary>
        public static void DeleteTriangleMeshArtifacts(MeshHandle mesh, int threshold)
        {
            int[] root = Enumerable.Range(0, MeshOps.VertexCount(mesh)).ToArray();
            int Find(int v) => root[v] == v ? v : root[v] = Find(root[v]);
            int[] t = mesh.Triangles;
            for (int i = 0; i + 2 < t.Length; i += 3)
            {
                root[Find(t[i + 1])] = Find(t[i]);
                root[Find(t[i + 2])] = Find(t[i]);
            }
            Dictionary<int, int> size = t.Distinct().GroupBy(Find).ToDictionary(g => g.Key, g => g.Count());
            int largest = size.Count == 0 ? -1 : size.OrderByDescending(s => s.Value).First().Key;
            MeshOps.Keep(mesh, i => Find(t[i]) == largest || size[Find(t[i])] >= threshold);
        }
    }

    public static class Merge
    {
        /// <summary>Welds vertices closer than <paramref name="epsilon"/> and drops the triangles that collapse.</summary>
        public static void DeleteTriangleMeshEpsilonDuplicateVertices(MeshHandle mesh, float epsilon = 1e-5f)
        {
            var cells = new Dictionary<(long, long, long), List<int>>();
            double size = Math.Max(epsilon, 1e-12);
            (long, long, long) Cell(System.Numerics.Vector3 p, int dx, int dy, int dz) =>
                ((long)Math.Floor(p.X / size) + dx, (long)Math.Floor(p.Y / size) + dy, (long)Math.Floor(p.Z / size) + dz);
            var map = new int[MeshOps.VertexCount(mesh)];
            for (int v = 0; v < map.Length; v++)
            {
                System.Numerics.Vector3 p = MeshOps.V(mesh, v);
                map[v] = v;
                for (int d = 0; d < 27 && map[v] == v; d++)
                    if (cells.TryGetValue(Cell(p, d % 3 - 1, d / 3 % 3 - 1, d / 9 - 1), out List<int> near))
                        foreach (int w in near)
                            if (System.Numerics.Vector3.Distance(p, MeshOps.V(mesh, w)) <= epsilon) { map[v] = w; break; }
                if (map[v] != v) continue;
                if (!cells.TryGetValue(Cell(p, 0, 0, 0), out List<int> own)) cells[Cell(p, 0, 0, 0)] = own = new List<int>();
                own.Add(v);
            }
            int[] t = mesh.Triangles = mesh.Triangles.Select(v => map[v]).ToArray();
            MeshOps.Keep(mesh, i => t[i] != t[i + 1] && t[i + 1] != t[i + 2] && t[i + 2] != t[i]);
        }
    }

    public static class Holes
    {
        public static Component[] TriangleMeshDetectHoles(MeshHandle mesh) =>
            MeshOps.BoundaryLoops(mesh.Triangles).Select(l => new Component { Indices = l.ToArray() }).ToArray();

        /// <summary>Closes the hole with a fan around its centroid, in place.</summary>
        public static void RepairTriangleMeshFillHole(MeshHandle mesh, Component hole) => MeshOps.FillFan(mesh, hole.Indices);
    }

    public static class Selection
    {
        /// <summary>The selection grown by <paramref name="rings"/> rings of neighbouring vertices.</summary>
        public static int[] TriangleMeshSelectionVertexDilate(MeshHandle mesh, int[] vertexSelection, int rings)
        {
            HashSet<int>[] neighbours = MeshOps.Neighbours(mesh);
            var selected = new HashSet<int>(vertexSelection);
            for (int r = 0; r < rings; r++) selected.UnionWith(selected.SelectMany(v => neighbours[v]).ToList());
            return selected.OrderBy(v => v).ToArray();
        }

        /// <summary>The longest border loop of the triangles whose vertices are all selected, vertex by vertex.</summary>
        public static int[] TriangleMeshSelectWayFromVertexSelectionBorder(MeshHandle mesh, int[] vertexSelection)
        {
            var selected = new HashSet<int>(vertexSelection);
            int[] t = mesh.Triangles;
            List<int> inside = Enumerable.Range(0, t.Length / 3).Where(i => selected.Contains(t[3 * i]) && selected.Contains(t[3 * i + 1]) && selected.Contains(t[3 * i + 2]))
                .SelectMany(i => new[] { t[3 * i], t[3 * i + 1], t[3 * i + 2] }).ToList();
            return MeshOps.BoundaryLoops(inside).OrderByDescending(l => l.Count).FirstOrDefault()?.ToArray() ?? new int[0];
        }
    }
}
