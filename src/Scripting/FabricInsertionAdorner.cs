/*
 * Draws drag-and-drop feedback over a list box, either a blue dot with a horizontal line where a
 * dragged item would be inserted, or a half-transparent blue rectangle over a folder. Each of the
 * two Draw methods stores its geometry, records which kind to show and requests a re-render, so
 * OnRender draws only the kind chosen last.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace WindowsUI.Scripting
{
	public class FabricInsertionAdorner : Adorner
	{
		/// <summary>
		/// Selects what OnRender draws; the default None draws nothing until a Draw method is
		/// called.
		/// </summary>
		private enum FabricDragFeedbackType
		{
			None,
			InsertionPosition,
			Folder
		}

		private Point mInsertionPoint;
		private Rect mFolderRect;
		private FabricInsertionAdorner.FabricDragFeedbackType mFeedbackType;
		private UIElement mAadornedElement;
		private Visibility mScrollBarVisibility;

		public FabricInsertionAdorner(UIElement adornedElement, Visibility scrollbarVisibility) : base(adornedElement)
		{
			mAadornedElement = adornedElement;
			mScrollBarVisibility = scrollbarVisibility;
			// With hit testing off, mouse input passes through the overlay to the list underneath
			// during the drag.
			IsHitTestVisible = false;
		}

		public void DrawFeedback(Point p)
		{
			this.mInsertionPoint = p;
			this.mFeedbackType = FabricInsertionAdorner.FabricDragFeedbackType.InsertionPosition;
			base.InvalidateVisual();
		}

		public void DrawFolderFeedback(Rect r)
		{
			this.mFolderRect = r;
			this.mFeedbackType = FabricInsertionAdorner.FabricDragFeedbackType.Folder;
			base.InvalidateVisual();
		}

		protected override void OnRender(DrawingContext dc)
		{
			base.OnRender(dc);
			switch (mFeedbackType)
			{
				case  FabricDragFeedbackType.InsertionPosition:
					{
						// The adorned element must be a ListBox, otherwise this cast throws when
						// rendering.
						ListBox element = (ListBox)this.mAadornedElement;
						double width = element.ActualWidth;
						// This uses the visibility given at construction. For a 300-wide list with
						// a 17-wide scroll bar, the line ends at x = 283.
						if (this.mScrollBarVisibility == Visibility.Visible)
						{
							width -= SystemParameters.VerticalScrollBarWidth;
						}
						double dotRadius = 3.0;
						Pen pen = new Pen(Brushes.Blue, 1.0);
						dc.DrawEllipse(Brushes.Blue, pen, new Point(this.mInsertionPoint.X, this.mInsertionPoint.Y), dotRadius, dotRadius);
						dc.DrawLine(new Pen(Brushes.Blue, 1.0), new Point(this.mInsertionPoint.X, this.mInsertionPoint.Y), new Point(width, this.mInsertionPoint.Y));
					}
					break;
				case FabricDragFeedbackType.Folder:
					{
						// Alpha 127 is about half opacity, so the folder row beneath stays
						// visible.
						SolidColorBrush brush = new System.Windows.Media.SolidColorBrush(Color.FromArgb(127, 0, 0, 255));
						dc.DrawRectangle(brush, null, this.mFolderRect);
					}
					break;
			}
		}
	}
}
