/*
 * Makes enums show in property grids and lists as localized texts. Each value's text is looked up
 * under the enum type's name, an underscore and the value, and parsing reverses this by comparing
 * an input with every value's text. Anything it cannot match falls back to the plain EnumConverter
 * behaviour.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using SolidLib.Core.UI;

namespace EnumConversion
{
    /// <summary>
    /// Shows each enum value by the text stored under "EnumTypeName_Value" and reads those texts back.
    /// </summary>
    public class LocalizedEnumConverter : EnumConverter
    {
        public LocalizedEnumConverter(Type type) : base(type)
        {
        }

        /// <summary>
        /// E.g. ExportProperties.Mapped looks up "ExportProperties_Mapped"; a missing key comes
        /// back as the key itself.
        /// </summary>
        private string Text(object value) => LangSys.Str(EnumType.Name + "_" + value);

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // Only values of exactly this enum type use the text; anything else goes to the base
            // converter.
            if (destinationType == typeof(string) && value != null && value.GetType() == EnumType)
                return Text(value);

            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // Exact comparison against each value's text; if two values share a text, the first in
            // declaration order wins.
            var match = Enum.GetValues(EnumType).Cast<object>().FirstOrDefault(v => Equals(Text(v), value));
            // Falls back to the base converter's parsing of value names.
            return match ?? base.ConvertFrom(context, culture, value);
        }
    }
}
