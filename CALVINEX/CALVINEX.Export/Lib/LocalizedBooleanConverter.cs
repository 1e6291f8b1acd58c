/*
 * Converts booleans to and from the localized yes and no words, for example for display in a
 * property grid. Text is parsed by matching the localized yes word, and bool values are written
 * out as yes or no. When the yes word is empty, both directions fall back to the standard
 * BooleanConverter.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace CALVINEX.Export.Lib
{
    [SuppressMessage("ReSharper", "LocalizableElement")]
    public class LocalizedBooleanConverter : BooleanConverter
    {
        private readonly string _falseValue;
        private readonly string _trueValue;

        public LocalizedBooleanConverter()
        {
            // Both words are read once, when the object is built, so a later change of resource
            // culture does not affect an existing instance.
            _trueValue = Localization.Resources.X3DExportAppearance_Yes;
            _falseValue = Localization.Resources.X3DExportAppearance_No;
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var text = value as string;
            if (text is not null && !string.IsNullOrEmpty(_trueValue))
            {
                // Any other text gives false, so "No" and "maybe" both convert to false. The match
                // ignores case under the current culture.
                return string.Equals(text, _trueValue, StringComparison.CurrentCultureIgnoreCase);
            }

            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is bool && !string.IsNullOrEmpty(_trueValue))
                return (bool)value
                    ? _trueValue
                    : _falseValue;

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
