/*
 * Drives a Helix SharpDX 3D viewport under Prism. It owns the camera, the scene group, the default
 * mesh and material, a translucent sphere that marks the pointer, and the light direction. Mouse
 * presses, releases and moves are hit-tested against the viewport and published as Pointer3DEvent
 * through the event aggregator. Moves are only stored and are processed in the viewport's rendered
 * callback, so at most one move is handled per frame. Camera auto-fit requests are likewise queued
 * and merged, then run on the next render. After each render, Tick raises Rendered on the next
 * three 16 ms ticks, registered only between OnLoaded and OnUnloaded.
 */
using at2.DotNet;
using HelixToolkit.SharpDX.Core;
using HelixToolkit.Wpf.SharpDX;
using HelixToolkit.Wpf.SharpDX.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Media3D;
using SharpDX;
using Point = System.Windows.Point;
using Color = System.Windows.Media.Color;
using Matrix = System.Windows.Media.Matrix;
using MeshGeometry3D = HelixToolkit.SharpDX.Core.MeshGeometry3D;
using Material = HelixToolkit.Wpf.SharpDX.Material;
using DiffuseMaterial = HelixToolkit.Wpf.SharpDX.DiffuseMaterial;
using Camera = HelixToolkit.Wpf.SharpDX.Camera;
using PerspectiveCamera = HelixToolkit.Wpf.SharpDX.PerspectiveCamera;
using OrthographicCamera = HelixToolkit.Wpf.SharpDX.OrthographicCamera;
using at2.DotNet.Windows;
using Prism.Events;
using Prism.Regions;
using Ralvirix.Environment.Mvvm;
using System.Windows.Controls;
using Prism.Commands;
using Ralvirix.Environment.Events;
using Ralvirix.Environment.HelixExtensions;
using Ralvirix.Environment.Services;
using SharpDX.Mathematics.Interop;

namespace Ralvirix.UiShared.ViewModels
{
    public class ViewportViewModel : ViewModelBase, IViewportAccess
    {
        /// <summary>
        /// Taken from the viewport service once in the constructor and never replaced.
        /// </summary>
        public EffectsManager TheEffectsManager { get; }

        /// <summary>
        /// Replaced by a freshly constructed camera whenever OrthographicProjection changes.
        /// </summary>
        private Camera _TheCamera = new PerspectiveCamera();

        public Camera TheCamera
        {
            get => _TheCamera;
            protected set => SetProperty(ref _TheCamera, value);
        }

        /// <summary>
        /// Assigning a new mesh triggers a forced camera fit through OnPropertyChanged. Its bounds
        /// are the fallback when the scene has none.
        /// </summary>
        private MeshGeometry3D _MeshDefault;

        public MeshGeometry3D MeshDefault
        {
            get => _MeshDefault;
            set => SetProperty(ref _MeshDefault, value);
        }

        private Material _MaterialDefault;

        public Material MaterialDefault
        {
            get => _MaterialDefault;
            protected set => SetProperty(ref _MaterialDefault, value);
        }

        /// <summary>
        /// The constructor gives it a green diffuse color with 0.2 alpha, so the pointer sphere is
        /// mostly transparent.
        /// </summary>
        private DiffuseMaterial _PointerMaterial = new DiffuseMaterial();

        public DiffuseMaterial PointerMaterial
        {
            get => _PointerMaterial;
            protected set => SetProperty(ref _PointerMaterial, value);
        }


        /// <summary>
        /// While Hidden, mouse moves do not force a render, so pending hover events wait for a
        /// render caused by something else.
        /// </summary>
        private Visibility _PointerVisibility = Visibility.Hidden;

        public Visibility PointerVisibility
        {
            get => _PointerVisibility;
            protected set => SetProperty(ref _PointerVisibility, value);
        }


        /// <summary>
        /// When false, auto-fit requests are still consumed on render but move nothing.
        /// </summary>
        private bool _AutoCam = true;

        public bool AutoCam
        {
            get => _AutoCam;
            set => SetProperty(ref _AutoCam, value);
        }

