/*
 * Turns a bound int into a bool that is true when the int equals Comparant, flipped when Invert is
 * set. Only one-way conversion is supported.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ValtaVik.Views.Converters
{
    public class EqualsIntConverter : IValueConverter
    {
        public bool Invert { get; set; }

        public int Comparant { get; set; }

        /// <summary>
        /// The value must be a boxed int; null or any other type throws on the cast. parameter and
        /// culture are ignored.
        /// </summary>
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // Example: 
            // (8 == {i.e someEvent}) XOR (0)       ### Not inverted
            //OR
            // (8 == {i.e someEvent}) XOR (1)       ### Inverted
            return ((int)value == Comparant) ^ Invert;
        }

        /// <summary>
        /// Always throws, so a binding that writes back to its source fails.
        /// </summary>
        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
