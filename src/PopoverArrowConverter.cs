using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace WindowsUI
{
    /// <summary>
    /// Places a popover's arrow. The popover sets ArrowDirection (PopoverDirection bits) and
    /// ArrowHeadOffset (the distance of the arrow head along its edge). An arrow element binds
    /// with its side (a PopoverDirection name) as the parameter and gets Visible when the arrow
    /// points that way; bound to a Thickness it gets the margin that moves the head to the offset.
    /// </summary>
    public class PopoverArrowConverter : IValueConverter
    {
        public int ArrowDirection { get; set; }

        public double ArrowHeadOffset { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (targetType == typeof(Thickness))
            {
                bool vertical = (ArrowDirection & (int)(PopoverDirection.kPopoverArrowUp | PopoverDirection.kPopoverArrowDown)) != 0;
                return vertical ? new Thickness(ArrowHeadOffset, 0, 0, 0) : new Thickness(0, ArrowHeadOffset, 0, 0);
            }
            PopoverDirection side = (PopoverDirection)Enum.Parse(typeof(PopoverDirection), parameter.ToString());
            return (ArrowDirection & (int)side) != 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
