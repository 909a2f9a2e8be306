/*
 * Shrinks a bound width by a fixed 12-unit padding, clamped at zero, and adds the padding back
 * when converting back.
 */
using System;
using System.Windows.Data;

namespace WindowsUI
{
    [ValueConversion(typeof(double), typeof(double))]
    public class ClientSizeValueConverter : IValueConverter
    {
        public const double ContentPresenterPadding = 12.0;

        public object Convert(Object value, Type targetType, Object parameter,
                              System.Globalization.CultureInfo culture)
        {
            double actualWidth = (double)value;
            // Example: 100 becomes 88, while 8 becomes 0 rather than -4.
            return Math.Max(0, actualWidth - ContentPresenterPadding);
        }
        
        public object ConvertBack(Object value, Type targetType, Object parameter,
                                  System.Globalization.CultureInfo culture)
        {
            return (double)value + ContentPresenterPadding;
        }
    }
}
