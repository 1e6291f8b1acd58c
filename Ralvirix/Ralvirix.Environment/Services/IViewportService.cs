/*
 * Provides shared Helix SharpDX rendering resources: a default EffectsManager, a set of fixed
 * materials and colors, and factory methods. The factories build mesh nodes, line nodes, or a
 * material from any given color.
 */
using System.Windows.Media;
using HelixToolkit.SharpDX.Core;
using HelixToolkit.SharpDX.Core.Model.Scene;
using HelixToolkit.Wpf.SharpDX;


namespace Ralvirix.Environment.Services {
    public interface IViewportService {
        EffectsManager EffectsManagerDefault { get; }
        Material Material_PhongVertexColors        { get; }
        Material Material_Highlight                { get; }
        Material Material_Backface                 { get; }
        Material Material_Ghost                    { get; }
        Material Material_GhostHighlight           { get; }
        Material Material_Seam                     { get; }
        Material Material_Seam3D                   { get; }
        /// <summary>
        /// Takes its geometry as an argument, whereas CreateLineNode takes none.
        /// </summary>
        MeshNode CreateMeshNode(MeshGeometry3D pGeometry);
        LineNode CreateLineNode();
        /// <summary>
        /// Unlike the fixed Material properties, this builds a material from whatever color the
        /// caller passes.
        /// </summary>
        Material CreateFadeableMaterial(Color color);
        Color Color_Primary { get; }
        Color Color_Highlight { get; }
        Color Color_HighlightAlt { get; }
        Color Color_Ghost { get; }
        Color Color_Removable { get; }
        Color Color_Gingiva { get; }
        Color Color_Backface { get; }
    }
}
