/*
 * Converts SharpDX vectors, boxes and seams to g3 types, and turns a g3 SimpleMesh into a Helix
 * MeshGeometry3D for display.
 */
using g3;
using Ralvirix.Environment.HelixExtensions;
using SharpDX;
using System.Linq;
using HelixToolkit.SharpDX.Core;

namespace Ralvirix.EasyModel.Models.Operations
{
    using at2.DotNet;
    using Ralvirix.Environment.Models;

    /// <summary>Conversions between g3 and sharpdx meshes</summary>
    public static class G3SharpDx
    {
        /// <summary>Conversions to g3 datatypes</summary>
        public static g3.Vector3d ToG3(this SharpDX.Vector3 v)
        {
            return new g3.Vector3d(v.X, v.Y, v.Z);
        }
        public static g3.AxisAlignedBox3d ToG3(this SharpDX.BoundingBox bb)
        {
            return new g3.AxisAlignedBox3d(bb.Minimum.ToG3(), bb.Maximum.ToG3());
        }
        public static g3.DCurve3 ToG3(this SurfaceSeam seam)
        {
            // Only the sample positions are kept; normals are dropped and the Closed flag carries
            // over.
            return new DCurve3(seam.Points.Select(p => p.Position.ToG3()), seam.Closed);
        }

        /// <summary> Conversion to SharpDX type</summary>
        public static MeshGeometry3D ToSharpDx(this SimpleMesh mesh)
        {
            var result = new MeshGeometry3D();
            // The flat double vertex list is narrowed to float before ToVectors groups it into
            // positions.
            result.Positions = new Vector3Collection(mesh.Vertices.Select(p => (float)p).ToVectors());
            result.Indices = new IntCollection(mesh.Triangles);
            if (mesh.HasVertexNormals)
            {
                result.Normals = new Vector3Collection(mesh.Normals.Select(p => (float)p).ToVectors());
            }
            else
            {
                // Without stored normals, Helix derives them from the positions and indices just
                // set.
                result.Normals = MeshGeometryHelper.CalculateNormals(result);
            }
            return result;
        }
    }
}
