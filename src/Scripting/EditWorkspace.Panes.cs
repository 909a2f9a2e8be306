/*
 * Manages the panes of the script-editing workspace window: routed-command handlers, keyboard
 * navigation, showing and hiding the side panels, and committing in-place renames. Each command
 * has a CanExecute handler and an Executed handler. The CanExecute handler leaves e.CanExecute at
 * its default false unless its checks pass, and the Executed handler marks the event handled and
 * hands the work to fabricControl or mScriptingModel. The panels are shown and hidden by resizing
 * leftPanel and the editScriptGrid columns, swapping the Tag images of the toggle buttons, and
 * updating the active-panel state (mActivePanel, mIsLeftPanelShown, mIsRightPanelShown) that the
 * focus-cycling and toggle handlers read. Most layout and window-state changes call KillFocus
 * first, so pending script renames, tab renames, fabric edits and popovers are committed before
 * the change.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Input.StylusPlugIns;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.TextFormatting;

namespace WindowsUI.Scripting
{
    /// <summary>
    /// Interaction logic for EditWorkspace.xaml
    /// </summary>
    public partial class EditWorkspace : FMWindow
    {
        #region Event Handling Methods

        /// <summary>
        /// Decides whether the next-pane command is enabled. Every early return leaves e.CanExecute
        /// false, so the command is off while shutting down, while a tab is being dragged, while
        /// the script management UI is not visible, or when both side panels are hidden and there
        /// is nowhere to move.
        /// </summary>
        private void FocusNextPane_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (mShuttingDown || IsTabDragging())
                return;

            if (mScriptManagementUIVisibility != Visibility.Visible)
                return;

            if (mIsLeftPanelShown == false && mIsRightPanelShown == false)
                return;

            // GetFocusedElement returns the element with logical focus in this window's focus
            // scope. When it is null, the tree checks below are skipped and the command is
            // enabled.
            IInputElement focusedElem = FocusManager.GetFocusedElement(this);
            if (focusedElem != null)
            {
                // Default implement of F6 makes focus stick on the left scriptsTree, don't allow move focus if its selected item is Folder or Separator.
                if (focusedElem == scriptsTree || focusedElem is ListBoxItem && ((ListBoxItem)focusedElem).Content is ScriptItem)
                {
                    // The checks below need exactly one selected item, so both multi-selection and
                    // an empty selection disable the move.
                    if (scriptsTree.SelectedItems.Count > 1 || scriptsTree.SelectedItems.Count == 0)
                        return;
                    ScriptItem item = scriptsTree.SelectedItem as ScriptItem;
                    if (item.Type == ScriptItemType.Folder || item.Type == ScriptItemType.Separator)
                        return;
                    // A script row with no active tab gives the middle pane nothing to show, so
                    // the command stays disabled in that case too.
                    if (item.Type == ScriptItemType.Script && tabBarControl.ActiveTab == null)
                        return;
                }
            }

            // Reached when focus is outside the scripts tree, or when its single selected item
            // passed every check above.
            e.CanExecute = true;
        }

        /// <summary>
        /// Cycles the active pane in the order Left, Middle, Right, Left, skipping any panel that
        /// is hidden. With the left panel hidden and the right shown, focus goes Middle, Right,
        /// Middle. With the right panel hidden and the left shown, it goes Left, Middle, Left. With
        /// no active pane yet, it starts on Left if that panel is shown and on Middle otherwise.
        /// </summary>
        private void FocusNextPane_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (mActivePanel == Panel.None)
            {
                // No active pane yet
                if (mIsLeftPanelShown)
                    SetActivePanel(Panel.Left);
                else
                    SetActivePanel(Panel.Middle);
            }
            else if (mActivePanel == Panel.Left)
            {
                // Active pane to Middle
                if (editScriptGrid.Visibility == Visibility.Visible)
                    SetActivePanel(Panel.Middle);
                // FocusTab is called whether or not editScriptGrid was visible. When it was
                // hidden, mActivePanel stays Left.
                FocusTab();
            }
            else if (mActivePanel == Panel.Middle)
            {
                // Active pane to Right
                if (mIsRightPanelShown)
                    SetActivePanel(Panel.Right);
                else if (mIsLeftPanelShown)
                    SetActivePanel(Panel.Left);
            }
            else if (mActivePanel == Panel.Right)
            {
                // Active panel to Left
                if (mIsLeftPanelShown)
                    SetActivePanel(Panel.Left);
                else
                    SetActivePanel(Panel.Middle);
            }
        }

        /// <summary>
        /// Marked handled so the command does not route further. The true argument picks the
        /// general scripting help, while KeyboardHelp_Executed passes false to get the keyboard
        /// sheet.
        /// </summary>
        private void Help_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            mScriptingModel.OpenScriptingHelp(true);
        }

        private void KeyboardHelp_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;

            // Show keyboard sheet help
            mScriptingModel.OpenScriptingHelp(false);
        }

        /// <summary>
        /// Comment insertion is enabled only when the middle pane is active and the fabric itself
        /// has focus. It is not enabled from the side panels.
        /// </summary>
        private void InsertComment_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (mShuttingDown || IsTabDragging())
                return;

            if (mActivePanel == Panel.Middle)
            {
                if (IsFabricFocused())
                    e.CanExecute = true;
            }
        }

        /// <summary>
        /// Delegates to the fabric control, which inserts the comment at its own current position.
        /// </summary>
        private void InsertComment_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            fabricControl.InsertComment();
        }

        private void CollapseStep_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            fabricControl.CollapseStep();
        }

        /// <summary>
        /// Collapsing needs a fabric selection whose item is currently expanded.
        /// ExpandStep_CanExecute mirrors this with IsCollapsedItemSelected, so at most one of the
        /// two is enabled for a given selection.
        /// </summary>
        private void CollapseStep_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (mActivePanel == Panel.Middle && fabricControl.HasSelection() && fabricControl.IsExpandedItemSelected())
                e.CanExecute = true;
        }

        private void ExpandStep_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            fabricControl.ExpandStep();
        }

        /// <summary>
        /// Enabled only for a middle-pane selection whose item is currently collapsed.
        /// </summary>
        private void ExpandStep_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (mActivePanel == Panel.Middle && fabricControl.HasSelection() && fabricControl.IsCollapsedItemSelected())
                e.CanExecute = true;
        }

        private void CollapseSubSteps_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            fabricControl.CollapseSubSteps();
        }

        /// <summary>
        /// Both sub-step commands use the same IsCollapsableItemSelected test, so they are enabled
        /// or disabled together.
        /// </summary>
        private void CollapseSubSteps_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (mActivePanel == Panel.Middle && fabricControl.HasSelection() && fabricControl.IsCollapsableItemSelected())
                e.CanExecute = true;
        }

        private void ExpandSubSteps_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            fabricControl.ExpandSubSteps();
        }

        private void ExpandSubSteps_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (mActivePanel == Panel.Middle && fabricControl.HasSelection() && fabricControl.IsCollapsableItemSelected())
                e.CanExecute = true;
        }

        private void CollapsAllSteps_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            fabricControl.CollapseAllSteps();
        }

        /// <summary>
        /// Collapse-all needs no selection, only an active tab whose script HasAccess reports true.
        /// The null check on ActiveTab short-circuits before ScriptView is dereferenced.
        /// </summary>
        private void CollapsAllSteps_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (mActivePanel == Panel.Middle && tabBarControl.ActiveTab != null && tabBarControl.ActiveTab.ScriptView.GetScript().HasAccess())
                e.CanExecute = true;
        }

        private void ExpandAllSteps_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            fabricControl.ExpandAllSteps();
        }

        /// <summary>
        /// Same gate as CollapsAllSteps_CanExecute: the middle pane is active, a tab is active, and
        /// its script grants access.
        /// </summary>
        private void ExpandAllSteps_CanExecuted(object sender, CanExecuteRoutedEventArgs e)
        {
            if (mActivePanel == Panel.Middle && tabBarControl.ActiveTab != null && tabBarControl.ActiveTab.ScriptView.GetScript().HasAccess())
                e.CanExecute = true;
        }

        /// <summary>
        /// The active tab is captured before the dialog opens. If the preferences changed, the same
        /// tab index is activated again so the new settings apply to it, and the workspace is
        /// recolored. When no tab was active, nothing is re-applied here.
        /// </summary>
        private void menuPreferences_Click(object sender, RoutedEventArgs e)
        {
            FMTab preActiveTab = tabBarControl.ActiveTab;
            bool preferencesChanged = mScriptingModel.OpenScriptingPreferencesDialog();
            if (preferencesChanged && preActiveTab != null)
            {
                // Force re-activate the tab to take effect of new Preferences
                tabBarControl.ActivateTab(preActiveTab.Index);
                RecolorWorkspace();  // Recolor the non-active tabbar
            }
        }

        /// <summary>
        /// The false argument is passed straight to AddRemoveFavorite.
        /// </summary>
        private void menuMarkUnmarkFavorite_Click(object sender, RoutedEventArgs e)
        {
            AddRemoveFavorite(false);
        }

        private void menuExternalHelp_Click(object sender, RoutedEventArgs e)
        {
            ShowExternalHelp();
        }

        /// <summary>
        /// Acts only when the library selection is a ScriptStepItem. Any other selection, or none,
        /// is ignored.
        /// </summary>
        void menuExpandCollapse_Click(object sender, RoutedEventArgs e)
        {
            ScriptStepItem step = libraryTree.SelectedItem as ScriptStepItem;
            if (step != null)
                StepToggleCollapseExpand(step);
        }

        /// <summary>
        /// Walks the library items by index and toggles only the folders whose Expanded state
        /// differs from the requested one, so folders already in the wanted state are left alone.
        /// Items.Count is read again on every pass, so any rows that ExpandNode or CollapseNode add
        /// or remove change how far the loop runs.
        /// </summary>
        void ExpandCollapseCategories(bool expand)
        {
            for (int i = 0; i < libraryTree.Items.Count; i++)
            {
                ScriptStepItem item = libraryTree.Items[i] as ScriptStepItem;
                if (item != null && item.Type == ScriptStepItemType.Folder)
                {
                    if (expand && !item.Expanded)
                        ExpandNode(item);
                    if (!expand && item.Expanded)
                        CollapseNode(item);
                }
            }
            // Scrolls so the selected row stays visible after the tree changes shape.
            libraryTree.ScrollIntoView(libraryTree.SelectedItem);
        }

        private void menuExpandAllCategories_Click(object sender, RoutedEventArgs e)
        {
            ExpandCollapseCategories(true);
        }

        private void menuCollapseAllCategories_Click(object sender, RoutedEventArgs e)
        {
            ExpandCollapseCategories(false);
        }

        /// <summary>
        /// Tab and back-tab are always marked handled, so the default tab navigation never leaves
        /// this grid. Instead, focus alternates between the scriptsFind box and the scriptsTree.
        /// Coming from the find box with an empty tree, focus stays where it is. With no selection,
        /// the first row is selected before its container is focused.
        /// </summary>
        void manageScriptsGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab || e.Key == Key.OemBackTab)
            {
                e.Handled = true;
                if (scriptsFind.IsKeyboardFocusWithin)
                {
                    if (scriptsTree.Items.Count > 0)
                    {
                        if (scriptsTree.SelectedItem == null)
                            scriptsTree.SelectedIndex = 0;
                        // ContainerFromItem returns the ListBoxItem generated for the item.
                        // Focusing that row, not the list, puts keyboard focus on the selection
                        // itself.
                        Keyboard.Focus(scriptsTree.ItemContainerGenerator.ContainerFromItem(scriptsTree.SelectedItem) as ListBoxItem);
                    }
                }
                else if (scriptsTree.IsKeyboardFocusWithin)
                {
                    Keyboard.Focus(scriptsFind);
                }
            }
        }

        /// <summary>
        /// Same Tab and back-tab handling as manageScriptsGrid_PreviewKeyDown, applied to
        /// libraryFind and libraryTree.
        /// </summary>
        void libraryGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab || e.Key == Key.OemBackTab)
            {
                e.Handled = true;
                if (libraryFind.IsKeyboardFocusWithin)
                {
                    if (libraryTree.Items.Count > 0)
                    {
                        if (libraryTree.SelectedItem == null)
                            libraryTree.SelectedIndex = 0;
                        Keyboard.Focus(libraryTree.ItemContainerGenerator.ContainerFromItem(libraryTree.SelectedItem) as ListBoxItem);
                    }
                }
                else if (libraryTree.IsKeyboardFocusWithin)
                {
                    Keyboard.Focus(libraryFind);
                }
            }
        }

        /// <summary>
        /// Enter, Return and Insert add the selected library step to the fabric. The menu key opens
        /// a context menu for the selected row, with one menu for steps and another for categories.
        /// The event is marked handled for every key, including those that do nothing here.
        /// </summary>
        private void libraryTree_KeyUp(object sender, KeyEventArgs e)
        {
            ScriptStepItem item = libraryTree.SelectedItem as ScriptStepItem;
            if (e.Key == Key.Return ||  e.Key == Key.Enter || e.Key == Key.Insert)  // Enter / Insert
            {
                AddStepToFabric(item);
            }
            else if (e.Key == Key.Apps)
            {
                // Popup context menu
                ContextMenu menu = null;
                if (item !=null)
                {
                    // Called before a menu is chosen. For a selected item that is neither a step
                    // nor a folder it still runs, but no menu opens.
                    OnContextualMenuDisplay();

                    // The row container serves as the placement target. Its ActualHeight, used as
                    // the vertical offset, places the menu just below the row.
                    ListBoxItem row = libraryTree.ItemContainerGenerator.ContainerFromItem(item) as ListBoxItem;
                    if (item.Type == ScriptStepItemType.ScriptStep)
                    {
                        menu = (ContextMenu)Resources["ScriptStepContextMenu"];
                        menu.StaysOpen = false;
                        menu.PlacementTarget = row;
                        menu.Placement = PlacementMode.Relative;
                        menu.VerticalOffset = row.ActualHeight;
                        menu.HorizontalOffset = 100; // Total guess

                        // The menu is opened first and then adjusted for the item by
                        // PreprocessScriptStepContextMenu. The category branch below keeps the
                        // same order.
                        OpenContextMenu(menu);
                        PreprocessScriptStepContextMenu(menu, item);
                    }
                    else if (item.Type == ScriptStepItemType.Folder)
                    {
                        menu = (ContextMenu)Resources["CategoryContextMenu"];
                        menu.StaysOpen = false;
                        menu.PlacementTarget = row;
                        menu.Placement = PlacementMode.Relative;
                        menu.VerticalOffset = row.ActualHeight;
                        menu.HorizontalOffset = 100; // Total guess

                        OpenContextMenu(menu);
                        PreprocessScriptStepCategoryContextMenu(menu, item);
                    }
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// With exactly one selected row and Ctrl held, a mouse-down that lands on that row's
        /// visuals is marked handled. This keeps the tree's own mouse-down handling from running on
        /// it, so a drag can start from the selection. Folders are excluded and still get the
        /// normal click handling.
        /// </summary>
        private void libraryTree_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Disable TreeViewItem button clicked behaviors (Drag on TreeView doesn't work as its Button was clicked)
            if (libraryTree.SelectedItems.Count == 1)
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    ScriptStepItem item = libraryTree.SelectedItem as ScriptStepItem;
                    if (item != null && item.Type == ScriptStepItemType.Folder)
                        return;

                    UIElement element = libraryTree.ItemContainerGenerator.ContainerFromItem(libraryTree.SelectedItems[0]) as UIElement;
                    if (element != null)
                    {
                        // The position is taken relative to the row container, and HitTest returns
                        // null when the point falls outside its visuals. So only clicks on the
                        // selected row itself are swallowed.
                        Point pt = e.GetPosition(element);
                        HitTestResult result = VisualTreeHelper.HitTest(element, pt);
                        if (result != null)
                            e.Handled = true;
                    }
                }
            }
        }

        #endregion

        #region General Support Methods
        /// <summary>
        /// KillFocus commits pending renames and fabric edits first, so Save sees them. The window
        /// closes with DialogResult true only when Save reports OK. Otherwise it stays open. The
        /// handler reads ActiveTab without a null check, so a tab is expected to be active.
        /// </summary>
        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            KillFocus();

            var result = tabBarControl.ActiveTab.ScriptView.GetScript().Save();

            if (result.OK())
            {
                this.DialogResult = true;
                Close();
            }
        }

        /// <summary>
        /// Handles the 'enter' key for non-modeless Scripting Workspace windows by clicking their 'OK' button.
        /// </summary>
        /// <returns>When true, the key event handler should mark the event as handled to prevent the 'Enter key keydown exception'.</returns>
        public bool HandleEnterKey()
        {
            // Only the two modal workspace types treat Enter as OK. Every other type returns false
            // and leaves the key to its normal handling.
            if (mWorkspaceType == WorkspaceType.kButtonModal || mWorkspaceType == WorkspaceType.kModal)
            {
                buttonOK_Click(this, new RoutedEventArgs());    // This actually closes the window, so we don't need to do anything else here.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Commits any in-place rename before the tab changes, then clears a multi-selection. A
        /// single selection (Count of 1) is left intact.
        /// </summary>
        public void PrepareForTabActivate()
        {
            // If the tree label is currently being edited, commit it
            if (mRenameScript != null)
                CommitRenamedText(true);

            // If any items are selected (checked) in managescripts tree, clear them 
            if (scriptsTree.SelectedItems.Count > 1)
                scriptsTree.SelectedItems.Clear();
        }

        /// <summary>
        /// Ends an in-place rename. With doCommit true and non-empty text, the new name is assigned
        /// and the tab names are refreshed. An empty text, or doCommit false, cancels through
        /// EndRename(true). In every case the rename textbox is hidden and mRenameScript cleared,
        /// even when no rename was active.
        /// </summary>
        public void CommitRenamedText(bool doCommit)
        {
            // mInCommit blocks a nested call from running while the name is being assigned.
            if (mInCommit)
                return;

            if (mRenameScript != null)
            {
                // Runs first on both the commit path and the cancel path.
                RehookCommentKeyBinding();

                if (doCommit && renameScript.Text.Length > 0)
                {
                    mInCommit = true;

                    // Commit the renaming
                    mRenameScript.scriptName = renameScript.Text;

                    // The flag is cleared before RefreshNames, so it guards only the assignment
                    // itself.
                    mInCommit = false;
                    tabBarControl.RefreshNames();
                    tabBarControl.InvalidateVisual();
                }
                else
                {
                    // End Renaming
                    mRenameScript.ScriptNode.EndRename(true);
                }
                // A renamed folder refreshes both side panes through
                // handleSelectionChangedInScriptsTree. This is skipped during tab activation,
                // which runs its own update.
                if (!mInTabActivation && mRenameScript.Type == ScriptItemType.Folder)
                {
                    // If we renamed a folder, update left & right panes to match.
                    // But not inside the tab activation code, which will do its
                    // own update.
                    handleSelectionChangedInScriptsTree();
                }
            }

            // Resetting mTickCount stops the next click on the tree from counting as the second
            // click of a double-click. It runs only when a rename was active.
            if (mRenameScript != null)
                mTickCount = 0;  //clear the doubleclick timer after rename
            mRenameScript = null;
            renameScript.Visibility = Visibility.Hidden;
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// mIgnoreNextMouseDown is a one-shot flag. When it is set, this mouse-down skips KillFocus
        /// and clears the flag, so only the following mouse-down commits again.
        /// </summary>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!mIgnoreNextMouseDown)
                KillFocus();
            else
                mIgnoreNextMouseDown = false;
        }

        // Toggle buttons for opening and closing the left panel
        private void ShowLeftPanel(bool bShow)
        {
            mIsLeftPanelShown = bShow;

            if (mWorkspaceType == WorkspaceType.kMain)  // When not in Edit Scripts page
                SetIsLeftPanelShownPref(mIsLeftPanelShown);

            if (bShow)
            {
                if (mIsFirstLeftPanelDisplay)
                    RebuildScriptList();    // RebuildScriptList after user first toggle the panelon

                leftPanel.MinWidth = mLeftPanelDefaultWidth;            // Min size of left pane
                // MinWidth is raised to the default width before Width is restored from the saved
                // preference, so the splitter cannot make the shown panel narrower than that
                // default.
                leftPanel.Width = GetLeftPanelWidthPref();
            }
            else
            {
                leftPanel.MinWidth = 0;                                 // Reset left pane to zero for Manage scripts hidden
                leftPanel.Width = new GridLength(0, GridUnitType.Pixel);// This will make window be able to resize narrower
                FocusTab();
            }

            // Update State of right panel buttons
            Visibility state = bShow ? Visibility.Visible : Visibility.Collapsed;

            // These menu entries act on the scripts list, so they are collapsed, taking up no menu
            // space, while the panel is hidden.
            menuMainOpenScriptInNewTab.Visibility = state;
            menuMainOpenScriptInNewWindow.Visibility = state;
            menuMainSeparatorFile3.Visibility = state;
            menuMainRenameScript.Visibility = state;
            menuMainSeparatorFile5.Visibility = state;

            // The toggle button counts as enabled only while editScriptGrid is visible.
            UpdateLeftPanelButton(editScriptGrid.Visibility == Visibility.Visible);
        }

        /// <summary>
        /// Picks a large and a small icon for the two compatibility buttons by platform type and
        /// enabled state. Each type has an enabled and a disabled pair, and any type not listed
        /// falls to the generic default pair. The images are stored in each button's Tag.
        /// </summary>
        private void UpdateCompatibilityButton(CompatibilityType type, bool isEnabled)
        {
            buttonCompatibility.IsEnabled = isEnabled;
            if (isEnabled == true)
            {
                switch (type)
                {
                    case CompatibilityType.kCompatibilityWindows:
                        buttonCompatibility.Tag = new BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/CompatibilityWindowsWin.png", UriKind.Relative));
                        buttonSmallCompatibility.Tag = new BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/CompatibilityWindowsSmallWin.png", UriKind.Relative));
                        break;
                    case CompatibilityType.kCompatibilityOSX:
                        buttonCompatibility.Tag = new BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/CompatibilityOSXWin.png", UriKind.Relative));
                        buttonSmallCompatibility.Tag = new BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/CompatibilityOSXSmallWin.png", UriKind.Relative));
                        break;
                    case CompatibilityType.kCompatibilityIOS:
                        buttonCompatibility.Tag = new BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/CompatibilityIOSWin.png", UriKind.Relative));
                        buttonSmallCompatibility.Tag = new BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/CompatibilityIOSSmallWin.png", UriKind.Relative));
                        break;
                    case CompatibilityType.kCompatibilityServer:
                        buttonCompatibility.Tag = new BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/CompatibilityServerWin.png", UriKind.Relative));
                        buttonSmallCompatibility.Tag = new BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/CompatibilityServerSmallWin.png", UriKind.Relative));
                        break;
                    case CompatibilityType.kCompatibilityWebDirect:
                        buttonCompatibility.Tag = new BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/CompatibilityWebDirectWin.png", UriKind.Relative));
                        buttonSmallCompatibility.Tag = new BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/CompatibilityWebDirectSmallWin.png", UriKind.Relative));
                        break;
                    case CompatibilityType.kCompatibilityCustomWebPublishing:
                        buttonCompatibility.Tag = new BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/CompatibilityCWPWin.png", UriKind.Relative));
                        buttonSmallCompatibility.Tag = new BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/CompatibilityCWPSmallWin.png", UriKind.Relative));
                        break;
                    default:
                        buttonCompatibility.Tag = new BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/CompatibilityWin.png", UriKind.Relative));
                        buttonSmallCompatibility.Tag = new BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/CompatibilitySmallWin.png", UriKind.Relative));
                        break;
                }
            }
            else
            {
                switch (type)
                {
                    case CompatibilityType.kCompatibilityWindows:
                        buttonCompatibility.Tag = new BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/CompatibilityWindowsDisabledWin.png", UriKind.Relative));
                        buttonSmallCompatibility.Tag = new BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/CompatibilityWindowsSmallDisabledWin.png", UriKind.Relative));
                        break;
                    case CompatibilityType.kCompatibilityOSX:
                        buttonCompatibility.Tag = new BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/CompatibilityOSXDisabledWin.png", UriKind.Relative));
                        buttonSmallCompatibility.Tag = new BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/CompatibilityOSXSmallDisabledWin.png", UriKind.Relative));
                        break;
                    case CompatibilityType.kCompatibilityIOS:
                        buttonCompatibility.Tag = new BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/CompatibilityIOSDisabledWin.png", UriKind.Relative));
                        buttonSmallCompatibility.Tag = new BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/CompatibilityIOSSmallDisabledWin.png", UriKind.Relative));
                        break;
                    case CompatibilityType.kCompatibilityServer:
                        buttonCompatibility.Tag = new BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/CompatibilityServerDisabledWin.png", UriKind.Relative));
                        buttonSmallCompatibility.Tag = new BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/CompatibilityServerSmallDisabledWin.png", UriKind.Relative));
                        break;
                    case CompatibilityType.kCompatibilityWebDirect:
                        buttonCompatibility.Tag = new BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/CompatibilityWebDirectDisabledWin.png", UriKind.Relative));
                        buttonSmallCompatibility.Tag = new BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/CompatibilityWebDirectSmallDisabledWin.png", UriKind.Relative));
                        break;
                    case CompatibilityType.kCompatibilityCustomWebPublishing:
                        buttonCompatibility.Tag = new BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/CompatibilityCWPDisabledWin.png", UriKind.Relative));
                        buttonSmallCompatibility.Tag = new BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/CompatibilityCWPSmallDisabledWin.png", UriKind.Relative));
                        break;
                    default:
                        buttonCompatibility.Tag = new BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/CompatibilityDisabledWin.png", UriKind.Relative));
                        buttonSmallCompatibility.Tag = new BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/CompatibilitySmallDisabledWin.png", UriKind.Relative));
                        break;
                }
            }
        }

        /// <summary>
        /// Chooses one of four icons from two flags, enabled and shown. Only buttonLeftPanel is
        /// updated here.
        /// </summary>
        private void UpdateLeftPanelButton(bool isEnabled)
        {
            if (isEnabled)
            {
                if (mIsLeftPanelShown)
                    buttonLeftPanel.Tag = new BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/LeftPaneOnWin.png", UriKind.Relative));
                else
                    buttonLeftPanel.Tag = new BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/LeftPaneOffWin.png", UriKind.Relative));
            }
            else
            {
                if (mIsLeftPanelShown)
                    buttonLeftPanel.Tag = new BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/LeftPaneOnDisabledWin.png", UriKind.Relative));
                else
                    buttonLeftPanel.Tag = new BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/LeftPaneOffDisabledWin.png", UriKind.Relative));
            }
        }

        /// <summary>
        /// Enabled only while editScriptGrid exists and is visible. The null check covers calls
        /// made before the grid is available.
        /// </summary>
        private void ToggleLeftPane_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (mShuttingDown || IsTabDragging())
                return;
            if (editScriptGrid != null && editScriptGrid.Visibility == Visibility.Visible)
                e.CanExecute = true;
        }

        /// <summary>
        /// The calc and comment widgets are closed before the layout changes. If the left pane was
        /// active and is now hidden, activity moves to Middle so focus is not left on a hidden
        /// pane.
        /// </summary>
        private void ToggleLeftPane_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            CloseWidgets();

            // Toggle open and closed
            this.ShowLeftPanel(!mIsLeftPanelShown);

            // prevent focus stuck my mis-clicking on right panel
            if (mActivePanel == Panel.Left && !mIsLeftPanelShown)
                SetActivePanel(Panel.Middle);
        }

        /// <summary>
        /// Grid column 1 is a 4-pixel gap for the splitter and column 2 the right panel. Showing
        /// sets the gap to 4 and the panel to mRightPanelDefaultWidth, used both as width and as
        /// minimum. Hiding zeros both width and MinWidth of both columns. The step list is rebuilt
        /// on the first display, but only when a tab is active.
        /// </summary>
        public void ShowRightPanel(bool bShow)
        {
            if (bShow)
            {
                if (mIsFirstRightPanelDisplay && tabBarControl.ActiveTab != null)
                    RebuildScriptStepList(); // RebuildScriptStepList after user first toggle the panelon

                GridLength gap = new GridLength(4, GridUnitType.Pixel);  // Width to exisiting spliter of middle and right pane
                editScriptGrid.ColumnDefinitions[1].MinWidth = 4;        // Show the right panel now
                editScriptGrid.ColumnDefinitions[1].Width = gap;         // Show the right panel now

                GridLength width = new GridLength(mRightPanelDefaultWidth, GridUnitType.Pixel);// Width to exisiting spliter of middle and right pane
                editScriptGrid.ColumnDefinitions[2].MinWidth = mRightPanelDefaultWidth;        // Show the right panel now
                editScriptGrid.ColumnDefinitions[2].Width = width;         // Show the right panel now
            }
            else
            {
                GridLength width = new GridLength(0, GridUnitType.Pixel); // Width to exisiting spliter of middle and right pane
                editScriptGrid.ColumnDefinitions[1].MinWidth = 0;            // Hide the right panel now
                editScriptGrid.ColumnDefinitions[1].Width = width;        // Hide the right panel now
                
                editScriptGrid.ColumnDefinitions[2].MinWidth = 0;            // Reset right pane to zero for hidden
                editScriptGrid.ColumnDefinitions[2].Width = width;        // Reset right pane to zero for hidden
            }
            // Set after the columns change but before UpdateRightPanelButton and
            // UpdateConstraints, because both read mIsRightPanelShown.
            mIsRightPanelShown = bShow;

            UpdateRightPanelButton(editScriptGrid.Visibility == Visibility.Visible);
            UpdateConstraints();
        }

        /// <summary>
        /// The button shows "on" only when the right panel is marked shown and editScriptGrid is
        /// visible. A shown panel inside a hidden grid therefore gets the "off" image.
        /// </summary>
        private void UpdateRightPanelButton(bool isEnabled)
        {
            bool buttonOn = mIsRightPanelShown && editScriptGrid.Visibility == Visibility.Visible;
            if (isEnabled)
            {
                if (buttonOn)
                {
                    buttonRightPanel.Tag = new BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/RightPaneOnWin.png", UriKind.Relative));
                    buttonSmallRightPanel.Tag = new BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/RightPanelOnSmallWin.png", UriKind.Relative));
                }
                else {
                    buttonRightPanel.Tag = new BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/RightPaneOffWin.png", UriKind.Relative));
                    buttonSmallRightPanel.Tag = new BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/RightPanelOffSmallWin.png", UriKind.Relative));
                }
            }
            else
            {
                if (buttonOn)
                    buttonRightPanel.Tag = new BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/RightPaneOnDisabledWin.png", UriKind.Relative));
                else
                    buttonRightPanel.Tag = new BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/RightPaneOffDisabledWin.png", UriKind.Relative));
            }
        }

        /// <summary>
        /// Besides the usual shutdown and drag checks, the toggle is disabled while
        /// TreeSelectionText is visible.
        /// </summary>
        private void ToggleRightPane_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (mShuttingDown || IsTabDragging() || (TreeSelectionText != null && TreeSelectionText.Visibility == Visibility.Visible))
                return;
            if (editScriptGrid != null && editScriptGrid.Visibility == Visibility.Visible)
                e.CanExecute = true;
        }

        /// <summary>
        /// Clears any search in the active script view, commits edits, and closes widgets before
        /// the panel changes. Afterwards, a hidden right pane that was active hands activity to
        /// Middle. The preference is saved for the main and secondary-window workspaces, while
        /// ShowLeftPanel saves its own only for the main one.
        /// </summary>
        private void ToggleRightPane_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (tabBarControl.ActiveTab != null)
                ClearSearchIfNeeded(tabBarControl.ActiveTab.ScriptView);

            KillFocus();
            CloseWidgets();

            // Toggle open and closed
            this.ShowRightPanel(!mIsRightPanelShown);

            // Check to see if we need to change the active panel (to Middle)
            // This is done here to simplify the main activation method
            if (mActivePanel == Panel.Right && !mIsRightPanelShown)
                SetActivePanel(Panel.Middle);

            // Set preference
            if (mWorkspaceType == WorkspaceType.kMain || mWorkspaceType == WorkspaceType.kSecondaryWindow)
                SetIsRightPanelShownPref(mIsRightPanelShown);
        }

        /// <summary>
        /// The step-description pane lives inside the right panel, so it can be toggled only while
        /// that panel is shown.
        /// </summary>
        private void ToggleHelpPane_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (mShuttingDown || IsTabDragging())
                return;
            if (editScriptGrid != null && editScriptGrid.Visibility == Visibility.Visible && mIsRightPanelShown)
                e.CanExecute = true;
        }

        /// <summary>
        /// Flips mIsDescriptionShown and sets the menu header to the localized opposite action.
        /// Visibility.Hidden keeps helpGrid's layout space, unlike Collapsed.
        /// </summary>
        private void ToggleHelpPane_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            KillFocus();

            mIsDescriptionShown = !mIsDescriptionShown;
            if (mIsDescriptionShown)
            {
                menuMainViewShowHideHelpPane.Header = Strings.GetLocalizedFMString(FMStringIDs.kFMScriptWorkspaceMenuViewHideStepDescriptionID);
                helpGrid.Visibility = Visibility.Visible;
            }
            else
            {
                menuMainViewShowHideHelpPane.Header = Strings.GetLocalizedFMString(FMStringIDs.kFMScriptWorkspaceMenuViewShowStepDescriptionID);
                helpGrid.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Closes both fabric widgets. The true and null arguments are passed to the fabric control
        /// as they are.
        /// </summary>
        private void CloseWidgets()
        {
            fabricControl.CloseCalcWidget(true);
            fabricControl.CloseCommentWidget(null);
        }

        private void renameScript_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;	// In-place editing textbox capture right mouse click, preventing parent behavior
                                // Block context menu popping up when right-click on renameScript text box
        }

        /// <summary>
        /// Attempts to kill the focus of this window.
        /// </summary>
        /// <param name="skipFabric">Whether to bypass calling KillFocus() on the fabric control or not.</param>
        /// <returns>true if Focus has been taken from rename sc text box. false if the rename sc text box has already lost focus.</returns>
        public bool KillFocus(bool skipFabric = false)
        {
            if (mInNotification)
                return false;

            if (mIgnoreKillFocus == false)
            {
                CommitRenamedText(true);        // Commit any renamed items

                KillTabRename();                // Commit any tab renaming

                if (!skipFabric)
                    fabricControl.KillFocus();  // Commit any Fabric changes in the active tab

                return CommitPopover();         // kill up and down arrows
            }

            return false;
        }

        /// <summary>
        /// State, size and location changes all call KillFocus(true). This commits renames and
        /// popovers but leaves the fabric's focus alone.
        /// </summary>
        private void Window_StateChanged(object sender, EventArgs e)
        {
            this.KillFocus(true);
        }

        /// <summary>
        /// Caps the left panel so the fabric keeps at least 400 pixels, and the right panel its
        /// default width when shown. For example, with ActualWidth 1200 and mRightPanelDefaultWidth
        /// 250, leftPanel.MaxWidth is 1200 - 400 - 250 = 550 with the right panel shown, and 800
        /// with it hidden.
        /// </summary>
        private void UpdateConstraints()
        {
            // Adjust pane widths, since they have min widths that might now crop our last column
            double maxWidth = this.ActualWidth - 400;  // 400 is space for 1 column in fabric

            if (mIsRightPanelShown)
                maxWidth -= mRightPanelDefaultWidth;

            leftPanel.MaxWidth = maxWidth;
        }

        /// <summary>
        /// Besides committing pending edits, the new window width means the left-panel cap must be
        /// recomputed.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.KillFocus(true);

            this.UpdateConstraints();
        }

        private void Window_LocationChanged(object sender, EventArgs e)
        {
            this.KillFocus(true);
        }

        /// <summary>
        /// Commits the rename whenever keyboard focus leaves the renameScript textbox, so a rename
        /// is not left open when focus moves away through the keyboard.
        /// </summary>
        private void Window_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Fix up when the mTabControl loses focus from keyboard activity such as CtrlT
            if (e.OldFocus == renameScript)
                CommitRenamedText(true);
        }

        private void Window_Activated(object sender, EventArgs e)
        {

        }

        private void renameScript_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Don't just Commit the text and lose the keyboard focus because if you do rename e.g. calculation (comments)
            // after using cut(CtrlX), there is KeyUp-Enter may go back to Fabric row. So instead, just commit the renamed
            // text and leave keyboard focus in renamesc and set flag ignore the next Enter-KeyUp, or KillFocus from pressing
            // CtrlP while focus is still in renamesc.
            if (e.Key == Key.Return)
            {
                // The active tab is read before the commit and used after it to clear any search
                // in its view.
                FMScriptTab activeTab = tabBarControl.ActiveTab;
                e.Handled = true;
                CommitRenamedText(true);
                if (activeTab != null)
                    ClearSearchIfNeeded(activeTab.ScriptView);

                FocusLeftPanel();
                // The Enter key-up that follows is ignored, so it does not act on the left panel
                // that now has focus.
                mIgnoreNextKeyUp = true;    // Ignore the upcoming Enter UP event 
            }
            else if (e.Key == Key.Escape)
            {
                e.Handled = true;
                // Escape cancels instead of committing. Passing false sends CommitRenamedText to
                // EndRename(true), and focus then returns to the left panel.
                CommitRenamedText(false);
                FocusLeftPanel();
            }
        }

        private void renameScript_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Apps)
            {
                // Only need to eat Menu key and prevent the ContextMenu Popin. Left existing handler to handle Enter Key.
                e.Handled = true;	// In-place editing textbox capture Menu key, preventing contextMenu popping up
            }
        }

        #endregion
    }
}
