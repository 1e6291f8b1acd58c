using System;
using g3;

namespace Ralvirix.Environment.G3Extensions;

/// <summary>
/// The balloon wants a sdf whose outer el::Boundary gathers vertices and disconnects them at points of flat normal,
/// and whose bottom is sealed with a flat lid Everything below the el::Boundary is considered inside.
/// 
/// To get comparable results, the functions incorporate EUCLIDIAN DISTANCE from L1-neighborhood(face, not vertex!)
/// (this mesh stands for a point set in space) to the new surface, amplified by a modificator if the (face) normal points
/// toward the new mesh, (positive due to L1-distance_
/// 
/// this incidentally fulfills the requirement of positive values in sensitive parts of the bounding volume.
/// The tradeoff is that the returned value is not the true SDF (but it can be if we manage to find a valid L1 metric that
/// also gets convex curves...)
/// 
/// </summary>
public class HalfOpenSdf_L1 : ImplicitFunction3d
{
    private readonly DMesh3 _Lid;
    private readonly DMeshAABBTree3 _LidSearch;

    public HalfOpenSdf_L1(DMesh3 lid, DMeshAABBTree3 spatial = null)
    {
        _Lid = lid;
        // A spatial tree is built from the lid when the caller passes none. A supplied tree must
        // index the same mesh.
        spatial ??= new DMeshAABBTree3(lid, true);
        _LidSearch = spatial;
    }

    public double Value(ref Vector3d pt)
    {
        return Function(_Lid, _LidSearch, ref pt);
    }

    public static double Function(DMesh3 surface, DMeshAABBTree3 spatial, ref Vector3d pt)
    {
        Abbreviations.ClosestInfo(out var info, surface, spatial, pt);
        var diff = info.TriangleClosest - pt;
        // The L1 length is used as the distance, so values are not Euclidean.
        var distanceL1 = diff.LengthL1;
        var normalDot = Vector3d.Dot(diff, info.Triangle.Normal);
        // The sign is positive when the query point lies on the side the triangle normal points to
        // (diff opposes the normal), and negative otherwise.
        return distanceL1 * (normalDot <= 0 ? 1 : -1);
    }
}