        /// <summary>
        /// Overwritten on every render from the camera's up and look directions.
        /// </summary>
        private Vector3D _LightDirection = new Vector3D(0, -1, 0);

        public Vector3D LightDirection
        {
            get => _LightDirection;
            protected set => SetProperty(ref _LightDirection, value);
        }

        private Visibility _OrientationIndicatorVisibility = Visibility.Hidden;

        public Visibility OrientationIndicatorVisibility
        {
            get => _OrientationIndicatorVisibility;
            set => SetProperty(ref _OrientationIndicatorVisibility, value);
        }


        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        private DelegateCommand _CmdResetCamera;

        public DelegateCommand CmdResetCamera =>
            _CmdResetCamera ?? (_CmdResetCamera = new DelegateCommand(ExecCmdResetCamera));

        private HelixToolkit.Wpf.SharpDX.Viewport3DX _Viewport;

        public Viewport3DX TheHelixViewport
        {
            get => _Viewport;
            set
            {
                // Setting the same viewport again keeps it subscribed.
                if (_Viewport == value)
                {
                    return;
                }

                // Detach from the old viewport first so it no longer calls back into this view
                // model.
                if (_Viewport != null)
                {
                    _Viewport.MouseRightButtonUp -= this.OnViewportMouseRightButtonUp;
                    _Viewport.OnRendered -= OnViewportRendered;
                }

                // SetProperty raises the change notification, and OnPropertyChanged then sets the
                // rotation sensitivity on the new viewport.
                if (!SetProperty(ref _Viewport, value))
                {
                    return;
                }

                if (_Viewport != null)
                {
                    _Viewport.OnRendered += OnViewportRendered;
                    _Viewport.MouseRightButtonUp += this.OnViewportMouseRightButtonUp;
                }
            }
        }


        private ViewBoxModel3D _ViewBoxModel;

        public ViewBoxModel3D ViewBoxModel
        {
            get => _ViewBoxModel;
            set => SetProperty(ref _ViewBoxModel, value);
        }


        /// <summary>
        /// Set to 3 by each render and decremented by Tick, so Rendered fires on the next three
        /// ticks after a frame. A new render before they run resets the count to 3.
        /// </summary>
        protected int _PendingRenderedEvents;
        /// <summary>
        /// Raised on every right-button release over the viewport, whether or not the camera
        /// actually moved.
        /// </summary>
        private void OnViewportMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.CameraRotationPerformed?.Invoke();
        }

        /// <summary>
        /// Alias of TheHelixViewport.
        /// </summary>
        public Viewport3DX TheViewport => TheHelixViewport;

        private TextureModel _BackgroundTexture;

        public TextureModel BackgroundTexture
        {
            get => _BackgroundTexture;
            protected set => SetProperty(ref _BackgroundTexture, value);
        }

        private string _BackgroundTextureUri;

        public string BackgroundTextureUri
        {
            get => _BackgroundTextureUri;
            set
            {
                // Nothing is loaded when the URI is unchanged.
                if (!SetProperty(ref _BackgroundTextureUri, value))
                {
                    return;
                }

                // The value must be an absolute pack URI to an application resource. A null,
                // relative or missing one throws and is reported, leaving BackgroundTexture at its
                // previous value while the URI property already holds the new string.
                try
                {
                    Stream tStream = Application.GetResourceStream(new Uri(value))?.Stream;
                    ExceptionErrorHandling.Require(tStream, "tStream");
                    this.BackgroundTexture = new TextureModel(tStream);
                }
                catch (Exception E)
                {
                    ExceptionErrorHandling.DealMessageError(E);
                }    
            }
        }

        /// <summary>
        /// Must pair with OnUnloaded. The tick callback stays registered until then, and shortcuts
        /// are ignored while not loaded.
        /// </summary>
        public virtual void OnLoaded()
        {
            this._IsLoaded = true;
            TickProvider.Instance.Add(Tick, TickProvider.INTERVAL_16_MS);
        }

        public virtual void OnUnloaded()
        {
            TickProvider.Instance.Remove(Tick, TickProvider.INTERVAL_16_MS);
            this._IsLoaded = false;
        }

