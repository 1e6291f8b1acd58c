// Stand-in for geometry3Sharp (g3): a rotation quaternion of doubles.
using System;

namespace g3
{
    public struct Quaterniond
    {
        public double x, y, z, w;

        public Quaterniond(double x, double y, double z, double w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static readonly Quaterniond Identity = new Quaterniond(0, 0, 0, 1);

        public static Quaterniond AxisAngleD(Vector3d axis, double angleDeg)
        {
            double h = angleDeg * Math.PI / 360, s = Math.Sin(h);
            axis = axis.Normalized;
            return new Quaterniond(axis.x * s, axis.y * s, axis.z * s, Math.Cos(h));
        }

        /// <summary>The rotation about <paramref name="around"/> that best turns <paramref name="from"/> towards
        /// <paramref name="to"/> (both taken in the plane perpendicular to the axis); identity if either lies on the axis.</summary>
        public static Quaterniond FromToConstrained(Vector3d from, Vector3d to, Vector3d around)
        {
            around = around.Normalized;
            Vector3d a = (from - around * Vector3d.Dot(from, around)).Normalized, b = (to - around * Vector3d.Dot(to, around)).Normalized;
            if (a.LengthSquared == 0 || b.LengthSquared == 0) return Identity;
            double angle = Math.Atan2(Vector3d.Dot(Vector3d.Cross(a, b), around), Vector3d.Dot(a, b));
            return AxisAngleD(around, angle * 180 / Math.PI);
        }

        public static Quaterniond operator *(Quaterniond a, Quaterniond b) => new Quaterniond(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
            a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        /// <summary>Rotates <paramref name="v"/>.</summary>
        public static Vector3d operator *(Quaterniond q, Vector3d v)
        {
            var u = new Vector3d(q.x, q.y, q.z);
            Vector3d t = Vector3d.Cross(u, v) * 2;
            return v + t * q.w + Vector3d.Cross(u, t);
        }
    }
}
