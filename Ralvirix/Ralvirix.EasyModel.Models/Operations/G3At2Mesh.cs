/*
 * Converts meshes between g3 DMesh3 and native At2 handles as flat arrays of three floats per
 * vertex and three indices per triangle. ToG3 reads positions, normals and indices out of a
 * handle. ToAt2 and SetFromG3 write flattened g3 buffers into a new or existing handle, passing no
 * normals.
 */
namespace Ralvirix.EasyModel.Models.Operations
{
    using at2.DotNet;
    using At2MeshDllWrapper;
    using At2MeshDllWrapper.CommonTypes;
    using g3;
    using System;
    using System.Linq;

    /// <summary>Conversions between g3 and at2 meshes</summary>
    public static class G3At2Mesh
    {
        /// <summary>Creates a treatable g3 mesh from the provided At2 mesh. Changes to p (positions) after this call will not be reflected in the result.</summary>
        public static g3.DMesh3 ToG3(this At2MeshDllWrapper.MeshHandle p)
        {
            var v0 = Mesh.ReadTriangleMeshVertexPosition(p.Value);
            var vN = Mesh.ReadTriangleMeshVertexNormals(p.Value);
            var t = Mesh.ReadTriangleMeshTriangleIndices(p.Value);

            return DMesh3Builder.Build(
                IArray<float>.ToSafe(v0),
                IArray<int>.ToSafe(t),
                IArray<float>.ToSafe(vN));
        }

        public static At2MeshDllWrapper.MeshHandle ToAt2(this g3.DMesh3 p, bool isAlreadyCompact = false)
        {
            DMesh3 m;
            if (isAlreadyCompact)
            {
                m = p;
            }
            else
            {
                try
                {
                    // Compacting removes the gaps that deleted vertices or triangles leave, so the
                    // flat buffers index contiguously.
                    m = new DMesh3(p, true, true, false, false);
                }
                catch (Exception e)
                {
                    // If the compacting copy fails, the error is reported and the mesh is used as
                    // it is.
                    ExceptionErrorHandling.DealMessageError(e);
                    m = p;
                }
            }
            return Mesh.CreateTriangleMesh(
               m.VerticesFlat(),
               m.TrianglesFlat());
        }

        public static void SetFromG3(this At2MeshDllWrapper.MeshHandle p, g3.DMesh3 to)
        {
            // The buffers are written as they are, without the compacting copy that ToAt2 makes.
            Mesh.UpdateTriangleMesh(p, to.VerticesFlat(), to.TrianglesFlat());
        }

        public static float[] VerticesFlat(this g3.DMesh3 p)
        {
            // Each double coordinate is narrowed to float.
            return p.VerticesBuffer.Select(a => (float)a).ToArray();
        }

        public static int[] TrianglesFlat(this g3.DMesh3 p)
        {
            return p.TrianglesBuffer.ToArray();
        }
    }
}
