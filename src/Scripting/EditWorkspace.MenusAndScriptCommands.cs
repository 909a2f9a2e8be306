/*
 * Drives the script workspace window's step library, script list, compatibility menus and script
 * commands. Selecting a library entry refreshes the favorites button, description and help button.
 * A double-click, key press or menu command sends a step through AddStepToFabric into the active
 * tab's fabric. A compatibility choice goes from a menu click to SetCompatibility, which checks
 * the matching items in the main menu and the context menu, applies the type to the active tab's
 * script view, recolors the library and re-renders the fabric while keeping the fabric's selection
 * and focus. SyncScriptListAndTabs turns the script tree selection into a message shown in place
 * of the script. The CanExecute/Executed pairs route each command to the active tab's script view
 * when the middle or right panel is active, and to the workspace model otherwise.
 */
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using WindowsUI.Common;

namespace WindowsUI.Scripting
{
    public partial class EditWorkspace : FMWindow
    {
        /// <summary>
        /// Sets the favorites toggle, description label and external-help button from the library
        /// tree's current selection. A step can be marked or unmarked as a favorite only when the
        /// library is in category order and the step's PlugInID is 0. Alphabetical order and
        /// plug-in steps get the disabled icon and a disabled button. Folders and an empty
        /// selection clear the description and disable external help.
        /// </summary>
        private void OnLibrarySelectionChanged()
        {
            KillFocus(false);

            // The tree's margin is saved here and written back as the last step, so the tree ends
            // with the margin it had on entry.
            Thickness topMargin = libraryTree.Margin;
            // Stays false unless a script step with a non-empty description is selected; it alone
            // decides whether the placeholder label is shown.
            bool descriptionInTree = false;

            if (libraryTree.SelectedItem is ScriptStepItem scriptStepItem && scriptStepItem.Type == ScriptStepItemType.ScriptStep)
            {
                // In this branch only the icon and IsEnabled change; the tooltip keeps whatever
                // text it last had.
                if (this.mSortAlphabetically || scriptStepItem.PlugInID != 0)
                {
                    addToFavorites.Tag = new BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/FavoritesOffDisabledWin.png", UriKind.Relative));
                    addToFavorites.IsEnabled = false;
                }

                else
                {
                    addToFavorites.IsEnabled = true;
                    // The tooltip and icon describe what a click will do: a step that is already a
                    // favorite gets the remove text with the filled icon, any other step gets the
                    // add text with the empty icon.
                    if (scriptStepItem.IsFavorites())
                    {
                        addToFavorites.ToolTip = Strings.GetLocalizedFMString(FMStringIDs.kScriptingRemoveStepFromFavorites);
                        addToFavorites.Tag = new BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/FavoritesOnWin.png", UriKind.Relative));
                    }
                    else
                    {
                        addToFavorites.ToolTip = Strings.GetLocalizedFMString(FMStringIDs.kScriptingAddStepToFavorites);
                        addToFavorites.Tag = new BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/FavoritesOffWin.png", UriKind.Relative));
                    }
                }

                labelDescription.Text = scriptStepItem.Description;
                externalHelp.IsEnabled = true;
                // Count() is the LINQ count over the string's characters, so this is true for any
                // description of at least one character.
                descriptionInTree = labelDescription.Text.Count() > 0;
            }
            else
            {
                // Nothing or a folder is selected: the disabled icon is shown, the description is
                // cleared and external help is turned off.
                addToFavorites.Tag = new BitmapImage(new Uri("/WindowsUI;component/Scripting/Icons/FavoritesOffDisabledWin.png", UriKind.Relative));
                labelDescription.Text = "";
                externalHelp.IsEnabled = false;
            }

            // The placeholder covers the description area whenever there is nothing to show,
            // including an empty selection and a step whose description is empty.
            if (descriptionInTree)
            {
                labelPlaceholder.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                labelPlaceholder.Visibility = System.Windows.Visibility.Visible;
            }
            

            libraryTree.Margin = topMargin;
        }


        private void libraryTree_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            OnLibrarySelectionChanged();
        }


