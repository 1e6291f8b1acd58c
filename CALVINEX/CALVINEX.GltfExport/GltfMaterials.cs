/*
 * Keeps the export's materials in insertion order, with one entry per name, and converts them to
 * glTF schema materials. GetOrCreateMaterial builds the list, SetIndex numbers it, and
 * GetMaterials emits an array in the same order. Indexes from SetIndex therefore match array
 * positions only if no material is added between the two calls.
 */
using System;
using System.Collections.Generic;
using glTFLoader.Schema;

namespace CALVINEX.GltfExport
{
    public class GltfMaterials
    {
        private readonly List<GltfMaterial> materials;

        public int Count => materials.Count;

        public List<GltfMaterial> Materials => materials;

        public GltfMaterials()
        {
            materials = new List<GltfMaterial>();
        }

        public Material[] GetMaterials(bool materialsDoubleSided)
        {
            var materialSchemaList = new List<Material>(materials.Count);

            foreach (var m in materials)
            {
                var mat = new Material();

                mat.Name = m.Name;

                if (m.HasPbrMetallicRoughness)
                {
                    mat.PbrMetallicRoughness = m.GetMaterialPbrMetallicRoughness();
                }

                if (materialsDoubleSided)
                {
                    mat.DoubleSided = true;
                }

                // Check alpha
                if (mat.PbrMetallicRoughness != null && mat.PbrMetallicRoughness.BaseColorFactor[3] < 1.0f)
                {
                    // A base colour alpha below 1, such as 0.5, switches the material to blended
                    // transparency; otherwise the schema's alpha mode is left unset.
                    mat.AlphaMode = Material.AlphaModeEnum.BLEND;
                }

                materialSchemaList.Add(mat);
            }

            return materialSchemaList.ToArray();
        }

        public GltfMaterial GetOrCreateMaterial(string name)
        {
            foreach (var m in materials)
            {
                // Names must match exactly with case counted, so "Red" and "red" become two
                // separate materials.
                if (string.Compare(m.Name, name, false) == 0)
                {
                    return m;
                }
            }

            GltfMaterial material = new GltfMaterial(name);
            materials.Add(material);

            return material;
        }

        public void SetIndex()
        {
            var i = 0;
            foreach (var m in materials)
            {
                m.SetIndex(i++);
            }
        }
    }
}
