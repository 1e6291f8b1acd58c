/*
 * Turns text into outlines made only of straight lines: WPF builds the glyph geometry and flattens
 * its curves within the tolerance, and each flattened figure is then rebuilt from its points as
 * one polyline.
 */
using System.Windows;
using System.Windows.Media;

namespace at2.DotNet.Windows
{
    public static class GeometryExtensions
    {
        /// <summary>
        /// The text's glyph outlines, flattened within the tolerance, as one PolyLineSegment (starting at the
        /// figure's start point) per figure.
        /// </summary>
        public static PathGeometry ToPolyGeometry(this FormattedText pText, Point pOrigin, double pTolerance)
        {
            PathGeometry lFlat = pText.BuildGeometry(pOrigin).GetFlattenedPathGeometry(pTolerance, ToleranceType.Absolute);
            // Keeps the fill rule, so the holes inside glyphs stay holes.
            PathGeometry lResult = new PathGeometry { FillRule = lFlat.FillRule };
            foreach (PathFigure lFigure in lFlat.Figures)
            {
                PointCollection lPoints = new PointCollection { lFigure.StartPoint };
                foreach (PathSegment lSegment in lFigure.Segments)
                {
                    // Only polyline and line segments add points here; any other kind of segment
                    // adds none.
                    if (lSegment is PolyLineSegment lPoly)
                        foreach (Point lPoint in lPoly.Points)
                            lPoints.Add(lPoint);
                    else if (lSegment is LineSegment lLine)
                        lPoints.Add(lLine.Point);
                }
                // Closed figures stay closed. The polyline's first point repeats the figure's
                // start point.
                lResult.Figures.Add(new PathFigure(lFigure.StartPoint, new[] { new PolyLineSegment(lPoints, true) }, lFigure.IsClosed));
            }
            return lResult;
        }
    }
}
