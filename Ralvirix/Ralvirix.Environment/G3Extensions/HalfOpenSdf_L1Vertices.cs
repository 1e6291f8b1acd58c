using System;
using g3;

namespace Ralvirix.Environment.G3Extensions;

/// <summary>
/// convex vertices mean a smooth transition into the lid, thus a closed f(x)!<=0 surface below. concave corners are not
/// an issue because they get moved out of the circle first
/// </summary>
public class HalfOpenSdf_L1Vertices : ImplicitFunction3d
{
    private readonly DMesh3 _Lid;
    private readonly DMeshAABBTree3 _LidSearch;

    public HalfOpenSdf_L1Vertices(DMesh3 lid, DMeshAABBTree3 spatial = null)
    {
        _Lid = lid;
        spatial ??= new DMeshAABBTree3(lid, true);
        _LidSearch = spatial;
    }

    public double Value(ref Vector3d pt)
    {
        return Function(_Lid, _LidSearch, ref pt);
    }

    public static double Function(DMesh3 surface, DMeshAABBTree3 spatial, ref Vector3d pt)
    {
        // Uses the nearest vertex and its vertex normal in place of the nearest face, giving the
        // same sign rule as the face version.
        var index = spatial.FindNearestVertex(pt);
        var diff = surface.GetVertex(index) - pt;
        var distanceL1 = diff.LengthL1;
        // The mesh needs vertex normals for GetVertexNormal to be meaningful.
        var normalDot = Vector3d.Dot(diff, surface.GetVertexNormal(index));
        return distanceL1 * (normalDot <= 0 ? 1 : -1);
    }
}
