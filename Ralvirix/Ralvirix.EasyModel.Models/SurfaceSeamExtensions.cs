/*
 * Builds derived data from a SurfaceSeam. SampleAndSnap routes the seam's points across a surface
 * graph into a new seam. The other three methods turn a seam into display geometry: a tube built
 * by Helix MeshBuilder, a tube built by g3 TubeGenerator, or two offset polylines. With fewer than
 * two points, SampleAndSnap returns the input and the others return null.
 */
using at2.DotNet;
using At2MeshDllWrapper;
using g3;
using HelixToolkit.SharpDX.Core;
using Ralvirix.EasyModel.Models.Operations;
using Ralvirix.Environment.HelixExtensions;
using SharpDX;
using System;

namespace Ralvirix.EasyModel.Models
{
    public static class SurfaceSeamExtensions
    {
        public static SurfaceSeam SampleAndSnap(this SurfaceSeam model, GraphHandle surface)
        {
            if (model.Points.Count < 2)
            {
                return model;
            }

            // A closed seam gets its first point appended again, so four closed points fill 5 × 3
            // = 15 floats and the path returns to its start.
            float[] source = new float[(model.Points.Count + (model.Closed ? 1 : 0)) * 3];
            for (int i = 0; i < model.Points.Count; ++i)
            {
                source[i * 3 + 0] = model.Points[i].Position.X;
                source[i * 3 + 1] = model.Points[i].Position.Y;
                source[i * 3 + 2] = model.Points[i].Position.Z;
            }
            if (model.Closed)
            {
                source[source.Length - 3] = model.Points[0].Position.X;
                source[source.Length - 2] = model.Points[0].Position.Y;
                source[source.Length - 1] = model.Points[0].Position.Z;
            }
            try
            {
                // The loop below reads one face index per output point, with three floats each of
                // position and normal.
                Graph.TriangleGraphFindPathDijkstra(surface, source, out int[] faces, out float[] resultPos, out float[] resultNormals);
                SurfaceSeam result = new SurfaceSeam { Closed = model.Closed };
                for (int i = 0; i < faces.Length; i++)
                {
                    result.Points.Add(new SurfaceSample { Position = new Vector3(resultPos[i * 3], resultPos[i * 3 + 1], resultPos[i * 3 + 2]), Normal = new Vector3(resultNormals[i * 3], resultNormals[i * 3 + 1], resultNormals[i * 3 + 2]), Source = faces[i] });
                }
                return result;
            }
            catch (Exception e)
            {
                // On failure the error is reported and the original, unsnapped seam is returned.
                ExceptionErrorHandling.DealMessageError(e);
            }

            return model;
        }

        public static MeshGeometry3D ToNoodleGeometry(this SurfaceSeam model)
        {
            if (model.Points.Count < 2)
            {
                return null;
            }

            float radius = 0.25f;
            // Compared against squared lengths: with radius 0.25 this is 0.125, so points closer
            // than about 0.354 to the last kept point are skipped.
            float minDist = radius * radius * 2.0f;
            int circleEdgeCount = 8;
            MeshBuilder builder = new MeshBuilder(true, false, false);
            // Limit the number of points by ensuring that there is a certain minimum distance between the added points
            bool isFirst = true;
            var points = new System.Collections.Generic.List<Vector3>();
            var indices = new System.Collections.Generic.List<int>();
            // Open seams step from 0 to Count − 1; closed seams step one further, to Count.
            for (int iStep = 0; iStep <= (model.Points.Count - (model.Closed ? 0 : 1)); ++iStep)
            {
                var sample = model.Evaluate(iStep);
                var v = sample.Position;
                if (isFirst)
                {
                    isFirst = false;
                    points.Add(v);
                    continue;
                }
                // The distance is measured from the last kept point, so several short moves add up
                // until they pass the limit.
                if ((v - points[points.Count - 1]).LengthSquared() <= minDist)
                {
                    continue;
                }

                // Each kept point adds the pair (previous kept, new), so indices holds the
                // endpoints of the segments for AddEdges.
                indices.Add(points.Count - 1);
                points.Add(v);
                indices.Add(points.Count - 1);
            }
            if (model.Closed && points[points.Count - 1] != points[0])
            {
                // Unless the wrapped step above already reached the first point, this joins the
                // last kept point to the first one to close the tube.
                indices.Add(points.Count - 1);
                indices.Add(0);
            }
            // Each segment becomes a tube of radius 0.25 with an eight-sided cross-section.
            builder.AddEdges(points, indices, radius, circleEdgeCount);
            return builder.ToMeshGeometry3D();
        }

