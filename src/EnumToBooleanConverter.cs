/*
 * Binding converter that turns a bound value into true when it equals the ConverterParameter, and
 * turns true back into that parameter.
 */
namespace WindowsUI
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Globalization;

    public class EnumToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value.Equals(parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A false value returns Binding.DoNothing, so clearing one control leaves the source
            // value unchanged.
            return value.Equals(true) ? parameter : Binding.DoNothing;
        }
    }
}
