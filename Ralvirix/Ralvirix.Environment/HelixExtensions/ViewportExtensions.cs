using System;
using System.Collections.Generic;
using System.Linq;
using at2.DotNet;
using HelixToolkit.SharpDX.Core;
using HelixToolkit.SharpDX.Core.Model.Scene;
using HelixToolkit.Wpf.SharpDX;
using SharpDX;
using Point3D = System.Windows.Media.Media3D.Point3D;
using Vector3D = System.Windows.Media.Media3D.Vector3D;
using Viewport3DX = HelixToolkit.Wpf.SharpDX.Viewport3DX;

namespace Ralvirix.Environment.HelixExtensions;

public static class ViewportExtensions
{
    /// <summary>
    /// this method helps ZoomNode do what would have been expected
    /// expands pFallback to encapsulate all nodes in the hierarchy of pNode
    /// </summary>
    public static void ZoomNode(this Viewport3DX pViewport, SceneNode pNode, BoundingSphere pFallback)
    {
        var fallback = pFallback;
        foreach (var node in pNode.GetSceneNodeByType<MeshNode>())
        {
            if (node.Geometry==null) continue;
            var b = node.Geometry.BoundingSphere;
            // The center is averaged pairwise with each mesh in turn, so later meshes weigh more.
            // The radius is the largest single one, not a true enclosing sphere.
            fallback.Center = (fallback.Center + b.Center) * 0.5f;
            fallback.Radius = Math.Max(fallback.Radius, b.Radius);
        }

        pViewport.ZoomExtents(fallback.Center.ToPoint3D(), fallback.Radius);
    }
    
    /// <summary>
    /// returns vertex indices whose normals point toward the camera (to avoid clipping effects)
    /// </summary>
    public static IEnumerable<int> FilterFront(this Viewport3DX pViewport, MeshGeometry3D pMesh, Matrix pMatrixToApply, IEnumerable<int> pVertexIndices)
    {
        foreach (var p in pVertexIndices)
            if (pViewport.IsFront(pMesh, pMatrixToApply, p))
                yield return p;
    }

    public static bool IsFront(this Viewport3DX pViewport, MeshGeometry3D pMesh, Matrix pMatrixToApply, int pVertexIndex)
    {
        // r is the view ray from the camera to the transformed vertex.
        var r = Vector3.TransformCoordinate(pMesh.Positions[pVertexIndex], pMatrixToApply) - pViewport.Camera.Position.ToVector3();
        r.Normalize();
        // A normal opposing the view ray faces the camera. Normals must exist for every vertex
        // index.
        if (Vector3.Dot(Vector3.TransformNormal(pMesh.Normals[pVertexIndex], pMatrixToApply), r) < 0)
            return true;
        return false;
    }

    public static bool IsFront(this Viewport3DX pViewport, MeshGeometry3D pMesh, Matrix pMatrixToApply, Tuple<int,int,int> pTriangle)
    {
        var indices = new[] { pTriangle.Item1, pTriangle.Item2, pTriangle.Item3 };
        // A triangle counts as front only when all three of its vertices face the camera.
        if (pViewport.FilterFront(pMesh, pMatrixToApply, indices).Count() < indices.Length)
            return false;
        return true;
    }


    /// <summary>
    /// this is the only method in this extension-class that does not bring its own matrix to apply. Use Matrix.Identity.
    /// points at repeat (for reuse) that are not hit by the intersection test are not seen as visible
    /// points can be on other scene nodes than the one of the viewport.
    /// </summary>
    public static IEnumerable<int> FilterVisible(this Viewport3DX viewport, Vector3Collection pointsWS, IEnumerable<int> indicesToTest)
    {
        foreach (var i in indicesToTest)
        {
            var vWS = pointsWS[i];
            var p = viewport.Project(vWS);
            // Only the first hit under the projected point counts. A point with no hit is treated
            // as not visible.
            var r = viewport.FindHits(p)?.FirstOrDefault();
            if (r==null) continue;
            // The world-space hit must lie within a Manhattan distance of 2 of the point,
            // otherwise something else occludes it.
            if (MathF.Abs(vWS.X-r.PointHit.X) + MathF.Abs(vWS.Y - r.PointHit.Y) + MathF.Abs(vWS.Z - r.PointHit.Z) <= 2)
                yield return i;
        }
    }
}
