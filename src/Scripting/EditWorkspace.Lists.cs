/*
 * Runs the two list panels of the script editing window. The left panel (scriptsTree) lists
 * scripts and folders, and the right panel (libraryTree) lists script steps by category. Both are
 * flat ListBoxes that act as trees: expanding a row inserts its child rows right after it, and
 * collapsing removes them, with Indent or the parent link marking depth. The file also switches
 * the active panel, loads a script view into fabricControl, opens scripts in tabs or secondary
 * windows, and manages favorites. Expanded step categories are kept in mExpandedNodes and, for the
 * main workspace, saved under the current user's registry key, which GetExpandedNodes reads back.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics.Eventing.Reader;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace WindowsUI.Scripting
{
    public partial class EditWorkspace : FMWindow
    {
        /// <summary>
        /// Collapses the file and window menu entries for creating, importing, renaming and opening
        /// scripts, the script-list and menu-management toggles, and the tab commands, along with
        /// their separators. Close Window is the only entry here that is set to Visible. Collapsed
        /// entries take no space, so the separators must be hidden too, or empty divider lines
        /// would remain.
        /// </summary>
        private void LimitMenu()
        {
            this.menuMainNewScript.Visibility = System.Windows.Visibility.Collapsed;
            this.menuMainNewFolder.Visibility = System.Windows.Visibility.Collapsed;
            this.menuMainNewSeparator.Visibility = System.Windows.Visibility.Collapsed;
            this.menuMainSeparatorFile1.Visibility = System.Windows.Visibility.Collapsed;
            this.menuMainImport.Visibility = System.Windows.Visibility.Collapsed;
            this.menuMainSeparatorFile2.Visibility = System.Windows.Visibility.Collapsed;
            this.menuMainOpenScriptInNewTab.Visibility = System.Windows.Visibility.Collapsed;
            this.menuMainOpenScriptInNewWindow.Visibility = System.Windows.Visibility.Collapsed;
            this.menuMainSeparatorFile3.Visibility = System.Windows.Visibility.Collapsed;
            this.menuMainRenameScript.Visibility = System.Windows.Visibility.Collapsed;
            this.menuMainIncludeInMenu.Visibility = System.Windows.Visibility.Collapsed;
            this.menuMainSeparatorFile5.Visibility = System.Windows.Visibility.Collapsed;
            this.menuMainCloseWindow.Visibility = System.Windows.Visibility.Visible;
            this.menuMainCloseWorkspace.Visibility = System.Windows.Visibility.Collapsed;
            this.menuMainViewShowHideScripts.Visibility = System.Windows.Visibility.Collapsed;
            this.menuMainViewShowHideScriptMenuManagement.Visibility = System.Windows.Visibility.Collapsed;
            this.menuMainSeparatorWindow1.Visibility = System.Windows.Visibility.Collapsed;
            this.menuMainCloseTab.Visibility = System.Windows.Visibility.Collapsed;
            this.menuMainCloseAllScripts.Visibility = System.Windows.Visibility.Collapsed;
            this.menuMainSeparatorWindow2.Visibility = System.Windows.Visibility.Collapsed;
            this.menuMainSelectNextTab.Visibility = System.Windows.Visibility.Collapsed;
            this.menuMainSelectPreviousTab.Visibility = System.Windows.Visibility.Collapsed;
            this.menuMainMoveTabToNewWindow.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Focuses the container of the selected row rather than the ListBox itself, so the arrow
        /// keys move on from the current selection. It falls back to the list itself when the list
        /// is empty or nothing is selected.
        /// </summary>
        private void FocusLeftPanel()
        {
            if (this.scriptsTree.Items.Count > 0 && this.scriptsTree.SelectedItem != null)
                System.Windows.Input.Keyboard.Focus(this.scriptsTree.ItemContainerGenerator.ContainerFromItem(this.scriptsTree.SelectedItem) as System.Windows.Controls.ListBoxItem);
            else
                System.Windows.Input.Keyboard.Focus(this.scriptsTree);
        }

        /// <summary>
        /// Returns false when the requested panel is already active, and does nothing else in that
        /// case. Otherwise it cancels edits, resets the old header, records the new panel and then
        /// highlights and focuses it. Callers can use the return value to tell whether the switch
        /// happened.
        /// </summary>
        private bool SetActivePanel(Panel newPanel)
        {
            // This early exit skips KillFocus too, so re-selecting the same panel does not cancel
            // an edit in progress.
            if (this.mActivePanel == newPanel)
                return false;

            // Cancel any edit operations - whether we skipped Lost Focus or not.
            this.KillFocus(false);

            // Fetch the desired colors of the header
            LinearGradientBrush inactiveHeaderBackground = new LinearGradientBrush();
            inactiveHeaderBackground.StartPoint = new System.Windows.Point(0.5, 0);
            inactiveHeaderBackground.EndPoint = new System.Windows.Point(0.5, 1);
            inactiveHeaderBackground.GradientStops.Add(new GradientStop(System.Windows.Media.Color.FromRgb(209, 209, 209), 0));
            inactiveHeaderBackground.GradientStops.Add(new GradientStop(System.Windows.Media.Color.FromRgb(151, 151, 151), 1));

            // Restore the highlight if we are switching away
            LinearGradientBrush fullyActiveBackground = new LinearGradientBrush();
            fullyActiveBackground.StartPoint = new System.Windows.Point(0.5, 0);
            fullyActiveBackground.EndPoint = new System.Windows.Point(0.5, 1);
            fullyActiveBackground.GradientStops.Add(new GradientStop(System.Windows.Media.Colors.White, 0));
            fullyActiveBackground.GradientStops.Add(new GradientStop(System.Windows.Media.Color.FromRgb(241, 241, 241), 1));
            // The header of the panel being left gets a flat light-gray brush. Only the left and
            // right panels have headers to reset.
            SolidColorBrush inactiveLibraryTextBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(241, 241, 241));
            if (this.mActivePanel == Panel.Left)
                this.leftHeader.Background = inactiveLibraryTextBrush;
            else if (this.mActivePanel == Panel.Middle)
            {
            }
            else if (this.mActivePanel == Panel.Right)
                this.rightHeader.Background = inactiveLibraryTextBrush;
            // Activate the new window
            this.mActivePanel = newPanel;

            // The vertical gradient runs from white at the top to light gray at the bottom, since
            // both points share x = 0.5 and go from y = 0 to y = 1. It marks the header of the
            // newly active panel.
            LinearGradientBrush activeHeaderBackground = new LinearGradientBrush();
            activeHeaderBackground.StartPoint = new System.Windows.Point(0.5, 0);
            activeHeaderBackground.EndPoint = new System.Windows.Point(0.5, 1);
            activeHeaderBackground.GradientStops.Add(new GradientStop(System.Windows.Media.Colors.White, 0));
            activeHeaderBackground.GradientStops.Add(new GradientStop(System.Windows.Media.Color.FromRgb(224, 224, 224), 1));

            // Get the text focused and highlighted immediately
            // It is important to this ordering (and the order above)
            // because the menus and keyboard use menu shortcuts to
            // determine what has focus.
            if (newPanel == Panel.Left)
            {
                // Focus goes back to the tree only while the window is active, so a background
                // window does not take keyboard focus.
                this.leftHeader.Background = activeHeaderBackground;
                // Restore focus to the script tree
                if (this.IsActive)
                    FocusLeftPanel();
            }
            else if (newPanel == Panel.Middle)
            {
                // The middle panel has no header; activating it only moves focus into the script
                // editor.
                this.fabricControl.SetFocus();
            }
            else if (newPanel == Panel.Right)
            {
                this.rightHeader.Background = activeHeaderBackground;
                // Keyboard focus goes to the step search box before FocusTab runs, following the
                // ordering rule stated above.
                System.Windows.Input.Keyboard.Focus(this.libraryFind);
                FocusTab();
            }
            return true;
        }

        /// <summary>
        /// Gives callers the scripting model stored for this window.
        /// </summary>
        public IScripting GetScriptingModel()
        {
            return this.mScriptingModel;
        }
        /// <summary>
        /// mShuttingDown makes the model-level close run at most once. The main workspace closes
        /// the whole workspace, a secondary window closes only its own script, and other workspace
        /// types skip this step. The cleanup after the guard always runs.
        /// </summary>
        private void ScriptingWorkspace_Closed(object sender, EventArgs e)
        {
            // Note that if we get here via pressing the Windows "x", the window has already closed.
            if (!this.mShuttingDown)
            {
                this.mShuttingDown = true;
                if (this.mWorkspaceType == WorkspaceType.kMain)
                    this.mScriptingModel.CloseWorkspace();
                else if (this.mWorkspaceType == WorkspaceType.kSecondaryWindow)
                    this.CloseScript();
            }
            // Detaches the script view and empties both lists so the closed window no longer holds
            // rows or a view.
            this.fabricControl.SetScriptView(null);
            this.libraryTree.Items.Clear();
            this.scriptsTree.Items.Clear();

            // Unsubscribes from the static SystemParameters event, because a static event keeps a
            // reference to every subscriber for as long as the subscription lasts.
            System.Windows.SystemParameters.StaticPropertyChanged -= this.SystemParameters_StaticPropertyChanged;
        }
        /// <summary>
        /// Rebuilds the left panel from the workspace model, and only for the main workspace. It
        /// saves focus and scroll position, refills the rows with the current filter, re-expands
        /// expanded folders, then restores scroll, selection and focus. openFolders is passed
        /// straight to GetScriptNodes together with the filter text.
        /// </summary>
        private void RebuildScriptList(bool openFolders = false)
        {
            Strings.Log("REBUILDING LEFT PANEL");
            this.mIsFirstLeftPanelDisplay = false;

            if (this.mWorkspaceType == WorkspaceType.kMain)
            {
                // The selection handler is detached so that clearing the rows and re-adding the
                // selection do not fire it for every change. It is re-attached at the end of the
                // method, and the two steps must stay paired.
                this.scriptsTree.SelectionChanged -= this.scriptsTree_SelectionChanged;
                // Whether the tree had focus is read before the rows are cleared, because clearing
                // removes the focused container.
                bool focusedItem = this.IsScriptTreeFocused();
                double scrollOffset = 0;
                // The vertical offset is saved here and restored after the rows are rebuilt, so
                // the rebuild does not jump the list back to the top.
                System.Windows.Controls.ScrollViewer scrollViewer = FMUtils.FindVisualChild<System.Windows.Controls.ScrollViewer>(this.scriptsTree);
                if (scrollViewer != null)
                    scrollOffset = scrollViewer.VerticalOffset;
                // The filter text comes from the scripts search box, so only matching nodes are
                // returned.
                IScriptNode[] nodeList = this.mWorkspaceModel.GetScriptNodes(this.scriptsFind.Text, openFolders);

                this.ShowHideScriptManagementUI(nodeList);
                this.scriptsTree.Items.Clear();
                List<ScriptItem> selectedItems = new List<ScriptItem>();
                int siblingIndex = 0;
                foreach (IScriptNode node in nodeList)
                {
                    // Top-level rows get indent 0 and no parent; siblingIndex is the row's
                    // position among its siblings.
                    ScriptItem item = new ScriptItem(this, node, null, siblingIndex, 0);
                    item.ShowCheckboxes = this.mShowMenuItems;
                    item.SetItemWidth(this.scriptsTree.ActualWidth);
                    siblingIndex++;
                    this.scriptsTree.Items.Add(item);
                    if (node.IsSelected())
                    {
                        // Rebinds any open rename editor to the new node object of the selected
                        // row.
                        RefreshNodeInRenameScript(node);
                        selectedItems.Add(item);
                    }
                    // An expanded folder has its descendants inserted directly below it.
                    // AddFolderChildren recurses into expanded subfolders and adds their selected
                    // nodes to the same list.
                    if (item.Type == ScriptItemType.Folder && item.Expanded)
                    {
                        this.AddFolderChildren(item, node.GetAllChildren(), selectedItems);
                    }
                }
                // Row widths are refreshed after all rows exist, since the panel size may have
                // changed with the row count.
                this.HandleLeftPanelResize();
                this.ResizeLeftPanelItems();
                if (scrollViewer != null)
                {
                    scrollViewer.ScrollToVerticalOffset(scrollOffset);
                    // UpdateLayout applies the restored offset before the next step looks for a
                    // selected row to bring into view.
                    this.scriptsTree.UpdateLayout();
                }

                ScriptItem scriptScrolledTo = null;
                // The search runs backward, so the lowest selected row is brought into view. For
                // example, with selected rows at positions 2 and 7, row 7 is scrolled to and later
                // gets focus.
                for (int index = this.scriptsTree.Items.Count - 1; index >= 0; index--)
                {
                    if (selectedItems.Contains(this.scriptsTree.Items[index] as ScriptItem))
                    {
                        scriptScrolledTo = this.scriptsTree.Items[index] as ScriptItem;
                        // The layout is updated before ScrollIntoView so the newly inserted rows
                        // have measured containers to scroll to.
                        this.scriptsTree.UpdateLayout();
                        this.scriptsTree.ScrollIntoView(this.scriptsTree.Items[index]);
                        break;
                    }
                }
                // The selection is restored after scrolling, while the handler is still detached,
                // so no selection event is raised.
                foreach (ScriptItem si in selectedItems)
                    this.scriptsTree.SelectedItems.Add(si);
                // Keyboard focus goes back to the scrolled-to row only if the tree had focus
                // before the rebuild, something is selected and the window is active.
                if (focusedItem && this.scriptsTree.SelectedItems.Count > 0 && this.IsActive)
                    System.Windows.Input.Keyboard.Focus(this.scriptsTree.ItemContainerGenerator.ContainerFromItem(scriptScrolledTo) as System.Windows.Controls.ListBoxItem);
                this.scriptsTree.SelectionChanged += scriptsTree_SelectionChanged;
            }
        }

        /// <summary>
        /// Does nothing when no rename is in progress.
        /// </summary>
        private void RefreshNodeInRenameScript(IScriptNode node)
        {
            if (this.mRenameScript != null)
                this.mRenameScript.ScriptNode = node;
        }

        /// <summary>
        /// Redraws the first left-panel row whose node maps to a view with the same key as the
        /// given view, then stops. Expanded children are ordinary rows in the flat list, so they
        /// are searched too. Only the main workspace has this list.
        /// </summary>
        private void RefreshRowWithScriptView(IScriptView rowWithThisView)
        {
            if (this.mWorkspaceType == WorkspaceType.kMain)
            {
                this.scriptsTree.SelectionChanged -= this.scriptsTree_SelectionChanged;
                // The selection handler stays detached while the row redraws and the layout
                // updates, so neither counts as a user selection.
                foreach (ScriptItem row in this.scriptsTree.Items)
                {
                    IScriptNode node = row.ScriptNode;
                    IScriptView view = this.mWorkspaceModel.GetScriptView(node);
                    if (view != null && view.GetKey() == rowWithThisView.GetKey())
                    {
                        row.Redraw();
                        break;
                    }
                }
                this.UpdateLayout();
                this.scriptsTree.SelectionChanged += this.scriptsTree_SelectionChanged;
            }
        }

        /// <summary>
        /// The direction comes from the clicked folder's state. With Ctrl held, every folder row
        /// currently in the list goes the same way; for example, clicking an expanded folder with
        /// Ctrl collapses them all. Expand and Collapse skip folders already in the target state.
        /// </summary>
        private void ScriptToggleCollapseExpand(ScriptItem scriptItem)
        {
            if (scriptItem != null && scriptItem.Type == ScriptItemType.Folder)
            {
                List<ScriptItem> folderScriptItems = new List<ScriptItem>();
                bool isExpanded = scriptItem.Expanded;
                // Only folders that are visible rows are gathered. Folders hidden inside collapsed
                // parents are not in Items and keep their state.
                if (System.Windows.Input.Keyboard.IsKeyDown(Key.LeftCtrl) || System.Windows.Input.Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    // If CTRL is down add all the folders to the list so all folders will expand or collapse
                    foreach (ScriptItem item in this.scriptsTree.Items)
                    {
                        if (item.Type == ScriptItemType.Folder)
                            folderScriptItems.Add(item);
                    }
                }
                else
                    folderScriptItems.Add(scriptItem);

                // The folders are gathered into a separate list before any change, because
                // expanding or collapsing inserts and removes rows in Items and cannot run while
                // Items is being enumerated.
                foreach (ScriptItem folder in folderScriptItems)
                {
                    if (isExpanded)
                        this.CollapseFolder(folder);
                    else
                        this.ExpandFolder(folder);
                }
                this.HandleLeftPanelResize();
            }
        }

        /// <summary>
        /// Sets Expanded first, then inserts the children below the row. A null selection list
        /// means the selection is not rebuilt here. Child folders whose nodes report IsExpanded are
        /// expanded recursively.
        /// </summary>
        private void ExpandFolder(ScriptItem scriptItem)
        {
            if (scriptItem != null && scriptItem.Type == ScriptItemType.Folder && !scriptItem.Expanded)
            {
                // Update the ui first because this is the only place we set expanded to true. 
                // The categories list will never need to be updated
                scriptItem.Expanded = true;
                this.AddFolderChildren(scriptItem, scriptItem.ScriptNode.GetAllChildren(), null);
            }
        }

        /// <summary>
        /// Clears Expanded and removes every row under the folder, including rows of nested
        /// expanded folders.
        /// </summary>
        private void CollapseFolder(ScriptItem scriptItem)
        {
            if (scriptItem != null && scriptItem.Type == ScriptItemType.Folder && scriptItem.Expanded)
            {
                scriptItem.Expanded = false;
                // During a tab rename with an active tab, focus is moved to the tree before rows
                // disappear.
                if (this.mInTabRename && this.tabBarControl.ActiveTab != null)
                    System.Windows.Input.Keyboard.Focus(this.scriptsTree);
                this.mAllowDrag = false; // CaptureMouse causes problems because non of the event handlers can see the drop.
                this.RemoveFolderChildren(scriptItem);
            }
        }

        // LEFT PANEL STEPS END
        ///////////////////////////////////

        private void RebuildScriptStepList()
        {
            // Rebuilds the right panel. Alphabetical mode shows one flat sorted list with no
            // categories or favorites. Category mode expands every category while the search box
            // has text, so all matches show without rebuilding favorites. Otherwise it rebuilds
            // favorites first and expands only the categories named in mExpandedNodes.
            Strings.Log("REBUILDING RIGHT PANEL");
            this.mIsFirstRightPanelDisplay = false;

            this.libraryTree.Items.Clear();
            if (this.mSortAlphabetically)
                this.AddSorted();
            else
            {
                bool showCollapsedCategory = false;
                if (this.libraryFind.Text.Length > 0)
                    showCollapsedCategory = true;
                else
                    this.RebuildFavorites();
                foreach (string category in this.mScriptingModel.GetCategories())
                {
                    this.AddCategory(category, this.mExpandedNodes.Contains(category) | showCollapsedCategory);
                }
            }
            // Description measuring happens only during the first rebuild. After it, the label
            // keeps the height found then, which AddCategory may have raised to 65.
            this.mIsFirstDescriptionDisplay = false;
            this.labelDescription.Height = this.mDescriptionLabelMaxHeight;
            this.OnLibrarySelectionChanged();
        }

        /// <summary>
        /// Removes the rows after the parent while their Indent is greater than the parent's,
        /// stopping at the first row at the same or lower indent or at the end of the list. For
        /// example, with a category at position 3 at indent 0, steps at 4 to 9 and the next
        /// category at 10, rows 4 to 9 are removed one at a time from position 4.
        /// </summary>
        private void RemoveChildren(ScriptStepItem parent)
        {
            int index = this.libraryTree.Items.IndexOf(parent);
            while (this.libraryTree.Items.Count > index + 1)
            {
                if ((this.libraryTree.Items[index + 1] as ScriptStepItem).Indent <= parent.Indent)
                    break;
                this.libraryTree.Items.RemoveAt(index + 1);
            }
        }

        /// <summary>
        /// Inserts the steps of the parent's category that match the search text, in order,
        /// directly under the parent row. If nothing matches, no rows are added. Each row is
        /// colored for the active script's compatibility, or for All when there is no active tab.
        /// </summary>
        private void AddChildren(ScriptStepItem parent)
        {
            string category = parent.Name;

            ISearchResult[] nodeList = this.tabBarControl.ActiveTab.ScriptView.GetListOfStepsByCategory(this.libraryFind.Text, category);
            if (nodeList.Length == 0)
                return;
            CompatibilityType compatibility = CompatibilityType.kCompatibilityAll;
            if (this.tabBarControl.ActiveTab != null)
                compatibility = this.tabBarControl.ActiveTab.ScriptView.GetCompatibility();
            double itemWidth = this.GetRightPanelItemWidth();
            int insertIndex = this.libraryTree.Items.IndexOf(parent);
            foreach (ISearchResult node in nodeList)
            {
                // The index is advanced before each insert, so the steps follow the parent and
                // keep their result order.
                insertIndex++;
                ScriptStepItem st = new ScriptStepItem(node.GetReferencedObjectAsIScriptStep(), this.mIsHighContrast);
                st.Description = node.GetDescription();
                st.SetItemWidth(itemWidth);
                st.Recolor(compatibility);
                this.libraryTree.Items.Insert(insertIndex, st);
            }
        }

        /// <summary>
        /// Inserts the nodes as rows one level deeper than the parent, in order after the parent
        /// row, and recurses into expanded subfolders. It returns the position of the last row
        /// inserted, or the parent's position if nodeList is empty, so the caller continues after
        /// all nested rows. For example, with a parent at 2, an expanded child folder A with two
        /// items and a child B: A goes to 3, its items to 4 and 5, B to 6, and 6 is returned.
        /// </summary>
        private int AddFolderChildren(ScriptItem parent, IScriptNode[] nodeList, List<ScriptItem> selectedItems)
        {
            int index = this.scriptsTree.Items.IndexOf(parent);
            int siblingIndex = 0;
            foreach (IScriptNode node in nodeList)
            {
                ScriptItem item = new ScriptItem(this, node, parent, siblingIndex, parent.Indent + 1);
                item.ShowCheckboxes = this.mShowMenuItems;
                item.SetItemWidth(this.scriptsTree.ActualWidth);
                siblingIndex++;
                index++;
                this.scriptsTree.Items.Insert(index, item);
                if (node.IsSelected() && selectedItems != null)
                {
                    selectedItems.Add(item);
                    RefreshNodeInRenameScript(node);
                }
                if (item.Type == ScriptItemType.Folder && node.IsExpanded())
                {
                    // The index is taken from the recursive call so the next sibling lands after
                    // the subfolder's descendants rather than among them.
                    index = this.AddFolderChildren(item, node.GetAllChildren(), selectedItems);
                }
            }
            return index;
        }

        /// <summary>
        /// Removes the rows directly after the parent whose parent is this folder, stopping at the
        /// first row with another parent.
        /// </summary>
        private void RemoveFolderChildren(ScriptItem parent)
        {
            int index = this.scriptsTree.Items.IndexOf(parent);
            while (this.scriptsTree.Items.Count > index + 1)
            {
                var child = this.scriptsTree.Items[index + 1] as ScriptItem;
                if (child.GetParent() != parent)
                    break;
                // An expanded child folder is emptied first. Its descendants sit between it and
                // the next sibling and have a different parent, so they would otherwise stop the
                // loop early and be left behind.
                if (child.Type == ScriptItemType.Folder && child.Expanded)
                    this.RemoveFolderChildren(child);
                this.scriptsTree.Items.RemoveAt(index + 1);
            }
        }

        /// <summary>
        /// Replaces the Favorites row and its children at the top of the library. It runs in every
        /// workspace except a button-modal one that has not been promoted to a script. The row is
        /// only added when at least one favorite step exists, and its children are added only if
        /// the favorites category is in mExpandedNodes.
        /// </summary>
        private void RebuildFavorites()
        {
            // Favorites aren't used during button-modal or promoted modal script edit dialog.
            if (this.mWorkspaceType != WorkspaceType.kButtonModal || this.mPromotedToScript)
            {
                // When present, the Favorites row is always at position 0, so only that row is
                // checked and removed along with its children.
                if (this.libraryTree.HasItems)
                {
                    ScriptStepItem item = (libraryTree.Items[0] as ScriptStepItem);
                    if (item.IsFavorites())
                    {
                        this.RemoveChildren(item);
                        this.libraryTree.Items.RemoveAt(0);
                    }
                }
                double itemWidth = this.GetRightPanelItemWidth();
                var favoriteSteps = this.mScriptingModel.GetFavoriteSteps();
                if (favoriteSteps.Length > 0)
                {
                    bool expand = this.mExpandedNodes.Contains(this.mScriptingModel.GetFavoritesCategory());
                    ScriptStepItem favoritesItem = new ScriptStepItem(this.mScriptingModel.GetFavoritesCategory(), expand, this.mIsHighContrast, true);
                    favoritesItem.SetItemWidth(itemWidth);
                    this.libraryTree.Items.Insert(0, favoritesItem);
                    if (expand)
                        this.AddFavoriteChildren(favoriteSteps);
                }
            }
        }

        /// <summary>
        /// Fills the library with a flat list of matching steps at indent 0 in the order returned
        /// for the search text. Nothing is added when there is no active tab.
        /// </summary>
        private void AddSorted()
        {
            double itemWidth = this.GetRightPanelItemWidth();
            if (this.tabBarControl.ActiveTab != null)
            {
                ISearchResult[] nodeList = this.tabBarControl.ActiveTab.ScriptView.GetListOfSortedSteps(this.libraryFind.Text);
                foreach (ISearchResult node in nodeList)
                {
                    ScriptStepItem st = new ScriptStepItem(node.GetReferencedObjectAsIScriptStep(), this.mIsHighContrast);
                    st.Indent = 0;
                    st.SetItemWidth(itemWidth);
                    st.Description = node.GetDescription();
                    this.libraryTree.Items.Add(st);
                }
            }
        }

        /// <summary>
        /// Adds a category row only if at least one step matches the search text, so a filter hides
        /// empty categories. Step rows are inserted under the row only when expand is true. The
        /// results are walked even for a collapsed category, so the first-display description
        /// measuring still sees every step.
        /// </summary>
        private void AddCategory(string categoryName, bool expand)
        {
            if (this.tabBarControl.ActiveTab == null)
                return;
            double itemWidth = this.GetRightPanelItemWidth();
            ScriptStepItem category = new ScriptStepItem(categoryName, expand, this.mIsHighContrast);
            category.SetItemWidth(itemWidth);
            ISearchResult[] nodeList = this.tabBarControl.ActiveTab.ScriptView.GetListOfStepsByCategory(this.libraryFind.Text, categoryName);
            if (nodeList != null && nodeList.Length > 0)
            {
                this.libraryTree.Items.Add(category);
                int catIndex = this.libraryTree.Items.IndexOf(category);
                foreach (ISearchResult node in nodeList)
                {
                    ScriptStepItem st = new ScriptStepItem(node.GetReferencedObjectAsIScriptStep(), this.mIsHighContrast);
                    st.SetItemWidth(itemWidth);
                    st.Description = node.GetDescription();
                    if (expand)
                    {
                        catIndex++;
                        this.libraryTree.Items.Insert(catIndex, st);
                    }
                    // During the first display, each description is laid out in the label. If any
                    // one is taller than the current maximum, the maximum becomes 65.
                    if (this.mIsFirstDescriptionDisplay)
                    {
                        this.labelDescription.Text = st.Description;
                        this.labelDescription.UpdateLayout();
                        if (this.labelDescription.ActualHeight > this.mDescriptionLabelMaxHeight)
                            this.mDescriptionLabelMaxHeight = 65;
                    }
                }
            }
        }

        /// <summary>
        /// Inserts the favorite steps starting at position 1, directly under the Favorites row at
        /// position 0, keeping their order. Each row is built with the extra true flag used for
        /// favorites rows.
        /// </summary>
        private void AddFavoriteChildren(IScriptStep[] favoriteSteps)
        {
            double itemWidth = this.GetRightPanelItemWidth();
            // Favorites is always at the top
            int catIndex = 1;
            foreach (IScriptStep node in favoriteSteps)
            {
                ScriptStepItem st = new ScriptStepItem(node, this.mIsHighContrast, true);
                st.SetItemWidth(itemWidth);
                st.Description = node.GetDescription();
                this.libraryTree.Items.Insert(catIndex, st);
                catIndex++;
            }
        }

        /// <summary>
        /// Marks a collapsed category row as expanded, records its category in mExpandedNodes and
        /// inserts its children. Only the main workspace writes the set to the registry. The
        /// Favorites row takes its children from the favorites list, while other rows get the
        /// category search results.
        /// </summary>
        private void ExpandNode(ScriptStepItem stepItem)
        {
            if (stepItem != null && stepItem.Type == ScriptStepItemType.Folder && !stepItem.Expanded)
            {
                stepItem.Expanded = true;
                this.mExpandedNodes.Add(stepItem.GetCategory());
                if (this.mWorkspaceType == WorkspaceType.kMain)
                    StoreExpandedNodes();
                // Add children
                if (stepItem.IsFavorites())
                    this.AddFavoriteChildren(mScriptingModel.GetFavoriteSteps());
                else
                    this.AddChildren(stepItem);
            }
        }

        /// <summary>
        /// The reverse of ExpandNode: it clears the flag, removes the category from mExpandedNodes,
        /// saves the set for the main workspace and removes the rows below.
        /// </summary>
        private void CollapseNode(ScriptStepItem stepItem)
        {
            if (stepItem != null && stepItem.Type == ScriptStepItemType.Folder && stepItem.Expanded)
            {
                stepItem.Expanded = false;
                this.mExpandedNodes.Remove(stepItem.GetCategory());
                if (this.mWorkspaceType == WorkspaceType.kMain)
                    StoreExpandedNodes();
                this.RemoveChildren(stepItem);
            }
        }

        /// <summary>
        /// Writes the expanded categories as one comma-joined string to the ExpandedNodes value
        /// under the ScriptWorkspace subkey of the app's current-user key. An empty set deletes the
        /// value instead. If the subkey does not exist, OpenSubKey returns null and nothing is
        /// written.
        /// </summary>
        private void StoreExpandedNodes()
        {
            RegistryKey currentUserKey = Registry.CurrentUser;
            string registryKeyPath = EditWorkspace.appKeyGetter.GetAppRegistryKey();
            RegistryKey key = currentUserKey.OpenSubKey(registryKeyPath + @"\ScriptWorkspace", true);
            if (key != null)
            {
                if (this.mExpandedNodes.Count > 0)
                    key.SetValue("ExpandedNodes", string.Join(",", this.mExpandedNodes));
                else
                {
                    if (key.GetValue("ExpandedNodes") != null)
                        key.DeleteValue("ExpandedNodes");
                }
                currentUserKey.Close();
                key.Close();
            }
        }

        /// <summary>
        /// Reads the ExpandedNodes value back and splits it on commas. It returns an empty list
        /// when the subkey or the value is missing.
        /// </summary>
        private List<string> GetExpandedNodes()
        {
            List<string> newList = new List<string>();
            RegistryKey currentUserKey = Registry.CurrentUser;
            string registryKeyPath = EditWorkspace.appKeyGetter.GetAppRegistryKey();
            RegistryKey key = currentUserKey.OpenSubKey(registryKeyPath + @"\ScriptWorkspace", true);
            if (key != null)
            {
                object expandedNodes = key.GetValue("ExpandedNodes");
                currentUserKey.Close();
                key.Close();
                if (expandedNodes != null)
                    newList = ((string)expandedNodes).Split(',').ToList();
            }
            return newList;
        }

        /// <summary>
        /// Handles a left-button press on a category's expand triangle. It cancels edits, finds the
        /// row that holds the triangle and toggles that category. Whether a rename was in progress
        /// is read before KillFocus, which runs first. The event is marked handled so the click
        /// goes no further.
        /// </summary>
        private void libraryTreeTriangle_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                FMScriptTab scriptTab = this.tabBarControl.ActiveTab;
                bool startRename = this.mRenameScript != null;
                this.KillFocus(false);
                // If the left panel is in rename mode and not IME clear the search bar before changing indexes, so the tree will set focus correctly
                if (startRename)
                    this.ClearSearchIfNeeded(scriptTab.ScriptView);
                // Walk up the VisualTree until we find a ListBoxItem so that keyboard focus goes to the ListBoxItem.
                // That way up/down keys will iterate the ListBox while the Triangle button has focus.
                System.Windows.DependencyObject obj = e.OriginalSource as System.Windows.UIElement;
                // The element hit may be deep inside the row's template, so the loop walks up to
                // the enclosing ListBoxItem. If none is found, obj ends as null and nothing is
                // toggled.
                while ((obj != null) && !(obj is System.Windows.Controls.ListBoxItem))
                    obj = System.Windows.Media.VisualTreeHelper.GetParent(obj);
                if (obj != null)
                {
                    ScriptStepItem st = (obj as System.Windows.Controls.ListBoxItem).Content as ScriptStepItem;
                    this.StepToggleCollapseExpand(st);
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// Only category rows react. With Ctrl held, every category is set to the opposite of the
        /// clicked row's state, and the clicked row is not toggled on its own.
        /// </summary>
        private void StepToggleCollapseExpand(ScriptStepItem stepItem)
        {
            if (stepItem != null && stepItem.Type == ScriptStepItemType.Folder)
            {
                bool isExpaned = stepItem.Expanded;
                if (System.Windows.Input.Keyboard.IsKeyDown(Key.LeftCtrl) || System.Windows.Input.Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    this.ExpandCollapseCategories(!isExpaned);
                    return;
                }
                if (isExpaned)
                    this.CollapseNode(stepItem);
                else
                    this.ExpandNode(stepItem);
            }
        }

        /// <summary>
        /// Shows a script view in the editor, or clears the editor when scriptView is null. For a
        /// view, it restores the right panel from the preference, wires fabricControl to the model,
        /// workspace type, view and this host, and reloads the step list with notifications on. It
        /// then reapplies compatibility, scroll position and selection. With null, it hides the
        /// editor, resets compatibility to All and activates the left panel.
        /// </summary>
        private void LoadScript(ScriptView scriptView, bool keepSelection = false, bool setFocusToFabric = true)
        {
            if (scriptView != null)
            {
                // This is to check if the window had been in editing script view before, and right panel was shown then, 
                // The view can stay open then close, it keeps the open/close info for 2 views.
                if (!this.mIsRightPanelShown && GetIsRightPanelShownPref())
                    this.ShowRightPanel(true);

                this.ShowEditScriptGrid(Visibility.Visible);

                this.fabricControl.SetModel(this.mWorkspaceModel);
                this.fabricControl.SetWorkspaceType(this.mWorkspaceType);
                this.fabricControl.SetScriptView(scriptView);
                this.fabricControl.SetHost(this);
                scriptView.GetScript().ReloadStepList();
                scriptView.GetScript().SetAllowNotifications(true);
                // Rebuild the step list, but only the first time.
                // Respond to notifications after that.
                if (this.mIsRightPanelShown && this.mIsFirstRightPanelDisplay)
                    this.RebuildScriptStepList();
                // The offset is saved before SetCompatibility and written back after it, then
                // applied, so the script keeps its scroll position.
                double verticalOffset = scriptView.VerticalOffset;
                this.SetCompatibility(scriptView.GetCompatibility(), keepSelection);
                scriptView.VerticalOffset = verticalOffset;
                this.fabricControl.ScrollViewToVerticalOffset(scriptView);

                this.fabricControl.RestoreSelectionFrom(scriptView.Selection);

                // When a selection exists and ResetSelection returns true, the selection is saved
                // into a new Selection and restored from it again.
                if (scriptView.Selection.GetCount() > 0 && this.fabricControl.ResetSelection())
                {
                    Selection selection = new Selection();
                    this.fabricControl.SaveSelectionInto(selection);
                    this.fabricControl.RestoreSelectionFrom(selection);
                }
                // Focus moves into the editor only when the tab bar is not in special tab mode, no
                // notification is being handled and the caller asked for it.
                bool setPanel = !this.tabBarControl.IsSpecialTabMode && !this.mInNotification;
                if (setPanel & setFocusToFabric)
                    this.fabricControl.SetFocus();

            }
            else
            {
                this.fabricControl.SetScriptView(null);
                this.SetCompatibility(CompatibilityType.kCompatibilityAll, keepSelection);
                this.ShowEditScriptGrid(Visibility.Hidden);
                this.SetActivePanel(Panel.Left);
            }
        }
        /// <summary>
        /// Shows or hides the editor area, the editor and the right splitter. While the editor is
        /// visible, it enables the panel buttons and compatibility menu items; while it is hidden,
        /// it disables them. The compatibility button is reset to All either way. A temporary right
        /// panel is shown once through ShowRightPanel(true), and the flag is cleared.
        /// </summary>
        public void ShowEditScriptGrid(Visibility visibility)
        {
            this.editScriptGrid.Visibility = visibility;
            this.fabricControl.Visibility = visibility;
            this.rightSplitter.Visibility = visibility;
            if (this.mIsRightPanelTemporary)
            {
                this.ShowRightPanel(true);
                this.mIsRightPanelTemporary = false;
            }
            bool enable;
            if (visibility == Visibility.Visible)
            {
                enable = true;
            }
            else
            {
                enable = false;
            }
            this.buttonLeftPanel.IsEnabled = enable;
            this.UpdateLeftPanelButton(enable);
            this.buttonRightPanel.IsEnabled = enable;
            this.UpdateRightPanelButton(enable);
            this.UpdateCompatibilityButton(CompatibilityType.kCompatibilityAll, enable);
            this.menuMainCompatibilityAll.IsEnabled = enable;
            this.menuMainCompatibilityWindows.IsEnabled = enable;
            this.menuMainCompatibilityMacintosh.IsEnabled = enable;
            this.menuMainCompatibilityServer.IsEnabled = enable;
            this.menuMainCompatibilityIOS.IsEnabled = enable;
            this.menuMainCompatibilityCWP.IsEnabled = enable;
            this.menuMainCompatibilityWebDirect.IsEnabled = enable;
        }

        /// <summary>
        /// Wraps the view in a new tab and activates it. A null view is ignored.
        /// </summary>
        public void OpenScriptViewInNewTab(IScriptView isv)
        {
            if (isv != null)
            {
                this.tabBarControl.AddTab(new FMScriptTab(new ScriptView(isv, this)), true);
            }
        }

        /// <summary>
        /// Opens each selected script in its own window, skipping folders. The first pass creates
        /// the views and deletes any existing tab for each script, matched by view key. The second
        /// pass creates the windows. SyncScriptListAndTabs then updates the list and tabs together.
        /// </summary>
        private void OpenSelectedScriptsInNewWindows()
        {
            List<ScriptItem> scriptList = new List<ScriptItem>();
            List<IScriptView> views = new List<IScriptView>();
            foreach (ScriptItem item in scriptsTree.SelectedItems)
            {
                if (item.Type == ScriptItemType.Script)
                    scriptList.Add(item);
            }
            foreach (ScriptItem item in scriptList)
            {
                IScriptView isv = this.mWorkspaceModel.CreateScriptView(item.ScriptNode, false, false);
                if (isv != null)
                {
                    views.Add(isv);
                    ScriptView sv = new ScriptView(isv, this);
                    this.tabBarControl.DeleteTab(this.tabBarControl.FindTab(sv.Key), false);
                }
            }
            foreach (IScriptView isv in views)
            {
                this.mWorkspaceModel.CreateSecondaryWindow(isv);
            }
            this.SyncScriptListAndTabs();
        }

        /// <summary>
        /// Opens or selects a tab for one script row. In special tab mode, an existing view's tab
        /// is selected. Otherwise a view is created, inheriting the problem-highlight setting of
        /// any existing view, and its tab is selected if one exists. If no tab exists, the view is
        /// closed first when it is open in a window, then added as a new tab. The tab bar is shown
        /// only when one of these steps succeeds.
        /// </summary>
        private void OpenScriptItemInANewTab(ScriptItem si, bool activate = false, bool highlightProblems = false)
        {
            bool success = false;
            IScriptView isv = null;
            if (this.tabBarControl.IsSpecialTabMode)
                isv = this.mWorkspaceModel.GetScriptView(si.ScriptNode);

            if (isv == null)
            {
                IScriptView existingScript = this.mWorkspaceModel.GetScriptView(si.ScriptNode);
                if (existingScript != null)
                    highlightProblems = existingScript.GetHighlightProblems();
                isv = this.mWorkspaceModel.CreateScriptView(si.ScriptNode, true, highlightProblems);
                if (isv != null)
                {
                    ScriptView sv = new ScriptView(isv, this);
                    FMTab aFMTab = this.tabBarControl.FindTab(sv.Key);
                    if (aFMTab == null)
                    {
                        if (this.mWorkspaceModel.IsInWindow(isv, true))
                            this.mScriptingModel.CloseWindow(isv);
                        this.tabBarControl.AddTab(new FMScriptTab(sv), activate);
                        success = true;
                    }
                    else
                        success = this.tabBarControl.SelectTab(aFMTab);
                }
                else
                    this.mIgnoreNextKeyUp = true;
            }
            else
            {
                ScriptView sv = new ScriptView(isv, this);
                FMTab aFMTab = this.tabBarControl.FindTab(sv.Key);
                success = this.tabBarControl.SelectTab(aFMTab);
            }
            if (success)
                tabBarControl.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Adds one activated tab per node in order, so the last node's tab ends up active.
        /// </summary>
        private void OpenScriptNodesInNewTabs(IScriptNode[] nodes, bool highlightProblems)
        {
            foreach (IScriptNode node in nodes)
            {
                ScriptView sv = new ScriptView(this.mWorkspaceModel.CreateScriptView(node, true, highlightProblems), this);
                this.tabBarControl.AddTab(new FMScriptTab(sv), true);
            }
        }

        /// <summary>
        /// Opens each selected script row in a tab, skipping folders. Only the first one is
        /// activated. Any exception is logged and swallowed, so scripts opened before it stay open.
        /// </summary>
        private void OpenSelectedScriptsInNewTabs(bool activate = false, bool highlightProblems = false)
        {
            try
            {
                List<ScriptItem> scriptList = new List<ScriptItem>();
                foreach (ScriptItem item in scriptsTree.SelectedItems)
                {
                    if (item.Type == ScriptItemType.Script)
                        scriptList.Add(item);
                }
                foreach (ScriptItem item in scriptList)
                {
                    this.OpenScriptItemInANewTab(item, activate, highlightProblems);
                    activate = false; // Only the first script opened in a new tab should be activated.
                }
            }
            catch (Exception except)
            {
                // NOTE: When choosing to open the scripts and set focus on the problem step and the script doesn't have a problem, it causes a crash.
                Strings.Log(except.Message);
            }
        }

        /// <summary>
        /// With Alt held, the selected scripts open in new windows; otherwise they open in tabs.
        /// activate applies only to tabs.
        /// </summary>
        private void OpenSelectedScripts(bool activate = false)
        {
            if (this.mWorkspaceModel.CanExecuteCommand(ScriptNodeCommand.kRun)) // Can be false if called via a shortcut and FMScriptingWorkspace::RunLocalizedV returns false, eg for plugin steps without dlg ids
            {
                if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
                    this.OpenSelectedScriptsInNewWindows();
                else
                    this.OpenSelectedScriptsInNewTabs(activate);
            }
        }

        /// <summary>
        /// mIgnoreNextMouseUp stops the mouse-up that follows the double-click from running
        /// selection logic again. A single selected folder is toggled; any other selection opens
        /// its scripts and activates the first.
        /// </summary>
        private void scriptsTreeItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            this.mTickCount = 0;
            this.mIgnoreNextMouseUp = true; // Avoid a second script menu selection logic.
            if (this.scriptsTree.SelectedItems.Count == 1 && (this.scriptsTree.SelectedItem as ScriptItem).Type == ScriptItemType.Folder)
                this.ScriptToggleCollapseExpand(this.scriptsTree.SelectedItem as ScriptItem);
            else
                this.OpenSelectedScripts(true);
        }

        /// <summary>
        /// Opens help only for a step row. It passes the step's ID together with its plug-in and
        /// external IDs.
        /// </summary>
        private void ShowExternalHelp()
        {
            ScriptStepItem stepItem = this.libraryTree.SelectedItem as ScriptStepItem;
            if (stepItem != null && stepItem.Type == ScriptStepItemType.ScriptStep)
                this.mWorkspaceModel.GetScriptingModel().OpenHelpForScriptStep((int)stepItem.GetID(), stepItem.PlugInID, stepItem.ExternalID);
        }

        /// <summary>
        /// The clear-search image is visible only while the box has text. Every change rebuilds the
        /// library.
        /// </summary>
        private void OnLibraryTextChange()
        {
            if (this.libraryFind.Text.Length > 0)
                this.imgKillLibraryFind.Visibility = System.Windows.Visibility.Visible;
            else
                this.imgKillLibraryFind.Visibility = System.Windows.Visibility.Collapsed;
            this.RebuildScriptStepList();
        }
        /// <summary>
        /// Same as OnLibraryTextChange, except that the rebuild is skipped while
        /// mFilterRightIMEPrevew is set.
        /// </summary>
        private void libraryFind_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (this.libraryFind.Text.Length > 0)
                this.imgKillLibraryFind.Visibility = System.Windows.Visibility.Visible;
            else
                this.imgKillLibraryFind.Visibility = System.Windows.Visibility.Collapsed;
            if (!this.mFilterRightIMEPrevew)
                this.RebuildScriptStepList();
        }

        /// <summary>
        /// Toggles the selected step as a favorite. A row under Favorites is removed, and any other
        /// step is added unless removeOnly is set. Nothing is done in alphabetical mode.
        /// </summary>
        private void AddRemoveFavorite(bool removeOnly = false)
        {
            // Can't alter favorite steps in category sort.
            if (this.mSortAlphabetically)
                return;

            ScriptStepItem scriptItem = this.libraryTree.SelectedItem as ScriptStepItem;
            if (scriptItem != null && scriptItem.Type == ScriptStepItemType.ScriptStep)
            {
                if (scriptItem.IsFavorites())
                    this.mScriptingModel.RemoveFavorite(scriptItem.GetID());
                else if (!removeOnly)
                {
                    this.mScriptingModel.AddFavorite(scriptItem.GetID());
                    // After adding, ExpandNode is called on the row at position 0, which does
                    // nothing if that row is already expanded.
                    ScriptStepItem favorites = this.libraryTree.Items[0] as ScriptStepItem;
                    this.ExpandNode(favorites); // We generate the children after the call
                }
            }
            // If this is a modal dialog adding and removing favorites should take effect right away
            // because we share the collection.
            if (this.mWorkspaceType == WorkspaceType.kButtonModal || this.mWorkspaceType == WorkspaceType.kModal)
                this.RebuildFavorites();
        }
    }
}
