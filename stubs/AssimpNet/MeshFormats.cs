// Stand-in for AssimpNet: the STL (binary and ASCII), OBJ and PLY readers, the post-processing steps and the binary STL writer.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Assimp
{
    static class MeshFormats
    {
        static readonly char[] _Space = null;

        static string[] Words(string s) => s.Split(_Space, StringSplitOptions.RemoveEmptyEntries);

        static float Num(string s) => float.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);

        static Vector3D Vec(string[] t, int i)
        {
            if (i + 2 >= t.Length) throw new InvalidDataException("three coordinates expected");
            return new Vector3D(Num(t[i]), Num(t[i + 1]), Num(t[i + 2]));
        }

        static Vector3D Vec(byte[] d, int o) => new Vector3D(BinaryPrimitives.ReadSingleLittleEndian(d.AsSpan(o)),
            BinaryPrimitives.ReadSingleLittleEndian(d.AsSpan(o + 4)), BinaryPrimitives.ReadSingleLittleEndian(d.AsSpan(o + 8)));

        static void AddFace(Mesh m, IEnumerable<int> indices)
        {
            var f = new Face();
            f.Indices.AddRange(indices);
            m.Faces.Add(f);
        }

        /// <summary>Binary when the size fits the facet count in the header, else ASCII when it starts with "solid".
        /// Each facet gets its own vertices, with the facet normal.</summary>
        internal static Mesh ReadStl(byte[] d)
        {
            var m = new Mesh();
            long tCount = d.Length >= 84 ? BinaryPrimitives.ReadUInt32LittleEndian(d.AsSpan(80)) : -1;
            if (!(tCount >= 0 && 84 + 50 * tCount == d.Length) && Encoding.ASCII.GetString(d, 0, Math.Min(5, d.Length)) == "solid")
            {
                var t = Words(Encoding.ASCII.GetString(d).ToLowerInvariant());
                var n = new Vector3D();
                int tStart = 0;
                for (int i = 0; i < t.Length; i++)
                    switch (t[i])
                    {
                        case "normal": n = Vec(t, i + 1); break;
                        case "loop": tStart = m.Vertices.Count; break;
                        case "vertex": m.Vertices.Add(Vec(t, i + 1)); m.Normals.Add(n); break;
                        case "endloop": AddFace(m, Enumerable.Range(tStart, m.Vertices.Count - tStart)); break;
                    }
                return m;
            }
            if (tCount < 0 || 84 + 50 * tCount > d.Length) throw new InvalidDataException("STL: truncated or unknown data");
            for (int k = 0; k < tCount; k++)
            {
                int o = 84 + 50 * k;
                var n = Vec(d, o);
                for (int v = 0; v < 3; v++)
                {
                    m.Vertices.Add(Vec(d, o + 12 + 12 * v));
                    m.Normals.Add(n);
                }
                AddFace(m, new[] { 3 * k, 3 * k + 1, 3 * k + 2 });
            }
            return m;
        }

        /// <summary>v, vn and f lines (v, v/vt, v//vn, v/vt/vn; negative indices count back); other lines are skipped.
        /// Normals are kept only when every face corner has one.</summary>
        internal static Mesh ReadObj(byte[] d)
        {
            var m = new Mesh();
            var v = new List<Vector3D>();
            var vn = new List<Vector3D>();
            var tCorners = new Dictionary<(int, int), int>();
            bool tAllNormals = true;
            int Ref(string s, int count)
            {
                int i = int.Parse(s, CultureInfo.InvariantCulture);
                int r = i < 0 ? count + i : i - 1;
                if (r < 0 || r >= count) throw new InvalidDataException("OBJ: index " + s + " out of range");
                return r;
            }
            // Texture coordinates, groups, objects and materials are ignored, and all faces go
            // into one mesh; Assimp's OBJ importer keeps texture coordinates and splits meshes by
            // object and material.
            foreach (var tLine in Encoding.UTF8.GetString(d).Split('\n'))
            {
                var t = Words(tLine);
                if (t.Length == 0) continue;
                if (t[0] == "v") v.Add(Vec(t, 1));
                else if (t[0] == "vn") vn.Add(Vec(t, 1));
                else if (t[0] == "f")
                {
                    var f = new Face();
                    for (int i = 1; i < t.Length; i++)
                    {
                        var p = t[i].Split('/');
                        int vi = Ref(p[0], v.Count), ni = p.Length > 2 && p[2] != "" ? Ref(p[2], vn.Count) : -1;
                        tAllNormals &= ni >= 0;
                        if (!tCorners.TryGetValue((vi, ni), out int k))
                        {
                            tCorners.Add((vi, ni), k = m.Vertices.Count);
                            m.Vertices.Add(v[vi]);
                            m.Normals.Add(ni >= 0 ? vn[ni] : new Vector3D());
                        }
                        f.Indices.Add(k);
                    }
                    m.Faces.Add(f);
                }
            }
            if (!tAllNormals) m.Normals.Clear();
            return m;
        }

        /// <summary>ASCII and binary (either byte order) PLY: vertex x, y, z (nx, ny, nz) and the face index lists;
        /// other elements and properties are read past.</summary>
        internal static Mesh ReadPly(byte[] d)
        {
            var tText = Encoding.ASCII.GetString(d);
            int tEnd = tText.IndexOf("end_header", StringComparison.Ordinal);
            if (!tText.StartsWith("ply") || tEnd < 0) throw new InvalidDataException("PLY: no header");
            int tPos = tText.IndexOf('\n', tEnd) + 1;
            if (tPos == 0) tPos = d.Length;
            string tFormat = null;
            var tElements = new List<(string Name, int Count, List<string[]> Props)>();
            foreach (var t in tText.Substring(0, tEnd).Split('\n').Select(Words).Where(t => t.Length > 1))
            {
                if (t[0] == "format") tFormat = t[1];
                else if (t[0] == "element") tElements.Add((t[1], int.Parse(t[2], CultureInfo.InvariantCulture), new List<string[]>()));
                else if (t[0] == "property" && tElements.Count > 0) tElements[^1].Props.Add(t);
            }
            bool tAscii = tFormat == "ascii", tBig = tFormat == "binary_big_endian";
            if (!tAscii && !tBig && tFormat != "binary_little_endian") throw new InvalidDataException("PLY: unknown format " + tFormat);
            var tWords = tAscii ? Words(tText.Substring(tPos)) : null;
            int tWord = 0;
            double Read(string type)
            {
                if (tAscii)
                {
                    if (tWord >= tWords.Length) throw new EndOfStreamException("PLY: data ends early");
                    return double.Parse(tWords[tWord++], NumberStyles.Float, CultureInfo.InvariantCulture);
                }
                int tSize = type switch
                {
                    "char" or "uchar" or "int8" or "uint8" => 1,
                    "short" or "ushort" or "int16" or "uint16" => 2,
                    "int" or "uint" or "int32" or "uint32" or "float" or "float32" => 4,
                    "double" or "float64" => 8,
                    _ => throw new InvalidDataException("PLY: unknown type " + type),
                };
                if (tPos + tSize > d.Length) throw new EndOfStreamException("PLY: data ends early");
                var b = d.AsSpan(tPos, tSize).ToArray();
                tPos += tSize;
                if (tBig == BitConverter.IsLittleEndian) Array.Reverse(b);
                return type switch
                {
                    "char" or "int8" => (sbyte)b[0],
                    "uchar" or "uint8" => b[0],
                    "short" or "int16" => BitConverter.ToInt16(b),
                    "ushort" or "uint16" => BitConverter.ToUInt16(b),
                    "int" or "int32" => BitConverter.ToInt32(b),
                    "uint" or "uint32" => BitConverter.ToUInt32(b),
                    "float" or "float32" => BitConverter.ToSingle(b),
                    _ => BitConverter.ToDouble(b),
                };
            }
            // Only positions, normals and vertex indices are kept, whereas Assimp's PLY loader
            // also keeps vertex colours and texture coordinates.
            var m = new Mesh();
            foreach (var (tName, tCount, tProps) in tElements)
                for (int e = 0; e < tCount; e++)
                {
                    var x = new Dictionary<string, double>();
                    List<int> tList = null;
                    foreach (var p in tProps)
                    {
                        if (p[1] != "list")
                        {
                            x[p[2]] = Read(p[1]);
                            continue;
                        }
                        int n = (int)Read(p[2]);
                        var l = new List<int>(n);
                        for (int k = 0; k < n; k++) l.Add((int)Read(p[3]));
                        if (p[4] == "vertex_indices" || p[4] == "vertex_index") tList = l;
                    }
                    if (tName == "vertex")
                    {
                        m.Vertices.Add(new Vector3D((float)x["x"], (float)x["y"], (float)x["z"]));
                        if (x.ContainsKey("nx")) m.Normals.Add(new Vector3D((float)x["nx"], (float)x["ny"], (float)x["nz"]));
                    }
                    else if (tName == "face" && tList != null) AddFace(m, tList);
                }
            return m;
        }

        /// <summary>Checks the indices, then: drops normals that are forced anew or incomplete, fans polygons into
        /// triangles, generates smooth normals, joins vertices equal in position and normal.</summary>
        internal static void PostProcess(Mesh m, PostProcessSteps s)
        {
            int n = m.Vertices.Count;
            // This check runs whatever the flags are, while ValidateDataStructure,
            // RemoveRedundantMaterials, OptimizeMeshes and OptimizeGraph are not acted on here.
            if (m.Faces.Any(f => f.Indices.Any(i => i < 0 || i >= n))) throw new InvalidDataException("face index out of range");
            if (s.HasFlag(PostProcessSteps.ForceGenerateNormals) || m.Normals.Count != n) m.Normals.Clear();
            if (s.HasFlag(PostProcessSteps.Triangulate))
            {
                var tFaces = m.Faces.ToArray();
                m.Faces.Clear();
                // Each polygon is fanned from its first corner, which is right only for convex
                // polygons; Assimp's Triangulate step also splits concave polygons correctly.
                foreach (var f in tFaces)
                    for (int k = 1; k + 1 < f.Indices.Count; k++) AddFace(m, new[] { f.Indices[0], f.Indices[k], f.Indices[k + 1] });
            }
            if (m.Normals.Count == 0 && s.HasFlag(PostProcessSteps.GenerateSmoothNormals)) SmoothNormals(m);
            if (s.HasFlag(PostProcessSteps.JoinIdenticalVertices)) Join(m);
        }

        static (double X, double Y, double Z) Cross(Vector3D a, Vector3D b, Vector3D c)
        {
            double ux = b.X - a.X, uy = b.Y - a.Y, uz = b.Z - a.Z, vx = c.X - a.X, vy = c.Y - a.Y, vz = c.Z - a.Z;
            return (uy * vz - uz * vy, uz * vx - ux * vz, ux * vy - uy * vx);
        }

        static Vector3D Unit((double X, double Y, double Z) v)
        {
            double l = Math.Sqrt(v.X * v.X + v.Y * v.Y + v.Z * v.Z);
            return l > 0 ? new Vector3D((float)(v.X / l), (float)(v.Y / l), (float)(v.Z / l)) : new Vector3D();
        }

        /// <summary>Vertices at the same position get the same normal: the normalized sum of their faces' normals.</summary>
        static void SmoothNormals(Mesh m)
        {
            var tGroup = new int[m.Vertices.Count];
            var tKeys = new Dictionary<(float, float, float), int>();
            for (int i = 0; i < tGroup.Length; i++)
            {
                var p = m.Vertices[i];
                if (!tKeys.TryGetValue((p.X, p.Y, p.Z), out tGroup[i])) tKeys.Add((p.X, p.Y, p.Z), tGroup[i] = tKeys.Count);
            }
            var tSum = new (double X, double Y, double Z)[tKeys.Count];
            foreach (var f in m.Faces)
                for (int k = 1; k + 1 < f.Indices.Count; k++)
                {
                    // Face normals are summed without normalizing, so larger faces weigh more;
                    // Assimp normalizes each face normal before averaging and leaves out faces
                    // beyond its maximum smoothing angle, 175 degrees by default.
                    var c = Cross(m.Vertices[f.Indices[0]], m.Vertices[f.Indices[k]], m.Vertices[f.Indices[k + 1]]);
                    foreach (var i in f.Indices.Distinct())
                        tSum[tGroup[i]] = (tSum[tGroup[i]].X + c.X, tSum[tGroup[i]].Y + c.Y, tSum[tGroup[i]].Z + c.Z);
                }
            m.Normals.Clear();
            m.Normals.AddRange(tGroup.Select(g => Unit(tSum[g])));
        }

        static void Join(Mesh m)
        {
            bool tNormals = m.Normals.Count > 0;
            var tKeys = new Dictionary<(float, float, float, float, float, float), int>();
            var tRemap = new int[m.Vertices.Count];
            var tVertices = new List<Vector3D>();
            var tNormalsKept = new List<Vector3D>();
            for (int i = 0; i < tRemap.Length; i++)
            {
                Vector3D p = m.Vertices[i], q = tNormals ? m.Normals[i] : new Vector3D();
                var k = (p.X, p.Y, p.Z, q.X, q.Y, q.Z);
                if (tKeys.TryGetValue(k, out tRemap[i])) continue;
                tKeys.Add(k, tRemap[i] = tVertices.Count);
                tVertices.Add(p);
                tNormalsKept.Add(q);
            }
            m.Vertices.Clear();
            m.Vertices.AddRange(tVertices);
            m.Normals.Clear();
            if (tNormals) m.Normals.AddRange(tNormalsKept);
            foreach (var f in m.Faces)
                for (int k = 0; k < f.Indices.Count; k++) f.Indices[k] = tRemap[f.Indices[k]];
        }

        /// <summary>All faces of all meshes (polygons fanned), each with its normal computed from its corners.</summary>
        internal static byte[] WriteStlBinary(Scene s)
        {
            var tTriangles = new List<Vector3D[]>();
            foreach (var m in s.Meshes)
                foreach (var f in m.Faces)
                    for (int k = 1; k + 1 < f.Indices.Count; k++)
                        tTriangles.Add(new[] { m.Vertices[f.Indices[0]], m.Vertices[f.Indices[k]], m.Vertices[f.Indices[k + 1]] });
            var tOut = new MemoryStream();
            var w = new BinaryWriter(tOut);
            w.Write(new byte[80]);
            w.Write((uint)tTriangles.Count);
            foreach (var t in tTriangles)
            {
                foreach (var p in new[] { Unit(Cross(t[0], t[1], t[2])), t[0], t[1], t[2] })
                {
                    w.Write(p.X);
                    w.Write(p.Y);
                    w.Write(p.Z);
                }
                w.Write((ushort)0);
            }
            w.Flush();
            return tOut.ToArray();
        }
    }
}
