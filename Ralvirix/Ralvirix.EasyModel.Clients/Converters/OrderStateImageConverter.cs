/*
 * Picks the icon for an order row from whether the order has been sent, using images from a shared
 * vector resource dictionary that the constructor loads.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Ralvirix.EasyModel.Clients.Converters
{
    public class OrderStateImageConverter
        :
        IMultiValueConverter
    {
        #region FIELDS:

        protected ResourceDictionary _ImageAccess;

        #endregion

        #region CONSTRUCTORS & INITIALIZERS:

        public OrderStateImageConverter()
        {
            _ImageAccess = new ResourceDictionary();
            _ImageAccess.Source = new Uri(@"/Ralvirix.UiShared;component/Assets/Vector/DrawingImages.xaml", UriKind.Relative);
        }

        #endregion

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Only the first bound value is read. A value of true picks the sent image; false,
            // null or a value that is not a bool picks the new image.
            bool? lvIsSent = values[0] as bool?;

            if (lvIsSent == true)
                return _ImageAccess["ImageOrderSent"];

            // This is either not sent
            // or currently being edited:
            return _ImageAccess["ImageOrderNew"];
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
