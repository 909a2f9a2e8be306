/*
 * Code-behind for the script editing window, whose layout is chosen once from a WorkspaceType: a
 * main window with tabs and a script list, a secondary window showing one script, or a modal or
 * button-modal editor for a single script. The constructor wires the tab bar events, the fabric
 * control's queued-update event and IME handlers on the library find box, fills in localized texts
 * and hides the parts the chosen type does not use. Afterwards the model drives the window through
 * HandleUpdate and HandleScriptRuntimeUpdate. Catalog changes go through
 * HandleCatalogChangeNotification, which rebuilds the script list, checks the tabs against the
 * model's views and then reloads or re-renders the chosen script in fabricControl. mInNotification
 * is raised while notifications are handled. High contrast is tracked through
 * SystemParameters.StaticPropertyChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.Generic;
using System.Windows.Controls.Primitives;
using System.Linq;
using System.Windows.Documents;
using Microsoft.Win32;
using WindowsUI.Common;
using System.Windows.Input.StylusPlugIns;
using System.Windows.Media.Animation;
using System.Security;
using System.Security.Principal;
using Microsoft.Toolkit.Uwp.Notifications;

namespace WindowsUI.Scripting
{
	public partial class EditWorkspace : FMWindow
	{
        /// <summary>
        /// Dialog id given to the base constructor for kModal and kButtonModal workspaces; every
        /// other workspace type passes IDD_EDIT_SCRIPT instead.
        /// </summary>
        private const int IDD_EDIT_SCRIPT_MODAL = 6514;
        private const int IDD_EDIT_SCRIPT = 6512;

        /// <summary>
        /// Workspace model: it supplies window titles, the open script views, script view creation
        /// and access checks, and it is also handed to the base class and to tabBarControl.Init.
        /// </summary>
        private IEditWorkspaceManagedModel mWorkspaceModel;
        /// <summary>
        /// Scripting model: asked through IsAdvanced whether the debugger and disable commands are
        /// shown, and through GetNotificationContext for the view behind a dirty notification.
        /// </summary>
        private IScripting mScriptingModel;
        private bool mSortAlphabetically;
        private bool mPromotedToScript;
        private double mDescriptionLabelMaxHeight;
        private ScriptItem mRenameScript;
        private bool mInCommit;
        /// <summary>
        /// True while HandleUpdate runs and while the body of HandleCatalogChangeNotification runs;
        /// that method clears it on exit, so inside HandleUpdate the flag is already false once
        /// such a call returns.
        /// </summary>
        private bool mInNotification;
        private bool mInTabRename;
        private bool mInTabActivation;
        /// <summary>
        /// When true, HandleCatalogChangeNotification returns at once, before it even marks a
        /// pending drop as invalidated.
        /// </summary>
        private bool mIgnoreCatalogChangeNotifications;
        private bool mIsHighContrast;
        private bool mIsLeftPanelShown;
        private double mLeftPanelDefaultWidth;
        /// <summary>
        /// Last value passed to ScriptManagementUIVisibility.
        /// </summary>
        private Visibility mScriptManagementUIVisibility;
        private bool mIsRightPanelShown;
        private bool mIsRightPanelTemporary;
        private bool mIsDescriptionShown;
        private bool mIgnoreKillFocus;
        private bool mIgnoreNextMouseDown;
        private bool mIgnoreNextMouseUp;
        private bool mIgnoreNextKeyUp;
        private bool mLeftFilterOnNextTextChange;
        private int mLastLeftFilterlength;
        /// <summary>
        /// True from the start of an IME composition in libraryFind until the text is committed or
        /// the composition text becomes empty.
        /// </summary>
        private bool mFilterRightIMEPrevew;
        /// <summary>
        /// Set by kClosingWorkspaceNotification and never cleared here; once it is set,
        /// HandleScriptRuntimeUpdate does nothing.
        /// </summary>
        private bool mShuttingDown;
        private bool mIsClosing;
        /// <summary>
        /// Fixed in the constructor; it picks the base constructor arguments, the visible layout,
        /// and whether catalog changes go through the tabs or reload only scriptViewToBeLoaded.
        /// </summary>
        private WorkspaceType mWorkspaceType;
        private bool mMouseDown;
        private Point mDragStartPoint;
        private bool mAllowDrag;
        private bool mInvalidScript;
        /// <summary>
        /// Raised only while HandleCatalogChangeNotification rebuilds the script list.
        /// </summary>
        private bool mIgnoreSelectionChange;
        private bool mCanDrop;
        /// <summary>
        /// Set by every catalog change that gets past the ignore check, including those that stop
        /// early because a widget or a dialog is up.
        /// </summary>
        private bool mIsDropInvalidatedByNotification;
        private IScriptNode mDropParentNode;
        private InsertionAdorner mInsertionAdorner;
        private Panel mActivePanel;
        private long mTickCount;
        /// <summary>
        /// Built in the constructor for secondary, modal and button-modal workspaces from the view
        /// passed in; the main workspace leaves it null. Modal kinds reload it on each catalog
        /// change.
        /// </summary>
        private ScriptView scriptViewToBeLoaded;
        /// <summary>
        /// Filled from GetExpandedNodes during construction, before the type-specific layout is
        /// applied.
        /// </summary>
        private List<string> mExpandedNodes;
        private double mRightPanelDefaultWidth;
        private InputBinding mInsertCommentBinding;
        private ContextMenu activeContextMenu;
        /// <summary>
        /// Interval of 500 ms and Tick handler are set in the constructor; nothing here starts the
        /// timer.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer mTimer = new System.Windows.Threading.DispatcherTimer();
        /// <summary>
        /// Overwritten in the constructor by GetShowMenuItemsPref before UpdateShowInMenuUI reads
        /// it.
        /// </summary>
        private bool mShowMenuItems = true;
        private bool mSyncScriptsListAndTabs = true;

        #region Properties
        private bool mIsFirstRightPanelDisplay = true;
        private bool mIsFirstDescriptionDisplay = true;
        private bool mIsFirstLeftPanelDisplay = true;
        private Visibility mLeftPanelScrollBarVisibility = Visibility.Collapsed;
        /// <summary>
        /// -1 stands for no child index for a drop.
        /// </summary>
        private int mDropChildIndex = -1;
        #endregion

        // IDR_EDIT_SCRIPT_MODAL 6514, IDR_EDIT_SCRIPT 6512
        public EditWorkspace(IEditWorkspaceManagedModel model, IScripting scriptModel, WorkspaceType workspaceType, IScriptView scriptView) 
            : base(WorkspaceType.kButtonModal == workspaceType || 
                WorkspaceType.kModal == workspaceType ? IDD_EDIT_SCRIPT_MODAL : IDD_EDIT_SCRIPT,
                true,
                (WorkspaceType.kButtonModal == workspaceType || WorkspaceType.kModal == workspaceType) ? false : true,
                (WorkspaceType.kButtonModal == workspaceType || WorkspaceType.kModal == workspaceType) ? false : true,
                model)
		{
			// The base constructor was given IDD_EDIT_SCRIPT_MODAL and two false flags for modal
			// kinds, and IDD_EDIT_SCRIPT with all flags true otherwise; for example
			// kSecondaryWindow gives (IDD_EDIT_SCRIPT, true, true, true, model).
			mScriptingModel = scriptModel;
            mWorkspaceModel = model;
			mWorkspaceType = workspaceType;
			mPromotedToScript = false;
            // The three first-display flags already start true from their initializers; they are
            // set again here.
            mIsFirstRightPanelDisplay = true;
            mIsFirstDescriptionDisplay = true;
            mIsFirstLeftPanelDisplay = true;

			// Must run before any named element such as leftPanel, editScriptGrid or tabBarControl
			// is used below.
			InitializeComponent();

			// Only taskbar icon for main window
			ShowInTaskbar = (mWorkspaceType == WorkspaceType.kMain);
            // The default panel widths come from the XAML minimum widths of the left panel and of
            // column index 2 of editScriptGrid; GetAvailableWidth subtracts these values.
            mLeftPanelDefaultWidth = this.leftPanel.MinWidth;
            mRightPanelDefaultWidth = this.editScriptGrid.ColumnDefinitions[2].MinWidth;
            labelDescriptionHost.Width = mRightPanelDefaultWidth;

            // The timer only gets its handler and its interval here.
            mTimer.Tick += new EventHandler(timer_Tick);
            mTimer.Interval = TimeSpan.FromMilliseconds(500);

            // Takes the current high-contrast state and applies it first, then subscribes so that
            // later system switches recolor the window.
            mIsHighContrast = SystemParameters.HighContrast;
            RecolorForHighContrast();
            SystemParameters.StaticPropertyChanged += SystemParameters_StaticPropertyChanged;

            // Init the tabController
            tabBarControl.Init(mWorkspaceModel, mScriptingModel, workspaceType, this);
			// Tab bar events are routed to this window's handlers; tabBarControl.Init must come
			// first because it receives both models and the workspace type.
			tabBarControl.TabActivated += new FMTabControl.TabActivatedEventHandler(tabBarControl_TabActivated);
            tabBarControl.TabDeactivated += new FMTabControl.TabDeactivatedEventHandler(tabBarControl_TabDeactivated);
            tabBarControl.TabRenaming += new FMTabControl.TabRenamingEventHandler(tabBarControl_TabRenaming);
			tabBarControl.TabRenamed += new FMTabControl.TabRenamedEventHandler(tabBarControl_TabRenamed);
			tabBarControl.TabNotRenamed += new FMTabControl.TabNotRenamedEventHandler(tabBarControl_TabNotRenamed);
			tabBarControl.TabClosing += new FMTabControl.TabClosingEventHandler(tabBarControl_TabClosing);
			tabBarControl.TabClosed += new FMTabControl.TabClosedEventHandler(tabBarControl_TabClosed);
            tabBarControl.TabReveal += new FMTabControl.TabRevealEventHandler(tabBarControl_TabReveal);
            tabBarControl.TabRefresh += new FMTabControl.TabRefreshEventHandler(tabBarControl_TabRefresh);
            tabBarControl.TabRevealActive += new FMTabControl.TabRevealActiveHandler(tabBarControl_TabRevealActive);

            // Set up the fabric event handlers
			fabricControl.HandleQueuedUpdate += new EventHandler(fabricControl_HandleQueuedUpdate);

            // Handle the right find's IME events
            TextCompositionManager.AddPreviewTextInputStartHandler(libraryFind,
                 delegate(object sender, TextCompositionEventArgs e)
                 {
                     // An IME composition has started in libraryFind.
                     mFilterRightIMEPrevew = true;
                 });

            TextCompositionManager.AddPreviewTextInputHandler(libraryFind,
                 delegate(object sender, TextCompositionEventArgs e)
                 {
                     // Committed text ends the composition.
                     mFilterRightIMEPrevew = false;
                 });

            TextCompositionManager.AddPreviewTextInputUpdateHandler(libraryFind,
                 delegate(object sender, TextCompositionEventArgs e)
                 {
                     // An update with empty composition text means the composition was emptied, so
                     // the flag is cleared as if it had ended.
                     if (e.TextComposition.CompositionText.Length == 0)
                     {
                         mFilterRightIMEPrevew = false;
                     }
                 });

            // Setup individual workspace components
            mIsLeftPanelShown = true;
            mIsRightPanelShown = true;
            mIsDescriptionShown = true;
            // All panels start shown, so the help pane menu item starts with the hide text.
            menuMainViewShowHideHelpPane.Header = Strings.GetLocalizedFMString(FMStringIDs.kFMScriptWorkspaceMenuViewHideStepDescriptionID);

            // The view's fixed texts that the host has strings for. The compatibility choices of
            // the combo box and of both menus stand in the order of CompatibilityType.
            FMStringIDs[] compatibilityNames = { FMStringIDs.kScriptCompatibilityAll, FMStringIDs.kScriptCompatibilityMac,
                FMStringIDs.kScriptCompatibilityWindows, FMStringIDs.kScriptCompatibilityServer, FMStringIDs.kScriptCompatibilityIOS,
                FMStringIDs.kScriptCompatibilityCustomWeb, FMStringIDs.kScriptCompatibilityInstantWeb };
            MenuItem[] compatibilityMenuItems = { menuMainCompatibilityAll, menuMainCompatibilityMacintosh, menuMainCompatibilityWindows,
                menuMainCompatibilityServer, menuMainCompatibilityIOS, menuMainCompatibilityCWP, menuMainCompatibilityWebDirect };
            ContextMenu compatibilityContextMenu = (ContextMenu)Resources["CompatibilityContextMenu"];
            // Index i names the same compatibility choice in all three lists, so the combo box and
            // the context menu must hold at least seven items in CompatibilityType order; for
            // example i = 1 puts the Mac text on combo item 1, menuMainCompatibilityMacintosh and
            // context menu item 1.
            for (int i = 0; i < compatibilityNames.Length; ++i)
            {
                string name = Strings.GetLocalizedFMString(compatibilityNames[i]);
                ((ComboBoxItem)comboCompatibility.Items[i]).Content = name;
                compatibilityMenuItems[i].Header = name;
                ((MenuItem)compatibilityContextMenu.Items[i]).Header = name;
            }
            buttonOK.Content = Strings.GetLocalizedFMString(FMStringIDs.kOKStrID);
            buttonCancel.Content = Strings.GetLocalizedFMString(FMStringIDs.kCancelStrID);
            menuMainCloseTab.Header = Strings.GetLocalizedFMString(FMStringIDs.kFMScriptWorkspaceCloseScriptTab);

            // Initial button states: compatibility set to all, with the left and right panel
            // buttons updated without animation flags.
            UpdateCompatibilityButton(CompatibilityType.kCompatibilityAll, false);
            UpdateLeftPanelButton(false);
            UpdateRightPanelButton(false);

            addToFavorites.ToolTip = Strings.GetLocalizedFMString(FMStringIDs.kScriptingAddStepToFavorites);
            updateSortAZButton();
            mShowMenuItems = GetShowMenuItemsPref();
            UpdateShowInMenuUI();

            // Without advanced scripting, the debugger button, the debug menu item, its separator
            // and the disable item are all hidden.
            if (!mScriptingModel.IsAdvanced())
            {
                buttonDebugger.Visibility = Visibility.Collapsed;
                menuMainDebugScript.Visibility = Visibility.Collapsed;
                menuMainSeparatorEdit2.Visibility = Visibility.Collapsed;
                menuMainDisable.Visibility = Visibility.Collapsed;
            }

            renameScript.Visibility = Visibility.Collapsed;
            popoverControl.Visibility = Visibility.Collapsed;
            imgKillLibraryFind.Visibility = Visibility.Hidden;
            imgKillSearchFind.Visibility = Visibility.Hidden;

            // If there is a view to load into tab, script being edited for main, or an action being displayed, set the title now
            this.Title = mWorkspaceModel.GetTitle(scriptView);

            TreeSelectionText.Visibility = Visibility.Hidden;

            mExpandedNodes = GetExpandedNodes();
            // Main: tab bar only, with the script grids collapsed and the edit grid hidden until a
            // script is shown. Secondary: header instead of tabs, no toolbar or bottom bar,
            // limited menu and no scripts panel.
            switch (workspaceType)
			{
				case WorkspaceType.kMain:
                    noScriptsGrid.Visibility = Visibility.Collapsed;
                    workspaceGrid.Visibility = Visibility.Collapsed;
                    bottomGrid.Visibility = Visibility.Collapsed;
					bottomBorder.Visibility = Visibility.Collapsed;
					fabricHeader.Visibility = Visibility.Collapsed;
					tabBarControl.Visibility = Visibility.Visible;
					ShowEditScriptGrid(Visibility.Hidden);
                    break;
				case WorkspaceType.kSecondaryWindow:
					fabricHeader.Visibility = Visibility.Visible;
					tabBarControl.Visibility = Visibility.Collapsed;
					// The secondary window keeps its single view to be loaded later.
					scriptViewToBeLoaded = new ScriptView(scriptView, this);
                    bottomGrid.Visibility = Visibility.Collapsed;
                    bottomBorder.Visibility = Visibility.Collapsed;
                    toolbarGrid.Visibility = Visibility.Collapsed;
                    LimitMenu();
                    HideScriptsPanel();
                    break;
                case WorkspaceType.kModal:
                case WorkspaceType.kButtonModal:
					string name = scriptView.GetScript().GetName();
					// A plain modal editor hides promotion, shows the full-access checkbox only
					// with global access and checks it from the script's own setting.
					if (workspaceType == WorkspaceType.kModal)
                    {
						buttonPromote.Visibility = Visibility.Collapsed;

                        if (!mWorkspaceModel.HasGlobalAccess())
                        {
                            checkboxRunWithFullAccess.Visibility = Visibility.Collapsed;
                        }

                        checkboxRunWithFullAccess.IsChecked = scriptView.GetScript().HasRunWithFullAccess();
					}
                    else
                    {
                        // Editing a script from Find Requests.
						labelScriptOrAction.Content = Strings.GetLocalizedFMString(FMStringIDs.kFindRequestsActionStrID);
						checkboxRunWithFullAccess.Visibility = Visibility.Collapsed;
                        fabricControl.LineNumbers = false;

                        addToFavorites.Visibility = Visibility.Collapsed;
                        buttonPromote.Visibility = (scriptView.GetScript().CanCreateScripts() ? Visibility.Visible : Visibility.Collapsed);
                        ContextMenu cm = (ContextMenu)Resources["CompatibilityContextMenu"];
                        cm.StaysOpen = false;
                        Helper.FindMenuItemByTag(cm, "menuContextCompatibilityServer").Visibility = Visibility.Collapsed;
					}
					fabricHeader.Visibility = Visibility.Visible;
					tabBarControl.Visibility = Visibility.Collapsed;
					// Both modal kinds drop the main menu and toolbar, select the first
					// compatibility choice (all, in CompatibilityType order) and apply it.
					scriptViewToBeLoaded = new ScriptView(scriptView, this);
					mainMenu.Visibility = Visibility.Collapsed;
					toolbarGrid.Visibility = Visibility.Collapsed;
					comboCompatibility.SelectedIndex = 0;
					ChangeCompatibility();
					// Shrinks the window by the scripts panel width, as the secondary window does.
					HideScriptsPanel();
					IScript script = scriptView.GetScript();
					// Custom menu item scripts also lose the promote and small compatibility
					// buttons; the null check guards only this step, since GetScript was already
					// used above.
					if (script != null && script.GetScriptType() == ScriptType.kCustomMenuItem) {
						buttonPromote.Visibility = Visibility.Collapsed;
						buttonSmallCompatibility.Visibility = Visibility.Collapsed;
					}
					break;
			}
            // SearchInvoker runs Search; its delay predicate is true only when the script tree
            // holds more than 100 items, for example true at 150 items and false at 80.
            SearchInvoker = new DelayInvoker(Search, this);
            SearchInvoker.DelayPredicate = delegate() { return scriptsTree.Items.Count > 100; };
        }

        public IEditWorkspaceManagedModel GetWorkspaceModel()
        {
            return mWorkspaceModel;
        }

        /// <summary>
        /// Starts from ActualWidth and subtracts the left default width when the left panel is
        /// shown and the right default width when editScriptGrid is visible; for example 1000 − 220
        /// − 300 = 480.
        /// </summary>
        public double GetAvailableWidth()
        {
            double width = ActualWidth;

            if(mIsLeftPanelShown)
            {
                width -= mLeftPanelDefaultWidth;
            }

            if(Visibility.Visible == editScriptGrid.Visibility)
            {
                width -= mRightPanelDefaultWidth;
            }

            return width;
        }

		/// <summary>
		/// After the model opens the window, the list and the tabs are synced so the script's state
		/// is shown.
		/// </summary>
		public void CreateSecondaryWindow(IScriptView view)
        {
			mWorkspaceModel.CreateSecondaryWindow(view);
			SyncScriptListAndTabs();
		}

		public void RefreshMenuIncludes()
        {
			// Each selected tree item's check mark is reset from whether its node is included in
			// the menu.
			foreach (ScriptItem item in scriptsTree.SelectedItems)
            {
				item.SetChecked(item.ScriptNode.IsIncludedInMenu());
			}
		}

        public void OpenContextMenu(ContextMenu menu)
        {
            // Remembered so a catalog change can close the menu while it is open.
            activeContextMenu = menu;
            activeContextMenu.IsOpen = true;
        }

        void ClearMenuForHighContrast(string s)
        {
            // The key must name a ContextMenu resource; the menu gets system window colors and
            // closes when focus leaves it.
            ContextMenu cm = (ContextMenu)Resources[s];
            cm.StaysOpen = false;
            cm.Background = SystemColors.WindowBrush;
            cm.Foreground = SystemColors.WindowTextBrush;
        }

        private void RecolorForHighContrast()
        {
            // High contrast clears the local backgrounds so system colors apply, and hides the
            // decal image.
            if (mIsHighContrast)
            {
                toolbarGrid.ClearValue(Control.BackgroundProperty);
                borderLeft.ClearValue(Control.BackgroundProperty);
                scriptsTree.ClearValue(Control.BackgroundProperty);
                borderRight.ClearValue(Control.BackgroundProperty);
                libraryTree.ClearValue(Control.BackgroundProperty);
                imageScriptDecal.Visibility = Visibility.Collapsed;

                ClearMenuForHighContrast("ScriptContextMenu");
                ClearMenuForHighContrast("FolderContextMenu");
                ClearMenuForHighContrast("ScriptStepContextMenu");
                ClearMenuForHighContrast("CategoryContextMenu");
            }
            else
            {
                // Normal mode restores light gray and white backgrounds and shows the decal;
                // fabricControl is recolored in both modes.
                toolbarGrid.Background = new SolidColorBrush(
                    System.Windows.Media.Color.FromRgb(0xF1, 0xF1, 0xF1));
                borderLeft.Background = Brushes.White;
                scriptsTree.Background = new SolidColorBrush(
                    System.Windows.Media.Color.FromRgb(0xF1, 0xF1, 0xF1));
                borderRight.Background = Brushes.White;
                libraryTree.Background = new SolidColorBrush(
                    System.Windows.Media.Color.FromRgb(0xF1, 0xF1, 0xF1));
                imageScriptDecal.Visibility = Visibility.Visible;
            }
            fabricControl.RecolorForHighContrast(mIsHighContrast);
        }

        void SystemParameters_StaticPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Reacts only to the HighContrast property, and only when its value differs from the
            // stored one, so repeated events do not recolor again.
            if(e.PropertyName == "HighContrast" && SystemParameters.HighContrast != mIsHighContrast)
            {
                mIsHighContrast = SystemParameters.HighContrast;
                RecolorForHighContrast();
            }
        }

		void ScriptManagementUIVisibility(Visibility visibility)
        {
            mScriptManagementUIVisibility = visibility;
            // Visible shows the workspace grid and hides the no-scripts grid; any other value does
            // the reverse, and the toolbar buttons take the value itself.
            if (visibility == Visibility.Visible)
            {
                noScriptsGrid.Visibility = Visibility.Collapsed;
                workspaceGrid.Visibility = Visibility.Visible;
            }
            else
            {
                noScriptsGrid.Visibility = Visibility.Visible;
                workspaceGrid.Visibility = Visibility.Collapsed;
            }

			buttonRun.Visibility = visibility;
            // The debugger button follows the value only in advanced mode and stays collapsed
            // otherwise.
            if (mScriptingModel.IsAdvanced())
            {
                buttonDebugger.Visibility = visibility;
            }
            else
            {
                buttonDebugger.Visibility = Visibility.Collapsed;
            }
			buttonCompatibility.Visibility = visibility;
			buttonLeftPanel.Visibility = visibility;
			buttonRightPanel.Visibility = visibility;
		}

		private void HideScriptsPanel()
        {
            // Each call subtracts 220 from both MinWidth and Width, so it is meant to run once per
            // window, from the constructor.
            this.MinWidth -= 220;
            this.Width -= 220;
            ShowLeftPanel(false);
        }

		public void HandleScriptRuntimeUpdate(DebuggerNotification notifyKind)
        {
            // Acts only on authentication-state notifications, and only while the window is
            // neither closing nor shutting down and has an active tab with a view.
            if (!mIsClosing && !mShuttingDown && notifyKind == DebuggerNotification.kAuthenticationState)
            {
                FMScriptTab tab = tabBarControl.ActiveTab;
                if (tab != null)
                {
                    ScriptView view = tab.ScriptView;
                    if (view != null)
                    {
                        if (view.GetScript().IsOpen())
                        {
                            // An open script only needs a re-render.
                            fabricControl.Render(true);
                        }
                        else
                        {
                            // A script that is not open is reloaded, with the fabric selection
                            // saved before and restored after, so the caret stays put.
                            Selection selection = new Selection();
                            fabricControl.SaveSelectionInto(selection);
                            LoadScript(view, false, false);
                            fabricControl.RestoreSelectionFrom(selection);
                        }
                    }
                }
            }
        }

		public void HandleUpdate(WorkspaceCommand command)
        {
            // Each command is logged and then handled; the flag tells other code that the change
            // comes from the model.
            mInNotification = true;
            switch (command)
            {
                case WorkspaceCommand.kUpdateColorsNotification:
                    Strings.Log("**** EditWorkspace -- HandleUpdate : WorkspaceCommand.kUpdateColorsNotification");
                    RecolorWorkspace();
                    SyncScriptListAndTabs(); // The workspace will not sync the list if it doesn't have focus.
                    break;
                case WorkspaceCommand.kMinimize:
                    Strings.Log("**** EditWorkspace -- HandleUpdate : WorkspaceCommand.kMinimize");
                    WindowState = WindowState.Minimized;
                    break;
                case WorkspaceCommand.kBringToFront:
                    Strings.Log("**** EditWorkspace -- HandleUpdate : WorkspaceCommand.kBringToFront");
                    if (WindowState == WindowState.Minimized)
                        WindowState = WindowState.Normal;
                    Activate();
                    break;
                // Promotion refreshes the secondary window title, marks the workspace as promoted
                // and rebuilds the step list.
                case WorkspaceCommand.kPromoteNotification:
                    Strings.Log("**** EditWorkspace -- HandleUpdate : WorkspaceCommand.kPromoteNotification");
                    if (this.mWorkspaceType == WorkspaceType.kSecondaryWindow && tabBarControl.ActiveTab != null)
                    {
                        this.Title = mWorkspaceModel.GetTitle(tabBarControl.ActiveTab.ScriptView.GetScriptView());
                    }
                    mPromotedToScript = true;
					RebuildScriptStepList(); // This will handle promoting all window types and data
                    break;
                case WorkspaceCommand.kClosingWorkspaceNotification:
                    Strings.Log("**** EditWorkspace -- HandleUpdate : WorkspaceCommand.kClosingWorkspaceNotification");
                    mShuttingDown = true;
                    break;
                case WorkspaceCommand.kUpdateMainWorkspaceNotification:
                    Strings.Log("**** EditWorkspace -- HandleUpdate : WorkspaceCommand.kUpdateMainWorkspaceNotification");
                    // Only the main workspace reacts; with no active tab the tree selection is
                    // cleared first, so the sync does not keep a stale selection.
                    if(mWorkspaceType == WorkspaceType.kMain)
                    {
                        if (tabBarControl.ActiveTab == null)
                        {
                            scriptsTree.UnselectAll();
                        }
                        SyncScriptListAndTabs();
                    }
                    break;
                case WorkspaceCommand.kFavoritesUpdatedNotification:
                    Strings.Log("**** EditWorkspace -- HandleUpdate : WorkspaceCommand.kFavoritesUpdatedNotification ");
                    RebuildFavorites();
                    break;
                case WorkspaceCommand.kScriptRevertedNotification:
                    Strings.Log("**** EditWorkspace -- HandleUpdate : WorkspaceCommand.kScriptRevertedNotification");
                    HandleCatalogChangeNotification();
                    break;
                case WorkspaceCommand.kCatalogChangeNotification:
                    Strings.Log("**** EditWorkspace -- HandleUpdate : WorkspaceCommand.kCatalogChangeNotification");
                    HandleCatalogChangeNotification();
                    break;
                case WorkspaceCommand.kScriptListUpdatedNotification:
                    Strings.Log("**** EditWorkspace -- HandleUpdate : WorkspaceCommand.kScriptListUpdatedNotification");
                    // The list is rebuilt, then the tabs are synced, the items resized and the tab
                    // bar repainted, with the secondary title refreshed last.
                    RebuildScriptList(false);
                    SyncScriptListAndTabs();
                    ResizeLeftPanelItems();
                    tabBarControl.InvalidateVisual();
                    if (this.mWorkspaceType == WorkspaceType.kSecondaryWindow && tabBarControl.ActiveTab != null)
                    {
                        this.Title = mWorkspaceModel.GetTitle(tabBarControl.ActiveTab.ScriptView.GetScriptView());
                    }
                    break;
                case WorkspaceCommand.kScriptNewlyDirtyNotification:
                    {
                        Strings.Log("**** EditWorkspace -- HandleUpdate : WorkspaceCommand.kScriptNewlyDirtyNotification");
                        if (this.mWorkspaceType == WorkspaceType.kSecondaryWindow && tabBarControl.ActiveTab != null)
                        {
                            this.Title = mWorkspaceModel.GetTitle(tabBarControl.ActiveTab.ScriptView.GetScriptView());
                        }
                        IScriptView view = mScriptingModel.GetNotificationContext();
                        // Only one row is refreshed when the model names the dirty view and no
                        // catalog change is queued; otherwise the whole list is rebuilt.
                        if (view != null && !fabricControl.HasQueuedNotifications)
                        {
                            RefreshRowWithScriptView(view);
                        }
                        else
                        {
                            RebuildScriptList(false);
                        }
                        if (tabBarControl.ActiveTab != null)
                        {
                            // The active tab takes the script's current name only when the dirty
                            // view is the active tab's view, compared by key.
                            if (view != null && view.GetKey() == tabBarControl.ActiveTab.ScriptView.Key)
                            {
                                tabBarControl.ActiveTab.ScriptView.TabName = view.GetScript().GetName();
                            }
                            // If we just saved to revision, the dirty flag is still set
                            mWorkspaceModel.SetPreviewScriptView(null);
                        }
                        tabBarControl.InvalidateVisual();
                    }
                    break;
                default:
                    // Unknown commands rebuild the list and resize its items.
                    Strings.Log("**** EditWorkspace -- HandleUpdate : WorkspaceCommand.?????? ");
                    RebuildScriptList(false);
                    ResizeLeftPanelItems();
                    break;
            }
            mInNotification = false;
        }

        private void HandleCatalogChangeNotification()
        {
            // The order matters: ignore check, drop invalidation, closing the context menu, then
            // either a restitch while a widget is up or a queued retry while a dialog is up, and
            // only after that the full reload.
            if (mIgnoreCatalogChangeNotifications)
            {
                // ignore notifications during drag or other operation
                return;
            }
            mIsDropInvalidatedByNotification = true;
            if (activeContextMenu != null && activeContextMenu.IsOpen)
            {
                activeContextMenu.IsOpen = false;
            }
            if (fabricControl.HasWidgetUp())
            {
                fabricControl.Restitch();
                return;
            }
            if (fabricControl.HasDialogUp)
            {
                // try again later
                fabricControl.HasQueuedNotifications = true;
                return;
            }
            // The queue flag is cleared and dragging is disabled before the list and tabs are
            // touched.
            fabricControl.HasQueuedNotifications = false;
            mAllowDrag = false;
            mInNotification = true;
            ScriptView viewToLoad = null;
            if (mWorkspaceType == WorkspaceType.kModal || mWorkspaceType == WorkspaceType.kButtonModal)
            {
                // Modal kinds have no tabs or list, so only their stored view is reloaded.
                viewToLoad = scriptViewToBeLoaded;
            }
            else
            {
                IScriptView[] views = mWorkspaceModel.GetScriptViews();
                // Tabs are checked against the model's current views before the list is rebuilt,
                // with selection changes suppressed during the rebuild, and pending renames and
                // popover edits are committed afterwards.
                tabBarControl.ValidateTabs(views);
                mIgnoreSelectionChange = true;
                RebuildScriptList(false);
                mIgnoreSelectionChange = false;
                if (tabBarControl.ActiveTab != null)
                {
                    ClearSearchIfNeeded(tabBarControl.ActiveTab.ScriptView);
                }
                ResizeLeftPanelItems();
                CommitRenamedText(false);
                CommitPopover();
                tabBarControl.RefreshNames();
                tabBarControl.InvalidateVisual();
                if (this.mWorkspaceType == WorkspaceType.kSecondaryWindow && tabBarControl.ActiveTab != null)
                {
                    this.Title = mWorkspaceModel.GetTitle(tabBarControl.ActiveTab.ScriptView.GetScriptView());
                }
                // The view to load is the active tab's; with no active tab, a single selected
                // script with edit access is opened in a tab, but only when the model reports no
                // problem nodes and the view is not already in a window.
                if (tabBarControl.ActiveTab != null)
                {
                    viewToLoad = tabBarControl.ActiveTab.ScriptView;
                }
                else if (scriptsTree.SelectedItems.Count == 1 && (mWorkspaceModel.GetProblemScriptNodes().Count() == 0))
                {
                    //starting point for loading single selection in the script viwer.
                    ScriptItem item = scriptsTree.SelectedItem as ScriptItem;
                    if (item != null && item.Type == ScriptItemType.Script && item.ScriptNode.HasEditAccess())
                    {
                        IScriptView view = mWorkspaceModel.CreateScriptView(item.ScriptNode, true, false);
                        if (view != null && !mWorkspaceModel.IsInWindow(view, false))
                        {
                            viewToLoad = new ScriptView(view, this);
                            // An existing tab for the same key is activated instead of adding a
                            // duplicate.
                            FMTab tab = tabBarControl.FindTab(viewToLoad.Key);
                            if (tab == null)
                            {
                                tabBarControl.AddTab(new FMScriptTab(viewToLoad), true);
                            }
                            else
                            {
                                tabBarControl.ActivateTab(tab.Index);
                            }
                        }
                    }
                }
            }
            if(viewToLoad != null)
                {
                // A script that is not open is reloaded after the current selection is saved into
                // the view; an open one is re-rendered, and its list widget is closed with index
                // -1.
                if (!viewToLoad.GetScript().IsOpen())
                {
                    fabricControl.SaveSelectionInto(viewToLoad.Selection);
                        LoadScript(viewToLoad, false, true);
                    }
                    else
                    {
                    fabricControl.Render(true);
                    fabricControl.CloseListWidget(-1, false);
                    }
                }
            mInNotification = false;
        }
        #region Event Handlers
        /// <summary>
        /// Every preview keyboard focus change reaching the window is marked handled, so WPF does
        /// not move focus on its own.
        /// </summary>
        private void EditWorkspace_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            //workaround for when an external window goes active and we give it keyboard focus again
            //FX is handilng all its own focus stuff now
            e.Handled = true;
        }
        #endregion
    }
}
