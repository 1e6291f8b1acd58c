/*
 * Code-behind of the order list view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace Ralvirix.EasyModel.Clients.Views
{
    public partial class OrderListView : UserControl
    {
        public OrderListView()
        {
            InitializeComponent();
        }
    }
}