        public static MeshGeometry3D ToNoodleGeometryUsingG3(this SurfaceSeam model)
        {
            if (model.Points.Count < 2)
            {
                return null;
            }

            float radiusMM = 0.25f * 0.75f; // reduce diameter by 25%
            // 0.1875 squared times two is about 0.0703, so kept points are at least about 0.265
            // apart.
            float minDist = radiusMM * radiusMM * 2.0f;
            int circleEdgeCount = 8;
            // Limit the number of points by ensuring that there is a certain minimum distance between the added points into a new list.
            bool isFirst = true;
            var newPoints = new System.Collections.Generic.List<Vector3d>();
            // Reads the stored points directly instead of Evaluate and adds no wrap point; closing
            // is left to the curve's Closed flag and ClosedLoop.
            for (int iOld = 0; iOld < model.Points.Count; ++iOld)
            {
                var sample = model.Points[iOld];
                var v = sample.Position.ToG3();
                if (isFirst)
                {
                    isFirst = false;
                    newPoints.Add(v);
                    continue;
                }
                if ((v - newPoints[newPoints.Count - 1]).LengthSquared <= minDist)
                {
                    continue;
                }

                newPoints.Add(v);
            }

            // The circle radius is half of radiusMM, 0.09375, so radiusMM acts as the tube
            // diameter.
            TubeGenerator tubeGen = new TubeGenerator(
                new DCurve3(newPoints, model.Closed),
                Polygon2d.MakeCircle(radiusMM * 0.5f, circleEdgeCount))
            {
                Capped = false, // do not close tube with end-cap
                Clockwise = false,
                ClosedLoop = model.Closed,
                NoSharedVertices = false,
                WantUVs = false,
                WantNormals = true
            };

            var mesh = tubeGen.Generate().MakeSimpleMesh();
            return mesh.ToSharpDx();
        }

        public static LineGeometry3D ToLineGeometry(this SurfaceSeam model)
        {
            if (model.Points.Count < 2)
            {
                return null;
            }

            LineBuilder builder = new LineBuilder();

            float sampleDistance = 1.0f;
            bool isFirst = true;
            Vector3 lastPos = Vector3.Zero;
            Vector3 lastPos2 = Vector3.Zero;
            // The parameter advances in whole steps of 1 and reaches Count for closed seams, so
            // the wrap is sampled.
            for (float step = 0.0f; step <= (model.Points.Count - (model.Closed ? 0 : 1)); step += sampleDistance)
            {
                var sample = model.Evaluate(step);
                var v = sample.Position;
                var v2 = sample.Position;
                // A valid normal splits each sample into two points 0.05 apart on either side of
                // the surface; with a NaN component both lines use the bare position and coincide.
                if (!float.IsNaN(sample.Normal.X) && !float.IsNaN(sample.Normal.Y) && !float.IsNaN(sample.Normal.Z))
                {
                    v += sample.Normal * 0.05f;
                    v2 -= sample.Normal * 0.05f;
                }
                if (isFirst)
                {
                    isFirst = false;
                    lastPos = v;
                    lastPos2 = v2;
                    continue;
                }

                // Consecutive samples are joined on each of the two lines; the first sample only
                // sets their start points.
                builder.AddLine(lastPos, v);
                builder.AddLine(lastPos2, v2);
                lastPos = v;
                lastPos2 = v2;
            }

            return builder.ToLineGeometry3D(false);
        }
    }
}
