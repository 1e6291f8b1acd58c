using System;
using System.Globalization;
using System.Windows.Data;

using at2.DotNet;

using Ralvirix.EasyModel.Models;

namespace Ralvirix.EasyModel.Clients.Converters
{
    class ToothSpotModifierDisplayTextConverter
        :
        IValueConverter
    {
        /// <summary>
        /// Removable modifiers get a localized hint appended. A value of the wrong type fails the
        /// cast and is reported, and the binding is then left unchanged; null shows empty text.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                ToothSpotModifierBase tsm = (ToothSpotModifierBase)value;

                if (tsm is RemovableBase)
                    return tsm.Name + " (" + Localization.Strings.Catalogue_ToothSpotModifier_RemovableHint + ")";
                else
                    return tsm?.Name ?? "";
            }
            catch (Exception ex)
            {
                ExceptionErrorHandling.DealMessageError(ex);
            }

            return Binding.DoNothing;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
