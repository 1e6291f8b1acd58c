/*
 * Converts WPF polyline geometry into g3 2D polygons. ToG3_SolidRegions adds the first segment of
 * each figure to a PlanarComplex as a polygon, then returns the solid regions it finds, as general
 * polygons that can hold holes.
 */
using at2.DotNet;
using at2.DotNet.Windows;
using g3;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Ralvirix.Environment.G3Extensions;

public static class PolygonConversions
{
    public static Polygon2d ToG3(this PolyLineSegment polyLineSegment)
    {
        return new Polygon2d(
            polyLineSegment.Points.Transform(p => new Vector2d(p.X, p.Y))
        );
    }

    public static List<GeneralPolygon2d> ToG3_SolidRegions(this PathGeometry pathGeometry)
    {
        var solution = new PlanarComplex();
        foreach (var figure in pathGeometry.Figures)
        {
            try
            {
                // Only the first segment of a figure is used. If it is not a PolyLineSegment,
                // Require fails, the error is reported and that figure is skipped while the rest
                // still convert.
                var segment = figure.Segments.FirstOrDefault() as PolyLineSegment;
                segment.Require("segment");
                solution.Add(segment.ToG3());
            }
            catch (Exception e)
            {
                e.DealMessageError();
            }
        }

        return solution.FindSolidRegions().Polygons;
    }
}
