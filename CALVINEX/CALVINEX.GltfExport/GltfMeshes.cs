using System;
using System.Collections.Generic;

using glTFLoader.Schema;

namespace CALVINEX.GltfExport
{
    /// <summary>
    /// Provides methods to create and reference glTF meshes within a GltfBuilder object.
    /// </summary>
    public class GltfMeshes
    {
        private readonly GltfAccessors accessors;
        private readonly GltfMaterials materials;
        private readonly List<GltfMesh> meshes;

        public GltfMeshes(GltfAccessors accessors, GltfMaterials materials)
        {
            this.accessors = accessors;
            this.materials = materials;
            meshes = new List<GltfMesh>();
        }

        /// <summary>
        /// The number of meshes.
        /// </summary>
        public int Count => meshes.Count;

        /// <summary>
        /// The list of meshes.
        /// </summary>
        public List<GltfMesh> Meshes => meshes;

        /// <summary>
        /// Creates a new mesh and adds it to the current object.
        /// </summary>
        /// <param name="name">The name of the mesh.</param>
        public GltfMesh CreateMesh(string name)
        {
            GltfMesh mesh;
            // Every mesh shares this object's accessors and materials, so their data lands in the
            // same buffers and material list.
            meshes.Add(mesh = new GltfMesh(accessors, materials, name));

            return mesh;
        }

        /// <summary>
        /// Gets a representation of the current object that is serializable to glTF.
        /// </summary>
        /// <param name="writeDebugInformations">Whether to write debug informations on the direct children nodes.</param>
        /// <returns>The serializable array of meshes.</returns>
        public Mesh[] GetMeshes(bool writeDebugInformations = false)
        {
            // Capacity is preset to the mesh count; with no meshes an empty array is returned.
            var serializeableMeshes = new List<Mesh>(meshes.Count);
            Mesh serializableMesh;

            // Output order follows creation order; meshes are referenced in glTF by array
            // position, so this order must match the identifiers SetIndex assigns.
            foreach (var mesh in meshes)
            {
                serializeableMeshes.Add(serializableMesh = new Mesh());

                serializableMesh.Name = mesh.Name;
                serializableMesh.Primitives = mesh.GetPrimitives(writeDebugInformations);
            }

            return serializeableMeshes.ToArray();
        }

        /// <summary>
        /// Numbers meshes 0, 1, 2... in list order, so an identifier matches the mesh's position in
        /// the array GetMeshes returns. Call it again after adding meshes, since new ones are not
        /// numbered until then.
        /// </summary>
        public void SetIndex()
        {
            var i = 0;
            foreach (GltfMesh mesh in meshes)
            {
                mesh.SetIndex(i++);
            }
        }
    }
}
