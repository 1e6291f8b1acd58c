/*
 * Converts sixteen-value SolidWorks transform arrays to System.Numerics matrices and supplies an
 * identity transform in that same layout.
 */
using System.Collections.Generic;
using System.Numerics;
using TransformUtilities;

namespace CALVINEX.Export.Lib
{
    /// <summary>
    /// Transforms in SolidWorks' ArrayData layout: rotation [0..8], translation [9..11], scale [12], [13..15].
    /// </summary>
    internal static class MatrixHelper
    {
        /// <summary>
        /// Identity rotation, zero translation and scale 1; each call builds a new array.
        /// </summary>
        public static IEnumerable<double> IdentityTransform() => new double[] { 1, 0, 0, 0, 1, 0, 0, 0, 1, 0, 0, 0, 1, 0, 0, 0 };

        public static Matrix4x4 ToMatrix4x4(double[] transform) => TransformConverter.GetMatrixFromSw(transform);
    }
}
