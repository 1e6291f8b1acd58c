namespace Ralvirix.EasyModel.Models.Operations
{
    using Ralvirix.Environment.Models;
    using System.Linq;

    /// <summary><para>Constants which drive our mesh and point cloud algorithms</para></summary>
    public static class Constants
    {
        // ----------------------------------
        // Constant definitions
        // ---------------------------------

        public const float DUPLICATE_EPSILON = 0.00001f;
        /// <summary>
        /// Equals 1/128; ERROR_TOLERANCE_HOLE below equals 1/16.
        /// </summary>
        public const float ERROR_TOLERANCE_GAP = 0.0078125f;
        public const float ERROR_TOLERANCE_HOLE = 0.0625f;
        public const float MERGE_TOLERANCE = 0.02f;

        public const float BASE_SDF_CELL_SIZE = 0.5f;
        public const float HOLLOW_CELL_SIZE = 1.0f;

        /// <summary>Identity matrix of scale 1 in row major format.</summary>
        public static float[] IDENTITY_ARRAY;
        /// <summary>
        /// Filled once at type load, because a float[] cannot be a const.
        /// </summary>
        static Constants()
        {
            IDENTITY_ARRAY = SharpDX.Matrix.Identity.ToArray();
        }
    }
}
