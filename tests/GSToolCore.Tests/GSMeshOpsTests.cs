/*
 * Calls GSMeshOps.AutoRepairMesh on meshes serialized into byte buffers and checks its return
 * codes and callbacks. Pack builds a TriangleMesh, flattens it to a triangle_mesh and stores that
 * in a byte array. Repair pins the array, passes its address with a length, and collects each mesh
 * handed to the callback. The length passed need not be the array's, which the rejection test
 * uses.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using gb;
using GSToolCore;
using Xunit;
using static GSToolCore.GSMeshOps;

public class GSMeshOpsTests
{
    static byte[] Pack(double[] vertices, int[] triangles, int[] groups)
    {
        var mesh = new TriangleMesh();
        // InitVertices and InitTriangles size the arrays from the counts, at 3 values per vertex
        // or triangle, and return them to be filled.
        vertices.CopyTo(mesh.InitVertices(vertices.Length / 3), 0);
        triangles.CopyTo(mesh.InitTriangles(triangles.Length / 3), 0);
        groups.CopyTo(mesh.face_groups.Initialize(groups.Length), 0);
        var flat = new triangle_mesh();
        mesh.ToMeshInterface(ref flat);
        var bytes = new byte[triangle_mesh_serialization.GetNumBytes(ref flat)];
        triangle_mesh_serialization.StoreToBuffer(ref flat, bytes);
        return bytes;
    }

    // calls AutoRepairMesh with the default options; returns its code and the meshes it called back with
    static unsafe int Repair(byte[] bytes, long totalBytes, List<triangle_mesh> results)
    {
        // fixed keeps the array from moving while AutoRepairMesh uses its address.
        fixed (byte* p = bytes)
            return AutoRepairMesh(new PackedMesh { Buffer = (IntPtr)p, TotalBytes = totalBytes }, (mesh, caller) =>
            {
                // The callback's bytes are copied into a managed array before MapFromBytes reads
                // them.
                var copy = new byte[mesh.TotalBytes];
                Marshal.Copy(mesh.Buffer, copy, 0, copy.Length);
                var result = new triangle_mesh();
                triangle_mesh_util.MapFromBytes(copy, ref result);
                results.Add(result);
            }, new CallbackParams(), null, null);
    }

    [Fact]
    public void AutoRepairMesh_WeldsDuplicateVertices_AndCallsBackWithGroupsAndNormals()
    {
        // a unit square in z=0 as two triangles that share no vertices
        byte[] bytes = Pack(new double[] { 0, 0, 0, 1, 0, 0, 1, 1, 0, 0, 0, 0, 1, 1, 0, 0, 1, 0 }, new[] { 0, 1, 2, 3, 4, 5 }, new[] { 3, 4 });
        var results = new List<triangle_mesh>();

        Assert.Equal((int)EMeshOpReturnCodes.Ok, Repair(bytes, bytes.Length, results));

        triangle_mesh mesh = Assert.Single(results);
        // The copies of (0,0,0) and (1,1,0) weld, leaving 4 of 6 vertices. Both triangles wind
        // counterclockwise seen from +z, e.g. (1,0,0)×(1,1,0) = (0,0,1), so every normal is
        // (0,0,1).
        Assert.Equal(4, mesh.num_vertices);
        Assert.Equal(2, mesh.num_triangles);
        Assert.Equal(new[] { 3, 4 }, mesh.face_groups_ref());
        vertex_attribute normals = Assert.Single(mesh.attributes, a => a.type == attribute_type.Normal);
        for (int i = 0; i < 4; i++)
            Assert.Equal(new[] { 0f, 0f, 1f }, new[] { normals.data[3 * i], normals.data[3 * i + 1], normals.data[3 * i + 2] });
    }

    [Fact]
    public void AutoRepairMesh_RejectsInvalidOrTooLargeInput_WithoutCallingBack()
    {
        // Triangle index 5 points past the three vertices, which makes the mesh invalid.
        byte[] bytes = Pack(new double[] { 0, 0, 0, 1, 0, 0, 0, 1, 0 }, new[] { 0, 1, 5 }, new[] { 0 });
        var results = new List<triangle_mesh>();

        Assert.Equal((int)EMeshOpReturnCodes.InvalidInputMesh, Repair(bytes, bytes.Length, results));
        // The same bytes with a length of 0x40000000, 1 GiB, come back as too large rather than
        // invalid, so the size check runs first.
        Assert.Equal((int)EMeshOpReturnCodes.InputMeshTooLarge, Repair(bytes, 0x40000000L, results));
        Assert.Empty(results);
    }

    [Fact]
    public void CallbackTestF_CallsBackWith32()
    {
        var values = new List<int>();
        GSTest.CallbackTestF(values.Add);
        Assert.Equal(new[] { 32 }, values);
    }
}
