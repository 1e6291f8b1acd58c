using System;
using System.Collections.Generic;
using System.Linq;

namespace CALVINEX.GltfExport
{
    /// <summary>
    /// This class provides the possibility to create a list of nodes which will later added
    /// to the GltfRoot Scene field. The hierarchical structure of the nodes is realized with
    /// the Chilren property.
    /// </summary>
    public class GltfNodes
    {
        /// <summary>
        /// Instance of the meshes list
        /// </summary>
        private readonly GltfMeshes m_meshes;

        /// <summary>
        /// Is the list of nodes which will be added to the Scene as root nodes
        /// </summary>
        private readonly List<GltfNode> m_nodes;


        /// <summary>
        /// Initializes a new instance of GltfNodes
        /// </summary>
        public GltfNodes(GltfMeshes meshes)
        {
            m_meshes = meshes;
            m_nodes = new List<GltfNode>();
        }

        /// <summary>
        /// Gets the count of nodes
        /// </summary>
        /// <value>The count.</value>
        public int Count
        {
            get
            {
                return m_nodes.Count;
            }
        }

        /// <summary>
        /// Gets the nodes.
        /// </summary>
        /// <value>The nodes.</value>
        public List<GltfNode> Nodes
        {
            get
            {
                return m_nodes;
            }
        }

        /// <summary>
        /// Creats and initializes a GltfNode class instance and adds it to the List of nodes
        /// </summary>
        /// <param name="id">ID of node</param>
        /// <param name="name">Name of node</param>
        /// <param name="containsSubMesh">Is the node a subMesh. SubNodes will be exported in other ways</param>
        /// <returns>GltfNode class instance</returns>
        public GltfNode CreateNode(string id, string name, bool containsSubMesh = false)
        {
            var node = new GltfNode(this, m_meshes, id, name,containsSubMesh);
            m_nodes.Add(node);
            return node;
        }

        /// <summary>
        /// Returns the first node with the matching ID
        /// </summary>
        /// <param name="id">ID of node</param>
        /// <returns>GltfNode class instance</returns>
        public GltfNode GetNode(string id)
        {
            // A linear scan that returns the first match, so with duplicate IDs the later nodes
            // cannot be reached here; an unknown ID gives null.
            foreach (var node in m_nodes)
            {
                if (string.Compare(node.Id, id) == 0)
                    return node;
            }
            return null;
        }

        /// <summary>
        /// Gets the node by giving the exportIndex
        /// </summary>
        /// <param name="nodeIndex">The export index.</param>
        /// <returns></returns>
        public GltfNode GetNode(int nodeIndex)
        {
            // This finds nodes only after SetIndex has run; before that the result depends on the
            // default ExportIndex.
            foreach (var node in m_nodes)
            {
                if (node.Index == nodeIndex)
                    return node;
            }
            return null;
        }

        /// <summary>
        /// Converts all entries in m_nodes to glTFLoader.Schema.Node class to be used in exporting process
        /// </summary>
        /// <param name="writeDebugInformations">Adds the export index to the extras of each node</param>
        /// <returns>array of glTFLoader.Schema.Node</returns>
        public glTFLoader.Schema.Node[] GetNodes(bool writeDebugInformations = false)
        {
            // Each output entry sits at the same position as its node in m_nodes, so children
            // written as ExportIndex values only resolve correctly after SetIndex has run on this
            // same list order.
            var listToReturn = new List<glTFLoader.Schema.Node>(m_nodes.Count);
            int i = 0;
            foreach (var node in m_nodes)
            {
                glTFLoader.Schema.Node nodeToReturn = new glTFLoader.Schema.Node();

                nodeToReturn.Name = node.Name;

                if (writeDebugInformations)
                {
                    if(nodeToReturn.Extras == null)
                        nodeToReturn.Extras = new Dictionary<string, object>();

                    // The debug index is the list position, which equals ExportIndex once SetIndex
                    // has numbered the nodes.
                    nodeToReturn.Extras.Add("ExportIndex", i);
                }

                if (node.IsCameraNode)
                {
                    // A camera node writes only its camera reference; its extras, children and
                    // mesh are left out of the output.
                    nodeToReturn.Camera = node.Camera.Index;
                }
                else
                {
                    // The dictionary is created only when needed, so a node with no extras and no
                    // debug data writes no extras entry.
                    if (nodeToReturn.Extras == null && node.Extras.Count > 0)
                        nodeToReturn.Extras = new Dictionary<string, object>();

                    foreach (var k in node.Extras.Keys)
                    {
                        // A node extra named "ExportIndex" is skipped when debug information
                        // already added that key.
                        if (!nodeToReturn.Extras.ContainsKey(k))
                            nodeToReturn.Extras.Add(k, node.Extras[k]);
                    }

                    if (node.Nodes.Count > 0)
                        nodeToReturn.Children = node.Nodes.Select(x => x.Index).ToArray();

                    if (node.Mesh != null)
                        nodeToReturn.Mesh = node.Mesh.Index;
                }

                if (node.Translation != null)
                    nodeToReturn.Translation = node.Translation;

                if (node.Rotation != null)
                    nodeToReturn.Rotation = node.Rotation;

                if (node.Scale != null)
                    nodeToReturn.Scale = node.Scale;

                listToReturn.Add(nodeToReturn);
                i++;
            }

            return listToReturn.ToArray();
        }

        /// <summary>
        /// Sets the index for export. this has to be set after the the whole scen was exportet.
        /// </summary>
        public void SetIndex()
        {
            // Indices run from zero in insertion order, for example three created nodes get 0, 1
            // and 2. Call this again after adding nodes, before GetNodes or the index lookup.
            int index = 0;
            foreach (var n in m_nodes)
                n.SetIndex(index++);
        }

    }
}
