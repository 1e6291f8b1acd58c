/*
 * Code-behind of the login dialog; it only loads its XAML.
 */
using System.Windows.Controls;

namespace Ralvirix.EasyModel.Clients.Views
{
    public partial class LoginDialogueView : UserControl
    {
        public LoginDialogueView()
        {
            InitializeComponent();
        }
    }
}
