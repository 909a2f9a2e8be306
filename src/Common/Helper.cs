using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WindowsUI.Common
{
    /// <summary>
    /// Visual and logical tree searches, DPI and text measuring for the windows.
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// The element itself or its nearest visual ancestor of type T, or null.
        /// </summary>
        public static T FindVisualAncestor<T>(DependencyObject element) where T : DependencyObject
        {
            return element as T ?? FMUtils.FindVisualParent<T>(element);
        }

        /// <summary>
        /// The first visual descendant of type T, depth first, or null.
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            return FMUtils.FindVisualChild<T>(parent);
        }

        /// <summary>
        /// The menu item under the menu, at any depth, whose Tag is the given string, or null.
        /// </summary>
        public static MenuItem FindMenuItemByTag(ItemsControl menu, string tag)
        {
            foreach (object item in menu.Items)
            {
                MenuItem menuItem = item as MenuItem;
                if (menuItem == null)
                    continue;
                if (tag.Equals(menuItem.Tag as string))
                    return menuItem;
                MenuItem found = FindMenuItemByTag(menuItem, tag);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// Every control under the element in the visual tree.
        /// </summary>
        public static List<Control> AllChildren(DependencyObject parent)
        {
            return new List<Control>(FMUtils.FindVisualChildren<Control>(parent));
        }

        /// <summary>
        /// Turns a point in screen pixels into the device independent units of the window.
        /// </summary>
        public static Point AdjustForDPI(Point point, Window window)
        {
            PresentationSource source = window == null ? null : PresentationSource.FromVisual(window);
            if (source == null || source.CompositionTarget == null)
                return point;
            return source.CompositionTarget.TransformFromDevice.Transform(point);
        }

        /// <summary>
        /// The width of the text in the given font and size.
        /// </summary>
        public static double Measure(string text, string fontFamily, double size, TextFormattingMode mode)
        {
            FormattedText formatted = new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface(fontFamily), size, Brushes.Black, null, mode, 1.0);
            return formatted.WidthIncludingTrailingWhitespace;
        }
    }
}
