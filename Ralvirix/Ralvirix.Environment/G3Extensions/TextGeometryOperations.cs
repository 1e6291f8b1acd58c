/*
 * Turns formatted text into one flat triangle mesh. The glyph outlines are flattened to polylines
 * within the tolerance and grouped into solid regions. Each region goes through the caller's 2D
 * transform, then is triangulated and appended.
 */
using System;
using at2.DotNet.Windows;
using g3;
using SharpDX;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Point = System.Windows.Point;

namespace Ralvirix.Environment.G3Extensions;

public static class TextGeometryOperations
{

    public static DMesh3 ToG3(this FormattedText text, double tolerance, Func<Vector2d, Vector2d> transform)
    {
        List<GeneralPolygon2d> polygons = text.ToPolyGeometry(new(), tolerance).ToG3_SolidRegions();
        MeshEditor editor = new(new DMesh3());
        foreach (var p in polygons)
        {
            // The polygon is transformed in place, before triangulation, so the mesh is built from
            // transformed coordinates.
            p.Transform(transform);
            TriangulatedPolygonGenerator generator = new() {Polygon = p, WantUVs = false};
            editor.AppendMesh(generator.Generate().MakeDMesh());
        }

        return editor.Mesh;
    }

    static Vector3 PointToVectorAlongXY(Point p) => new Vector3((float) p.X, (float) p.Y, 0);
}
