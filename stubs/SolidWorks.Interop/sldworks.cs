// Plain stand-in for the SolidWorks host (sldworks): opens a JSON model file of its own and serves it to the exporter.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SolidWorks.Interop.swconst;
using SolidWorks.Interop.swmotionstudy;

namespace SolidWorks.Interop.sldworks
{
    public interface ISldWorks { }

    public class SldWorks : ISldWorks
    {
        readonly Dictionary<string, ModelDoc2> documents = new Dictionary<string, ModelDoc2>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Opens a model file once; its "type" is "part", "assembly" or anything else for a drawing.</summary>
        public ModelDoc2 OpenDoc(string path)
        {
            path = Path.GetFullPath(path);
            if (documents.TryGetValue(path, out var doc))
                return doc;
            var json = JObject.Parse(File.ReadAllText(path));
            var type = (string)json["type"];
            doc = (ModelDoc2)json.ToObject(type == "part" ? typeof(PartDoc) : type == "assembly" ? typeof(AssemblyDoc) : typeof(ModelDoc2));
            documents[path] = doc;
            doc.Opened(this, path);
            return doc;
        }
    }

    public interface IModelDoc2
    {
        int GetType();
        object GetFirstModelView();
        ConfigurationManager ConfigurationManager { get; }
        string GetPathName();
        string GetTitle();
        ModelDocExtension Extension { get; }
        /// <summary>
        /// Only the active configuration object is swapped; nothing is rebuilt, as SolidWorks would
        /// do when it shows a configuration.
        /// </summary>
        bool ShowConfiguration2(string name);
        void GraphicsRedraw2();
    }

    public class ModelDoc2 : IModelDoc2
    {
        [JsonProperty] internal string[] configurations = { "Default" };
        [JsonProperty] internal Dictionary<string, string> properties = new Dictionary<string, string>();
        [JsonProperty] internal Dictionary<string, Dictionary<string, string>> configurationProperties = new Dictionary<string, Dictionary<string, string>>();
        [JsonProperty] internal double[] material;
        [JsonProperty] internal Camera view = new Camera();
        [JsonProperty] internal List<Camera> cameras = new List<Camera>();
        readonly ModelView modelView = new ModelView();
        string path;

        internal virtual void Opened(SldWorks app, string path)
        {
            this.path = path;
            ConfigurationManager = new ConfigurationManager { ActiveConfiguration = new Configuration(this, configurations[0]) };
            Extension = new ModelDocExtension(this);
        }

        public new int GetType() => (int)(this is PartDoc ? swDocumentTypes_e.swDocPART : this is AssemblyDoc ? swDocumentTypes_e.swDocASSEMBLY : swDocumentTypes_e.swDocDRAWING);

        public object GetFirstModelView() => modelView;

        public ConfigurationManager ConfigurationManager { get; private set; }

        public ModelDocExtension Extension { get; private set; }

        public string GetPathName() => path;

        public string GetTitle() => Path.GetFileName(path);

        public bool ShowConfiguration2(string name)
        {
            if (!configurations.Contains(name))
                return false;
            ConfigurationManager.ActiveConfiguration = new Configuration(this, name);
            return true;
        }

        /// <summary>
        /// Does nothing here; SolidWorks redraws the model's graphics.
        /// </summary>
        public void GraphicsRedraw2() { }
    }

    public interface IPartDoc
    {
        object GetBodies2(int type, bool visibleOnly);
    }

    public class PartDoc : ModelDoc2, IPartDoc
    {
        [JsonProperty] List<Body2> bodies = new List<Body2>();

        public object GetBodies2(int type, bool visibleOnly) =>
            bodies.Where(b => (b.sheet ? 1 : 0) == type && (!visibleOnly || b.Visible)).ToArray<object>();
    }

    public class AssemblyDoc : ModelDoc2
    {
        [JsonProperty("components")] JArray componentData = new JArray();
        [JsonProperty] string explodedView;
        [JsonProperty] List<MotionStudy> motionStudies = new List<MotionStudy>();
        internal Component2 root;
        internal bool exploded;
        internal MotionStudyManager motionStudyManager;
        List<Component2> components;