        /// <summary>
        /// Initial placement before any hit. UpdateVisiblePointer replaces it with a scale and a
        /// translation.
        /// </summary>
        private Transform3D _PointerTransform = new TranslateTransform3D(0, 0, 10);

        public Transform3D PointerTransform
        {
            get => _PointerTransform;
            set => SetProperty(ref _PointerTransform, value);
        }

        /// <summary>
        /// A unit-radius sphere built in the constructor and scaled to the event radius when
        /// placed.
        /// </summary>
        private MeshGeometry3D _PointerMesh;

        public MeshGeometry3D PointerMesh
        {
            get => _PointerMesh;
            protected set => SetProperty(ref _PointerMesh, value);
        }

        private SceneNodeGroupModel3D _TheScene = new SceneNodeGroupModel3D();

        public SceneNodeGroupModel3D TheScene
        {
            get => _TheScene;
            set
            {
                // The previous scene is captured before SetProperty so OnSceneChanged can move the
                // child-added subscription from it to the new one.
                SceneNodeGroupModel3D tFrom = _TheScene;
                if (!SetProperty(ref _TheScene, value))
                {
                    return;
                }

                OnSceneChanged(tFrom, value);
            }
        }

        private Canvas _TheCanvas;

        public Canvas TheCanvas
        {
            get => _TheCanvas;
            set => SetProperty(ref _TheCanvas, value);
        }

        public void OnPointerDown(object pSender, MouseButtonEventArgs pArgs)
        {
            // Only left-button presses are handled. Other buttons leave the event unhandled.
            if (pArgs.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }
            Pointer3DEventArgs ePointer = this.MouseEventToPointer3DEvent(pSender, pArgs, ePointer3DAction.PRESS);

            // A click on the view box only turns the camera. No PRESS is published, the pointer is
            // not marked held and the event stays unhandled, so the matching release is ignored
            // too.
            if(ChangeViewFromViewBox(ePointer))
            {
                return;
            }
            
            this._PointerHeld = true;
            // The starting mesh lets later MOVE events report whether the pointer left the mesh it
            // was pressed on. It is null when nothing was hit.
            this._PointerHeld_StartHitMesh = ePointer.HitData.HitTestResult?.Geometry as MeshGeometry3D;
            this._EventAggregator.GetEvent<Pointer3DEvent>().Publish(ePointer);
            this.UpdateVisiblePointer(ePointer);

            pArgs.Handled = true;
        }

        /// <summary>
        /// Returns true, and turns the camera, only when the hit node or one of its ancestors is
        /// the view box's scene node.
        /// </summary>
        protected bool ChangeViewFromViewBox(Pointer3DEventArgs args)
        {
            if (!args.HitSceneNode.TraverseUp().Any(p => p == ViewBoxModel.SceneNode))
            {
                return false;
            }
            // The up vector must not be parallel to the new look direction. For a top face with
            // normal (0,1,0), |Y| exceeds 0.9, so (0,0,-1) is used instead of (0,1,0).
            Vector3D camDirection = Math.Abs(args.SurfaceSample.Normal.Y) > 0.9f
                ? new Vector3D(0, 0, -1)
                : new Vector3D(0, 1, 0);

            // The camera looks along the clicked face's normal, with 500 passed as the animation
            // time.
            this.TheHelixViewport.ChangeDirection(args.SurfaceSample.Normal.ToVector3D(), camDirection, 500);
            return true;
        }

        public void OnPointerUp(object pSender, MouseButtonEventArgs pArgs)
        {
            // Releases without a recorded press, such as after a view-box click, publish nothing.
            if(!_PointerHeld)
            {
                return;
            }

            // Held state is cleared before publishing, so handlers of RELEASE see the pointer as
            // no longer held. The pointer sphere is not moved on release.
            this._PointerHeld = false;
            this._PointerHeld_StartHitMesh = null;

            Pointer3DEventArgs ePointer = this.MouseEventToPointer3DEvent(pSender, pArgs, ePointer3DAction.RELEASE);
            this._EventAggregator.GetEvent<Pointer3DEvent>().Publish(ePointer);
            pArgs.Handled = true;
        }

