/*
 * Maps a bool binding value to Visibility.Visible when true and Visibility.Hidden when false, and
 * maps back again, reporting cast failures through ExceptionErrorHandling.DealMessageError.
 */
using at2.DotNet;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Ralvirix.UiShared.Converters
{
    public class BooleanVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-bool value makes the cast throw. After the error is reported, Visible
            // is returned instead.
            try
            {
                return ((bool)value) == true ? Visibility.Visible : Visibility.Hidden;
            }
            catch (Exception E)
            {
                ExceptionErrorHandling.DealMessageError(E);
            }
            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Any Visibility other than Visible, Collapsed included, becomes false. A
                // non-Visibility value is reported and also yields false.
                return ((Visibility)value) == Visibility.Visible;
            }
            catch (Exception E)
            {
                ExceptionErrorHandling.DealMessageError(E);
            }
            return false;
        }
    }
}
