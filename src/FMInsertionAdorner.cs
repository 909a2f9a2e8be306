using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
namespace WindowsUI
{
    /// <summary>
    /// This is a simple custom adorner. Adorners enable you to draw visual content on top of any UIElement. 
    /// Here the adorner is used to draw an insertion line 
    /// at the top or bottom of the adorned element.
    /// </summary>
    internal class FMInsertionAdorner : Adorner
    {
        // Be sure to call the base class constructor.
        public FMInsertionAdorner(UIElement element, bool drawInsertionLineOnBottom)
            : base(element)
        {
            // Disable hit testing so you can 
            // click-through the adorner.
            this.IsHitTestVisible = false;

            // The line uses the system text colour so it stays visible under high-contrast themes.
            pen = new Pen(SystemColors.WindowTextBrush, 1.5);

            IsInsertionLineOnBottom = drawInsertionLineOnBottom;
        }
        /// <summary>
        /// Draws one horizontal line across the full width of the adorned element. It is at y = 0
        /// for a top insertion or y = RenderSize.Height for a bottom one. With a 200×30 element and
        /// bottom set, the line runs from (0,30) to (200,30).
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            Size adornedElementRenderSize = this.AdornedElement.RenderSize;
            double yPos = 0;
            if (IsInsertionLineOnBottom)
            {
                yPos = adornedElementRenderSize.Height;
            }
            Point startPoint = new Point(0, yPos);
            Point endPoint = new Point(adornedElementRenderSize.Width, yPos);
            drawingContext.DrawLine(pen, startPoint, endPoint);
        }
        public bool IsInsertionLineOnBottom { get; private set; }
        private Pen pen;
    }
}
