/*
 * Code-behind of the home toolbar button, an IconButton whose content and look come from its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using Ralvirix.UiShared.Controls;

namespace Ralvirix.ToolBar
{
    /// <summary>
    /// Interaction logic for HomeButton.xaml
    /// </summary>
    public partial class HomeButton : IconButton
    {
        public HomeButton()
        {
            InitializeComponent();
        }
    }
}
