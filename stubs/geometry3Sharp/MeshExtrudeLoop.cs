// Stand-in for geometry3Sharp (g3): extruding a boundary loop or a whole open surface, and filling a hole with a fan.
using System;
using System.Collections.Generic;
using System.Linq;

namespace g3
{
    /// <summary>Adds a ring of vertices at PositionF of the loop's vertices and joins it to the loop by a strip.</summary>
    public class MeshExtrudeLoop
    {
        public DMesh3 Mesh;
        public EdgeLoop Loop;
        public EdgeLoop NewLoop;
        public Func<Vector3d, Vector3f, int, Vector3d> PositionF = (pos, normal, vid) => pos + normal;

        public MeshExtrudeLoop(DMesh3 mesh, EdgeLoop loop) { Mesh = mesh; Loop = loop; }

        public bool Extrude(int group_id = -1)
        {
            int[] v = Loop.Vertices, nv = new int[v.Length];
            for (int i = 0; i < v.Length; i++)
                nv[i] = Mesh.AppendVertex(new NewVertexInfo(PositionF(Mesh.GetVertex(v[i]), Mesh.GetVertexNormal(v[i]), v[i]),
                    Mesh.GetVertexNormal(v[i]), Mesh.GetVertexColor(v[i])));
            bool ok = true;
            for (int i = 0; i < v.Length; i++)
            {
                int j = (i + 1) % v.Length;
                ok &= Mesh.AppendTriangle(v[j], v[i], nv[i], group_id) >= 0;
                ok &= Mesh.AppendTriangle(v[j], nv[i], nv[j], group_id) >= 0;
            }
            NewLoop = EdgeLoop.FromVertices(Mesh, nv);
            return ok;
        }
    }

    /// <summary>Closes an open surface into a solid: a reversed copy at ExtrudedPositionF, joined along the boundary.</summary>
    public class MeshExtrudeMesh
    {
        public DMesh3 Mesh;
        public Func<Vector3d, Vector3f, int, Vector3d> ExtrudedPositionF = (pos, normal, vid) => pos + normal;

        public MeshExtrudeMesh(DMesh3 mesh) { Mesh = mesh; }

        public bool Extrude(int group_id = -1)
        {
            List<(int a, int b)> boundary = Mesh.EdgeIndices().Where(Mesh.IsBoundaryEdge).Select(Mesh.BoundaryEdgeV).ToList();
            var map = new Dictionary<int, int>();
            foreach (int v in Mesh.VertexIndices().ToList())
                map[v] = Mesh.AppendVertex(new NewVertexInfo(ExtrudedPositionF(Mesh.GetVertex(v), Mesh.GetVertexNormal(v), v),
                    (Vector3f)(-(Vector3d)Mesh.GetVertexNormal(v)), Mesh.GetVertexColor(v)));
            bool ok = true;
            foreach (int t in Mesh.TriangleIndices().ToList())
            {
                Index3i tv = Mesh.GetTriangle(t);
                ok &= Mesh.AppendTriangle(map[tv.a], map[tv.c], map[tv.b], group_id) >= 0;
            }
            foreach ((int a, int b) in boundary)
            {
                ok &= Mesh.AppendTriangle(b, a, map[a], group_id) >= 0;
                ok &= Mesh.AppendTriangle(b, map[a], map[b], group_id) >= 0;
            }
            return ok;
        }
    }

    /// <summary>Fills a boundary loop with a fan around the loop's centroid.</summary>
    public class SimpleHoleFiller
    {
        public DMesh3 Mesh;
        public EdgeLoop Loop;
        public int NewVertex = DMesh3.InvalidID;

        public SimpleHoleFiller(DMesh3 mesh, EdgeLoop loop) { Mesh = mesh; Loop = loop; }

        public bool Fill(int group_id = -1)
        {
            int[] v = Loop.Vertices;
            Vector3d c = Vector3d.Zero;
            foreach (int vid in v) c += Mesh.GetVertex(vid) / v.Length;
            NewVertex = Mesh.AppendVertex(c);
            bool ok = true;
            for (int i = 0; i < v.Length; i++) ok &= Mesh.AppendTriangle(NewVertex, v[(i + 1) % v.Length], v[i], group_id) >= 0;
            return ok;
        }
    }
}
