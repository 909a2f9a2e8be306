/*
 * Maps a bound bool to a double: true gives Double.NaN, which WPF sizing treats as automatic, and
 * false gives 0.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace WindowsUI
{
    [ValueConversion(typeof(Boolean), typeof(Double))]
    class BoolToDoubleValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            return ((bool)value) ? Double.NaN : 0 ;
        }
        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // Any nonzero value converts back to true, NaN included, since NaN never equals 0.
            return ((double)value == 0) ? false : true;
        }
    }
}
