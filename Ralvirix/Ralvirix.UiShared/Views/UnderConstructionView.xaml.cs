using System.Windows;
using System.Windows.Controls;



namespace Ralvirix.UiShared.Views
{
  /// <summary>
  /// Interaction logic for UnderConstructionView.xaml
  /// </summary>
  public partial class UnderConstructionView : UserControl
  {
    public UnderConstructionView()
    {
      // Builds the content declared in the XAML. Nothing else happens here.
      InitializeComponent();
    }
  }
}
