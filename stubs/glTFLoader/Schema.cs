// Stand-in for glTFLoader.Schema: the glTF 2.0 objects the writer fills, named as in the glTF JSON.
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace glTFLoader.Schema
{
    public class Gltf
    {
        public string[] ExtensionsUsed { get; set; }
        public string[] ExtensionsRequired { get; set; }
        public Accessor[] Accessors { get; set; }
        public Animation[] Animations { get; set; }
        public Asset Asset { get; set; }
        public Buffer[] Buffers { get; set; }
        public BufferView[] BufferViews { get; set; }
        public Camera[] Cameras { get; set; }
        public Material[] Materials { get; set; }
        public Mesh[] Meshes { get; set; }
        public Node[] Nodes { get; set; }
        public int? Scene { get; set; }
        public Scene[] Scenes { get; set; }
    }

    public class Asset
    {
        public string Generator { get; set; }
        public string Version { get; set; }
    }

    public class Buffer
    {
        public string Uri { get; set; }
        public int ByteLength { get; set; }
    }

    public class BufferView
    {
        public int Buffer { get; set; }
        public int ByteOffset { get; set; }
        public int ByteLength { get; set; }
    }

    public class Accessor
    {
        public int? BufferView { get; set; }
        public ComponentTypeEnum ComponentType { get; set; }
        public int Count { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public TypeEnum Type { get; set; }
        public float[] Max { get; set; }
        public float[] Min { get; set; }

        public enum ComponentTypeEnum { BYTE = 5120, UNSIGNED_BYTE = 5121, SHORT = 5122, UNSIGNED_SHORT = 5123, UNSIGNED_INT = 5125, FLOAT = 5126 }
        public enum TypeEnum { SCALAR, VEC2, VEC3, VEC4, MAT2, MAT3, MAT4 }
    }

    public class Material
    {
        public string Name { get; set; }
        public MaterialPbrMetallicRoughness PbrMetallicRoughness { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public AlphaModeEnum AlphaMode { get; set; }
        public bool DoubleSided { get; set; }

        public enum AlphaModeEnum { OPAQUE, MASK, BLEND }
    }

    public class MaterialPbrMetallicRoughness
    {
        /// <summary>
        /// BaseColorFactor starts as null in this stub, while in glTFLoader it starts as 1, 1, 1,
        /// 1.
        /// </summary>
        public float[] BaseColorFactor { get; set; }
        public float MetallicFactor { get; set; } = 1f;
        public float RoughnessFactor { get; set; } = 1f;
    }

    public class Mesh
    {
        public string Name { get; set; }
        public MeshPrimitive[] Primitives { get; set; }
    }

    public class MeshPrimitive
    {
        public Dictionary<string, int> Attributes { get; set; }
        public int? Indices { get; set; }
        public int? Material { get; set; }
        public Dictionary<string, object> Extensions { get; set; }
        public Dictionary<string, object> Extras { get; set; }
    }

    public class Khr_draco_mesh_compressionExtension
    {
        public int BufferView { get; set; }
        public Dictionary<string, int> Attributes { get; set; }
    }

    public class Node
    {
        public string Name { get; set; }
        public int? Camera { get; set; }
        public int? Mesh { get; set; }
        public int[] Children { get; set; }
        /// <summary>
        /// Translation, Rotation and Scale start as null in this stub, while in glTFLoader they
        /// start as 0,0,0, then 0,0,0,1, then 1,1,1.
        /// </summary>
        public float[] Translation { get; set; }
        public float[] Rotation { get; set; }
        public float[] Scale { get; set; }
        public Dictionary<string, object> Extras { get; set; }
    }

    public class Scene
    {
        public string Name { get; set; }
        public int[] Nodes { get; set; }
    }

    public class Camera
    {
        public string Name { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public TypeEnum Type { get; set; }
        public CameraPerspective Perspective { get; set; }

        public enum TypeEnum { perspective, orthographic }
    }

    public class CameraPerspective
    {
        public float? AspectRatio { get; set; }
        public float Yfov { get; set; }
        public float? Zfar { get; set; }
        public float Znear { get; set; }
    }

    public class Animation
    {
        public string Name { get; set; }
        public AnimationChannel[] Channels { get; set; }
        public AnimationSampler[] Samplers { get; set; }
    }

    public class AnimationChannel
    {
        public int Sampler { get; set; }
        public AnimationChannelTarget Target { get; set; }
    }

    public class AnimationChannelTarget
    {
        public int? Node { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public PathEnum Path { get; set; }

        public enum PathEnum { translation, rotation, scale, weights }
    }

    public class AnimationSampler
    {
        public int Input { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public InterpolationEnum Interpolation { get; set; }
        public int Output { get; set; }

        public enum InterpolationEnum { LINEAR, STEP, CUBICSPLINE }
    }
}
