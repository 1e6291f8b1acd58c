/*
 * Extension methods that copy the native mesh library's flat arrays into SharpDX and Helix
 * collections. Float arrays are read as consecutive X, Y, Z triples, and int arrays are flattened
 * item by item. BoundingBox reads a mesh's vertex positions through SetFromFloatArray and fits a
 * box around all of them or around a chosen subset.
 */
using At2MeshDllWrapper.CommonTypes;
using HelixToolkit.SharpDX.Core;
using SharpDX;
using System.Collections.Generic;
using System.Linq;
using At2MeshDllWrapper;
using static at2.DotNet.ExceptionErrorHandling;

namespace Ralvirix.Models
{
    public static class At2MeshSharpDxOperations
    {
        public static Vector3 Vector3At(this Array_float p, int index)
        {
            Require(p.item_dimension == 3, "item dimension is 3");
            Require(index >= 0 && index < p.item_count, "index valid");
            unsafe
            {
                // Item i occupies item_data[3i] to item_data[3i+2], so index 2 reads elements 6, 7
                // and 8.
                return new Vector3(p.item_data[index * 3], p.item_data[index * 3 + 1], p.item_data[index * 3 + 2]);
            }
        }

        public static BoundingBox BoundingBox(this MeshHandle mesh, ISet<int>? vertexIndices = null)
        {
            // helix bounding box from all points - either all vertices or the given subset
            Vector3Collection positions = new Vector3Collection();
            positions.SetFromFloatArray(Mesh.ReadTriangleMeshVertexPosition(mesh.Value));
            if (vertexIndices == null)
                return positions.FromPoints();
            List<Vector3> subset = new List<Vector3>();
            // Indices in the set that lie outside the position range never match and are ignored.
            for (int i = 0; i < positions.Count; i++)
                if (vertexIndices.Contains(i))
                    subset.Add(positions[i]);
            return subset.FromPoints();
        }

        public static unsafe void SetFromFloatArray(this Vector3Collection p, Array_float pArray)
        {
            if(p.Count != pArray.item_count)
                p.Resize(pArray.item_count);
            int pos = 0;
            Vector3 newP = new Vector3();
            // Three floats are consumed per item whatever item_dimension says, so the source must
            // hold item_count triples.
            for (int i = 0; i < p.Count; i++)
            {
                newP.X = pArray.item_data[pos++];
                newP.Y = pArray.item_data[pos++];
                newP.Z = pArray.item_data[pos++];
                p[i] = newP;
            }
        }

        public static unsafe void SetFromIntArray(this IntCollection p, Array_int pArray)
        {
            // we expect singular dimension arrays only, i.e. item_count == array width
            int newCount = pArray.item_count * pArray.item_dimension;
            // For example, 4 items of dimension 3 give 12 ints, copied in order.
            if (p.Count != newCount)
                p.Resize(newCount);
            for (int i = 0; i < p.Count; i++)
                p[i] = pArray.item_data[i];
        }
    }
}
