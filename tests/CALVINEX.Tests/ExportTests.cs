/*
 * Runs the exporter end to end on model files from the models folder next to the test binaries and
 * checks what it writes. Host holds the shared steps: Write puts each export in a fresh temporary
 * folder and asserts that it reported success, then Load or Json reads the result back, so a test
 * also fails if SharpGLTF does not accept the file. ExportTests covers a part, an assembly with a
 * scale factor, binary output, a refused drawing, and the options object both as saved and as
 * shown in a property grid. Tests in the assembly run one at a time, which keeps the static
 * Options.IsProfessional switch set in OtherJobsTests from reaching other tests.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.IO;
using System.Linq;
using CALVINEX.Export.Lib;
using log4net;
using Newtonsoft.Json.Linq;
using SharpGLTF.Schema2;
using SolidWorks.Interop.sldworks;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CALVINEX.Tests
{
    /// <summary>
    /// Does the host's part: the log4net repository, the SolidWorks stand-in and one export into a fresh folder.
    /// </summary>
    internal static class Host
    {
        /// <summary>
        /// Runs once, before any Host member is first used, so the repository named by
        /// Const.Log4NetRepositoryName exists before any export starts.
        /// </summary>
        static Host() => LogManager.CreateRepository(Const.Log4NetRepositoryName);

        /// <summary>
        /// A random name under the temp path gives each call its own empty folder, which the
        /// single-file check in the binary test relies on.
        /// </summary>
        public static string Folder() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        public static string Model(string name) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "models", name);

        /// <summary>
        /// setUp runs on the new ExportToGltf before Export, where tests attach event handlers; the
        /// model's own folder is passed as the last constructor argument.
        /// </summary>
        public static bool Export(string model, string output, Options options, Action<ExportToGltf> setUp = null)
        {
            var swApp = new SldWorks();
            var export = new ExportToGltf(swApp, swApp.OpenDoc(model), output, Path.GetDirectoryName(model));
            setUp?.Invoke(export);
            return export.Export(options);
        }

        /// <summary>
        /// ModelRoot.Load parses and validates the written file, so a malformed document fails
        /// here.
        /// </summary>
        public static ModelRoot Load(string model, Options options = null, Action<ExportToGltf> setUp = null) => ModelRoot.Load(Write(model, options, setUp));

        /// <summary>The written document as JSON, once it has loaded as valid glTF.</summary>
        public static JObject Json(string model, Options options = null, Action<ExportToGltf> setUp = null)
        {
            var output = Write(model, options, setUp);
            // This load serves only as the validity check; the raw JSON is then parsed so tests
            // can read fields such as extras directly.
            ModelRoot.Load(output);
            return JObject.Parse(File.ReadAllText(output));
        }

        static string Write(string model, Options options, Action<ExportToGltf> setUp)
        {
            var output = Path.Combine(Folder(), "out.gltf");
            // Null options mean defaults; the export must return true or the test stops here.
            Assert.True(Export(Model(model), output, options ?? new Options(), setUp));
            return output;
        }
    }

    public class ExportTests
    {
        [Fact]
        public void PartBecomesOneMeshNodeWithOpaqueMaterials()
        {
            // The part gives a single node under the default scene; 24 positions and 36 indices
            // fit 6 faces of 4 vertices and 2 triangles each.
            var node = Host.Load("cube.json").DefaultScene.VisualChildren.Single();
            var primitives = node.Mesh.Primitives;
            Assert.Equal(24, primitives.Sum(p => p.GetVertexAccessor("POSITION").Count));
            Assert.Equal(36, primitives.Sum(p => p.GetIndices().Count));
            // At the default scale factor of 1 the largest X is 0.05; the assembly test expects 50
            // for the same cube at 1000.
            Assert.Equal(0.05f, primitives[0].GetVertexAccessor("POSITION").AsVector3Array().Max(v => v.X));
            // Alpha 1 in every base colour goes with OPAQUE, the counterpart of the BLEND case in
            // GltfDocumentTests.
            Assert.All(primitives, p => Assert.Equal(1f, p.Material.FindChannel("BaseColor").Value.Color.W));
            Assert.All(primitives, p => Assert.Equal(AlphaMode.OPAQUE, p.Material.Alpha));
        }

        [Fact]
        public void AssemblyBecomesComponentNodesPlacedTimesTheScaleFactor()
        {
            var options = new Options();
            // ScaleFactor multiplies both node placements and vertex positions.
            options.TessellationOptions.ScaleFactor = 1000;
            var root = Host.Load("assembly.json", options).DefaultScene.VisualChildren.Single();
            // Child nodes keep the component names with their "@Default" suffix, in this order.
            Assert.Equal(new[] { "Cube-1@Default", "Cube-2@Default" }, root.VisualChildren.Select(n => n.Name).ToArray());
            var second = root.VisualChildren.Last().LocalTransform;
            // The placement in model units times 1000, so 0.2 becomes 200 and 0.05 becomes 50.
            Assert.Equal(new System.Numerics.Vector3(200, 0, 50), second.Translation);
            // 0.7071068 is sin 45°, the Z part of a quaternion for a 90° turn about Z.
            Assert.Equal(0.7071068f, second.Rotation.Z, 5);
            // The cube's largest X of 0.05 from the part test becomes 50.
            Assert.Equal(50f, root.VisualChildren.First().Mesh.Primitives[0].GetVertexAccessor("POSITION").AsVector3Array().Max(v => v.X));
        }

        [Fact]
        public void BinaryOptionWritesOneGlbWithJsonAndBinChunks()
        {
            var output = Path.Combine(Host.Folder(), "cube.glb");
            Assert.True(Host.Export(Host.Model("cube.json"), output, new Options { CreateBinaryFile = true }));
            var bytes = File.ReadAllBytes(output);
            // The GLB header reads as three little-endian ints: the magic "glTF", version 2, and a
            // total length that must equal the file size.
            Assert.Equal(0x46546C67, BitConverter.ToInt32(bytes, 0));
            Assert.Equal(2, BitConverter.ToInt32(bytes, 4));
            Assert.Equal(bytes.Length, BitConverter.ToInt32(bytes, 8));
            // Chunk 0 has its length at byte 12 and its type, "JSON", at 16. Its data starts at
            // 20, so the next chunk's type, "BIN" padded with a zero byte, sits at 24 +
            // jsonLength.
            int jsonLength = BitConverter.ToInt32(bytes, 12);
            Assert.Equal(0x4E4F534A, BitConverter.ToInt32(bytes, 16));
            Assert.Equal(0x004E4942, BitConverter.ToInt32(bytes, 24 + jsonLength));
            // The folder holds only the .glb, so no separate .bin was written beside it.
            Assert.Equal(new[] { output }, Directory.GetFiles(Path.GetDirectoryName(output)));
            Assert.Equal(36, ModelRoot.Load(output).LogicalMeshes[0].Primitives.Sum(p => p.GetIndices().Count));
        }

        [Fact]
        public void DrawingIsRefused()
        {
            var drawing = Path.Combine(Host.Folder(), "drawing.json");
            // A model file whose type is drawing must make the export return false and leave no
            // output file.
            File.WriteAllText(drawing, "{ \"type\": \"drawing\" }");
            Assert.False(Host.Export(drawing, Path.ChangeExtension(drawing, ".gltf"), new Options()));
            Assert.False(File.Exists(Path.ChangeExtension(drawing, ".gltf")));
        }

        [Fact]
        public void OptionsSaveAndLoadRoundTrip()
        {
            var path = Path.Combine(Host.Folder(), "options.json");
            var options = new Options { Compress = true, ExportCameras = true, SimplifyRatio = 0.4, CustomNodeName = "${ComponentName}" };
            options.TessellationOptions.ScaleFactor = 25.4;
            options.PropertyMappingCollection.Add("PartNo", "Number", "");
            options.Save(path);
            var loaded = Options.GetOptions(path, true);
            // Every value set above, including a non-default scale factor, must come back
            // unchanged, and so must the one property mapping.
            Assert.Equal((true, true, 0.4, "${ComponentName}", 25.4), (loaded.Compress, loaded.ExportCameras, loaded.SimplifyRatio, loaded.CustomNodeName, loaded.TessellationOptions.ScaleFactor));
            Assert.Equal(("PartNo", "Number"), (loaded.PropertyMappingCollection.Single().PropertyNameSource, loaded.PropertyMappingCollection.Single().PropertyNameTarget));
        }

        [Fact]
        public void OptionsGridExpandsTheTessellationGroupAndEditsTheMappingsInADialog()
        {
            var options = new Options();
            var properties = TypeDescriptor.GetProperties(options);
            // TypeDescriptor gives what a PropertyGrid would use: the mappings get an
            // ObjectUITypeEditor for the dialog, and the tessellation group gets a converter with
            // sub-properties, so it expands; its ScaleFactor defaults to 1.
            Assert.IsType<ObjectUITypeEditor>(properties["PropertyMappingCollection"].GetEditor(typeof(UITypeEditor)));
            var tessellation = properties["TessellationOptions"].Converter;
            Assert.True(tessellation.GetPropertiesSupported());
            Assert.Equal(1d, tessellation.GetProperties(options.TessellationOptions)["ScaleFactor"].GetValue(options.TessellationOptions));
        }
    }
}
