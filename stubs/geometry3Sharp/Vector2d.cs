// Stand-in for geometry3Sharp (g3): a 2D vector of doubles.
namespace g3
{
    public struct Vector2d
    {
        public double x, y;

        public Vector2d(double x, double y) { this.x = x; this.y = y; }

        public double LengthSquared => x * x + y * y;

        public static Vector2d operator +(Vector2d a, Vector2d b) => new Vector2d(a.x + b.x, a.y + b.y);
        public static Vector2d operator -(Vector2d a, Vector2d b) => new Vector2d(a.x - b.x, a.y - b.y);

        /// <summary>z of the 3D cross product: positive when b turns counter-clockwise from a.</summary>
        public static double Cross(Vector2d a, Vector2d b) => a.x * b.y - a.y * b.x;
    }
}
