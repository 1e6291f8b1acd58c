/*
 * Converts transform data passed as untyped object arrays of doubles into System.Numerics matrices
 * and float arrays, and copies or compares such arrays. Each method casts its object argument
 * itself, so a null, a non-array or a too-short array surfaces as a cast, null-reference or index
 * exception rather than a checked error.
 */
using System;
using System.Numerics;
using System.Collections.Generic;

namespace TransformUtilities
{
    /// <summary>
    /// Holds only static helpers; being abstract, it is never instantiated.
    /// </summary>
    internal abstract class TransformConverter
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static double[] CopyToDoubleArray(object transformation)
        { 
            // Array.CopyTo into a double[] accepts source element types it can widen to double, so
            // a float or int array becomes a new double array of the same length.
            double[] returnTransformation = new double[((Array)transformation).Length];
            ((Array)transformation).CopyTo(returnTransformation, 0);

            return returnTransformation;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Matrix4x4 GetMatrixFromSw(object transformation)
        {
            // Needs at least 16 elements: 0 to 8 fill the upper-left 3x3 by rows, 9 to 11 become
            // M41 to M43 (the translation row in System.Numerics), 12 becomes M44, and 13 to 15 go
            // to M14, M24 and M34.
            return new Matrix4x4(
                            (float)((double[])transformation)[0], (float)((double[])transformation)[1], (float)((double[])transformation)[2], (float)((double[])transformation)[13],
                            (float)((double[])transformation)[3], (float)((double[])transformation)[4], (float)((double[])transformation)[5], (float)((double[])transformation)[14],
                            (float)((double[])transformation)[6], (float)((double[])transformation)[7], (float)((double[])transformation)[8], (float)((double[])transformation)[15],
                            (float)((double[])transformation)[9], (float)((double[])transformation)[10], (float)((double[])transformation)[11], (float)((double[])transformation)[12]
            );
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Matrix4x4 MatrixFromArray(object nswTransform)
        {
            // Plain row-major copy: element i lands in row i/4, column i%4, so element 6 becomes
            // M23.
            return new Matrix4x4(
                (float)((double[])nswTransform)[0], (float)((double[])nswTransform)[1], (float)((double[])nswTransform)[2], (float)((double[])nswTransform)[3],  
                (float)((double[])nswTransform)[4], (float)((double[])nswTransform)[5], (float)((double[])nswTransform)[6], (float)((double[])nswTransform)[7], 
                (float)((double[])nswTransform)[8], (float)((double[])nswTransform)[9], (float)((double[])nswTransform)[10], (float)((double[])nswTransform)[11],
                (float)((double[])nswTransform)[12], (float)((double[])nswTransform)[13], (float)((double[])nswTransform)[14], (float)((double[])nswTransform)[15]
            );
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static float[] GltfScale(object transformation, double gscaling )
        {
            // Reads only the first three elements and multiplies in double before narrowing, e.g.
            // {2, 3, 4} with gscaling 0.5 gives {1, 1.5, 2}; the 1.0 branch skips the multiply.
            if (gscaling == 1.0) return new float[]
            {
                (float)((double[])transformation)[0],
                (float)((double[])transformation)[1],
                (float)((double[])transformation)[2]
            }; else return new float[]
            {
                (float)(((double[])transformation)[0]*gscaling), 
                (float)(((double[])transformation)[1]*gscaling),
                (float)(((double[])transformation)[2]*gscaling)
            };
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static float[] ScaleToFloatArrayDynamic(object transformation, double gscaling)
        {
            // With dynamic, indexing and the float casts are bound at run time, so any indexable
            // of numbers works, and a mismatch throws a runtime binder exception.
            dynamic values = transformation;
            if (gscaling == 1.0) return new float[]
            {
                (float)values[0],
                (float)values[1],
                (float)values[2]
            }; else return new float[]
            {
                (float)(values[0]*gscaling),
                (float)(values[1]*gscaling),
                (float)(values[2]*gscaling)
            };
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static float[] QuaternionToArray(Quaternion quaternion)
        {
            // Component order is X, Y, Z, W.
            return new float[]
            {
                quaternion.X, quaternion.Y, quaternion.Z, quaternion.W
            };
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool ArraysEqual(object tf1, object tf2)
        {
            // Two empty arrays pass this check and return true without any cast to double[].
            if (((Array)tf1).Length != ((Array)tf2).Length) return false;
            for (int i = 0; i < ((Array)tf1).Length; i++)
            {
                // Length is checked through Array, but elements are read as double[], so non-empty
                // equal-length arrays of another element type throw here; comparison is exact, so
                // a NaN element makes arrays unequal.
                if (((double[])tf1)[i] != ((double[])tf2)[i])
                    return false;
            }
            return true;
        }
    }
}
