/*
 * Xamarin.Forms binding converter that hands back the negation of a boolean, so a true source
 * value binds as false and vice versa.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace MyApp.Helpers
{
    public class InverseBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The unboxing cast throws when value is null or not a bool.
            var val = !(bool)value;
            return val;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
