/*
 * Draws one-pixel frames over a data view, one for the active parameter and one for the parameter
 * under the mouse. Each Draw method picks a colour, replaces its stored frame and requests a
 * re-render, and each Clear method drops one frame. OnRender draws the active frame first and the
 * hover frame over it, so where both share a rectangle the hover colour shows.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace WindowsUI.Scripting
{
	public class TabbingAdorner : Adorner
	{
		/// <summary>
		/// A rectangle and colour pair that is never changed after construction; every draw request
		/// builds a new one.
		/// </summary>
		private class Feedback
		{
			private Rect mRect;
			private Color mColor;

			public Feedback(Rect rect, Color color)
			{
				mRect = rect;
				mColor = color;
			}

			public void Draw(DrawingContext dc)
			{
				var stroke = new Pen(new SolidColorBrush(mColor), 1);
				dc.DrawRectangle(null, stroke, mRect);
			}
		}

		private UIElement mAadornedElement;
		private Visibility mScrollBarVisibility;
		private Feedback mActiveParameter;
		private Feedback mHoverParameter;

		public TabbingAdorner(UIElement adornedElement, Visibility scrollbarVisibility) : base(adornedElement)
		{
			mAadornedElement = adornedElement;
			mScrollBarVisibility = scrollbarVisibility;
			IsHitTestVisible = false;
		}

		// Active 枠線を描画
		public void DrawActiveParameter(Rect r, bool useWarningColor)
		{
			Color color = Color.FromArgb(255, 51, 153, 255);
			if (useWarningColor) color = Color.FromArgb(255, 255, 0, 0); //エラーの時は赤字にする

			mActiveParameter = new Feedback(r, color);
			base.InvalidateVisual();
		}

		public void ClearFeedback()
		{
			// Only the active frame is cleared; the hover frame stays until ClearHoverFeedback.
			mActiveParameter = null;
			base.InvalidateVisual();
		}

		// Hover 枠線を描画
		public void DrawHoverParameter(Rect r, bool useWarningColor, bool isDisabled)
		{
			Color color = Color.FromArgb(255, 51, 153, 255);
			if (useWarningColor) color = Color.FromArgb(255, 255, 0, 0); //エラーの時は赤字にする
			// Grey is applied last, so a disabled parameter shows grey even when the warning flag
			// is also set.
			if (isDisabled) color = Color.FromArgb(255, 204, 204, 204); // 灰色

			mHoverParameter = new Feedback(r, color);
			base.InvalidateVisual();
		}

		public void ClearHoverFeedback()
		{
			mHoverParameter = null;
			base.InvalidateVisual();
		}

		protected override void OnRender(DrawingContext dc)
		{
			base.OnRender(dc);
			var guidelines = new GuidelineSet();
			guidelines.GuidelinesX.Add(500.5);
			guidelines.GuidelinesY.Add(500.5);
			// Pushed before drawing either frame, so both are drawn under these guidelines.
			dc.PushGuidelineSet(guidelines);
			// ADORNER の Z-INDEX は実際の DataView Line の Z-INDEX よりも高い
			// ゆえに, Rect を実際の Line の上に描画する
			if (mActiveParameter != null)
			{
				mActiveParameter.Draw(dc);
			}
			if (mHoverParameter != null)
			{
				mHoverParameter.Draw(dc);
			}
		}
	}
}
