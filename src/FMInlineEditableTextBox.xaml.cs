/*
 * A TextBox that stays read-only until a slow single click or a true IsEditing switches it into
 * editing, and that reports edits through events rather than writing any data itself. SetEditing
 * toggles read-only, focus and cursor, and whenever it leaves edit mode it raises SaveExecuted
 * once if PendingChanges is set. The lost-focus handler and the Save command end editing with a
 * save. Revert raises RevertExecuted, clears the pending flag and then ends editing, so no save
 * follows. IsTextTrimmed measures the text against the box width and is re-announced on text and
 * size changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;


namespace WindowsUI
{
    public partial class FMInlineEditableTextBox : System.Windows.Controls.TextBox, System.ComponentModel.INotifyPropertyChanged
    {
        #region Additional Properties to work with DataGrid

        /// <summary>
        /// Starting at MaxValue makes the first click's delta hugely negative, so it can never
        /// exceed the double-click time and start editing.
        /// </summary>
        private DateTime lastClickTime = DateTime.MaxValue;
        /// <summary>
        /// The constructor writes this through SetEditing directly, so the initial read-only state
        /// raises no PropertyChanged.
        /// </summary>
        private bool isEditing;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// EditExecuted fires on entering edit mode, SaveExecuted when edit mode ends with pending
        /// changes, and RevertExecuted when Revert runs with pending changes.
        /// </summary>
        public event EventHandler EditExecuted;
        public event EventHandler SaveExecuted;
        public event EventHandler RevertExecuted;

        /// <summary>
        /// Enter saves the edit and Escape reverts it; the box's own KeyBindings raise them, because
        /// TextBoxBase's class binding for Enter would come before a command's gesture.
        /// </summary>
        public static readonly RoutedUICommand Save = new RoutedUICommand("Save", "Save", typeof(FMInlineEditableTextBox));
        public static readonly RoutedUICommand Revert = new RoutedUICommand("Revert", "Revert", typeof(FMInlineEditableTextBox));

        public bool IsEditing
        {
            get { return isEditing; }
            set
            {
                // Only a real change reaches SetEditing, and listeners are notified after the
                // control's state has already switched.
                if (value != isEditing)
                {
                    SetEditing(value);

                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("IsEditing"));
                    }
                }
            }
        }

        /// <summary>
        /// Entering edit mode also needs IsEditable to accept the DataContext; if it rejects it,
        /// control falls to the read-only branch.
        /// </summary>
        private void SetEditing(bool editing)
        {
            if (editing && this.IsEditable(this.DataContext))
            {
                isEditing = true;
                Cursor = System.Windows.Input.Cursors.IBeam;
                IsReadOnly = false;
                // Focusable is set before Keyboard.Focus because WPF will not focus a
                // non-focusable element.
                Focusable = true;
                Keyboard.Focus(this);
                SelectAll();

                // This is set on every entry, whether or not the text later changes, so leaving
                // always saves once unless Revert cleared it.
                PendingChanges = true;

                if (EditExecuted != null)
                {
                    EditExecuted(this, EventArgs.Empty);
                }
            }
            else
            {
                isEditing = false;
                Cursor = System.Windows.Input.Cursors.Arrow;
                IsReadOnly = true;
                Focusable = false;

                SavePendingChanges();
            }
        }

        public FMInlineEditableTextBox()
        {
            this.InitializeComponent();

            // The default accepts any data. Assigning null makes the next click or edit throw when
            // the delegate is invoked.
            IsEditable = (data) => { return true; };

            // PendingChanges is still false here, so this initial switch raises no SaveExecuted.
            SetEditing(false);
        }


        #region IsEditable callback
        public Func<Object, bool> IsEditable { get; set; }
        #endregion

        #region Save / Undo

        /// <summary>
        /// Returns the time since the previous selected click, for example 300 ms for two clicks
        /// 300 ms apart. False resets the clock and returns MinValue.
        /// </summary>
        public System.TimeSpan UpdateClickTime(bool selected)
        {
            if (selected)
            {
                global::System.DateTime currentClickTime = DateTime.Now;
                global::System.TimeSpan clickDelta = currentClickTime - lastClickTime;
                lastClickTime = currentClickTime;
                return clickDelta;
            }
            else
            {
                // don't allow startup click
                lastClickTime = DateTime.MaxValue;
                return TimeSpan.MinValue;
            }
        }


        private bool PendingChanges
        { get; set; }

        private void SavePendingChanges()
        {
            if (PendingChanges)
            {
                PendingChanges = false;
                if (SaveExecuted != null)
                {
                    SaveExecuted(this, EventArgs.Empty);
                }
            }
        }

        #endregion

        #region Event Handlers
        private void TextBox_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Make sure this is not the second click of a double-click
            var clickDelta = this.UpdateClickTime(true);
            var millisecs = clickDelta.TotalMilliseconds;

            // With a 500 ms system double-click time, a click 300 ms after the previous one is
            // ignored, while one 800 ms later starts editing.
            if (this.IsEditable(this.DataContext) && millisecs > System.Windows.Forms.SystemInformation.DoubleClickTime)
            {
                IsEditing = true;
            }

            // Once editing, the click is marked handled, so it stops routing to ancestors.
            e.Handled = IsEditing;
        }

        private void TextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Allow ContextMenu for TextBox.
            ContextMenu ctm = e.NewFocus as ContextMenu;
            // Edit mode is kept while focus moves to a visible context menu with the same
            // DataContext.
            if ((ctm != null) && (ctm.DataContext == this.DataContext) && ctm.IsVisible)
                return;

            IsEditing = false;
        }

        private void TextBoxSave_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            IsEditing = false;
        }

        private void TextBoxRevert_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (PendingChanges)
            {
                if (RevertExecuted != null)
                {
                    RevertExecuted(this, EventArgs.Empty);
                }

                // The flag is cleared before IsEditing goes false, so SetEditing's
                // SavePendingChanges does not also raise SaveExecuted.
                PendingChanges = false;
            }

            IsEditing = false;
        }
        #endregion

        #region IsTextTrimmed property

        /// <summary>
        /// Recomputed on every read. It compares ActualWidth, which includes padding and borders,
        /// with the unwrapped text width.
        /// </summary>
        public bool IsTextTrimmed
        {
            get
            {
                var typeface = new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch);

                // FormattedText is used to measure the whole width of the text held by the TextBox
                // supply a nonzero dpi per WPF requirements
                DpiScale dpi = VisualTreeHelper.GetDpi(this);

                var formattedText = new FormattedText(
                    this.Text,
                    System.Globalization.CultureInfo.CurrentCulture,
                    this.FlowDirection,
                    typeface,
                    this.FontSize,
                    this.Foreground,
                    dpi.PixelsPerDip);

                return this.ActualWidth < formattedText.WidthIncludingTrailingWhitespace;
            }
        }

        /// <summary>
        /// The size and text handlers call this so that bindings re-read IsTextTrimmed.
        /// </summary>
        public void RaiseIsTextTrimmedPropertyChanged()
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("IsTextTrimmed"));
            }
        }

        private void TextBox_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            RaiseIsTextTrimmedPropertyChanged();
        }

        protected override void OnTextChanged(System.Windows.Controls.TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            RaiseIsTextTrimmedPropertyChanged();
        }
        #endregion


        /// <summary>
        /// The base is not called, so TextBox's own drag-and-drop text handling is skipped, and the
        /// event stays unhandled and keeps routing.
        /// </summary>
        protected override void OnDragEnter(System.Windows.DragEventArgs e)
        {
            e.Handled = false;
        }

        protected override void OnDragLeave(System.Windows.DragEventArgs e)
        {
            e.Handled = false;
        }

        protected override void OnDragOver(System.Windows.DragEventArgs e)
        {
            e.Handled = false;
        }

        protected override void OnDrop(System.Windows.DragEventArgs e)
        {
            e.Handled = false;
        }

        #endregion
    }
}