        /// <summary>Each use of an assembly, on its own or as a component, gets its own component instances.</summary>
        internal List<Component2> NewComponents() => componentData.ToObject<List<Component2>>();

        internal override void Opened(SldWorks app, string path)
        {
            base.Opened(app, path);
            components = NewComponents();
            root = new Component2(this, components);
            foreach (var component in components)
                component.Opened(app, this, null, Path.GetDirectoryName(path));
            motionStudies.ForEach(s => s.assembly = this);
            motionStudyManager = new MotionStudyManager { studies = motionStudies };
        }

        internal IEnumerable<Component2> AllComponents() => components.SelectMany(c => c.WithChildren());

        /// <summary>
        /// The configuration argument is ignored, so every configuration reports the same single
        /// exploded view or none; with none, GetExplodedViewNames2 returns an array holding null.
        /// </summary>
        public int GetExplodedViewCount2(string configuration) => explodedView == null ? 0 : 1;

        public object GetExplodedViewNames2(string configuration) => new[] { explodedView };

        /// <summary>
        /// Returns whether the view is now exploded, so hiding it gives false, whereas SolidWorks
        /// returns true when the call succeeds.
        /// </summary>
        public bool ShowExploded2(bool show, string name) => exploded = show && name == explodedView;

        public object GetComponents(bool topLevelOnly) => (topLevelOnly ? components : AllComponents()).ToArray<object>();
    }

    public class ConfigurationManager
    {
        public Configuration ActiveConfiguration { get; internal set; }
    }

    public class Configuration
    {
        readonly ModelDoc2 doc;

        internal Configuration(ModelDoc2 doc, string name) { this.doc = doc; Name = name; }

        public string Name { get; }

        public Component2 GetRootComponent3(bool resolve) => (doc as AssemblyDoc)?.root;
    }

    public class ModelDocExtension
    {
        readonly ModelDoc2 doc;

        internal ModelDocExtension(ModelDoc2 doc) { this.doc = doc; }

        /// <summary>The empty configuration name gives the document's own properties.</summary>
        public CustomPropertyManager get_CustomPropertyManager(string configuration)
        {
            Dictionary<string, string> values = doc.properties;
            if (configuration != "" && !doc.configurationProperties.TryGetValue(configuration, out values))
                values = new Dictionary<string, string>();
            return new CustomPropertyManager(values);
        }

        /// <summary>
        /// Always false here; SolidWorks returns true for the model of a virtual component.
        /// </summary>
        public bool IsVirtualComponentModel() => false;

        /// <summary>
        /// The configuration arguments are ignored; every configuration gets the document's one
        /// material array.
        /// </summary>
        public object GetMaterialPropertyValues(int configurationOption, object configurationNames) => doc.material;

        /// <summary>
        /// Always null here; SolidWorks returns the texture applied, when there is one.
        /// </summary>
        public ITexture GetTexture(string configuration) => null;

        public int GetCameraCount() => doc.cameras.Count;

        public object GetCamera() => doc.view;

        public object GetCamera(int index) => doc.cameras[index];

        public object GetMotionStudyManager() => (doc as AssemblyDoc)?.motionStudyManager;
    }

    public class CustomPropertyManager
    {
        readonly Dictionary<string, string> values;

        internal CustomPropertyManager(Dictionary<string, string> values) { this.values = values; }

        public object GetNames() => values.Count == 0 ? null : values.Keys.ToArray();

        /// <summary>
        /// The resolved value is the raw text here, whereas SolidWorks evaluates expressions and
        /// links in the property into resolvedValue.
        /// </summary>
        public bool Get4(string name, bool useCached, out string value, out string resolvedValue)
        {
            values.TryGetValue(name, out value);
            resolvedValue = value;
            return value != null;
        }
    }

    public interface IComponent2
    {
        string Name2 { get; }
        bool IsHidden(bool considerSuppressed);
        bool IsSuppressed();
        object GetVisibilityInAsmDisplayStates(int option, object displayStates);
        object GetModelDoc2();
        int GetSuppression();
        string ReferencedConfiguration { get; }
        string GetPathName();
        object GetChildren();
        object GetBodies2(int type);
        MathTransform Transform2 { get; }
        MathTransform GetTotalTransform(bool current);
        Component2 GetParent();
        bool HasMaterialPropertyValues();
        ITexture GetTexture(string configuration);
        object GetMaterialPropertyValues2(int configurationOption, object configurationNames);
    }

