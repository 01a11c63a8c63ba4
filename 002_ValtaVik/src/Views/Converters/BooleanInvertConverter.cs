using System;
using System.Globalization;
using Xamarin.Forms;

namespace ValtaVik.Views.Converters
{
    /// <summary>
    /// Two-way binding converter that gives the negation of the bound bool, both ways.
    /// </summary>
    public class BooleanInvertConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }
    }
}
