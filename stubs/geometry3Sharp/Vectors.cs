// Stand-in for geometry3Sharp (g3): the vector and index types its callers use.
using System;

namespace g3
{
    public struct Vector3d
    {
        public double x, y, z;

        public Vector3d(double x, double y, double z) { this.x = x; this.y = y; this.z = z; }

        public double this[int i] => i == 0 ? x : (i == 1 ? y : z);

        public static explicit operator Vector3f(Vector3d v) => new Vector3f((float)v.x, (float)v.y, (float)v.z);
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
