// Stand-in for HelixToolkit.Wpf.SharpDX: viewport, elements, cameras, materials and 3D mouse events, with no rendering.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using HelixToolkit.SharpDX.Core;
using HelixToolkit.SharpDX.Core.Model;
using HelixToolkit.SharpDX.Core.Model.Scene;
using HelixToolkit.SharpDX.Core.Render;
using HelixToolkit.Wpf.SharpDX.Model;
using SharpDX;
using Color = System.Windows.Media.Color;
using Geometry3D = HelixToolkit.SharpDX.Core.Geometry3D;
using HitTestResult = HelixToolkit.SharpDX.Core.HitTestResult;
using Matrix = SharpDX.Matrix;
using Point = System.Windows.Point;

[assembly: XmlnsDefinition("http://helix-toolkit.org/wpf/SharpDX", "HelixToolkit.Wpf.SharpDX")]
[assembly: XmlnsDefinition("http://helix-toolkit.org/wpf/SharpDX", "HelixToolkit.Wpf.SharpDX.Model")]

namespace HelixToolkit.Wpf.SharpDX.Model
{
    public abstract class Element3DCore : FrameworkElement
    {
        SceneNode _sceneNode;
        public SceneNode SceneNode => _sceneNode ??= OnCreateSceneNode();
        protected virtual SceneNode OnCreateSceneNode() => new GroupNode();
    }
}

namespace HelixToolkit.Wpf.SharpDX
{
    /// <summary>Holds the 3D elements as items; a requested render draws nothing and raises OnRendered once on the
    /// next dispatcher pass.</summary>
    public class Viewport3DX : ItemsControl, IViewport3DX
    {
        bool _renderPending;

        public static readonly DependencyProperty CameraProperty = DependencyProperty.Register(nameof(Camera), typeof(Camera), typeof(Viewport3DX));
        public static readonly DependencyProperty EffectsManagerProperty = DependencyProperty.Register(nameof(EffectsManager), typeof(EffectsManager), typeof(Viewport3DX));

        public Viewport3DX() { Camera = new PerspectiveCamera(); }

        public Camera Camera { get => (Camera)GetValue(CameraProperty); set => SetValue(CameraProperty, value); }
        public EffectsManager EffectsManager { get => (EffectsManager)GetValue(EffectsManagerProperty); set => SetValue(EffectsManagerProperty, value); }
        /// <summary>
        /// CameraRotationMode, RotationSensitivity and ModelUpDirection are plain properties in
        /// this stub, so a XAML binding cannot target them; in HelixToolkit they are dependency
        /// properties of the viewport.
        /// </summary>
        public CameraRotationMode CameraRotationMode { get; set; }
        public double RotationSensitivity { get; set; } = 1;
        public Vector3D ModelUpDirection { get; set; } = new Vector3D(0, 1, 0);
        public RenderContext RenderContext => new RenderContext { BoundingFrustum = new BoundingFrustum(ViewProjectionMatrix) };
        public Matrix ViewProjectionMatrix => Camera.ViewProjection(ActualHeight > 0 ? (float)(ActualWidth / ActualHeight) : 1f);
        public IEnumerable<SceneNode> Renderables => Items.OfType<Element3DCore>().Select(e => e.SceneNode);

        public event EventHandler OnRendered;

