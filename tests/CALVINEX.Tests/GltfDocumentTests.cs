/*
 * Builds a small glTF document directly with the export's collection classes, without a model, and
 * checks the indices and values they hand out. The constructor chains the collections by what each
 * depends on: views on buffers, accessors on views, meshes on accessors and materials, nodes on
 * meshes, scenes on nodes, and animations on accessors. It then adds one scene with one node
 * holding a two-primitive mesh. Document numbers every collection with SetIndex and only then
 * collects the schema objects, which refer to one another by those numbers. The second test adds
 * an animation before calling Document.
 */
using System.Linq;
using CALVINEX.GltfExport;
using glTFLoader.Schema;
using Xunit;

namespace CALVINEX.Tests
{
    public class GltfDocumentTests
    {
        readonly GltfBuffers buffers = new GltfBuffers();
        readonly GltfBufferViews views;
        readonly GltfAccessors accessors;
        readonly GltfMaterials materials = new GltfMaterials();
        readonly GltfMeshes meshes;
        readonly GltfNodes nodes;
        readonly GltfScenes scenes;
        readonly GltfAnimations animations;
        readonly GltfNode node;

        public GltfDocumentTests()
        {
            views = new GltfBufferViews(buffers);
            accessors = new GltfAccessors(views);
            meshes = new GltfMeshes(accessors, materials);
            nodes = new GltfNodes(meshes);
            scenes = new GltfScenes(nodes);
            animations = new GltfAnimations(accessors);
            node = scenes.CreateScene("Scene").CreateNode("Part@Default", "Part");
            var mesh = node.CreateMesh("Part");
            // Each tuple is a material name, base colour alpha and shininess; both primitives hold
            // the same triangle and write into the same "part.bin".
            foreach (var (name, alpha, shininess) in new[] { ("Red", 1f, 0.2f), ("Glass", 0.5f, 0.5f) })
            {
                var primitive = mesh.CreatePrimitive();
                primitive.SetIndices("part.bin", new[] { 0, 1, 2 });
                // The corners (0,0,0), (2,0,-1) and (0,3,0) give the min (0,0,-1) and max (2,3,0)
                // checked below.
                primitive.SetVertices("part.bin", new[] { 0f, 0f, 0f, 2f, 0f, -1f, 0f, 3f, 0f });
                primitive.SetNormals("part.bin", new[] { 0f, 0f, 1f, 0f, 0f, 1f, 0f, 0f, 1f });
                var material = primitive.GetOrCreateMaterial(name);
                material.SetBaseColor(1f, 0f, 0f, alpha);
                material.SetShininess(shininess);
            }
        }

        Gltf Document()
        {
            // All SetIndex calls come before any Get call, so every cross reference in the results
            // reads an assigned number.
            buffers.SetIndex(); views.SetIndex(); accessors.SetIndex(); materials.SetIndex(); meshes.SetIndex(); nodes.SetIndex(); scenes.SetIndex(); animations.SetIndex();
            return new Gltf
            {
                Asset = new GltfAsset().GetAsset(), Buffers = buffers.GetBuffers(), BufferViews = views.GetBufferViews(), Accessors = accessors.GetAccessors(),
                Materials = materials.GetMaterials(false), Meshes = meshes.GetMeshes(), Nodes = nodes.GetNodes(), Scenes = scenes.GetScenes(), Scene = 0,
                Animations = animations.GetAnimations(),
            };
        }

        [Fact]
        public void MeshBecomesAlignedAccessorsAndBlendOnlyForTranslucentMaterials()
        {
            var gltf = Document();
            // Primitive 1 is the Glass one, with alpha 0.5.
            var primitive = gltf.Meshes[0].Primitives[1];
            var indices = gltf.Accessors[primitive.Indices.Value];
            // Index values up to 2 fit in one byte, so UNSIGNED_BYTE is expected.
            Assert.Equal(Accessor.ComponentTypeEnum.UNSIGNED_BYTE, indices.ComponentType);
            Assert.Equal(3, indices.Count);
            var position = gltf.Accessors[primitive.Attributes["POSITION"]];
            Assert.Equal((Accessor.ComponentTypeEnum.FLOAT, Accessor.TypeEnum.VEC3, 3), (position.ComponentType, position.Type, position.Count));
            Assert.Equal(new[] { 0f, 0f, -1f }, position.Min);
            Assert.Equal(new[] { 2f, 3f, 0f }, position.Max);
            // Both primitives name "part.bin", so all data lands in one buffer; views start on
            // 4-byte boundaries and the last one ends where the buffer ends.
            Assert.Single(gltf.Buffers);
            Assert.All(gltf.BufferViews, v => Assert.True(v.Buffer == 0 && v.ByteOffset % 4 == 0));
            Assert.Equal(gltf.BufferViews.Last().ByteOffset + gltf.BufferViews.Last().ByteLength, gltf.Buffers[0].ByteLength);
            // Alpha 1 gives OPAQUE and alpha 0.5 gives BLEND.
            Assert.Equal(new[] { Material.AlphaModeEnum.OPAQUE, Material.AlphaModeEnum.BLEND }, gltf.Materials.Select(m => m.AlphaMode).ToArray());
            // Material 1 is Glass; on the next line, shininess 0.2 becomes roughness 0.875 and 0.5
            // stays 0.5.
            Assert.Equal(1, primitive.Material);
            // a dull surface is nearly fully rough
            Assert.Equal(new[] { 0.875f, 0.5f }, gltf.Materials.Select(m => m.PbrMetallicRoughness.RoughnessFactor).ToArray());
        }

        [Fact]
        public void AnimationChannelsAndSamplersPointAtTheirAccessors()
        {
            var animation = animations.CreateAnimation("Motion");
            // The output holds two quaternions at times 0 and 1: the identity (0,0,0,1), then a
            // half turn about Z (0,0,1,0).
            var rotation = animation.CreateRotationSampler("part.bin", new[] { 0f, 1f }, new[] { 0f, 0f, 0f, 1f, 0f, 0f, 1f, 0f }, GltfAnimationSamplerInterpolation.Linear);
            var translation = animation.CreateTranslationSampler("part.bin", new[] { 0f, 1f }, new[] { 0f, 0f, 0f, 1f, 0f, 0f }, GltfAnimationSamplerInterpolation.Step);
            // Channels and samplers are numbered in creation order, so channel 0 uses sampler 0
            // (rotation) and channel 1 uses sampler 1 (translation).
            animation.CreateChannel().CreateRotation(node, rotation);
            animation.CreateChannel().CreateTranslation(node, translation);
            // Document runs after the animation is built, so its SetIndex calls also number the
            // new accessors.
            var result = Document().Animations.Single();
            Assert.Equal(new[] { (0, AnimationChannelTarget.PathEnum.rotation), (1, AnimationChannelTarget.PathEnum.translation) },
                result.Channels.Select(c => (c.Sampler, c.Target.Path)));
            Assert.All(result.Channels, c => Assert.Equal(node.Index, c.Target.Node));
            // Each sampler's Input and Output must be the index of the accessor its sampler object
            // kept for the times and the values.
            Assert.Equal(new[] { (rotation.Input.Index, rotation.Output.Index), (translation.Input.Index, translation.Output.Index) },
                result.Samplers.Select(s => (s.Input, s.Output)));
            Assert.Equal(AnimationSampler.InterpolationEnum.STEP, result.Samplers[1].Interpolation);
        }
    }
}
