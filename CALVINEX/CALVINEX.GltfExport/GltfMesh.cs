/*
 * Collects the primitives of one named mesh and converts them into glTFLoader schema primitives
 * for export. Primitives made through CreatePrimitive share this mesh's accessors and materials.
 * GetPrimitives does not copy data. It writes the Index of each referenced accessor, material and
 * buffer view, so those indices must be assigned before export. Only the Draco compression
 * extension is converted; other extensions are dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CALVINEX.GltfExport
{
    public class GltfMesh : GltfBaseItem
    {
        /// <summary>
        /// Shared with every primitive built by CreatePrimitive, and also the source of the buffer
        /// views exposed below.
        /// </summary>
        private readonly GltfAccessors _accessors;

        public GltfMesh(GltfAccessors accessors, GltfMaterials materials, string name)
        {
            _accessors = accessors;
            _materials = materials;
            _name = name;
            _primitives = new List<GltfPrimitive>();
        }

        /// <summary>
        /// This mesh stores no buffer views of its own; it reads them through the accessors object.
        /// </summary>
        public GltfBufferViews GltfBufferViews
        {
            get
            {
                return _accessors.GltfBufferViews;
            }
        }

        private readonly GltfMaterials _materials;
        private readonly string _name;

        public string Name
        {
            get
            {
                return _name;
            }
        }

        private readonly List<GltfPrimitive> _primitives;
        public List<GltfPrimitive> Primitives
        {
            get
            {
                return _primitives;
            }
        }

        /// <summary>
        /// Appends a primitive built elsewhere as it is. Unlike CreatePrimitive, it does not pass
        /// in this mesh's accessors or materials.
        /// </summary>
        public void AddPrimitive(GltfPrimitive primitive)
        {
            Primitives.Add(primitive);
        }

        /// <summary>
        /// Registers the new primitive before returning it, so anything the caller fills in
        /// afterwards is still exported.
        /// </summary>
        public GltfPrimitive CreatePrimitive()
        {
            var newGltfPrimitive = new GltfPrimitive(_accessors, _materials);
            Primitives.Add(newGltfPrimitive);
            return newGltfPrimitive;
        }

        /// <summary>
        /// Returns one entry per primitive, in list order, and an empty array when there are none.
        /// The Attributes and Extensions dictionaries stay null when the source collections are
        /// empty.
        /// </summary>
        public glTFLoader.Schema.MeshPrimitive[] GetPrimitives(bool writeDebugInformations)
        {
            var returnList = new List<glTFLoader.Schema.MeshPrimitive>();
            foreach(var primitive in Primitives)
            {
                var newPrimitive = new glTFLoader.Schema.MeshPrimitive();

                // Write Attributes to glTF
                if (primitive.Attributes.Count > 0)
                {
                    newPrimitive.Attributes = new Dictionary<string, int>();
                    foreach(var attributeKey in primitive.Attributes.Keys)
                    {
                        // The accessor's Index must already be assigned before export.
                        newPrimitive.Attributes.Add(attributeKey, primitive.Attributes[attributeKey].Index);
                    }
                }

                // Write KHR_draco_mesh_compression extension to glTF
                if(primitive.Extensions.Count > 0)
                {
                    newPrimitive.Extensions = new Dictionary<string, object>();
                    foreach(var extensionKey in primitive.Extensions.Keys)
                    {
                        object gltfExtension = null;
                        // Any extension whose Name does not match leaves gltfExtension null and is
                        // skipped below. The output Extensions dictionary can therefore be
                        // non-null but empty.
                        if (primitive.Extensions[extensionKey].Name == KHR_draco_mesh_compressionGltfExtension._name)
                        {
                            var dracoCompressionExtension = primitive.Extensions[extensionKey] as KHR_draco_mesh_compressionGltfExtension;
                            if (dracoCompressionExtension.GltfBufferView == null)
                                throw new NullReferenceException("Extension of primitive was not dracoMeshCompressionExtension. Correct be corrected with thype checks.");

                            var gltfDracoExtension = new glTFLoader.Schema.Khr_draco_mesh_compressionExtension();
                            // Refers to the compressed data by buffer view index, so that view
                            // must already be indexed.
                            gltfDracoExtension.BufferView = dracoCompressionExtension.GltfBufferView.Index;

                            // Write Dracocompression Attributes
                            if (dracoCompressionExtension.Attributes.Count > 0)
                            {
                                gltfDracoExtension.Attributes = new Dictionary<string, int>();
                                foreach (var dracoAttribute in dracoCompressionExtension.Attributes.Keys)
                                {
                                    // Draco attribute values are copied as plain ints, while the
                                    // primitive's own attributes go through their accessors'
                                    // Index.
                                    gltfDracoExtension.Attributes.Add(dracoAttribute, dracoCompressionExtension.Attributes[dracoAttribute]);
                                }
                            }

                            gltfExtension = gltfDracoExtension;
                        }

                        //Write Draco extension to glTF
                        if (gltfExtension != null)
                            newPrimitive.Extensions.Add(extensionKey, gltfExtension);
                    }
                }

                // Write Debug informations at the moment only the name is added as a debug information.
                if(writeDebugInformations)
                {
                    // Each primitive gets its own extras holding the mesh name; a mesh "Wall" with
                    // two primitives writes "Wall" in both.
                    newPrimitive.Extras = new Dictionary<string, object>();
                    // nameof yields the key "Name", so the mesh name is stored under that key in
                    // extras.
                    newPrimitive.Extras.Add(nameof(Name), Name);
                }

                // write Material index to glTF
                if (primitive.Material != null)
                    newPrimitive.Material = primitive.Material.Index;

                //write index accessor
                if(primitive.Indices != null)
                    newPrimitive.Indices = primitive.Indices.Index;

                // Material and Indices stay unset when the source primitive has none, so they are
                // simply left out of the output.
                returnList.Add(newPrimitive);
            }
            return returnList.ToArray();
        }
    }
}