    /// <summary>
    /// A component: "transform" places it in its parent (ArrayData layout: rotation [0..8], translation [9..11],
    /// scale [12]); "explode" moves it while the assembly's exploded view is shown. A component whose model is an
    /// assembly has that assembly's components as its children.
    /// </summary>
    public class Component2 : IComponent2
    {
        [JsonProperty] string name = "";
        [JsonProperty] string model;
        [JsonProperty] string configuration;
        [JsonProperty] double[] transform = Identity;
        [JsonProperty] double[] explode;
        [JsonProperty] bool hidden, suppressed;
        [JsonProperty] bool visible = true;
        [JsonProperty] double[] color;
        List<Component2> components = new List<Component2>();
        AssemblyDoc assembly;
        Component2 parent;
        ModelDoc2 doc;
        readonly bool isRoot;
        internal double[] motion;

        static readonly double[] Identity = { 1, 0, 0, 0, 1, 0, 0, 0, 1, 0, 0, 0, 1, 0, 0, 0 };

        public Component2() { }

        internal Component2(AssemblyDoc assembly, List<Component2> components)
        {
            this.assembly = assembly;
            this.components = components;
            doc = assembly;
            isRoot = true;
        }

        internal void Opened(SldWorks app, AssemblyDoc assembly, Component2 parent, string folder)
        {
            this.assembly = assembly;
            this.parent = parent;
            if (model != null)
                doc = app.OpenDoc(Path.Combine(folder, model));
            if (doc is AssemblyDoc subAssembly)
                components = subAssembly.NewComponents();
            components.ForEach(c => c.Opened(app, assembly, this, Path.GetDirectoryName(doc.GetPathName())));
        }

        internal IEnumerable<Component2> WithChildren() => new[] { this }.Concat(components.SelectMany(c => c.WithChildren()));

        public string Name2 => name;

        /// <summary>
        /// considerSuppressed is ignored, so a suppressed component that is not hidden still gives
        /// false; SolidWorks counts it as hidden when the argument is true.
        /// </summary>
        public bool IsHidden(bool considerSuppressed) => hidden;

        public bool IsSuppressed() => suppressed;

        /// <summary>
        /// The option and display-state arguments are ignored, and one value is always returned;
        /// SolidWorks returns one entry per display state requested.
        /// </summary>
        public object GetVisibilityInAsmDisplayStates(int option, object displayStates) => new[] { visible ? 1 : 0 };

        /// <summary>
        /// The model is returned even for a suppressed component; SolidWorks returns null for
        /// suppressed or lightweight components.
        /// </summary>
        public object GetModelDoc2() => doc;

        /// <summary>
        /// Only suppressed or fully resolved is reported; the lightweight states SolidWorks can
        /// return never occur here.
        /// </summary>
        public int GetSuppression() => suppressed ? 0 : 2;

        public string ReferencedConfiguration => configuration ?? doc?.ConfigurationManager.ActiveConfiguration.Name;

        public string GetPathName() => doc?.GetPathName();

        public object GetChildren() => components.ToArray<object>();

        public object GetBodies2(int type) => (doc as PartDoc)?.GetBodies2(type, false) ?? new object[0];

        public MathTransform Transform2 => isRoot ? null : new MathTransform(Local(true));

        /// <summary>The transform in the top assembly; current includes the shown exploded view.</summary>
        public MathTransform GetTotalTransform(bool current)
        {
            var world = isRoot ? Identity : Local(current);
            for (var p = parent; p != null; p = p.parent)
                world = Compose(world, p.Local(current));
            return new MathTransform(world);
        }

        double[] Local(bool current)
        {
            var local = (double[])(motion ?? transform).Clone();
            for (int i = 0; current && assembly.exploded && explode != null && i < 3; i++)
                local[9 + i] += explode[i];
            return local;
        }

