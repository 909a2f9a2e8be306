using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows;

namespace WindowsUI.CustomFunctions
{
    /// <summary>
    /// Draws drop feedback over a ListView: a marker line at an insertion point, or a tinted box
    /// over a folder. Each setter changes the mode and invalidates, so OnRender repaints.
    /// </summary>
    public class ListViewInsertionAdorner : Adorner
    {
        private Point mP;
        private Rect mR;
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
            // OnRender draws nothing for None; the last point and box are kept but ignored.
            mFeedbackType = FeedbackType.None;
            this.InvalidateVisual();
        }

        public void DrawFeedback(Point p)
        {
            mP = p;
            mFeedbackType = FeedbackType.InsertionPosition;
            this.InvalidateVisual();
        }

        public void DrawFolderFeedback(Rect r)
        {
            mR = r;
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
                    // The scrollbar visibility is fixed when the adorner is built, so the line
                    // stops before the scrollbar only if it was visible then.
                    if (mScrollBarVisibility == Visibility.Visible) width -= SystemParameters.VerticalScrollBarWidth;
                    double d = 3.0;
                    // Strict bounds: with a height of 200, Y of 0 or 200 draws nothing.
                    if (mP.Y < lv.ActualHeight && mP.Y > 0)
                    {
                        dc.DrawEllipse(Brushes.Blue, new Pen(Brushes.Blue, 1.0), new Point(mP.X, mP.Y), d, d);
                        dc.DrawLine(new Pen(Brushes.Blue, 1.0), new Point(mP.X, mP.Y), new Point(width, mP.Y));
                    }
                    break;
                case FeedbackType.Folder:
                    // Alpha 127 of 255 gives about half-opaque blue.
                    var semiTransparentBrush = new SolidColorBrush(Color.FromArgb(127, 0, 0, 255));
                    // Only a box lying wholly inside the list's height is drawn.
                    if (mR.Y + mR.Height < lv.ActualHeight && mR.Y > 0)
                    {
                        dc.DrawRectangle(semiTransparentBrush, null, mR);
                    }
                    break;
                default:
                    break;
            }
        }
    }
}
