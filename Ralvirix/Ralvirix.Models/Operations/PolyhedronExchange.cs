using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Threading.Tasks;
using Assimp;
using Assimp.Configs;
using HelixToolkit.SharpDX.Core;
using SharpDX;
using Ralvirix.Environment.HelixExtensions;
using Ralvirix.Environment.WpfExtensions;
using static at2.DotNet.ExceptionErrorHandling;

namespace Ralvirix.Models.Operations
{
    /// <summary>
    /// Assimp-based methods for triangular mesh of standard formats:
    /// Sets up logging, imports from and exports to memory stream of the specified format,
    /// throws well-defined exceptions and converts to and from HelixToolkit MeshGeometry3D
    /// and to and from Assimp Scene representations.
    /// </summary>
    public static class PolyhedronExchange
    {
        private const PostProcessSteps _ExporterPostProcessSteps = PostProcessSteps.Triangulate;
        /// <summary>
        /// Import joins duplicate vertices, triangulates, forces normals to be generated and merges
        /// meshes and nodes, which helps yield the single mesh that the conversion requires.
        /// </summary>
        private const PostProcessSteps _ImporterPostProcessSteps =
            PostProcessSteps.JoinIdenticalVertices
            | PostProcessSteps.Triangulate
            | PostProcessSteps.GenerateSmoothNormals
            | PostProcessSteps.ValidateDataStructure
            | PostProcessSteps.RemoveRedundantMaterials
            | PostProcessSteps.OptimizeMeshes
            | PostProcessSteps.OptimizeGraph
            | PostProcessSteps.ForceGenerateNormals;

        /// <summary>
        /// Load a 2-step compressed wrench model from the local resource stream of the EasyModel.Services library.
        /// </summary>
        /// <param name="archivePath">Path of the encrypted archive within the print services assembly.</param>
        /// <param name="pEntryPath">Path of the model entry within the archive.</param>
        /// <returns>HelixToolkit.SharpDX.Core.MeshGeometry3D</returns>
        public static MeshGeometry3D LoadArchiveMesh(string archivePath, string pEntryPath)
        {
            // The key and IV come from this assembly, while the archive comes from the print
            // services assembly.
            String vServicesAssembly = "Ralvirix.EasyModel.Services";
            using (ZipArchive vArchive = ArchiveAccess.Decrypted(
                ResourceAccess.PackUri("Ralvirix.EasyModel.Print.Services", archivePath),
                ResourceAccess.PackUri(vServicesAssembly, "Assets/Wrench"),
                ResourceAccess.PackUri(vServicesAssembly, "Assets/Vector")))
            {
                FileMeta vEntry = new FileMeta(pEntryPath);
                // GetEntry returns null for a missing entry, so a wrong entry path fails at Open.
                using (Stream vEntryStream = vArchive.GetEntry(vEntry.Path).Open())
                {
                    // The entry's extension serves as the format hint for Assimp.
                    return PolyhedronExchange.Import(vEntryStream, vEntry.Extension);
                }
            }
        }

        /// <summary>
        /// Synchronously convert the given geometry to binary stl and return as a byte array.
        /// </summary>
        /// <param name="pGeometry">The geometry to export.</param>
        /// <param name="exportFormatId">See formats supported in GetSupportedExportFormats.</param>
        public static byte[] Export(this MeshGeometry3D pGeometry, string exportFormatId = "stlb")
        {
            // A fresh context per export keeps Assimp state from being shared between calls.
            using (AssimpContext vExporter = CreateContext())
            {
                Scene vScene = HelixMeshToAssimpScene(pGeometry);
                ExportDataBlob vExportedData = vExporter.ExportToBlob(vScene, exportFormatId, _ExporterPostProcessSteps);
                // the exported model can have zero size - the scene structure is exported but there is no mesh
                Require(vExportedData.HasData, "export successful");
                return vExportedData.Data;
            }
        }

