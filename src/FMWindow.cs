using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace WindowsUI
{
    /// <summary>
    /// Title bar choices for a window that has no dialog id. Close shows a title bar with only the
    /// close button.
    /// </summary>
    public enum WindowTitleBarOptionEnum
    {
        Close
    }

    /// <summary>
    /// Base of the library's windows. It joins each window to the host (FMWindow.appKeyGetter): the
    /// host's main window owns it, its position is saved under its dialog id, F1 opens its help,
    /// and the host and the modeless model passed in hear of its activation and its close.
    /// </summary>
    public class FMWindow : Window
    {
        /// <summary>
        /// The host's services, shared by every window of the library. Set by the host before it
        /// creates any window of this library.
        /// </summary>
        public static AppServices appKeyGetter;

        /// <summary>
        /// False for a window owned by another WPF window rather than by the host's main window.
        /// </summary>
        protected bool mHasInteropLayer = true;
        public bool HasInteropLayer
        {
            get { return mHasInteropLayer; }
            set { mHasInteropLayer = value; }
        }

        /// <summary>
        /// The dialog id the window was created with; 0 keeps no saved position.
        /// </summary>
        public int templateID { get; private set; }

        private readonly IModelessBase mModelessModel;
        private readonly bool mMinimizeBox;
        private readonly bool mMaximizeBox;
        private bool mIsModal;
        private bool mIsClosing;
        private IntPtr mHwnd;

        public FMWindow(int id)
            : this(id, true, true, true, null)
        {
        }

        public FMWindow(int id, bool resizable, bool hasMinimizeButton)
            : this(id, resizable, hasMinimizeButton, false, null)
        {
        }

        /// <summary>
        /// The three flags are those of the five-parameter form: resize, minimizeBox, maximizeBox.
        /// </summary>
        public FMWindow(int id, bool UsesStandardButtons, bool UsesDialogStyle, bool UsesProductStyle)
            : this(id, UsesStandardButtons, UsesDialogStyle, UsesProductStyle, null)
        {
        }

        /// <summary>
        /// resize lets the user size the window; minimizeBox and maximizeBox keep those title bar
        /// buttons. The window's XAML may still set its own ResizeMode. model, when given, hears
        /// of the window's activation and close.
        /// </summary>
        public FMWindow(int id, bool resize, bool minimizeBox, bool maximizeBox, IModelessBase model = null)
        {
            templateID = id;
            mMinimizeBox = minimizeBox;
            mMaximizeBox = maximizeBox;
            mModelessModel = model;
            ResizeMode = resize ? ResizeMode.CanResize : (minimizeBox ? ResizeMode.CanMinimize : ResizeMode.NoResize);
        }

        public FMWindow(WindowTitleBarOptionEnum titleBarOption, bool resize, bool minimizeBox, bool maximizeBox, IModelessBase model = null)
            : this(0, resize, minimizeBox, maximizeBox, model)
        {
            if (titleBarOption == WindowTitleBarOptionEnum.Close)
                WindowStyle = WindowStyle.ToolWindow;
        }

        /// <summary>
        /// The help topic that F1 opens; windows with their own topic override it.
        /// </summary>
        public virtual FMStringIDs ContextualHelpStrID()
        {
            return FMStringIDs.kFMHelp_Context_StrID;
        }

        /// <summary>
        /// True once the window has started to close.
        /// </summary>
        public bool IsClosing()
        {
            return mIsClosing;
        }

        /// <summary>
        /// Closes the window; usable as an event handler.
        /// </summary>
        public virtual void CloseWindow(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Called before and after a calc of the window is validated (the host may show an alert
        /// meanwhile).
        /// </summary>
        protected virtual void OnCalcWillValidate()
        {
        }

        protected virtual void OnCalcDidValidate()
        {
        }

        /// <summary>
        /// A calc box of the window validates through this.
        /// </summary>
        internal bool ValidateCalc(Func<bool> validate)
        {
            OnCalcWillValidate();
            try
            {
                return validate();
            }
            finally
            {
                OnCalcDidValidate();
            }
        }

        /// <summary>
        /// Shows the window modally; the host is told before it closes.
        /// </summary>
        public new bool? ShowDialog()
        {
            mIsModal = true;
            try
            {
                return base.ShowDialog();
            }
            finally
            {
                mIsModal = false;
            }
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            WindowInteropHelper helper = new WindowInteropHelper(this);
            mHwnd = helper.Handle;
            if (mHasInteropLayer && Owner == null && helper.Owner == IntPtr.Zero && appKeyGetter != null)
                helper.Owner = appKeyGetter.GetMainWndHwnd();

            int style = WindowHelper.GetWindowLong(mHwnd, WindowHelper.GWL_STYLE);
            if (!mMinimizeBox)
                style &= ~WindowHelper.WS_MINIMIZEBOX;
            if (!mMaximizeBox)
                style &= ~WindowHelper.WS_MAXIMIZEBOX;
            WindowHelper.SetWindowLong(mHwnd, WindowHelper.GWL_STYLE, style);

            RestorePosition();
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            if (mModelessModel != null)
                mModelessModel.WindowActivated();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (!e.Handled && e.Key == Key.F1 && appKeyGetter != null)
            {
                appKeyGetter.OpenFMHelpFor(ContextualHelpStrID());
                e.Handled = true;
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            if (e.Cancel)
                return;
            mIsClosing = true;
            SavePosition();
            if (mIsModal && mHasInteropLayer && appKeyGetter != null && !appKeyGetter.IsClosingDialog())
                appKeyGetter.WillCloseModalWindow();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            if (mModelessModel != null)
                mModelessModel.ClosingWindow(mHwnd);
        }

        /// <summary>
        /// Moves the window to the position saved for its dialog id, if the host has one. The size
        /// is taken too when the window is sized by hand.
        /// </summary>
        private void RestorePosition()
        {
            if (templateID == 0 || appKeyGetter == null)
                return;
            int left = 0, top = 0, right = 0, bottom = 0;
            if (!appKeyGetter.GetDialogPosition(templateID, ref left, ref top, ref right, ref bottom))
                return;
            WindowStartupLocation = WindowStartupLocation.Manual;
            Left = left;
            Top = top;
            if (SizeToContent == SizeToContent.Manual && ResizeMode != ResizeMode.NoResize && right > left && bottom > top)
            {
                Width = right - left;
                Height = bottom - top;
            }
        }

        private void SavePosition()
        {
            if (templateID == 0 || appKeyGetter == null || WindowState != WindowState.Normal)
                return;
            appKeyGetter.AddOrUpdateDialogPosition(templateID, (int)Left, (int)Top, (int)(Left + ActualWidth), (int)(Top + ActualHeight));
        }
    }
}
