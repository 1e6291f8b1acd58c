namespace Ralvirix.EasyModel.Models.Operations
{
    using SharpDX;
    using System;
    using System.Linq;

    /// <summary>Reading a jaw ridge by its parameter t, 0 at its first end and 1 at its last, in proportion to length</summary>
    public static class JawRidgeExtensions
    {
        /// <summary>
        /// The point at t, the horizontal direction across the ridge from its inside to its outside, and the
        /// horizontal direction along it.
        /// </summary>
        public static Tuple<Vector3, Vector3, Vector3> Evaluate3D(this JawRidge p, double t)
        {
            var points = p.Points;
            if (points.Count < 2)
                throw new InvalidOperationException("the jaw ridge needs at least two points");
            float[] lengths = new float[points.Count];
            for (int i = 1; i < points.Count; i++)
                lengths[i] = lengths[i - 1] + (points[i] - points[i - 1]).Length();
            float at = (float)Math.Clamp(t, 0, 1) * lengths[points.Count - 1];
            int s = 1;
            while (s < points.Count - 1 && lengths[s] < at)
                s++;
            float segment = lengths[s] - lengths[s - 1];
            Vector3 point = Vector3.Lerp(points[s - 1], points[s], segment > 0 ? (at - lengths[s - 1]) / segment : 0);
            Vector3 tangent = Horizontal(points[s] - points[s - 1]);
            return new Tuple<Vector3, Vector3, Vector3>(point, Outward(p) * Vector3.Cross(tangent, Vector3.UnitY), tangent);
        }

        /// <summary>
        /// The ridge point nearest to the given one: (point, inside-to-outside direction there, direction along, t).
        /// </summary>
        public static Tuple<Vector3, Vector3, Vector3, double> ClosestPoint3D(this JawRidge p, Vector3 to)
        {
            var points = p.Points;
            if (points.Count < 2)
                throw new InvalidOperationException("the jaw ridge needs at least two points");
            float length = 0, bestLength = 0, best = float.MaxValue;
            for (int i = 1; i < points.Count; i++)
            {
                Vector3 d = points[i] - points[i - 1];
                float l = d.Length();
                float f = l > 0 ? Math.Clamp(Vector3.Dot(to - points[i - 1], d) / (l * l), 0, 1) : 0;
                float distance = (points[i - 1] + d * f - to).LengthSquared();
                if (distance < best)
                {
                    best = distance;
                    bestLength = length + f * l;
                }
                length += l;
            }
            double t = length > 0 ? bestLength / length : 0;
            var r = p.Evaluate3D(t);
            return new Tuple<Vector3, Vector3, Vector3, double>(r.Item1, r.Item2, r.Item3, t);
        }

        static Vector3 Horizontal(Vector3 v)
        {
            v.Y = 0;
            return v.LengthSquared() > 0 ? Vector3.Normalize(v) : Vector3.UnitX;
        }

        /// <summary>1 when the left of the ridge's way (tangent × up) faces away from its centre, else -1.</summary>
        static float Outward(JawRidge p)
        {
            var points = p.Points;
            Vector3 centre = points.Aggregate(Vector3.Zero, (a, b) => a + b) / points.Count;
            float sum = 0;
            for (int i = 1; i < points.Count; i++)
                sum += Vector3.Dot(Vector3.Cross(Horizontal(points[i] - points[i - 1]), Vector3.UnitY), points[i] - centre);
            return sum >= 0 ? 1 : -1;
        }
    }
}
