/*
 * Draws drag-and-drop feedback over a ListView: either a blue dot and a horizontal line at an
 * insertion point, or a semi-transparent blue rectangle over a folder area. Each public call
 * stores its state and invalidates the adorner, so OnRender redraws and only the latest kind of
 * feedback shows. The adorned element has to be a ListView, because OnRender reads its size
 * through a cast.
 */
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows;

namespace WindowsUI.CustomFunctions
{
    public class ListViewInsertionAdorner : Adorner
    {
        private Point mInsertionPoint;
        private Rect mFolderRect;
        /// <summary>
        /// Starts as None, so nothing is drawn until DrawFeedback or DrawFolderFeedback is called.
        /// </summary>
        private FeedbackType mFeedbackType;
        private UIElement mAadornedElement;
        private Visibility mScrollBarVisibility;

        private enum FeedbackType
        {
            None,
            InsertionPosition,
            Folder
        }

        public ListViewInsertionAdorner(UIElement adornedElement, Visibility scrollbarVisibility) : base(adornedElement)
        {
            mAadornedElement = adornedElement;
            mScrollBarVisibility = scrollbarVisibility;
            // ignore input from the mouse
            this.IsHitTestVisible = false;
        }

        public void ClearFeedback()
        {
            mFeedbackType = FeedbackType.None;
            this.InvalidateVisual();
        }

        public void DrawFeedback(Point p)
        {
            mInsertionPoint = p;
            mFeedbackType = FeedbackType.InsertionPosition;
            this.InvalidateVisual();
        }

        public void DrawFolderFeedback(Rect r)
        {
            mFolderRect = r;
            mFeedbackType = FeedbackType.Folder;
            this.InvalidateVisual();
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            ListView lv = mAadornedElement as ListView;
            switch (mFeedbackType)
            {
                case FeedbackType.InsertionPosition:
                    double width = lv.ActualWidth;
                    // The scrollbar visibility is fixed at construction. With a ListView 300 wide
                    // and a 17-pixel scrollbar, the line ends at x = 283 instead of running under
                    // the scrollbar.
                    if (mScrollBarVisibility == Visibility.Visible) width -= SystemParameters.VerticalScrollBarWidth;
                    double d = 3.0;
                    // Points at exactly 0 or at the full height are treated as outside, so nothing
                    // is drawn for them.
                    if (mInsertionPoint.Y < lv.ActualHeight && mInsertionPoint.Y > 0)
                    {
                        dc.DrawEllipse(Brushes.Blue, new Pen(Brushes.Blue, 1.0), new Point(mInsertionPoint.X, mInsertionPoint.Y), d, d);
                        dc.DrawLine(new Pen(Brushes.Blue, 1.0), new Point(mInsertionPoint.X, mInsertionPoint.Y), new Point(width, mInsertionPoint.Y));
                    }
                    break;
                case FeedbackType.Folder:
                    // An alpha of 127 out of 255 makes the rectangle about half opaque, so the
                    // folder item stays visible beneath it.
                    var semiTransparentBrush = new SolidColorBrush(Color.FromArgb(127, 0, 0, 255));
                    // The rectangle is drawn only when it lies wholly inside the list's height; a
                    // partly scrolled-off folder gets no highlight.
                    if (mFolderRect.Y + mFolderRect.Height < lv.ActualHeight && mFolderRect.Y > 0)
                    {
                        dc.DrawRectangle(semiTransparentBrush, null, mFolderRect);
                    }
                    break;
                default:
                    break;
            }
        }
    }
}
