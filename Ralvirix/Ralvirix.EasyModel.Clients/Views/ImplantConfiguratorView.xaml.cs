/*
 * Code-behind of the implant configurator dialog; it only loads its XAML.
 */
using System.Windows.Controls;

namespace Ralvirix.EasyModel.Clients.Views
{
    public partial class ImplantConfiguratorView : UserControl
    {
        public ImplantConfiguratorView()
        {
            InitializeComponent();
        }
    }
}
