/*
 * Hosts popover content in a window placed against an owner rectangle, with the arrow direction
 * and the close rules supplied by an IPopoverManagedModel; BasicPopoverManagedModel is a plain
 * model holding a content class name, an owner rectangle and an arrow direction. The FMPopover
 * constructor builds the content by passing the model to a content type's constructor, using
 * either the given type or the class name the model returns. Once the window has a presentation
 * source it is placed beside the owner rectangle, moved to another side if it would leave the
 * screen's working area, and placed again on every later size change. Enter, Escape or losing
 * activation close the window only when the model agrees through WillClosePopover, and the model
 * is told once the window has closed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Interop;
using WindowsUI.Common;

namespace WindowsUI
{
    public class BasicPopoverManagedModel : IPopoverManagedModel
    {
        protected string mContentClassName = string.Empty;
        protected Rect mOwnerRect = Rect.Empty;
        protected PopoverDirection mArrowDirection = PopoverDirection.kPopoverArrowUp;

        public BasicPopoverManagedModel(string contentClass, Rect ownerRect, PopoverDirection popoverHead)
        {
            mContentClassName = contentClass;
            mOwnerRect = ownerRect;
            mArrowDirection = popoverHead;
        }

        public void GetPopoverContentClassName(ref string className)
        {
            className = mContentClassName;
        }

        public PopoverDirection GetPopoverArrowDirection()
        {
            return mArrowDirection;
        }

        public void SetPopoverArrowDirection(PopoverDirection direction)
        {
            mArrowDirection = direction;
        }

        public void GetOwnerScreenRect(ref Rect rc)
        {
            // Leaves rc untouched when no owner rectangle was given, so the caller's own starting
            // value, such as FMPopover's Rect.Empty, stays in place.
            if (mOwnerRect != Rect.Empty)
            {
                rc = mOwnerRect;
            }
        }

        public virtual void DismissPopover(DependencyObject depObj)
        {
            Helper.FindVisualAncestor<Window>(depObj).Close();
        }

        /// <summary>
        /// Default close rules: Escape may close, Enter may not, and every close request is
        /// accepted whatever its close code.
        /// </summary>
        public virtual bool EscapeToClosePopover()
        {
            return true;
        }

        public virtual bool EnterToClosePopover()
        {
            return false;
        }

        public virtual bool WillClosePopover(int id)
        {
            return true;
        }

        public virtual void OnPopoverClosed()
        {
        }
    }

    /// <summary>
    /// Interaction logic for FMPopover.xaml
    /// </summary>
    public partial class FMPopover : FMWindow
    {
        private const int IDD_GENERIC_POPOVER = 0;

        public void SetOwnerScreenRect(Rect rc)
        {
            mOwnerScreenRect = rc;
        }

        private Type mContentTypeId = null;
        private IPopoverManagedModel mModel = null;
        /// <summary>
        /// Set while a close is pending or under way so that a deactivation does not schedule a
        /// second close; it is reset if the model refuses a mouse close.
        /// </summary>
        private bool mClosingWindow = false;
        private Rect mOwnerScreenRect = Rect.Empty;
        /// <summary>
        /// Stays false until OnSourceInitialized has placed the window, so size changes during
        /// startup do not reposition it.
        /// </summary>
        private bool mInitialized = false;

        /// <summary>
        /// Returns Rect.Empty on any failure, such as an element not yet connected to a
        /// presentation source. The position is in device pixels and the size is divided by the
        /// DPI factor, so it is in device pixels too; at 150% a 100x40 element reports 150x60.
        /// </summary>
        public static Rect GetAbsolutePlacement(FrameworkElement element, bool relativeToScreen = false)
        {
            try
            {
                double dpiFactor = DPIFactor(element);

                var absolutePos = element.PointToScreen(new Point(0, 0));
                if (relativeToScreen)
                {
                    return new Rect(absolutePos.X, absolutePos.Y, element.ActualWidth / dpiFactor, element.ActualHeight / dpiFactor);
                }

                // Without relativeToScreen the position is made relative to the main window's
                // origin; e.g. an element at screen (300, 200) in a main window at (100, 50) gives
                // (200, 150).
                var posMW = Application.Current.MainWindow.PointToScreen(new Point(0, 0));

                absolutePos = new Point(absolutePos.X - posMW.X, absolutePos.Y - posMW.Y);
                return new Rect(absolutePos.X, absolutePos.Y, element.ActualWidth / dpiFactor, element.ActualHeight / dpiFactor);
            }
            catch (Exception)
            {
                return Rect.Empty;
            }
        }

        // This function assumes both primary and other screen has the same scale.dpi
        // Cross reference detailed on https://stackoverflow.com/questions/3286175/how-do-i-convert-a-wpf-size-to-physical-pixels/16473036#16473036.
        static double DPIFactor(UIElement elmt)
        {
            double dpiFactor = 1.0;

            var presentationSource = PresentationSource.FromVisual(elmt);
            if (presentationSource != null)
            {
                // M11 is the horizontal device scale, so at 150% scaling it is 1.5 and the factor
                // is about 0.667; without a presentation source the factor stays 1.
                dpiFactor = 1 / presentationSource.CompositionTarget.TransformToDevice.M11;
            }
            return dpiFactor;
        }

        private string mContentClassName = string.Empty;
        private Boolean mCloseWhenDeactivated = true;

        /// <summary>
        /// For child class to override the default generic popover functionality.
        /// </summary>
        /// <param name="model">As data passed in from out side</param>
        /// <param name="contentType">The type of the content to host</param>
        /// <param name="ownerHandle">The owner handle</param>
        public FMPopover(IPopoverManagedModel model, Type contentType, IntPtr ownerHandle) : base(IDD_GENERIC_POPOVER)

        {
            InitializeComponent();
            this.DataContext = this;

            mContentTypeId = contentType;
            mModel = model;
            if (mModel != null)
            {
                mModel.GetOwnerScreenRect(ref mOwnerScreenRect);
            }

            UIElement content = null;

            if (mContentTypeId != null)
            {
                object[] args = { model };
                // The content type needs a public constructor taking the model as its only
                // argument; the as cast gives null when the created object is not a UIElement.
                content = Activator.CreateInstance(mContentTypeId, args) as UIElement;

            } else
            {
                // This is the case for dynamically create windows based on the type name.
                mModel.GetPopoverContentClassName(ref mContentClassName);
                if (mContentClassName != string.Empty)
                {
                    // Type.GetType returns null for a name it cannot resolve, which leaves content
                    // null and the dashboard's XAML children untouched.
                    mContentTypeId = Type.GetType(mContentClassName);
                    object[] args = { model };
                    if (mContentTypeId != null)
                    {
                        content = Activator.CreateInstance(mContentTypeId, args) as UIElement;
                    }
                }
            }

            if (content != null)
            {
                popoverDashboard.Children.Clear();
                popoverDashboard.Children.Add(content);
            }

            // Mark as owner window for correct display on top zorder.

            var hwndOwner = HwndSource.FromHwnd(ownerHandle);
            if (hwndOwner != null)
            {
                // An owner is set only when the handle belongs to a WPF window in this process;
                // any other handle gives no HwndSource, so the popover has no owner.
                Owner = (hwndOwner.RootVisual) as Window;
            }
        }

        protected override void OnSourceInitialized(EventArgs args)
        {
            base.OnSourceInitialized(args);
            // Placement needs the window's actual size and a presentation source for DPIFactor, so
            // it waits until the source exists; mInitialized is set afterwards so
            // Window_SizeChanged repositions only from here on.
            AdjustPopoverPositionAndDirection();
            mInitialized = true;
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double dpiFactor = DPIFactor(this);

            PopoverArrowConverter converter = this.Resources["DynamicArrowConverter"] as PopoverArrowConverter;

            if (mInitialized)
            {
                AdjustPopoverPositionAndDirection();
                // For a downward arrow the bottom edge is pinned near the owner's top, so extra
                // height extends upwards; e.g. at 100% with owner top 500 and height 200, Top =
                // (500 + 5) * 1 - 200 = 305.
                if (converter.ArrowDirection == (int)PopoverDirection.kPopoverArrowDown)
                {
                    // 5 is an arbitrary number which is the height of the below arrow..
                    double offsetTop = 5 / dpiFactor;
                    Top = (mOwnerScreenRect.Top + offsetTop) * dpiFactor - this.ActualHeight;
                }
            }

        }

        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);

            if (mCloseWhenDeactivated && !mClosingWindow)
            {
                // Set before the timer starts so that repeated deactivations schedule only one
                // close.
                mClosingWindow = true;

                // The close is deferred to a timer tick instead of happening inside the
                // deactivation handler; ClosePopoverWindow stops the timer on its first tick.
                DispatcherTimer timer = new DispatcherTimer();
                timer.Tick += new EventHandler(ClosePopoverWindow);
                timer.Interval = TimeSpan.FromMilliseconds(1);
                timer.Start();
            }
        }

        /// <summary>
        /// Captures the closed event for the dialog.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnWindowClosed(object sender, EventArgs e)
        {
            // The model is told about the close once and is then dropped; ClosePopoverWindow's
            // null check relies on this when a deferred tick arrives after the window is gone.
            mModel.OnPopoverClosed();
            mModel = null;
        }

        private void GetPopoverPosition(int forDirection, out double left, out double top)
        {
            double dpiFactor = DPIFactor(this);

            // Convert to DPI neutral value
            double width = this.ActualWidth / dpiFactor;

            // Convert to DPI neutral value
            double height = this.ActualHeight / dpiFactor;
            // Directions are tested as bit flags in the order up, down, right, and anything else
            // is treated as left, so a value with several bits set takes the first match; width
            // and height above are the window size divided by the factor, e.g. 300 becomes 450 at
            // 150% scaling.
            if ((forDirection & (int)PopoverDirection.kPopoverArrowUp) != 0)
            {
                // 0 is an arbitrary number which is the height of the above arrow..
                double offsetBottom = 0;
                // Centres a popover that is wider than the owner, e.g. owner left 400 and width
                // 100 with popover width 300 gives 400 - |100 - 300| / 2 = 300; the popover hangs
                // below the owner.
                left = mOwnerScreenRect.Left - Math.Abs(mOwnerScreenRect.Width - width) / 2.0;
                top = mOwnerScreenRect.Bottom - offsetBottom;
            }
            else if ((forDirection & (int)PopoverDirection.kPopoverArrowDown) != 0)
            {
                // 5 is an arbitrary number which is the height of the below arrow..
                double offsetTop = 5 / dpiFactor;
                left = mOwnerScreenRect.Left - Math.Abs(mOwnerScreenRect.Width - width) / 2.0;
                // The popover sits above the owner, overlapping it by 5 divided by the factor.
                top = mOwnerScreenRect.Top - height + offsetTop;
            }
            else if ((forDirection & (int)PopoverDirection.kPopoverArrowRight) != 0)
            {
                left = mOwnerScreenRect.Right;
                top = mOwnerScreenRect.Top - Math.Abs(mOwnerScreenRect.Height - height) / 2.0;
            }
            else
            {
                // 5 is an arbitrary number to accommodate the way the xaml is setup.
                double offsetRight = 5 / dpiFactor;
                // For a left arrow or any other value, the popover ends at the owner's left edge,
                // overlapping it by the offset, and is vertically placed the same way as the right
                // case.
                left = mOwnerScreenRect.Left - width + offsetRight;
                top = mOwnerScreenRect.Top - Math.Abs(mOwnerScreenRect.Height - height) / 2.0;
            }

            // Always return the top and left which are device agnostic pixels.
            left = left * dpiFactor;
            // Multiplying by the factor undoes the earlier division, e.g. 450 becomes 300 at 150%
            // scaling, giving the values used for Left and Top.
            top = top * dpiFactor;
        }

        private void AdjustPopoverPositionAndDirection()
        {
            double dpiFactor = DPIFactor(this);

            PopoverArrowConverter converter = this.Resources["DynamicArrowConverter"] as PopoverArrowConverter;

          // Convert to DPI neutral value
            double width = this.ActualWidth / dpiFactor;

            // Convert to DPI neutral value
            double height = this.ActualHeight / dpiFactor;

            // Make sure left and right arrows have proper content.
            converter.ArrowDirection = (int)mModel.GetPopoverArrowDirection();

            double left, top;
            // Each adjustment starts from the model's direction; a flip below changes only the
            // converter and never the model, so the next adjustment tries the model's direction
            // again.
            GetPopoverPosition(converter.ArrowDirection, out left, out top);
            Left = left;
            Top = top;

            // We're done with DPI neutral value, now try to verify against actual pixel value for Top and Left.
            // try and flip the popover when too close to the edge.
            var screen = WpfScreen.GetScreenFrom(this);
            // The working area is scaled by the same factor before it is compared with the placed
            // rectangle.
            var validArea = new Rect(screen.WorkingArea.X * dpiFactor,
                screen.WorkingArea.Y * dpiFactor,
                screen.WorkingArea.Width * dpiFactor,
                screen.WorkingArea.Height * dpiFactor);
            Rect popoverPlaced = new Rect(new Point(Left, Top), new Point(Left + (width * dpiFactor), Top + (height * dpiFactor)));
            // Edges are checked top, bottom, left, right, and each failing edge overwrites the
            // direction, so the last one wins; e.g. a popover past both the bottom and the right
            // edge ends with the left arrow. The new position is not checked again.
            if (!validArea.Contains(popoverPlaced))
            {
                bool flipPopover = false;
                if (popoverPlaced.Top < validArea.Top)
                {
                    converter.ArrowDirection = (int)PopoverDirection.kPopoverArrowUp;
                    flipPopover = true;
                }

                if (popoverPlaced.Bottom > validArea.Bottom)
                {
                    converter.ArrowDirection = (int)PopoverDirection.kPopoverArrowDown;
                    flipPopover = true;
                }

                if (popoverPlaced.Left < validArea.Left)
                {
                    converter.ArrowDirection = (int)PopoverDirection.kPopoverArrowRight;
                    flipPopover = true;
                }

                if (popoverPlaced.Right > validArea.Right)
                {
                    converter.ArrowDirection = (int)PopoverDirection.kPopoverArrowLeft;
                    flipPopover = true;
                }

                if (flipPopover)
                {
                    GetPopoverPosition(converter.ArrowDirection, out left, out top);
                    Left = left;
                    Top = top;
                }
            }
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return:
                    {
                        // When Enter closing is off the key is left unhandled and reaches the
                        // content; when it is on, the key is consumed even if the model refuses
                        // the close.
                        if (mModel.EnterToClosePopover())
                        {
                            if (mModel.WillClosePopover((int)PopoverCloseCode.kCloseUseEnter))
                            {
                                // Marked before Close so that OnDeactivated does not schedule
                                // another close while the window is closing.
                                mClosingWindow = true;
                                Close();
                            }
                            e.Handled = true;
                        }
                        break;
                    }
                case Key.Escape:
                    {
                        if (mModel.EscapeToClosePopover())
                        {
                            if (mModel.WillClosePopover((int)PopoverCloseCode.kCloseUseEsc))
                            {
                                mClosingWindow = true;
                                Close();
                            }
                        }
                        // Escape is consumed whether or not the model lets it close the popover,
                        // so the content never receives it.
                        e.Handled = true;
                        break;
                    }
                default:
                    break;
            }
        }

        private void ClosePopoverWindow(object sender, EventArgs e)
        {
            if (sender is DispatcherTimer)
            {
                (sender as DispatcherTimer).Stop();
            }

            // mModel is null once the window has closed; a refusal clears mClosingWindow so that a
            // later deactivation can try again.
            if (mModel != null && mModel.WillClosePopover((int)PopoverCloseCode.kCloseUseMouse))
            {
                mClosingWindow = true;
                Close();
            }
            else
            {
                mClosingWindow = false;
            }

        }
    }
}
