using System.Windows;

namespace Ralvirix.Views
{
    /// <summary>
    /// Interaction logic for ColorPaletteWindow.xaml
    /// </summary>
    public partial class ColorPaletteWindow : Window
    {
        /// <summary>
        /// Builds the window from its XAML; the palette data comes from the view model, not from
        /// here.
        /// </summary>
        public ColorPaletteWindow()
        {
            InitializeComponent();
        }
    }
}
