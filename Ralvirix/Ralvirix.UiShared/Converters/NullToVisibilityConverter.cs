/*
 * Shows an element (Visible) when the bound value is non-null and hides it (Hidden, not Collapsed)
 * when it is null, with Invert swapping the two. It converts one way only.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Ralvirix.UiShared.Converters
{
    public class NullToVisibilityConverter : IValueConverter
    {
        public bool Invert { get; set; }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Example: with Invert true, a null value gives Visible and any object gives Hidden.
            Visibility VisibilityNotNull = this.Invert ? Visibility.Hidden : Visibility.Visible;
            Visibility VisibilityNull = this.Invert ? Visibility.Visible : Visibility.Hidden;
            return value == null ? VisibilityNull : VisibilityNotNull;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
