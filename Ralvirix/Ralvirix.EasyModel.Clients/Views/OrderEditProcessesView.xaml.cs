/*
 * Code-behind of the order edit processes view: it tells its view model when the edit region has
 * loaded and when the tab container's width changes.
 */
using System.Windows.Controls;
using Ralvirix.EasyModel.Clients.ViewModels;
using Ralvirix.Environment.WpfExtensions;

namespace Ralvirix.EasyModel.Clients.Views
{
    public partial class OrderEditProcessesView : UserControl
    {
        public OrderEditProcessesView()
        {
            InitializeComponent();
            // EditRegion and ProcessTabs are named elements of the XAML, so they exist only after
            // InitializeComponent and the handlers must be attached here.
            EditRegion.Loaded += (s, e) => this.ViewModel<OrderEditProcessesViewModel>().CmdEditRegionLoaded.Execute();
            ProcessTabs.SizeChanged += (s, e) => this.ViewModel<OrderEditProcessesViewModel>().CmdTabContainerSizeChanged.Execute(e.NewSize.Width);
        }
    }
}
