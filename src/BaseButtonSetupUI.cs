/*
 * Provides the shared base for button setup windows: a grid-drawing items control, a glyph holder,
 * and a HUD window that sizes itself from registered panels and routes closing through an optional
 * HUD context. Derived windows register panels with AddPanel, record the starting total in
 * mCurrentHeight, and later call UpdateWindowHeight after toggling panel visibility, so the window
 * grows or shrinks by the change. Escape and CloseWindow ask the HUD context to close. DidClose
 * closes the window at most once and disconnects the context. Calc validation blocks closing
 * through the same context and later releases it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

namespace WindowsUI
{
    /// <summary>
    /// Items control whose background is a white fill ruled with light grey lines every
    /// kGlyphBoxSize units, forming square cells behind the items.
    /// </summary>
    public class GlyphItemsControl : ItemsControl
    {
        /// <summary>
        /// Side of one grid cell in device-independent units; both the vertical and the horizontal
        /// lines step by this amount.
        /// </summary>
        public const double kGlyphBoxSize = 28;

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            
            // The whole render area is filled first so the grid lines lie on white.
            dc.DrawRectangle(Brushes.White, null, new Rect(RenderSize));
            Pen pen = new Pen(new SolidColorBrush(Color.FromRgb(0xe6, 0xe6, 0xe6)), 1);

            // Lines start at 0 and stop before ActualWidth: a width of 100 gives lines at 0, 28,
            // 56 and 84, and the far edge itself never gets a line.
            for (double x = 0; x < ActualWidth; x += kGlyphBoxSize)
            {
                dc.DrawLine(pen, new Point(x, 0), new Point(x, ActualHeight));
            }
            for (double y = 0; y < ActualHeight; y += kGlyphBoxSize)
            {
                dc.DrawLine(pen, new Point(0, y), new Point(ActualWidth, y));
            }       
        }
    }

    /// <summary>
    /// Pairs glyph bytes with a section and index; the array reference is kept as passed, not
    /// copied.
    /// </summary>
    public class GlyphWrapper
    {
        private byte[] mData;
        private int mSection;
        private int mIndex;

        public GlyphWrapper(byte[] data, int section, int index)
        {
            mData = data;
            mSection = section;
            mIndex = index;
        }

        public byte[] GlyphData
        {
            get { return mData; }
        }

        public int[] GlyphIndexPath
        {
            // A new two-element array {section, index} is built on every read, so a caller
            // changing it does not affect the wrapper.
            get { return new int[] { mSection, mIndex }; }
        }
    }

    public class BaseButtonSetupUI : FMHUDWindow, IManagedHUDNotificationSubject
    {
        /// <summary>
        /// Registered panels with the extra spacing each adds when visible, in registration order;
        /// read by GetContentHeight.
        /// </summary>
        protected List<Tuple<UserControl, double>> panelList = new List<Tuple<UserControl, double>>();

        /// <summary>
        /// Content height last applied to the window; UpdateWindowHeight adjusts by the difference
        /// from it, so derived constructors set it once from GetContentHeight.
        /// </summary>
        protected double mCurrentHeight;

        /// <summary>
        /// Starts true and is set false only in DidClose; it lets Close run once and turns
        /// CloseWindow into a no-op afterwards.
        /// </summary>
        private bool mAllowCloseAction;

        private IManagedHUDContext mHUDContext;
        public IManagedHUDContext HUDContext {
            get { return mHUDContext; }
            set { mHUDContext = value; }
        }

        protected System.Windows.Forms.Timer closeTimer = new System.Windows.Forms.Timer();
        public BaseButtonSetupUI(int nID, IManagedHUDContext contextHUD, IModelessBase model = null) :
               base(nID, model)
        {
            mAllowCloseAction = true;
            mHUDContext = contextHUD;

            // Handled in the preview phase, so Escape is seen before focused controls such as text
            // boxes get it.
            PreviewKeyDown += new KeyEventHandler(CloseOnEscape);
        }

        #region IManagedHUDNotificationSubject Members

        virtual public void WillClose()
        {
            
        }

        virtual public void DidClose()
        {
            if (mAllowCloseAction)
            {
                // Cleared before Close so a second DidClose, including one triggered during Close,
                // skips closing.
                mAllowCloseAction = false;
                Close();
            }

            if (mHUDContext != null)
                mHUDContext.Disconnect();
        }

        virtual public bool CanClose()
        {
            // With no HUD context the window may always close; otherwise the context decides.
            return (mHUDContext == null) || mHUDContext.CanClose();
        }

        virtual public IntPtr GetHandler()
        {
            // Handle is IntPtr.Zero until the native window has been created.
            var parent = new WindowInteropHelper(this);
            return parent.Handle;
        }
        #endregion

        protected void AddPanel(UserControl panel, double buffer)
        {
            panelList.Add(new Tuple<UserControl,double> (panel, buffer));
        }

		/// <summary>
		/// Sums visible panels' heights plus their buffers; Hidden and Collapsed panels count as
		/// zero. Example: a visible panel of Height 40 with buffer 0 and one with no Height
		/// measuring 60 with buffer 5 give 40 + 60 + 5 = 105.
		/// </summary>
		protected double GetContentHeight()
		{
			double childHeight = 0;
		
            foreach (Tuple<UserControl,double> panel in panelList)
            {
                if (panel.Item1.Visibility == Visibility.Visible)
                {
                    // A panel without an explicit Height counts with the height its content asks for.
                    double height = panel.Item1.Height;
                    if (double.IsNaN(height))
                    {
                        // Infinite bounds let the panel report its full natural height rather than
                        // one clipped to the window.
                        panel.Item1.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                        height = panel.Item1.DesiredSize.Height;
                    }
                    childHeight += height + panel.Item2;
                }
            }
			
			return childHeight;
		}
		
		protected void UpdateWindowHeight()
		{
		    double newHeight = GetContentHeight();
			
			// Only the difference is applied, so window chrome and fixed content stay counted.
			// Example: Height 300, mCurrentHeight 105 and new content 65 give 300 + (65 - 105) =
			// 260; an unset Height (NaN) starts from ActualHeight.
			Height = (double.IsNaN(Height) ? ActualHeight : Height) + (newHeight - mCurrentHeight);
            
			// Without storing the new total, the next call would apply the same change again.
			mCurrentHeight = newHeight;
		}

        /// <summary>
        /// Does not close the window itself; it asks the HUD context to close, and does nothing
        /// without a context or once DidClose has run.
        /// </summary>
        public override void CloseWindow(object sender, EventArgs e)
        {
            if (mAllowCloseAction)
            {
                if (mHUDContext != null)
                    mHUDContext.Close();
            }
        }

        #region Window initiated close actions

        protected void CloseOnEscape(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // The override ignores sender and arguments, so nulls are enough; Handled stops
                // the key going further.
                CloseWindow(null, null);
                e.Handled = true;
            }
        }

        #endregion
        
        /// <summary>
        /// Blocks closing through the HUD context while a calc is validated; OnCalcDidValidate
        /// releases it.
        /// </summary>
        protected override void OnCalcWillValidate()
        {
            if (mHUDContext != null)
                mHUDContext.PreventCloseWindow();
        }

        protected override void OnCalcDidValidate()
        {
            if (mHUDContext != null)
                mHUDContext.AllowCloseWindow();
        }

    }
}
