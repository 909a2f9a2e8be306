using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
namespace WindowsUI
{
    /*Adorner that draws the insertion line for drag and drop operations between ListView controls*/
    public class FeedBackSeperator : Adorner
    {
        /*
         * Overrides rendering actions of the adorner
         */
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            ListView baseListView = AdornedElement as ListView;
            ScrollViewer constrolScrollViewer = FMUtils.FindVisualChild<ScrollViewer>(baseListView);
            // Starts at the insertion point and runs the ListView's full width to the right.
            double width = currentPoint.X + baseListView.ActualWidth;
            if (constrolScrollViewer != null && (Visibility.Visible == constrolScrollViewer.ComputedVerticalScrollBarVisibility))
            {
                // Searches from the ListView, so this takes the first ScrollBar found, which is
                // assumed to be the vertical one.
                ScrollBar verticalScrollBar = FMUtils.FindVisualChild<ScrollBar>(baseListView);
                if (verticalScrollBar != null)
                {
                    width = width - verticalScrollBar.Width;
                }
            }
            Point endPoint = new Point(width, currentPoint.Y);
            Pen pen = new Pen(SystemColors.WindowTextBrush, 1.5);
            drawingContext.DrawLine(pen, currentPoint, endPoint);
        }
        /*Spcifies the index of the item to be inserted*/
        public int rowIndex
        {
            get;
            set;
        }
        /*Spcifies the current position in the target ListView where the item will be inserted*/
        public Point currentPoint
        {
            get;
            set;
        }
        public FeedBackSeperator(UIElement element) : base(element) 
        {
            // Keeps the line from catching mouse input during the drag over the ListView.
            this.IsHitTestVisible = false;
            // -1 means no insertion row has been chosen yet.
            rowIndex = -1;
        }
    }
}