        protected bool _PointerHeld;

        protected MeshGeometry3D _PointerHeld_StartHitMesh;

        /// <summary>
        /// Only the latest move is kept. Moves that arrive between two renders overwrite each
        /// other, and only the last is hit-tested.
        /// </summary>
        protected MouseEventArgs _PendingMouseMove;

        protected object _PendingMouseMoveSender;

        public void OnPointerMove(object sender, MouseEventArgs pArgs)
        {
            // Hit-testing is deferred to OnViewportRendered rather than done for each mouse event.
            _PendingMouseMove = pArgs;
            _PendingMouseMoveSender = sender;
            if (PointerVisibility == Visibility.Visible)
            {
                this._Viewport.InvalidateRender();
            }
        }

        protected Pointer3DEventArgs MouseEventToPointer3DEvent(object pSender, MouseEventArgs pArgs, ePointer3DAction pAction)
        {
            // Uses the position relative to the viewport and keeps only the first hit, or null
            // when nothing is hit.
            Point tMousePosition = pArgs.GetPosition(this.TheHelixViewport);
            HitTestResult tHit = TheHelixViewport.FindHits(tMousePosition).FirstOrDefault();


            var tSingle = new MouseMove3DEventArgs(pSender, tHit, tMousePosition, this.TheHelixViewport, pArgs);
            return new Pointer3DEventArgs(pAction, tSingle, this);
        }

        protected void UpdateVisiblePointer(Pointer3DEventArgs pEventArgs)
        {
            if (pEventArgs.HitData.HitTestResult != null)
            {
                // Scaling before translating gives the unit sphere the event's radius, centered on
                // the hit point. For example, radius 0.5 and hit (1,2,3) give a sphere of radius
                // 0.5 around (1,2,3). With no hit, the sphere stays where it was.
                this.PointerTransform = new ScaleTransform3D(pEventArgs.Radius, pEventArgs.Radius, pEventArgs.Radius)
                                  .AppendTransform(new TranslateTransform3D(
                                      pEventArgs.HitData.HitTestResult.PointHit.ToVector3D()));
            }

            this.TheHelixViewport.InvalidateRender();
        }

        protected bool _IsLoaded;

        private bool _OrthographicProjection = false;
        public bool OrthographicProjection
        {
            get => _OrthographicProjection;
            // The change callback swaps in a new camera of the matching kind. The old camera's
            // position and direction are not carried over.
            set => SetProperty(ref _OrthographicProjection, value, OnOrthographicProjectionChanged);
        }

        protected IEventAggregator _EventAggregator;

        /// <summary>
        /// The fitted box's half-extents around its center are divided by this before zooming. The
        /// default of 2 frames a box half the size of the content, so the content appears larger.
        /// </summary>
        private float _AutoOperationZoomFactor = 2;

        public float AutoOperationZoomFactor
        {
            get => _AutoOperationZoomFactor;
            set => SetProperty(ref _AutoOperationZoomFactor, value);
        }

        protected HitTestResult _LastHitTestResult;
        public ViewportViewModel(
            IRegionManager regionManager,
            IViewportService viewportResourcesService,
            IEventAggregator eventAggregator)
        {
            // Order matters here. OnSceneChanged hooks the initial scene and queues a non-forced
            // fit, then the following forced request raises it to forced. With no viewport yet,
            // the request waits for the first render.
            this.TheEffectsManager = viewportResourcesService.EffectsManagerDefault;
            this._EventAggregator = eventAggregator;
            this._EventAggregator.GetEvent<ShortcutEvent>().Subscribe(OnShortcut);
            this.MaterialDefault = viewportResourcesService.Material_PhongVertexColors;
            this.PointerMaterial.DiffuseColor = new SharpDX.Color4(0, 1, 0, 0.2f);

            MeshBuilder tBuilder = new MeshBuilder(true, false, false);
            // Radius 1 at the origin with 32 by 32 divisions, so UpdateVisiblePointer can scale it
            // directly to a radius.
            tBuilder.AddSphere(SharpDX.Vector3.Zero, 1, 32, 32);
            this.PointerMesh = tBuilder.ToMeshGeometry3D();
            this.OnSceneChanged(null, TheScene);

            this.OperateCameraAutoRequest(true);
        }

