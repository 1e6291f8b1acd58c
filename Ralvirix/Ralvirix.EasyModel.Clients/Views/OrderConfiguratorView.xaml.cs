/*
 * Code-behind of the order configurator view: it loads its XAML and reports every width change to
 * its view model.
 */
using System.Windows.Controls;
using Ralvirix.EasyModel.Clients.ViewModels;
using Ralvirix.Environment.WpfExtensions;

namespace Ralvirix.EasyModel.Clients.Views
{
    public partial class OrderConfiguratorView : UserControl
    {
        public OrderConfiguratorView()
        {
            InitializeComponent();
            // The new width is in device-independent units.
            SizeChanged += (s, e) => this.ViewModel<OrderConfiguratorViewModel>().CmdContentSizeChanged.Execute(e.NewSize.Width);
        }
    }
}
