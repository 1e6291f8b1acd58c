// Stand-in for geometry3Sharp (g3): the outcome of a mesh edit, and what an edge split made.
namespace g3
{
    public enum MeshResult
    {
        Ok = 0,
        Failed_NotATriangle = 1,
        Failed_NotAnEdge = 2,
    }

    public struct EdgeSplitInfo
    {
        /// <summary>The new vertex, and the new edge from it to the edge's old second vertex.</summary>
        public int vNew, eNewBN;
    }
}