        public bool PointerVisible
        {
            set => this.PointerVisibility = value ? Visibility.Visible : Visibility.Hidden;
        }

        public bool AxesKnown
        {
            set
            {
                // Requires TheHelixViewport to be set. True shows the orientation indicator and
                // selects turntable rotation; false hides it and selects turnball.
                this.OrientationIndicatorVisibility = value ? Visibility.Visible : Visibility.Hidden;
                this.TheHelixViewport.CameraRotationMode =
                    value ? CameraRotationMode.Turntable : CameraRotationMode.Turnball;
            }
        }

        public event Action CameraRotationPerformed;
        public event Action Rendered;

        private void Tick(object sender, EventArgs e)
        {
            // After one render the count goes from 3 to 0 over three ticks, raising Rendered three
            // times.
            if (_PendingRenderedEvents > 0)
            {
                _PendingRenderedEvents--;
                Rendered?.Invoke();
            }
        }

        private void OnShortcut(eShortcut obj)
        {
            // The aggregator subscription lasts as long as the view model, so this flag keeps
            // unloaded views from moving their cameras.
            if (!_IsLoaded)
            {
                return;
            }

            if (obj == eShortcut.RESET_VIEW)
            {
                this.OperateCameraAutoRequest(true);
            }
        }

        private void OnSceneChildAdded(object sender, HelixToolkit.SharpDX.Core.Model.Scene.GroupNodeBase.OnChildNodeChangedArgs e)
        {
            // Non-forced: the camera only moves if the scene bounds lie completely outside the
            // current view frustum. The arguments are unused, so callers may pass null.
            this.OperateCameraAutoRequest(false);
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "MeshDefault")
            {
                // A new default mesh always refits the camera.
                OperateCameraAutoRequest(true);
            }
            if (e.PropertyName == "TheHelixViewport" && TheHelixViewport != null)
            {
                // Applied each time a viewport is assigned, since the setting belongs to the
                // viewport instance.
                this.TheHelixViewport.RotationSensitivity = 0.33;
            }
            base.OnPropertyChanged(e);
        }

        private void OnOrthographicProjectionChanged()
        {
            if (this.OrthographicProjection)
            {
                this.TheCamera = new OrthographicCamera();
                return;
            }

            this.TheCamera = new PerspectiveCamera();
        }

        private void OnSceneChanged(SceneNodeGroupModel3D pFrom, SceneNodeGroupModel3D pTo)
        {
            // The constructor calls this with null as the old scene. Attaching to a new scene also
            // queues a non-forced fit immediately.
            if (pFrom != null)
            {
                pFrom.GroupNode.ChildNodeAdded -= this.OnSceneChildAdded;
            }
            if (pTo != null)
            {
                pTo.GroupNode.ChildNodeAdded += this.OnSceneChildAdded;
                this.OnSceneChildAdded(this, null);
            }
        }

        private void ExecCmdResetCamera()
        {
            this.OperateCameraAutoRequest(true);
        }

        protected async void OperateCameraAuto(bool force=true)
        {
            // Skips when auto camera is off or the viewport is missing or not yet loaded. The
            // request that triggered the call is still discarded by OnViewportRendered.
            if (!this.AutoCam)
            {
                return;
            }

            if (this.TheViewport == null)
            {
                return;
            }

            if (!this.TheViewport.IsLoaded)
            {
                return;
            }

            // Async void: the caller resumes here, and the bounds are measured only after the 100
            // ms delay.
            await Task.Delay(100);



            // Scene bounds are preferred. The default mesh's bounds are used only when the scene
            // has none, and with neither the camera is left as it is.
            BoundingBox? tBoundUnexplodedObject =
                this.TheScene.GroupNode.TotalBoundingBox(true);

            if (!tBoundUnexplodedObject.HasValue)
            {
                tBoundUnexplodedObject = this.MeshDefault?.Bound;
            }

            if (!tBoundUnexplodedObject.HasValue)
            {
                return;
            }

            BoundingBox tBound = tBoundUnexplodedObject.Value;

            // A non-forced fit does nothing while any part of the bounds intersects the current
            // frustum.
            if (!force)
            {
                BoundingFrustum tFrustum = this.TheViewport.RenderContext.BoundingFrustum;
                if (BoundingFrustumExtensions.Intersects(ref tFrustum, ref tBound))
                {
                    return;
                }
            }

            BoundingBox tBbox = tBound;
            var tMiddle = tBbox.Center;

            // Example with factor 2: box (0,0,0)-(10,4,2) has center (5,2,1) and becomes
            // (2.5,1,0.5)-(7.5,3,1.5), size (5,2,1).
            tBbox.Minimum -= tMiddle;
            tBbox.Maximum -= tMiddle;

            tBbox.Minimum /= this.AutoOperationZoomFactor;
            tBbox.Maximum /= this.AutoOperationZoomFactor;

            tBbox.Minimum += tMiddle;
            tBbox.Maximum += tMiddle;

            // Zero animation time applies the fit at once.
            this.TheHelixViewport.ZoomExtents(new Rect3D(tBbox.Minimum.ToPoint3D(),
                tBbox.Size.ToSize3D()), animationTime: 0);

            if (this.TheCamera is OrthographicCamera tCameraO)
            {
                // A negative near plane keeps geometry behind the orthographic camera's position
                // from being clipped.
                tCameraO.NearPlaneDistance = -1000;

            }
            if (this.TheCamera is PerspectiveCamera tCameraP)
            {
                // Fixed perspective clip range, so content farther than 300 units from the camera
                // is clipped.
                tCameraP.NearPlaneDistance = 0.1;
                tCameraP.FarPlaneDistance = 300;
            }
        }

        /// <summary>
        /// Pending fit request: null for none, 0 for non-forced, 1 for forced.
        /// </summary>
        protected int? _OperateCameraAutoRequest;

        protected void OperateCameraAutoRequest(bool force=true)
        {
            // Requests merge by maximum, so a later non-forced request never downgrades a forced
            // one before the next render.
            var tRequest = force ? 1 : 0;
            if (!_OperateCameraAutoRequest.HasValue)
            {
                this._OperateCameraAutoRequest = tRequest;
            }
            else
            {
                this._OperateCameraAutoRequest = Math.Max(_OperateCameraAutoRequest.Value, tRequest);
            }
            this.TheViewport?.InvalidateRender();
        }

        private void OnViewportRendered(object sender, EventArgs e)
        {
            // OperateCameraAuto returns at a guard or its first await, so the request is cleared
            // right after the call starts. Requests made during the delay are queued for a later
            // render.
            if (_OperateCameraAutoRequest.HasValue)
            {
                OperateCameraAuto(this._OperateCameraAutoRequest == 1);
                _OperateCameraAutoRequest = null;
            }
            if (_PendingMouseMove != null)
            {
                var pointerArgs = MouseEventToPointer3DEvent(_PendingMouseMoveSender, _PendingMouseMove, _PointerHeld ? ePointer3DAction.MOVE : ePointer3DAction.HOVER);
                if(_PointerHeld)
                {
                    // While held, MOVE events report whether the pointer is over a different mesh
                    // than at the press, including moving off all meshes.
                    pointerArgs.HitMeshChanged = pointerArgs.HitData.HitTestResult?.Geometry != _PointerHeld_StartHitMesh;
                }

                this._EventAggregator.GetEvent<Pointer3DEvent>().Publish(pointerArgs);

                this.UpdateVisiblePointer(pointerArgs);
                _PendingMouseMove = null;
            }


            var up = TheCamera.UpDirection;
            up.Normalize();
            var look = TheCamera.LookDirection;
            look.Normalize();
            // The light points mostly along the view and slightly against the up direction. For
            // example, up (0,1,0) and look (0,0,-1) give (0,-0.2,-0.8), which is not normalized.
            LightDirection = -up * 0.2f + look * 0.8f;
            // Restarts the Rendered countdown for Tick.
            _PendingRenderedEvents = 3;
        }
    }
}
