// Reads a PLY file the way g3's mesh loading calls a reader, and prints what was read.
using System;
using System.IO;
using g3;

if (args.Length != 1)
{
    Console.Error.WriteLine("usage: PlyInfo FILE.ply");
    return 2;
}

using var reader = new BinaryReader(File.OpenRead(args[0]));
var builder = new DMesh3Builder();
IOReadResult result = new PlyReader().Read(reader, new ReadOptions(), builder);
Console.WriteLine($"result: {result.code} {result.message}");
if (result.code != IOCode.Ok)
    return 1;
foreach (DMesh3 mesh in builder.Meshes)
    Console.WriteLine($"vertices: {mesh.VertexCount}, triangles: {mesh.TriangleCount}, normals: {mesh.HasVertexNormals}, colours: {mesh.HasVertexColors}");
return 0;
