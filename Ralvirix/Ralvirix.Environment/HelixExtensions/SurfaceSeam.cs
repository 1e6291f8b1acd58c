/*
 * Keeps an ordered, optionally closed list of surface samples that is serialized by data contract
 * and raises a Points change when its contents change. Derived seams are always new instances.
 * SampleSmoothCubicAbsolute inserts Bézier points between neighbours,
 * SampleSmoothQuadraticRelative blends positions evaluated around each point, and PushOut moves
 * samples relative to the centroid. Evaluate reads the seam at a fractional index, wrapping when
 * closed and clamping when open.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using at2.DotNet;
using HelixToolkit.SharpDX.Core;
using SharpDX;

namespace Ralvirix.Environment.HelixExtensions;

[DataContract]
public class SurfaceSeam : ModelBase
{
    /// <summary>
    /// stores location points. will catch changes to SurfaceSample
    /// </summary>
    private ObservableCollection<SurfaceSample> _Points;
    /// <summary>
    /// interpolates between last and first point to get closed shape
    /// </summary>
    [DataMember(Name = "closed")] private bool _Closed;
    [DataMember(Name = "points")]
    public ObservableCollection<SurfaceSample> Points
    {
        get { return _Points; }
        // Setting goes through OnPointsChanged, so the collection-changed handler follows the
        // current collection.
        protected set { SetProperty(ref _Points, value, OnPointsChanged); }
    }

    public bool Closed
    {
        get => _Closed;
        set => SetProperty(ref _Closed, value);
    }

    public Vector3 Center
    {
        get
        {
            var average = Vector3.Zero;
            foreach (var p in Points) average += p.Position;

            // Max(1, Count) keeps an empty seam from dividing by zero; it then returns
            // Vector3.Zero.
            average /= Math.Max(1, Points.Count);
            return average;
        }
    }

    /// <param name="steps">number of interpolation points. if not closed, the last point of the input will not have steps</param>
    public SurfaceSeam SampleSmoothCubicAbsolute(float maxRadius = 2.0f, int steps = 15,
        float radiusLimit = 0.3333f,
        bool newPointsOnlyInRadius = true)
    {
        // At least two steps, so t = j/(steps-1) never divides by zero; with 2 steps, each segment
        // yields only its two end points.
        steps = Math.Max(2, steps);
        var b = new SurfaceSeam {Closed = Closed};
        var directions = new Vector3Collection(Points.Count);
        var radii = new float[Points.Count];
        for (var i = 0; i < Points.Count; i++)
        {
            var directionNextIndex = (i + 1).Wrap(0, Points.Count - 1);
            var directionPreviousIndex = (i - 1).Wrap(0, Points.Count - 1);
            // The tangent at a point is the normalized chord from its previous to its next
            // neighbour.
            directions[i] = (Points[directionNextIndex].Position - Points[directionPreviousIndex].Position)
                .Normalized();
            // The handle radius is radiusLimit times the shorter adjacent edge, capped at
            // maxRadius. For example, edges of 3 and 6 with the defaults give about 1.0.
            radii[i] = Math.Min(maxRadius,
                Math.Min((Points[i].Position - Points[directionNextIndex].Position).Length(),
                    (Points[i].Position - Points[directionPreviousIndex].Position).Length()) * radiusLimit);
        }

        // An open seam has one segment fewer, because its last point has no successor; a closed
        // seam also joins the last point to the first through the modulo below.
        var count = Points.Count - (Closed ? 0 : 1);
        for (var i = 0; i < count; i++)
        {
            var ni = (i + 1) % Points.Count;
            var p0 = Points[i].Position;
            var p1 = Points[ni].Position;
            // p0, pi0, pi1 and p1 are the control points of a cubic Bézier: pi0 leaves p0 along
            // p0's tangent, and pi1 reaches p1 against p1's tangent.
            var pi0 = Points[i].Position + directions[i] * radii[i];
            // Each control handle uses the radius of its own point.
            var pi1 = Points[ni].Position - directions[ni] * radii[ni];
            for (var j = 0; j < steps; j++)
            {
                // t runs from 0 to 1 inclusive; for example, 15 steps give t = 0, 1/14, …, 1.
                var t = (float) j / (float) (steps - 1);
                // De Casteljau evaluation: three linear blends, then two, then one, give the curve
                // point o at t.
                var pc0 = (p0 * (1.0f - t)) + (pi0 * t);
                var pc1 = (pi0 * (1.0f - t)) + (pi1 * t);
                var pc2 = (pi1 * (1.0f - t)) + (p1 * t);
                var pc1X = (pc0 * (1.0f - t)) + (pc1 * t);
                var pc2X = (pc1 * (1.0f - t)) + (pc2 * t);
                var o = (pc1X * (1.0f - t)) + (pc2X * t);
                if (newPointsOnlyInRadius)
                {
                    // A point is kept only if it lies within the handle radius of either end
                    // point. Points in the middle of long segments are dropped, so output gathers
                    // near the original samples.
                    if ((o - p0).Length() > radii[i])
                        if ((o - p1).Length() > radii[ni])
                            continue;
                }

                // Source records the index of the segment's starting point.
                b.Points.Add(new SurfaceSample {Position = o, Source = i});
            }
        }

        return b;
    }

    public SurfaceSeam PushOut(float distance)
    {
        SurfaceSeam r = new() {Closed = Closed};
        var center = Center;
        foreach (var point in Points)
        {
            // Each result is the original sample plus a sample whose Position is the unit
            // direction from the centroid scaled by distance.
            r.Points.Add(point + new SurfaceSample
            {
                Position = (point.Position - center).Normalized() * distance
            });
        }

        return r;
    }

    /// <param name="area">length around each point in which to get statistics</param>
    /// <param name="steps">how many paths between the points?</param>
    public SurfaceSeam SampleSmoothQuadraticRelative(float area, int steps)
    {
        steps = Math.Max(2, steps);
        var b = new SurfaceSeam {Closed = Closed};

        for (var i = 0; i < Points.Count; i++)
        {
            for (var j = 0; j < steps; j++)
            {
                // For point i, a is read at indices moving from i-area to i and c from i to
                // i+area, then the two are blended by t. For example, with area 0.5 and 3 steps,
                // the pairs are (i-0.5, i), (i-0.25, i+0.25) and (i, i+0.5). This gives
                // Count*steps points for open and closed seams alike.
                var t = ((float) j / (float) (steps - 1));
                var a = Evaluate(i - (1f - t) * area);
                var c = Evaluate(i + (t) * area);
                b.Points.Add((a * (1 - t)) + (c * t));
            }
        }

        return b;
    }

    private void OnPointsChanged(ObservableCollection<SurfaceSample> oldPoints, ObservableCollection<SurfaceSample> newPoints)
    {
        // Hands the old and new collections to SubscribeCollectionChanged with the handler that
        // re-raises Points.
        oldPoints.SubscribeCollectionChanged(newPoints, OnPointsCollectionChanged);
    }

    public void Clear()
    {
        Points.Clear();
        Closed = false;
    }

    public SurfaceSample Evaluate(float t)
    {
        var max = Points.Count - 1;
        // An empty seam returns the default sample.
        if (max < 0) return default;
        // low and high are the whole indices on either side of t. For example, an open seam with 4
        // points and t = 5.2 clamps both to 3.
        var low = Closed ? ((int) MathF.Floor(t)).Wrap(0, max) : Math.Clamp((int) MathF.Floor(t), 0, max);
        var high = Closed ? ((int) MathF.Ceiling(t)).Wrap(0, max) : Math.Clamp((int) MathF.Ceiling(t), 0, max);
        // When t is a whole number, low equals high, so this weight has no effect.
        var e = t.Wrap(0, 1);
        return (Points[low] * (1f - e)) + (Points[high] * e);
    }

    public SurfaceSeam() { Points = new(); }
    public SurfaceSeam(SurfaceSeam original)
    {
        // Builds a new collection from the original's items, so adding or removing items in one
        // seam leaves the other's list unchanged.
        Points = new(original.Points);
        Closed = original.Closed;
    }

    private void OnPointsCollectionChanged(object sender,
        System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        // Any change to the list's contents is reported as a change of the Points property itself.
        RaisePropertyChanged(nameof(Points));
    }
}
