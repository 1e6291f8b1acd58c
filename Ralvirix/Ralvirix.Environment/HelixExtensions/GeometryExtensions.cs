using System;
using System.Collections.Generic;
using System.Linq;
using HelixToolkit.SharpDX.Core;
using HelixToolkit.SharpDX.Core.Model.Scene;
using SharpDX;

namespace Ralvirix.Environment.HelixExtensions;

/// <summary>
/// Conversions and edits of Helix geometry for the mesh library and the models.
/// </summary>
public static class GeometryExtensions
{
    /// <summary>
    /// x, y and z of each vector in turn.
    /// </summary>
    public static float[] ToFloatArray(this Vector3Collection p)
    {
        var rv = new float[p.Count * 3];
        for (int i = 0; i < p.Count; i++)
        {
            rv[i * 3] = p[i].X;
            rv[i * 3 + 1] = p[i].Y;
            rv[i * 3 + 2] = p[i].Z;
        }
        return rv;
    }

    public static int[] ToIntArray(this IntCollection p) => p.ToArray();

    /// <summary>
    /// Consecutive x, y, z triples as vectors; an incomplete last triple is dropped.
    /// </summary>
    public static IEnumerable<Vector3> ToVectors(this IEnumerable<float> p)
    {
        var v = new float[3];
        int n = 0;
        foreach (var f in p)
        {
            v[n++] = f;
            if (n < 3) continue;
            n = 0;
            yield return new Vector3(v[0], v[1], v[2]);
        }
    }

    /// <summary>
    /// For Vector3.Transform(v, Matrix), which gives a Vector4: keeps x, y and z of each result.
    /// </summary>
    public static IEnumerable<Vector3> Transform(this IEnumerable<Vector3> p, Func<Vector3, Vector4> pFunc)
    {
        foreach (var v in p)
        {
            var r = pFunc(v);
            yield return new Vector3(r.X, r.Y, r.Z);
        }
    }

    /// <summary>
    /// Gives every vertex the colour.
    /// </summary>
    public static void Paint(this MeshGeometry3D p, Color4 pColor)
    {
        p.Colors = new Color4Collection(Enumerable.Repeat(pColor, p.Positions?.Count ?? 0));
    }

    /// <summary>
    /// A copy placed by the matrix; the source stays as it is.
    /// </summary>
    public static MeshGeometry3D Transformed(this MeshGeometry3D p, Matrix pMatrix)
    {
        return new MeshGeometry3D
        {
            Positions = new Vector3Collection(p.Positions.Select(v => Vector3.TransformCoordinate(v, pMatrix))),
            Indices = new IntCollection(p.Indices),
            Normals = p.Normals == null ? null : new Vector3Collection(p.Normals.Select(n => Vector3.Normalize(Vector3.TransformNormal(n, pMatrix)))),
            Colors = p.Colors == null ? null : new Color4Collection(p.Colors),
        };
    }

    /// <summary>
    /// Shifts the positions so that pOrigin becomes the origin.
    /// </summary>
    public static void MoveOrigin(this MeshGeometry3D p, Vector3 pOrigin)
    {
        p.Positions = new Vector3Collection(p.Positions.Select(v => v - pOrigin));
    }

    /// <summary>
    /// The box around the meshes of the node and its descendants, taken through their total model matrices when
    /// pInWorldSpace is set; null when there is no mesh with positions.
    /// </summary>
    public static BoundingBox? TotalBoundingBox(this SceneNode pNode, bool pInWorldSpace)
    {
        BoundingBox? rv = null;
        foreach (var node in pNode.GetSceneNodeByType<MeshNode>())
        {
            if (!(node.Geometry?.Positions?.Count > 0)) continue;
            var b = node.Geometry.Bound;
            if (pInWorldSpace)
                b = BoundingBox.FromPoints(b.GetCorners().Select(c => Vector3.TransformCoordinate(c, node.TotalModelMatrix)).ToArray());
            rv = rv.HasValue ? BoundingBox.Merge(rv.Value, b) : b;
        }
        return rv;
    }
}