        /// <summary>
        /// Checks the window's logical focus rather than keyboard focus. It is true when that focus
        /// is the fabric control itself or a ListBoxItem holding a FabricItem, that is, a row
        /// inside the fabric. SetCompatibility uses it to decide whether to hand focus back to the
        /// fabric after recoloring.
        /// </summary>
        private bool IsFabricFocused()
        {
            IInputElement focusedElement = FocusManager.GetFocusedElement(this);
            if (focusedElement != null)
            {
                if (focusedElement == fabricControl.fabric ||
                    (focusedElement is ListBoxItem && ((ListBoxItem)focusedElement).Content is FabricItem))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Only the main workspace runs this; other workspace types return at once. It picks a
        /// message for TreeSelectionText. The cases are more than one selected item, a folder or
        /// separator, a script whose open view IsInWindow reports, a script with no view and no
        /// edit access, and no selection while mInvalidScript is false. An empty message means the
        /// selected script is shown for editing. For example, with two scripts selected the
        /// multiple-items text is set and the compatibility button is disabled. If tabs exist, the
        /// active tab is deactivated and the fabric is hidden.
        /// </summary>
        private void SyncScriptListAndTabs()
        {
            if (mWorkspaceType != WorkspaceType.kMain)
            {
                return;
            }

            // Starts empty so that a selection matching none of the cases below leaves no message
            // and keeps the script visible.
            TreeSelectionText.Content = string.Empty;
            TreeSelectionText.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
            // Re-enabled on every call; it is disabled again only if the right panel is hidden
            // further down.
            buttonRightPanel.IsEnabled = true;
            int selectedItemCount = scriptsTree.SelectedItems.Count;

            if (selectedItemCount > 1)
            {
                TreeSelectionText.Content = Strings.GetLocalizedFMString(FMStringIDs.kScriptWorkspaceMultipleItemsSelected);
                UpdateCompatibilityButton(CompatibilityType.kCompatibilityAll, false);
            }

            else if (selectedItemCount == 1)
            {
                ScriptItem item = scriptsTree.SelectedItem as ScriptItem;
                if (item != null)
                {
                    if (item.Type == ScriptItemType.Folder || item.Type == ScriptItemType.Separator)
                    {
                        TreeSelectionText.Content = Strings.GetLocalizedFMString(FMStringIDs.kScriptWorkspaceNoScriptSelected);
                    }
                    else if (item.Type == ScriptItemType.Script)
                    {
                        // A script that already has a view gets the secondary-workspace text only
                        // when IsInWindow reports it. A script without a view gets a message only
                        // when it lacks edit access. Otherwise the text stays empty.
                        IScriptView scriptView = mWorkspaceModel.GetScriptView(item.ScriptNode);
                        if (scriptView != null)
                        {
                            if (mWorkspaceModel.IsInWindow(scriptView, false))
                            {
                                TreeSelectionText.Content = Strings.GetLocalizedFMString(FMStringIDs.kScriptWorkspaceSecondaryWorkspaceSelection);
                            }
                        }
                        else if (!item.ScriptNode.HasEditAccess())
                        {
                            TreeSelectionText.Content = Strings.GetLocalizedFMString(FMStringIDs.kScriptWorkspaceNoPrivilege);
                        }
                    }
                }
            }
            else if (selectedItemCount == 0 && !mInvalidScript)
            {
                // With an empty selection the no-script text is shown unless mInvalidScript is
                // set, in which case the text stays empty and the current tab stays visible.
                TreeSelectionText.Content = Strings.GetLocalizedFMString(FMStringIDs.kScriptWorkspaceNoScriptSelected);
            }

            // A non-empty message replaces the script area. With no tabs at all the whole edit
            // grid is hidden. Otherwise only the fabric is hidden, and the active tab is
            // deactivated unless mInvalidScript is set.
            if (TreeSelectionText.Content.ToString() != string.Empty)
            {
                if (tabBarControl.TabCount == 0)
                {
                    ShowEditScriptGrid(System.Windows.Visibility.Hidden);
                }

                else
                {
                    if (tabBarControl.ActiveTab != null && !mInvalidScript)
                    {
                        tabBarControl.DeactivateTab(tabBarControl.ActiveTab.Index);
                        tabBarControl.InvalidateVisual();
                    }

                    fabricControl.Visibility = System.Windows.Visibility.Hidden;

                    // Script Workspace: Hide the Right Panel as the Fabric/Script is not visible
                    if (this.mIsRightPanelShown)
                    {
                        // The temporary flag records that the right panel was hidden by this
                        // method while it was shown. The toggle button is disabled and set to its
                        // hidden state so the panel cannot be reopened while no script is visible.
                        this.ShowRightPanel(false);
                        this.mIsRightPanelTemporary = true;

                        buttonRightPanel.IsEnabled = false;
                        UpdateRightPanelButton(false);
                    }
                }
                TreeSelectionText.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                TreeSelectionText.Visibility = System.Windows.Visibility.Hidden;
            }

            // The compatibility button is enabled exactly when no message covers the script; this
            // also overrides the disabling done for a multiple selection.
            UpdateCompatibilityButton(CompatibilityType.kCompatibilityAll, TreeSelectionText.Visibility == System.Windows.Visibility.Hidden);

            // On the first display the right panel follows the saved preference, but only if a
            // script is actually visible.
            if (mIsFirstRightPanelDisplay)
            {
                ShowRightPanel(GetIsRightPanelShownPref() && TreeSelectionText.Visibility == System.Windows.Visibility.Hidden);
            }
        }

        /// <summary>
        /// Does nothing without an active tab. Otherwise every ScriptStep row in the library is
        /// recolored for the active tab's compatibility, and the fabric is then reloaded and
        /// re-rendered through RefreshFabric.
        /// </summary>
        private void RecolorWorkspace()
        {
            if (tabBarControl.ActiveTab == null)
                return;

            CompatibilityType compatibility = tabBarControl.ActiveTab.ScriptView.GetCompatibility();

            // The foreach casts every library entry to ScriptStepItem, so the list is expected to
            // hold only those; folders are visited but not recolored.
            foreach (ScriptStepItem item in libraryTree.Items)
            {
                if (item.Type == ScriptStepItemType.ScriptStep)
                {
                    item.Recolor(compatibility);
                }

                // ContainerFromItem returns null for rows that have no generated container, so
                // only materialized rows get their Content reassigned to the recolored item.
                ListBoxItem listBoxItem = (ListBoxItem)libraryTree.ItemContainerGenerator.ContainerFromItem(item);
                if (listBoxItem != null)
                {
                    listBoxItem.Content = item;
                }
            }
            RefreshFabric();
        }

        /// <summary>
        /// Reloads the active script's step list when a tab is active, then renders the fabric
        /// whether or not a tab exists.
        /// </summary>
        private void RefreshFabric()
        {
            if (tabBarControl.ActiveTab != null)
            {
                tabBarControl.ActiveTab.ScriptView.GetScript().ReloadStepList();
            }
            fabricControl.Render(false);
        }

        /// <summary>
        /// Returns whatever the fabric control reports from clearing its selection.
        /// </summary>
        private bool ResetFabricSelection()
        {
            return fabricControl.ResetSelection();
        }

        /// <summary>
        /// The menus and compatibility button are updated first, even with no tab open. With a tab,
        /// the selection is saved and the focus state is captured before SetCompatibility and
        /// RecolorWorkspace run, because RecolorWorkspace reloads the step list and re-renders the
        /// fabric. Focus is then returned before the selection is restored. With preserveSelection
        /// false the Selection stays empty and is not restored.
        /// </summary>
        private void SetCompatibility(CompatibilityType type, bool preserveSelection = true)
        {
            ShowCompatibility(type);

            if (tabBarControl.ActiveTab != null)
            {
                Selection fabricSelection = new Selection();
                if (preserveSelection)
                {
                    fabricControl.SaveSelectionInto(fabricSelection);
                }

                // IsActive is the window's activation state, so focus is only handed back when
                // this window is in front and the fabric held focus.
                bool hasFocus = IsFabricFocused() && IsActive;

                tabBarControl.ActiveTab.ScriptView.SetCompatibility(type);
                RecolorWorkspace();

                if (hasFocus)
                {
                    fabricControl.SetFocus();
                }

                if (preserveSelection)
                {
                    fabricControl.RestoreSelectionFrom(fabricSelection);
                }
            }
        }

        /// <summary>
        /// Unchecks the previously checked entry of the compatibility context menu and all seven
        /// main-menu entries, then checks the pair that matches type. A type not covered by the
        /// switch leaves everything unchecked but still updates the compatibility button. Context
        /// entries are looked up by their Tag string, so each Tag here must exist in that menu.
        /// </summary>
        private void ShowCompatibility(CompatibilityType type)
        {
            ContextMenu cm = (ContextMenu)this.Resources["CompatibilityContextMenu"];
            // With StaysOpen false, WPF closes the menu as soon as it loses mouse capture, for
            // example on a click outside it.
            cm.StaysOpen = false;
            // Only the first checked top-level entry is cleared. This relies on the context menu
            // having at most one checked entry, which the switch below keeps by checking exactly
            // one.
            MenuItem menuItem = FindCheckedMenuItem(cm);
            if (menuItem != null)
            {
                menuItem.IsChecked = false;
            }

            this.menuMainCompatibilityAll.IsChecked = false;
            this.menuMainCompatibilityWindows.IsChecked = false;
            this.menuMainCompatibilityMacintosh.IsChecked = false;
            this.menuMainCompatibilityServer.IsChecked = false;
            this.menuMainCompatibilityIOS.IsChecked = false;
            this.menuMainCompatibilityCWP.IsChecked = false;
            this.menuMainCompatibilityWebDirect.IsChecked = false;

            switch (type)
            {

                case CompatibilityType.kCompatibilityAll:
                    this.menuMainCompatibilityAll.IsChecked = true;
                    Common.Helper.FindMenuItemByTag(cm, "menuContextCompatibilityAll").IsChecked = true;
                    break;

                case CompatibilityType.kCompatibilityWindows:
                    this.menuMainCompatibilityWindows.IsChecked = true;
                    Common.Helper.FindMenuItemByTag(cm, "menuContextCompatibilityWindows").IsChecked = true;
                    break;

                case CompatibilityType.kCompatibilityOSX:
                    this.menuMainCompatibilityMacintosh.IsChecked = true;
                    Common.Helper.FindMenuItemByTag(cm, "menuContextCompatibilityMacintosh").IsChecked = true;
                    break;

                case CompatibilityType.kCompatibilityServer:
                    this.menuMainCompatibilityServer.IsChecked = true;
                    Common.Helper.FindMenuItemByTag(cm, "menuContextCompatibilityServer").IsChecked = true;
                    break;
                case CompatibilityType.kCompatibilityIOS:
                    this.menuMainCompatibilityIOS.IsChecked = true;
                    Common.Helper.FindMenuItemByTag(cm, "menuContextCompatibilityIOS").IsChecked = true;
                    break;
                case CompatibilityType.kCompatibilityCustomWebPublishing:
                    this.menuMainCompatibilityCWP.IsChecked = true;
                    Common.Helper.FindMenuItemByTag(cm, "menuContextCompatibilityCWP").IsChecked = true;
                    break;
                case CompatibilityType.kCompatibilityWebDirect:
                    this.menuMainCompatibilityWebDirect.IsChecked = true;
                    Common.Helper.FindMenuItemByTag(cm, "menuContextCompatibilityWebDirect").IsChecked = true;
                    break;
            }

            UpdateCompatibilityButton(type, true);
        }

        /// <summary>
        /// Each compatibility click handler maps one menu entry to its CompatibilityType and uses
        /// the default preserveSelection of true, so the fabric selection survives the change.
        /// </summary>
        private void menuCompatibilityAll_Click(object sender, RoutedEventArgs e)
        {
            SetCompatibility(CompatibilityType.kCompatibilityAll);
        }

        private void menuCompatibilityWindows_Click(object sender, RoutedEventArgs e)
        {
            SetCompatibility(CompatibilityType.kCompatibilityWindows);
        }

        private void menuCompatibilityMacintosh_Click(object sender, RoutedEventArgs e)
        {
            SetCompatibility(CompatibilityType.kCompatibilityOSX);
        }

        private void menuCompatibilityServer_Click(object sender, RoutedEventArgs e)
        {
            SetCompatibility(CompatibilityType.kCompatibilityServer);
        }

        private void menuCompatibilityIOS_Click(object sender, RoutedEventArgs e)
        {
            SetCompatibility(CompatibilityType.kCompatibilityIOS);
        }

        private void menuCompatibilityCWP_Click(object sender, RoutedEventArgs e)
        {
            SetCompatibility(CompatibilityType.kCompatibilityCustomWebPublishing);
        }

        private void menuCompatibilityWebDirect_Click(object sender, RoutedEventArgs e)
        {
            SetCompatibility(CompatibilityType.kCompatibilityWebDirect);
        }

        /// <summary>
        /// Handles library keys only in category order; in alphabetical order every key passes
        /// through. With one selected entry, Left collapses and Right expands a folder, and Left on
        /// a step moves to its enclosing folder. Delete calls AddRemoveFavorite(true). Handled is
        /// never set, so the ListBox still processes each key.
        /// </summary>
        private void libraryTree_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (!mSortAlphabetically)
            {
                if (e.Key == System.Windows.Input.Key.Left || e.Key == System.Windows.Input.Key.Right)
                {
                    if (libraryTree.SelectedIndex >= 0 && libraryTree.SelectedItems.Count == 1)
                    {
                        ScriptStepItem item = libraryTree.SelectedItem as ScriptStepItem;
                        if (item.Type == ScriptStepItemType.Folder)
                        {
                            if (e.Key == System.Windows.Input.Key.Left)
                            {
                                this.CollapseNode(item);
                            }
                            else
                            {
                                this.ExpandNode(item);
                            }
                        }
                        else if (item.Type == ScriptStepItemType.ScriptStep && e.Key == System.Windows.Input.Key.Left)
                        {
                            // The search walks upward to the nearest row with a smaller Indent.
                            // Example: a step at index 5 with Indent 1, rows 4 and 3 at Indent 1,
                            // and row 2 at Indent 0: selection moves to index 2 and keyboard focus
                            // moves to that row's container. If no such row exists above, the
                            // selection is unchanged.
                            int previousIndex = libraryTree.SelectedIndex;
                            while (previousIndex > 0)
                            {
                                previousIndex--;
                                if ((libraryTree.Items[previousIndex] as ScriptStepItem).Indent < item.Indent)
                                {
                                    libraryTree.SelectedIndex = previousIndex;
                                    Keyboard.Focus((ListBoxItem)libraryTree.ItemContainerGenerator.ContainerFromItem(libraryTree.SelectedItem));
                                    break;
                                }
                            }
                        }
                    }
                }
                else if (e.Key == System.Windows.Input.Key.Delete)
                {
                    this.AddRemoveFavorite(true);
                }
            }
        }

        /// <summary>
        /// Null items, folders, and any step while the fabric has no script are ignored. Otherwise
        /// the pending popover is committed and the middle panel made active before the step is
        /// added with its ID, PlugInID and ExternalID. Focus then goes back to the tab.
        /// </summary>
        private void AddStepToFabric(ScriptStepItem stepItem)
        {
            if (stepItem == null)
            {
                return;
            }

            if (stepItem.Type == ScriptStepItemType.ScriptStep && fabricControl.HasScript())
            {
                this.CommitPopover();
                SetActivePanel(Panel.Middle);
                fabricControl.AddStep(stepItem.GetID(), stepItem.PlugInID, stepItem.ExternalID);
                FocusTab();
            }
        }

        /// <summary>
        /// Works on the library's current selection; AddStepToFabric returns quietly if that is
        /// null or a folder, and the event is marked handled either way.
        /// </summary>
        private void menuAddStepToScript_Click(object sender, RoutedEventArgs e)
        {
            this.FocusTab();

            var item = libraryTree.SelectedItem as ScriptStepItem;
            this.AddStepToFabric(item);
            e.Handled = true;
        }

        /// <summary>
        /// The sender is the row's ListBoxItem. Double-clicking a folder toggles it open or closed,
        /// and double-clicking a step adds it to the fabric. Handled is set so the ListBox does not
        /// act on the same double-click.
        /// </summary>
        private void libraryTreeItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ScriptStepItem item = ((ListBoxItem)sender).Content as ScriptStepItem;

            if (item == null)
            {
                return;
            }

            if (item.Type == ScriptStepItemType.Folder)
            {
                StepToggleCollapseExpand(item);
            }

            else
            {
                this.FocusTab();
                AddStepToFabric(item);
            }

            e.Handled = true;
        }

