/*
 * Helpers on g3 meshes: one turns a mesh into a trilinearly sampled signed-distance grid, the
 * other subdivides one edge by repeated midpoint splits.
 */
using g3;
using System;

namespace Ralvirix.Environment.G3Extensions;

public static class DMesh3Extensions
{
    public static DenseGridTrilinearImplicit ToImplicit(this DMesh3 mesh,
        double cellSize, 
        MeshSignedDistanceGrid.InsideModes insideMode=MeshSignedDistanceGrid.InsideModes.ParityCount,
        MeshSignedDistanceGrid.ComputeModes computeMode = MeshSignedDistanceGrid.ComputeModes.NarrowBandOnly,
        DMeshAABBTree3 spatial=null)
    {
        // By default, distances are computed only in a narrow band around the surface, and inside
        // is decided by parity count; a given spatial tree is passed on to the grid.
        var grid = new MeshSignedDistanceGrid(mesh, cellSize, spatial)
            {ComputeMode = computeMode, InsideMode = insideMode};
        grid.Compute();
        return new(grid);
    }


    public static void SplitEdgeRecursive(this DMesh3 mesh,int edge,int count )
    {
        // Each call splits the edge at its midpoint, then recurses on both halves with count-1. A
        // count of n therefore gives 2^n-1 splits; for example, count 2 gives 3 splits and 4
        // segments.
        if (count <= 0) return;
        mesh.SplitEdge(edge, out var info, 0.5);
        count--;
        SplitEdgeRecursive(mesh,info.eNewBN,count);
        SplitEdgeRecursive(mesh,edge,count);
    }
} 
