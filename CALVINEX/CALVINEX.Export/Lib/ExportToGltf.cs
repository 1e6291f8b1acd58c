/*
 * Exports an open part or assembly document to a glTF file. It walks the document's component tree
 * into a tree of ComponentData objects, then hands that tree, the camera data and any motion
 * studies to WriteGltf. The public Export checks the document type and calls the private recursive
 * Export, starting at the root component for an assembly or with no component for a part. For
 * assemblies it can first show an exploded view, and it pauses graphics updates while the tree is
 * walked. Each recursive step reads custom properties, filters them by the chosen option and lets
 * event subscribers inspect or skip the component. It then loads the component's data and recurses
 * into its children, sharing one data cache and one node name counter across all calls.
 */
using EntityReferenceCache;
using log4net;
using CALVINEX.Export.Lib.Events;
using CALVINEX.Export.TypeLib;
using CALVINEX.GltfExport;
using PropertyMappingSupport;
using PropertyStore;
using SolidLib;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using MotionStudyExport;
using SolidWorksExport;
using SolidWorksExport2;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace CALVINEX.Export.Lib
{
    public partial class ExportToGltf
    {
        private static readonly ILog log = LogManager.GetLogger(Const.Log4NetRepositoryName, MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Shared by every ComponentData.GetData call during one export, so data loaded for one
        /// component can be reused by later ones.
        /// </summary>
        private readonly Dictionary<string, ComponentData> _componentDataCache;
        private readonly string _dataFolder;
        private readonly string _gltfFilePath;
        private readonly IModelDoc2 _modelDoc;
        private readonly ISldWorks _swApp;
        /// <summary>
        /// Holds the name of the exploded view while it is shown and is empty otherwise. The
        /// finally block in Export reads it to decide whether a view still has to be collapsed.
        /// </summary>
        private string _explodedViewName = string.Empty;

        private GltfAccessors _gltfAccessors;
        private GltfAnimations _gltfAnimations;
        private GltfAsset _gltfAsset;
        private GltfExtensionsUsed _gltfExtensionsUsed;
        private GltfExtensionsRequired _gltfExtensionsRequired;
        private GltfCameras _gltfCameras;
        private GltfBuffers _gltfBuffers;
        private GltfBufferViews _gltfBufferViews;
        private GltfMaterials _gltfMaterials;
        private GltfMeshes _gltfMeshes;
        private GltfNodes _gltfNodes;
        private GltfScenes _gltfScenes;
        /// <summary>
        /// Passed by ref into each GetData call, so the ${Index} numbers of node names keep counting up
        /// across all components of one export.
        /// </summary>
        private int _nodeNameIndex = 0;

        public event EventHandler<ProcessComponentEventArgs> ProcessComponent;
        public event EventHandler<ProcessComponent2EventArgs> ProcessComponent2;

        #region Constructors 

        /// <summary>
        /// Only stores its arguments and creates the component data cache. No SolidWorks call is
        /// made until Export runs.
        /// </summary>
        public ExportToGltf(ISldWorks swApp, IModelDoc2 modelDoc, string gltfFilePath, string dataFolder)
        {
            _swApp = swApp;
            _modelDoc = modelDoc;
            _gltfFilePath = gltfFilePath;
            _dataFolder = dataFolder;

            _componentDataCache = new Dictionary<string, ComponentData>();
        }

        #endregion

        #region Public Methods 

        /// <summary>
        /// Returns false when the document is not a part or assembly, when the component walk
        /// fails, when an exception is caught or when writing the file fails. It returns true
        /// without writing a file when the walk produced no component data.
        /// </summary>
        public bool Export(Options options)
        {
            SceneBodyExporter cameraDataList;
            ComponentData parentComponentData;

            log.Info("Export to glTF started.");

            // GetType returns an int, which is cast here so it can be compared with the document
            // type enum.
            var documentType = (swDocumentTypes_e)_modelDoc.GetType();

            if (documentType != swDocumentTypes_e.swDocPART && documentType != swDocumentTypes_e.swDocASSEMBLY)
            {
                log.Error("Only part and assembly documents can be exported.");
                return false;
            }

            cameraDataList = new SceneBodyExporter();
            parentComponentData = null;

            // One resolver is built from the data folder and passed down to every GetData call in
            // the walk.
            var materialResolver = new EntityResolver(_dataFolder);

            int componentLevel = 0;

            // Stays empty for parts and when animations are off, and is still passed to WriteGltf
            // in that case.
            var motionStudies = new MotionStudyCollector();

            try
            {
                if (documentType == swDocumentTypes_e.swDocPART)
                {
                    log.Info("Exporting the part document.");

                    // A part has no component, so the document itself is the only node, and it
                    // becomes the root ComponentData through the ref argument.
                    if (!Export(_swApp, _modelDoc, null, null, componentLevel, ref cameraDataList, ref parentComponentData, options, materialResolver))
                    {
                        log.Error("Unable to export the part document.");
                        return false;
                    }
                }
                else if (documentType == swDocumentTypes_e.swDocASSEMBLY)
                {
                    // The view is kept outside the inner try so that the finally block can turn
                    // graphics updates back on.
                    ModelView modelView = _modelDoc.GetFirstModelView() as ModelView;

                    try
                    {
                        try
                        {
                            if (modelView != null)
                            {
                                // Graphics updates stay off while the exploded view is toggled and
                                // the tree is walked, and are turned back on in the finally block.
                                modelView.EnableGraphicsUpdate = false;
                            }

                            var assemblyDoc = _modelDoc as AssemblyDoc;

                            if (options.ExportExplodedView)
                            {
                                log.Info("Looking for an exploded view.");

                                if (assemblyDoc != null)
                                {
                                    string configurationName = _modelDoc.ConfigurationManager.ActiveConfiguration.Name;
                                    log.Info("Active configuration '" + configurationName + "'");

                                    // Only the active configuration is checked. When it has
                                    // several exploded views, only the first name returned is
                                    // shown.
                                    if (assemblyDoc.GetExplodedViewCount2(configurationName) > 0)
                                    {
                                        var explodedViewNames = (string[])assemblyDoc.GetExplodedViewNames2(configurationName);

                                        if (explodedViewNames.Length != 0)
                                        {
                                            _explodedViewName = explodedViewNames[0];
                                            assemblyDoc.ShowExploded2(true, _explodedViewName);
                                            log.Info("Exploded view shown '" + _explodedViewName + "'");
                                        }
                                    }
                                }
                            }

                            // The root component of the active configuration is the start of the
                            // recursive walk, and its children are reached through GetChildren.
                            IComponent2 rootComponent = _modelDoc.ConfigurationManager.ActiveConfiguration.GetRootComponent3(true);

                            if (rootComponent == null)
                            {
                                log.Error("Unable to get the root component.");
                                return false;
                            }

                            log.Info("Exporting the assembly components.");

                            bool exported = Export(_swApp, _modelDoc, rootComponent, null, componentLevel, ref cameraDataList, ref parentComponentData, options, materialResolver);

                            // The exploded view is collapsed right after the walk, before the
                            // result is checked, so it is not left shown when the walk fails.
                            // Clearing the name stops the finally block from collapsing it a
                            // second time.
                            if (assemblyDoc != null && !string.IsNullOrEmpty(_explodedViewName))
                            {
                                assemblyDoc.ShowExploded2(false, _explodedViewName);
                                log.Info("Exploded view collapsed '" + _explodedViewName + "'");
                                _explodedViewName = string.Empty;
                            }

                            if (!exported)
                            {
                                log.Error("Unable to export the assembly components.");
                                return false;
                            }

                            // A null root here means that a subscriber skipped the root component.
                            // Export then succeeds without writing a glTF file.
                            if (parentComponentData == null)
                            {
                                log.Warn("No component data was exported.");
                                return true;
                            }

                            if (options.ExportAnimations)
                            {
                                log.Info("Collecting the motion studies.");

                                // Motion studies are collected only after a successful walk, so a
                                // failing component never leads to this step.
                                if (!motionStudies.TryCollectMotionStudies(_modelDoc, options))
                                {
                                    log.Error("Unable to collect the motion studies.");
                                    return false;
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // This inner catch handles errors in the assembly branch, and the
                            // finally block then restores the exploded view and graphics updates.
                            // The outer catch handles errors from the part branch and from the
                            // finally block.
                            MessageBox.Show(e.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                            log.Error(e.Message);
                            return false;
                        }
                    }
                    finally
                    {
                        // An exploded view still shown here was left by a missing root component
                        // or an exception; it is collapsed as well.
                        if (!string.IsNullOrEmpty(_explodedViewName))
                        {
                            ((AssemblyDoc)_modelDoc).ShowExploded2(false, _explodedViewName);
                            _explodedViewName = string.Empty;
                        }

                        if (modelView != null)
                        {
                            modelView.EnableGraphicsUpdate = true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                log.Error(e.Message);
                return false;
            }

            log.Info("Writing the glTF file.");

            // WriteGltf is reached only when no branch returned early. It receives the root
            // ComponentData, which holds the whole tree through its Children lists.
            if (!WriteGltf(options, cameraDataList, parentComponentData, motionStudies, _gltfFilePath))
            {
                log.Info("Writing the glTF file failed.");
                return false;
            }

            return true;
        }

        #endregion

        #region Protected Methods 

        protected void OnProcessComponent(ProcessComponentEventArgs e)
        {
            // Copying the delegate to a local means that an unsubscribe between the null check and
            // the call cannot leave a null to be invoked.
            EventHandler<ProcessComponentEventArgs> handler = ProcessComponent;

            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected void OnProcessComponent2(ProcessComponent2EventArgs e)
        {
            EventHandler<ProcessComponent2EventArgs> handler = ProcessComponent2;

            if (handler != null)
            {
                handler(this, e);
            }
        }

        #endregion

        #region Private Methods 

        /// <summary>
        /// Exports one node and recurses into its children. modelDoc is set only on the first call;
        /// child calls pass null and give a component instead. parentComponentData is the node that
        /// new data is attached to, or null on the first call, in which case it is set to the new
        /// root. Returning true after a skip leaves out the node and its whole subtree without
        /// failing the export, while returning false stops the whole export.
        /// </summary>
        private bool Export(
            ISldWorks swApp,
            IModelDoc2 modelDoc,
            IComponent2 component,
            IComponent2 parentComponent,
            int componentLevel,
            ref SceneBodyExporter cameraDataList,
            ref ComponentData parentComponentData,
            Options options,
            EntityResolver materialResolver)
        {
            swDocumentTypes_e documentType;

            if (modelDoc != null)
            {
                documentType = (swDocumentTypes_e)modelDoc.GetType();
            }
            else
            {
                if (component == null)
                {
                    log.Error("Neither a document nor a component was given.");
                    return false;
                }

                // Hidden, suppressed and invisible components return true, so they are left out
                // without failing the export. Their children are never visited.
                if (component.IsHidden(false))
                {
                    log.Info(string.Format("Component {0} is hidden and skipped.", component.Name2));
                    return true;
                }

                if (component.IsSuppressed())
                {
                    log.Info(string.Format("Component {0} is suppressed and skipped.", component.Name2));
                    return true;
                }

                // The visibility array covers the current display state. When its first entry is
                // below 1, the component is treated as not visible.
                var visibility = (int[])component.GetVisibilityInAsmDisplayStates((int)swDisplayStateOpts_e.swThisDisplayState, null);

                if (visibility.Count() > 0 && visibility[0] < 1)
                {
                    log.Info(string.Format("Component {0} is not visible and skipped.", component.Name2));
                    return true;
                }

                var referencedModel = component.GetModelDoc2() as IModelDoc2;

                // A component whose model document is not available fails the whole export. Its
                // suppression state is logged to help tell why.
                if (referencedModel == null)
                {
                    int suppressionState = component.GetSuppression();
                    log.Fatal(string.Format("The model of component {0} is not loaded ({1}).", component.Name2, suppressionState));
                    return false;
                }

                documentType = (swDocumentTypes_e)referencedModel.GetType();
            }

            if (documentType != swDocumentTypes_e.swDocPART && documentType != swDocumentTypes_e.swDocASSEMBLY)
            {
                log.Error(string.Format("Document type {0} is not supported.", documentType));
                return false;
            }

            // Cameras are read only on the first call, at level 0, where modelDoc is the top
            // document. Child calls pass a higher level and skip this step.
            if (componentLevel == 0 && options.ExportCameras)
            {
                if (!cameraDataList.GetData(swApp, modelDoc, options.TessellationOptions))
                {
                    return false;
                }
            }

            var parameters = new Dictionary<string, string>();
            string pId;
            string configurationName;
            string pathName;
            ModelDocExtension extension;

            if (component == null)
            {
                pId = GetPId(modelDoc);
                configurationName = modelDoc.ConfigurationManager.ActiveConfiguration.Name;
                pathName = modelDoc.GetPathName();
                extension = modelDoc.Extension;
            }
            else
            {
                var referencedModel = component.GetModelDoc2() as IModelDoc2;

                // The root takes the active configuration of its own model. Every child uses the
                // configuration that its parent assembly references, which can differ from that
                // model's active one.
                if (parentComponentData == null)
                {
                    configurationName = referencedModel.ConfigurationManager.ActiveConfiguration.Name;
                }
                else
                {
                    configurationName = component.ReferencedConfiguration;
                }

                pId = GetPId(component, configurationName);
                pathName = component.GetPathName();
                extension = referencedModel.Extension;
            }

            var propertyNames = new List<string>();
            var propertyValues = new List<string>();
            var configurationOptionsNames = new List<string>();
            var configurationOptionsValues = new List<string>();

            // The empty name selects the document-level custom properties. The call below with the
            // configuration name reads the configuration-specific ones into a separate pair of
            // lists.
            var customPropertyManager = extension.get_CustomPropertyManager("");
            ReadCustomProperties(customPropertyManager, propertyNames, propertyValues);

            customPropertyManager = extension.get_CustomPropertyManager(configurationName);
            ReadCustomProperties(customPropertyManager, configurationOptionsNames, configurationOptionsValues);

            PropertyDictionary allProperties = AppendParametersToDictionary(propertyNames, propertyValues, configurationOptionsNames, configurationOptionsValues);
            var exportedProperties = new PropertyDictionary();

            ExportProperties exportProperties = options.ExportProperties;

            // All copies every merged property, and Mapped keeps only what the mapping collection
            // produces. Any other value leaves exportedProperties empty.
            if (exportProperties == ExportProperties.All)
            {
                exportedProperties = new PropertyDictionary(allProperties.Properties);
            }
            else if (exportProperties == ExportProperties.Mapped)
            {
                var propertyMappingExporter = new PropertyMappingExporter(options.PropertyMappingCollection, allProperties);
                propertyMappingExporter.ApplyMappings();
                exportedProperties = propertyMappingExporter.BuildMappingTable();
            }

            // The event arguments are built only when there is at least one subscriber. When a
            // subscriber of ProcessComponent sets Skip, ProcessComponent2 is not raised for this
            // component.
            if (ProcessComponent != null && ProcessComponent.GetInvocationList().Length != 0)
            {
                var processComponentEventArgs = new ProcessComponentEventArgs(
                    pathName,
                    configurationName,
                    propertyNames.ToArray(),
                    propertyValues.ToArray(),
                    configurationOptionsNames.ToArray(),
                    configurationOptionsValues.ToArray(),
                    exportedProperties);

                OnProcessComponent(processComponentEventArgs);

                if (processComponentEventArgs.Skip)
                {
                    return true;
                }
            }

            if (ProcessComponent2 != null && ProcessComponent2.GetInvocationList().Length != 0)
            {
                // Unlike the first event, this one also passes the model document and the
                // component. For child calls modelDoc is null here.
                var processComponent2EventArgs = new ProcessComponent2EventArgs(
                    pathName,
                    configurationName,
                    modelDoc,
                    component,
                    propertyNames.ToArray(),
                    propertyValues.ToArray(),
                    configurationOptionsNames.ToArray(),
                    configurationOptionsValues.ToArray(),
                    exportedProperties);

                OnProcessComponent2(processComponent2EventArgs);

                if (processComponent2EventArgs.Skip)
                {
                    return true;
                }
            }

            if (exportedProperties.Properties.Count > 0)
            {
                parameters = new Dictionary<string, string>(exportedProperties.Properties);
            }

            ComponentData data;

            // The first node created becomes the root and is written back to the caller through
            // the ref parameter. Later nodes are added to the parent's Children before GetData
            // runs.
            if (parentComponentData == null)
            {
                parentComponentData = new ComponentData(pId);
                data = parentComponentData;
            }
            else
            {
                data = new ComponentData(pId);
                parentComponentData.Children.Add(data);
            }

            // The shared cache and the node name index are passed to every call, so data and index
            // numbers carry over from one component to the next.
            if (!data.GetData(swApp, modelDoc, component, configurationName, parentComponentData, options, materialResolver,
                           _componentDataCache, exportedProperties, allProperties, ref _nodeNameIndex))
            {
                return false;
            }

            // Parameters that GetData already set take precedence over exported properties with the
            // same name.
            foreach (string parameterName in parameters.Keys)
            {
                if (data.Properties.ContainsKey(parameterName))
                    continue;
                data.Properties.Add(parameterName, parameters[parameterName]);
            }

            // Parts have no children, and a call without a component has no component tree to
            // walk, so the recursion ends here.
            if (documentType != swDocumentTypes_e.swDocASSEMBLY)
            {
                return true;
            }

            if (component == null)
            {
                return true;
            }

            // Each child is exported with data as its parent, so its node is added to
            // data.Children. The first child that fails ends the loop and fails every caller above
            // it.
            foreach (Component2 child in ((object[])component.GetChildren()).Cast<Component2>())
            {
                if (!Export(_swApp, null, child, component, componentLevel + 1, ref cameraDataList, ref data, options, materialResolver))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Names and values are appended at the same index, and AppendParametersToDictionary relies
        /// on that pairing. Only the raw value from Get4 is kept, and the resolved value is
        /// dropped. A null manager or null name list leaves both lists unchanged.
        /// </summary>
        private void ReadCustomProperties(CustomPropertyManager customPropertyManager, List<string> propertyNames, List<string> propertyValues)
        {
            if (customPropertyManager == null)
                return;

            object names = customPropertyManager.GetNames();
            if (names == null)
                return;

            propertyNames.AddRange((string[])names);

            foreach (string propertyName in propertyNames)
            {
                string valOut;
                string resolvedValOut;
                customPropertyManager.Get4(propertyName, false, out valOut, out resolvedValOut);
                propertyValues.Add(valOut);
            }
        }

        /// <summary>
        /// Builds an id of the form name@configuration, for example "Bolt-1@Default". When no
        /// configuration name is given, the referenced configuration is used, and when the
        /// component has no name, the model's title is used.
        /// </summary>
        private string GetPId(IComponent2 component, string configurationName = "")
        {
            var modelDoc = component.GetModelDoc2() as ModelDoc2;

            string configuration = configurationName;

            if (string.IsNullOrEmpty(configuration))
            {
                configuration = component.ReferencedConfiguration;
            }

            string name = component.Name2;

            if (string.IsNullOrEmpty(name))
            {
                name = modelDoc.GetTitle();
            }

            return string.Format("{0}@{1}", name, configuration);
        }

        /// <summary>
        /// Uses the file name without folders, so a document saved as Gear.SLDPRT whose active
        /// configuration is Default gets "Gear.SLDPRT@Default". An unsaved document has no path and
        /// falls back to its title.
        /// </summary>
        private string GetPId(IModelDoc2 modelDoc)
        {
            string configurationName = modelDoc.ConfigurationManager.ActiveConfiguration.Name;
            string name = modelDoc.GetPathName();

            if (!string.IsNullOrEmpty(name))
            {
                name = Path.GetFileName(name);
            }
            else
            {
                name = modelDoc.GetTitle();
            }

            return string.Format("{0}@{1}", name, configurationName);
        }

        /// <summary>
        /// Configuration-level entries are added after document-level ones and overwrite them on
        /// equal keys. For example, a document Material of Steel and a configuration Material of
        /// Aluminium give Aluminium. A duplicate key within one list keeps the last value.
        /// </summary>
        private PropertyDictionary AppendParametersToDictionary(List<string> keys, List<string> values, List<string> additionalKeys, List<string> additionalValues)
        {
            var dictionary = new PropertyDictionary();

            for (int i = 0; i < keys.Count; i++)
            {
                string key = keys[i];
                string value = values[i];

                if (!dictionary.Properties.ContainsKey(key))
                {
                    dictionary.Properties.Add(key, value);
                }
                else
                {
                    dictionary.Properties[key] = value;
                }
            }

            for (int i = 0; i < additionalKeys.Count; i++)
            {
                string key = additionalKeys[i];
                string value = additionalValues[i];

                if (!dictionary.Properties.ContainsKey(key))
                {
                    dictionary.Properties.Add(key, value);
                }
                else
                {
                    dictionary.Properties[key] = value;
                }
            }

            return dictionary;
        }

        /// <summary>
        /// Collects the extensions of every primitive of every mesh, keyed by name. When several
        /// primitives use the same extension, the first instance found is the one kept.
        /// </summary>
        private List<GltfExtension> GetUsedExtensions(GltfMeshes meshes)
        {
            var gltfExtensionDictionary = new Dictionary<string, GltfExtension>();

            foreach (GltfMesh mesh in meshes.Meshes)
            {
                foreach (GltfPrimitive primitive in mesh.Primitives)
                {
                    foreach (GltfExtension gltfExtension in primitive.Extensions.Values)
                    {
                        if (!gltfExtensionDictionary.ContainsKey(gltfExtension.Name))
                        {
                            gltfExtensionDictionary.Add(gltfExtension.Name, gltfExtension);
                        }
                    }
                }
            }

            return gltfExtensionDictionary.Values.ToList();
        }

        private void EnumerateExtensions(GltfMeshes meshes)
        {
            foreach (GltfMesh mesh in meshes.Meshes)
            {
                foreach (GltfPrimitive primitive in mesh.Primitives)
                {
                    foreach (GltfExtension gltfExtension in primitive.Extensions.Values)
                    {
                    }
                }
            }
        }

        #endregion
    }
}