        private void imgKillLibraryFind_MouseUp(object sender, MouseButtonEventArgs e)
        {
            KillLibraryFind();
        }

        /// <summary>
        /// Scans only top-level entries, skips non-MenuItem entries such as separators, and returns
        /// the first checked item or null.
        /// </summary>
        private System.Windows.Controls.MenuItem FindCheckedMenuItem(ItemsControl menu)
        {
            foreach (var obj in menu.Items)
            {
                MenuItem item = obj as MenuItem;
                if (item != null && item.IsChecked)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Compares each top-level Separator's Tag.ToString() with tag and returns the first match,
        /// or null; separators without a Tag are skipped.
        /// </summary>
        private System.Windows.Controls.Separator FindSeparatorByTag(ItemsControl menu, string tag)
        {
            foreach (var obj in menu.Items)
            {
                System.Windows.Controls.Separator item = obj as System.Windows.Controls.Separator;
                if (item != null && item.Tag != null)
                {
                    if (item.Tag.ToString() == tag)
                    {
                        return item;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Every context menu whose items UpdateMenuItems prepares resets mTickCount to 0 here.
        /// </summary>
        private void OnContextualMenuDisplay()
        {
            this.mTickCount = 0;
        }

        /// <summary>
        /// Sets headers on the shared menu before it opens. Rename reads as script rename by
        /// default. It becomes folder or separator rename only when the left panel is active and
        /// exactly one folder or separator is selected. The Grant Full Access, Siri Shortcut and
        /// Include In Menu headers come from the active tab's script view when the middle or right
        /// panel is active and a tab is open. Otherwise they come from the workspace model.
        /// </summary>
        private void UpdateMenuItems(ItemsControl menu)
        {
            MenuItem menuItem = Common.Helper.FindMenuItemByTag(menu, "menuRenameScript");
            if (menuItem != null)
            {
                menuItem.Header = Strings.GetLocalizedFMString(FMStringIDs.kFMScriptWorkspaceMenuFileRenameScriptID);
                if (this.mActivePanel == Panel.Left)
                {
                    if (scriptsTree.SelectedItems.Count == 1)
                    {
                        ScriptItem item = scriptsTree.SelectedItem as ScriptItem;
                        if (item.Type == ScriptItemType.Folder)
                        {
                            menuItem.Header = Strings.GetLocalizedFMString(FMStringIDs.kFMScriptWorkspaceMenuFileRenameFolderID);
                        }
                        else if (item.Type == ScriptItemType.Separator)
                        {
                            menuItem.Header = Strings.GetLocalizedFMString(FMStringIDs.kFMScriptWorkspaceMenuFileRenameSeparatorID);
                        }
                    }
                }
            }

            MenuItem debug = Common.Helper.FindMenuItemByTag(menu, "menuDebugScript");

            // The debug entry is removed from the menu's items whenever the scripting model is not
            // in advanced mode.
            if (mScriptingModel.IsAdvanced() == false)
            {
                menu.Items.Remove(debug);
            }

            MenuItem grantAccessItem = Common.Helper.FindMenuItemByTag(menu, "menuGrantFullAccess");
            if (grantAccessItem != null)
            {
                if (this.mActivePanel == Panel.Middle  ||  this.mActivePanel == Panel.Right)
                {
                    grantAccessItem.Header = (tabBarControl.ActiveTab != null) ? tabBarControl.ActiveTab.ScriptView.GetScriptView().GetCommandText(ScriptNodeCommand.kGrantFullAccess) : mWorkspaceModel.GetCommandText(ScriptNodeCommand.kGrantFullAccess);
                }
                else
                {
                    grantAccessItem.Header = mWorkspaceModel.GetCommandText(ScriptNodeCommand.kGrantFullAccess);
                }
            }

            MenuItem siriShortcutItem = Common.Helper.FindMenuItemByTag(menu, "menuSiriShortcut");
            if (siriShortcutItem != null)
            {
                if (this.mActivePanel == Panel.Middle || this.mActivePanel == Panel.Right)
                {
                    siriShortcutItem.Header = (tabBarControl.ActiveTab != null) ? tabBarControl.ActiveTab.ScriptView.GetScriptView().GetCommandText(ScriptNodeCommand.kEnableSiriVisibility) : mWorkspaceModel.GetCommandText(ScriptNodeCommand.kEnableSiriVisibility);
                }
                else
                {
                    siriShortcutItem.Header = mWorkspaceModel.GetCommandText(ScriptNodeCommand.kEnableSiriVisibility);
                }
            }

            MenuItem includeInMenuItem = Common.Helper.FindMenuItemByTag(menu, "menuIncludeInMenu");
            if (includeInMenuItem != null)
            {
                if (this.mActivePanel == Panel.Middle || this.mActivePanel == Panel.Right)
                {
                    includeInMenuItem.Header = (tabBarControl.ActiveTab != null) ? tabBarControl.ActiveTab.ScriptView.GetScriptView().GetCommandText(ScriptNodeCommand.kIncludeInMenu) : mWorkspaceModel.GetCommandText(ScriptNodeCommand.kIncludeInMenu);
                }
                else
                {
                    includeInMenuItem.Header = mWorkspaceModel.GetCommandText(ScriptNodeCommand.kIncludeInMenu);
                }
            }

            OnContextualMenuDisplay();
        }

        /// <summary>
        /// Selects FolderContextMenu when the selection holds any folder or separator, and
        /// ScriptContextMenu otherwise. onlyFolders is cleared by every item that is not a
        /// separator, folders included. Rename, the print separator and Print are therefore hidden
        /// only when all selected items are separators. Example: a folder plus a separator keeps
        /// them visible; two separators hide them.
        /// </summary>
        private ContextMenu contextMenu_GetMenuWithUpdatedItems(object sender, bool forMouseDown)
        {
            ContextMenu cm = null;
            bool hasFolders = false;
            bool hasSeparators = false;
            bool onlyFolders = true;

            foreach (ScriptItem item in scriptsTree.SelectedItems)
            {
                if (item.mType == ScriptItemType.Folder)
                {
                    hasFolders = true;
                }

                if (item.mType == ScriptItemType.Separator)
                {
                    hasSeparators = true;
                }

                else
                {
                    onlyFolders = false;
                }
            }

            if (hasFolders | hasSeparators)
            {
                MenuItem menuItem;
                Separator sepItem;

                cm = (ContextMenu)this.Resources["FolderContextMenu"];

                menuItem = Common.Helper.FindMenuItemByTag(cm, "menuRename");
                if(menuItem != null)
                {
                    menuItem.Visibility = (onlyFolders) ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
                }
                
                sepItem = FindSeparatorByTag(cm, "menuPrintSeparator");
                if (sepItem != null)
                {
                    sepItem.Visibility = (onlyFolders) ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
                }

                menuItem = Common.Helper.FindMenuItemByTag(cm, "menuPrint");
                if (menuItem != null)
                {
                    menuItem.Visibility = (onlyFolders) ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
                }

                // Only a mouse-down opening attaches the chosen menu to the StackPanel that raised
                // it. In every case the menu is then updated, set to close on outside clicks,
                // opened and returned.
                if (forMouseDown)
                    ((StackPanel)sender).ContextMenu = cm;
            }
            else
            {
                cm = (ContextMenu)this.Resources["ScriptContextMenu"];

                if (forMouseDown)
                    ((StackPanel)sender).ContextMenu = cm;
            }

            UpdateMenuItems(cm);
            cm.StaysOpen = false;

            this.OpenContextMenu(cm);

            return cm;
        }

        /// <summary>
        /// An empty script selection suppresses the menu by marking the event handled; otherwise
        /// the menu is built and opened for the sender.
        /// </summary>
        private void scriptItemContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            if (scriptsTree.SelectedItems.Count == 0)
            {
                e.Handled = true;
                return;
            }

            this.contextMenu_GetMenuWithUpdatedItems(sender, true);
        }

        /// <summary>
        /// The header reflects the step's current favorite state. IsEnabled and Visibility are
        /// copied from the favorites button that OnLibrarySelectionChanged set for the same
        /// selection. The menu entry is therefore unavailable exactly when the button is, for
        /// example in alphabetical order or for plug-in steps.
        /// </summary>
        private void PreprocessScriptStepContextMenu(ContextMenu cm, ScriptStepItem si)
        {
            MenuItem addRemoveFavs = Common.Helper.FindMenuItemByTag(cm, "menuMarkUnmarkFavorite");
            if (addRemoveFavs != null)
            {
                if (si.IsFavorites())
                {
                    addRemoveFavs.Header = Strings.GetLocalizedFMString(FMStringIDs.kFMScriptWorkspaceRemoveFromFavorites);
                }
                else
                {
                    addRemoveFavs.Header = Strings.GetLocalizedFMString(FMStringIDs.kFMScriptWorkspaceAddToFavorites);
                }

                addRemoveFavs.IsEnabled = addToFavorites.IsEnabled;
                addRemoveFavs.Visibility = addToFavorites.Visibility;
            }

        }

        /// <summary>
        /// Labels the toggle by the folder's Expanded state: Collapse for an open folder, Expand
        /// for a closed one.
        /// </summary>
        private void PreprocessScriptStepCategoryContextMenu(ContextMenu cm, ScriptStepItem si)
        {
            MenuItem toggleExpand = Common.Helper.FindMenuItemByTag(cm, "menuExpandCollapse");
            if (toggleExpand != null)
            {
                if (si.Expanded)
                {
                    toggleExpand.Header = Strings.GetLocalizedFMString(FMStringIDs.kScriptingCollapse);
                }
                else
                {
                    toggleExpand.Header = Strings.GetLocalizedFMString(FMStringIDs.kScriptingExpand);
                }
            }
        }


        /// <summary>
        /// Steps get ScriptStepContextMenu and folders get CategoryContextMenu. Each is attached to
        /// the sender's StackPanel and placed at the mouse pointer with zero offsets. Without a
        /// library selection, the sender's existing menu is closed and the event handled. Any other
        /// item type sets nothing and leaves the event unhandled.
        /// </summary>
        private void scriptStepItemContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            ContextMenu cm = null;
            ScriptStepItem si = libraryTree.SelectedItem as ScriptStepItem;

            if (si != null)
            {
                if (si.Type == ScriptStepItemType.ScriptStep)
                {
                    cm = (ContextMenu)this.Resources["ScriptStepContextMenu"];
                    cm.StaysOpen = false;

                    ((StackPanel)sender).ContextMenu = cm;
                    cm.Placement = System.Windows.Controls.Primitives.PlacementMode.Mouse;
                    cm.VerticalOffset = 0;
                    cm.HorizontalOffset = 0;

                    this.PreprocessScriptStepContextMenu(cm, si);
                }
                else if (si.Type == ScriptStepItemType.Folder)
                {
                    cm = (ContextMenu)this.Resources["CategoryContextMenu"];
                    cm.StaysOpen = false;

                    ((StackPanel)sender).ContextMenu = cm;
                    cm.Placement = System.Windows.Controls.Primitives.PlacementMode.Mouse;
                    cm.VerticalOffset = 0;
                    cm.HorizontalOffset = 0;

                    this.PreprocessScriptStepCategoryContextMenu(cm, si);
                }
            }
            else
            {
                ((StackPanel)sender).ContextMenu.IsOpen = false;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Same logical-focus test as IsFabricFocused, but for the script tree control or one of
        /// its ScriptItem rows; the left-panel CanExecute handlers require it.
        /// </summary>
        private bool IsScriptTreeFocused()
        {
            IInputElement focusedElement = FocusManager.GetFocusedElement(this);
            if (focusedElement != null)
            {
                if (focusedElement == scriptsTree ||
                    (focusedElement is ListBoxItem && ((ListBoxItem)focusedElement).Content is ScriptItem))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks tabBarControl for null, so it is safe to call before the tab bar exists.
        /// </summary>
        private bool IsTabDragging()
        {
            return tabBarControl != null && tabBarControl.IsDragging;
        }

        /// <summary>
        /// While shutting down or dragging a tab the handler returns early, leaving CanExecute at
        /// its default of false. In the middle or right panel the active tab's script view decides,
        /// and false is used without a tab. In the left panel the workspace model decides, but only
        /// while the script tree has focus.
        /// </summary>
        private void IncludeInMenu_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (mShuttingDown  ||  this.IsTabDragging())
                return;

            if (mActivePanel == Panel.Middle  ||  mActivePanel == Panel.Right)
            {
                e.CanExecute = (tabBarControl.ActiveTab != null) ? tabBarControl.ActiveTab.ScriptView.GetScriptView().CanExecuteCommand(ScriptNodeCommand.kIncludeInMenu) : false;
            }
            else
            {
                if (IsScriptTreeFocused())
                {
                    e.CanExecute = mWorkspaceModel.CanExecuteCommand(ScriptNodeCommand.kIncludeInMenu);
                }
            }
        }

        /// <summary>
        /// Runs the command on the tab's script view or on the workspace model, matching the
        /// CanExecute routing. Each selected tree item's check mark is then re-read from its node,
        /// whichever path ran.
        /// </summary>
        private void IncludeInMenu_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (mActivePanel == Panel.Middle  ||  mActivePanel == Panel.Right)
            {
                tabBarControl.ActiveTab.ScriptView.GetScriptView().ExecuteCommand(ScriptNodeCommand.kIncludeInMenu);
            }
            else
            {
                mWorkspaceModel.ExecuteCommand(ScriptNodeCommand.kIncludeInMenu);
            }

            foreach (ScriptItem item in scriptsTree.SelectedItems)
            {
                item.SetChecked(item.ScriptNode.IsIncludedInMenu());
            }
        }

        /// <summary>
        /// Same gating as IncludeInMenu_CanExecute: early return while shutting down or dragging,
        /// the tab's script view for the middle and right panels, and the workspace model only
        /// while the script tree has focus.
        /// </summary>
        private void GrantFullAccess_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (mShuttingDown  ||  this.IsTabDragging())
                return;

            if (mActivePanel == Panel.Middle  ||  mActivePanel == Panel.Right)
            {
                e.CanExecute = (tabBarControl.ActiveTab != null) ? tabBarControl.ActiveTab.ScriptView.GetScriptView().CanExecuteCommand(ScriptNodeCommand.kGrantFullAccess) : false;
            }
            else
            {
                if (IsScriptTreeFocused())
                {
                    e.CanExecute = mWorkspaceModel.CanExecuteCommand(ScriptNodeCommand.kGrantFullAccess);
                }
            }
        }

        /// <summary>
        /// In the middle or right panel the active script's full-access flag is flipped directly
        /// through IScript, without the command dispatcher. In the left panel the model command
        /// runs, and each selected tree item then copies its FullAccess flag back from its node.
        /// </summary>
        private void GrantFullAccess_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (mActivePanel == Panel.Middle  ||  mActivePanel == Panel.Right)
            {
                IScript script = tabBarControl.ActiveTab.ScriptView.GetScript();
                script.GrantRunWithFullAccess(!script.HasRunWithFullAccess());
            }
            else
            {
                mWorkspaceModel.ExecuteCommand(ScriptNodeCommand.kGrantFullAccess);

                foreach (ScriptItem item in scriptsTree.SelectedItems)
                {
                    item.FullAccess = item.ScriptNode.HasFullAccess();
                }
            }
        }

        /// <summary>
        /// Gated like the other toggle commands: an early return leaves CanExecute false, otherwise
        /// the tab's script view or the focused script tree's model decides.
        /// </summary>
        private void SiriShortcutVisibility_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (mShuttingDown  ||  this.IsTabDragging())
                return;

            if (mActivePanel == Panel.Middle  ||  mActivePanel == Panel.Right)
            {
                e.CanExecute = (tabBarControl.ActiveTab != null) ? tabBarControl.ActiveTab.ScriptView.GetScriptView().CanExecuteCommand(ScriptNodeCommand.kEnableSiriVisibility) : false;
            }
            else
            {
                if (IsScriptTreeFocused())
                {
                    e.CanExecute = mWorkspaceModel.CanExecuteCommand(ScriptNodeCommand.kEnableSiriVisibility);
                }
            }
        }

        /// <summary>
        /// Mirrors GrantFullAccess_Executed: the middle and right panels flip the active script's
        /// Siri Shortcut visibility directly. The left panel runs the model command and refreshes
        /// VisibleToSiriShortcut on each selected tree item.
        /// </summary>
        private void SiriShortcutVisibility_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (mActivePanel == Panel.Middle  ||  mActivePanel == Panel.Right)
            {
                IScript script = tabBarControl.ActiveTab.ScriptView.GetScript();
                script.SetSiriShortcutVisibility(!script.IsVisibleToSiriShortcut());
            }
            else
            {
                mWorkspaceModel.ExecuteCommand(ScriptNodeCommand.kEnableSiriVisibility);

                foreach (ScriptItem item in scriptsTree.SelectedItems)
                {
                    item.VisibleToSiriShortcut = item.ScriptNode.IsVisibleToSiriShortcut();
                }
            }
        }

        /// <summary>
        /// Before a new item is created, the left panel is shown and made active if it was hidden.
        /// The command that follows then works on a visible script tree; when the panel is already
        /// shown, the active panel is left as it is.
        /// </summary>
        private void PrepareForNewItem()
        {
            KillFocus(false);

            if (!mIsLeftPanelShown)
            {
                ShowLeftPanel(true);
                SetActivePanel(Panel.Left);
            }
        }

        /// <summary>
        /// New Script is offered only in the main workspace, and never while shutting down or
        /// dragging a tab.
        /// </summary>
        private void NewScript_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (mShuttingDown || this.IsTabDragging()  ||  mWorkspaceType != WorkspaceType.kMain)
                return;

            e.CanExecute = mWorkspaceModel.CanExecuteCommand(ScriptNodeCommand.kNewScript);
        }

        /// <summary>
        /// A pending rename is committed and any search closed before the command runs. The script
        /// list is rebuilt even when the command fails. On success the tree is synced, the new
        /// selection is scrolled into view and laid out, and it opens in a new tab. When the
        /// library list holds more than 140 rows it is rebuilt, and renaming of the new tab begins.
        /// </summary>
        private void NewScript_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            CommitRenamedText(true);
            KillSearchFind();

            PrepareForNewItem();
            IError error = mWorkspaceModel.ExecuteCommand(ScriptNodeCommand.kNewScript);
            RebuildScriptList(false);

            if (error.OK())
            {
                SyncScriptListAndTabs();
                scriptsTree.ScrollIntoView(scriptsTree.SelectedItem);
                scriptsTree.UpdateLayout();
                this.OpenSelectedScriptsInNewTabs(true, false);
                if (libraryTree.Items.Count > 140)
                {
                    this.RebuildScriptStepList();
                }
                tabBarControl.RenameActiveTab();
            }
        }

