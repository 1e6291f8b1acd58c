/*
 * Reads PLY files through PlyReader into a DMesh3Builder and checks the same quad in ASCII, binary
 * little-endian and binary big-endian forms. All forms share the header body from Properties and
 * the expected result in AssertQuad; they differ only in how the values are encoded. A file that
 * does not start as PLY is rejected.
 */
using System;
using System.IO;
using System.Text;
using g3;
using Xunit;

public class PlyReaderTests
{
    // a unit quad in z=0 with normals +z and one red corner, as one quad face
    static readonly float[][] Corners = { new float[] { 0, 0, 0 }, new float[] { 1, 0, 0 }, new float[] { 1, 1, 0 }, new float[] { 0, 1, 0 } };

    /// <summary>
    /// Each vertex has a position, a normal and 8-bit colours; the one face is a list with a uchar
    /// count and int indices.
    /// </summary>
    const string Properties = "element vertex 4\nproperty float x\nproperty float y\nproperty float z\n" +
        "property float nx\nproperty float ny\nproperty float nz\n" +
        "property uchar red\nproperty uchar green\nproperty uchar blue\n" +
        "element face 1\nproperty list uchar int vertex_indices\nend_header\n";

    static DMesh3 Read(byte[] file, out IOReadResult result)
    {
        var builder = new DMesh3Builder();
        using (var reader = new BinaryReader(new MemoryStream(file)))
            result = new PlyReader().Read(reader, new ReadOptions(), builder);
        // Null unless exactly one mesh was built.
        return builder.Meshes.Count == 1 ? builder.Meshes[0] : null;
    }

    static byte[] Binary(bool bigEndian)
    {
        var stream = new MemoryStream();
        // The header is ASCII, so its length in characters equals its byte count.
        var header = "ply\nformat " + (bigEndian ? "binary_big_endian" : "binary_little_endian") + " 1.0\n" + Properties;
        stream.Write(Encoding.ASCII.GetBytes(header), 0, header.Length);
        void Put(byte[] bytes)
        {
            // BitConverter bytes follow the machine's order, so they are reversed when that
            // differs from the order the file declares.
            if (BitConverter.IsLittleEndian == bigEndian) Array.Reverse(bytes);
            stream.Write(bytes, 0, bytes.Length);
        }
        for (int i = 0; i < 4; i++)
        {
            foreach (float f in Corners[i]) Put(BitConverter.GetBytes(f));
            foreach (float f in new float[] { 0, 0, 1 }) Put(BitConverter.GetBytes(f));
            // Colours are single bytes and need no reversal; corner 0 is red.
            stream.Write(i == 0 ? new byte[] { 255, 0, 0 } : new byte[] { 255, 255, 255 }, 0, 3);
        }
        // The face is one uchar count, 4, followed by four ints.
        stream.WriteByte(4);
        foreach (int v in new[] { 0, 1, 2, 3 }) Put(BitConverter.GetBytes(v));
        return stream.ToArray();
    }

    static void AssertQuad(DMesh3 mesh, IOReadResult result)
    {
        Assert.Equal(IOCode.Ok, result.code);
        Assert.Equal(4, mesh.VertexCount);
        Assert.Equal(2, mesh.TriangleCount);
        // The quad 0,1,2,3 is split as a fan into (0,1,2) and (0,2,3).
        Assert.Equal(new Index3i(0, 1, 2), mesh.GetTriangle(0));
        Assert.Equal(new Index3i(0, 2, 3), mesh.GetTriangle(1));
        Assert.Equal(1.0, mesh.GetVertex(2).y);
        Assert.True(mesh.HasVertexNormals);
        Assert.Equal(1f, mesh.GetVertexNormal(3).z);
        Assert.True(mesh.HasVertexColors);
        // Colour bytes are scaled to 0..1, so 255,0,0 reads as (1,0,0).
        Assert.Equal(new Vector3f(1, 0, 0), mesh.GetVertexColor(0));
    }

    /// <summary>
    /// Runs with LF and with CRLF line ends, and with the index list named vertex_index instead of
    /// vertex_indices.
    /// </summary>
    [Theory]
    [InlineData("\n", "vertex_indices")]
    [InlineData("\r\n", "vertex_indices")]
    [InlineData("\n", "vertex_index")]
    public void ReadsAsciiFileWithQuadNormalsAndColours(string lineEnd, string faceIndexName)
    {
        var text = new StringBuilder("ply\nformat ascii 1.0\n" + Properties.Replace("vertex_indices", faceIndexName));
        for (int i = 0; i < 4; i++)
            text.Append($"{Corners[i][0]} {Corners[i][1]} {Corners[i][2]} 0 0 1 " + (i == 0 ? "255 0 0\n" : "255 255 255\n"));
        text.Append("4 0 1 2 3\n");
        DMesh3 mesh = Read(Encoding.ASCII.GetBytes(text.Replace("\n", lineEnd).ToString()), out var result);
        AssertQuad(mesh, result);
    }

    [Fact]
    public void ReadsBinaryLittleEndianFile()
    {
        DMesh3 mesh = Read(Binary(false), out var result);
        AssertQuad(mesh, result);
    }

    [Fact]
    public void ReadsBinaryBigEndianFile()
    {
        DMesh3 mesh = Read(Binary(true), out var result);
        AssertQuad(mesh, result);
    }

    [Fact]
    public void FileWithoutPlyMagicIsNotSupported()
    {
        // Text that starts with "solid" instead of "ply" gives FormatNotSupportedError and no
        // mesh.
        DMesh3 mesh = Read(Encoding.ASCII.GetBytes("solid cube\nendsolid\n"), out var result);
        Assert.Equal(IOCode.FormatNotSupportedError, result.code);
        Assert.Null(mesh);
    }
}
