using System.Windows;
using System.Windows.Controls;

namespace Ralvirix.Views
{
    /// <summary>
    /// Interaction logic for SplashView.xaml
    /// </summary>
    public partial class SplashView : UserControl
    {
        /// <summary>
        /// Builds the splash view from its XAML; closing is timed by the view model.
        /// </summary>
        public SplashView()
        {
            InitializeComponent();
        }
    }
}
