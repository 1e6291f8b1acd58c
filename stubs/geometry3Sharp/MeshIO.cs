// Stand-in for geometry3Sharp (g3): the mesh reader interfaces and the builder that collects read meshes.
using System.Collections.Generic;
using System.IO;

namespace g3
{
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
    }
}
