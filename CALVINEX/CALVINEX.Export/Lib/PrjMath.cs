using System;
using System.Numerics;

namespace CALVINEX.Export.Lib
{
    internal static class PrjMath
    {
        public static Vector3 ToVector3(double[] v) => new Vector3((float)v[0], (float)v[1], (float)v[2]);

        /// <summary>
        /// The rotation that turns a glTF camera (looking down -Z, Y up) to look from position at target.
        /// </summary>
        public static Quaternion LookAtRotation(Vector3 position, Vector3 target, Vector3 up)
        {
            var z = Vector3.Normalize(position - target);
            var x = Vector3.Normalize(Vector3.Cross(up, z));
            var y = Vector3.Cross(z, x);
            var rotation = new Matrix4x4(x.X, x.Y, x.Z, 0, y.X, y.Y, y.Z, 0, z.X, z.Y, z.Z, 0, 0, 0, 0, 1);
            return Quaternion.Normalize(Quaternion.CreateFromRotationMatrix(rotation));
        }
    }
}
