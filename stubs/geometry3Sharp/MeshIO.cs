// Stand-in for geometry3Sharp (g3): the mesh reader interfaces and the builder that collects read meshes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace g3
{
    /// <summary>
    /// g3's IOCode has further failure codes; only these four exist here.
    /// </summary>
    public enum IOCode
    {
        Ok = 0,
        FileAccessError = 1,
        UnknownFormatError = 2,
        FormatNotSupportedError = 3,
    }

    public struct IOReadResult
    {
        public IOCode code;
        public string message;

        public IOReadResult(IOCode code, string message) { this.code = code; this.message = message; }
    }

    /// <summary>
    /// Holds no settings here, while g3's ReadOptions carries settings such as ReadMaterials.
    /// </summary>
    public class ReadOptions
    {
    }

    public interface IMeshBuilder
    {
        int AppendNewMesh(DMesh3 mesh);
    }

    public interface IMeshReader
    {
        IOReadResult Read(BinaryReader reader, ReadOptions options, IMeshBuilder builder);
        IOReadResult Read(TextReader reader, ReadOptions options, IMeshBuilder builder);
    }

    /// <summary>Collects the meshes a reader hands over.</summary>
    public class DMesh3Builder : IMeshBuilder
    {
        public List<DMesh3> Meshes = new List<DMesh3>();

        public int AppendNewMesh(DMesh3 mesh)
        {
            Meshes.Add(mesh);
            return Meshes.Count - 1;
        }

        /// <summary>A mesh from flat xyz vertices, index triples and (optionally) flat xyz normals and triangle groups.</summary>
        public static DMesh3 Build<VType, TType, NType>(IEnumerable<VType> Vertices, IEnumerable<TType> Triangles,
            IEnumerable<NType> Normals = null, IEnumerable<int> TriGroups = null)
        {
            double[] v = Vertices.Select(x => Convert.ToDouble(x)).ToArray();
            int[] t = Triangles.Select(x => Convert.ToInt32(x)).ToArray();
            float[] n = Normals?.Select(x => Convert.ToSingle(x)).ToArray();
            int[] g = TriGroups?.ToArray();
            var mesh = new DMesh3(n != null, false, false, g != null);
            for (int i = 0; i + 2 < v.Length; i += 3)
            {
                var info = new NewVertexInfo(new Vector3d(v[i], v[i + 1], v[i + 2]), default(Vector3f), default(Vector3f)) { bHaveC = false };
                if (n != null) info.n = new Vector3f(n[i], n[i + 1], n[i + 2]);
                else info.bHaveN = false;
                mesh.AppendVertex(info);
            }
            for (int i = 0; i + 2 < t.Length; i += 3)
                mesh.AppendTriangle(new Index3i(t[i], t[i + 1], t[i + 2]), g == null ? -1 : g[i / 3]);
            return mesh;
        }
    }
}
