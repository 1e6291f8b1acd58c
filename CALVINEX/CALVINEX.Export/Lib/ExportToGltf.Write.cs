/*
 * Turns the collected components, cameras and motion studies into one glTF document and writes it
 * to disk. WriteGltf creates a fresh set of builders, fills the scene, adds one animation per
 * motion study through ExportMotion, then fixes each builder's indices before reading their lists
 * into the Gltf object. ExportMotion uses the builders WriteGltf has just created and the node
 * indices it has set, so it must run after them. The options decide whether the result is binary
 * and whether buffers are embedded or saved as .bin files.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using CALVINEX.GltfExport;
using glTFLoader;
using glTFLoader.Schema;
using MotionStudyExport;
using SolidWorksExport;
using SolidWorksExport2;

namespace CALVINEX.Export.Lib
{
    public partial class ExportToGltf
    {
        /// <summary>
        /// Builds the glTF document from the collected components, cameras and motion studies and writes it as
        /// .glb (one binary buffer, or .bin files beside it), as .gltf with embedded buffers, or as .gltf with .bin files.
        /// </summary>
        private bool WriteGltf(Options options, SceneBodyExporter cameraDataList, ComponentData rootComponentData, MotionStudyCollector motionStudies, string gltfFilePath)
        {
            // Every call starts from new builders, so nothing from an earlier export is carried
            // over; each is built on the one it refers into (views into buffers, accessors into
            // views, meshes into accessors and materials), so this order is required.
            _gltfAsset = new GltfAsset();
            _gltfBuffers = new GltfBuffers();
            _gltfBufferViews = new GltfBufferViews(_gltfBuffers);
            _gltfAccessors = new GltfAccessors(_gltfBufferViews);
            _gltfMaterials = new GltfMaterials();
            _gltfMeshes = new GltfMeshes(_gltfAccessors, _gltfMaterials);
            _gltfNodes = new GltfNodes(_gltfMeshes);
            _gltfScenes = new GltfScenes(_gltfNodes);
            _gltfAnimations = new GltfAnimations(_gltfAccessors);
            _gltfExtensionsUsed = new GltfExtensionsUsed();
            _gltfExtensionsRequired = new GltfExtensionsRequired();

            // The scene takes the file name without folder or extension, e.g. "C:\out\pump.glb"
            // gives "pump".
            var scene = _gltfScenes.CreateScene(Path.GetFileNameWithoutExtension(gltfFilePath));
            // Components go in before cameras; if they fail, the cameras are never read and
            // _gltfCameras stays unset, and false is returned before anything is written.
            if (!rootComponentData.ExportToScene(scene, options) || !cameraDataList.GetCameras(scene, out _gltfCameras))
                return false;

            // Node indices are fixed before the motion studies get the nodes and before
            // ExportMotion looks nodes up by id.
            _gltfNodes.SetIndex();
            motionStudies.ExportNodes(_gltfNodes);
            // Null means the animation data goes into the single .glb buffer; otherwise it gets
            // its own file, e.g. "pump.glb" gives "pump_motion.bin".
            string animationUri = options.CreateBinaryFile && options.EmbedFilesAtGlb ? null : Path.GetFileNameWithoutExtension(gltfFilePath) + "_motion.bin";
            foreach (var motion in motionStudies.CollectedItems())
                ExportMotion(motion, animationUri, (float)options.TessellationOptions.ScaleFactor);

            // Each extension the meshes use is listed as both used and required.
            foreach (var extension in GetUsedExtensions(_gltfMeshes))
            {
                _gltfExtensionsUsed.Add(extension);
                _gltfExtensionsRequired.Add(extension);
            }

            // Indices are set only now, once every buffer, view, accessor, material, mesh, camera,
            // scene and animation exists, so the references between them are final.
            _gltfBuffers.SetIndex();
            _gltfBufferViews.SetIndex();
            _gltfAccessors.SetIndex();
            _gltfMaterials.SetIndex();
            _gltfMeshes.SetIndex();
            _gltfCameras.SetIndex();
            _gltfScenes.SetIndex();
            _gltfAnimations.SetIndex();

            // Embedding into the .gltf applies only to text output; .glb output handles its
            // buffers below.
            if (!options.CreateBinaryFile && options.EmbedFilesAtGltf)
                _gltfBuffers.EmbedFiles();

            // Scene 0 is the single scene created above.
            var gltf = new Gltf
            {
                Asset = _gltfAsset.GetAsset(),
                ExtensionsUsed = _gltfExtensionsUsed.Names,
                ExtensionsRequired = _gltfExtensionsRequired.Names,
                Buffers = _gltfBuffers.GetBuffers(),
                BufferViews = _gltfBufferViews.GetBufferViews(),
                Accessors = _gltfAccessors.GetAccessors(),
                Materials = _gltfMaterials.GetMaterials(options.MaterialsDoubleSided),
                Meshes = _gltfMeshes.GetMeshes(),
                Cameras = _gltfCameras.GetCameras(),
                Nodes = _gltfNodes.GetNodes(),
                Scenes = _gltfScenes.GetScenes(),
                Scene = 0,
                Animations = _gltfAnimations.GetAnimations(),
            };

            // The full path resolves a relative file name against the current folder before its
            // folder is taken.
            string folder = Path.GetDirectoryName(Path.GetFullPath(gltfFilePath));
            if (options.CreateBinaryFile)
            {
                // With EmbedFilesAtGlb off, the buffers are saved as .bin files beside the .glb.
                if (!options.EmbedFilesAtGlb)
                    _gltfBuffers.SaveFiles(folder);
                Interface.SaveBinaryModel(gltf, _gltfBuffers.GetBuffer(), gltfFilePath);
            }
            else
            {
                // With EmbedFilesAtGltf off, the buffers are saved as .bin files beside the .gltf.
                if (!options.EmbedFilesAtGltf)
                    _gltfBuffers.SaveFiles(folder);
                Interface.SaveModel(gltf, gltfFilePath);
            }

            log.Info("glTF file written: " + gltfFilePath);
            return true;
        }

        /// <summary>
        /// One animation per motion study: each moving component's node gets a translation and a rotation channel
        /// sampled at the study's times.
        /// </summary>
        private void ExportMotion(App.MotionExport.MotionExporter motion, string uri, float scale)
        {
            // Each curve maps a node id to transforms keyed by time.
            var animation = _gltfAnimations.CreateAnimation(motion.GetName());
            foreach (var curve in motion.CurvesByNodeId)
            {
                // The times become the input of both samplers of this node.
                var times = curve.Value.Keys.Select(t => (float)t).ToArray();
                var translations = new List<float>();
                var rotations = new List<float>();
                // One translation and one rotation per transform, in the order of Values, so they
                // pair with the times by position.
                foreach (var transform in curve.Value.Values)
                {
                    // The scale part of the matrix is dropped; only translation and rotation are
                    // animated.
                    Matrix4x4.Decompose(MatrixHelper.ToMatrix4x4(transform), out _, out var rotation, out var translation);
                    // Normalizing keeps the quaternion unit length, as glTF rotations need.
                    rotation = Quaternion.Normalize(rotation);
                    // Only positions are scaled, e.g. a ScaleFactor of 0.001 turns 250 into 0.25;
                    // rotations have no unit.
                    translations.AddRange(new[] { translation.X * scale, translation.Y * scale, translation.Z * scale });
                    rotations.AddRange(new[] { rotation.X, rotation.Y, rotation.Z, rotation.W });
                }

                // The node is looked up by the curve's id, which relies on the node indices set in
                // WriteGltf.
                var node = _gltfNodes.GetNode(curve.Key);
                // Both channels interpolate linearly over the same times and write into the same
                // uri.
                animation.CreateChannel().CreateTranslation(node, animation.CreateTranslationSampler(uri, times, translations.ToArray(), GltfAnimationSamplerInterpolation.Linear));
                animation.CreateChannel().CreateRotation(node, animation.CreateRotationSampler(uri, times, rotations.ToArray(), GltfAnimationSamplerInterpolation.Linear));
            }
        }
    }
}