        /// <summary>
        /// Synchronously convert the given geometry to binary stl and store as a file.
        /// </summary>
        /// <param name="pGeometry">The geometry to export.</param>
        /// <param name="exportFormatId">See formats supported in GetSupportedExportFormats.</param>
        public static void Export(this MeshGeometry3D pGeometry, FileMeta pTarget, string exportFormatId = "stlb")
        {
            try
            {
                // Errors from both conversion and writing are reported rather than rethrown, so
                // the caller gets no result to check.
                byte[] vExportedData = pGeometry.Export(exportFormatId);
                // FileMode.Create overwrites any existing file at the target.
                using (FileStream vWriteStream = new FileStream(pTarget.PathAbsolute, FileMode.Create))
                    vWriteStream.Write(vExportedData, 0, vExportedData.Length);
            }
            catch (Exception e)
            {
                DealMessageError(e);
            }
        }

        /// <summary>
        /// Synchronously convert the given stream and format hint to a geometry.
        /// </summary>
        public static MeshGeometry3D Import(Stream pFromStream, string pFormatHint)
        {
            // Runs the import with pSynchronous set, so the result is taken by blocking on the
            // worker task.
            return ImportAsync(pFromStream, pFormatHint, true, CancellationToken.None).Result;
        }
        /// <summary>
        /// Synchronously convert the scan to a geometry.
        /// </summary>
        public static MeshGeometry3D Import(FileMeta pScan)
        {
            using (FileStream vStream = File.OpenRead(pScan.PathAbsolute))
                return Import(vStream, pScan.Extension);
        }

        /// <summary>
        /// Asynchronously convert the scan to a geometry.
        /// </summary>
        public static async Task<MeshGeometry3D> ImportAsync(FileMeta pScan, CancellationToken pCancelToken)
        {
            using (FileStream tStream = File.OpenRead(pScan.PathAbsolute))
                return await ImportAsync(tStream, pScan.Extension, false, pCancelToken);
        }

        /// <summary>
        /// Also synchronous but does not deadlock. 
        /// </summary>
        private static async Task<MeshGeometry3D> ImportAsync(Stream pStream, string pFormatHint, bool pSynchronous, CancellationToken pCancelToken)
        {
            // Start as a background task on the thread pool.
            string tFormat = new string(pFormatHint);
            Task<MeshGeometry3D> tTask = Task.Run(() =>
            {
                using (AssimpContext vImporter = CreateContext())
                {
                    // Cancellation is checked before and after the import, because the native
                    // import itself cannot be interrupted.
                    pCancelToken.ThrowIfCancellationRequested();
                    Scene vScene = vImporter.ImportFileFromStream(pStream, _ImporterPostProcessSteps, tFormat);
                    pCancelToken.ThrowIfCancellationRequested();
                    return AssimpSceneToHelixMesh(vScene);
                }
            }, pCancelToken);
            // await allows a WPF synchronous operation to cope with an asynchronous call (otherwise deadlocks)
            MeshGeometry3D vResult = pSynchronous ? tTask.Result : await tTask;
            // A faulted task has already thrown through Result or await, so this point is only
            // reached after success.
            if (tTask.Exception != null)
                throw tTask.Exception;
            pCancelToken.ThrowIfCancellationRequested();
            // Bounds are updated after conversion so that consumers see the correct extents.
            vResult.UpdateBounds();
            return vResult;
        }

