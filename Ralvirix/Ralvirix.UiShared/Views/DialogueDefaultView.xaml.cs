using System.Windows;
using System.Windows.Controls;

namespace Ralvirix.UiShared.Views
{
  /// <summary>
  /// Interaction logic for DialogueDefaultView.xaml
  /// </summary>
  public partial class DialogueDefaultView : UserControl
  {
    public DialogueDefaultView()
    {
      // Builds the content declared in the XAML. Nothing else happens here.
      InitializeComponent();
    }
  }
}
