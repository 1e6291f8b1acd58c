/*
 * Maps a tooth-spot modifier object to a brush by its runtime type, with brushes looked up in the
 * client's resource dictionary loaded by pack URI in the constructor.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

using Ralvirix.EasyModel.Models;

namespace Ralvirix.EasyModel.Clients.Converters
{
    public class ToothSpotModifierBrushConverter
        :
        IValueConverter
    {
        #region FIELDS:

        protected ResourceDictionary mDict = new ResourceDictionary();

        #endregion

        #region CONSTRUCTORS & INITIALIZERS:

        public ToothSpotModifierBrushConverter()
        {
            mDict.Source = new Uri(@"pack://application:,,,/Ralvirix.EasyModel.Clients;component/Assets/Resources.xaml");
        }

        #endregion

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The type checks run in this order and the first match wins. Null and any other type
            // fall through to the ModifierNoBrush resource.
            if (value is Stump)
                return mDict["ModifierStumpBrush"];

            if (value is Neighbouring)
                return mDict["ModifierNeighbouringBrush"];

            if (value is Implant)
                return mDict["ModifierImplantBrush"];

            return mDict["ModifierNoBrush"];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
