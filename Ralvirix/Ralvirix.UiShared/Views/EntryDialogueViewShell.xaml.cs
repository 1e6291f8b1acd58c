using System.Windows;
using System.Windows.Controls;

namespace Ralvirix.UiShared.Views
{
  /// <summary>
  /// Interaction logic for EntryDialogueViewShell.xaml
  /// </summary>
  public partial class EntryDialogueViewShell : UserControl
  {
    public EntryDialogueViewShell()
    {
      // Builds the content declared in the XAML. Nothing else happens here.
      InitializeComponent();
    }
  }
}
