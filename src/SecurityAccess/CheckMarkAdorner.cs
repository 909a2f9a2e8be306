namespace WindowsUI.SecurityAccess
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Media;

    /// <summary>
    /// Draws a check mark at the left edge of a TreeViewItem, marking the security principal that
    /// was selected before the selector opened.
    /// </summary>
    public class CheckMarkAdorner : Adorner
    {
        private const double kSize = 10;

        public CheckMarkAdorner(TreeViewItem adornedElement) : base(adornedElement)
        {
            this.IsHitTestVisible = false;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Centered on the first row, the item's own header, even when the item is taller.
            double rowHeight = System.Math.Min(this.AdornedElement.RenderSize.Height, 20);
            double top = (rowHeight - kSize) / 2;
            double left = 4;

            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext context = geometry.Open())
            {
                context.BeginFigure(new Point(left, top + kSize * 0.55), false, false);
                context.LineTo(new Point(left + kSize * 0.4, top + kSize), true, false);
                context.LineTo(new Point(left + kSize, top), true, false);
            }
            geometry.Freeze();

            Pen pen = new Pen(SystemColors.ControlTextBrush, 2);
            drawingContext.DrawGeometry(null, pen, geometry);
        }
    }
}
