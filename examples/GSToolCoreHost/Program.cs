// Does a native caller's part: takes GSToolCore's entry points as unmanaged function pointers, as hostfxr hands them
// out (a delegate type's marshalled pointer, or an UnmanagedCallersOnly method's address), and calls them.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using gb;
using GSToolCore;
using static GSToolCore.GSMeshOps;

unsafe
{
    // a unit square as two triangles that share no vertices: two corners are stored twice
    var input = new TriangleMesh();
    // Eighteen doubles make six xyz vertices: vertices 3 and 4 repeat the positions of vertices 0
    // and 2, so triangles 0-1-2 and 3-4-5 meet along the diagonal without sharing an index.
    new double[] { 0, 0, 0, 1, 0, 0, 1, 1, 0, 0, 0, 0, 1, 1, 0, 0, 1, 0 }.CopyTo(input.InitVertices(6), 0);
    new[] { 0, 1, 2, 3, 4, 5 }.CopyTo(input.InitTriangles(2), 0);
    new[] { 3, 3 }.CopyTo(input.face_groups.Initialize(2), 0);
    var flat = new triangle_mesh();
    input.ToMeshInterface(ref flat);
    // The buffer is sized by GetNumBytes on the same flattened mesh that StoreToBuffer then
    // writes.
    byte[] bytes = new byte[triangle_mesh_serialization.GetNumBytes(ref flat)];
    triangle_mesh_serialization.StoreToBuffer(ref flat, bytes);
    Console.WriteLine($"input mesh: {flat.num_vertices} vertices, {flat.num_triangles} triangles, {bytes.Length} bytes");

    // The cast only reinterprets the marshalled pointer, and nothing checks that this parameter
    // list matches AutoRepairMesh_defn, so the two must be changed together.
    var autoRepair = (delegate* unmanaged<PackedMesh, IntPtr, CallbackParams, AutoRepairOptions*, int*, int>)
        Host.Export<AutoRepairMesh_defn>(AutoRepairMesh);
    var options = new AutoRepairOptions();
    int cancel = 0, rc;
    // The pointer into bytes stays valid only while the fixed statement runs, which is this single
    // call.
    fixed (byte* p = bytes)
        rc = autoRepair(new PackedMesh { Buffer = (IntPtr)p, TotalBytes = bytes.Length },
            (IntPtr)(delegate* unmanaged<PackedMesh, CallbackParams, void>)&Host.OnMesh, new CallbackParams { ValueA = 7 }, &options, &cancel);
    Console.WriteLine($"AutoRepairMesh returned {rc} ({(EMeshOpReturnCodes)rc})");

    var testFunction = (delegate* unmanaged<IntPtr, int, int>)Host.Export<Host.EntryPoint>(GSTest.TestFunction);
    Console.WriteLine($"TestFunction returned {testFunction(IntPtr.Zero, 0)}");

    float[] values = { 2.5f, 4f, 8f };
    // Taking the method's address directly requires it to be UnmanagedCallersOnly, and unlike the
    // other entry points it goes through no delegate.
    fixed (float* f = values)
        ((delegate* unmanaged<void*, int, void>)&GSTest.FloatBufferTestF)(f, values.Length);
    Console.WriteLine($"FloatBufferTestF returned for {values.Length} floats");

    var callbackTest = (delegate* unmanaged<IntPtr, void>)Host.Export<GSTest.CallbackTestF_Delegate>(GSTest.CallbackTestF);
    callbackTest((IntPtr)(delegate* unmanaged<int, void>)&Host.OnValue);
}

static class Host
{
    public delegate int EntryPoint(IntPtr arg, int argLength);

    /// <summary>
    /// Marshal.GetFunctionPointerForDelegate does not keep the delegate alive, so each exported
    /// delegate is held here for the program's lifetime to keep its pointer callable.
    /// </summary>
    static readonly List<Delegate> exported = new List<Delegate>();

    public static IntPtr Export<T>(T entry) where T : Delegate
    {
        exported.Add(entry);
        return Marshal.GetFunctionPointerForDelegate(entry);
    }

    /// <summary>
    /// An UnmanagedCallersOnly method can be reached only through its address, as in the
    /// AutoRepairMesh call, and an exception escaping it ends the process.
    /// </summary>
    [UnmanagedCallersOnly]
    public static void OnMesh(PackedMesh mesh, CallbackParams caller)
    {
        // Copies TotalBytes bytes out of the native buffer first, so parsing works on managed
        // memory.
        byte[] bytes = new byte[mesh.TotalBytes];
        Marshal.Copy(mesh.Buffer, bytes, 0, bytes.Length);
        var result = new triangle_mesh();
        triangle_mesh_util.MapFromBytes(bytes, ref result);
        Console.WriteLine($"repaired mesh (caller value {caller.ValueA}): {result.num_vertices} vertices, {result.num_triangles} triangles, " +
            $"groups {string.Join(",", result.face_groups_ref())}, {result.attributes.Length} attribute(s)");
    }

    [UnmanagedCallersOnly]
    public static void OnValue(int value) => Console.WriteLine($"CallbackTestF called back with {value}");
}