        public void InvalidateRender()
        {
            if (_renderPending) return;
            _renderPending = true;
            Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() =>
            {
                _renderPending = false;
                OnRendered?.Invoke(this, EventArgs.Empty);
            }));
        }

        /// <summary>Turns the camera about the point it looks at, to look along lookDir with the given up; no animation.</summary>
        public void ChangeDirection(Vector3D lookDir, Vector3D upDirection, double animationTime = 500)
        {
            var tTarget = Camera.Position + Camera.LookDirection;
            lookDir.Normalize();
            Camera.LookDirection = lookDir * Camera.LookDirection.Length;
            Camera.Position = tTarget - Camera.LookDirection;
            Camera.UpDirection = upDirection;
            InvalidateRender();
        }
    }

    public abstract class Element3D : Element3DCore
    {
        Transform3D _transform = Transform3D.Identity;

        /// <summary>Also sets the scene node's model matrix.</summary>
        public Transform3D Transform
        {
            get => _transform;
            set
            {
                _transform = value;
                var m = (value ?? Transform3D.Identity).Value;
                SceneNode.ModelMatrix = new Matrix((float)m.M11, (float)m.M12, (float)m.M13, (float)m.M14, (float)m.M21, (float)m.M22, (float)m.M23, (float)m.M24,
                    (float)m.M31, (float)m.M32, (float)m.M33, (float)m.M34, (float)m.OffsetX, (float)m.OffsetY, (float)m.OffsetZ, (float)m.M44);
            }
        }

#pragma warning disable CS0067 // raised by a renderer's mouse handling, which the stand-in has not
        public event EventHandler<MouseUp3DEventArgs> Mouse3DUp;
        public event EventHandler<MouseMove3DEventArgs> Mouse3DMove;
#pragma warning restore CS0067
    }

    public class SceneNodeGroupModel3D : Element3D
    {
        public GroupNode GroupNode => (GroupNode)SceneNode;
    }

    public class ViewBoxModel3D : Element3D
    {
        public TextureModel ViewBoxTexture { get; set; }
    }

    public class MeshGeometryModel3D : Element3D
    {
        public static readonly DependencyProperty GeometryProperty = DependencyProperty.Register(nameof(Geometry), typeof(Geometry3D), typeof(MeshGeometryModel3D),
            new PropertyMetadata(null, (d, e) => ((MeshNode)((Element3D)d).SceneNode).Geometry = (Geometry3D)e.NewValue));
        public static readonly DependencyProperty MaterialProperty = DependencyProperty.Register(nameof(Material), typeof(Material), typeof(MeshGeometryModel3D),
            new PropertyMetadata(null, (d, e) => ((MeshNode)((Element3D)d).SceneNode).Material = (Material)e.NewValue));

        public Geometry3D Geometry { get => (Geometry3D)GetValue(GeometryProperty); set => SetValue(GeometryProperty, value); }
        public Material Material { get => (Material)GetValue(MaterialProperty); set => SetValue(MaterialProperty, value); }
        protected override SceneNode OnCreateSceneNode() => new MeshNode();
    }

    public class Mouse3DEventArgs : RoutedEventArgs
    {
        public Mouse3DEventArgs(object source, HitTestResult hitTestResult, Point position, Viewport3DX viewport = null, InputEventArgs originalInputEventArgs = null)
            : base(null, source)
        {
            HitTestResult = hitTestResult;
            Position = position;
            Viewport = viewport;
            OriginalInputEventArgs = originalInputEventArgs;
        }
        public HitTestResult HitTestResult { get; }
        public Point Position { get; }
        public Viewport3DX Viewport { get; }
        public InputEventArgs OriginalInputEventArgs { get; }
    }

    public class MouseMove3DEventArgs : Mouse3DEventArgs
    {
        public MouseMove3DEventArgs(object source, HitTestResult hitTestResult, Point position, Viewport3DX viewport = null, InputEventArgs originalInputEventArgs = null)
            : base(source, hitTestResult, position, viewport, originalInputEventArgs) { }
    }

    public class MouseUp3DEventArgs : Mouse3DEventArgs
    {
        public MouseUp3DEventArgs(object source, HitTestResult hitTestResult, Point position, Viewport3DX viewport = null, InputEventArgs originalInputEventArgs = null)
            : base(source, hitTestResult, position, viewport, originalInputEventArgs) { }
    }

    public abstract class Camera
    {
        /// <summary>
        /// Position, LookDirection and UpDirection are plain properties of a plain class here, so
        /// setting them gives no change notice and asks for no render; ChangeDirection and
        /// ZoomExtents call InvalidateRender themselves afterwards. In HelixToolkit the camera is a
        /// dependency object and these are dependency properties.
        /// </summary>
        public Point3D Position { get; set; } = new Point3D(0, 0, 10);
        public Vector3D LookDirection { get; set; } = new Vector3D(0, 0, -10);
        public Vector3D UpDirection { get; set; } = new Vector3D(0, 1, 0);

        internal Matrix ViewProjection(float aspect) =>
            Matrix.LookAtRH(Position.ToVector3(), (Position + LookDirection).ToVector3(), ((Point3D)UpDirection).ToVector3()) * Projection(aspect);

        internal abstract Matrix Projection(float aspect);
    }

    public abstract class ProjectionCamera : Camera
    {
        public double NearPlaneDistance { get; set; } = 0.1;
        public double FarPlaneDistance { get; set; } = 1000;
    }

    public class PerspectiveCamera : ProjectionCamera
    {
        /// <summary>Horizontal, in degrees.</summary>
        public double FieldOfView { get; set; } = 45;

        internal override Matrix Projection(float aspect) =>
            Matrix.PerspectiveFovRH((float)(2 * Math.Atan(Math.Tan(FieldOfView * Math.PI / 360) / aspect)), aspect, (float)NearPlaneDistance, (float)FarPlaneDistance);
    }

    public class OrthographicCamera : ProjectionCamera
    {
        public double Width { get; set; } = 10;

        internal override Matrix Projection(float aspect) => Matrix.OrthoRH((float)Width, (float)(Width / aspect), (float)NearPlaneDistance, (float)FarPlaneDistance);
    }

    /// <summary>Only the values are kept: nothing is shaded.</summary>
    public abstract class Material
    {
        sealed class Core : MaterialCore { }
        readonly MaterialCore _core = new Core();
        public static implicit operator MaterialCore(Material m) => m?._core;
    }

    public class PhongMaterial : Material
    {
        public double VertexColorBlendingFactor { get; set; }
        public Color4 AmbientColor { get; set; }
        public Color4 DiffuseColor { get; set; } = Color4.White;
        public Color4 SpecularColor { get; set; }
        public Color4 EmissiveColor { get; set; }
        public float SpecularShininess { get; set; } = 1;
        public bool EnableFlatShading { get; set; }
    }

    public class DiffuseMaterial : Material
    {
        public Color4 DiffuseColor { get; set; } = Color4.White;
        public bool EnableFlatShading { get; set; }
    }

    public class LineMaterial : Material
    {
        public Color Color { get; set; } = Colors.Black;
        public double Thickness { get; set; } = 1;
        public bool EnableDistanceFading { get; set; }
        public double Smoothness { get; set; }
    }

    public static class ViewportExtensions
    {
        public static IList<HitTestResult> FindHits(this Viewport3DX viewport, Point position) =>
            IViewportExtensions.FindHits(viewport, new Vector2((float)position.X, (float)position.Y));

        /// <summary>Moves a projection camera along its look direction so the sphere fills the view; no animation.</summary>
        public static void ZoomExtents(this Viewport3DX viewport, Point3D center, double radius, double animationTime = 0)
        {
            if (viewport.Camera is not ProjectionCamera c) return;
            var d = c.LookDirection;
            d.Normalize();
            double tDistance = radius * 2;
            if (c is PerspectiveCamera p) tDistance = radius / Math.Sin(p.FieldOfView * Math.PI / 360);
            if (c is OrthographicCamera o) o.Width = radius * 2;
            c.LookDirection = d * tDistance;
            c.Position = center - c.LookDirection;
            viewport.InvalidateRender();
        }

        public static void ZoomExtents(this Viewport3DX viewport, Rect3D bounds, double animationTime = 0) =>
            viewport.ZoomExtents(new Point3D(bounds.X + bounds.SizeX / 2, bounds.Y + bounds.SizeY / 2, bounds.Z + bounds.SizeZ / 2),
                new Vector3D(bounds.SizeX, bounds.SizeY, bounds.SizeZ).Length / 2, animationTime);
    }

    public static class Media3DExtension
    {
        public static Color4 ToColor4(this Color c) => new Color4(c.R / 255f, c.G / 255f, c.B / 255f, c.A / 255f);
        public static Vector3D ToVector3D(this Vector3 v) => new Vector3D(v.X, v.Y, v.Z);
        public static Point3D ToPoint3D(this Vector3 v) => new Point3D(v.X, v.Y, v.Z);
        public static Size3D ToSize3D(this Vector3 v) => new Size3D(v.X, v.Y, v.Z);
        public static Vector3 ToVector3(this Point3D p) => new Vector3((float)p.X, (float)p.Y, (float)p.Z);

        public static Transform3D AppendTransform(this Transform3D t1, Transform3D t2)
        {
            var g = new Transform3DGroup();
            g.Children.Add(t1);
            g.Children.Add(t2);
            return g;
        }
    }
}
