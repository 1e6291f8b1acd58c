using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using glTFLoader.Schema;

namespace CALVINEX.GltfExport
{
    /// <summary>
    /// Represents a node in the scenegraph hierarchy containing transform and mesh information.
    /// See the glTF Node reference for more detail: https://github.com/KhronosGroup/glTF/tree/master/specification/1.0#reference-node
    /// </summary>

    [DebuggerDisplay("Name={Name}")]
    public class GltfNode : GltfBaseItem
    {
        #region Member Variables

        private readonly GltfMeshes _meshes;
        private readonly GltfNodes _nodes;

        private GltfCamera _camera;
        private bool _canExplode;
        private readonly bool _containsSubMesh;
        private float[] _explodeRotation;
        private float[] _explodeTranslation;
        private Dictionary<string, object> _extras;
        private readonly string _id;
        private GltfMesh _mesh;
        private string _name;
        private readonly List<GltfNode> _nodeList;
        private float[] _rotation;
        private float[] _scale;
        private float[] _translation;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GltfNode"/> class.
        /// </summary>
        /// <param name="nodes">The collection of nodes this instance belongs to.</param>
        /// <param name="meshes">The collection of meshes this instance will use in the scene.</param>
        /// <param name="id">Unique identifier for this instance within the scene.</param>
        /// <param name="name">Human readable string for this instance.</param>
        /// <param name="containsSubMesh">Specify whether this node contains a sub mesh.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public GltfNode(GltfNodes nodes, GltfMeshes meshes, string id, string name, bool containsSubMesh = false)
        {
            // The collections are kept so CreateNode and CreateMesh can register new items
            // centrally. If either is null, those methods throw when they are called.
            _nodes = nodes;
            _meshes = meshes;
            Name = name;
            // Extras starts as an empty dictionary, but its public setter can still replace it
            // with null.
            _extras = new Dictionary<string, object>();
            _id = id;
            _nodeList = new List<GltfNode>();
            // This flag is fixed at construction. ContainsSubMesh has no setter.
            _containsSubMesh = containsSubMesh;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets reference to this instance holding camera definitions saved by
        /// SetCamera or added from the loaded scene. Returns <see langword="null"/>
        /// if the instance does not hold a cameras.
        /// </summary>
        public GltfCamera Camera
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _camera; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                _camera = value;
            }
        }

