/*
 * Marks the KHR_draco_mesh_compression extension and holds its attribute map, starting empty,
 * which callers fill through Attributes after construction.
 */
using System.Collections.Generic;

namespace CALVINEX.GltfExport
{

    public class KHR_draco_mesh_compressionGltfExtension : GltfExtension
    {
        public const string _name = "KHR_draco_mesh_compression";

        public KHR_draco_mesh_compressionGltfExtension() : base(_name)
        {
            attributes_ = new Dictionary<string, int>();
        }

        public Dictionary<string, int> Attributes => attributes_;
        readonly Dictionary<string, int> attributes_;
    }
}