        /// <summary>Applies a, then b: rotation a·b and translation ta·b + tb (row vectors, as ArrayData is laid out).</summary>
        static double[] Compose(double[] a, double[] b)
        {
            var r = new double[16];
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                {
                    r[3 * i + j] = a[3 * i] * b[j] + a[3 * i + 1] * b[3 + j] + a[3 * i + 2] * b[6 + j];
                    r[9 + j] += a[9 + i] * b[3 * i + j] * b[12];
                }
            for (int j = 0; j < 3; j++)
                r[9 + j] += b[9 + j];
            r[12] = a[12] * b[12];
            return r;
        }

        public Component2 GetParent() => parent;

        public bool HasMaterialPropertyValues() => color != null;

        public ITexture GetTexture(string configuration) => null;

        public object GetMaterialPropertyValues2(int configurationOption, object configurationNames) => color;
    }

    public class MathTransform
    {
        internal MathTransform(double[] arrayData) { ArrayData = arrayData; }

        public object ArrayData { get; }
    }

    public class MathVector
    {
        public object ArrayData { get; set; } = new double[3];
    }

    public class ModelView
    {
        /// <summary>
        /// Setting this has no effect here; SolidWorks suspends graphics updates while it is false.
        /// </summary>
        public bool EnableGraphicsUpdate { get; set; } = true;
        public MathTransform Orientation3 { get; set; } = new MathTransform(new double[] { 1, 0, 0, 0, 1, 0, 0, 0, 1, 0, 0, 0, 1, 0, 0, 0 });
        public MathVector Translation3 { get; set; } = new MathVector();
        public double Scale2 { get; set; } = 1;
        public Camera Camera { get; set; }
    }

    /// <summary>A view camera: where it stands, what it looks at, its up direction and vertical field of view (radians).</summary>
    public class Camera
    {
        public string Name { get; set; } = "";
        public double[] Position { get; set; } = { 0, 0, 1 };
        public double[] Target { get; set; } = { 0, 0, 0 };
        public double[] Up { get; set; } = { 0, 1, 0 };
        public double FieldOfViewAngle { get; set; } = 0.6;
        public double AspectRatio { get; set; } = 1.5;
    }

    public interface ITexture
    {
        string MaterialName { get; }
    }

    public interface IBody2
    {
        bool Visible { get; }
        string Name { get; }
        object GetTessellation(object faces);
        object GetFaces();
        bool HasMaterialPropertyValues();
        ITexture GetTexture(string configuration);
        object GetMaterialPropertyValues2(int configurationOption, object configurationNames);
    }

    /// <summary>
    /// A body: flat xyz "vertices" and "normals", and "faces" each holding index triples into them, a "feature" name
    /// (colours of features in "features") and an optional colour. Colours are the nine material values
    /// R, G, B, ambient, diffuse, specular, shininess, transparency, emission.
    /// </summary>
    public class Body2 : IBody2
    {
        [JsonProperty] string name = "";
        [JsonProperty] bool visible = true;
        [JsonProperty] internal bool sheet;
        [JsonProperty] double[] color;
        [JsonProperty] internal double[] vertices, normals;
        [JsonProperty] internal List<Face2> faces = new List<Face2>();
        [JsonProperty] Dictionary<string, double[]> features = new Dictionary<string, double[]>();
        readonly Dictionary<string, Feature> featureObjects = new Dictionary<string, Feature>();
        internal List<int> facets = new List<int>();

        [OnDeserialized]
        void Linked(StreamingContext context)
        {
            foreach (var face in faces)
            {
                face.body = this;
                face.firstFacet = facets.Count / 3;
                facets.AddRange(face.triangles);
            }
        }

        internal Feature Feature(string featureName)
        {
            if (!featureObjects.TryGetValue(featureName, out var feature))
            {
                features.TryGetValue(featureName, out var featureColor);
                featureObjects[featureName] = feature = new Feature(featureName, featureColor);
            }
            return feature;
        }

        public bool Visible => visible;

        public string Name => name;

        /// <summary>
        /// The faces argument is ignored: the tessellation always covers the whole body, where
        /// SolidWorks tessellates only the faces passed.
        /// </summary>
        public object GetTessellation(object faces) => new Tessellation(this);

        public object GetFaces() => faces.ToArray<object>();

