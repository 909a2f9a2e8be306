/*
 * Marks script step positions as thin horizontal ticks on a scroll bar track. DrawIndices supplies
 * the script and step indices, SetColor the tick colour and SetOverlappingRect a screen-space area
 * the ticks must keep out of. SetColor only stores the colour, so it shows at the next render.
 * Each tick sits at its step's share of the script's step count, scaled to the track height.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;

namespace WindowsUI.Scripting
{
    public class ScrollBarAdorner : Adorner
    {
        private Script mScript;
        private short[] mIndices;

        private Color mColor;

        /// <summary>
        /// Held in screen coordinates; Rect.Empty means there is no area to avoid.
        /// </summary>
        private Rect mOverlappingRect = Rect.Empty;

        private Track mAdornedElement;

        public ScrollBarAdorner(Track adornedElement) : base(adornedElement)
        {
            mAdornedElement = adornedElement;
            IsHitTestVisible = false;
        }

        public void SetColor(Color color)
        {
            this.mColor = color;
        }

        public void SetOverlappingRect(Rect r)
        {
            this.mOverlappingRect = r;
            base.InvalidateVisual();
        }

        public void DrawIndices(Script script, short[] indices)
        {
            this.mScript = script;
            this.mIndices = indices;
            base.InvalidateVisual();
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            // Nothing is drawn until DrawIndices has supplied a script.
            if (mScript != null)
            {
                SolidColorBrush brush = new System.Windows.Media.SolidColorBrush(this.mColor);
                short stepCount = mScript.GetStepCount();
                short[] indices = this.mIndices;
                for (int i = 0; i < indices.Length; i++)
                {
                    short stepIndex = indices[i];
                    // For step 25 of 100 on a 400-high track, the fraction is 0.25 and y is 100.
                    // The tick is 1 unit tall at the floored y and inset 2 on each side.
                    double fraction = ((double)stepIndex) / stepCount;
                    double y = fraction * mAdornedElement.ActualHeight;
                    Rect r = new Rect(2.0, System.Math.Floor(y), mAdornedElement.ActualWidth - 4.0, 1.0);
                    bool drawTick = true;
                    if (!mOverlappingRect.IsEmpty)
                    {
                        // Adding the adorner's screen origin puts the tick in the same coordinates
                        // as the overlapping rect.
                        Point p = PointToScreen(new Point());
                        Rect screenRect = r;
                        screenRect.X += p.X;
                        screenRect.Y += p.Y;
                        if (screenRect.IntersectsWith(mOverlappingRect))
                        {
                            // When the rect reaches past the tick's right end, the tick is hidden.
                            // Otherwise the tick is trimmed to start where the rect ends, so a
                            // tick spanning 10 to 30 next to a rect ending at 18 keeps 18 to 30.
                            if (mOverlappingRect.Right >= screenRect.Right)
                            {
                                drawTick = false;
                            }
                            else
                            {
                                double offsetX = mOverlappingRect.Right - screenRect.Left;
                                r.X += offsetX;
                                r.Width -= offsetX;
                            }
                        }
                    }
                    if (drawTick)
                    {
                        dc.DrawRectangle(brush, null, r);
                    }
                }
            }
        }
    }
}
