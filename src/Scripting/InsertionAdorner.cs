/*
 * Draws drag-and-drop feedback over a list box: either a blue dot with a horizontal line marking
 * an insertion position, or a half-transparent blue rectangle over a folder target. Callers choose
 * the mode with DrawFeedback, DrawFolderFeedback or ClearFeedback. Each of these stores its
 * geometry and invalidates the visual, so OnRender paints whichever mode was set last.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace WindowsUI.Scripting
{
    public class InsertionAdorner : Adorner
    {
        enum FeedbackType { None, InsertionPosition, Folder };

        Point mInsertionPoint;
        Rect mFolderRect;
        FeedbackType mFeedbackType = FeedbackType.None;
        UIElement mAadornedElement = null;
        /// <summary>
        /// Fixed at construction. OnRender uses it to decide whether the insertion line must stop
        /// short of a vertical scroll bar.
        /// </summary>
        Visibility mScrollBarVisibility = Visibility.Hidden;

        public InsertionAdorner(UIElement adornedElement, Visibility scrollbarVisibility)
            : base(adornedElement)
        {
            mAadornedElement = adornedElement;
            mScrollBarVisibility = scrollbarVisibility;
            // With hit testing off, mouse and drag events pass through the adorner to the adorned
            // element underneath.
            IsHitTestVisible = false;
        }

        public void ClearFeedback()
        {
            mFeedbackType = FeedbackType.None;
            InvalidateVisual();
        }

        public void DrawFeedback(Point p)
        // draw insertion position
        // feedback type
        {
            mInsertionPoint = p;
            mFeedbackType = FeedbackType.InsertionPosition;
            InvalidateVisual();
        }

        public void DrawFolderFeedback(Rect r)
        // draw folder highlight
        // feedback type
        {
            mFolderRect = r;
            mFeedbackType = FeedbackType.Folder;
            InvalidateVisual();
        }

        protected override void OnRender(System.Windows.Media.DrawingContext dc)
        {
            base.OnRender(dc);
            switch (mFeedbackType)
            {
                case FeedbackType.InsertionPosition:
                    // The line runs from the insertion point to the list box's right edge. For
                    // example, an ActualWidth of 300 with a visible scroll bar 17 wide ends the
                    // line at x = 283.
                    double width = (mAadornedElement as ListBox).ActualWidth;
                    if (mScrollBarVisibility == Visibility.Visible)
                    {
                        width -= SystemParameters.VerticalScrollBarWidth;
                    }
                    double midW = 3;
                    dc.DrawEllipse(Brushes.Blue, new Pen(Brushes.Blue, 1), new Point(mInsertionPoint.X, mInsertionPoint.Y), midW, midW);
                    dc.DrawLine(new Pen(Brushes.Blue, 1), new Point(mInsertionPoint.X, mInsertionPoint.Y), new Point(width, mInsertionPoint.Y));
                    break;

                case FeedbackType.Folder:
                    // Alpha 0x7F is about half opacity, so the folder row stays readable under the
                    // blue wash.
                    SolidColorBrush brush = new SolidColorBrush(Color.FromArgb(0x7F, 0x0, 0x0, 0xFF));
                    dc.DrawRectangle(brush, null, mFolderRect);
                    break;
            }
        }
    }
}
