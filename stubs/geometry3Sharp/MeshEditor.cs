// Stand-in for geometry3Sharp (g3): appending meshes, selections, transforms and a plane cut.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace g3
{
    public class MeshEditor
    {
        public DMesh3 Mesh;

        public MeshEditor(DMesh3 mesh) { Mesh = mesh; }

        /// <summary>Appends a copy of <paramref name="appendMesh"/>; returns the new id of each of its vertex ids.</summary>
        public int[] AppendMesh(IMesh appendMesh, int appendGID = -1)
        {
            var map = new int[appendMesh.MaxVertexID];
            foreach (int v in appendMesh.VertexIndices())
                map[v] = Mesh.AppendVertex(new NewVertexInfo(appendMesh.GetVertex(v), appendMesh.GetVertexNormal(v), default(Vector3f)) { bHaveC = false });
            foreach (int t in appendMesh.TriangleIndices())
            {
                Index3i tv = appendMesh.GetTriangle(t);
                Mesh.AppendTriangle(map[tv.a], map[tv.b], map[tv.c], appendGID);
            }
            return map;
        }
    }

    public class MeshVertexSelection
    {
        public DMesh3 Mesh;
        readonly HashSet<int> selected = new HashSet<int>();

        public MeshVertexSelection(DMesh3 mesh) { Mesh = mesh; }

        public void Select(IEnumerable<int> vertices) => selected.UnionWith(vertices);

        public bool IsSelected(int vid) => selected.Contains(vid);
    }

    /// <summary>The triangles with at least minCount selected vertices, listed when constructed.</summary>
    public class MeshFaceSelection : IEnumerable<int>
    {
        readonly List<int> selected;

        public MeshFaceSelection(DMesh3 mesh, MeshVertexSelection convertV, int minCount = 3)
        {
            selected = mesh.TriangleIndices().Where(t =>
            {
                Index3i tv = mesh.GetTriangle(t);
                return (convertV.IsSelected(tv.a) ? 1 : 0) + (convertV.IsSelected(tv.b) ? 1 : 0) + (convertV.IsSelected(tv.c) ? 1 : 0) >= minCount;
            }).ToList();
        }

        public IEnumerator<int> GetEnumerator() => selected.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Moves the vertices (and turns the normals) of a mesh in place.</summary>
    public static class MeshTransforms
    {
        public static void Translate(DMesh3 mesh, Vector3d v)
        {
            foreach (int vid in mesh.VertexIndices()) mesh.SetVertex(vid, mesh.GetVertex(vid) + v);
        }

        public static void Translate(DMesh3 mesh, double tx, double ty, double tz) => Translate(mesh, new Vector3d(tx, ty, tz));

        public static void Rotate(DMesh3 mesh, Vector3d origin, Quaterniond rotation)
        {
            foreach (int vid in mesh.VertexIndices())
            {
                mesh.SetVertex(vid, origin + rotation * (mesh.GetVertex(vid) - origin));
                mesh.SetVertexNormal(vid, (Vector3f)(rotation * mesh.GetVertexNormal(vid)));
            }
        }
    }

    /// <summary>Removes the part of a mesh on the normal's side of a plane, splitting the triangles the plane crosses;
    /// CutLoops are the boundary loops left on the plane.</summary>
    public class MeshPlaneCut
    {
        public DMesh3 Mesh;
        public Vector3d PlaneOrigin, PlaneNormal;
        public List<EdgeLoop> CutLoops = new List<EdgeLoop>();

        public MeshPlaneCut(DMesh3 mesh, Vector3d origin, Vector3d normal) { Mesh = mesh; PlaneOrigin = origin; PlaneNormal = normal; }

        public bool Cut()
        {
            const double eps = 1e-8;
            double D(int v) => Vector3d.Dot(Mesh.GetVertex(v) - PlaneOrigin, PlaneNormal);
            for (int e = 0, n = Mesh.MaxEdgeID; e < n; e++)
            {
                if (!Mesh.IsEdge(e)) continue;
                (int a, int b) = Mesh.GetEdgeV(e);
                double da = D(a), db = D(b);
                if ((da < -eps && db > eps) || (da > eps && db < -eps)) Mesh.SplitEdge(e, out _, da / (da - db));
            }
            foreach (int t in Mesh.TriangleIndices())
            {
                Index3i tv = Mesh.GetTriangle(t);
                if (D(tv.a) > eps || D(tv.b) > eps || D(tv.c) > eps) Mesh.RemoveTriangle(t, true, false);
            }
            CutLoops = new MeshBoundaryLoops(Mesh).Where(l => l.Vertices.All(v => Math.Abs(D(v)) <= eps)).ToList();
            // Always true here; g3's MeshPlaneCut reports a failed loop extraction through its
            // CutLoopsFailed flag.
            return true;
        }
    }
}