        private static Scene HelixMeshToAssimpScene(MeshGeometry3D p)
        {
            // sets up minimal content that assimp requires to export:
            // root node, 1 mesh with 3d coordinates, 3. index indices, sets material, 
            Scene result = new Scene();
            result.RootNode = new Node();
            // The root node refers to mesh 0, the only mesh added below.
            result.RootNode.MeshIndices.Add(0);
            Assimp.Mesh vTriangles = new Assimp.Mesh();
            Require(vTriangles.Vertices, "Assimp mesh has Vertices list");
            HelixVectorsToAssimpVectors(vTriangles.Vertices, p.Positions);
            // Indices are set as triangles with three indices per face, so the index count must be
            // a multiple of 3.
            Require(vTriangles.SetIndices(p.Indices.ToArray(), 3), "can set mesh indices");
            Require(vTriangles.Normals, "Assimp mesh has Normals list");
            HelixVectorsToAssimpVectors(vTriangles.Normals, p.Normals);
            Require(result.Materials, "Assimp scene has Materials list");
            result.Materials.Add(new Material());
            // Assimp needs a material, so one default material is added and used as index 0.
            vTriangles.MaterialIndex = 0;
            Require(result.Meshes, "Assimp scene has Meshes list");
            result.Meshes.Add(vTriangles);
            return result;
        }

        private static void HelixVectorsToAssimpVectors(List<Vector3D> pOut, Vector3Collection p)
        {
            Vector3D vOut = new Vector3D();
            for (int i = 0; i < p.Count; i++)
            {
                vOut.X = p[i].X;
                // Converts Helix y-up coordinates to Assimp z-up: (x, y, z) becomes (x, -z, y),
                // the inverse of the import mapping.
                vOut.Y = -p[i].Z;
                vOut.Z = p[i].Y;
                pOut.Add(vOut);
            }
        }

        /// <summary>
        /// One AssimpContext instance for each import or export operation
        /// </summary>
        private static AssimpContext CreateContext()
        {
            AssimpContext vAssimp = new AssimpContext();
            // Subdivision evaluation is turned off so that the imported surfaces are not refined
            // during import.
            vAssimp.SetConfig(new ACEvaluateSubdivisionConfig(false));
            return vAssimp;
        }

        private static MeshGeometry3D AssimpSceneToHelixMesh(Scene p)
        {
            // Only single-mesh scenes are accepted; models with several meshes fail here.
            Require(p.MeshCount == 1, "Assimp scene has exactly 1 mesh");
            Assimp.Mesh vMesh = p.Meshes[0];
            Require(vMesh.HasVertices, "Assimp mesh has vertices");
            MeshGeometry3D result = new MeshGeometry3D();
            result.Positions = AssimpVectorsToHelixVectors(vMesh.Vertices);
            result.TriangleIndices = new IntCollection(vMesh.GetIndices());
            if (vMesh.HasNormals)
            {
                result.Normals = AssimpVectorsToHelixVectors(vMesh.Normals);
            }
            else
            {
                // When the file brings no normals they are computed from the positions and
                // triangles.
                result.Normals = MeshGeometryHelper.CalculateNormals(result);
            }
            // initializes a basic white color with no real material definition
            result.Paint(Color4.White);
            return result;
        }

        private static Vector3Collection AssimpVectorsToHelixVectors(List<Vector3D> p)
        {
            Vector3Collection result = new Vector3Collection(p.Count);
            result.Resize(p.Count);
            Vector3 vOut = new Vector3();
            for (int i = 0; i < p.Count; i++)
            {
                vOut.X = p[i].X;
                // Converts Assimp z-up coordinates to Helix: (x, y, z) becomes (x, z, -y).
                vOut.Y = p[i].Z;
                vOut.Z = -p[i].Y;
                result[i] = vOut;
            }
            return result;
        }

        /// <summary>
        /// SetupLogging from the import service - connects assimp logging to system trace service.
        /// </summary>
        public static void SetupLogging()
        {
            // first obtain assimp logging stream, directing log to system trace service
            LogStream vTraceStream = new LogStream((string pMessage, string pUserData) =>
            {
                Trace.TraceInformation("ASSETS: " + pMessage);
            });
            // Verbose logging is a static setting and affects all Assimp contexts.
            LogStream.IsVerboseLoggingEnabled = true;
            vTraceStream.Attach();
        }
    }
}
