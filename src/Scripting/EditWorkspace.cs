/*
 * Handles input for the script workspace window: the compatibility combo box and menu, the
 * step-editing popover over the fabric control, focus and panel activation on mouse and keyboard
 * events, the delayed filter search of the left panel, slow-click renaming, preview tabs, and
 * drag-and-drop reordering of the scripts list. List-item mouse handlers share state. mTickCount
 * is stamped on left-button down and cleared whenever a press must not lead to a rename, and
 * timer_Tick reads it. mMouseDown, mAllowDrag and mDragStartPoint gate the drag that MouseMove
 * starts. During that drag, PreviewDragOver picks a target through HandleHorizontalDropAdjustment
 * and DesignateDropTarget, storing mDropParentNode and mDropChildIndex, which PreviewDrop hands to
 * the workspace model. ShowPopover and CommitPopover pair up to show the popover and to clear the
 * fabric control's overlapping rect again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.IO;

using System.Windows.Interop;
using System.Windows.Controls.Primitives;

using System.Windows.Automation.Peers;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using System.Windows.Shell;

namespace WindowsUI.Scripting
{
    public partial class EditWorkspace : FMWindow
    {
        /// <summary>
        /// Maps the Tag string of the selected ComboBoxItem to a CompatibilityType and passes it to
        /// SetCompatibility with true; a tag not listed here falls to default and changes nothing.
        /// </summary>
        void ChangeCompatibility()
        {
            System.Windows.Controls.ComboBoxItem item = comboCompatibility.SelectedItem as System.Windows.Controls.ComboBoxItem;

            switch (item.Tag.ToString())
            {
                case "compatibilityAll":
                    SetCompatibility(CompatibilityType.kCompatibilityAll, true);
                    break;
                case "compatibilityWindows":
                    SetCompatibility(CompatibilityType.kCompatibilityWindows, true);
                    break;
                case "compatibilityMacintosh":
                    SetCompatibility(CompatibilityType.kCompatibilityOSX, true);
                    break;
                case "compatibilityServer":
                    SetCompatibility(CompatibilityType.kCompatibilityServer, true);
                    break;
                case "compatibilityIOS":
                    SetCompatibility(CompatibilityType.kCompatibilityIOS, true);
                    break;
                case "compatibilityCWP":
                    SetCompatibility(CompatibilityType.kCompatibilityCustomWebPublishing, true);
                    break;
                case "compatibilityWD":
                    SetCompatibility(CompatibilityType.kCompatibilityWebDirect, true);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Compatibility is applied when the drop-down closes, not on every selection change while
        /// it is open.
        /// </summary>
        private void comboCompatibility_DropDownClosed(object sender, EventArgs e)
        {
            ChangeCompatibility();
        }

        /// <summary>
        /// Places the popover next to the sender's vertical centre, 8 px away, below it unless it
        /// would overflow clientArea. Example: control at Y 400, height 20, popover height 300,
        /// client height 600 gives 400+300+10+8 = 718 &gt; 600, so Top = 400-300+10-8-2 = 100 and
        /// OpenUp is set. Horizontally it is centred on the control, clamped 2 px from the right
        /// edge and to at least 2 from the left.
        /// </summary>
        private void PositionPopoverUI(object sender)
        {
            ContentControl ctrl = sender as ContentControl;
            Point ctrlPos = ctrl.TranslatePoint(new Point(), clientArea);
            Thickness margin = popoverControl.Margin;
            if (ctrlPos.Y + popoverControl.Height + Math.Round(ctrl.ActualHeight / 2) + 8 > clientArea.ActualHeight)
            {
                margin.Top = ctrlPos.Y - popoverControl.Height + Math.Round(ctrl.ActualHeight / 2) - 8 - 2;
                popoverControl.OpenUp = true;
            }
            else
            {
                margin.Top = ctrlPos.Y + Math.Round(ctrl.ActualHeight / 2) + 8;
                popoverControl.OpenUp = false;
            }
            if (ctrlPos.X + ctrl.ActualWidth / 2 + popoverControl.Width / 2 > clientArea.ActualWidth)
            {
                margin.Left = clientArea.ActualWidth - popoverControl.Width - 2;
            }
            else
            {
                margin.Left = ctrlPos.X + ctrl.ActualWidth / 2 - popoverControl.Width / 2;
            }

            // Example: control at X 50, width 40, popover width 200 gives Left = 50+20-100 = -30,
            // clamped to 2, so TailOffset below is 70-2 = 68 and the tail still points at the
            // control's centre.
            if (margin.Left < 2)
                margin.Left = 2;

            popoverControl.TailOffset = ctrlPos.X + ctrl.ActualWidth / 2 - margin.Left;
            popoverControl.Margin = margin;
        }

        /// <summary>
        /// Any open popover is committed first, and nothing opens unless the active tab's script
        /// accepts StartEditing.
        /// </summary>
        public void ShowPopover(object sender, ScriptStep step, FabricItem fabricItem, bool fromKeyboard)
        {
            CommitPopover();

            if (tabBarControl.ActiveTab.ScriptView.GetScript().StartEditing())
            {
                popoverControl.Init(step, fabricItem, fabricControl);
                // Resize runs before PositionPopoverUI because the positioning reads
                // popoverControl.Height and Width.
                popoverControl.Resize();

                PositionPopoverUI(sender);
                popoverControl.Populate();

                // mIgnoreKillFocus is held true only while the popover is made visible and
                // activated.
                mIgnoreKillFocus = true;
                popoverControl.Visibility = Visibility.Visible;
                // UpdateLayout makes ActualWidth, ActualHeight and PointToScreen reflect the
                // now-visible popover, so the rect handed to the fabric control covers the popover
                // in screen coordinates.
                popoverControl.UpdateLayout();
                System.Windows.Point whereTopLeft = popoverControl.PointToScreen(new System.Windows.Point());
                System.Windows.Rect holeRect = new System.Windows.Rect(whereTopLeft, new System.Windows.Size(popoverControl.ActualWidth, popoverControl.ActualHeight));
                fabricControl.SetOverlappingRect(holeRect);
                popoverControl.Activate(fromKeyboard);
                mIgnoreKillFocus = false;
            }
        }

        /// <summary>
        /// Returns the result of popoverControl.Close; only when that is true is the fabric
        /// control's overlapping rect cleared to Rect.Empty and focus given back to it.
        /// </summary>
        public bool CommitPopover()
        {
            bool bClosed = popoverControl.Close();
            if (bClosed)
            {
                fabricControl.SetOverlappingRect(System.Windows.Rect.Empty);
                fabricControl.SetFocus();
            }
            return bClosed;
        }

        /// <summary>
        /// Marks the active tab with drawBlueLine and invalidates the tab bar so it repaints; does
        /// nothing when no tab is active.
        /// </summary>
        public void FocusTab()
        {
            FMScriptTab tab = tabBarControl.ActiveTab;
            if (tab != null)
            {
                tab.drawBlueLine = true;
                tabBarControl.InvalidateVisual();
            }
        }

        public void RefreshTabNames()
        {
            tabBarControl.RefreshNames();
        }

        private void popoverGrid_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            mIgnoreNextMouseDown = true;
        }

        /// <summary>
        /// Losing window activation is the one place here that calls KillFocus with true; every
        /// other caller in this file passes false.
        /// </summary>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            KillFocus(true);
        }

        /// <summary>
        /// Escape and Return both commit the popover and are marked handled, but only while no
        /// drop-down inside the popover is open, so those keys then still reach the open drop-down.
        /// </summary>
        private void popoverGrid_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (!popoverControl.HasDropDownOpen)
            {
                if (Keyboard.IsKeyDown(Key.Escape))
                {
                    e.Handled = true;
                    CommitPopover();
                }
                else if (Keyboard.IsKeyDown(Key.Return))
                {
                    e.Handled = true;
                    CommitPopover();
                }
            }
        }

        /// <summary>
        /// Focus or clicks in the scripts filter, scripts list or manage-scripts grid activate the
        /// left panel; the library controls activate the right panel; the fabric activates the
        /// middle.
        /// </summary>
        private void scriptsFind_PreviewGotKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            SetActivePanel(Panel.Left);
        }

        private void libraryFind_PreviewGotKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            SetActivePanel(Panel.Right);
        }

        /// <summary>
        /// Left-button presses only. Focus returns to the fabric when KillFocus reports true, and a
        /// preview tab that is active is promoted to a regular tab.
        /// </summary>
        private void fabricControl_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                if (KillFocus(false))
                    fabricControl.SetFocus();
                SetActivePanel(Panel.Middle);
                FocusTab();
                if (tabBarControl.ActiveTab != null && tabBarControl.ActiveTab.Preview)
                    tabBarControl.PromotePreview();
            }
        }

        private void manageScriptsGrid_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            SetActivePanel(Panel.Left);
        }

        private void fabricGrid_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                // The fabric gets focus only when SetActivePanel reports a change.
                if (SetActivePanel(Panel.Middle 
                    ))
                {
                    fabricControl.SetFocus();
                }
            }
        }

        private void libraryGrid_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            SetActivePanel(Panel.Right);
        }

        private void scriptsTree_PreviewGotKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            SetActivePanel(Panel.Left);
        }

        private void libraryTree_PreviewGotKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            SetActivePanel(Panel.Right);
        }

        /// <summary>
        /// Walks scriptsTree.Items in display order and keeps those found in SelectedItems, so the
        /// nodes reach the model in list order rather than in click order.
        /// </summary>
        private void handleSelectionChangedInScriptsTree()
        {
            SelectedNodes selectedNodes = new SelectedNodes();

            foreach (ScriptItem item in scriptsTree.Items)
            {
                if (scriptsTree.SelectedItems.Contains(item))
                {
                    selectedNodes.Add(item.ScriptNode);
                }
            }
            SyncScriptListAndTabs();
            mWorkspaceModel.SelectScriptNodes(selectedNodes);
            // Clearing mTickCount means a rename armed by the last click will not start when the
            // timer ticks.
            mTickCount = 0;
        }

        private void scriptsTree_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Selection changes are ignored during shutdown and while mIgnoreSelectionChange is
            // set.
            if (!mShuttingDown && !mIgnoreSelectionChange)
                handleSelectionChangedInScriptsTree();
        }

        private void menuMainDebugger_Click(object sender, RoutedEventArgs e)
        {
            mScriptingModel.OpenScriptDebugger(true);
        }

        private void scriptsTreeItem_PreviewMouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A right-button press clears mTickCount, so it never arms a slow-click rename.
            mTickCount = 0;
        }

        /// <summary>
        /// With no modifier key held and no rename in progress, right-clicking an unselected item
        /// makes it the only selection, and with a single editable script selected the script is
        /// opened in a tab.
        /// </summary>
        private void scriptsTreeItem_PreviewMouseRightButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            mMouseDown = false;
            ListBoxItem selectedListBoxItem = sender as ListBoxItem;

            if (selectedListBoxItem != null &&
                mRenameScript == null &&
                !System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl) &&
                !System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl) &&
                !System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) &&
                !System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift)
                )
            {
                if (!selectedListBoxItem.IsSelected)
                {
                    scriptsTree.UnselectAll();
                    selectedListBoxItem.IsSelected = true;
                }
                if (scriptsTree.SelectedItems.Count == 1)       // right-click only works on script steps
                {
                    ScriptItem scriptItem = selectedListBoxItem.Content as ScriptItem;
                    if (scriptItem != null && scriptItem.ScriptNode.HasEditAccess() && scriptItem.Type == ScriptItemType.Script)
                    {
                        bool bDetectProblems = false;
                        IScriptView existingView = mWorkspaceModel.GetScriptView(scriptItem.ScriptNode);
                        if (existingView != null)
                        {
                            // A fresh view keeps the problem-highlighting setting of any view
                            // already open for this node; without one it starts off.
                            bDetectProblems = existingView.GetHighlightProblems();
                        }
                        IScriptView scriptView = mWorkspaceModel.CreateScriptView(scriptItem.ScriptNode, true, bDetectProblems);
                        if (scriptView != null)
                        {
                            ScriptView view = new ScriptView(scriptView, this);
                            // Tabs are matched by the key of the wrapping ScriptView, so an
                            // existing tab for the script is switched to and reloaded with its
                            // blue line cleared instead of adding a duplicate.
                            FMScriptTab existingTab = tabBarControl.FindTab(view.Key) as FMScriptTab;
                            if (existingTab != null)
                            {
                                tabBarControl.SwitchToTab(existingTab.Index);
                                existingTab.drawBlueLine = false;
                                LoadScript(existingTab.ScriptView, false, false);
                            }
                            else
                            {
                                if (!mWorkspaceModel.IsInWindow(scriptView/*interface*/, false))
                                {
                                    FMScriptTab newTab = new FMScriptTab(view);
                                    // IsSpecialTabMode is on only around AddTab, and no tab is
                                    // added when the model reports the view as already in a
                                    // window.
                                    tabBarControl.IsSpecialTabMode = true;
                                    tabBarControl.AddTab(newTab, false, false);
                                    tabBarControl.IsSpecialTabMode = false;
                                }
                            }
                        }
                    }
                }
            }
        }

        private void scriptsTree_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
           // Only consumes mIgnoreNextMouseUp, resetting it so just one mouse-up is skipped.
           if (mIgnoreNextMouseUp)
            {
                mIgnoreNextMouseUp = false;
                return;
            }
        }

        /// <summary>
        /// One-shot: the timer is stopped on every tick. If mTickCount survived from button-up to
        /// this tick, a rename starts, provided the window is not shutting down and the model
        /// allows kRename.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            mTimer.Stop();
            if (mTickCount > 0)
            {
                mTickCount = 0;
                if (!mShuttingDown && mWorkspaceModel.CanExecuteCommand(ScriptNodeCommand.kRename))
                {
                    DoRename();
                }
            }
        }

        private void MenuItem_SubmenuOpened(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Windows.Controls.MenuItem menuItem = sender as System.Windows.Controls.MenuItem;
            UpdateMenuItems(menuItem);
        }

        /*
         * Search() is called when the filter for the left panel is changed, evoking a rebuild of the 
         * filtered script list.
         */
        private DelayInvoker SearchInvoker { get; set; }
        /// <summary>
        /// mLastLeftFilterlength records the text length of the previous search and decides whether
        /// the list is rebuilt.
        /// </summary>
        private void Search()
        {
            if (mIsClosing)
                return;

            // Measured from the current text, so it is true when the filter is empty after the
            // edit.
            bool bWasEmptyFilter = scriptsFind.Text.Length == 0;
            // A pending mLeftFilterOnNextTextChange forces one rebuild and is cleared; in either
            // branch the kill-search image is shown only while there is filter text.
            if (mLeftFilterOnNextTextChange)
            {
                mLeftFilterOnNextTextChange = false;
                if (scriptsFind.Text.Length > 0)
                {
                    imgKillSearchFind.Visibility = Visibility.Visible;
                }
                else
                {
                    imgKillSearchFind.Visibility = Visibility.Collapsed;
                }
                RebuildScriptList(bWasEmptyFilter);
            }
            else if (mLastLeftFilterlength > scriptsFind.Text.Length || scriptsFind.Text.Length - mLastLeftFilterlength > 1)
            {
                if (scriptsFind.Text.Length > 0)
                {
                    imgKillSearchFind.Visibility = Visibility.Visible;
                }
                else
                {
                    imgKillSearchFind.Visibility = Visibility.Collapsed;
                }
                RebuildScriptList(bWasEmptyFilter);
            }

            // With an empty filter and nothing selected, the model's selection is cleared too.
            if (bWasEmptyFilter && scriptsTree.SelectedItems.Count == 0)
            {
                mWorkspaceModel.SelectScriptNodes(new SelectedNodes());
            }

            if (mSyncScriptsListAndTabs)
            {
                SyncScriptListAndTabs();
            }

            mLastLeftFilterlength = scriptsFind.Text.Length;

            // When the filter is cleared with one script selected while tabs exist but none is
            // active, that script's existing tab is activated; no new tab is created here.
            if (bWasEmptyFilter && scriptsTree.SelectedItems.Count == 1 && tabBarControl.TabCount != 0 && tabBarControl.ActiveTab == null)
            {
                if (scriptsTree.SelectedItem != null)
                {
                    ScriptItem scriptItem = scriptsTree.SelectedItem as ScriptItem;
                    if (scriptItem != null && scriptItem.Type == ScriptItemType.Script)
                    {
                        IScriptView scriptView = mWorkspaceModel.GetScriptView(scriptItem.ScriptNode);
                        if (scriptView != null)
                        {
                            ScriptView view = new ScriptView(scriptView, this);
                            if (view != null)
                            {
                                FMTab existingTab = tabBarControl.FindTab(view.Key);
                                if (existingTab != null)
                                {
                                    tabBarControl.ActivateTab(existingTab.Index);
                                    scriptsFind.Focus();        // restore focus after activating tab
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each text change only resets the delay of SearchInvoker; Search is not called directly
        /// from here.
        /// </summary>
        private void scriptsFind_TextChanged(object sender, TextChangedEventArgs e)
        {
            SearchInvoker.ResetDelay();
        }

        void KillSearchFind()
        {
            imgKillSearchFind.Visibility = Visibility.Collapsed;
            // Setting Text raises TextChanged, so clearing the filter goes through the same
            // delayed search.
            scriptsFind.Text = "";
        }

        private void imgKillSearchFind_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            KillSearchFind();
        }

        /// <summary>
        /// Arms both a possible drag and a possible slow-click rename. mDragStartPoint is also the
        /// X used for the triangle and checkbox hit tests. Only whether mTickCount is nonzero
        /// matters in this file, and the checks below clear it whenever this press must not lead to
        /// a rename.
        /// </summary>
        private void scriptsTreeItem_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            mMouseDown = true;
            mAllowDrag = true;
            mDragStartPoint = e.GetPosition(scriptsTree);

            mTickCount = System.DateTime.Now.Ticks;

            ListBoxItem listItem = sender as ListBoxItem;
            if (listItem != null)
            {
                // The first click on an item that does not have focus never arms a rename.
                if (!listItem.IsFocused)
                {
                    mTickCount = 0;
                }
                ScriptItem scriptItem = listItem.Content as ScriptItem;
                // A press on a folder's triangle toggles it, unless that folder is being renamed,
                // and is marked handled so the list does not treat it as a selection click.
                if (scriptItem != null && scriptItem.Type == ScriptItemType.Folder && scriptItem.IsOverTriangle(mDragStartPoint.X))
                {
                    e.Handled = true;
                    mTickCount = 0;
                    if (mRenameScript != scriptItem)
                        ScriptToggleCollapseExpand(scriptItem);
                    KillFocus(false);
                }
                else
                {
                    if (scriptItem == null || !scriptItem.IsOverCheckbox(mDragStartPoint.X))
                    {
                        if (mRenameScript == null &&
                            !System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl) &&
                            !System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl) &&
                            !System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) &&
                            !System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift))
                        {
							// A plain press on an item that is already part of a multi-selection
							// is marked handled, so the selection stays whole at press time and a
							// drag that follows carries all selected items; the button-up handler
							// narrows it otherwise.
							if (listItem.IsSelected && scriptsTree.SelectedItems.Count > 1)
                            {
                                e.Handled = true;
                                mTickCount = 0;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A still-armed mTickCount starts the rename timer and sets start to false, so a click
        /// either arms a rename or opens a preview tab, never both.
        /// </summary>
        private void scriptsTreeItem_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            mMouseDown = false;
            bool start = true;
            if (mTickCount > 0)
            {
                mTimer.Start();
                start = false;
            }

            ListBoxItem listItem = sender as ListBoxItem;

            // A plain click on a selected item in a multi-selection, not on its checkbox, narrows
            // the selection to that item, completing the press handled in the button-down handler.
            if (listItem != null && scriptsTree.SelectedItems.Count > 1 &&
                mRenameScript == null &&
                !System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl) &&
                !System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl) &&
                !System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) &&
                !System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift) && listItem.IsSelected)
            {
                System.Windows.Point p = e.GetPosition(scriptsTree);
                ScriptItem scriptItem = listItem.Content as ScriptItem;
                if (scriptItem == null || !scriptItem.IsOverCheckbox(p.X))
                {
                    scriptsTree.UnselectAll();
                    listItem.IsSelected = true;
                }
            }

            // Any rename in progress is committed before the preview tab can change.
            if (mRenameScript != null)
            {
                CommitRenamedText(/*keyboardJustHit=*/ true);
            }
            if (!mIgnoreNextMouseUp & start)
            {
                ShowPreviewTab();
            }
        }

        /// <summary>
        /// Only a single selected Script item opens; folders and multi-selections do nothing. The
        /// tab opens with IsSpecialTabMode on, reset straight after.
        /// </summary>
        private void ShowPreviewTab(bool highlightProblems = false)
        {
            if (scriptsTree.SelectedItems.Count == 1 && ((ScriptItem)scriptsTree.SelectedItem).Type == ScriptItemType.Script)
            {
                tabBarControl.IsSpecialTabMode = true;
                OpenSelectedScriptsInNewTabs(false, highlightProblems);
                tabBarControl.IsSpecialTabMode = false;
            }
        }

        /// <summary>
        /// A drag starts only when armed by a left press still held, after the pointer has moved
        /// past the system drag distance on either axis, with an empty filter and at least one
        /// selected item.
        /// </summary>
        private void scriptsTreeItem_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            System.Windows.Point mousePos = e.GetPosition(scriptsTree);
            System.Windows.Vector diff = mDragStartPoint - mousePos;

            if (mAllowDrag && mMouseDown && e.LeftButton == System.Windows.Input.MouseButtonState.Pressed &&
                (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                 Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance))
            {
                if (scriptsFind.Text.Length == 0)
                {
                    if (scriptsTree.SelectedItems.Count > 0)
                    {
                        // The adorner exists only for the length of this drag; the DragEnter and
                        // DragOver handlers reject any drag while mInsertionAdorner is null.
                        mInsertionAdorner = new InsertionAdorner(scriptsTree, mLeftPanelScrollBarVisibility);
                        AdornerLayer.GetAdornerLayer(scriptsTree).Add(mInsertionAdorner);

                        mIsDropInvalidatedByNotification = false;
                        mCanDrop = false;
                        // The data object is only a marker in the "ScriptItems" format; the nodes
                        // moved are the model's selected nodes, taken in PreviewDrop.
                        System.Windows.DataObject dataObj = new System.Windows.DataObject("ScriptItems", "mydata");
                        // DoDragDrop blocks until the drop completes or is cancelled, so the
                        // cleanup below runs after PreviewDrop.
                        System.Windows.DragDrop.DoDragDrop(this, dataObj, System.Windows.DragDropEffects.Move);
                        AdornerLayer.GetAdornerLayer(scriptsTree).Remove(mInsertionAdorner);
                        mInsertionAdorner = null;
                        mMouseDown = false;
                        // PreviewDrop clears mAllowDrag when the move is refused or invalidated,
                        // and then no preview tab is shown.
                        if (mAllowDrag)
                            ShowPreviewTab(/*highlightProblems*/false);
                    }
                }
            }
        }

        private void scriptsTree_Drop(object sender, System.Windows.DragEventArgs e)
        {
            string[] formats = e.Data.GetFormats();
            if (formats.Length == 1 && formats[0] == "ScriptItems")
            {
            }
        }

        private void scriptsTree_ScrollChanged(object sender, System.Windows.Controls.ScrollChangedEventArgs e)
        {
            // Scrolling the scripts list ends any focus-dependent editing through KillFocus.
            KillFocus(false);
        }

        /// <summary>
        /// The mouse wheel also ends editing, and activates the window if it is not active.
        /// </summary>
        private void Window_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            KillFocus(false);
            if (!IsActive)
                Activate();
        }

        private void addToFavorites_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            AddRemoveFavorite(false);
        }

        private void sortLibrary_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Toggles the library order, rebuilds the step list, refreshes the button, then
            // returns keyboard focus to libraryFind.
            mSortAlphabetically = !mSortAlphabetically;
            RebuildScriptStepList();
            updateSortAZButton();
            Keyboard.Focus(libraryFind);
        }

        /// <summary>
        /// Picks the button image and tooltip from mSortAlphabetically: the SortAZOff image with
        /// the category tooltip while sorting alphabetically, the SortAZOn image with the
        /// alphabetical tooltip otherwise.
        /// </summary>
        private void updateSortAZButton()
        {
            if (mSortAlphabetically)
            {
                sortLibrary.Tag = new System.Windows.Media.Imaging.BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/SortAZOffWin.png", UriKind.Relative));
                sortLibrary.ToolTip = Strings.GetLocalizedFMString(FMStringIDs.kScriptingShowScriptStepsByCategory);
            }
            else
            {
                sortLibrary.Tag = new System.Windows.Media.Imaging.BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/SortAZOnWin.png", UriKind.Relative));
                sortLibrary.ToolTip = Strings.GetLocalizedFMString(FMStringIDs.kScriptingShowScriptStepsAlphabetically);
            }
        }

        /// <summary>
        /// CanExecute stays at its default false during shutdown or a tab drag, while the script
        /// management UI is not visible, or while the left panel is hidden.
        /// </summary>
        private void ToggleShowInMenu_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (mShuttingDown | IsTabDragging())
                return;

            if (mScriptManagementUIVisibility != Visibility.Visible)
                return;

            if (!mIsLeftPanelShown)
                return;

            e.CanExecute = true;
        }

        private void ToggleShowInMenu_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            mShowMenuItems = !mShowMenuItems;
            // The rename is committed before the list is rebuilt, so the edit is not lost with its
            // row; the scroll position is kept and the new setting is saved as a preference.
            CommitRenamedText(/*keyboardJustHit=*/ true);
            RebuildScriptList(/*resetScroll=*/ false);
            SetShowMenuItemsPref(mShowMenuItems);
            UpdateShowInMenuUI();
        }

        /// <summary>
        /// The button image, tooltip and View menu header all follow mShowMenuItems, so this runs
        /// after every change to it.
        /// </summary>
        private void UpdateShowInMenuUI()
        {
            if (mShowMenuItems)
            {
                buttonShowInMenu.Tag = new System.Windows.Media.Imaging.BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/ShowMenuItemsOnWin.png", UriKind.Relative));
                buttonShowInMenu.ToolTip = Strings.GetLocalizedFMString(FMStringIDs.kFMScriptWorkspaceHideScriptsManagmentTooltip);
                menuMainViewShowHideScriptMenuManagement.Header = Strings.GetLocalizedFMString(FMStringIDs.kFMScriptWorkspaceMenuViewHideScriptMenuManagement);
            }
            else
            {
                buttonShowInMenu.Tag = new System.Windows.Media.Imaging.BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/ShowMenuItemsWin.png", UriKind.Relative));
                buttonShowInMenu.ToolTip = Strings.GetLocalizedFMString(FMStringIDs.kFMScriptWorkspaceShowScriptsManagmentTooltip);
                menuMainViewShowHideScriptMenuManagement.Header = Strings.GetLocalizedFMString(FMStringIDs.kFMScriptWorkspaceMenuViewShowScriptMenuManagement);
            }
        }

        /// <summary>
        /// A press that reaches the list itself clears an existing selection, or with none resyncs
        /// the list and tabs; keyboard focus goes to the list either way.
        /// </summary>
        private void scriptsTree_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            KillFocus(false);
            if (scriptsTree.SelectedItems.Count > 0)
            {
                scriptsTree.UnselectAll();
            }
            else
            {
                SyncScriptListAndTabs();
            }
            Keyboard.Focus(scriptsTree);
        }

        /// <summary>
        /// Commits the popover and any tab rename first and shows the menu only when a tab is
        /// active. The shared menu from the window resources is placed below whichever button was
        /// clicked, and StaysOpen false makes it close on an outside click.
        /// </summary>
        private void ShowCompatibilityMenu(Button button)
        {
            CommitPopover();
            KillTabRename();
            if (tabBarControl.ActiveTab != null)
            {
                OnContextualMenuDisplay();
                System.Windows.Controls.ContextMenu contextMenu = (System.Windows.Controls.ContextMenu)this.Resources["CompatibilityContextMenu"];
                contextMenu.StaysOpen = false;
                contextMenu.IsEnabled = true;
                contextMenu.PlacementTarget = button;
                contextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                OpenContextMenu(contextMenu);
            }
        }

        private void buttonCompatibility_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ShowCompatibilityMenu(buttonCompatibility);
        }

        private void buttonCompatibilitySmall_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ShowCompatibilityMenu(buttonSmallCompatibility);
        }

        /// <summary>
        /// Accepts only data whose sole format is "ScriptItems", matching the object built in
        /// scriptsTree_MouseMove; data with any other or extra format is refused.
        /// </summary>
        private bool IsDropAllowed(System.Windows.IDataObject dataObj)
        {
            string[] formats = dataObj.GetFormats();
            if (formats.Length == 1 && formats[0] == "ScriptItems")
                return true;

            return false;
        }

        private void scriptsTree_DragEnter(object sender, System.Windows.DragEventArgs e)
        {
            // A missing adorner means the drag did not start from this list, so it is refused even
            // with the right format.
            if (!IsDropAllowed(e.Data) || mInsertionAdorner == null)
            {
                e.Effects = System.Windows.DragDropEffects.None;
                e.Handled = true;
            }
        }

        private void scriptsTree_DragOver(object sender, System.Windows.DragEventArgs e)
        {
            if (!IsDropAllowed(e.Data) || mInsertionAdorner == null)
            {
                e.Effects = System.Windows.DragDropEffects.None;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Sets None for foreign data but leaves the event unhandled, so DragEnter still runs.
        /// </summary>
        private void scriptsTree_PreviewDragEnter(object sender, System.Windows.DragEventArgs e)
        {
            if (!IsDropAllowed(e.Data))
            {
                e.Effects = System.Windows.DragDropEffects.None;
            }
        }

        /// <summary>
        /// How many indent levels the list steps out between two neighbours; with no next item it
        /// compares against level zero. Example: indents 2 then 0 give 2; 1 then 2 give -1, meaning
        /// the next item is nested deeper.
        /// </summary>
        private int IndentDelta(ScriptItem first, ScriptItem next)
        {
            if (next != null)
            {
                return first.Indent - next.Indent;
            }
            else
            {
                return first.Indent;
            }
        }

        /// <summary>
        /// Stores where a drop would go: a parent node, null meaning the top level, and a child
        /// index, where -1 is the value passed for dropping into a folder. Each call sets mCanDrop
        /// and clears any earlier invalidation, so the last call during a drag-over wins.
        /// </summary>
        private void DesignateDropTarget(IScriptNode node, int index)
        {
            if (node != null)
            {
                string name = node.GetName();
            }
            mCanDrop = true;
            mIsDropInvalidatedByNotification = false;
            mDropParentNode = node;
            mDropChildIndex = index;
        }

        /// <summary>
        /// Scrolls 1 unit when the pointer is within 10 units of the top or bottom of the list and
        /// 3 within 5 units. Example: list height 300, Y 297 &gt; 295 scrolls down by 3; Y 292 &gt;
        /// 290 scrolls down by 1. It runs once per drag-over event, so the speed follows the event
        /// rate.
        /// </summary>
        private void AutoScroll(double verticalPosition)
        {
            const double edgeBuffer = 5;
            const double fastBuffer = 5;
            const double fastScroll = 3;
            const double scrollAmount = 1;

            ScrollViewer scrollViewer = FMUtils.FindVisualChild<ScrollViewer>(scriptsTree);
            const double topBuffer = edgeBuffer + fastBuffer;
            if (verticalPosition < topBuffer)
            {
                if (verticalPosition < edgeBuffer)
                {
                    scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - fastScroll);
                }
                else
                {
                    scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - scrollAmount);
                }
            }
            else if (verticalPosition > scriptsTree.ActualHeight - topBuffer)
            {
                if (verticalPosition > scriptsTree.ActualHeight - edgeBuffer)
                {
                    scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + fastScroll);
                }
                else
                {
                    scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + scrollAmount);
                }
            }
        }

        private void scriptsTree_PreviewDragOver(object sender, System.Windows.DragEventArgs e)
        {
            if (fabricControl.IsDragging)
                return;

            if (mInsertionAdorner == null)
                return;				// protect against this firing between when a scripts list reload happens and the refresh gets cleared out

            double verticalPosition = e.GetPosition(scriptsTree).Y;
            AutoScroll(verticalPosition);

            System.Windows.Point mousePosition = e.GetPosition(scriptsTree);
            System.Windows.Point feedbackPosition = mousePosition;

            // Over the list background at Y 1 or more, the last item is used, so space below the
            // rows drops after the last item.
            DependencyObject item = GetItemFromPoint(mousePosition);
            ListBoxItem dragItem = null;
            if (item != null && item is ListBoxItem)
            {
                dragItem = item as ListBoxItem;
            }
            else if (item != null && item is ListBox && mousePosition.Y >= 1 && scriptsTree.Items.Count > 0)
            {
                dragItem = scriptsTree.ItemContainerGenerator.ContainerFromIndex(scriptsTree.Items.Count - 1) as ListBoxItem;
            }

            if (dragItem != null)
            {
                int dragIndex = scriptsTree.ItemContainerGenerator.IndexFromContainer(dragItem);
                System.Windows.Point dragItemPoint = e.GetPosition(dragItem);
                ScriptItem scriptItem = (ScriptItem)dragItem.Content;
                ScriptItem parentScriptItem = scriptItem.GetParent();
                IScriptNode parentNode = parentScriptItem?.ScriptNode;
                double height = dragItem.ActualHeight;
                bool fromScriptItemTop = false;
                bool fromScriptItemBottom = false;

                // On a folder, the top and bottom quarters drop between rows and the middle half
                // drops into the folder. Example: height 20 gives Y < 5 above, Y > 15 below, and 5
                // to 15 inside. Other items split at the half.
                if (scriptItem.ScriptNode.GetType() == (int)ScriptItemType.Folder)
                {
                    if (dragItemPoint.Y < height / 4)
                    {
                        fromScriptItemTop = true;
                    }
                    else if (dragItemPoint.Y > height - height / 4)
                    {
                        fromScriptItemBottom = true;
                    }
                    else
                    {
                        DesignateDropTarget(scriptItem.ScriptNode, /*childIndex*/ -1/*NEW_CHILD*/);
                        mInsertionAdorner.DrawFolderFeedback(new System.Windows.Rect(mousePosition.X - dragItemPoint.X, mousePosition.Y - dragItemPoint.Y, dragItem.ActualWidth, dragItem.ActualHeight));
                    }
                }
                else
                {
                    if (dragItemPoint.Y < height / 2)
                    {
                        fromScriptItemTop = true;
                    }
                    else
                    {
                        fromScriptItemBottom = true;
                    }
                }

                if (fromScriptItemTop)
                {
                    //dropping between this item and the one above

                    feedbackPosition.Y -= dragItemPoint.Y;

                    // For the first row there is no row above, so the drop goes to index 0 at the
                    // top level and the line is drawn one indent (16) left of its text.
                    if (dragIndex > 0)
                    {
                        ListBoxItem itemUp = scriptsTree.ItemContainerGenerator.ContainerFromIndex(dragIndex - 1) as ListBoxItem;
                        ScriptItem scriptItemUp = itemUp.Content as ScriptItem;
                        HandleHorizontalDropAdjustment(scriptItemUp, scriptItem, ref feedbackPosition);
                    }
                    else
                    {
                        DesignateDropTarget(null, 0);
                        feedbackPosition.X = scriptItem.TextMarginLeft - /*FMIconConstants.kIconSpaceScriptsPanel*/16;
                    }
                    mInsertionAdorner.DrawFeedback(feedbackPosition);
                }
                else if (fromScriptItemBottom)
                {
                    //dropping between this item and the one below
                    feedbackPosition.Y += height - dragItemPoint.Y;
                    ScriptItem scriptItemDown = null;
                    // The last row has no row below; downItem is then null and
                    // HandleHorizontalDropAdjustment compares against level zero.
                    if (dragIndex < scriptsTree.Items.Count - 1)
                    {
                        ListBoxItem itemDown = scriptsTree.ItemContainerGenerator.ContainerFromIndex(dragIndex + 1) as ListBoxItem;
                        scriptItemDown = itemDown.Content as ScriptItem;
                    }
                    HandleHorizontalDropAdjustment(scriptItem, scriptItemDown, ref feedbackPosition);
                    mInsertionAdorner.DrawFeedback(feedbackPosition);
                }
            }

            if (!IsDropAllowed(e.Data))
            {
                e.Effects = System.Windows.DragDropEffects.None;
            }
        }

        /// <summary>
        /// First designates the slot right after upItem in upItem's parent, then refines it from
        /// the indent change between the two rows. pointFeedback.X arrives as the mouse X and
        /// leaves as the X of the drawn line.
        /// </summary>
        private void HandleHorizontalDropAdjustment(ScriptItem upItem, ScriptItem downItem, ref System.Windows.Point pointFeedback)
        {
            double parentX = pointFeedback.X;
            ScriptItem parentScriptItem = upItem.GetParent();
            IScriptNode parentNode = null;
            if (parentScriptItem != null)
            {
                parentNode = parentScriptItem.ScriptNode;
            }
            DesignateDropTarget(/*parent*/parentNode, /*childIndex*/upItem.GetIndex() + 1);
            const int INDENT_SIZE = /*FMIconConstants.kIconSpaceScriptsPanel*/16;
            int delta = IndentDelta(upItem, downItem);
            // Same level: the line is drawn one indent left of the lower row's text, or the upper
            // row's when there is none.
            if (delta == 0)
            {
                //item's indent level is the same as the one above
                if (downItem == null)
                {
                    pointFeedback.X = upItem.TextMarginLeft - INDENT_SIZE;
                }
                else
                {
                    pointFeedback.X = downItem.TextMarginLeft - INDENT_SIZE;
                }
            }
            else if (delta < 0)
            {
                //item's indent is larger than the one above
                //so the drop feedback should be at the same level as the item below
                pointFeedback.X = downItem.TextMarginLeft - /*FMIconConstants.kIconSpaceScriptsPanel*/16;
                DesignateDropTarget(upItem.ScriptNode, /*childIndex*/0);
            }
            else
            {
                // The rows step out delta levels, so the mouse X picks how far out the drop goes.
                // Each level's threshold is its line X plus 8, and the thresholds fall as i grows,
                // so the levels passed always come first and parentScriptItem climbs once per
                // level. Example: TextMarginLeft 56, delta 2: outerLX 40, levels at 24 and 8 with
                // thresholds 32 and 16. Mouse X 20 draws at 24 into the grandparent with index -1;
                // mouse X 10 draws at 8, two levels out, using downItem's index if present.
                double outerLX = upItem.TextMarginLeft - INDENT_SIZE;

                pointFeedback.X = outerLX;//always need to draw the drop at least a single tab indent

                for (int i = 0; i < delta; i++)
                {
                    double rectLX = outerLX - (i + 1) * INDENT_SIZE;
                    if (parentX < rectLX + INDENT_SIZE / 2)
                    {
                        pointFeedback.X = rectLX;
                        int childIndex = -1;
                        if (downItem != null && i == delta - 1)
                        {
                            childIndex = downItem.GetIndex();
                        }

                        parentScriptItem = parentScriptItem.GetParent();
                        if (parentScriptItem != null)
                        {
                            DesignateDropTarget(parentScriptItem.ScriptNode, childIndex);
                        }
                        else
                        {
                            DesignateDropTarget(null/*top level node*/, childIndex);
                        }
                    }
                }
            }
        }

        private void scriptsTree_PreviewDragLeave(object sender, System.Windows.DragEventArgs e)
        {
            if (!IsDropAllowed(e.Data))
            {
                e.Effects = System.Windows.DragDropEffects.None;
            }
        }

        /// <summary>
        /// Hit-tests the list and climbs visual parents to the nearest ListBoxItem or ListBox,
        /// returning null when neither encloses the point.
        /// </summary>
        private DependencyObject GetItemFromPoint(System.Windows.Point point)
        {
            DependencyObject hit = scriptsTree.InputHitTest(point) as DependencyObject;
            while (hit != null && !(hit is ListBoxItem) && !(hit is ListBox))
            {
                hit = VisualTreeHelper.GetParent(hit);
            }
            return hit;
        }

        /// <summary>
        /// Does nothing unless a drag-over designated a target.
        /// </summary>
        private void scriptsTree_PreviewDrop(object sender, System.Windows.DragEventArgs e)
        {
            if (!mCanDrop)
                return;

            if (mIsDropInvalidatedByNotification)
            {
                //did we get notified that the items we were about to drag were
                //deleted? if so, then nothing to do here
                mAllowDrag = false;
                return;
            }
            
            System.Windows.Point mousePosition = e.GetPosition(scriptsTree);

            DependencyObject item = GetItemFromPoint(mousePosition);
            if (item != null && (item is ListBoxItem || item is ListBox))
            {
                // Moves the model's selected nodes to the stored parent and index; after a
                // successful move, a folder target is expanded so the dropped items show, and the
                // list is rebuilt keeping its scroll position.
                if (mWorkspaceModel.MoveSelectedScriptNodes(mDropParentNode, mDropChildIndex))
                {
                    if (mDropParentNode != null && mDropParentNode.GetType() == (int)ScriptItemType.Folder)
                    {
                        mDropParentNode.Expand();
                    }
                    RebuildScriptList(/*resetScroll=*/false);
                }
                else
                {
                    //this notifies us that the drop can no longer occur
                    //so we clear out mAllowDrag
                    mAllowDrag = false;
                }
            }
        }
    }

}
