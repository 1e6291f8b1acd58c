/*
 * Builds one shared set of HelixToolkit rendering resources at construction: a default effects
 * manager, a fallback cube mesh and a fixed palette of Phong, diffuse and line materials taken
 * from the colour properties. Callers read these through the properties and use the factory
 * methods to make scene nodes. Each mesh node gets its own new material, while every line node
 * shares the one seam material.
 */
using System.Windows.Media;

using HelixToolkit.SharpDX.Core;
using HelixToolkit.SharpDX.Core.Model.Scene;
using HelixToolkit.Wpf.SharpDX;

using SharpDXColor4 = SharpDX.Color4;

namespace Ralvirix.Environment.Services
{
    public class ViewportService
        : IViewportService
    {
        protected Material _MaterialFallback;
        /// <summary>
        /// Cube built once in the constructor, and used by CreateMeshNode in place of null geometry
        /// so that every node has a mesh.
        /// </summary>
        protected MeshGeometry3D _DummyMesh;

        public EffectsManager EffectsManagerDefault { get; }
        public Material Material_PhongVertexColors { get; }
        public Material Material_Highlight { get; }
        public Material Material_Ghost { get; }
        public Material Material_GhostHighlight { get; }
        public Material Material_Seam { get; }
        public Material Material_Seam3D { get; }
        public Material Material_Backface { get; }
        

        /// <summary>
        /// These are expression-bodied, so each read builds a new Color. The constructor reads them
        /// to colour the materials, so changing a value here changes the matching material too.
        /// </summary>
        public Color Color_Primary => Color.FromRgb(0, 155, 154);
        public Color Color_Highlight => Color.FromRgb(112, 198, 99);
        public Color Color_HighlightAlt => Color.FromArgb(170, 255, 228, 121);

        /// <summary>
        /// The first FromScRgb argument is alpha, so this is white at half opacity.
        /// </summary>
        public Color Color_Ghost => Color.FromScRgb(0.5f, 1.0f, 1.0f, 1.0f);
        public Color Color_Removable => Color.FromRgb(5, 102, 150);
        public Color Color_Gingiva => Color.FromRgb(255, 160, 160);
        public Color Color_Backface => Color.FromRgb(255, 136, 0);



        /// <summary>
        /// Field initializers run before the constructor body, so these are already set when the
        /// materials below read them.
        /// </summary>
        protected readonly SharpDXColor4 DEFAULT_SPECULAR_COLOR = new SharpDXColor4(0.125f, 0.125f, 0.125f, 1.0f);
        protected readonly float DEFAULT_SPECULAR_EXPONENT = 64f;


        public ViewportService()
        {
            // Created once per service and shared by every viewport that takes it from
            // EffectsManagerDefault.
            EffectsManagerDefault = new DefaultEffectsManager();

            var vBuilder = new MeshBuilder();
            vBuilder.AddCube(BoxFaces.All);
            _DummyMesh = vBuilder.ToMeshGeometry3D();

            // A blending factor of 1.0 takes the colour fully from per-vertex colours; the other
            // Phong materials use 0.0, so only DiffuseColor counts.
            Material_PhongVertexColors = new PhongMaterial()
            {
                VertexColorBlendingFactor = 1.0,
                AmbientColor = SharpDXColor4.White,
                DiffuseColor = SharpDXColor4.White,
                SpecularColor = this.DEFAULT_SPECULAR_COLOR,
                SpecularShininess = this.DEFAULT_SPECULAR_EXPONENT,
                EnableFlatShading = true,
            };
            // Diffuse (1, 0, 1) with shininess 32, not the shared 64.
            _MaterialFallback = new PhongMaterial()
            {
                VertexColorBlendingFactor = 0.0,
                AmbientColor = SharpDXColor4.White,
                DiffuseColor = new SharpDXColor4(1.0f, 0.0f, 1.0f, 1.0f),
                SpecularColor = this.DEFAULT_SPECULAR_COLOR,
                SpecularShininess = 32f,
            };

            // ToColor4 scales bytes to 0–1, so (112, 198, 99) becomes about (0.44, 0.78, 0.39);
            // the emission uses ChangeIntensity with 0.25, half the factor Material_Backface uses.
            Material_Highlight = new PhongMaterial()
            {
                VertexColorBlendingFactor = 0.0,
                AmbientColor = SharpDXColor4.White,
                DiffuseColor = Color_Highlight.ToColor4(),
                EmissiveColor = Color_Highlight.ToColor4().ChangeIntensity(0.25f),
                SpecularColor = this.DEFAULT_SPECULAR_COLOR,
                SpecularShininess = this.DEFAULT_SPECULAR_EXPONENT,
                EnableFlatShading = true,
            };
            Material_Backface = new PhongMaterial()
            {
                VertexColorBlendingFactor = 0.0,
                AmbientColor = SharpDXColor4.White,
                DiffuseColor = Color_Backface.ToColor4(),
                EmissiveColor = Color_Backface.ToColor4().ChangeIntensity(0.5f),
                SpecularColor = this.DEFAULT_SPECULAR_COLOR,
                SpecularShininess = this.DEFAULT_SPECULAR_EXPONENT,
                EnableFlatShading = true,
            };
            // Only diffuse alpha 0.4 and a primary-coloured emission are set; all other properties
            // keep their defaults.
            Material_GhostHighlight = new PhongMaterial()
            {
                DiffuseColor = new SharpDXColor4(1.0f, 1.0f, 1.0f, 0.4f),
                EmissiveColor = Color_Primary.ToColor4(),
                EnableFlatShading = true,
            };

            // A DiffuseMaterial, so there is no specular term, tinted with the half-transparent
            // Color_Ghost.
            Material_Ghost = new DiffuseMaterial()
            {
                DiffuseColor = Color_Ghost.ToColor4(),
                EnableFlatShading = true,
            };

            Material_Seam = new LineMaterial()
            {
                Color = Colors.Red,
                Thickness = 4.0,
                EnableDistanceFading = false,
                Smoothness = 4.0,
            };

            Material_Seam3D = new DiffuseMaterial()
            {
                DiffuseColor = Color_HighlightAlt.ToColor4(),
            };
        }

        /// <summary>
        /// Returns a new instance on each call, so changing one node's material leaves other nodes
        /// alone.
        /// </summary>
        public Material CreateFadeableMaterial(Color color)
        {
            return new PhongMaterial()
            {
                VertexColorBlendingFactor = 0.0,
                AmbientColor = SharpDXColor4.White,
                DiffuseColor = color.ToColor4(),
                SpecularColor = this.DEFAULT_SPECULAR_COLOR,
                SpecularShininess = this.DEFAULT_SPECULAR_EXPONENT,
                EnableFlatShading = true,
            };
        }

        public MeshNode CreateMeshNode(MeshGeometry3D pGeometry)
        {
            // Null geometry falls back to the shared dummy cube instead of producing a node with
            // no mesh.
            if (pGeometry == null) pGeometry = _DummyMesh;

            // Back faces are culled, the node takes no hit tests, and it starts with its own white
            // material.
            return new MeshNode()
            {
                Geometry = pGeometry,
                CullMode = SharpDX.Direct3D11.CullMode.Back,
                IsHitTestVisible = false,
                Material = CreateFadeableMaterial(Colors.White),
            };
        }

        /// <summary>
        /// Every line node shares the Material_Seam instance, so a change to that material affects
        /// all of them.
        /// </summary>
        public LineNode CreateLineNode()
        {
            return new LineNode
            {
                IsHitTestVisible = false,
                Material = Material_Seam,
            };
        }
    }
}
