/*
 * Turns a numeric binding value into a bool by comparing it, as a double, with ComparisonNumber,
 * using the operator that ComparisonType selects. It is also a MarkupExtension whose ProvideValue
 * returns itself, so it can be written inline in XAML with its properties set there. Values that
 * are null or are not one of the listed numeric types give false, and conversion back is not
 * supported.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Markup;

namespace Ralvirix.UiShared.Converters
{
    public class NumericComparisonToBoolConverter : MarkupExtension, IValueConverter
    {
        public NumericComparisonType ComparisonType { get; set; }
        public double ComparisonNumber { get; set; }

        /// <summary>
        /// Only these exact runtime types are accepted. bool, char, strings and enums are absent,
        /// so they never compare true.
        /// </summary>
        private HashSet<Type> _numericTypes = new HashSet<Type>()
        {
            typeof(decimal),typeof(byte),typeof(sbyte),
            typeof(short),typeof(ushort),typeof(int),
            typeof(uint),typeof(long),typeof(ulong),
            typeof(float),typeof(double)
        };

        public virtual object Convert(object value, Type targetType,
                                      object parameter, CultureInfo culture)
        {
            if (value != null && isNumericType(value.GetType()))
            {
                // Every accepted type, decimal and the 64-bit integers included, is widened to
                // double before comparing. For example, with IsGreaterThan and ComparisonNumber 0,
                // an int 3 becomes 3.0 and yields true.
                var compareToValue = System.Convert.ToDouble(value);

                switch (this.ComparisonType)
                {
                    case NumericComparisonType.IsEqualTo:
                        return compareToValue == this.ComparisonNumber;
                    case NumericComparisonType.IsNotEqualTo:
                        return compareToValue != this.ComparisonNumber;
                    case NumericComparisonType.IsGreaterThan:
                        return compareToValue > this.ComparisonNumber;
                    case NumericComparisonType.IsLessThan:
                        return compareToValue < this.ComparisonNumber;
                    case NumericComparisonType.IsGreaterThanOrEqual:
                        return compareToValue >= this.ComparisonNumber;
                    case NumericComparisonType.IsLessThanOrEqual:
                        return compareToValue <= this.ComparisonNumber;
                }
            }

            // Reached for values that are not accepted and for a ComparisonType that matches none
            // of the cases.
            return false;
        }

        public virtual object ConvertBack(object value, Type targetType, 
                                          object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }


        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        /// <summary>
        /// Falls back to unwrapping Nullable&lt;T&gt;. For int?, the underlying int is checked
        /// recursively, and other object types return false.
        /// </summary>
        private bool isNumericType(Type type)
        {
            if (type == null) { return false; }

            bool typeIsNumeric = this._numericTypes.Contains(type);

            if (!typeIsNumeric)
            {
                return (Type.GetTypeCode(type) == TypeCode.Object && 
                        type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>) && 
                        this.isNumericType(Nullable.GetUnderlyingType(type)));
            }

            return typeIsNumeric;
        }
    }
}
