/*
 * Obsolete static wrappers that forward bounding-box and array-copy calls unchanged to
 * At2MeshSharpDxOperations, keeping existing callers working.
 */
using System;
using HelixToolkit.SharpDX.Core;
using SharpDX;
using At2MeshDllWrapper;
using At2MeshDllWrapper.CommonTypes;
using g3;
using Ralvirix.Environment.G3Extensions;
using Ralvirix.Models;

namespace Ralvirix.EasyModel.Models
{
    [Obsolete("use At2MeshSharpDxOperations")]
    public static class HelixExtensions_At2MeshDll
    {
        /// <summary>
        /// A null vertex set is forwarded as is; any other set limits the box to the given vertex
        /// indices.
        /// </summary>
        public static BoundingBox BoundingBox(At2MeshDllWrapper.MeshHandle mesh, System.Collections.Generic.ISet<int> vertexIndices = null) { return At2MeshSharpDxOperations.BoundingBox(mesh, vertexIndices); }

        // Array conversions

        #region Float Array

        /// <summary>
        /// float[]  -> Vector3[]  member
        /// </summary>
        public static void SetFromFloatArray(Vector3Collection p, Array_float pArray) { At2MeshSharpDxOperations.SetFromFloatArray(p, pArray); }

        #endregion

        #region IntCollection

        public static void SetFromIntArray(IntCollection p, Array_int pArray) { At2MeshSharpDxOperations.SetFromIntArray(p, pArray); }

        #endregion Array

    }
}
