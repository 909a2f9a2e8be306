/*
 * Hosts a script debugger window that shows a call-stack list, a read-only rendering of the
 * selected frame's script steps, an error line, toolbar buttons and a data viewer, all backed by
 * an IScriptDebuggerManagedModel. The model reports changes through HandleUpdate, which sends each
 * DebuggerNotification to a rebuild or update routine; call-stack notifications go through a 250
 * ms timer so a burst of them ends in a single RebuildAll. UpdateCommandEnablements copies command
 * enablement from the model into cached bool fields, and the routed-command CanExecute handlers
 * only return those fields, so the cache must be refreshed whenever the model's state may have
 * changed. User actions go back to the model through HandleCommand or its setters, and the
 * affected icons are then refreshed. RebuildCallStack and RebuildFabric share mFrames and the
 * flags mShouldRebuildFabric and mInRebuildFabric, which keep one call-stack rebuild from
 * rendering the script view more than once.
 */
using WindowsUI.Common;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace WindowsUI.Scripting
{
    /// <summary>
    /// Interaction logic for DebugWorkspace.xaml
    /// </summary>
    public partial class DebugWorkspace : FMWindow
    {
        /// <summary>
        /// Passed unchanged to the FMWindow base constructor as its first argument.
        /// </summary>
        private const int IDD_SCRIPT_DEBUG = 6515;

        /// <summary>
        /// Every query, command and selection change in this window goes through this model.
        /// </summary>
        private IScriptDebuggerManagedModel mModel;
        /// <summary>
        /// The last array returned by GetStackFrames. RebuildCallStack adds items to callStack in
        /// this order, so a list index equals an index into this array.
        /// </summary>
        private IStackFrame[] mFrames;
        /// <summary>
        /// Cached so the system-parameter handler recolors only when high contrast actually
        /// switches on or off.
        /// </summary>
        private bool mIsHighContrast;
        /// <summary>
        /// This and the following enablement flags are written only by UpdateCommandEnablements and
        /// read by the matching CanExecute handlers.
        /// </summary>
        private bool mIsEditScriptEnabled;
        private bool mIsToggleBreakpointEnabled;
        private bool mIsContinueEnabled;
        private bool mIsHaltEnabled;
        private bool mIsStepOverEnabled;
        private bool mIsStepInEnabled;
        private bool mIsStepOutEnabled;
        private bool mIsSetStepEnabled;
        private bool mIsAuthenticateEnabled;

        /// <summary>
        /// The number of delayed rebuild requests since the timer was last started. A nonzero value
        /// means a tick is pending. The tick handler and RebuildFabric both reset it to zero.
        /// </summary>
        private long mRebuildAllDisplayCount;
        /// <summary>
        /// Used as a one-shot timer: RebuildAll_Delayed starts it and the tick handler stops it
        /// before doing any work.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer mRebuildAllDisplayTimer = new System.Windows.Threading.DispatcherTimer();
        /// <summary>
        /// While false, selecting a call-stack entry updates the model but does not render the
        /// script. RebuildAll clears it around RebuildCallStack.
        /// </summary>
        private bool mShouldRebuildFabric = true;
        /// <summary>
        /// Guards against re-entrant calls. RebuildFabric sets it on entry and clears it at the
        /// end.
        /// </summary>
        private bool mInRebuildFabric;
        /// <summary>
        /// The call stack's last seen vertical scroll bar visibility. GetCallStackItemWidth
        /// subtracts the scroll bar's width only while this is Visible.
        /// </summary>
        private System.Windows.Visibility mCallStackScrollBarVisibility = System.Windows.Visibility.Collapsed;

        /// <summary>
        /// Native call used by OnActivated to raise this window above the others.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool BringWindowToTop(IntPtr hWnd);

        public DebugWorkspace(IScriptDebuggerManagedModel model)
            // A resizable window with its close button and without minimize and maximize buttons.
            : base(IDD_SCRIPT_DEBUG, resize: true, minimizeBox: false, maximizeBox: false, model)
        {
            // The model must be stored before any of the calls below, because several of them read
            // it.
            mModel = model;

            InitializeComponent();

            Title = mModel.GetDialogTitle();

            // Kept hidden until RebuildFabric finds a frame that yields no script view.
            unprivilegedGrid.Visibility = Visibility.Hidden;

            // Reads the current setting, applies it, then subscribes to later changes. The
            // subscription is to a static event, so Window_Closed removes it.
            mIsHighContrast = SystemParameters.HighContrast;
            RecolorForHighContrast();
            SystemParameters.StaticPropertyChanged += new PropertyChangedEventHandler(SystemParameters_StaticPropertyChanged);

            // The data viewer is driven by the same model, with its authenticate control turned
            // off.
            dataViewerControl.SetModel(model);
            dataViewerControl.ShowAuthenticate(false);
            // A step selected in the rendered script is pushed into the model as the selected
            // step.
            fabricControl.SelectionChanged += new System.EventHandler(this.fabricControl_SelectionChanged);
            mRebuildAllDisplayTimer.Tick += new System.EventHandler(this.timer_RebuildAllDisplayTick);
            mRebuildAllDisplayTimer.Interval = TimeSpan.FromMilliseconds(250); // quarter second delay
        }

        #region Mostly Model-Driven Updates


        /// <summary>
        /// The index is cast to short. An empty selection (-1) reaches the model as -1.
        /// </summary>
        private void fabricControl_SelectionChanged(object sender, EventArgs e)
        {
            mModel.SetSelectedStepIndex((short)fabricControl.SelectedIndex);
            UpdateCommandEnablements();
        }

        private void SystemParameters_StaticPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other system parameters raise this same event. The comparison with the cached value
            // stops a recolor when the property did not really change.
            if ((e.PropertyName == nameof(SystemParameters.HighContrast)) && (SystemParameters.HighContrast != mIsHighContrast))
            {
                mIsHighContrast = SystemParameters.HighContrast;
                RecolorForHighContrast();
            }
        }

        public short GetExecutionPointerIndex()
        {
            return mModel.GetExecutionPointerIndex();
        }

        /// <summary>
        /// Maps each notification to the smallest set of refreshes it needs. Only kCallStack is
        /// delayed; kAll rebuilds at once. kDataViewDisplayState refreshes the toolbar without
        /// logging, and kWorkspaceModality does nothing here.
        /// </summary>
        public void HandleUpdate(DebuggerNotification notification)
        {
            switch (notification)
            {
                case DebuggerNotification.kAll:             { RebuildAll(); mModel.UpdateDataViewer(); Strings.Log("DebuggerNotification . kAll"); break; }
                case DebuggerNotification.kErrorState:      { UpdateError(); UpdatePauseOnError(); Strings.Log("DebuggerNotification . kErrorState"); break; }
                case DebuggerNotification.kTriggerState:    { UpdateScriptTriggerIcon(); UpdateCommandEnablements(); Strings.Log("DebuggerNotification . kTriggerState"); break; }
                case DebuggerNotification.kCallStack:       { RebuildAll_Delayed(); mModel.UpdateDataViewer(); Strings.Log("DebuggerNotification . kCallStack"); break; }
                case DebuggerNotification.kScript:          { RebuildFabric(); mModel.UpdateDataViewer(); Strings.Log("DebuggerNotification . kScript"); break; }
                // Moves only the model's selected step onto the execution pointer. The rendered
                // script's own selection is not touched here.
                case DebuggerNotification.kExecutionLine:   { mModel.SetSelectedStepIndex(mModel.GetExecutionPointerIndex()); mModel.UpdateDataViewer(); Strings.Log("DebuggerNotification . kExecutionLine"); break; }
                case DebuggerNotification.kCurrentLine:     { UpdateError(); fabricControl.RefreshBreakpointForLine(); Strings.Log("DebuggerNotification . kCurrentLine"); break; }
                case DebuggerNotification.kAuthenticationState: { RebuildCallStack(); UpdateAuthenticateIcon(); UpdateCommandEnablements(); mModel.UpdateDataViewer(); Strings.Log("DebuggerNotification . kAuthenticationState"); break; }
                case DebuggerNotification.kDataViewDisplayState: { UpdateToolbarIconsAndTooltips(); break; }
                case DebuggerNotification.kBringToFront:    { fabricControl.SetFocus(); Strings.Log("DebuggerNotification . kBringToFront"); break; }
                case DebuggerNotification.kUIForWindowActivated: { UpdateAuthenticateIcon(); UpdateCommandEnablements(); Strings.Log("DebuggerNotification . kUIForWindowActivated"); break; }
                case DebuggerNotification.kWorkspaceModality: { break; }

                // Any value not listed above falls through to the kInvalid branch and is only
                // logged.
                default:
                case DebuggerNotification.kInvalid:         { Strings.Log("DebuggerNotification . kInvalid"); break; }
            }
        }

        /// <summary>
        /// Stops the timer first so each burst produces at most one tick. The count check skips the
        /// rebuild if the count has already been cleared.
        /// </summary>
        private void timer_RebuildAllDisplayTick(object sender, EventArgs e)
        {
            mRebuildAllDisplayTimer.Stop();
            if (mRebuildAllDisplayCount > 0)
            {
                mRebuildAllDisplayCount = 0;
                RebuildAll();
            }
        }

        /// <summary>
        /// Only the first request of a burst starts the timer. For example, three kCallStack
        /// notifications 50 ms apart raise the count to 1, 2 and 3. About 250 ms after the first
        /// one, the tick resets the count and runs RebuildAll once.
        /// </summary>
        private void RebuildAll_Delayed()
        {
            if (mRebuildAllDisplayCount == 0) 
            {
                mRebuildAllDisplayTimer.Start();
            }
            ++mRebuildAllDisplayCount;
        }

        /// <summary>
        /// Fabric rebuilding is switched off while the call stack is rebuilt, so selecting the
        /// active frame does not render the script. The script is then rendered exactly once,
        /// without taking focus. Command enablements are refreshed before UpdateContinueIcon, which
        /// reads mIsContinueEnabled.
        /// </summary>
        private void RebuildAll()
        {
            mShouldRebuildFabric = false;
            RebuildCallStack();
            mShouldRebuildFabric = true;
            RebuildFabric(false);
            UpdateCommandEnablements();
            UpdateAuthenticateIcon();
            UpdateScriptTriggerIcon();
            UpdateDataViewerIcon();
            UpdateContinueIcon();
            UpdateError();
            UpdatePauseOnError();
        }

        /// <summary>
        /// Text and tooltip are always replaced. A nonzero error code turns the text red; otherwise
        /// ClearValue restores whatever foreground the style or inheritance supplies.
        /// </summary>
        private void UpdateError()
        {
            errorDescription.Text = mModel.GetLastErrorDescription();
            errorDescription.ToolTip = mModel.GetLastErrorDescription();
            if (mModel.GetLastErrorCode() != 0)
            {
                errorDescription.Foreground = Brushes.Red;
            }
            else
            {
                errorDescription.ClearValue(Control.ForegroundProperty);
            }
        }

        private void RebuildCallStack()
        {
            // To avoid the expensive rebuild of the fabric each time you select something in the call stack,
            // we disable the change handler here, and reset it at the end.
            callStack.SelectionChanged -= new System.Windows.Controls.SelectionChangedEventHandler(this.callStack_SelectionChanged);
            // Cleared while the handler is detached, so removing the old selection sends nothing
            // to the model.
            callStack.Items.Clear();

            // Each frame becomes a list item. For an active frame, CallStackSelectionChanged is
            // called by hand because the event handler is detached at this point. If several
            // frames were active, each one would be processed in turn and the last would stay
            // selected.
            mFrames = mModel.GetStackFrames();
            foreach (IStackFrame frame in mFrames)
            {
                StackFrameItem item = new StackFrameItem(frame);
                callStack.Items.Add(item);
                if (item.IsActive)
                {
                    callStack.SelectedItem = item;
                    CallStackSelectionChanged();
                }
            }
            // Reattached after the list is complete. Removing with a new delegate above works
            // because delegates with the same target and method compare equal.
            callStack.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.callStack_SelectionChanged);
            // Sets only the text and tooltip. The red color for an error code is handled by
            // UpdateError.
            errorDescription.Text = mModel.GetLastErrorDescription();
            errorDescription.ToolTip = mModel.GetLastErrorDescription();

            // The scroll bar state is checked first because item widths depend on it. Scrolling
            // comes last, once the sizes are final.
            HandleCallStackResize();
            ResizeCallStackItems();
            ScrollCallStackSelectionIntoView();
        }
        /// <summary>
        /// Used for kDataViewDisplayState. Enablements come first because UpdateContinueIcon reads
        /// the cached continue flag.
        /// </summary>
        private void UpdateToolbarIconsAndTooltips()
        {
            UpdateCommandEnablements();
            UpdateContinueIcon();
            UpdateDataViewerIcon();
            UpdateScriptTriggerIcon();
        }

        /// <summary>
        /// Asks the model about each command and caches the answers. InvalidateRequerySuggested
        /// then makes WPF run the CanExecute handlers again, and those handlers read the cached
        /// fields.
        /// </summary>
        private void UpdateCommandEnablements()
        {
            mIsEditScriptEnabled = mModel.UpdateCommandEnablement(DebuggerCommand.kEditScript);
            mIsToggleBreakpointEnabled = mModel.UpdateCommandEnablement(DebuggerCommand.kToggleBreakpoint);
            mIsContinueEnabled = mModel.UpdateCommandEnablement(DebuggerCommand.kContinue);
            mIsHaltEnabled = mModel.UpdateCommandEnablement(DebuggerCommand.kHalt);
            mIsStepOverEnabled = mModel.UpdateCommandEnablement(DebuggerCommand.kStepOver);
            mIsStepInEnabled = mModel.UpdateCommandEnablement(DebuggerCommand.kStepInto);
            mIsStepOutEnabled = mModel.UpdateCommandEnablement(DebuggerCommand.kStepOut);
            mIsSetStepEnabled = mModel.UpdateCommandEnablement(DebuggerCommand.kSetNextStep);
            mIsAuthenticateEnabled = mModel.UpdateCommandEnablement(DebuggerCommand.kAuthenticate);
            CommandManager.InvalidateRequerySuggested(); 
        }

        #endregion

        #region Fabric Building

        /// <summary>
        /// Renders the script of the selected stack frame into fabricControl, or shows the
        /// unprivileged panel when the frame produces no script view. RebuildAll passes false so
        /// that a model-driven refresh does not take focus.
        /// </summary>
        private void RebuildFabric(bool gainFocus = true)
        {
            // A nested call returns without doing anything while a rebuild is in progress.
            if (mInRebuildFabric)
            {
                return;
            }

            mInRebuildFabric = true;

            // The header is added first and made bold through LastInline; the name and privilege
            // text follow in the default weight.
            this.labelScriptTitle.Inlines.Clear();
            this.labelScriptTitle.Inlines.Add(mModel.GetScriptHeaderToBeAdded());
            labelScriptTitle.Inlines.LastInline.FontWeight = System.Windows.FontWeights.Bold;
            labelScriptTitle.Inlines.Add(mModel.GetScriptNameAndPrivilegeDescription());
            
            // Starts from the normal state. The else branch below switches to the unprivileged
            // panel if no script view is produced.
            this.fabricControl.Visibility = System.Windows.Visibility.Visible;
            this.unprivilegedGrid.Visibility = System.Windows.Visibility.Hidden;

            mFrames = mModel.GetStackFrames();
            if (mFrames.Length > 0)
            {
                // -1 means no frame is selected; the code then uses frame 0 and records that
                // choice in the model. Any other negative index skips rendering, and the index is
                // used directly to read mFrames.
                int frameIndex = mModel.GetSelectedScriptStackFrameIndex();
                if(frameIndex == -1)
                {
                    frameIndex = 0;
                    mModel.SetSelectedScriptStackFrame(frameIndex);
                }

                if(frameIndex >= 0)
                {
                    IStackFrame frame = mFrames[frameIndex];

                    // Get the native script view
                    IScriptView scriptView = frame.GenerateScriptingFabric();
                    // A null script view leads to the else branch, which hides the fabric, shows
                    // the unprivileged panel and detaches the view and host.
                    if (scriptView != null)
                    {
                        ScriptView view = new ScriptView(scriptView, null);

                        #region Show Read-Only View of Script

                        // The control is switched to this read-only view, with this window as its
                        // debug host, hidden steps shown and the debug authenticate item included.
                        fabricControl.SetModel(null);
                        fabricControl.SetScriptView(view);
                        fabricControl.SetDebugHost(this);
                        fabricControl.SetShowHiddenSteps(showHidden: true);
                        fabricControl.SetIncludeDebugAuthenticate(includeDebugAuthenticate: true);

                        // rebuild fabric
                        view.GetScript().ReloadStepList();
                        // Rendering here cancels any pending delayed RebuildAll: the timer is
                        // stopped and the request count cleared before rendering.
                        mRebuildAllDisplayTimer.Stop();
                        mRebuildAllDisplayCount = 0;
                        fabricControl.Render(forceRenderingOfComments: true);
                        short totalStepCount = view.GetScript().GetStepCount();
                        // Selection only makes sense when the script has steps. An out-of-range
                        // selection falls back to the execution pointer: with 10 steps, a selected
                        // index of -1 or 12 becomes the execution index, and that value is stored
                        // back in the model.
                        if (totalStepCount > 0)
                        {
                            short executionIndex = mModel.GetExecutionPointerIndex();
                            fabricControl.SetExecutionPointer(executionIndex, frame.IsActive());
                            short selectedIndex = mModel.GetSelectedStepIndex();
                            if(selectedIndex < 0 || selectedIndex >= totalStepCount)
                            {
                                selectedIndex = executionIndex;
                                mModel.SetSelectedStepIndex(selectedIndex);
                            }
                            fabricControl.SelectedIndex = selectedIndex;
                            fabricControl.ScrollSelectionIntoView();
                        }

                        // False only for calls that pass it, such as RebuildAll.
                        if(gainFocus)
                        {
                            fabricControl.SetFocus();
                        }
                        #endregion
                    }
                    else
                    {
                        this.fabricControl.Visibility = System.Windows.Visibility.Hidden;
                        this.unprivilegedGrid.Visibility = System.Windows.Visibility.Visible;
                        fabricControl.SetModel(null);
                        fabricControl.SetScriptView(null);
                        fabricControl.SetDebugHost(null);
                    }
                }
            }
            else
            {
                // With no frames at all, the model releases its last view and the control is
                // emptied. The visibility set above is kept.
                mModel.ReleaseLastScriptView();
                fabricControl.ClearItems();
            }

            // Enablements are refreshed after every rebuild that passes the re-entrancy guard, and
            // then the guard is cleared.
            UpdateCommandEnablements();
            mInRebuildFabric = false;
        }

        #endregion

        #region Debugger Commands
        /// <summary>
        /// Like the other CanExecute handlers, this returns the cached flag and does not ask the
        /// model.
        /// </summary>
        private void Authenticate_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = mIsAuthenticateEnabled;
        }

        private void Authenticate_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            mModel.HandleCommand(DebuggerCommand.kAuthenticate);
            UpdateScriptTriggerIcon();
        }

        private void CloseDebugger_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Stops the timer so no rebuild tick runs after closing, removes the static subscription,
        /// and then informs the model.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            mRebuildAllDisplayTimer.Stop();
            SystemParameters.StaticPropertyChanged -= new PropertyChangedEventHandler(SystemParameters_StaticPropertyChanged);
            mModel.CloseDebuggerWindow();
        }
        #endregion

        #region Script Triggers
        /// <summary>
        /// Picks the on or off icon from the model's trigger state. Enabled state and tooltip come
        /// straight from the model, not from the cached flags.
        /// </summary>
        private void UpdateScriptTriggerIcon()
        {
            if(mModel.GetEnableScriptTriggers())
            {
                this.buttonSetScriptTriggers.Tag = new BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/TriggersOnWin.png", UriKind.Relative));
            }
            else
            {
                this.buttonSetScriptTriggers.Tag = new BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/TriggersOffWin.png", UriKind.Relative));
            }

            buttonSetScriptTriggers.IsEnabled = mModel.UpdateCommandEnablement(DebuggerCommand.kToggleScriptTriggers);
            buttonSetScriptTriggers.ToolTip = mModel.TooltipForCommand(DebuggerCommand.kToggleScriptTriggers);
        }
        #endregion

        #region Authenticate
        /// <summary>
        /// Picks one of four icons from two flags: whether authenticate is enabled and whether the
        /// script is authenticated.
        /// </summary>
        void UpdateAuthenticateIcon()
        {
            Boolean canAuthenticate = mModel.UpdateCommandEnablement(DebuggerCommand.kAuthenticate);
            Boolean isAuthenticated = mModel.GetScriptAuthenticated();
            if (canAuthenticate)
            {
                if (isAuthenticated)
                {
                    authenticateScript.Tag = new BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/ScriptUnlockedWin.png", UriKind.Relative));
                }
                else
                {
                    authenticateScript.Tag = new BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/ScriptLockedWin.png", UriKind.Relative));
                }
            }
            else
            {
                if (isAuthenticated)
                {
                    authenticateScript.Tag = new BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/ScriptUnlockedDisabledWin.png", UriKind.Relative));
                }
                else
                {
                    authenticateScript.Tag = new BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/ScriptLockDisabledWin.png", UriKind.Relative));
                }
            }
            authenticateScript.ToolTip = mModel.TooltipForCommand(DebuggerCommand.kAuthenticate);
        }
        #endregion

        #region DataViewer
        private void buttonSetScriptTriggers_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            mModel.HandleCommand(DebuggerCommand.kToggleScriptTriggers);
            UpdateScriptTriggerIcon();
        }

        private void buttonOpenDataViewer_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            mModel.HandleCommand(DebuggerCommand.kToggleDataViewer);
            UpdateDataViewerIcon();
        }

        /// <summary>
        /// When the button is disabled only the icon changes, and the tooltip keeps its previous
        /// value.
        /// </summary>
        private void UpdateDataViewerIcon()
        {
            buttonOpenDataViewer.IsEnabled = mModel.UpdateCommandEnablement(DebuggerCommand.kToggleDataViewer);
            if(buttonOpenDataViewer.IsEnabled)
            {
                if(mModel.IsDataViewerVisible())
                {
                    buttonOpenDataViewer.Tag = new BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/DataViewerOnWin.png", UriKind.Relative));
                    buttonOpenDataViewer.ToolTip = Strings.GetLocalizedFMString(FMStringIDs.kFMScriptsDebugCloseDataViewer);
                }
                else
                {
                    buttonOpenDataViewer.Tag = new BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/DataViewerOffWin.png", UriKind.Relative));
                    buttonOpenDataViewer.ToolTip = Strings.GetLocalizedFMString(FMStringIDs.kFMScriptsDebugOpenDataViewer);
                }
            }
            else
            {
                buttonOpenDataViewer.Tag = new BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/DataViewerDisabledWin.png", UriKind.Relative));
            }
        }

        /// <summary>
        /// Starts from the continue tooltip and changes it to pause only while the script is
        /// running. It depends on mIsContinueEnabled, so UpdateCommandEnablements must run first.
        /// </summary>
        private void UpdateContinueIcon()
        {
            buttonContinue.ToolTip = Strings.GetLocalizedFMString(FMStringIDs.kFMScriptsDebugWinContinue);
            if (mIsContinueEnabled)
            {
                if (mModel.IsScriptRunning())
                {
                    buttonContinue.Tag = new BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/PauseWin.png", UriKind.Relative));
                    buttonContinue.ToolTip = Strings.GetLocalizedFMString(FMStringIDs.kFMScriptsDebugWinPause);
                }
                else
                {
                    buttonContinue.Tag = new BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/ContinueWin.png", UriKind.Relative));
                }
            }
            else
            {
                buttonContinue.Tag = new BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/ContinueDisabledWin.png", UriKind.Relative));
            }
        }

        #endregion

        #region Step Over, Into & Out
        public void ScrollCallStackSelectionIntoView()
        {
            callStack.ScrollIntoView(callStack.SelectedItem);
            // after scrolling into view, the horizontal uncollapses, get rid of that possible new horizontal scroll bar
            callStack.UpdateLayout();
        }

        private void StepOver_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = mIsStepOverEnabled;
        }

        /// <summary>
        /// The step is handed to the model; the call-stack list is then scrolled so its current
        /// selection stays visible.
        /// </summary>
        private void StepOver_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            mModel.HandleCommand(DebuggerCommand.kStepOver);
            ScrollCallStackSelectionIntoView();
        }

        private void StepIn_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = mIsStepInEnabled;
        }

        private void StepIn_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            mModel.HandleCommand(DebuggerCommand.kStepInto);
            ScrollCallStackSelectionIntoView();
        }

        private void StepOut_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = mIsStepOutEnabled;
        }

        private void StepOut_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            mModel.HandleCommand(DebuggerCommand.kStepOut);
            ScrollCallStackSelectionIntoView();
        }

        private void Continue_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = mIsContinueEnabled;
        }

        private void Continue_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            mModel.HandleCommand(DebuggerCommand.kContinue);
        }

        private void Halt_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = mIsHaltEnabled;
        }

        private void Halt_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            mModel.HandleCommand(DebuggerCommand.kHalt);
        }

        private void UpdatePauseOnError()
        {
            checkboxPauseOnError.IsChecked = mModel.GetPauseOnError();
        }

        /// <summary>
        /// Only tells the model to toggle. The checkbox state is re-read from the model in
        /// UpdatePauseOnError.
        /// </summary>
        private void checkboxPauseOnError_Click(object sender, RoutedEventArgs e)
        {
            mModel.HandleCommand(DebuggerCommand.kPauseOnError);
        }
        #endregion

        #region Set Next
        private void SetStep_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = mIsSetStepEnabled;
        }

        /// <summary>
        /// Reads the inner fabric's selection. With no selection (-1) nothing happens; otherwise
        /// the step becomes the model's selection, the set-next command runs and the script is
        /// rendered again with focus.
        /// </summary>
        private void SetStep_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (fabricControl.fabric.SelectedIndex != -1)
            {
                mModel.SetSelectedStepIndex((short)fabricControl.fabric.SelectedIndex);
                mModel.HandleCommand(DebuggerCommand.kSetNextStep);
                RebuildFabric();
            }
        }
        #endregion

        #region Edit

        private void EditScript_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = mIsEditScriptEnabled;
        }

        private void EditScript_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            mModel.HandleCommand(DebuggerCommand.kEditScript);
        }
        #endregion

        #region Callstack

        /// <summary>
        /// The list index is sent to the model as a short frame index. The script is rendered again
        /// unless RebuildAll has turned that off. The authenticate icon is refreshed because the
        /// selected frame has changed.
        /// </summary>
        void CallStackSelectionChanged()
        {
            mModel.SetSelectedScriptStackFrame((short)callStack.SelectedIndex);
            if (mShouldRebuildFabric)
            {
                RebuildFabric();
            }
            UpdateAuthenticateIcon();
        }

        private void callStack_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CallStackSelectionChanged();
        }

        /// <summary>
        /// Marks the event handled so the double click goes no further. Unlike the CanExecute
        /// handlers, this checks the model directly instead of the cached flag.
        /// </summary>
        private void CallStackItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            if (mModel.UpdateCommandEnablement(DebuggerCommand.kEditScript))
            {
                mModel.HandleCommand(DebuggerCommand.kEditScript);
            }
        }

        #endregion

        #region Fonts and Color
        /// <summary>
        /// In high contrast the toolbar background is cleared so system colors show through;
        /// otherwise a fixed solid brush is used. The fabric control is recolored to match either
        /// way.
        /// </summary>
        private void RecolorForHighContrast()
        {
            if (mIsHighContrast)
            {
                toolbarGrid.ClearValue(Panel.BackgroundProperty);
            }
            else
            {
                toolbarGrid.Background = new SolidColorBrush(Color.FromRgb(0xF1, 0xF1, 0xF1));
            }
            fabricControl.RecolorForHighContrast(mIsHighContrast);
        }
        #endregion

        #region Toggle Breakpoint
        private void ToggleBreakpoint_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = mIsToggleBreakpointEnabled;
        }

        private void ToggleBreakpoint_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Works on whatever steps are selected in the rendered script.
            fabricControl.ToggleBreakpointsOnSelection();
        }
        #endregion

        #region Call Stack Display

        /// <summary>
        /// The constructor fills in nothing, so the first full display happens here.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            RebuildAll();
        }

        /// <summary>
        /// The new width can show or hide the vertical scroll bar, so its state is checked before
        /// the items are resized.
        /// </summary>
        private void callStack_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            HandleCallStackResize();
            ResizeCallStackItems();
        }

        private void ResizeCallStackItems()
        {
            double listBoxWidth = GetCallStackItemWidth();
            foreach (StackFrameItem item in callStack.Items)
            {
                item.SetItemWidth(listBoxWidth);
            }
        }

        /// <summary>
        /// For example, an ActualWidth of 300 with the scroll bar Visible and a system scroll bar
        /// width of 17 gives 283. With the scroll bar Collapsed the result stays 300.
        /// </summary>
        private double GetCallStackItemWidth()
        {
            double listBoxWidth = callStack.ActualWidth;
            if (mCallStackScrollBarVisibility == Visibility.Visible)
            {
                listBoxWidth -= SystemParameters.VerticalScrollBarWidth;
            }
            return listBoxWidth;
        }

        /// <summary>
        /// UpdateLayout forces a layout pass so the computed scroll bar visibility is current. If
        /// no ScrollViewer is found yet, the visibility counts as Collapsed. Items are resized only
        /// when the visibility has changed.
        /// </summary>
        private void HandleCallStackResize()
        {
            callStack.UpdateLayout();
            Visibility visibility = Visibility.Collapsed;
            ScrollViewer scrollViewer = Common.Helper.FindVisualChild<ScrollViewer>(callStack);
            if (scrollViewer != null)
            {
                visibility = scrollViewer.ComputedVerticalScrollBarVisibility;
            }

            if (visibility != mCallStackScrollBarVisibility)
            {
                mCallStackScrollBarVisibility = visibility;
                ResizeCallStackItems();
            }
        }

        #endregion

        /// <summary>
        /// Gives keyboard focus to the script view once the window's content has first been drawn.
        /// </summary>
        private void FMWindow_ContentRendered(object sender, EventArgs e)
        {
            fabricControl.SetFocus();
        }

        /// <summary>
        /// The base handler runs first. While the window is not closing, its native handle is taken
        /// from WindowInteropHelper and passed to BringWindowToTop.
        /// </summary>
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);

            if (!IsClosing())
            {
                System.Windows.Interop.WindowInteropHelper window = new System.Windows.Interop.WindowInteropHelper(this);
                DebugWorkspace.BringWindowToTop(window.Handle);
            }
        }
    }
}