        /// <summary>
        /// Gets/sets this instance defined as explodable.
        /// </summary>
        public bool CanExplode
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _canExplode; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                _canExplode = value;
            }
        }

        /// <summary>
        /// Gets/sets node is a sub mesh instance.
        /// </summary>
        public bool ContainsSubMesh
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _containsSubMesh; }
        }

        /// <summary>
        /// Gets/sets this instance defined as explosion Rotation data
        /// to use when collapsed (4 values).
        /// </summary>
        public float[] ExplodeRotation
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _explodeRotation; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                _explodeRotation = value;
            }
        }

        /// <summary>
        /// Gets/sets this instance defined as explosion Translation data
        /// to use when collapsed (3 values)
        /// </summary>
        public float[] ExplodeTranslation
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _explodeTranslation; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                _explodeTranslation = value;
            }
        }

        /// <summary>
        /// An application-specific data container.
        /// </summary>
        public Dictionary<string, object> Extras
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _extras; }
            // Unlike the transform properties, this setter is public and does no validation.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => _extras = value;
        }

        /// <summary>
        /// Gets a unique id for this instance.
        /// </summary>
        public string Id
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _id; }
        }

        /// <summary>
        /// Gets whether this instance holds camera data.
        /// </summary>
        public bool IsCameraNode
        {
            // Derived from Camera, so it changes whenever SetCamera is called.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return Camera != null; }
        }

        /// <summary>
        /// Gets a reference to the mesh object used by this node;
        /// may be <see langword="null"/>.
        /// </summary>
        public GltfMesh Mesh
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _mesh; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                _mesh = value;
            }
        }

        /// <summary>
        /// Gets/sets a human readable string for this instance.
        /// </summary>
        public string Name
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _name; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _name = value;
            }
        }

        /// <summary>
        /// Gets the list of child nodes from this node instance.
        /// </summary>
        public List<GltfNode> Nodes
        {
            // The live list is returned, so callers can add or remove children directly without
            // going through CreateNode.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _nodeList; }
        }

        /// <summary>
        /// Gets/sets Rotation data for this instance (4 values).
        /// </summary>
        public float[] Rotation
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _rotation; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                _rotation = value;
            }
        }

        /// <summary>
        /// Gets/sets Scale data for this instance (3 values).
        /// </summary>
        public float[] Scale
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _scale; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                _scale = value;
            }
        }

        /// <summary>
        /// Gets/sets Translation data for this instance (3 values).
        /// </summary>
        public float[] Translation
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _translation; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                _translation = value;
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Creates a new <see cref="GltfMesh"/> using the specified name and adds it to the
        /// collection of meshes and adds this new primitive to the current
        /// node instance (i.e. does not create a new node).
        /// </summary>
        /// <param name="name">The name to use for the new mesh.</param>
        /// <returns>A reference to the new mesh instance.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public GltfMesh CreateMesh(string name)
        {
            // A new mesh is created in the shared collection each time. Calling this again
            // replaces this node's Mesh, but the earlier mesh stays in that collection.
            Mesh = _meshes.CreateMesh(name);

            return Mesh;
        }

        /// <summary>
        /// Creates a new <see cref="GltfNode"/> with the specified id and name
        /// and adds it to this instance.
        /// </summary>
        /// <param name="id">Unique identifier to assign to the new node.</param>
        /// <param name="name">Name to assign the new node.</param>
        /// <param name="containsSubMesh">Whether node instance contains sub mesh.</param>
        /// <returns>The new instance.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public GltfNode CreateNode(string id, string name, bool containsSubMesh = false)
        {
            // The child is created through the shared node collection and then added to this
            // node's list. The same node object can therefore be reached both from that collection
            // and from this parent.
            var node = _nodes.CreateNode(id, name, containsSubMesh);

            // Nothing checks for duplicate ids here, so siblings can share an id. GetNode then
            // returns only the first one in depth-first order.
            Nodes.Add(node);

            return node;
        }

        /// <summary>
        /// Attempts to locate a node in this one that matches the specified id.
        /// </summary>
        /// <param name="id">The id of the item to locate.</param>
        /// <returns>The specified node if found; otherwise <see langword="null"/>.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public GltfNode GetNode(string id)
        {
            // Ids match case-insensitively, so "Node1" and "node1" find the same node. This node
            // is checked before its children, so the search is depth-first in list order and the
            // first match wins. Duplicate ids below it are never reached.
            if (string.Compare(Id, id, true) == 0)
            {
                return this;
            }

            // Recursion follows child lists with no visited set. A node added as its own
            // descendant would recurse until the stack overflows.
            foreach (var child in Nodes)
            {
                // A null result only means this subtree had no match, so the loop goes on to the
                // next sibling instead of stopping.
                var result = child.GetNode(id);

                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }

        /// <summary>
        /// Sets a camera definition as an extra on this node, which will
        /// be used on export as a root glTF extension.
        /// </summary>
        /// <param name="camera">The camera definition to save.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetCamera(GltfCamera camera)
        {
            // Passing null clears the camera, which makes IsCameraNode false.
            Camera = camera;
        }

        /// <summary>
        /// Sets the explosion Rotation data for this instance.
        /// Takes 4 values and marks the node as explodable.
        /// </summary>
        /// <param name="data">The explode Rotation data to use.</param>
        /// <exception cref="Exception">Wrong number of input values.</exception>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetExplodeRotation(float[] data)
        {
            // A null array throws NullReferenceException here, before the length check. An array
            // of the wrong length throws without changing any field.
            if (data.Length != 4)
            {
                // The message is a resource template formatted with the property name and the
                // expected count, here "ExplodeRotation" and 4. The outer string.Format gets one
                // argument and no extra values.
                throw new Exception(string.Format(string.Format(Constants.ResourceString(Constants.erCore, "Node_WrongNumberOfValues"), "ExplodeRotation", 4)));
            }

            // The caller's array is kept by reference with no copy. Later edits to that array
            // change this node's explode rotation.
            ExplodeRotation = data;
            // CanExplode is set only after validation passes, so a rejected call leaves the flag
            // unchanged. Nothing here sets it back to false.
            CanExplode = true;
        }

        /// <summary>
        /// Sets the explosion Translation data for this instance.
        /// Takes 3 values and marks the node as explodable.
        /// </summary>
        /// <param name="data">The explode Translation data to use.</param>
        /// <exception cref="Exception">Wrong number of input values.</exception>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetExplodeTranslation(float[] data)
        {
            // Same rule as SetExplodeRotation, but it takes exactly 3 values. Null input fails on
            // Length, and a wrong count throws before any state changes.
            if (data.Length != 3)
            {
                throw new Exception(string.Format(string.Format(Constants.ResourceString(Constants.erCore, "Node_WrongNumberOfValues"), "ExplodeTranslation", 3)));
            }

            ExplodeTranslation = data;
            // Setting either explode translation or explode rotation marks the node explodable.
            // The other explode array may still be null.
            CanExplode = true;
        }

        /// <summary>
        /// Sets the Rotation data for this instance.
        /// Takes 4 values.
        /// </summary>
        /// <param name="data">The Rotation data to use.</param>
        /// <exception cref="Exception">Wrong number of input values.</exception>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetRotation(float[] data)
        {
            // Rotation needs exactly 4 values, while translation and scale take 3. A wrong length
            // throws and leaves the previous Rotation in place.
            if (data.Length != 4)
            {
                throw new Exception(string.Format(string.Format(Constants.ResourceString(Constants.erCore, "Node_WrongNumberOfValues"), "Rotation", 4)));
            }

            Rotation = data;
        }

        /// <summary>
        /// Sets the Scale data for this instance.
        /// Takes 3 values.
        /// </summary>
        /// <param name="data">The Scale data to use.</param>
        /// <exception cref="Exception">Wrong number of input values.</exception>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetScale(float[] data)
        {
            // Scale needs exactly 3 values. The array is stored as given, so zero or negative
            // components are accepted.
            if (data.Length != 3)
            {
                throw new Exception(string.Format(string.Format(Constants.ResourceString(Constants.erCore, "Node_WrongNumberOfValues"), "Scale", 3)));
            }

            Scale = data;
        }

        /// <summary>
        /// Sets the Translation data for this instance.
        /// Takes 3 values.
        /// </summary>
        /// <param name="data">The Translation data to use.</param>
        /// <exception cref="Exception">Wrong number of input values.</exception>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetTranslation(float[] data)
        {
            // Translation needs exactly 3 values. The array is stored by reference, the same as
            // the other setters.
            if (data.Length != 3)
            {
                throw new Exception(string.Format(string.Format(Constants.ResourceString(Constants.erCore, "Node_WrongNumberOfValues"), "Translation", 3)));
            }

            Translation = data;
        }

        #endregion
    }
}
