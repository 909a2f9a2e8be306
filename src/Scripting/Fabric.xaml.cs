using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using WindowsUI.Common;

namespace WindowsUI.Scripting
{
    /// <summary>
    /// The step editor: the steps of one script view as a list of FabricItem rows. Every edit goes
    /// to the host through the script's IScript calls (by way of Script), after which the rows are
    /// rendered again from the host's steps. The script workspace edits through it; the debugger
    /// shows a script read-only in it.
    /// </summary>
    public partial class Fabric : UserControl
    {
        private const string kFabricDragFormat = "WindowsUI.Scripting.FabricSteps";

        private IEditWorkspaceManagedModel mModel;
        private ScriptView mScriptView;
        private Script mScript;
        private EditWorkspace mHost;
        private DebugWorkspace mDebugHost;
        private WorkspaceType mWorkspaceType;
        private bool mShowHiddenSteps;
        private bool mIncludeDebugAuthenticate = true;
        private bool mLineNumbers = true;
        private bool mIsHighContrast = SystemParameters.HighContrast;
        private bool mHasDialogUp;
        private bool mIgnoreSelectionChange;
        private bool mRenderPending;
        private bool mResizeRenderQueued;

        private bool mExecutionPointerActive;
        private short[] mProblemIndexes = new short[0];

        // keyboard tabbing through the parameters of the selected step; -1 is none, and one past
        // the last parameter is the plus or calc badge
        private int mTabIndex = -1;
        private FabricItem mTabRow;
        private TabbingAdorner mTabbingAdorner;
        private ScrollBarAdorner mScrollBarAdorner;

        // widgets that edit a parameter in place
        private CalcWidget mCalcWidget;
        private Point mCalcWidgetOffset;
        private bool mClosingCalcWidget;
        private ListWidget mListWidget;
        private Parameter mCommentParameter;

        // dragging steps to a new place
        private Point mDragStart;
        private bool mMayDrag;
        private Selection mDragSelection = new Selection();
        private FabricInsertionAdorner mDropAdorner;

        public event EventHandler HandleQueuedUpdate;
        public event EventHandler SelectionChanged;

        public Fabric()
        {
            InitializeComponent();
        }

        #region State

        /// <summary>
        /// Set while a modal dialog that a parameter opened is up. Notifications that arrive
        /// meanwhile are queued by the host, and the host is asked to handle them once the dialog
        /// is down.
        /// </summary>
        public bool HasDialogUp
        {
            get { return mHasDialogUp; }
            set
            {
                mHasDialogUp = value;
                if (!value && HasQueuedNotifications && HandleQueuedUpdate != null)
                {
                    HandleQueuedUpdate(this, EventArgs.Empty);
                }
            }
        }

        public bool HasQueuedNotifications { get; set; }

        private void RaiseSelectionChanged()
        {
            if (SelectionChanged != null)
                SelectionChanged(this, EventArgs.Empty);
        }

        public bool IsDragging { get; private set; }

        /// <summary>
        /// Line numbers show on the next Render.
        /// </summary>
        public bool LineNumbers
        {
            get { return mLineNumbers; }
            set { mLineNumbers = value; }
        }

        public int SelectedIndex
        {
            get { return fabric.SelectedIndex; }
            set { fabric.SelectedIndex = value; }
        }

        #endregion

        #region Setup

        public void SetModel(IEditWorkspaceManagedModel model)
        {
            mModel = model;
        }

        public void SetScriptView(ScriptView view)
        {
            CloseWidgets();
            mScriptView = view;
            mScript = null;
            if (view != null && view.GetScript() != null)
            {
                mScript = new Script(view.GetScript());
                mScript.SetFabric(this);
            }
            else
            {
                ClearRows();
            }
        }

        public void SetHost(EditWorkspace host)
        {
            mHost = host;
        }

        public void SetDebugHost(DebugWorkspace host)
        {
            mDebugHost = host;
        }

        public void SetWorkspaceType(WorkspaceType workspaceType)
        {
            mWorkspaceType = workspaceType;
        }

        public void SetShowHiddenSteps(bool showHidden)
        {
            mShowHiddenSteps = showHidden;
        }

        public void SetIncludeDebugAuthenticate(bool includeDebugAuthenticate)
        {
            mIncludeDebugAuthenticate = includeDebugAuthenticate;
        }

        public bool HasScript()
        {
            return mScript != null;
        }

        public bool HasSelection()
        {
            return mScript != null && mScript.Selection.GetCount() > 0;
        }

        /// <summary>
        /// The debugger shows scripts read-only, and so does a script the user has no access to.
        /// </summary>
        private bool IsReadOnly()
        {
            return mDebugHost != null || mScript == null || !mScript.HasAccess();
        }

        /// <summary>
        /// With no script the rows are emptied, as the debugger does once its call stack is empty.
        /// </summary>
        public void ClearItems()
        {
            SetScriptView(null);
        }

        private void ClearRows()
        {
            mIgnoreSelectionChange = true;
            fabric.Items.Clear();
            mIgnoreSelectionChange = false;
            ClearTabbing();
            mProblemIndexes = new short[0];
            if (mScrollBarAdorner != null)
                mScrollBarAdorner.DrawIndices(null, mProblemIndexes);
        }

        #endregion

        #region Display

