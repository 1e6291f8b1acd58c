using System.Windows;
using System.Windows.Controls;

namespace Ralvirix.UiShared.Views
{
  /// <summary>
  /// Interaction logic for RalvirixLogoBigView.xaml
  /// </summary>
  public partial class RalvirixLogoBigView : UserControl
  {
    public RalvirixLogoBigView()
    {
      // Builds the content declared in the XAML. Nothing else happens here.
      InitializeComponent();
    }
  }
}
