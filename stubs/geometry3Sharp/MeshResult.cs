// Stand-in for geometry3Sharp (g3): the result of a DMesh3 edit.
namespace g3
{
    public enum MeshResult
    {
        Ok = 0,
        Failed_NotATriangle = 1,
    }
}
