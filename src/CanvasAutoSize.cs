using System;
using System.Windows;
using System.Windows.Controls;

namespace WindowsUI
{
    /// <summary>
    /// A Canvas that asks for the room its children take, so a window sized to its content grows
    /// with them.
    /// </summary>
    public class CanvasAutoSize : Canvas
    {
        protected override Size MeasureOverride(Size constraint)
        {
            base.MeasureOverride(constraint);
            double width = 0, height = 0;
            foreach (UIElement child in InternalChildren)
            {
                double left = GetLeft(child), top = GetTop(child);
                width = Math.Max(width, (double.IsNaN(left) ? 0 : left) + child.DesiredSize.Width);
                height = Math.Max(height, (double.IsNaN(top) ? 0 : top) + child.DesiredSize.Height);
            }
            return new Size(width, height);
        }
    }
}
