/*
 * Code-behind for a 3D viewport control that hands its Helix viewport, canvas and view box to the
 * ViewportViewModel returned by ViewModel<ViewportViewModel>(). It also forwards pointer, load and
 * unload events to that view model. Four dependency properties let XAML bind the title, background
 * texture, default mesh and scene. Three of them push each new value into the view model through
 * static change callbacks. After each mouse-up, the model's up direction is realigned with the
 * camera. InitializeComponent must run first in the constructor, because the named elements are
 * only assigned there.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Media3D;
using HelixToolkit.SharpDX.Core;
using HelixToolkit.Wpf.SharpDX;
using Ralvirix.Environment.HelixExtensions;
using Ralvirix.Environment.WpfExtensions;
using Ralvirix.UiShared.ViewModels;
using MeshGeometry3D = HelixToolkit.SharpDX.Core.MeshGeometry3D;



namespace Ralvirix.UiShared.Views
{
  /// <summary>
  /// Interaction logic for ViewportView.xaml
  /// </summary>
  public partial class ViewportView : UserControl
  {
    /// <summary>
    /// Title is stored only on the control and has no change callback, so the view model is never
    /// told about it.
    /// </summary>
    public static readonly DependencyProperty TitleProperty
      = DependencyProperty.Register("Title", typeof(string), typeof(ViewportView), new PropertyMetadata(""));

    public static readonly DependencyProperty BackgroundTextureUriProperty
      = DependencyProperty.Register("BackgroundTextureUri", typeof(string)
                                  , typeof(ViewportView)
                                  , new PropertyMetadata("", OnBackgroundTextureUriChanged));
    public static readonly DependencyProperty MeshDefaultDpProperty
      = DependencyProperty.Register("MeshDefaultDp", typeof(MeshGeometry3D)
                                  , typeof(ViewportView)
                                  , new PropertyMetadata(null, OnMeshDefaultDpChanged)); 
    public static readonly DependencyProperty TheSceneDpProperty
      = DependencyProperty.Register("TheSceneDp", typeof(SceneNodeGroupModel3D)
                                  , typeof(ViewportView)
                                  , new PropertyMetadata(null, OnTheSceneDpChanged));


    public ViewportView()
    {
      InitializeComponent();

      try
      {
        // Loads the view box texture from the application's resources through a pack URI. If
        // loading throws, the exception is swallowed and ViewBoxTexture is left unassigned.
        var sriImage = Application.GetResourceStream ( ResourceAccess.PackUri ( "Assets/Images/ViewBoxTexture.png" ) );

        MyViewBox.ViewBoxTexture
          = sriImage.Stream;
      }
      catch (System.Exception)
      {
      }

      // set viewport into viewmodel.
      this.ViewModel<ViewportViewModel>()
          .TheHelixViewport = TheHelixViewport;

      // pointer input of the viewport goes to the view model.
      TheHelixViewport.MouseDown += this.ViewModel<ViewportViewModel>().OnPointerDown;
      TheHelixViewport.MouseUp += this.ViewModel<ViewportViewModel>().OnPointerUp;
      TheHelixViewport.MouseMove += this.ViewModel<ViewportViewModel>().OnPointerMove;

      // set canvas into viewmodel.
      this.ViewModel<ViewportViewModel>()
          .TheCanvas = TheCanvas;
      
      // set ViewBox into viewmodel.
      this.ViewModel<ViewportViewModel>()
          .ViewBoxModel = MyViewBox;

      // In WPF, Loaded and Unloaded can fire more than once for the same control, for example when
      // it is moved in the visual tree. So the view model's OnLoaded and OnUnloaded may be called
      // repeatedly.
      this.Loaded += OnLoaded;
      this.Unloaded += OnUnloaded;
      this.MouseUp += OnMouseUp;
    }

    void OnMouseUp ( object sender, MouseButtonEventArgs e )
    {
      // A negative camera up Y is treated as upside down, and the model up becomes (0,-1,0);
      // otherwise it becomes (0,1,0). For example, a camera up of (0,-0.2,1) gives (0,-1,0). Zero
      // counts as upright.
      var upsideDown = this.TheHelixViewport.Camera.UpDirection.Y < 0;
      TheHelixViewport.ModelUpDirection = new Vector3D(0, upsideDown ? -1 : 1, 0);
    }

    void OnUnloaded ( object sender, RoutedEventArgs e )
      => this.ViewModel<ViewportViewModel>()
             .OnUnloaded();

    void OnLoaded ( object sender, RoutedEventArgs e )
      => this.ViewModel<ViewportViewModel>()
             .OnLoaded();

    /// <summary>
    /// Callers get the viewport through the view model itself, the same object that receives the
    /// forwarded pointer events.
    /// </summary>
    public IViewportAccess Access
      => this.ViewModel<ViewportViewModel>();

    public string Title
    {
      get => (string) GetValue(TitleProperty);
      set => SetValue(TitleProperty, value);
    }

    public string BackgroundTextureUri
    {
      get => (string) GetValue(BackgroundTextureUriProperty);
      set => SetValue(BackgroundTextureUriProperty, value);
    }

    public MeshGeometry3D MeshDefaultDp
    {
      get => (MeshGeometry3D) GetValue(MeshDefaultDpProperty);
      set => SetValue(MeshDefaultDpProperty, value);
    }

    public SceneNodeGroupModel3D TheSceneDp
    {
      get => (SceneNodeGroupModel3D) GetValue(TheSceneDpProperty);
      set => SetValue(TheSceneDpProperty, value);
    }

    /// <summary>
    /// The "as" cast turns a null or wrongly typed new value into null before it reaches the view
    /// model. The same applies to the two callbacks below.
    /// </summary>
    static void OnBackgroundTextureUriChanged ( DependencyObject d
                                              , DependencyPropertyChangedEventArgs e )
      => d.ViewModel<ViewportViewModel>()
          .BackgroundTextureUri = e.NewValue as string;

    static void OnMeshDefaultDpChanged ( DependencyObject d
                                       , DependencyPropertyChangedEventArgs e )
      => d.ViewModel<ViewportViewModel>()
          .MeshDefault = e.NewValue as MeshGeometry3D;

    static void OnTheSceneDpChanged ( DependencyObject d
                                    , DependencyPropertyChangedEventArgs e )
      => d.ViewModel<ViewportViewModel>()
          .TheScene = e.NewValue as SceneNodeGroupModel3D;
  }
}
