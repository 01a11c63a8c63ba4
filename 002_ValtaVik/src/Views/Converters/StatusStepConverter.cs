/*
 * Yields true when a bound Syncfusion StepStatus equals Comparant, for one-way bindings only.
 */
using Syncfusion.XForms.ProgressBar;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ValtaVik.Views.Converters
{
    public class StatusStepConverter : IValueConverter
    {
        public StepStatus Comparant { get; set; }

        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // The value must unbox to StepStatus; null throws here. The result is a boxed bool.
            return (StepStatus)value == Comparant;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
