// Stand-in for glTFLoader.Interface: writes a glTF document as .gltf JSON or as a binary .glb.
using System.Collections;
using System.IO;
using System.Reflection;
using System.Text;
using glTFLoader.Schema;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace glTFLoader
{
    public static class Interface
    {
        // glTF names its members in camelCase and allows no empty arrays, so empty collections are left out.
        class GltfContractResolver : DefaultContractResolver
        {
            public GltfContractResolver() { NamingStrategy = new CamelCaseNamingStrategy(); }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                if (typeof(ICollection).IsAssignableFrom(property.PropertyType))
                    property.ShouldSerialize = o => property.ValueProvider.GetValue(o) is ICollection c && c.Count > 0;
                return property;
            }
        }

        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new GltfContractResolver(),
            NullValueHandling = NullValueHandling.Ignore,
        };

        public static string SerializeModel(Gltf model) => JsonConvert.SerializeObject(model, Formatting.Indented, settings);

        public static void SaveModel(Gltf model, string path) => File.WriteAllText(path, SerializeModel(model));

        /// <summary>Writes the GLB container: a 12-byte header, the JSON chunk padded with spaces and the BIN chunk padded with zeros.</summary>
        public static void SaveBinaryModel(Gltf model, byte[] buffer, string path)
        {
            byte[] json = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(model, Formatting.None, settings));
            int jsonLength = (json.Length + 3) & ~3;
            int binLength = buffer == null ? 0 : (buffer.Length + 3) & ~3;
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write(0x46546C67);
                writer.Write(2);
                writer.Write(12 + 8 + jsonLength + (buffer == null ? 0 : 8 + binLength));
                writer.Write(jsonLength);
                writer.Write(0x4E4F534A);
                writer.Write(json);
                for (int i = json.Length; i < jsonLength; i++) writer.Write((byte)' ');
                if (buffer == null) return;
                writer.Write(binLength);
                writer.Write(0x004E4942);
                writer.Write(buffer);
                writer.Write(new byte[binLength - buffer.Length]);
            }
        }
    }
}
