/*
 * Collects a material's name, shininess and optional base colour, then turns them into a glTF
 * metallic-roughness block. SetBaseColor creates the colour holder on first use.
 * GetMaterialPbrMetallicRoughness reads that holder together with the current shininess, so
 * shininess set after the colour still counts at export.
 */
using glTFLoader.Schema;

namespace CALVINEX.GltfExport
{
    public class GltfMaterial : GltfBaseItem
    {
        /// <summary>
        /// Stays null until SetBaseColor runs, and its presence decides whether an export gets a
        /// metallic-roughness block at all.
        /// </summary>
        GltfMaterialPbrMetallicRoughness pbrMetallicRoughness;
        private readonly string name;
        private float shininess;

        public bool HasPbrMetallicRoughness => pbrMetallicRoughness != null;

        public string Name => name;

        public float Shininess
        {
            get => shininess;
            private set => shininess = value;
        }

        public GltfMaterial(string name)
        {
            this.name = name;
        }

        public MaterialPbrMetallicRoughness GetMaterialPbrMetallicRoughness()
        {
            if (pbrMetallicRoughness == null)
            {
                return null;
            }

            var metalRoughness = new MaterialPbrMetallicRoughness();

            if (pbrMetallicRoughness.BaseColorFactor == null)
            {
                return metalRoughness;
            }

            metalRoughness.BaseColorFactor = pbrMetallicRoughness.BaseColorFactor;
            // Every exported material with a colour is treated as non-metal, so only roughness
            // depends on shininess.
            metalRoughness.MetallicFactor = 0f;

            // Shininess at or below 0.1 gives full roughness and at or above 0.9 gives none; for
            // example 0.3 gives r = 0.7 and roughness (0.7 - 0.1) / 0.8 = 0.75.
            if (Shininess > 0.1f)
            {
                if (Shininess < 0.9f)
                {
                    var r = 1.0f - Shininess;
                    // Between those limits roughness falls evenly from 1 to 0, so a shininess of
                    // 0.5 gives a roughness of 0.5.
                    metalRoughness.RoughnessFactor = (r - 0.1f) / 0.8f;
                }
                else
                {
                    metalRoughness.RoughnessFactor = 0f;
                }
            }
            else
            {
                metalRoughness.RoughnessFactor = 1.0f;
            }

            return metalRoughness;
        }

        public void SetBaseColor(float r, float g, float b, float a)
        {
            if (pbrMetallicRoughness == null)
            {
                pbrMetallicRoughness = new GltfMaterialPbrMetallicRoughness();
            }

            pbrMetallicRoughness.SetBaseColorFactor(r, g, b, a);
        }

        public void SetShininess(float shininess)
        {
            this.shininess = shininess;
        }
    }

    public class GltfMaterialPbrMetallicRoughness
    {
        private float[] baseColorFactor;

        public float[] BaseColorFactor
        {
            get => baseColorFactor;
            private set => baseColorFactor = value;
        }

        public void SetBaseColorFactor(float r, float g, float b, float a)
        {
            // A fresh four-element array in r, g, b, a order replaces any earlier colour, so index
            // 3 always holds alpha.
            BaseColorFactor = new float[] {r, g, b, a};
        }
    }
}
