using System;
using System.Globalization;
using ValtaVik.Enums;
using Xamarin.Forms;

namespace ValtaVik.Views.Converters
{
    /// <summary>
    /// One-way converter that gives the image of a valuation row's action, e.g. the trash can for
    /// Delete.
    /// </summary>
    public class ValuationActionToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            switch ((ValuationActionEnum)value)
            {
                case ValuationActionEnum.Delete:
                    return ImageSource.FromFile("Trashcan.png");
                default:
                    return null;
            }
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
