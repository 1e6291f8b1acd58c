/*
 * Implicit function whose value is the Euclidean distance to the nearest triangle of a mesh minus
 * Tickness. For example, with Tickness 1, a point 3 units away gives 2, and points closer than 1
 * are negative.
 */
using System;
using g3;

namespace Ralvirix.Environment.G3Extensions;

public class SkinSdf : ImplicitFunction3d
{
    private readonly DMesh3 _Lid;
    private readonly DMeshAABBTree3 _LidSearch;

    public SkinSdf(DMesh3 lid)
    {
        _Lid = lid;
        _LidSearch = new DMeshAABBTree3(lid, true);
    }

    public double Tickness { get; set; }

    public double Value(ref Vector3d pt)
    {
        Abbreviations.ClosestInfo(out var info, _Lid, _LidSearch, pt);
        return Math.Sqrt(info.DistanceSquared) - Tickness;
    }
}
