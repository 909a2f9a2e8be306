/*
 * Negates a bound bool in both directions, so a two-way binding can show and set the opposite of a
 * flag.
 */
using System;
using System.Windows.Data;

namespace WindowsUI
{
    [ValueConversion(typeof(bool), typeof(bool))]
    class InverseBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // The unboxing cast throws if the value is null or not a bool.
            return !((bool)value);
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            return !((bool)value);
        }
    }
}
