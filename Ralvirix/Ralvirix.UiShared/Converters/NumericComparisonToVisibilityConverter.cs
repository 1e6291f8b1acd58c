/*
 * Extends the numeric comparison converter to yield Visibility: Visible when the comparison holds
 * and Hidden otherwise, or the reverse when Invert is set.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows;

namespace Ralvirix.UiShared.Converters
{
    public class NumericComparisonToVisibilityConverter : NumericComparisonToBoolConverter
    {
        public bool Invert { get; set; }
        public override object Convert(object value, Type targetType,
                                       object parameter, CultureInfo culture)
        {
            Visibility VisibilityHaveComparison = this.Invert ? Visibility.Hidden : Visibility.Visible;
            Visibility VisibilityNoComparison = this.Invert ? Visibility.Visible : Visibility.Hidden;

            // The base always returns a boxed bool, so this cast holds. Null or non-numeric values
            // count as a failed comparison.
            if ((bool)base.Convert(value, targetType, parameter, culture))
            {
                return VisibilityHaveComparison;
            }
            else
            {
                return VisibilityNoComparison;
            }
        }
    }
}
