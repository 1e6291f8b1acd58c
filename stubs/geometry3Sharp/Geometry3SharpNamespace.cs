// Stand-in for geometry3Sharp: the namespace geometry3Sharp, which callers import without taking anything from it.
namespace geometry3Sharp
{
    public static class Geometry3SharpNamespace
    {
    }
}