        /// <summary>
        /// Rebuilds every row from the host's steps and puts back the selection, breakpoints,
        /// execution pointer and problem marks. While the comment box is open the rows are kept,
        /// unless forceRenderingOfComments asks for them; the comment is then committed first.
        /// </summary>
        public void Render(bool forceRenderingOfComments)
        {
            if (mScript == null)
                return;
            if (commentPopup.IsOpen)
            {
                if (!forceRenderingOfComments)
                {
                    mRenderPending = true;
                    return;
                }
                CloseCommentWidget(null);
            }
            mRenderPending = false;
            ClearTabbing();

            ComputeProblemIndexes();
            mIgnoreSelectionChange = true;
            mScript.Render(fabric, GetAdjustedFabricWidth(false), IsReadOnly(), mIsHighContrast, true,
                           !mLineNumbers, mShowHiddenSteps, mIncludeDebugAuthenticate);
            ApplySelectionToRows();
            mIgnoreSelectionChange = false;

            RefreshBreakpointForLine();
            if (mScrollBarAdorner != null)
            {
                mScrollBarAdorner.SetColor(ProblemBrush().Color);
                mScrollBarAdorner.DrawIndices(mScript, mProblemIndexes);
            }
        }

        /// <summary>
        /// Rows go out of date while a widget is up, so the widget is moved to where its value is
        /// shown now.
        /// </summary>
        public void Restitch()
        {
            if (mCalcWidget == null)
                return;
            UIElement element = mCalcWidget.Parameter.UIElement;
            if (PresentationSource.FromVisual(element) == null)
                return;
            Point where = Helper.AdjustForDPI(element.PointToScreen(new Point()), mCalcWidget.Owner);
            mCalcWidget.Left = where.X + mCalcWidgetOffset.X;
            mCalcWidget.Top = where.Y + mCalcWidgetOffset.Y;
        }

        public void RecolorForHighContrast(bool isHighContrast)
        {
            mIsHighContrast = isHighContrast;
            rectLineNumFill.Fill = isHighContrast ? SystemColors.ControlBrush : new SolidColorBrush(Color.FromRgb(0xF1, 0xF1, 0xF1));
            fabric.Background = isHighContrast ? SystemColors.WindowBrush : Brushes.Transparent;
            Render(true);
        }

        /// <summary>
        /// The popover's screen rectangle, so that the problem marks on the scroll bar are not drawn
        /// under it; Rect.Empty once it is down.
        /// </summary>
        public void SetOverlappingRect(Rect r)
        {
            if (mScrollBarAdorner != null)
                mScrollBarAdorner.SetOverlappingRect(r);
        }

        /// <summary>
        /// Called by Script.Render for each row it lays out, and for each row shown later: a step
        /// that the host reports as a problem is framed in the problem colour.
        /// </summary>
        public void SetBackgroundColor(FabricItem item)
        {
            item.ProblemColor = Array.IndexOf(mProblemIndexes, item.Index) >= 0 ? ProblemBrush() : null;
        }

        private SolidColorBrush ProblemBrush()
        {
            IScripting scripting = mScript == null ? null : mScriptView.GetScript().GetScriptingModel();
            if (mIsHighContrast || scripting == null)
                return SystemColors.HighlightBrush;
            return new SolidColorBrush(scripting.GetColor(ColorType.kProblemColor));
        }

        private void ComputeProblemIndexes()
        {
            mProblemIndexes = new short[0];
            if (mModel == null || mScriptView == null || !mScriptView.GetScriptView().GetHighlightProblems())
                return;
            mModel.ComputeStepIndexesForScript(mScriptView.GetScriptView());
            short[] indexes = new short[0];
            if (mModel.GetProblemStepIndexesForScript(mScriptView.GetScriptView(), ref indexes) && indexes != null)
                mProblemIndexes = indexes;
        }

        /// <summary>
        /// The width a row's text may take: the list's viewport less the row border, and less the
        /// line number and toggle columns unless includeGutter.
        /// </summary>
        public double GetAdjustedFabricWidth(bool includeGutter)
        {
            ScrollViewer scrollViewer = Helper.FindVisualChild<ScrollViewer>(fabric);
            double width = (scrollViewer != null && scrollViewer.ViewportWidth > 0) ? scrollViewer.ViewportWidth : fabric.ActualWidth;
            width -= 2;
            if (!includeGutter)
                width -= rectLineNumFill.ActualWidth + rectToggleFill.ActualWidth;
            return width;
        }

        private void Fabric_Loaded(object sender, RoutedEventArgs e)
        {
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(fabric);
            if (layer == null)
                return;
            if (mTabbingAdorner == null)
            {
                mTabbingAdorner = new TabbingAdorner(fabric, Visibility.Visible);
                layer.Add(mTabbingAdorner);
            }
            ScrollViewer scrollViewer = Helper.FindVisualChild<ScrollViewer>(fabric);
            ScrollBar scrollBar = scrollViewer == null ? null : scrollViewer.Template.FindName("PART_VerticalScrollBar", scrollViewer) as ScrollBar;
            // A collapsed Auto scroll bar has no template applied yet, and so no Track.
            if (scrollBar != null)
                scrollBar.ApplyTemplate();
            if (mScrollBarAdorner == null && scrollBar != null && scrollBar.Track != null)
            {
                AdornerLayer trackLayer = AdornerLayer.GetAdornerLayer(scrollBar.Track);
                if (trackLayer != null)
                {
                    mScrollBarAdorner = new ScrollBarAdorner(scrollBar.Track);
                    trackLayer.Add(mScrollBarAdorner);
                }
            }
        }

