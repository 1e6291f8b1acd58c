// Stand-in for At2MeshDllWrapper: the array views, hole components and debug-output arguments of the wrapper.
using System;
using System.Linq;

namespace At2MeshDllWrapper.CommonTypes
{
    /// <summary>item_count items of item_dimension values each, in item_data.</summary>
    public interface IArray<T>
    {
        int item_count { get; }
        int item_dimension { get; }
        T[] item_data { get; }

        /// <summary>A managed copy of the items' values.</summary>
        static T[] ToSafe(IArray<T> array) => array.item_data.Take(array.item_count * array.item_dimension).ToArray();
    }

    public class Array_float : IArray<float>
    {
        public Array_float(float[] values, int dimension)
        {
            item_data = (float[])values.Clone();
            item_dimension = dimension;
            item_count = values.Length / dimension;
        }

        public int item_count { get; }
        public int item_dimension { get; }
        public float[] item_data { get; }
    }

    public class Array_int : IArray<int>
    {
        public Array_int(int[] values, int dimension)
        {
            item_data = (int[])values.Clone();
            item_dimension = dimension;
            item_count = values.Length / dimension;
        }

        public int item_count { get; }
        public int item_dimension { get; }
        public int[] item_data { get; }
    }

    /// <summary>A hole: the vertex indices along its border.</summary>
    public class Component
    {
        public int[] Indices;
    }

    /// <summary>A request to write a mesh out for debugging.</summary>
    public class MeshOutputEventArgs : EventArgs
    {
        public MeshOutputEventArgs(MeshHandle mesh, string name, float[] transform, string format)
        {
            Mesh = mesh; Name = name; Transform = transform; Format = format;
        }

        public MeshHandle Mesh { get; }
        public string Name { get; }
        public float[] Transform { get; }
        public string Format { get; }
    }
}
