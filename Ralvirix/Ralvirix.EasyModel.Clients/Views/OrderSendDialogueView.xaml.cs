/*
 * Code-behind of the order send dialog; it only loads its XAML.
 */
using System.Windows.Controls;

namespace Ralvirix.EasyModel.Clients.Views
{
    public partial class OrderSendDialogueView : UserControl
    {
        public OrderSendDialogueView()
        {
            InitializeComponent();
        }
    }
}
