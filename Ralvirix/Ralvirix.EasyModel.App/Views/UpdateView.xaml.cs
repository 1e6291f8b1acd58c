using System.Windows;
using System.Windows.Controls;

namespace Ralvirix.Views
{
    /// <summary>
    /// Interaction logic for UpdateView.xaml
    /// </summary>
    public partial class UpdateView : UserControl
    {
        /// <summary>
        /// Builds the update view from its XAML; progress binds to the view model.
        /// </summary>
        public UpdateView()
        {
            InitializeComponent();
        }
    }
}