        /// <summary>
        /// A narrower or wider list wraps the steps anew, once the layout has settled.
        /// </summary>
        private void fabric_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (!e.WidthChanged || mScript == null || mResizeRenderQueued)
                return;
            mResizeRenderQueued = true;
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                mResizeRenderQueued = false;
                if (!HasWidgetUp())
                    Render(false);
            }));
        }

        /// <summary>
        /// Keeps the view's scroll position for when its tab is shown again. A change of the
        /// rows' extent is a render, not the user scrolling, and is not kept.
        /// </summary>
        private void fabric_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (mScriptView != null && e.VerticalChange != 0 && e.ExtentHeightChange == 0)
                mScriptView.VerticalOffset = e.VerticalOffset;
        }

        public void ScrollViewToVerticalOffset(ScriptView view)
        {
            ScrollViewer scrollViewer = Helper.FindVisualChild<ScrollViewer>(fabric);
            if (scrollViewer != null && view != null)
            {
                fabric.UpdateLayout();
                scrollViewer.ScrollToVerticalOffset(view.VerticalOffset);
            }
        }

        /// <summary>
        /// The row whose container, or a part of whose template, raised an event.
        /// </summary>
        private static FabricItem RowOf(object sender)
        {
            return (sender as FrameworkElement).DataContext as FabricItem;
        }

        private void FabricRow_Loaded(object sender, RoutedEventArgs e)
        {
            FabricItem item = RowOf(sender);
            if (item == null || item.Step == null)
                return;
            if (!item.IsLoaded)
                item.IsLoaded = true;
            SetBackgroundColor(item);
        }

        private void FabricRow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            FabricItem item = RowOf(sender);
            if (item != null)
                item.ToggleLineHeight = e.NewSize.Height;
        }

        private void FabricRow_MouseEnter(object sender, MouseEventArgs e)
        {
            SetHover(sender, (item, hover) => item.StepHover = hover, true);
        }

        private void FabricRow_MouseLeave(object sender, MouseEventArgs e)
        {
            SetHover(sender, (item, hover) => item.StepHover = hover, false);
        }

        /// <summary>
        /// Marks the row of sender as hovered or not, through the setter of the part hovered.
        /// </summary>
        private static void SetHover(object sender, Action<FabricItem, bool> setHover, bool hover)
        {
            FabricItem item = RowOf(sender);
            if (item != null)
                setHover(item, hover);
        }

        #endregion

        #region Selection

        public void SetFocus()
        {
            if (HasWidgetUp())
                return;
            ListBoxItem container = fabric.SelectedItem == null ? null : fabric.ItemContainerGenerator.ContainerFromItem(fabric.SelectedItem) as ListBoxItem;
            if (container != null)
                Keyboard.Focus(container);
            else
                Keyboard.Focus(fabric);
        }

        private void fabric_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            foreach (object removed in e.RemovedItems)
            {
                FabricItem item = removed as FabricItem;
                if (item != null)
                    item.Selected = false;
            }
            foreach (object added in e.AddedItems)
            {
                FabricItem item = added as FabricItem;
                if (item != null)
                    item.Selected = true;
            }
            if (mIgnoreSelectionChange || mScript == null)
                return;

            Selection selection = mScript.Selection;
            selection.Clear();
            foreach (object selected in fabric.SelectedItems)
            {
                selection.Add(((FabricItem)selected).Index);
            }
            ClearTabbing();
            RaiseSelectionChanged();
        }

        /// <summary>
        /// Marks the rows of the script's selection as selected in the list, without raising
        /// SelectionChanged.
        /// </summary>
        private void ApplySelectionToRows()
        {
            bool ignore = mIgnoreSelectionChange;
            mIgnoreSelectionChange = true;
            fabric.SelectedItems.Clear();
            if (mScript != null)
            {
                foreach (short index in mScript.Selection.GetItems())
                {
                    if (index >= 0 && index < fabric.Items.Count)
                        fabric.SelectedItems.Add(fabric.Items[index]);
                }
            }
            mIgnoreSelectionChange = ignore;
        }

        public void SaveSelectionInto(Selection selection)
        {
            selection.Clear();
            if (mScript == null)
                return;
            foreach (short index in mScript.Selection.GetItems())
            {
                selection.Add(index);
            }
        }

        public void RestoreSelectionFrom(Selection selection)
        {
            if (mScript == null)
                return;
            Selection copy = new Selection();
            foreach (short index in selection.GetItems())
            {
                copy.Add(index);
            }
            mScript.Selection = copy;
            ApplySelectionToRows();
            ScrollSelectionIntoView();
            RaiseSelectionChanged();
        }

        /// <summary>
        /// Drops selected indexes past the last row, selecting the last row instead when none is
        /// left. Returns true if the selection had to change.
        /// </summary>
        public bool ResetSelection()
        {
            if (mScript == null)
                return false;
            short[] items = mScript.Selection.GetItems();
            Selection kept = new Selection();
            foreach (short index in items)
            {
                if (index >= 0 && index < fabric.Items.Count)
                    kept.Add(index);
            }
            if (kept.GetCount() == items.Length)
                return false;
            if (kept.GetCount() == 0 && items.Length > 0 && fabric.Items.Count > 0)
                kept.Add((short)(fabric.Items.Count - 1));
            mScript.Selection = kept;
            ApplySelectionToRows();
            return true;
        }

        public void SelectAll()
        {
            fabric.SelectAll();
        }

        public void ScrollIntoView(FabricItem item)
        {
            fabric.ScrollIntoView(item);
            fabric.UpdateLayout();
            // a row is built when its container loads; one needed at once is built here
            if (!item.IsLoaded && item.Step != null)
                item.IsLoaded = true;
        }

        public void ScrollSelectionIntoView()
        {
            if (fabric.SelectedItem != null)
                ScrollIntoView(fabric.SelectedItem as FabricItem);
        }

        private FabricItem SelectedRow()
        {
            if (mScript == null || mScript.Selection.GetCount() == 0)
                return null;
            short index = mScript.GetSelectedIndex();
            return index < fabric.Items.Count ? fabric.Items[index] as FabricItem : null;
        }

        private IScriptStep SelectedStep()
        {
            FabricItem item = SelectedRow();
            return item == null ? null : mScript.GetScriptStep(item.Index);
        }

        #endregion

        #region Editing

        /// <summary>
        /// After an edit the rows are rendered from the host's steps again, with the script's new
        /// selection in view.
        /// </summary>
        private void AfterEdit()
        {
            mScript.CalcScriptCollapseStatus();
            Render(true);
            ScrollSelectionIntoView();
            RaiseSelectionChanged();
        }

        private bool CanEdit()
        {
            if (mScript == null || IsReadOnly())
                return false;
            CloseWidgets();
            return true;
        }

        /// <summary>
        /// Runs an edit on the script when it may be edited, and renders it again when the host
        /// made the change.
        /// </summary>
        private void Edit(Func<bool> command)
        {
            if (CanEdit() && command())
                AfterEdit();
        }

        public void AddStep(verbType stepID, int pluginID, int externalID)
        {
            Edit(() => mScript.AddStep(stepID, pluginID, externalID));
        }

        public void CutSelection()
        {
            if (CanEdit() && HasSelection())
            {
                mScript.CutSelection();
                AfterEdit();
            }
        }

        public void CopySelection()
        {
            if (HasSelection())
                mScript.CopySelection();
        }

        public void PasteSteps()
        {
            Edit(() => mScript.PasteSteps());
        }

        public void DeleteSelection()
        {
            Edit(() => mScript.DeleteSelection());
        }

        public void DuplicateSelection()
        {
            Edit(() => mScript.DuplicateSelection());
        }

        public void DisableSelection()
        {
            Edit(() => HasSelection() && mScript.DisableSelection());
        }

        public void DoUndo()
        {
            Edit(() => mScript.DoUndo());
        }

        public void DoRedo()
        {
            Edit(() => mScript.DoRedo());
        }

        public string GetUndoCommandText(bool bReturnCantUndo)
        {
            return mScript == null ? string.Empty : mScript.GetUndoCommandText(bReturnCantUndo);
        }

        public string GetRedoCommandText(bool bReturnCantRedo)
        {
            return mScript == null ? string.Empty : mScript.GetRedoCommandText(bReturnCantRedo);
        }

        public string GetDisableStepsCommandText()
        {
            return mScript == null ? string.Empty : mScript.GetDisableStepsCommandText();
        }

        /// <summary>
        /// Adds a comment step after the selection and opens its text for typing.
        /// </summary>
        public void InsertComment()
        {
            if (!CanEdit() || !mScript.AddStep(verbType.vComment, 0, 0))
                return;
            AfterEdit();
            FabricItem item = SelectedRow();
            if (item == null)
                return;
            ScrollIntoView(item);
            int index = FirstTabStop(item);
            if (index >= 0)
                ShowCommentWidget(item.GetParameter(index), true);
        }

        public void ToggleBreakpointsOnSelection()
        {
            if (mScript != null && mScript.ToggleBreakpointOnSelection())
                RefreshBreakpointForLine();
        }

        /// <summary>
        /// Reads the breakpoints of all rows from the script again, and in the debugger puts the
        /// execution pointer back on its row.
        /// </summary>
        public void RefreshBreakpointForLine()
        {
            if (mScript == null)
                return;
            IScript script = mScriptView.GetScript();
            foreach (object row in fabric.Items)
            {
                FabricItem item = (FabricItem)row;
                bool hasBreakpoint = script.GetBreakpoint(item.Index);
                if (item.HasBreakpoint != hasBreakpoint)
                    item.HasBreakpoint = hasBreakpoint;
            }
            if (mDebugHost != null)
                SetExecutionPointer(mDebugHost.GetExecutionPointerIndex(), mExecutionPointerActive);
        }

        public void SetExecutionPointer(short index, bool isActive)
        {
            mExecutionPointerActive = isActive;
            if (index >= 0 && index < fabric.Items.Count)
                ((FabricItem)fabric.Items[index]).SetExecutionPointer(isActive);
        }

        #endregion

        #region Collapse and expand

        private void CollapseCommand(Action<short> command)
        {
            if (mScript == null || !HasSelection())
                return;
            CloseWidgets();
            command(mScript.GetSelectedIndex());
            AfterEdit();
        }

        public void CollapseStep()
        {
            CollapseCommand(index => mScript.CollapseStep(index));
        }

        public void ExpandStep()
        {
            CollapseCommand(index => mScript.ExpandStep(index));
        }

        public void CollapseSubSteps()
        {
            CollapseCommand(index => mScript.CollapseSubSteps(index));
        }

        public void ExpandSubSteps()
        {
            CollapseCommand(index => mScript.ExpandSubSteps(index));
        }

        private void AllStepsCommand(Action command)
        {
            if (mScript == null)
                return;
            CloseWidgets();
            command();
            AfterEdit();
        }

        public void CollapseAllSteps()
        {
            AllStepsCommand(() => mScript.CollapseAllSteps());
        }

        public void ExpandAllSteps()
        {
            AllStepsCommand(() => mScript.ExpandAllSteps());
        }

        public bool IsCollapsableItemSelected()
        {
            IScriptStep step = SelectedStep();
            return step != null && step.IsCollapsableStep();
        }

        public bool IsCollapsedItemSelected()
        {
            IScriptStep step = SelectedStep();
            return step != null && step.IsCollapsableStep() && step.IsCollapsed();
        }

        public bool IsExpandedItemSelected()
        {
            IScriptStep step = SelectedStep();
            return step != null && step.IsCollapsableStep() && !step.IsCollapsed();
        }

        /// <summary>
        /// Expands each collapsed block that hides the step at stepIndex, so its row can be
        /// selected.
        /// </summary>
        public void ExpandAllCollapsedUpLevelSteps(short stepIndex)
        {
            if (mScript == null)
                return;
            bool expanded = false;
            for (short index = (short)(stepIndex - 1); index >= 0; --index)
            {
                IScriptStep step = mScript.GetScriptStep(index);
                if (step != null && step.IsCollapsed() && mScript.GetCollaspedSectionEndIndex(index) >= stepIndex)
                {
                    mScript.ExpandStep(index);
                    expanded = true;
                }
            }
            if (expanded)
                AfterEdit();
        }

        /// <summary>
        /// The toggle beside a block's first step collapses or expands it; with Ctrl on an If step
        /// every collapsable step up to its End If follows.
        /// </summary>
        private void Toggle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            FabricItem item = RowOf(sender);
            if (mScript == null || item == null || !(item.IsCollapsableStep || (item.IsStepDisabled && item.IsCollapsableDisabledStep)))
                return;
            e.Handled = true;
            CloseWidgets();
            if ((Keyboard.Modifiers & ModifierKeys.Control) != 0 && item.IsIfStep())
                mScript.ToggleAllCollapsableStepsBetweenIfAndEndIf(item.Index);
            else
                mScript.ToggleCollapse(item.Index, true);
            AfterEdit();
        }

        private void Toggle_MouseEnter(object sender, MouseEventArgs e)
        {
            SetHover(sender, (item, hover) => item.ToggleIconHover = hover, true);
        }

        private void Toggle_MouseLeave(object sender, MouseEventArgs e)
        {
            SetHover(sender, (item, hover) => item.ToggleIconHover = hover, false);
        }

        #endregion

        #region Parameters and tabbing

        /// <summary>
        /// The parameters a row holds: one for each visible parameter except optional labels, in
        /// the order Parameter.RenderTo added them.
        /// </summary>
        private static int ParameterCount(FabricItem item)
        {
            int count = 0;
            foreach (IScriptStepParameter parameter in item.Step.GetVisibleParameters())
            {
                if (!(parameter.GetParameterType() == ParameterType.kLabel && parameter.IsOptional()))
                    ++count;
            }
            return item.IsLoaded ? count : 0;
        }

        private static int FirstTabStop(FabricItem item)
        {
            int count = ParameterCount(item);
            for (int index = 0; index < count; ++index)
            {
                if (item.GetParameter(index).IsHyperlink)
                    return index;
            }
            return -1;
        }

        /// <summary>
        /// Text, variable and comment values are typed in the comment box; the others open what
        /// Parameter.Activate opens for them.
        /// </summary>
        private static bool IsTypedInCommentBox(Parameter parameter)
        {
            ParameterType type = parameter.GetParameterType();
            return type == ParameterType.kText || type == ParameterType.kVariable || type == ParameterType.kComment;
        }

        /// <summary>
        /// A click on a value runs Parameter.Activate first; values typed in place then get the
        /// comment box.
        /// </summary>
        private void fabric_HyperlinkClick(object sender, RoutedEventArgs e)
        {
            Hyperlink link = e.OriginalSource as Hyperlink;
            FabricItem item = SelectedRow();
            if (link == null || item == null)
                return;
            int count = ParameterCount(item);
            for (int index = 0; index < count; ++index)
            {
                Parameter parameter = item.GetParameter(index);
                if (parameter.UIElement == link.Parent)
                {
                    mTabIndex = index;
                    DrawTabbing(item);
                    if (IsTypedInCommentBox(parameter))
                        ShowCommentWidget(parameter, false);
                    return;
                }
            }
        }

        /// <summary>
        /// After a value changed, the keyboard focus frame goes to the selected step's parameter
        /// with that ID, which the new render built anew.
        /// </summary>
        public void TabToParameterWithID(int id)
        {
            FabricItem item = SelectedRow();
            if (item == null)
                return;
            ScrollIntoView(item);
            int count = ParameterCount(item);
            for (int index = 0; index < count; ++index)
            {
                if (item.GetParameter(index).GetIScriptStepParameter().GetID() == id)
                {
                    mTabIndex = index;
                    DrawTabbing(item);
                    return;
                }
            }
        }

        /// <summary>
        /// Tab moves through the selected step's values and then to its plus or calc badge; Shift
        /// goes back. Returns false when the step has nothing to tab to.
        /// </summary>
        internal bool MoveTab(bool forward)
        {
            FabricItem item = fabric.SelectedItems.Count == 1 ? SelectedRow() : null;
            if (item == null || IsReadOnly())
                return false;
            int count = ParameterCount(item);
            bool hasBadge = item.PlusVisibility == Visibility.Visible;
            int stops = count + (hasBadge ? 1 : 0);
            if (stops == 0)
                return false;
            int index = mTabIndex;
            for (int tries = 0; tries < stops; ++tries)
            {
                index = forward ? (index + 1) % stops : (index <= 0 ? stops - 1 : index - 1);
                if (index == count || item.GetParameter(index).IsHyperlink)
                {
                    mTabIndex = index;
                    DrawTabbing(item);
                    return true;
                }
            }
            return false;
        }

        private void DrawTabbing(FabricItem item)
        {
            int count = ParameterCount(item);
            if (mTabRow != null && mTabRow != item)
                mTabRow.TabbedIntoPlus = false;
            mTabRow = item;
            item.TabbedIntoPlus = mTabIndex == count;
            if (mTabbingAdorner == null)
                return;
            if (mTabIndex < 0 || mTabIndex >= count)
            {
                mTabbingAdorner.ClearFeedback();
                return;
            }
            Parameter parameter = item.GetParameter(mTabIndex);
            Rect r = item.GetRect(mTabIndex);
            if (r.IsEmpty || item.RichText == null || PresentationSource.FromVisual(item.RichText) == null)
            {
                mTabbingAdorner.ClearFeedback();
                return;
            }
            r.Offset((Vector)item.RichText.TranslatePoint(new Point(), fabric));
            mTabbingAdorner.DrawActiveParameter(r, parameter.IsRequired() && !parameter.IsSpecified());
        }

        private void ClearTabbing()
        {
            if (mTabRow != null)
                mTabRow.TabbedIntoPlus = false;
            mTabRow = null;
            mTabIndex = -1;
            if (mTabbingAdorner != null)
                mTabbingAdorner.ClearFeedback();
        }

        /// <summary>
        /// Activates what Tab reached: a value, or the badge.
        /// </summary>
        private bool ActivateTabStop(bool fromKeyboard)
        {
            FabricItem item = SelectedRow();
            if (item == null || mTabIndex < 0)
                return false;
            if (mTabIndex == ParameterCount(item))
            {
                ActivateBadge(item, null, fromKeyboard);
                return true;
            }
            Parameter parameter = item.GetParameter(mTabIndex);
            if (item.ActivateParameter(mTabIndex) && IsTypedInCommentBox(parameter))
                ShowCommentWidget(parameter, false);
            return true;
        }

        /// <summary>
        /// The plus badge opens the host's popover of optional settings; the calc badge of a step
        /// whose one parameter is a calculation opens that calculation's dialog.
        /// </summary>
        private void ActivateBadge(FabricItem item, ContentControl badge, bool fromKeyboard)
        {
            if (IsReadOnly())
                return;
            if (item.HasPlus)
            {
                if (mHost == null)
                    return;
                if (badge == null)
                {
                    badge = fabric.ItemContainerGenerator.ContainerFromItem(item) as ListBoxItem;
                }
                if (badge != null)
                    mHost.ShowPopover(badge, item.Step, item, fromKeyboard);
            }
            else if (item.HasCalcBadge)
            {
                int count = ParameterCount(item);
                if (count > 0)
                    item.GetParameter(count - 1).Activate(null, null);
            }
        }

        private void Plus_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            FabricItem item = RowOf(sender);
            if (item == null)
                return;
            e.Handled = true;
            fabric.SelectedItem = item;
            ActivateBadge(item, (ContentControl)sender, false);
        }

        private void Plus_MouseEnter(object sender, MouseEventArgs e)
        {
            SetHover(sender, (item, hover) => item.PlusIconHover = hover, true);
        }

        private void Plus_MouseLeave(object sender, MouseEventArgs e)
        {
            SetHover(sender, (item, hover) => item.PlusIconHover = hover, false);
        }

        /// <summary>
        /// Outlines the value under the mouse, grey on a disabled step and red where a required
        /// value is missing.
        /// </summary>
        private void DrawHover(MouseEventArgs e)
        {
            if (mTabbingAdorner == null)
                return;
            ListBoxItem container = Helper.FindVisualAncestor<ListBoxItem>(e.OriginalSource as DependencyObject);
            FabricItem item = container == null ? null : container.Content as FabricItem;
            if (item == null || !item.IsLoaded || item.RichText == null || PresentationSource.FromVisual(item.RichText) == null)
            {
                mTabbingAdorner.ClearHoverFeedback();
                return;
            }
            double gutter = rectLineNumFill.ActualWidth + rectToggleFill.ActualWidth;
            Point p = e.GetPosition(item.RichText);
            p.X += gutter;
            Parameter parameter = item.GetParameterFromPoint(p);
            Rect? r = item.IsPointOverValue(p);
            if (parameter == null || r == null)
            {
                mTabbingAdorner.ClearHoverFeedback();
                return;
            }
            Rect hover = r.Value;
            hover.X -= gutter;
            hover.Offset((Vector)item.RichText.TranslatePoint(new Point(), fabric));
            mTabbingAdorner.DrawHoverParameter(hover, parameter.IsRequired() && !parameter.IsSpecified(), !item.Step.IsEnabled());
        }

        private void fabric_MouseLeave(object sender, MouseEventArgs e)
        {
            if (mTabbingAdorner != null)
                mTabbingAdorner.ClearHoverFeedback();
        }

        private void fabric_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (mScript == null)
                return;
            switch (e.Key)
            {
                case Key.Tab:
                    if (MoveTab((Keyboard.Modifiers & ModifierKeys.Shift) == 0))
                        e.Handled = true;
                    break;
                case Key.Return:
                    if (ActivateTabStop(true))
                        e.Handled = true;
                    else if (mHost != null && mHost.HandleEnterKey())
                        e.Handled = true;
                    break;
                case Key.Space:
                    if (ActivateTabStop(true))
                        e.Handled = true;
                    break;
                case Key.Escape:
                    if (mTabIndex >= 0)
                    {
                        ClearTabbing();
                        e.Handled = true;
                    }
                    break;
            }
        }

        #endregion

        #region Widgets

        public bool HasWidgetUp()
        {
            return mCalcWidget != null || mListWidget != null || commentPopup.IsOpen;
        }

        private void CloseWidgets()
        {
            CloseCalcWidget(true);
            CloseListWidget(-1, false);
            CloseCommentWidget(null);
        }

        /// <summary>
        /// Commits what an open widget holds, as when focus leaves the step editor.
        /// </summary>
        public void KillFocus()
        {
            CloseWidgets();
            ClearTabbing();
        }

        /// <summary>
        /// A widget's edit ends: a changed value marks the snapshot taken when it opened as used,
        /// otherwise that snapshot is dropped and the editing the parameter started is aborted.
        /// </summary>
        private static void EndWidgetEdit(Parameter parameter, bool changed)
        {
            Script script = parameter.GetStep().GetScript();
            if (changed)
            {
                script.SMU_SetWasCommandModified(true);
            }
            else
            {
                script.SMU_DeleteLastCommandIfNotNeeded();
                script.AbortEditing();
            }
        }

        /// <summary>
        /// Parameter.ShowCalcWidget placed the widget over the value; it is shown here.
        /// </summary>
        public void ShowCalcWidget(CalcWidget calcWidget)
        {
            CloseListWidget(-1, false);
            CloseCommentWidget(null);
            CloseCalcWidget(true);
            mCalcWidget = calcWidget;
            calcWidget.SetFabric(this);
            UIElement element = calcWidget.Parameter.UIElement;
            Point where = Helper.AdjustForDPI(element.PointToScreen(new Point()), calcWidget.Owner);
            mCalcWidgetOffset = new Point(calcWidget.Left - where.X, calcWidget.Top - where.Y);
            calcWidget.Show();
            calcWidget.textBox.Focus();
        }

        /// <summary>
        /// Closes the calc widget. With commit, a changed formula is checked first: one the host
        /// refuses keeps the widget up and false is returned.
        /// </summary>
        public bool CloseCalcWidget(bool commit)
        {
            CalcWidget widget = mCalcWidget;
            if (widget == null || mClosingCalcWidget)
                return true;
            mClosingCalcWidget = true;
            Parameter parameter = widget.Parameter;
            string text = widget.textBox.Text;
            bool changed = commit && text != parameter.GetValue();
            if (changed && !parameter.ValidateValue(text))
            {
                mClosingCalcWidget = false;
                widget.textBox.Focus();
                return false;
            }
            mCalcWidget = null;
            parameter.RestoreUIElementProperties();
            parameter.CalcWidgetShown = false;
            widget.Close();
            EndWidgetEdit(parameter, changed && parameter.SetValue(text));
            mClosingCalcWidget = false;
            SetFocus();
            return true;
        }

        public void ShowListWidget(ListWidget listWidget)
        {
            CloseCalcWidget(true);
            CloseCommentWidget(null);
            CloseListWidget(-1, false);
            mListWidget = listWidget;
            listWidget.SetFabric(this);
            listWidget.Show();
        }

        /// <summary>
        /// Closes the list widget; with commit the choice at listIndex becomes the value.
        /// </summary>
        public void CloseListWidget(int listIndex, bool commit)
        {
            ListWidget widget = mListWidget;
            if (widget == null)
                return;
            mListWidget = null;
            Parameter parameter = widget.Parameter;
            int id = parameter.GetIScriptStepParameter().GetID();
            widget.Close();
            bool changed = commit && listIndex != -1 && parameter.SetListIndex(listIndex);
            EndWidgetEdit(parameter, changed);
            if (changed)
                TabToParameterWithID(id);
            SetFocus();
        }

        /// <summary>
        /// Opens the comment box over a text value. From the keyboard or a click Parameter.Activate
        /// has taken the undo snapshot already; a new comment step takes its own.
        /// </summary>
        private void ShowCommentWidget(Parameter parameter, bool takeSnapshot)
        {
            if (!parameter.GetIScriptStepParameter().StartEditing())
                return;
            if (takeSnapshot)
                parameter.GetStep().GetScript().SMU_TakeSnapShot();
            mCommentParameter = parameter;
            UIElement element = parameter.UIElement;
            Point at = element.TranslatePoint(new Point(), this);
            commentPopup.PlacementTarget = this;
            commentPopup.HorizontalOffset = at.X;
            commentPopup.VerticalOffset = at.Y - 2;
            commentBox.Width = Math.Max(120, GetAdjustedFabricWidth(true) - at.X);
            commentBox.Text = parameter.GetValue();
            commentPopup.IsOpen = true;
            commentBox.Focus();
            commentBox.SelectAll();
        }

        /// <summary>
        /// Closes the comment box and commits its text; e is the key or focus event that closed
        /// it, or null when it is closed from outside.
        /// </summary>
        public void CloseCommentWidget(RoutedEventArgs e)
        {
            EndCommentWidget(true);
            if (e != null)
                e.Handled = true;
        }

        private void EndCommentWidget(bool commit)
        {
            Parameter parameter = mCommentParameter;
            if (parameter == null)
                return;
            mCommentParameter = null;
            string text = commentBox.Text;
            commentPopup.IsOpen = false;
            bool changed = commit && text != parameter.GetValue() && parameter.SetValue(text);
            EndWidgetEdit(parameter, changed);
            if (mRenderPending)
                Render(true);
            SetFocus();
        }

        /// <summary>
        /// Enter commits and Shift+Enter starts a new line; Escape leaves the value as it was; Tab
        /// commits and moves on.
        /// </summary>
        private void commentBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && (Keyboard.Modifiers & ModifierKeys.Shift) == 0)
            {
                CloseCommentWidget(e);
            }
            else if (e.Key == Key.Escape)
            {
                EndCommentWidget(false);
                e.Handled = true;
            }
            else if (e.Key == Key.Tab)
            {
                int id = mCommentParameter.GetIScriptStepParameter().GetID();
                CloseCommentWidget(e);
                TabToParameterWithID(id);
                MoveTab((Keyboard.Modifiers & ModifierKeys.Shift) == 0);
            }
        }

        private void commentBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (commentPopup.IsOpen)
                CloseCommentWidget(null);
        }

        #endregion

        #region Dragging steps

        private void fabric_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            CloseWidgets();
            mDragStart = e.GetPosition(fabric);
            ListBoxItem container = Helper.FindVisualAncestor<ListBoxItem>(e.OriginalSource as DependencyObject);
            Run run = e.OriginalSource as Run;
            mMayDrag = container != null && container.IsSelected && !(e.OriginalSource is Hyperlink || (run != null && run.Parent is Hyperlink));
            // A plain click on a selected row makes the ListBox select that row alone; the drag
            // puts the whole selection back, so every selected step moves.
            mDragSelection = new Selection();
            if (mMayDrag && Keyboard.Modifiers == ModifierKeys.None)
                SaveSelectionInto(mDragSelection);
        }

        private void fabric_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            DrawHover(e);
            if (e.LeftButton != MouseButtonState.Pressed || !mMayDrag || IsDragging)
                return;
            Vector moved = e.GetPosition(fabric) - mDragStart;
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;
            mMayDrag = false;
            if (!HasSelection() || IsReadOnly() || (mModel != null && !mModel.CanInteract()))
                return;
            if (mDragSelection.GetCount() > mScript.Selection.GetCount())
            {
                // Put back in place, without scrolling the rows under the mouse.
                mScript.Selection = mDragSelection;
                ApplySelectionToRows();
                RaiseSelectionChanged();
            }

            ScrollViewer scrollViewer = Helper.FindVisualChild<ScrollViewer>(fabric);
            mDropAdorner = new FabricInsertionAdorner(fabric, scrollViewer == null ? Visibility.Collapsed : scrollViewer.ComputedVerticalScrollBarVisibility);
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(fabric);
            if (layer != null)
                layer.Add(mDropAdorner);
            IsDragging = true;
            // DoDragDrop returns once the drop is done or cancelled.
            DragDrop.DoDragDrop(fabric, new DataObject(kFabricDragFormat, this), DragDropEffects.Move);
            IsDragging = false;
            if (layer != null)
                layer.Remove(mDropAdorner);
            mDropAdorner = null;
        }

        /// <summary>
        /// The row the dragged steps go before: the first shown row whose middle is below the
        /// point, or the end. line is where the insertion line is drawn.
        /// </summary>
        private int DropIndexFromPoint(Point p, out Point line)
        {
            double gutter = rectLineNumFill.ActualWidth + rectToggleFill.ActualWidth;
            line = new Point(gutter, 0);
            for (int index = 0; index < fabric.Items.Count; ++index)
            {
                ListBoxItem container = fabric.ItemContainerGenerator.ContainerFromIndex(index) as ListBoxItem;
                if (container == null || !container.IsVisible)
                    continue;
                Point top = container.TranslatePoint(new Point(), fabric);
                line = new Point(gutter, top.Y + container.ActualHeight);
                if (p.Y < top.Y + container.ActualHeight / 2)
                {
                    line.Y = top.Y;
                    return index;
                }
            }
            return fabric.Items.Count;
        }

        private bool IsOwnDrag(DragEventArgs e)
        {
            return IsDragging && e.Data.GetDataPresent(kFabricDragFormat) && e.Data.GetData(kFabricDragFormat) == this;
        }

        private void fabric_DragOver(object sender, DragEventArgs e)
        {
            e.Handled = true;
            if (!IsOwnDrag(e) || mDropAdorner == null)
            {
                e.Effects = DragDropEffects.None;
                return;
            }
            Point p = e.GetPosition(fabric);
            ScrollViewer scrollViewer = Helper.FindVisualChild<ScrollViewer>(fabric);
            if (scrollViewer != null)
            {
                if (p.Y < 10)
                    scrollViewer.LineUp();
                else if (p.Y > fabric.ActualHeight - 10)
                    scrollViewer.LineDown();
            }
            Point line;
            DropIndexFromPoint(p, out line);
            mDropAdorner.DrawFeedback(line);
            e.Effects = DragDropEffects.Move;
        }

        private void fabric_DragLeave(object sender, DragEventArgs e)
        {
            if (mDropAdorner != null)
                mDropAdorner.DrawFolderFeedback(new Rect());
        }

        /// <summary>
        /// The selected steps move before the row under the point, and stay selected there.
        /// </summary>
        private void fabric_Drop(object sender, DragEventArgs e)
        {
            e.Handled = true;
            if (!IsOwnDrag(e))
                return;
            Point line;
            int target = DropIndexFromPoint(e.GetPosition(fabric), out line);
            short count = mScript.Selection.GetCount();
            if (!mScript.MoveSelection(ref target))
                return;
            Selection moved = new Selection();
            for (int index = target; index < target + count; ++index)
            {
                moved.Add((short)index);
            }
            mScript.Selection = moved;
            mScript.SaveStepSelectionAfterCommand(moved);
            AfterEdit();
        }

        #endregion
    }
}
