// Stand-in for At2MeshDllWrapper: handles of managed triangle meshes (flat xyz floats and index triples), found again
// by their Value, and the mesh calls that create, read and join them. Booleans other than the union are plain.
using System;
using System.Collections.Concurrent;
using System.Threading;
using At2MeshDllWrapper.CommonTypes;

namespace At2MeshDllWrapper
{
    public class UnmanagedWrapper<T>
    {
        public T Value { get; protected set; }

        public bool OwnsValue { get; protected set; }
    }

    public class MeshHandle : UnmanagedWrapper<IntPtr>
    {
        static long lastId;
        static readonly ConcurrentDictionary<IntPtr, WeakReference<MeshHandle>> live = new ConcurrentDictionary<IntPtr, WeakReference<MeshHandle>>();

        internal float[] Positions;
        internal int[] Triangles;

        internal MeshHandle(float[] positions, int[] triangles)
        {
            Positions = positions;
            Triangles = triangles;
            Value = new IntPtr(Interlocked.Increment(ref lastId));
            OwnsValue = true;
            live[Value] = new WeakReference<MeshHandle>(this);
        }

        ~MeshHandle() => live.TryRemove(Value, out _);

        internal static MeshHandle Of(IntPtr value) =>
            live.TryGetValue(value, out WeakReference<MeshHandle> w) && w.TryGetTarget(out MeshHandle m) ? m : throw new ArgumentException("no mesh has this handle");

        /// <summary>The meshes are managed, so there is no native size to announce.</summary>
        public void UpdateMemoryPressure()
        {
        }
    }

    public static class Mesh
    {
        public static MeshHandle CreateTriangleMesh(float[] positions, int[] triangles) =>
            new MeshHandle((float[])positions.Clone(), (int[])triangles.Clone());

        public static void UpdateTriangleMesh(MeshHandle mesh, float[] positions, int[] triangles)
        {
            mesh.Positions = (float[])positions.Clone();
            mesh.Triangles = (int[])triangles.Clone();
        }

        /// <summary>One item of dimension 3 a vertex.</summary>
        public static Array_float ReadTriangleMeshVertexPosition(IntPtr mesh) => new Array_float(MeshHandle.Of(mesh).Positions, 3);

        public static Array_float ReadTriangleMeshVertexNormals(IntPtr mesh) => new Array_float(MeshOps.Normals(MeshHandle.Of(mesh)), 3);

        /// <summary>One item of dimension 1 an index.</summary>
        public static Array_int ReadTriangleMeshTriangleIndices(IntPtr mesh) => new Array_int(MeshHandle.Of(mesh).Triangles, 1);
    }

    /// <summary>The union joins both placed meshes into one without cutting them; difference and intersection are plain
    /// stand-ins that return the placed first mesh.</summary>
    public static class BooleanOperations
    {
        public class Parameters
        {
            public MeshHandle A, B;
            public float[] TransformA, TransformB;
            public float Tolerance;

            public Parameters(MeshHandle a, float[] transformA, MeshHandle b, float[] transformB, float tolerance)
            {
                A = a; TransformA = transformA; B = b; TransformB = transformB; Tolerance = tolerance;
            }
        }

        public class Failed : Exception
        {
            public Failed(string message) : base(message) { }
        }

        public static MeshHandle TriangleMeshBooleanUnion(Parameters p)
        {
            (MeshHandle a, MeshHandle b) = Placed(p);
            MeshOps.Append(a, b.Positions, b.Triangles);
            return a;
        }

        public static MeshHandle TriangleMeshBooleanDifference(Parameters p) => Placed(p).a;

        public static MeshHandle TriangleMeshBooleanIntersection(Parameters p) => Placed(p).a;

        static (MeshHandle a, MeshHandle b) Placed(Parameters p)
        {
            if (p.A == null || p.B == null || p.A.Triangles.Length == 0 || p.B.Triangles.Length == 0)
                throw new Failed("a boolean operation needs two meshes with triangles");
            return (new MeshHandle(MeshOps.Transformed(p.A.Positions, p.TransformA), (int[])p.A.Triangles.Clone()),
                new MeshHandle(MeshOps.Transformed(p.B.Positions, p.TransformB), p.B.Triangles));
        }
    }
}
