/*
 * Meshes an implicit function with marching cubes over the given box, padded by two cell sizes on
 * every side. For example, cellSize 0.5 moves each face outward by 1.
 */
using g3;

namespace Ralvirix.Environment.G3Extensions;

public static class ImplicitFunction3dExtensions
{
    public static DMesh3 Render(this ImplicitFunction3d function, AxisAlignedBox3d bounds, double cellSize)
    {
        var m = new MarchingCubes
        {
            Implicit = function,
            CubeSize = cellSize,
            Bounds = bounds.Expanded(2 * cellSize),
        };
        m.Generate();
        return m.Mesh;
    }
}
