using System.Windows.Controls;



namespace Ralvirix.UiShared.Views
{
  /// <summary>
  /// Interaction logic for EmptyView.xaml
  /// </summary>
  public partial class EmptyView : UserControl
  {
    public EmptyView()
    {
      // Builds the content declared in the XAML. Nothing else happens here.
      InitializeComponent();
    }
  }
}