        public bool HasMaterialPropertyValues() => color != null;

        public ITexture GetTexture(string configuration) => null;

        public object GetMaterialPropertyValues2(int configurationOption, object configurationNames) => color;
    }

    public interface IFace2
    {
        object GetFeature();
        bool HasMaterialPropertyValues();
        ITexture GetTexture(string configuration);
        object MaterialPropertyValues { get; }
    }

    public class Face2 : IFace2
    {
        [JsonProperty] string feature = "Feature1";
        [JsonProperty] double[] color;
        [JsonProperty] internal int[] triangles = new int[0];
        internal Body2 body;
        internal int firstFacet;

        public object GetFeature() => body.Feature(feature);

        public bool HasMaterialPropertyValues() => color != null;

        public ITexture GetTexture(string configuration) => null;

        public object MaterialPropertyValues => color;
    }

    public interface IFeature
    {
        string Name { get; }
        bool HasMaterialPropertyValues();
        ITexture GetTexture(string configuration);
        object GetMaterialPropertyValues2(int configurationOption, object configurationNames);
    }

    public class Feature : IFeature
    {
        readonly double[] color;

        internal Feature(string name, double[] color) { Name = name; this.color = color; }

        public string Name { get; }

        public bool HasMaterialPropertyValues() => color != null;

        public ITexture GetTexture(string configuration) => null;

        public object GetMaterialPropertyValues2(int configurationOption, object configurationNames) => color;
    }

    public interface ITessellation
    {
        bool NeedFaceFacetMap { set; }
        bool NeedVertexParams { set; }
        bool NeedVertexNormal { set; }
        bool ImprovedQuality { set; }
        bool NeedEdgeFinMap { set; }
        int MatchType { set; }
        double CurveChordAngleTolerance { set; }
        double SurfacePlaneTolerance { set; }
        double SurfacePlaneAngleTolerance { set; }
        double CurveChordTolerance { set; }
        double MaxFacetWidth { set; }
        double MinFacetWidth { set; }
        bool Tessellate();
        int GetVertexCount();
        object GetVertexPoint(int vertex);
        object GetVertexNormal(int vertex);
        int GetFacetCount();
        object GetFaceFacets(object face);
        object GetFacetFins(int facet);
        object GetFinVertices(int fin);
    }

    /// <summary>Facet f is the body's f-th triangle; its fins are 3f..3f+2, fin k running from corner k to corner k+1.</summary>
    public class Tessellation : ITessellation
    {
        readonly Body2 body;

        internal Tessellation(Body2 body) { this.body = body; }

        public bool NeedFaceFacetMap { get; set; }
        public bool NeedVertexParams { get; set; }
        public bool NeedVertexNormal { get; set; }
        public bool ImprovedQuality { get; set; }
        public bool NeedEdgeFinMap { get; set; }
        public int MatchType { get; set; }
        public double CurveChordAngleTolerance { get; set; }
        public double SurfacePlaneTolerance { get; set; }
        public double SurfacePlaneAngleTolerance { get; set; }
        public double CurveChordTolerance { get; set; }
        public double MaxFacetWidth { get; set; }
        public double MinFacetWidth { get; set; }

        /// <summary>
        /// All tolerance and option settings are ignored and this always succeeds; the triangles
        /// come from the file, where SolidWorks computes them from the settings.
        /// </summary>
        public bool Tessellate() => true;

        public int GetVertexCount() => body.vertices.Length / 3;

        public object GetVertexPoint(int vertex) => body.vertices.Skip(3 * vertex).Take(3).ToArray();

        public object GetVertexNormal(int vertex) => body.normals.Skip(3 * vertex).Take(3).ToArray();

        public int GetFacetCount() => body.facets.Count / 3;

        public object GetFaceFacets(object face) => Enumerable.Range(((Face2)face).firstFacet, ((Face2)face).triangles.Length / 3).ToArray();

        public object GetFacetFins(int facet) => new[] { 3 * facet, 3 * facet + 1, 3 * facet + 2 };

        public object GetFinVertices(int fin) => new[] { body.facets[fin], body.facets[fin - fin % 3 + (fin + 1) % 3] };
    }
}
