/*
 * Shows a script step's optional parameters as a floating panel with rounded corners and a pointer
 * tail, with one list row per parameter and a small gap per separator. It applies edits made
 * through check boxes, buttons, combo boxes or the keyboard. Init must run first: it snapshots the
 * script, disables further snapshots and binds the step, item and fabric. Close turns snapshots
 * back on and then either commits the step, when an edit took effect, or drops the pending command
 * and aborts editing. Each edit goes through ReflectChange, which rebuilds the rows with Populate,
 * or closes the panel when the script can no longer be accessed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using WindowsUI.Common;

namespace WindowsUI.Scripting
{
    /// <summary>
    /// Interaction logic for PopoverControl.xaml
    /// </summary>
    public partial class PopoverControl : UserControl
    {
        public PopoverControl()
        {
            InitializeComponent();
            DropShadowEffect shadow = new DropShadowEffect();
            shadow.Opacity = 0.5;
            Effect = shadow;
        }

        public void Init(ScriptStep step, FabricItem fabricItem, Fabric fabric)
        {
            // The snapshot is taken before the disabler is created. Close deletes that disabler,
            // so each Init should be matched by one Close that gets past its visibility and
            // mCanClose checks.
            step.GetScript().SMU_TakeSnapShot();
            step.GetScript().SMU_CreateSnapshotDisabler(/*snapshotAndEnable*/false);
            mStep           = step;
            mFabricItem     = fabricItem;
            mFabric         = fabric;
            mCanClose       = true;
            mIsClosed       = false;
            mValueChanged   = false;
            mOpenUp         = false;
            mHasDropDownOpen= false;
            mProcessSelectionChange = true;
            mFabricItem.PopoverDisplayed  = true;
        }

        public void Resize()
        {
            if (mStep == null)
            {
                return;
            }
            mStep.GetVisibleParameters();
            const int kSeparatorSpacing = 5;
            int lineSpacing = 28;
            OperatingSystem os = Environment.OSVersion;
            // Rows are 28 units tall, or 32 on OS version 6.2 and later.
            if (os.Version.Major > 6 || (os.Version.Major == 6 && os.Version.Minor >= 2))
            {
                lineSpacing = 32;
            }
            double height = 0;
            foreach (IScriptStepParameter param in mStep.GetOptionalParameters())
            {
                if (param.GetParameterType() == ParameterType.kSeparator)
                {
                    height += kSeparatorSpacing;
                }
                else
                {
                    height += lineSpacing;
                }
            }
            // A 20-unit frame is added at the end. For example, two parameters and one separator
            // on a newer OS give 32 + 32 + 5 + 20 = 89.
            height += 20;
            Height = height;
            UpdateLayout();
        }

        public void Populate()
        {
            Resize();
            list.Width = Width - 7;
            // When opening down, the list sits below the tail at kTailSize + 3. When
            // opening up, the tail is under the box and the list starts at 3.
            list.Height= Height- (kTailSize + 6);
            Thickness m = list.Margin;
            if (mOpenUp)
            {
                m.Top = 3;
            }
            else
            {
                m.Top = kTailSize + 3;
            }
            list.Margin = m;
            // The selected row index is kept across the rebuild and restored afterwards, so the
            // keyboard position survives an edit.
            int currIndex = list.SelectedIndex;
            var rows = new System.Collections.Generic.List<object>();
            IScriptStepParameter[] parameters = mStep.GetOptionalParameters();
            // When no optional parameters remain, the list is emptied and the panel is forced
            // closed, because mCanClose is set to true first.
            if (parameters.Length == 0)
            {
                list.ItemsSource = rows;
                mCanClose = true;
                Close();
                return;
            }
            foreach (IScriptStepParameter param in parameters)
            {
                if (param.GetParameterType() == ParameterType.kSeparator)
                {
                    rows.Add(new Separator());
                }
                else
                {
                    rows.Add(new PopoverItem(param, mStep));
                }
            }
            // Selection handling is muted while the source is swapped, so resetting the rows is
            // not taken as a user choice.
            mProcessSelectionChange = false;
            list.ItemsSource = rows;
            mProcessSelectionChange = true;
            list.SelectedIndex = currIndex;
            list.UpdateLayout();
            // The layout pass above generates the row containers, which lets the selected one be
            // found and focused.
            Keyboard.Focus(list.ItemContainerGenerator.ContainerFromItem(list.SelectedItem) as ListBoxItem);
        }

        public void Activate(bool fromKeyboard)
        {
            // Reads Items[0], so the list must already hold at least one row.
            list.SelectedIndex = 0;
            list.UpdateLayout();
            Keyboard.Focus(list.ItemContainerGenerator.ContainerFromItem(list.Items[0]) as ListBoxItem);
        }

        public bool OpenUp
        {
            // Decides whether the tail is drawn below the box and where Populate places the list,
            // so it should be set before Populate and before rendering.
            set  { mOpenUp = value; }
        }

        public double TailOffset
        {
            set  { mTailOffset = value; }
        }

        /// <summary>
        /// Returns true only when the panel was visible and allowed to close. Otherwise nothing
        /// changes, so a Close during a dialog or a list choice is ignored.
        /// </summary>
        public bool Close()
        {
            if (Visibility == Visibility.Visible && mCanClose)
            {
                mStep.GetScript().SMU_DeleteSnapshotDisabler();
                Visibility = Visibility.Collapsed;
                list.ItemsSource = null;
                mIsClosed = true;
                // Only ReflectChange sets mValueChanged, and only after an edit that took effect,
                // so a panel with no edits drops the pending command instead of committing it.
                if (mValueChanged)
                {
                    mStep.ValueChanged();
                    mStep.GetScript().SMU_SetWasCommandModified(true);
                }
                else
                {
                    mStep.GetScript().SMU_DeleteLastCommandIfNotNeeded();
                    mStep.GetScript().AbortEditing();    // a canceled choice from the popover pane
                }
                mFabricItem.PopoverDisplayed = false;
                return true;
            }
            return false;
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            GuidelineSet guidelines = new GuidelineSet();
            guidelines.GuidelinesX.Add(0.5 + 500);
            guidelines.GuidelinesY.Add(0.5 + 500);
            dc.PushGuidelineSet(guidelines);
            Pen borderPen = new Pen();
            borderPen.Brush = Brushes.LightGray;
            borderPen.Thickness = 1;
            PathGeometry pathGeometry = new PathGeometry();
            PathFigure pathFigure = new PathFigure();
            // The outline is traced clockwise from the top-left corner, with corners of radius 4.
            // When the panel opens down, the top edge sits at kTailSize and carries a tail that
            // rises to y = 2 at mTailOffset. When it opens up, both edges move up by kTailSize and
            // the tail hangs from the bottom edge down to bottom + kTailSize.
            double left   = 1;
            double right  = Width  - 1;
            double top    = kTailSize;
            double bottom = Height - 1;
            if (mOpenUp)
            {
                top      -= kTailSize;
                bottom   -= kTailSize;
            }
            pathFigure.StartPoint = new Point(4, top);
            PolyLineSegment polyLineSegment = new PolyLineSegment();
            polyLineSegment.Points.Add(new Point(mTailOffset - top, top));
            polyLineSegment.Points.Add(new Point(mTailOffset, 2));
            polyLineSegment.Points.Add(new Point(mTailOffset + top, top));
            polyLineSegment.Points.Add(new Point(right - 4, top));
            pathFigure.Segments.Add(polyLineSegment);
            pathFigure.Segments.Add(new ArcSegment(new Point(right, top + 4),     new Size(4, 4), 90, false, SweepDirection.Clockwise, true));
            pathFigure.Segments.Add(new LineSegment(new Point(right, bottom - 4), true));
            pathFigure.Segments.Add(new ArcSegment(new Point(right - 4, bottom),  new Size(4, 4), 90, false, SweepDirection.Clockwise, true));
            if (mOpenUp)
            {
                PolyLineSegment underSegment = new PolyLineSegment();
                underSegment.Points.Add(new Point(mTailOffset + kTailSize, bottom));
                underSegment.Points.Add(new Point(mTailOffset, bottom + kTailSize));
                underSegment.Points.Add(new Point(mTailOffset - kTailSize, bottom));
                underSegment.Points.Add(new Point(left  + 4,   bottom));
                pathFigure.Segments.Add(underSegment);
            }
            else
            {
                pathFigure.Segments.Add(new LineSegment(new Point(left + 4,  bottom), true));
            }
            pathFigure.Segments.Add(new ArcSegment(new Point(left, bottom - 4), new Size(4, 4), 90, false, SweepDirection.Clockwise, true));
            pathFigure.Segments.Add(new LineSegment(new Point(left, top + 4),   true));
            pathFigure.Segments.Add(new ArcSegment(new Point(4, top),           new Size(4, 4), 90, false, SweepDirection.Clockwise, true));
            pathGeometry.Figures.Add(pathFigure);
            SolidColorBrush backgroundFill = new SolidColorBrush(Color.FromRgb(241, 241, 241));
            dc.DrawGeometry(backgroundFill, borderPen, pathGeometry);
        }

        private PopoverItem GetPopoverItem(UIElement source)
        {
            // Walks up the visual tree from the event source to the row container that encloses
            // it. Returns null when the source is not inside a ListBoxItem or when the row is a
            // separator.
            DependencyObject element = (DependencyObject)source;
            while (element != null && !(element is ListBoxItem))
            {
                element = System.Windows.Media.VisualTreeHelper.GetParent(element);
            }
            PopoverItem pi = null;
            if (element != null)
            {
                pi = ((ListBoxItem)element).Content as PopoverItem;
            }
            return pi;
        }

        private void ReflectChange(bool wasSpecified = true)
        {
            // Losing access to the script overrides any guard: mCanClose is forced to true so the
            // panel closes even during a dialog. With access, a wasSpecified of false means the
            // edit did not take effect, and the rows are left as they are.
            if (mStep.GetScript().HasAccess())
            {
                if (wasSpecified)
                {
                    mValueChanged = true;
                    mStep.InvalidateParameters();
                    Populate();
                }
            }
            else
            {
                mCanClose = true;
                Close();
            }
        }

        private void ToggleCheckbox(PopoverItem pi)
        {
            if (pi.GetParameter().Toggle())
            {
                ReflectChange();
            }
        }

        private void LaunchDialog(PopoverItem pi)
        {
            // Closing is blocked, and the fabric is flagged as showing a dialog, while the
            // parameter's modal dialog runs. Queued notifications are read before the flag is
            // cleared, and either they or a changed dialog count as an edit.
            mCanClose = false;
            mFabric.HasDialogUp = true;
            bool dialogChanged = pi.GetParameter().LaunchDialog(Window.GetWindow(this));
            bool hadQueuedNotifications = mFabric.HasQueuedNotifications;
            mFabric.HasDialogUp = false;
            ReflectChange(dialogChanged || hadQueuedNotifications);
            mCanClose = true;
        }
        
        private bool ChooseListValue(PopoverItem pi, int index)
        {
            mCanClose = false;
            // A fresh snapshot is taken before the list change. The command is marked modified
            // only when SetListIndex reports that the choice took, and that result is returned so
            // callers can revert the combo box.
            mStep.GetScript().SMU_TakeSnapShot();
            bool wasSelected = pi.GetParameter().SetListIndex(index);
            if (wasSelected)
            {
                mStep.GetScript().SMU_SetWasCommandModified(true);
            }
            ReflectChange(wasSelected);
            mCanClose = true;
            return wasSelected;
        }

        private void popoverButton_Click(object sender, RoutedEventArgs e)
        {
            PopoverItem pi = GetPopoverItem(e.OriginalSource as UIElement);
            // By the time LaunchDialog returns, mCanClose is true again, so the Close that follows
            // can go ahead.
            LaunchDialog(pi);
            Close();
            e.Handled = true;
        }

        private void popoverCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            PopoverItem pi = GetPopoverItem(e.OriginalSource as UIElement);
            IScriptStepParameter p = pi.GetParameter();
            // Checking a row acts by parameter type. On/off rows toggle, dialog and script rows
            // open their dialog and close the panel, popup rows re-apply their current list index,
            // and any other type only rebuilds the rows.
            switch (p.GetParameterType())
            {
                case ParameterType.kOnOff:
                    ToggleCheckbox(pi);
                    Populate();
                    break;
                case ParameterType.kDialog:
                case ParameterType.kScript:
                    LaunchDialog(pi);
                    Close();
                    break;
                case ParameterType.kPopup:
                    ChooseListValue(pi, p.GetListIndex());
                    Populate();
                    break;
                default:
                    Populate();
                    break;
            }
        }

        private void popoverCheckbox_Unchecked(object sender, RoutedEventArgs e)
        {
            PopoverItem pi = GetPopoverItem(e.OriginalSource as UIElement);
            IScriptStepParameter p = pi.GetParameter();
            // Unchecking an on/off row toggles it back. For any other type, unchecking returns the
            // value to its default, which counts as an edit.
            if (p.GetParameterType() == ParameterType.kOnOff)
            {
                ToggleCheckbox(pi);
                return;
            }
            p.ResetToDefault();
            ReflectChange();
        }

        public bool HasDropDownOpen
        {
            get  { return mHasDropDownOpen; }
        }

        private void popoverCombobox_DropDownOpened(object sender, EventArgs e)
        {
            mHasDropDownOpen = true;
            mDropDownCanceled = false;
            // The prior selection is saved so DropDownClosed can restore it if the choice is
            // rejected, and the cancel flag is reset each time the drop-down opens.
            mOldIndex = ((ComboBox)sender).SelectedIndex;
        }

        private void popoverCombobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!mProcessSelectionChange) {
                return;
            }
            try
            {
                // A selection change made while the drop-down is closed, for example from the
                // arrow keys, opens the drop-down instead of applying the choice. The choice is
                // then applied when the drop-down closes.
                if (!mHasDropDownOpen) {
                    ((ComboBox)sender).IsDropDownOpen = true;
                }
            }
            catch (Exception)
            {
                /* Expect some failures due to the asynchronous nature of DropDown opening
                   when keyboard opens the list. Ensuing SelectionChanged was *sometimes*
                   handled properly.
                */
                mHasDropDownOpen = false;
                // If opening fails, the choice is applied here directly, mapping the combo box
                // position to the parameter's list index.
                PopoverItem pi = GetPopoverItem(sender as UIElement);
                if (pi != null) {
                    ChooseListValue(pi, pi.GetListIndex(((ComboBox)sender).SelectedIndex));
                }
            }
        }

        private void popoverCombobox_DropDownClosed(object sender, EventArgs e)
        {
            mHasDropDownOpen = false;
            Keyboard.Focus(list.ItemContainerGenerator.ContainerFromItem(list.SelectedItem) as ListBoxItem);
            // The choice is applied only when the panel is still open and the press that closed
            // the drop-down did not land on the combo box itself. A rejected choice puts back the
            // index saved at opening, with selection handling muted so the revert is not taken as
            // a new choice.
            if (!mIsClosed && !mDropDownCanceled)
            {
                PopoverItem pi = GetPopoverItem(sender as UIElement);
                if (pi != null && !ChooseListValue(pi, pi.GetListIndex(((ComboBox)sender).SelectedIndex)))
                {
                    mProcessSelectionChange = false;
                    ((ComboBox)sender).SelectedIndex = mOldIndex;
                    mProcessSelectionChange = true;
                }
            }
        }

        private bool IsControlFocused(PopoverItem pi, string name)
        {
            // Looks in the selected row's container for a child control with the given name.
            // Returns false when no such control exists or it does not have focus.
            Control c = Helper.AllChildren(list.ItemContainerGenerator.ContainerFromItem(list.SelectedItem)).Find(p => p.Name == name);
            return c != null && c.IsFocused;
        }

        private void list_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete || e.Key == Key.Back)
            {
                e.Handled = true;    //block per-item delete keys
            }
            else if (e.Key == Key.Escape)
            {
                e.Handled = true;
                // Escape hands focus back to the fabric and then closes, which commits or discards
                // just like any other Close.
                mStep.GetScript().GetFabric().SetFocus();
                Close();
            }
            else if (e.Key == Key.Space && list.SelectedItem != null)
            {
                // Keyboard handling on PopoverControl
                PopoverItem pi = list.SelectedItem as PopoverItem;
                if (pi != null)
                {
                    // ignore input if focus is on control that should deal with Space key on its own
                    if (IsControlFocused(pi, "popoverButton") || IsControlFocused(pi, "popoverCheckBox") || IsControlFocused(pi, "popoverComboBox"))
                    {
                        return;
                    }
                    IScriptStepParameter p = pi.GetParameter();
                    ParameterType pt = p.GetParameterType();
                    // A checked row that can be reset is cleared first, whatever its type.
                    // Otherwise Space acts like a click for on/off, dialog, script and popup rows,
                    // and for any other type the key is only marked handled.
                    if (pi.IsChecked && p.CanResetToDefault())
                    {
                        p.ResetToDefault();
                        ReflectChange();
                    }
                    else if (pt == ParameterType.kOnOff)
                    {
                        ToggleCheckbox(pi);
                    }
                    else if (pt == ParameterType.kScript || pt == ParameterType.kDialog)
                    {
                        LaunchDialog(pi);
                    }
                    else if (pt == ParameterType.kPopup)
                    {
                        ChooseListValue(pi, p.GetListIndex());
                    }
                    e.Handled = true; // do not try to execute List.Command
                }
            }
        }

        private void popoverComboBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Space does not open the drop-down on its own, so open it here
            if (e.Key == Key.Space)
            {
                ComboBox cb = sender as ComboBox;
                if (cb != null && !cb.IsDropDownOpen)
                {
                    cb.IsDropDownOpen = true;
                    e.Handled = true;
                }
            }
        }

        private void popoverComboBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Records whether the press lands directly on the combo box element. When it does,
            // DropDownClosed skips applying the choice.
            mDropDownCanceled = (sender as ComboBox).IsMouseDirectlyOver;
        }
        /// <summary>
        /// Commits or discards the same way Close does: it notifies the step and marks the command
        /// modified when an edit took effect, and otherwise drops the pending command and aborts
        /// editing.
        /// </summary>
        private void SetStepValueChange()
        {
            if (mValueChanged)
            {
                mStep.ValueChanged();
                mStep.GetScript().SMU_SetWasCommandModified(true);
            }
            else
            {
                mStep.GetScript().SMU_DeleteLastCommandIfNotNeeded();
                mStep.GetScript().AbortEditing();    // a canceled choice from the popover pane
            }
        }

        /// <summary>
        /// mCanClose guards Close, mIsClosed stops DropDownClosed from applying a choice after the
        /// panel has gone, and mValueChanged picks between commit and discard at Close.
        /// </summary>
        private bool           mCanClose = true;
        private bool           mIsClosed;
        private bool           mValueChanged;
        private bool           mOpenUp;
        private bool           mHasDropDownOpen;
        private bool           mDropDownCanceled;
        /// <summary>
        /// Cleared only around list and combo box changes made by code, so that SelectionChanged
        /// ignores them.
        /// </summary>
        private bool           mProcessSelectionChange = true;
        private int            mOldIndex = -1;
        private double         mTailOffset;
        /// <summary>
        /// Sets the tail height and the tail's half-width, and also offsets the list and the
        /// outline.
        /// </summary>
        const  double          kTailSize = 12;
        private ScriptStep     mStep;
        private FabricItem     mFabricItem;
        private Fabric         mFabric;
    }

    /// <summary>
    /// Row model for one optional parameter. It exposes the label, the check state and which
    /// controls are visible, and for popup parameters it provides the combo box entries and the
    /// mapping between combo positions and parameter list indices.
    /// </summary>
    public class PopoverItem : System.ComponentModel.INotifyPropertyChanged
    {
        public PopoverItem(IScriptStepParameter iParam, ScriptStep step)
        {
            mParam = iParam;
            mStep = step;
            mPopoverLabel = mParam.GetPopoverLabel();
            mPopoverLabel = mPopoverLabel.Replace("&", "_"); // keep ampersands in labels from being handled as mnemonics by the popover controls
            if (mParam.GetParameterType() == ParameterType.kOnOff)
            {
                // An on/off row is checked when its value equals the localized "on" string, and
                // any other row is checked when its parameter has been specified.
                mIsChecked = (mParam.GetValue() == Strings.GetLocalizedDBString(DBStringIDs.kScriptOnStrID));
            }
            else
            {
                mIsChecked = mParam.IsSpecified();
            }
        }

        public IScriptStepParameter GetParameter()
        {
            return mParam;
        }
        
        public ScriptStep GetStep()
        {
            return mStep;
        }
        
        public string Description
        {
            get { return mPopoverLabel; }
        }

        public Visibility ButtonVisibility
        {
            get  { return (mParam.GetParameterType() == ParameterType.kDialog) ? Visibility.Visible : Visibility.Collapsed; }
        }

        public Visibility ComboboxVisibility
        {
            get  { return (mParam.GetParameterType() == ParameterType.kPopup) ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>
        /// The check box and the label are never both shown: a row gets a check box when it is
        /// on/off or can be reset to default, and a plain label otherwise.
        /// </summary>
        public Visibility CheckboxVisibility
        {
            get  { return (mParam.GetParameterType() == ParameterType.kOnOff || mParam.CanResetToDefault()) ? Visibility.Visible : Visibility.Collapsed; }
        }

        public Visibility LabelVisibility
        {
            get { return (mParam.GetParameterType() == ParameterType.kOnOff || mParam.CanResetToDefault()) ? Visibility.Collapsed : Visibility.Visible; }
        }

        public bool IsChecked
        {
            get { return mIsChecked; }
            set { mIsChecked = value; OnPropertyChanged("IsChecked"); }
        }

        public bool IsEnabled
        {
            get { return mParam.IsEnabled(); }
        }

        public System.Collections.Generic.IEnumerable<object> ComboboxItems
        {
            get
            {
                // Each read rebuilds mComboIndices along with the entries, adding one index per
                // entry including separators. SelIndex and GetListIndex rely on this property
                // having been read for the current parameter list.
                mComboIndices.Clear();
                var items = new System.Collections.Generic.List<object>();
                foreach (IScriptStepParameter param in mParam.GetParameters())
                {
                    if (param.GetParameterType() == ParameterType.kSeparator)
                    {
                        items.Add(new Separator());
                    }
                    else
                    {
                        items.Add(param.GetValue());
                    }
                    mComboIndices.Add(param.GetListIndex());
                }
                return items;
            }
        }

        public int SelIndex
        {
            get
            {
                // Gives the combo box position of the parameter's current list index, or -1 when
                // that index is absent. For example, indices [4, 7, 9] with a current index of 7
                // give 1.
                int index = 0;
                foreach (int listIndex in mComboIndices)
                {
                    if (listIndex == mParam.GetListIndex())
                    {
                        return index;
                    }
                    index++;
                }
                return -1;
            }
        }

        public int GetListIndex(int index)
        {
            // Maps a combo box position back to a list index. A -1, meaning no selection, passes
            // through unchanged, and any other position outside the list throws.
            if (index == -1)
                return -1;
            return mComboIndices[index];
        }

        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private IScriptStepParameter mParam;
        private ScriptStep mStep;
        /// <summary>
        /// Public alongside IsChecked, but writing this field directly raises no change
        /// notification.
        /// </summary>
        public bool mIsChecked = false;
        private string mPopoverLabel;
        private System.Collections.Generic.List<int> mComboIndices = new System.Collections.Generic.List<int>();
    }
}
