/*
 * Builds a tree of export nodes from a SolidWorks model or assembly component and writes it into a
 * glTF scene. GetData fills one node: it activates the requested configuration, works out the
 * transforms relative to the parent node, resolves a colour material, and wraps the visible solid
 * and sheet bodies in BodyMeshExporter objects. When the reuse option is on, it copies the bodies
 * of an earlier node with the same model path and configuration instead. ExportToScene then
 * creates the root glTF node and hands each child to ExportBodies, which recurses through
 * Children. A child's GetData reads its parent's WorldMatrix, BodyMatrix and Material, so a parent
 * must be filled before its children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Reflection;
using ColorModel;
using EntityReferenceCache;
using log4net;
using MeshNodeExport;
using CALVINEX.Export.Lib;
using CALVINEX.GltfExport;
using PropertyStore;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using SolidWorksGltfExport;

namespace SolidWorksExport
{
    internal class ComponentData
    {
        private static readonly ILog Log = LogManager.GetLogger(Const.Log4NetRepositoryName, MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Mesh exporters for this node's own bodies. A later node with the same cache key builds
        /// its exporters from this list through CreateChildExporter.
        /// </summary>
        private readonly List<BodyMeshExporter> _bodies;

        public ComponentData(string name)
        {
            _bodies = new List<BodyMeshExporter>();
            Properties = new Dictionary<string, string>();
            Children = new List<ComponentData>();
            Name = name;
        }

        public bool IsExploded { get; private set; }

        public List<ComponentData> Children { get; set; }

        /// <summary>
        /// Transform relative to the parent's WorldMatrix when GetData has a parent; otherwise it
        /// equals WorldMatrix.
        /// </summary>
        public double[] LocalMatrix { get; private set; }

        public double[] WorldMatrix { get; private set; }

        public string Name { get; }

        public RgbColor Material { get; private set; }

        public string Configuration { get; private set; }

        /// <summary>
        /// Comes from GetTotalTransform(false). When exploded view is exported for a child, it is
        /// rebased onto the parent's BodyMatrix, while BodyMatrix keeps the value before rebasing
        /// so this node's own children can rebase against it.
        /// </summary>
        public double[] ComponentMatrix { get; private set; }

        /// <summary>
        /// Copied into the glTF node's extras on export, without replacing keys the node already
        /// has.
        /// </summary>
        public Dictionary<string, string> Properties { get; set; }

        public double[] BodyMatrix { get; private set; }

        /// <summary>
        /// Counts face meshes rather than bodies, across this node and all descendants. For
        /// example, bodies with 3 and 4 face meshes plus a child holding 2 give 9.
        /// </summary>
        public int CountBodies()
        {
            var count = 0;
            foreach (var body in _bodies)
            {
                count += body.FaceMeshCount;
            }

            foreach (var child in Children)
            {
                count += child.CountBodies();
            }

            return count;
        }

        /// <summary>
        /// Collects solid bodies first, then sheet bodies, keeping only visible ones. A null result
        /// from GetBodies2 means that type has no bodies and adds nothing.
        /// </summary>
        private List<IBody2> GetComponentBodies(IComponent2 component)
        {
            var bodies = new List<IBody2>();
            var result = (object[])component.GetBodies2((int)swBodyType_e.swSolidBody);
            if (result != null)
            {
                foreach (IBody2 item in result.Cast<IBody2>().ToList())
                {
                    if (item is IBody2 body && body.Visible)
                    {
                        bodies.Add(body);
                    }
                }
            }

            result = (object[])component.GetBodies2((int)swBodyType_e.swSheetBody);
            if (result != null)
            {
                foreach (IBody2 item in result.Cast<IBody2>().ToList())
                {
                    if (item is IBody2 body && body.Visible)
                    {
                        bodies.Add(body);
                    }
                }
            }

            return bodies;
        }

        /// <summary>
        /// Unlike GetComponentBodies, this asks the part for visible bodies through the visibleOnly
        /// argument instead of checking Visible on each body.
        /// </summary>
        private List<IBody2> GetPartBodies(IPartDoc partDoc)
        {
            var bodies = new List<IBody2>();
            var visibleOnly = true;
            var result = (object[])partDoc.GetBodies2((int)swBodyType_e.swSolidBody, visibleOnly);
            if (result != null)
            {
                bodies.AddRange(result.Cast<IBody2>().ToArray());
            }

            result = (object[])partDoc.GetBodies2((int)swBodyType_e.swSheetBody, visibleOnly);
            if (result != null)
            {
                bodies.AddRange(result.Cast<IBody2>().ToArray());
            }

            return bodies;
        }

        /// <summary>
        /// Returns true on every path. With a null modelDoc the model comes from the component;
        /// with a non-null modelDoc all four matrices start as identity and are replaced if the
        /// component has a transform.
        /// </summary>
        public bool GetData(ISldWorks swApp, IModelDoc2 modelDoc, IComponent2 component, string configurationName, ComponentData parentComponentData, Options options, EntityResolver materialResolver, Dictionary<string, ComponentData> componentDataCache, PropertyDictionary exportProperties, PropertyDictionary allProperties, ref int indexCounter)
        {
            var iModelDoc2 = modelDoc;
            if (iModelDoc2 == null)
            {
                iModelDoc2 = component.GetModelDoc2() as IModelDoc2;
            }
            else
            {
                LocalMatrix = MatrixHelper.IdentityTransform().ToArray();
                WorldMatrix = LocalMatrix.ToArray();
                ComponentMatrix = MatrixHelper.IdentityTransform().ToArray();
                BodyMatrix = LocalMatrix.ToArray();
            }

            // A virtual component model is logged and left with identity transforms, and no
            // material or bodies are collected.
            if (iModelDoc2.Extension.IsVirtualComponentModel())
            {
                Log.Warn(StringResolver.Get(1030) + iModelDoc2.GetPathName() + StringResolver.Get(1082));
                LocalMatrix = MatrixHelper.IdentityTransform().ToArray();
                WorldMatrix = LocalMatrix.ToArray();
                ComponentMatrix = MatrixHelper.IdentityTransform().ToArray();
                BodyMatrix = LocalMatrix.ToArray();
                return true;
            }

            Material = null;
            ActivateConfiguration(iModelDoc2, configurationName);
            // Without a component, the part's own material and bodies are used further down and
            // the matrices keep the values set above.
            if (component != null)
            {
                if (component.Transform2 != null)
                {
                    // LocalMatrix and WorldMatrix come from GetTotalTransform(true), while
                    // ComponentMatrix and BodyMatrix come from GetTotalTransform(false).
                    LocalMatrix = ((double[])((MathTransform)component.GetTotalTransform(true)).ArrayData).ToArray();
                    WorldMatrix = LocalMatrix.ToArray();
                    ComponentMatrix = ((double[])((MathTransform)component.GetTotalTransform(false)).ArrayData).ToArray();
                    BodyMatrix = ComponentMatrix.ToArray();
                    if (parentComponentData != null)
                    {
                        // System.Numerics treats points as row vectors, so world = local ×
                        // parentWorld, and the local transform is world × inverse(parentWorld).
                        // For example, a parent at translation (10,0,0) and a child at (15,0,0),
                        // both unrotated, give a local translation of (5,0,0).
                        var worldMatrix = MatrixHelper.ToMatrix4x4(WorldMatrix);
                        Matrix4x4.Invert(MatrixHelper.ToMatrix4x4(parentComponentData.WorldMatrix), out var parentWorldInverse);
                        var localMatrix = Matrix4x4.Multiply(worldMatrix, parentWorldInverse);
                        LocalMatrix = ToTransformArray(localMatrix);
                        // Reset here so a component whose parent transform is used without the
                        // exploded view never carries a stale flag.
                        IsExploded = false;
                        if (options.ExportExplodedView)
                        {
                            var bodyMatrix = MatrixHelper.ToMatrix4x4(BodyMatrix);
                            Matrix4x4.Invert(MatrixHelper.ToMatrix4x4(parentComponentData.BodyMatrix), out var parentBodyInverse);
                            var componentMatrix = Matrix4x4.Multiply(bodyMatrix, parentBodyInverse);
                            ComponentMatrix = ToTransformArray(componentMatrix);
                            // IsExploded is set only when the transform relative to the parent
                            // differs from the component transform relative to the parent body.
                            // The comparison is exact, so any floating-point difference sets it.
                            IsExploded = !LocalMatrix.SequenceEqual(ComponentMatrix);
                        }
                    }
                }
                else
                {
                    // Only LocalMatrix is reset here; the other matrices keep whatever they held
                    // before.
                    LocalMatrix = MatrixHelper.IdentityTransform().ToArray();
                }

                // A parent whose material has owner data passes that material down, and the
                // component's own material is not resolved.
                if (parentComponentData != null && parentComponentData.HasOwnerData)
                {
                    Material = parentComponentData.Material;
                }
                else
                {
                    Material = materialResolver.ResolveFromComponent(component);
                }
            }

            if (Material == null)
            {
                // This runs when there is no component or no material was found on it. If the
                // model document has a material but the parent's material is suppressed, the
                // parent's material wins.
                Material = materialResolver.ResolveFromModelDoc(iModelDoc2, configurationName);
                if (Material != null && parentComponentData?.IsSuppressed == true)
                {
                    Material = parentComponentData.Material;
                }
            }

            var nameParser = new MeshNodeNameParser(options.CustomNodeName);
            // The path is lower-cased so that paths differing only in letter case share one cache
            // entry per configuration.
            var cacheKey = iModelDoc2.GetPathName().ToLower() + StringResolver.Get(52) + configurationName;
            if (options.TessellationOptions.UsePreviouslyCollectedGeometry && componentDataCache.ContainsKey(cacheKey))
            {
                foreach (var cachedBody in componentDataCache[cacheKey]._bodies)
                {
                    // Each cached body is re-created against this node and its material, so
                    // geometry is shared while colour can differ per instance.
                    _bodies.Add(cachedBody.CreateChildExporter(this, Material));
                }
            }
            else if (component != null)
            {
                foreach (var body in GetComponentBodies(component))
                {
                    // Node names are only parsed in the professional edition; otherwise body
                    // exporters get an empty name. Bodies that produced no face meshes are
                    // dropped.
                    var bodyExporter = new BodyMeshExporter(!Options.IsProfessional ? string.Empty : nameParser.ParseNodeName(modelDoc, component, configurationName, body.Name, allProperties, ref indexCounter), body, iModelDoc2, configurationName, this, options.TessellationOptions, materialResolver);
                    if (bodyExporter.FaceMeshCount > 0)
                    {
                        _bodies.Add(bodyExporter);
                    }
                }
            }
            else
            {
                if (iModelDoc2 is IPartDoc partDoc)
                {
                    foreach (var body in GetPartBodies(partDoc))
                    {
                        var bodyExporter = new BodyMeshExporter(!Options.IsProfessional ? string.Empty : nameParser.ParseNodeName(modelDoc, component, configurationName, body.Name, allProperties, ref indexCounter), body, iModelDoc2, configurationName, this, options.TessellationOptions, materialResolver);
                        if (bodyExporter.FaceMeshCount > 0)
                        {
                            _bodies.Add(bodyExporter);
                        }
                    }
                }

                // Only nodes without a component register in the cache. The key is absent here
                // whenever reuse is on, because the first branch handles a present key, so Add
                // does not meet a duplicate.
                if (options.TessellationOptions.UsePreviouslyCollectedGeometry)
                {
                    componentDataCache.Add(cacheKey, this);
                }
            }

            // A node with no bodies takes its parsed node name as Configuration, which
            // ExportToScene and ExportBodies then use as the display name.
            if (_bodies.Count == 0)
            {
                Configuration = !Options.IsProfessional ? string.Empty : nameParser.ParseNodeName(modelDoc, component, configurationName, string.Empty, allProperties, ref indexCounter);
            }

            return true;
        }

        /// <summary>
        /// The name comparison ignores case. If ShowConfiguration2 or any configuration call
        /// throws, the error is logged and false is returned.
        /// </summary>
        private bool ActivateConfiguration(IModelDoc2 modelDoc, string configurationName)
        {
            var activated = false;
            try
            {
                var configurationManager = modelDoc.ConfigurationManager;
                var activeName = configurationManager.ActiveConfiguration.Name;
                if (string.Compare(activeName, configurationName, true) == 0)
                {
                    activated = true;
                }
                else
                {
                    Log.Info(StringResolver.Get(1124) + modelDoc.GetPathName());
                    Log.Info(StringResolver.Get(1188) + activeName);
                    activated = modelDoc.ShowConfiguration2(configurationName);
                    var newActiveName = configurationManager.ActiveConfiguration.Name;
                    Log.Info(StringResolver.Get(1278) + newActiveName);
                }
            }
            catch (Exception ex)
            {
                Log.Error(StringResolver.Get(1366) + ex.Message);
            }

            return activated;
        }

        /// <summary>
        /// Creates the root glTF node. The first body writes its primitives straight into that
        /// node; each further body gets its own child node.
        /// </summary>
        public bool ExportToScene(GltfScene scene, Options options)
        {
            var displayName = Name;
            if (!string.IsNullOrEmpty(Configuration))
            {
                displayName = Configuration;
            }

            var node = scene.CreateNode(Name, displayName);
            foreach (var key in Properties.Keys)
            {
                if (!node.Extras.ContainsKey(key))
                {
                    node.Extras.Add(key, Properties[key]);
                }
            }

            var localMatrix = MatrixHelper.ToMatrix4x4(LocalMatrix);
            Vector3 componentScale;
            var componentRotation = new Quaternion(0f, 0f, 0f, 1f);
            var componentTranslation = Vector3.Zero;
            // If the local matrix cannot be decomposed, no translation or rotation is set on the
            // node.
            if (Matrix4x4.Decompose(localMatrix, out var scale, out var rotation, out var translation))
            {
                node.SetTranslation(ToScaledArray(translation, options.TessellationOptions));
                node.SetRotation(ToFloatArray(rotation));
                // The explode transform is written only when the option is on, IsExploded was set
                // in GetData, and the rebased ComponentMatrix decomposes.
                if (options.ExportExplodedView && IsExploded && Matrix4x4.Decompose(MatrixHelper.ToMatrix4x4(ComponentMatrix), out componentScale, out componentRotation, out componentTranslation))
                {
                    node.SetExplodeTranslation(ToScaledArray(componentTranslation, options.TessellationOptions));
                    node.SetExplodeRotation(ToFloatArray(componentRotation));
                }
            }

            var index = 0;
            foreach (var body in _bodies)
            {
                // A named first body renames the component node itself.
                if (index == 0)
                {
                    if (!string.IsNullOrEmpty(body.Name))
                    {
                        node.Name = body.Name;
                    }

                    body.WriteNodePrimitives(node, options);
                }
                else
                {
                    // Extra body nodes are numbered from 1, so a component with three bodies gets
                    // ids ending in 1 and 2 for its second and third bodies.
                    var childId = StringResolver.Get(1390) + Name + StringResolver.Get(52) + index;
                    var childName = childId;
                    if (!string.IsNullOrEmpty(body.Name))
                    {
                        childName = body.Name;
                    }

                    var childNode = node.CreateNode(childId, childName, true);
                    // Child body nodes at the root repeat the component's transform. Their explode
                    // values are zero translation and identity rotation unless the explode branch
                    // above filled them in.
                    childNode.SetTranslation(ToScaledArray(translation, options.TessellationOptions));
                    childNode.SetRotation(ToFloatArray(rotation));
                    childNode.SetExplodeTranslation(ToScaledArray(componentTranslation, options.TessellationOptions));
                    childNode.SetExplodeRotation(ToFloatArray(componentRotation));
                    body.WriteNodePrimitives(childNode, options);
                }

                index++;
            }

            foreach (var child in Children)
            {
                child.ExportBodies(node, options);
            }

            return true;
        }

        /// <summary>
        /// Same as ExportToScene, except the node is created under parentNode and extra body nodes
        /// get no transform of their own.
        /// </summary>
        public bool ExportBodies(GltfNode parentNode, Options options)
        {
            var displayName = Name;
            if (!string.IsNullOrEmpty(Configuration))
            {
                displayName = Configuration;
            }

            var node = parentNode.CreateNode(Name, displayName, false);
            foreach (var key in Properties.Keys)
            {
                if (!node.Extras.ContainsKey(key))
                {
                    node.Extras.Add(key, Properties[key]);
                }
            }

            var localMatrix = MatrixHelper.ToMatrix4x4(LocalMatrix);
            var componentRotation = new Quaternion(0f, 0f, 0f, 1f);
            var componentTranslation = Vector3.Zero;
            if (Matrix4x4.Decompose(localMatrix, out var scale, out var rotation, out var translation))
            {
                node.SetTranslation(ToScaledArray(translation, options.TessellationOptions));
                node.SetRotation(ToFloatArray(rotation));
                if (options.ExportExplodedView && IsExploded && Matrix4x4.Decompose(MatrixHelper.ToMatrix4x4(ComponentMatrix), out var componentScale, out componentRotation, out componentTranslation))
                {
                    node.SetExplodeTranslation(ToScaledArray(componentTranslation, options.TessellationOptions));
                    node.SetExplodeRotation(ToFloatArray(componentRotation));
                }
            }

            var index = 0;
            foreach (var body in _bodies)
            {
                if (index == 0)
                {
                    if (!string.IsNullOrEmpty(body.Name))
                    {
                        node.Name = body.Name;
                    }

                    body.WriteNodePrimitives(node, options);
                }
                else
                {
                    var childId = StringResolver.Get(1390) + Name + StringResolver.Get(52) + index;
                    var childName = childId;
                    if (!string.IsNullOrEmpty(body.Name))
                    {
                        childName = body.Name;
                    }

                    var childNode = node.CreateNode(childId, childName, true);
                    body.WriteNodePrimitives(childNode, options);
                }

                index++;
            }

            foreach (var child in Children)
            {
                child.ExportBodies(node, options);
            }

            return true;
        }

        private float[] ToFloatArray(Quaternion rotation)
        {
            return new float[] { rotation.X, rotation.Y, rotation.Z, rotation.W };
        }

        /// <summary>
        /// Writes the nine upper-left entries, then M41–M43 (the translation in row-vector form),
        /// M44, and finally M14, M24 and M34. This keeps computed matrices in the same array form
        /// as the ArrayData values they replace, so MatrixHelper.ToMatrix4x4 can read both.
        /// </summary>
        private double[] ToTransformArray(Matrix4x4 matrix)
        {
            return new double[] { matrix.M11, matrix.M12, matrix.M13, matrix.M21, matrix.M22, matrix.M23, matrix.M31, matrix.M32, matrix.M33, matrix.M41, matrix.M42, matrix.M43, matrix.M44, matrix.M14, matrix.M24, matrix.M34 };
        }

        /// <summary>
        /// Multiplies each coordinate by ScaleFactor. For example, (0.1, 0, 0) with a factor of
        /// 1000 gives (100, 0, 0).
        /// </summary>
        private float[] ToScaledArray(Vector3 vector, TessellationOptions tessellation)
        {
            return new float[] { (float)(vector.X * tessellation.ScaleFactor), (float)(vector.Y * tessellation.ScaleFactor), (float)(vector.Z * tessellation.ScaleFactor) };
        }

        /// <summary>
        /// False when no material is resolved; otherwise the material's own flag. GetData reads
        /// this on the parent to decide whether the parent's material is inherited.
        /// </summary>
        public bool HasOwnerData
        {
            get
            {
                if (Material == null)
                {
                    return false;
                }

                return Material.HasOwnerData;
            }
        }

        /// <summary>
        /// False when no material is resolved. GetData reads this on the parent to let a suppressed
        /// parent's material override the model document's material.
        /// </summary>
        public bool IsSuppressed
        {
            get
            {
                if (Material == null)
                {
                    return false;
                }

                return Material.IsSuppressed;
            }
        }
    }
}
