using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;

namespace WindowsUI.FieldPicker
{
	/// <summary>
	/// Draws the drop insertion line across a ListView while rows are dragged.
	/// </summary>
	public class ListViewInsertionAdorner : Adorner
	{
		public ListViewInsertionAdorner(System.Windows.UIElement element) : base(element)
		{
			// Not hit-testable, so drag and drop events still reach the list underneath.
			IsHitTestVisible = false;
			rowIndex = -1;
		}

		public Point currentPoint { get; set; }

		public int rowIndex { get; set; }

		protected override void OnRender(System.Windows.Media.DrawingContext drawingContext)
		{
			base.OnRender(drawingContext);

			ListView adornedElement = AdornedElement as ListView;
			// AdornedElement is assumed to be a ListView; anything else makes adornedElement null.
			ScrollViewer scrollViewer = FMUtils.FindVisualChild<ScrollViewer>(adornedElement);

			// Draw a 1 beyond the right side of the ListView most cases 
			double xpos = currentPoint.X + adornedElement.ActualWidth;

			// except when we have a scrollbar. In those cases change the X position to sit flush against the scrollbar  
			if (scrollViewer != null && scrollViewer.ComputedVerticalScrollBarVisibility == System.Windows.Visibility.Visible)
			{
				// get a ref to the ScrollBar control which will be one of the children 
				ScrollBar scrollBar = FMUtils.FindVisualChild<ScrollBar>(adornedElement);

				if (scrollBar != null)
				{
					// Pulls the line end back by the scrollbar width so it stops flush against the
					// visible vertical scrollbar.
					xpos -= scrollBar.Width;
				}
			}

			Point endPoint = new Point(xpos, currentPoint.Y);
			Pen pen = new Pen(System.Windows.SystemColors.WindowTextBrush, 1.5);
			drawingContext.DrawLine(pen, currentPoint, endPoint);
		}
	}
}
