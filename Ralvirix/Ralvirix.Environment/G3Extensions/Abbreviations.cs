/*
 * Finds the triangle of a mesh nearest to a point through its spatial index, then returns the
 * exact point-to-triangle distance result for that triangle.
 */
using g3;

namespace Ralvirix.Environment.G3Extensions;

public static class Abbreviations
{
    public static void ClosestInfo(out DistPoint3Triangle3 result, DMesh3 mesh, ISpatial spatial, Vector3d toPoint)
    {
        var index = spatial.FindNearestTriangle(toPoint);
        result=MeshQueries.TriangleDistance(mesh,index,toPoint);
    }
}
