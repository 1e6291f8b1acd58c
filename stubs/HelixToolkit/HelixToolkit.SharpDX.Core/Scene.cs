// Stand-in for HelixToolkit.SharpDX.Core: scene nodes, materials, effects and viewport helpers of a renderer that draws nothing.
using System;
using System.Collections.Generic;
using System.IO;
using HelixToolkit.SharpDX.Core.Model;
using HelixToolkit.SharpDX.Core.Model.Scene;
using SharpDX;
using SharpDX.Direct3D11;

namespace HelixToolkit.SharpDX.Core.Model
{
    public abstract class MaterialCore { }
}

namespace HelixToolkit.SharpDX.Core.Model.Scene
{
    public abstract class SceneNode
    {
        internal readonly List<SceneNode> _items = new List<SceneNode>();

        public SceneNode Parent { get; internal set; }
        public IReadOnlyList<SceneNode> Items => _items;
        public bool IsHitTestVisible { get; set; } = true;
        public Matrix ModelMatrix { get; set; } = Matrix.Identity;
        public Matrix TotalModelMatrix => Parent == null ? ModelMatrix : ModelMatrix * Parent.TotalModelMatrix;
    }

    public abstract class GroupNodeBase : SceneNode
    {
        public sealed class OnChildNodeChangedArgs : EventArgs
        {
            public OnChildNodeChangedArgs(SceneNode node) { Node = node; }
            public SceneNode Node { get; }
        }

        /// <summary>
        /// Nothing in this stub raises this event, since it gives no way to add a child node;
        /// HelixToolkit raises it when a child node is added to the group.
        /// </summary>
        public event EventHandler<OnChildNodeChangedArgs> ChildNodeAdded;
    }

    public class GroupNode : GroupNodeBase { }

    public abstract class GeometryNode : SceneNode
    {
        public Geometry3D Geometry { get; set; }
    }

    public abstract class MaterialGeometryNode : GeometryNode
    {
        public MaterialCore Material { get; set; }
    }

    public class MeshNode : MaterialGeometryNode
    {
        public CullMode CullMode { get; set; } = CullMode.None;
    }

    public class LineNode : MaterialGeometryNode { }
}

namespace HelixToolkit.SharpDX.Core.Render
{
    public sealed class RenderContext
    {
        public BoundingFrustum BoundingFrustum { get; set; }
    }
}

namespace HelixToolkit.SharpDX.Core
{
    public enum CameraRotationMode { Turntable, Turnball }

    /// <summary>Holds no GPU resources: nothing is rendered.</summary>
    public abstract class EffectsManager : IDisposable
    {
        public virtual void Dispose() { }
    }

    public class DefaultEffectsManager : EffectsManager { }

    public class TextureModel
    {
        public TextureModel(Stream stream) { CompressedStream = stream; }
        public Stream CompressedStream { get; }
        public static implicit operator TextureModel(Stream stream) => stream == null ? null : new TextureModel(stream);
    }

    /// <summary>What the viewport helpers need of a viewport.</summary>
    public interface IViewport3DX
    {
        double ActualWidth { get; }
        double ActualHeight { get; }
        Matrix ViewProjectionMatrix { get; }
        IEnumerable<SceneNode> Renderables { get; }
    }

    public static class IViewportExtensions
    {
        /// <summary>World point to viewport pixels, through the camera.</summary>
        public static Vector2 Project(this IViewport3DX viewport, Vector3 point)
        {
            var n = Vector3.TransformCoordinate(point, viewport.ViewProjectionMatrix);
            return new Vector2((n.X + 1) * 0.5f * (float)viewport.ActualWidth, (1 - n.Y) * 0.5f * (float)viewport.ActualHeight);
        }

        /// <summary>Hits of the camera ray through the pixel with the hit-test-visible meshes, nearest first.</summary>
        public static IList<HitTestResult> FindHits(this IViewport3DX viewport, Vector2 position)
        {
            float w = (float)viewport.ActualWidth, h = (float)viewport.ActualHeight;
            var m = viewport.ViewProjectionMatrix;
            var tNear = Vector3.Unproject(new Vector3(position, 0), 0, 0, w, h, 0, 1, m);
            var tFar = Vector3.Unproject(new Vector3(position, 1), 0, 0, w, h, 0, 1, m);
            var tRay = new Ray(tNear, Vector3.Normalize(tFar - tNear));
            var tHits = new List<HitTestResult>();
            // Only nodes whose geometry is a MeshGeometry3D are tested, so line and point geometry
            // never gives a hit here, while HelixToolkit's hit test also covers lines and points.
            foreach (var tRoot in viewport.Renderables)
                foreach (var n in tRoot.GetSceneNodeByType<GeometryNode>())
                    if (n.IsHitTestVisible && n.Geometry is MeshGeometry3D tMesh)
                        tMesh.HitTest(new HitTestContext(null, ref tRay), n.TotalModelMatrix, ref tHits, n);
            tHits.Sort((a, b) => a.Distance.CompareTo(b.Distance));
            return tHits;
        }
    }

    public static class SceneNodeExtensions
    {
        /// <summary>The node and its descendants of type T, in preorder.</summary>
        public static IList<T> GetSceneNodeByType<T>(this SceneNode node) where T : SceneNode
        {
            var r = new List<T>();
            void Visit(SceneNode n)
            {
                if (n is T t) r.Add(t);
                foreach (var c in n.Items) Visit(c);
            }
            Visit(node);
            return r;
        }
    }

    public static class TreeTraverser
    {
        /// <summary>The node, its parent, and so on up to the root.</summary>
        public static IEnumerable<SceneNode> TraverseUp(this SceneNode node)
        {
            for (var n = node; n != null; n = n.Parent) yield return n;
        }
    }

    public static class BoundingFrustumExtensions
    {
        /// <summary>False only when the box is fully outside.</summary>
        public static bool Intersects(ref BoundingFrustum frustum, ref BoundingBox box) => frustum.Contains(ref box) != ContainmentType.Disjoint;
    }

    public static class Color4Extensions
    {
        /// <summary>Scales red, green and blue; keeps alpha.</summary>
        public static Color4 ChangeIntensity(this Color4 c, float factor) => new Color4(c.Red * factor, c.Green * factor, c.Blue * factor, c.Alpha);
    }

    public static class VectorExtensions
    {
        public static Vector3 Normalized(this Vector3 v) => Vector3.Normalize(v);
    }
}

namespace SharpDX
{
    /// <summary>The box measures that SharpDX.Mathematics 4.0.1 lacks.</summary>
    public static class BoundingBoxExtensions
    {
        extension(BoundingBox b)
        {
            public Vector3 Center => (b.Minimum + b.Maximum) * 0.5f;
            public Vector3 Size => b.Maximum - b.Minimum;
            public float Width => b.Maximum.X - b.Minimum.X;
            public float Height => b.Maximum.Y - b.Minimum.Y;
            public float Depth => b.Maximum.Z - b.Minimum.Z;
        }
    }
}
