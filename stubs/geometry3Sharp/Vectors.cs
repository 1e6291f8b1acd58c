// Stand-in for geometry3Sharp (g3): the vector and index types its callers use.
using System;

namespace g3
{
    public struct Vector3d
    {
        public double x, y, z;

        public Vector3d(double x, double y, double z) { this.x = x; this.y = y; this.z = z; }

        /// <summary>
        /// Read-only here, while g3's Vector3d indexer can also set a component. Any index other
        /// than 0 or 1 gives z, as in g3.
        /// </summary>
        public double this[int i] => i == 0 ? x : (i == 1 ? y : z);

        public static explicit operator Vector3f(Vector3d v) => new Vector3f((float)v.x, (float)v.y, (float)v.z);

        public static readonly Vector3d Zero = new Vector3d(0, 0, 0);
        public static readonly Vector3d AxisX = new Vector3d(1, 0, 0), AxisY = new Vector3d(0, 1, 0), AxisZ = new Vector3d(0, 0, 1);

        public double LengthSquared => x * x + y * y + z * z;
        public double Length => Math.Sqrt(LengthSquared);
        public double LengthL1 => Math.Abs(x) + Math.Abs(y) + Math.Abs(z);
        public Vector3d Normalized => Length > 1e-12 ? this / Length : Zero;

        public static double Dot(Vector3d a, Vector3d b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static Vector3d Cross(Vector3d a, Vector3d b) => new Vector3d(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public double Dot(Vector3d b) => Dot(this, b);
        public Vector3d Cross(Vector3d b) => Cross(this, b);

        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3d operator -(Vector3d a) => new Vector3d(-a.x, -a.y, -a.z);
        public static Vector3d operator *(Vector3d a, double f) => new Vector3d(a.x * f, a.y * f, a.z * f);
        public static Vector3d operator *(double f, Vector3d a) => a * f;
        public static Vector3d operator /(Vector3d a, double f) => new Vector3d(a.x / f, a.y / f, a.z / f);
    }

    public struct Vector3f
    {
        public float x, y, z;

        public Vector3f(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static implicit operator Vector3d(Vector3f v) => new Vector3d(v.x, v.y, v.z);
    }

    public struct Vector2f
    {
        public float x, y;

        public Vector2f(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Index3i
    {
        public int a, b, c;

        public Index3i(int a, int b, int c) { this.a = a; this.b = b; this.c = c; }

        public int this[int i]
        {
            get { return i == 0 ? a : (i == 1 ? b : c); }
            set { if (i == 0) a = value; else if (i == 1) b = value; else c = value; }
        }
    }
}
