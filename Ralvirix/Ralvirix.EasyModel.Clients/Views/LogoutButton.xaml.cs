/*
 * Code-behind of the logout button: it loads its XAML and runs its view model's loaded command
 * whenever the control is loaded.
 */
using System.Windows.Controls;
using Ralvirix.EasyModel.Clients.ViewModels;
using Ralvirix.Environment.WpfExtensions;

namespace Ralvirix.EasyModel.Clients.Views
{
    public partial class LogoutButton : UserControl
    {
        public LogoutButton()
        {
            InitializeComponent();
            // WPF can raise Loaded again when the control re-enters the visual tree, so the
            // command may run more than once.
            Loaded += (s, e) => this.ViewModel<LogoutButtonViewModel>().CmdLoaded.Execute();
        }
    }
}
