// Stand-in for AssimpNet: the scene types, logging and a context that imports STL, OBJ and PLY and exports binary STL.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assimp.Configs;

namespace Assimp
{
    /// <summary>
    /// These bit values are not AssimpNet's, which follow Assimp's aiProcess flags
    /// (JoinIdenticalVertices is 0x2, Triangulate 0x8), so a stored number or one passed to native
    /// code means something else here.
    /// </summary>
    [Flags]
    public enum PostProcessSteps
    {
        None = 0,
        JoinIdenticalVertices = 1 << 0,
        Triangulate = 1 << 1,
        GenerateSmoothNormals = 1 << 2,
        ValidateDataStructure = 1 << 3,
        RemoveRedundantMaterials = 1 << 4,
        OptimizeMeshes = 1 << 5,
        OptimizeGraph = 1 << 6,
        ForceGenerateNormals = 1 << 7,
    }

    public struct Vector3D
    {
        public float X, Y, Z;
        public Vector3D(float x, float y, float z) { X = x; Y = y; Z = z; }
    }

    public sealed class Face
    {
        public List<int> Indices { get; } = new List<int>();
    }

    public sealed class Material { }

    public sealed class Node
    {
        public List<int> MeshIndices { get; } = new List<int>();
    }

    public sealed class Mesh
    {
        public List<Vector3D> Vertices { get; } = new List<Vector3D>();
        public List<Vector3D> Normals { get; } = new List<Vector3D>();
        public List<Face> Faces { get; } = new List<Face>();
        public int MaterialIndex { get; set; }
        public bool HasVertices => Vertices.Count > 0;
        public bool HasNormals => Normals.Count > 0;

        /// <summary>Replaces the faces by runs of indicesPerFace indices; false if the count does not divide.</summary>
        public bool SetIndices(int[] indices, int indicesPerFace)
        {
            if (indices == null || indicesPerFace < 1 || indices.Length % indicesPerFace != 0) return false;
            Faces.Clear();
            for (int i = 0; i < indices.Length; i += indicesPerFace)
            {
                var f = new Face();
                f.Indices.AddRange(indices.Skip(i).Take(indicesPerFace));
                Faces.Add(f);
            }
            return true;
        }

        public int[] GetIndices() => Faces.SelectMany(f => f.Indices).ToArray();
    }

    public sealed class Scene
    {
        public Node RootNode { get; set; }
        public List<Material> Materials { get; } = new List<Material>();
        public List<Mesh> Meshes { get; } = new List<Mesh>();
        public int MeshCount => Meshes.Count;
    }

    public sealed class ExportDataBlob
    {
        internal ExportDataBlob(byte[] data) { Data = data; }
        public byte[] Data { get; }
        public bool HasData => Data != null && Data.Length > 0;
    }

    public delegate void LoggingCallback(string msg, string userData);

    /// <summary>Attached streams receive the importer's messages; verbose ones only while verbose logging is on.</summary>
    public class LogStream : IDisposable
    {
        static readonly List<LogStream> _attached = new List<LogStream>();
        readonly LoggingCallback _callback;

        public LogStream(LoggingCallback callback) { _callback = callback; }

        public static bool IsVerboseLoggingEnabled { get; set; }

        public void Attach()
        {
            lock (_attached) if (!_attached.Contains(this)) _attached.Add(this);
        }

        public void Dispose()
        {
            lock (_attached) _attached.Remove(this);
        }

        internal static void Log(string message, bool verbose)
        {
            if (verbose && !IsVerboseLoggingEnabled) return;
            LogStream[] tStreams;
            lock (_attached) tStreams = _attached.ToArray();
            foreach (var s in tStreams) s._callback(message, null);
        }
    }

    public sealed class AssimpContext : IDisposable
    {
        readonly Dictionary<string, PropertyConfig> _configs = new Dictionary<string, PropertyConfig>();

        /// <summary>Kept by name; none of them applies to the formats read here.</summary>
        public void SetConfig(PropertyConfig config) => _configs[config.Name] = config;

        /// <summary>Reads the whole stream (the caller keeps it) as "stl", "obj" or "ply" into a scene of one mesh
        /// with one material; a file without faces gives a scene without meshes.</summary>
        public Scene ImportFileFromStream(Stream stream, PostProcessSteps postProcessFlags, string formatHint)
        {
            var tBuffer = new MemoryStream();
            stream.CopyTo(tBuffer);
            var tData = tBuffer.ToArray();
            string tFormat = (formatHint ?? "").TrimStart('.').ToLowerInvariant();
            Mesh tMesh;
            try
            {
                // Only these three importers exist here, while AssimpNet reads every format the
                // native Assimp library supports.
                tMesh = tFormat switch
                {
                    "stl" => MeshFormats.ReadStl(tData),
                    "obj" => MeshFormats.ReadObj(tData),
                    "ply" => MeshFormats.ReadPly(tData),
                    _ => throw new NotSupportedException("No importer for format '" + formatHint + "'"),
                };
                MeshFormats.PostProcess(tMesh, postProcessFlags);
            }
            catch (Exception e)
            {
                // The reader's own exception (NotSupportedException, InvalidDataException and
                // others) is rethrown here, whereas AssimpNet reports a failed import as
                // AssimpException.
                LogStream.Log("Error, import failed: " + e.Message, false);
                throw;
            }
            var tScene = new Scene { RootNode = new Node() };
            tScene.Materials.Add(new Material());
            if (tMesh.Faces.Count > 0)
            {
                tScene.Meshes.Add(tMesh);
                tScene.RootNode.MeshIndices.Add(0);
            }
            LogStream.Log("Info, imported " + tFormat + ": " + tMesh.Vertices.Count + " vertices, " + tMesh.Faces.Count + " faces", true);
            return tScene;
        }

        /// <summary>Only "stlb", binary STL of all meshes.</summary>
        public ExportDataBlob ExportToBlob(Scene scene, string exportFormatId, PostProcessSteps preProcessing)
        {
            // Only binary STL is written here, while AssimpNet offers every export format of the
            // native library.
            if (exportFormatId != "stlb") throw new NotSupportedException("No exporter for format '" + exportFormatId + "'");
            return new ExportDataBlob(MeshFormats.WriteStlBinary(scene));
        }

        public void Dispose() { }
    }
}

namespace Assimp.Configs
{
    public abstract class PropertyConfig
    {
        protected PropertyConfig(string name) { Name = name; }
        public string Name { get; }
    }

    public sealed class ACEvaluateSubdivisionConfig : PropertyConfig
    {
        public ACEvaluateSubdivisionConfig(bool evaluateSubdivision) : base("IMPORT_AC_EVAL_SUBDIVISION") { Value = evaluateSubdivision; }
        public bool Value { get; }
    }
}
