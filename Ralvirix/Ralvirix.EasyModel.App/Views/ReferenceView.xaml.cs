using System.Windows;
using System.Windows.Controls;

namespace Ralvirix.Views
{
    /// <summary>
    /// Interaction logic for ReferenceView.xaml
    /// </summary>
    public partial class ReferenceView : UserControl
    {
        /// <summary>
        /// Builds the view from its XAML; this code-behind holds no other logic.
        /// </summary>
        public ReferenceView()
        {
            InitializeComponent();
        }
    }
}