        private void NewFolder_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (mShuttingDown  ||  this.IsTabDragging())
                return;

            e.CanExecute = mWorkspaceModel.CanExecuteCommand(ScriptNodeCommand.kNewFolder);
        }

        /// <summary>
        /// Same sequence as a new script, except that no rename is committed first and no tab is
        /// opened. After success the new folder is scrolled into view and laid out before DoRename
        /// is called, so its row already exists.
        /// </summary>
        private void NewFolder_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            KillSearchFind();

            PrepareForNewItem();
            IError error = mWorkspaceModel.ExecuteCommand(ScriptNodeCommand.kNewFolder);
            RebuildScriptList(false);

            if (error.OK())
            {
                SyncScriptListAndTabs();

                scriptsTree.ScrollIntoView(scriptsTree.SelectedItem);
                scriptsTree.UpdateLayout();

                this.DoRename();
            }
        }

        private void NewSeparator_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (mShuttingDown  ||  this.IsTabDragging())
                return;

            e.CanExecute = mWorkspaceModel.CanExecuteCommand(ScriptNodeCommand.kNewSeparator);
        }

        /// <summary>
        /// After a successful insert, keyboard focus moves to the script tree and the new separator
        /// is scrolled into view. The tree's selection-changed handling is then run directly rather
        /// than waiting for an event.
        /// </summary>
        private void NewSeparator_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            KillSearchFind();

            PrepareForNewItem();
            IError error = mWorkspaceModel.ExecuteCommand(ScriptNodeCommand.kNewSeparator);
            RebuildScriptList(false);

            if (error.OK())
            {
                Keyboard.Focus(scriptsTree);
                scriptsTree.ScrollIntoView(scriptsTree.SelectedItem);
                scriptsTree.UpdateLayout();

                handleSelectionChangedInScriptsTree();
            }
        }

        private void Import_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (mShuttingDown  ||  this.IsTabDragging())
                return;

            e.CanExecute = mWorkspaceModel.CanExecuteCommand(ScriptNodeCommand.kImport);
        }

        /// <summary>
        /// Catalog change notifications are ignored while the import runs and are handled once
        /// afterwards, only if the import succeeded. Closing the search and opening problem scripts
        /// in tabs happen whether or not the import succeeded.
        /// </summary>
        private void Import_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            PrepareForNewItem();

            mIgnoreCatalogChangeNotifications = true;

            IError error = mWorkspaceModel.ExecuteCommand(ScriptNodeCommand.kImport);

            mIgnoreCatalogChangeNotifications = false;

            if (error.OK())
            {
                this.HandleCatalogChangeNotification();
            }

            KillSearchFind();
            OpenProblemScriptsInTabs();
        }
    }
}
