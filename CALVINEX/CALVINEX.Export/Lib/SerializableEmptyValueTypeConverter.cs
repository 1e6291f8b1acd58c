/*
 * Keeps property-grid entries expandable while blocking conversion from and to text. String is
 * refused as both source and target type. A PropertyMappingCollection or TessellationOptions value
 * converted to string gives an empty string instead of its type name.
 */
using System;
using System.ComponentModel;
using CALVINEX.Export.TypeLib;

namespace CALVINEX.Export.Lib
{
    public class SerializableEmptyValueTypeConverter : ExpandableObjectConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType != typeof(string) && base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType != typeof(string) && base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, global::System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            // The types must match exactly, so subclasses of these two types still go to the base
            // conversion.
            if (destinationType == typeof(string) && (value?.GetType() == typeof(PropertyMappingCollection) || value?.GetType() == typeof(TessellationOptions)))
            {
                return string.Empty;
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
