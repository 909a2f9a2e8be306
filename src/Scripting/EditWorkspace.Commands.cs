/*
 * Routes the script workspace's WPF command requests, deciding for each command whether it is
 * enabled (CanExecute) and carrying it out (Executed). Most handlers branch on mActivePanel: the
 * Middle or Right panel sends work to the active tab's script view or to fabricControl, while the
 * Left panel or a focused script tree sends it to mWorkspaceModel as a ScriptNodeCommand. Many
 * CanExecute handlers first return without touching e.CanExecute when mShuttingDown is set or a
 * tab is being dragged, which leaves WPF's default of false, and several also stay disabled in
 * modal and button-modal workspaces. Shared flags such as tabBarControl.ActivateAfterDelete,
 * mIgnoreCatalogChangeNotifications and mIgnoreKillFocus are set just around a single call and
 * restored right after it, so their effect is limited to that call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Markup;

namespace WindowsUI.Scripting
{
    /// <summary>
    /// Interaction logic for EditWorkspace
    /// </summary>
    public partial class EditWorkspace : FMWindow
    {
        /// <summary>
        /// Opens each node returned by GetProblemScriptNodes in new tabs, and does nothing when
        /// that array is empty. When exactly one tree item is selected,
        /// tabBarControl.IsSpecialTabMode is turned on only for the duration of this one open and
        /// then turned off again, so the mode never outlasts the batch. With zero or several
        /// selected items the mode is left as it was.
        /// </summary>
        void OpenProblemScriptsInTabs()
        {
            IScriptNode[] problemScriptNodes = mWorkspaceModel.GetProblemScriptNodes();
            // Count() is the LINQ extension on the array, so this is the same test as Length > 0.
            if (problemScriptNodes.Count() > 0)
            {
                // The selection count is read again after the open rather than cached, so the flag
                // is only reset if the count is still one once the tabs have opened.
                if (scriptsTree.SelectedItems.Count == 1)
                    tabBarControl.IsSpecialTabMode = true;

                OpenScriptNodesInNewTabs(problemScriptNodes, true);

                if (scriptsTree.SelectedItems.Count == 1)
                    tabBarControl.IsSpecialTabMode = false;
            }
        }

        /// <summary>
        /// Scans the tree selection and stops at the first item whose mType is Script. An empty
        /// selection, or one that holds only folders or separators, gives false. Every selected
        /// object is cast to ScriptItem by the foreach loop.
        /// </summary>
        private bool HasScriptsInSelection()
        {
            bool hasScriptsInSelection = false;
            foreach (ScriptItem item in scriptsTree.SelectedItems)
            {
                if (item.mType == ScriptItemType.Script)
                {
                    hasScriptsInSelection = true;
                    break;
                }
            }
            return hasScriptsInSelection;
        }

        /// <summary>
        /// The command is enabled only when the script tree has focus and at least one selected
        /// item is a script. Otherwise e.CanExecute keeps its default of false.
        /// </summary>
        private void OpenInNewTab_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (mShuttingDown || IsTabDragging())
                return;

            if (IsScriptTreeFocused())
                e.CanExecute = HasScriptsInSelection();
        }

        private void OpenInNewTab_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            OpenSelectedScriptsInNewTabs();
        }

        /// <summary>
        /// Uses the same rule as OpenInNewTab_CanExecute: the tree must have focus and the
        /// selection must hold at least one script.
        /// </summary>
        private void OpenInNewWindow_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (mShuttingDown || IsTabDragging())
                return;

            if (IsScriptTreeFocused())
                e.CanExecute = HasScriptsInSelection();
        }

        private void OpenInNewWindow_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // ActivateAfterDelete is held false only while the selected scripts are opened in new
            // windows, then set back to true. The same bracket is used around the other tab
            // removals in this file.
            tabBarControl.ActivateAfterDelete = false;
            OpenSelectedScriptsInNewWindows();
            tabBarControl.ActivateAfterDelete = true;
        }

        /// <summary>
        /// Closes the active tab's script and does nothing if there is no active tab. The tab is
        /// marked IsClosing and deleted from the bar first, and the model is told afterwards. In a
        /// secondary window the workspace model closes the view only if IsInWindow reports it,
        /// while the scripting model's window for that view is closed in every case. Every other
        /// workspace type just calls CloseScriptView.
        /// </summary>
        void CloseScript()
        {
            if (tabBarControl.ActiveTab != null)
            {
                // The view is read before DeleteTab, so the view that gets closed is the one for
                // the tab being removed, whatever tab the bar treats as active after the deletion.
                IScriptView scriptView = tabBarControl.ActiveTab.ScriptView.GetScriptView();

                tabBarControl.ActiveTab.IsClosing = true;
                tabBarControl.DeleteTab(tabBarControl.ActiveTab, false);

                if (mWorkspaceType == WorkspaceType.kSecondaryWindow)
                {
                    if (mWorkspaceModel.IsInWindow(scriptView))
                        mWorkspaceModel.CloseScriptView(scriptView);

                    mScriptingModel.CloseWindow(scriptView);
                }
                else
                    mWorkspaceModel.CloseScriptView(scriptView);
            }
        }

        /// <summary>
        /// The command is enabled for every workspace type except kModal and kButtonModal. The
        /// first and last branches both set true, so secondary and main windows behave the same
        /// here.
        /// </summary>
        private void CloseScript_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (mShuttingDown || IsTabDragging())
                return;

            if (mWorkspaceType == WorkspaceType.kSecondaryWindow)
                e.CanExecute = true;
            else if (mWorkspaceType == WorkspaceType.kButtonModal || mWorkspaceType == WorkspaceType.kModal)
                e.CanExecute = false;
            else
                e.CanExecute = true;
        }

        /// <summary>
        /// Commits any tab rename in progress first, so the script's CanClose check sees the final
        /// name. The script is closed only when CanClose returns true, and any open popover is
        /// committed before the tab is removed. When no tab is active, the same command closes the
        /// whole workspace window instead.
        /// </summary>
        private void CloseScript_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (tabBarControl.ActiveTab != null)
            {
                KillTabRename();

                if (tabBarControl.ActiveTab.ScriptView.GetScript().CanClose())
                {
                    CommitPopover();
                    CloseScript();
                }
            }
            else
            {
                CloseWorkspace();
            }
        }
        
        /// <summary>
        /// Enabled only in the main workspace, and only while a tab is active.
        /// </summary>
        void CloseAllScripts_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (mShuttingDown || IsTabDragging())
                return;

            if (mWorkspaceType == WorkspaceType.kMain && tabBarControl.ActiveTab != null)
                e.CanExecute = true;
        }

        /// <summary>
        /// Runs only if the workspace model agrees that every script can be closed. In that case
        /// the popover is committed, every tab is removed, the edit grid is hidden, focus moves to
        /// the left panel, and LoadScript(null) leaves no script loaded. If CanCloseAllScripts
        /// returns false, nothing besides the rename commit happens.
        /// </summary>
        void CloseAllScripts_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            KillTabRename();
            if (mWorkspaceModel.CanCloseAllScripts())
            {
                CommitPopover();
                tabBarControl.DeleteAllTabs();
                ShowEditScriptGrid(Visibility.Hidden);
                SetActivePanel(Panel.Left);
                LoadScript(null);
            }
        }

        /// <summary>
        /// Renaming a tab is allowed whenever an editor panel (Middle or Right) is active and a tab
        /// exists. Otherwise, renaming in the tree requires keyboard focus on a ListBoxItem whose
        /// content is a ScriptItem, plus the model's approval for kRename.
        /// </summary>
        private void Rename_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (mShuttingDown || IsTabDragging())
                return;

            if ((mActivePanel == Panel.Middle || mActivePanel == Panel.Right) && tabBarControl.ActiveTab != null)
            {
                e.CanExecute = true;
            }
            else
            {
                IInputElement focusedElement = FocusManager.GetFocusedElement(this);
                // A focused tree row is checked directly, rather than the tree itself, so focus on
                // the tree control alone does not enable rename.
                if (focusedElement != null && focusedElement is ListBoxItem && ((ListBoxItem)focusedElement).Content is ScriptItem)
                {
                    if (mWorkspaceModel.CanExecuteCommand(ScriptNodeCommand.kRename))
                        e.CanExecute = true;
                }
            }
        }

        /// <summary>
        /// Commits a pending tab rename only when mInTabRename is set and a tab is active. The
        /// script view is captured before CommitRename so that ClearSearchIfNeeded works on the
        /// same tab's view.
        /// </summary>
        void KillTabRename()
        {
            if (mInTabRename && tabBarControl.ActiveTab != null)
            {
                ScriptView scriptView = tabBarControl.ActiveTab.ScriptView;
                tabBarControl.ActiveTab.CommitRename();
                ClearSearchIfNeeded(scriptView);
            }
        }

        /// <summary>
        /// Overlays the renameScript text box on the selected tree row and starts an in-place
        /// rename. Top and height come from the row container translated into manageScriptsGrid
        /// coordinates, and left and right come from the item's text margins. For example, a
        /// separator with TextMarginLeft 40 gets a left margin of 21, and a TextMarginRight of 10
        /// with a visible vertical scroll bar 17 units wide gives a right margin of 27. If nothing
        /// is selected, the method returns without any change.
        /// </summary>
        void DoRename()
        {
            ScriptItem selectedItem = scriptsTree.SelectedItem as ScriptItem;
            if (selectedItem != null)
            {
                // mRenameScript is set before StartRename runs, so the item being renamed is known
                // from this point on.
                mRenameScript = selectedItem;

                // The selected item must have a generated ListBoxItem container, because its
                // position and height are read from that container.
                ListBoxItem listBoxItem = (ListBoxItem)scriptsTree.ItemContainerGenerator.ContainerFromItem(selectedItem);
                Point textLocation = listBoxItem.TranslatePoint(new Point(), manageScriptsGrid);
                renameScript.Height = listBoxItem.ActualHeight;

                Thickness margin = renameScript.Margin;
                margin.Top = textLocation.Y;
                margin.Left = selectedItem.TextMarginLeft;
                if (selectedItem.Type == ScriptItemType.Separator)
                    margin.Left -= 19;
                margin.Right = selectedItem.TextMarginRight;
                // The scroll bar width is added only when the left panel reports a visible scroll
                // bar, so the box never runs under it.
                if (mLeftPanelScrollBarVisibility == Visibility.Visible)
                    margin.Right += SystemParameters.VerticalScrollBarWidth;
                renameScript.Margin = margin;

                // The box is filled and shown only when StartRename returns true. A separator
                // starts with the localized new-script name, and a script starts with its current
                // name.
                if (StartRename())
                {
                    if (selectedItem.Type == ScriptItemType.Separator)
                        renameScript.Text = Strings.GetLocalizedFMString(FMStringIDs.kNewScriptNameStrID);
                    else
                        renameScript.Text = selectedItem.scriptName;

                    // Setting UndoLimit clears the TextBox undo stack. Dropping it to 0 and then
                    // back to -1 (unlimited) throws away undo history from an earlier rename, so
                    // Ctrl+Z cannot bring back stale text.
                    renameScript.UndoLimit = 0;
                    renameScript.UndoLimit = -1;
                    renameScript.SelectAll();

                    // mIgnoreKillFocus is set only across the visibility change and the
                    // Keyboard.Focus call. Any focus-loss handling that runs synchronously inside
                    // those two calls therefore sees the flag set, and later focus changes do not.
                    mIgnoreKillFocus = true;
                    renameScript.Visibility = Visibility.Visible;
                    Keyboard.Focus(renameScript);
                    mIgnoreKillFocus = false;

                    // The comment key binding is unhooked only after the rename box has been shown
                    // and focused, and only when the rename actually started.
                    UnhookCommentKeyBinding();
                }
            }
        }

        /// <summary>
        /// Follows the same panel test as Rename_CanExecute: an editor panel renames the active
        /// tab, and any other panel renames the selected tree item.
        /// </summary>
        private void Rename_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (mActivePanel == Panel.Middle || mActivePanel == Panel.Right)
                tabBarControl.RenameActiveTab();
            else
                DoRename();
        }

        /// <summary>
        /// Modal workspaces disable Run, and secondary windows always allow it. Otherwise the model
        /// decides, provided some panel is active; with Panel.None the command stays false.
        /// </summary>
        private void Run_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (mShuttingDown || IsTabDragging())
                return;

            if (mWorkspaceType == WorkspaceType.kModal || mWorkspaceType == WorkspaceType.kButtonModal)
                e.CanExecute = false;
            else if (mWorkspaceType == WorkspaceType.kSecondaryWindow)
                e.CanExecute = true;
            else if (mActivePanel != Panel.None)
                e.CanExecute = mWorkspaceModel.CanExecuteCommand(ScriptNodeCommand.kRun);
        }

        /// <summary>
        /// With no argument, the workspace model runs the tree selection. Given a view, that view
        /// runs its own script. Both go through ScriptNodeCommand.kRun.
        /// </summary>
        void ExecuteRunOrShiftRun(IScriptView scriptView=null)
        {
            if (scriptView == null)
                mWorkspaceModel.ExecuteCommand(ScriptNodeCommand.kRun);
            else
                scriptView.ExecuteCommand(ScriptNodeCommand.kRun);
        }

        /// <summary>
        /// The active tab's view is run only while an editor panel is active. When the tree panel
        /// is active, or no tab is open, the run goes through the workspace model instead.
        /// </summary>
        private void Run_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            FMScriptTab activeTab = tabBarControl.ActiveTab;
            if (activeTab != null)
            {
                if (mActivePanel == Panel.Middle || mActivePanel == Panel.Right)
                    ExecuteRunOrShiftRun(activeTab.ScriptView.GetScriptView());
                else
                    ExecuteRunOrShiftRun();
            }
            else
            {
                ExecuteRunOrShiftRun();
            }
        }

        /// <summary>
        /// Requires advanced mode and an active panel, and is off in modal workspaces. Enablement
        /// is judged by the kRun check because Debug_Executed starts an ordinary run after opening
        /// the debugger.
        /// </summary>
        private void Debug_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (mShuttingDown || IsTabDragging())
                return;

            if (mWorkspaceType == WorkspaceType.kModal || mWorkspaceType == WorkspaceType.kButtonModal)
                return;

            if (mScriptingModel.IsAdvanced() && mActivePanel != Panel.None)
                e.CanExecute = mWorkspaceModel.CanExecuteCommand(ScriptNodeCommand.kRun);
        }

        private void Debug_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The debugger is opened before the run starts, with true here and false in
            // Debugger_Executed. After that, the view-or-model choice is the same as in
            // Run_Executed.
            mScriptingModel.OpenScriptDebugger(true);
            if (tabBarControl.ActiveTab != null)
            {
                if (mActivePanel == Panel.Middle || mActivePanel == Panel.Right)
                    ExecuteRunOrShiftRun(tabBarControl.ActiveTab.ScriptView.GetScriptView());
                else
                    ExecuteRunOrShiftRun();
            }
            else
            {
                ExecuteRunOrShiftRun();
            }
        }

        /// <summary>
        /// Depends only on advanced mode and a non-modal workspace, not on the active panel or any
        /// selection.
        /// </summary>
        private void Debugger_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (mShuttingDown || IsTabDragging())
                return;

            if (mWorkspaceType == WorkspaceType.kModal || mWorkspaceType == WorkspaceType.kButtonModal)
                return;

            e.CanExecute = mScriptingModel.IsAdvanced();
        }

        private void Debugger_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            mScriptingModel.OpenScriptDebugger(false);
        }

        /// <summary>
        /// In an editor panel, the active tab's view decides, and the result is false when no tab
        /// exists. When the tree has focus, the model decides. With any other focus the command
        /// stays disabled.
        /// </summary>
        private void Print_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (mShuttingDown || IsTabDragging())
                return;

            if (mWorkspaceType == WorkspaceType.kModal || mWorkspaceType == WorkspaceType.kButtonModal)
                return;

            if (mActivePanel == Panel.Middle || mActivePanel == Panel.Right)
                e.CanExecute = tabBarControl.ActiveTab != null ? tabBarControl.ActiveTab.ScriptView.GetScriptView().CanExecuteCommand(ScriptNodeCommand.kPrint) : false;
            else if (IsScriptTreeFocused())
                e.CanExecute = mWorkspaceModel.CanExecuteCommand(ScriptNodeCommand.kPrint);
        }

        /// <summary>
        /// Prints through the active tab's view in an editor panel, skipping the call if
        /// GetScriptView returns null. Otherwise it prints through the workspace model.
        /// </summary>
        private void Print_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (mActivePanel == Panel.Middle || mActivePanel == Panel.Right)
            {
                var scriptView = tabBarControl.ActiveTab.ScriptView.GetScriptView();
                if (scriptView != null)
                    scriptView.ExecuteCommand(ScriptNodeCommand.kPrint);
            }
            else
                mWorkspaceModel.ExecuteCommand(ScriptNodeCommand.kPrint);
        }

        /// <summary>
        /// In an editor panel, Save is enabled only while the active tab's script IsDirty, so an
        /// unchanged script cannot be saved from there. From the tree, the model decides through
        /// kSave.
        /// </summary>
        private void Save_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (mShuttingDown || IsTabDragging())
                return;

            if (mWorkspaceType == WorkspaceType.kModal || mWorkspaceType == WorkspaceType.kButtonModal)
                return;

            if (mActivePanel == Panel.Middle || mActivePanel == Panel.Right)
                e.CanExecute = tabBarControl.ActiveTab != null ? tabBarControl.ActiveTab.ScriptView.GetScript().IsDirty() : false;
            else if (IsScriptTreeFocused())
                e.CanExecute = mWorkspaceModel.CanExecuteCommand(ScriptNodeCommand.kSave);
        }

        /// <summary>
        /// Ends any in-place editing with KillFocus(false) and snapshots the fabric selection. It
        /// then saves either the active script or the tree selection through the model. The
        /// selection is restored only when the save result is OK. When the Middle panel is active,
        /// the tab is refreshed and focus goes back to the fabric; the Right panel gets neither
        /// step.
        /// </summary>
        private void Save_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            KillFocus(false);
            Selection selection = new Selection();
            fabricControl.SaveSelectionInto(selection);
            IError result;
            if (mActivePanel == Panel.Middle || mActivePanel == Panel.Right)
                result = tabBarControl.ActiveTab.ScriptView.GetScript().Save();
            else
                result = mWorkspaceModel.ExecuteCommand(ScriptNodeCommand.kSave);

            if (result.OK())
                fabricControl.RestoreSelectionFrom(selection);

            if (mActivePanel == Panel.Middle)
            {
                RefreshActiveTab();
                fabricControl.SetFocus();
            }
        }

        /// <summary>
        /// Unlike Save, there is no modal exclusion and no panel test: the workspace model alone
        /// decides.
        /// </summary>
        private void SaveAll_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (mShuttingDown || IsTabDragging())
                return;

            e.CanExecute = mWorkspaceModel.CanExecuteCommand(ScriptNodeCommand.kSaveAll);
        }

        /// <summary>
        /// The selection is restored here whatever the SaveAll outcome, because the command's
        /// result is not read.
        /// </summary>
        private void SaveAll_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            KillFocus(false);
            Selection selection = new Selection();
            fabricControl.SaveSelectionInto(selection);
            mWorkspaceModel.ExecuteCommand(ScriptNodeCommand.kSaveAll);
            fabricControl.RestoreSelectionFrom(selection);

            if (mActivePanel == Panel.Middle)
                fabricControl.SetFocus();
        }

        /// <summary>
        /// Same enabling rule as Save_CanExecute, but without the modal-workspace exclusion.
        /// </summary>
        private void Revert_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (mShuttingDown || IsTabDragging())
                return;

            if (mActivePanel == Panel.Middle || mActivePanel == Panel.Right)
                e.CanExecute = tabBarControl.ActiveTab != null ? tabBarControl.ActiveTab.ScriptView.GetScript().IsDirty() : false;
            else if (IsScriptTreeFocused())
                e.CanExecute = mWorkspaceModel.CanExecuteCommand(ScriptNodeCommand.kRevert);
        }

        /// <summary>
        /// KillFocus(false) runs before the revert, so pending in-place edits are ended before the
        /// script's contents are replaced.
        /// </summary>
        private void Revert_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            KillFocus(false);

            if (mActivePanel == Panel.Middle || mActivePanel == Panel.Right)
                tabBarControl.ActiveTab.ScriptView.GetScript().Revert();
            else
                mWorkspaceModel.ExecuteCommand(ScriptNodeCommand.kRevert);
        }

        /// <summary>
        /// Only the main workspace window exposes this command.
        /// </summary>
        private void CloseWorkspace_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (mShuttingDown || IsTabDragging())
                return;

            if (mWorkspaceType == WorkspaceType.kMain)
                e.CanExecute = true;
        }

        /// <summary>
        /// Closes this window. CloseScript_Executed also calls it when no tab is active.
        /// </summary>
        void CloseWorkspace()
        {
            Close();
        }

        private void CloseWorkspace_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            CloseWorkspace();
        }

        /// <summary>
        /// Cut exists only for selected steps in the Middle panel, and script-tree items cannot be
        /// cut.
        /// </summary>
        private void Cut_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (mShuttingDown || IsTabDragging())
                return;

            if (mActivePanel == Panel.Middle && fabricControl.HasSelection())
                e.CanExecute = true;
        }

        private void Cut_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (mActivePanel == Panel.Middle)
            {
                // The popover is committed before cutting, so its pending edit is applied before
                // the selection leaves the script.
                CommitPopover();
                fabricControl.CutSelection();
            }
        }

        /// <summary>
        /// In the Middle panel, copy needs a step selection. When the tree has focus, the model
        /// decides through kCopy.
        /// </summary>
        private void Copy_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (mShuttingDown || IsTabDragging())
                return;

            if (mActivePanel == Panel.Middle)
            {
                if (fabricControl.HasSelection())
                    e.CanExecute = true;
            }
            else if (IsScriptTreeFocused())
                e.CanExecute = mWorkspaceModel.CanExecuteCommand(ScriptNodeCommand.kCopy);
        }

        private void Copy_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (mActivePanel == Panel.Middle)
                fabricControl.CopySelection();
            else if (IsScriptTreeFocused())
                mWorkspaceModel.ExecuteCommand(ScriptNodeCommand.kCopy);
        }

        /// <summary>
        /// Uses the same rule as Copy: a step selection in the Middle panel, or the model's
        /// kDuplicate check when the tree has focus.
        /// </summary>
        private void Duplicate_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (mShuttingDown || IsTabDragging())
                return;

            if (mActivePanel == Panel.Middle)
            {
                if (fabricControl.HasSelection())
                    e.CanExecute = true;
            }
            else if (IsScriptTreeFocused())
                e.CanExecute = mWorkspaceModel.CanExecuteCommand(ScriptNodeCommand.kDuplicate);
        }

        /// <summary>
        /// Duplicating in the Middle panel copies selected steps inside the script. From the tree,
        /// it duplicates script nodes, rebuilds the script list with false, and calls
        /// ShowPreviewTab(false).
        /// </summary>
        private void Duplicate_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (mActivePanel == Panel.Middle)
            {
                KillFocus(false);
                fabricControl.DuplicateSelection();
            }
            else if (IsScriptTreeFocused())
            {
                mWorkspaceModel.ExecuteCommand(ScriptNodeCommand.kDuplicate);
                RebuildScriptList(false);
                ShowPreviewTab(false);
            }
        }

        private void ShiftDuplicate_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (mShuttingDown || IsTabDragging())
                return;

            if (mActivePanel == Panel.Middle)
            {
                if (fabricControl.HasSelection())
                    e.CanExecute = true;
            }
            else if (IsScriptTreeFocused())
                e.CanExecute = mWorkspaceModel.CanExecuteCommand(ScriptNodeCommand.kShiftDuplicate);
        }

        /// <summary>
        /// In the Middle panel this does exactly what Duplicate does. From the tree it runs
        /// kShiftDuplicate and rebuilds the list, but does not touch the preview tab.
        /// </summary>
        private void ShiftDuplicate_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (mActivePanel == Panel.Middle)
            {
                KillFocus(false);
                fabricControl.DuplicateSelection();
            }
            else if (IsScriptTreeFocused())
            {
                mWorkspaceModel.ExecuteCommand(ScriptNodeCommand.kShiftDuplicate);
                RebuildScriptList(false);
            }
        }

        /// <summary>
        /// e.CanExecute is reset to false explicitly, so only the Middle panel can enable Undo.
        /// During a tab rename, the tab name text box's CanUndo decides. Otherwise the active
        /// script's CanUndo decides, and the result is false when there is no tab.
        /// </summary>
        private void Undo_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (mShuttingDown || IsTabDragging())
                return;

            e.CanExecute = false;

            if (mActivePanel == Panel.Middle)
            {
                if (mInTabRename)
                    e.CanExecute = tabBarControl.ActiveTab.tabName.CanUndo;
                else
                    e.CanExecute = tabBarControl.ActiveTab != null ? tabBarControl.ActiveTab.ScriptView.GetScriptView().GetScript().CanUndo() : false;
            }
        }

        /// <summary>
        /// Mirrors Undo_CanExecute, using CanRedo on either the tab name box or the script.
        /// </summary>
        private void Redo_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (mShuttingDown || IsTabDragging())
                return;

            e.CanExecute = false;

            if (mActivePanel == Panel.Middle)
            {
                if (mInTabRename)
                    e.CanExecute = tabBarControl.ActiveTab.tabName.CanRedo;
                else
                    e.CanExecute = tabBarControl.ActiveTab != null ? tabBarControl.ActiveTab.ScriptView.GetScriptView().GetScript().CanRedo() : false;
            }
        }

        /// <summary>
        /// Acts only in the Middle panel outside a tab rename. Focus is killed first so that the
        /// fabric undoes committed state; during a rename this handler does nothing.
        /// </summary>
        private void Undo_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (mActivePanel == Panel.Middle && !mInTabRename)
            {
                KillFocus(false);
                fabricControl.DoUndo();
            }
        }

        /// <summary>
        /// Same conditions and order as Undo_Executed, but calls DoRedo.
        /// </summary>
        private void Redo_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (mActivePanel == Panel.Middle && !mInTabRename)
            {
                KillFocus(false);
                fabricControl.DoRedo();
            }
        }

        /// <summary>
        /// In the Middle panel, the active script's CanPasteSteps decides. In other panels, when
        /// the script management UI is not visible, the model's kPaste check applies whatever has
        /// focus. When that UI is visible, the tree must have focus.
        /// </summary>
        private void Paste_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (mShuttingDown || IsTabDragging())
                return;

            if (mActivePanel == Panel.Middle)
            {
                e.CanExecute = tabBarControl.ActiveTab != null ? tabBarControl.ActiveTab.ScriptView.GetScriptView().GetScript().CanPasteSteps() : false;
            }
            else
            {
                if (mScriptManagementUIVisibility != Visibility.Visible)
                {
                    e.CanExecute = mWorkspaceModel.CanExecuteCommand(ScriptNodeCommand.kPaste);
                }
                else if (IsScriptTreeFocused())
                    e.CanExecute = mWorkspaceModel.CanExecuteCommand(ScriptNodeCommand.kPaste);
            }
        }

        /// <summary>
        /// Pastes script nodes with catalog-change notifications suppressed, then processes a
        /// single HandleCatalogChangeNotification, but only if the paste succeeded. With one
        /// selected item, the preview tab is shown only when problem nodes exist. With any other
        /// selection count, the problem scripts are opened in tabs instead. The list and tabs are
        /// synced last in every case.
        /// </summary>
        void PasteScript()
        {
            // The flag is cleared right after ExecuteCommand, so catalog notifications are muted
            // only during the paste call itself.
            mIgnoreCatalogChangeNotifications = true;
            IError result = mWorkspaceModel.ExecuteCommand(ScriptNodeCommand.kPaste);
            mIgnoreCatalogChangeNotifications = false;

            if (result.OK())
                HandleCatalogChangeNotification();

            IScriptNode[] problemScriptNodes = mWorkspaceModel.GetProblemScriptNodes();
            if (scriptsTree.SelectedItems.Count == 1)
                ShowPreviewTab(problemScriptNodes.Count() > 0);
            else
                OpenProblemScriptsInTabs();

            SyncScriptListAndTabs();
        }

        /// <summary>
        /// Pastes steps into the fabric in the Middle panel. Otherwise it pastes scripts under the
        /// same visibility and focus rule as Paste_CanExecute; both non-Middle branches call
        /// PasteScript.
        /// </summary>
        private void Paste_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (mActivePanel == Panel.Middle)
            {
                KillFocus(false);
                fabricControl.PasteSteps();
            }
            else
            {
                if (mScriptManagementUIVisibility != Visibility.Visible)
                {
                    PasteScript();
                }
                else if (IsScriptTreeFocused())
                {
                    PasteScript();
                }
            }
        }
        
        /// <summary>
        /// In the Middle panel, a step selection enables Delete. Elsewhere, focus on the tree or on
        /// a row holding a ScriptItem defers to the model's kDelete check. A focused TextBox with a
        /// non-empty selection also enables it, and any other focus leaves it false.
        /// </summary>
        private void Delete_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (mShuttingDown || IsTabDragging())
                return;

            if (mActivePanel == Panel.Middle)
                e.CanExecute = fabricControl.HasSelection();
            else
            {
                IInputElement focusedElement = FocusManager.GetFocusedElement(this);
                if (focusedElement != null)
                {
                    if (focusedElement == scriptsTree || (focusedElement is ListBoxItem && ((ListBoxItem)focusedElement).Content is ScriptItem))
                    {
                        e.CanExecute = mWorkspaceModel.CanExecuteCommand(ScriptNodeCommand.kDelete);
                    }
                    else if (focusedElement is TextBox && ((TextBox)focusedElement).SelectionLength > 0)
                        e.CanExecute = true;
                }
            }
        }

        /// <summary>
        /// Collects the open script views under a node. A folder is walked recursively through
        /// GetAllChildren, and any other node contributes its own view. Nodes with no open view
        /// (GetScriptView returns null) are skipped. scriptViewKeys keeps each view to one entry:
        /// if a folder and a script inside it are both selected, that script's view is added once.
        /// GetType here is the node's own int-returning method, compared with ScriptItemType
        /// values, not object.GetType.
        /// </summary>
        void addViewsToCloseList(List<IScriptView> scriptViews, List<string> scriptViewKeys, IScriptNode parent)
        {
            if (parent.GetType() == (int)ScriptItemType.Folder)
            {
                IScriptNode[] scriptNodes = parent.GetAllChildren();
                foreach (IScriptNode node in scriptNodes)
                {
                    if (node != null && node.GetType() == (int)ScriptItemType.Folder)
                    {
                        addViewsToCloseList(scriptViews, scriptViewKeys, node);
                    }
                    else
                    {
                        IScriptView scriptView = mWorkspaceModel.GetScriptView(node);
                        if (scriptView != null && !scriptViewKeys.Contains(scriptView.GetKey()))
                        {
                            scriptViewKeys.Add(scriptView.GetKey());
                            scriptViews.Add(scriptView);
                        }
                    }
                }
            }
            else
            {
                IScriptView scriptView = mWorkspaceModel.GetScriptView(parent);
                if (scriptView != null && !scriptViewKeys.Contains(scriptView.GetKey()))
                {
                    scriptViewKeys.Add(scriptView.GetKey());
                    scriptViews.Add(scriptView);
                }
            }
        }

        /// <summary>
        /// In the Middle panel, deletes the selected steps after ending in-place editing. From the
        /// tree, it deletes the selected script nodes through the model, and a focused TextBox just
        /// has its selected text removed.
        /// </summary>
        private void Delete_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (mActivePanel == Panel.Middle)
            {
                KillFocus(false);
                fabricControl.DeleteSelection();
            }
            else
            {
                IInputElement focusedElement = FocusManager.GetFocusedElement(this);
                if (focusedElement != null)
                {
                    if (focusedElement == scriptsTree || (focusedElement is ListBoxItem && ((ListBoxItem)focusedElement).Content is ScriptItem))
                    {
                        // The views of the selected nodes, including everything under selected
                        // folders, are gathered before kDelete runs, while those nodes are still
                        // present.
                        List<IScriptView> scriptViews = new List<IScriptView>();
                        List<string> scriptViewKeys = new List<string>();

                        foreach (ScriptItem selectedItem in scriptsTree.SelectedItems)
                        {
                            IScriptNode parent = selectedItem.ScriptNode;
                            addViewsToCloseList(scriptViews, scriptViewKeys, parent);
                        }

                        // mIgnoreNextKeyUp is set before the delete command, so it is already set
                        // when the key release that follows this key press arrives.
                        mIgnoreNextKeyUp = true;
                        mWorkspaceModel.ExecuteCommand(ScriptNodeCommand.kDelete);

                        // ActivateAfterDelete is held false only while the catalog change is
                        // processed, then restored to true.
                        tabBarControl.ActivateAfterDelete = false;
                        HandleCatalogChangeNotification();
                        tabBarControl.ActivateAfterDelete = true;

                        FocusLeftPanel();
                        SyncScriptListAndTabs();

                        // After syncing, if exactly one item is still selected and it is a script,
                        // ShowPreviewTab(false) is called.
                        if (scriptsTree.SelectedItems.Count == 1 && ((ScriptItem)scriptsTree.SelectedItem).Type == ScriptItemType.Script)
                            ShowPreviewTab(false);
                    }
                    else if (focusedElement is TextBox)
                    {
                        ((focusedElement as TextBox)).SelectedText = "";
                    }
                }
            }
        }

        /// <summary>
        /// Enabled only when the Left panel is active and the script management UI is visible.
        /// Focus on a ListBoxItem holding a ScriptStepItem also leaves it false, and any early
        /// return keeps WPF's default of false.
        /// </summary>
        private void SelectAll_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (mShuttingDown || IsTabDragging())
                return;

            if (mActivePanel == Panel.None)
                return;

            if (mScriptManagementUIVisibility != Visibility.Visible)
                return;

            e.CanExecute = false;

            IInputElement focusedElement = FocusManager.GetFocusedElement(this);
            if (focusedElement != null && focusedElement is ListBoxItem && ((ListBoxItem)focusedElement).Content is ScriptStepItem)
                return;

            if (mActivePanel == Panel.Left)
                e.CanExecute = true;
        }

        /// <summary>
        /// In the Middle panel, selects all steps after ending in-place editing. Otherwise it
        /// selects every tree item when focus is on the tree, on a ScriptItem row, or on any
        /// element nested inside such a row.
        /// </summary>
        private void SelectAll_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (mActivePanel == Panel.Middle)
            {
                KillFocus(false);
                fabricControl.SelectAll();
            }
            else
            {
                IInputElement focusedElement = FocusManager.GetFocusedElement(this);
                if (focusedElement != null)
                {
                    if (focusedElement == scriptsTree || (focusedElement is ListBoxItem && ((ListBoxItem)focusedElement).Content is ScriptItem))
                    {
                        scriptsTree.SelectAll();
                    }
                    else
                    {
                        // Figure out if the cursor is in an item in the scripts tree
                        // and select all that if found
                        DependencyObject parent = focusedElement as DependencyObject;

                        // Walks up the visual tree from the focused element to the nearest
                        // ListBoxItem. For example, a TextBox inside a tree row resolves to that
                        // row.
                        while (parent != null && !(parent is ListBoxItem))
                            parent = VisualTreeHelper.GetParent(parent);

                        if (parent != null && ((ListBoxItem)parent).Content is ScriptItem)
                            scriptsTree.SelectAll();
                    }
                }
            }
        }

        /// <summary>
        /// Requires the Middle panel, a step selection, and advanced mode.
        /// </summary>
        private void Disable_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (mShuttingDown || IsTabDragging())
                return;

            if (mActivePanel == Panel.Middle && fabricControl.HasSelection() && mScriptingModel.IsAdvanced())
                e.CanExecute = true;
        }

        private void Disable_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            KillFocus(false);
            fabricControl.DisableSelection();
        }

        /// <summary>
        /// Same three conditions as Disable_CanExecute, plus the workspace must not be modal or
        /// button-modal.
        /// </summary>
        private void ToggleBreakpoint_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (mShuttingDown || IsTabDragging())
                return;

            if (mActivePanel == Panel.Middle && fabricControl.HasSelection() && mScriptingModel.IsAdvanced())
                if (mWorkspaceType != WorkspaceType.kButtonModal && mWorkspaceType != WorkspaceType.kModal)
                    e.CanExecute = true;
        }

        private void ToggleBreakpoint_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            fabricControl.ToggleBreakpointsOnSelection();
        }

        private void MinimizeAll_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            mScriptingModel.MinimizeAllWindows();
        }

        /// <summary>
        /// Needs at least two tabs and an active one, so cycling always lands on a different tab.
        /// This handler checks no shutdown flag, only tab dragging.
        /// </summary>
        private void SelectNextTab_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (tabBarControl.TabCount > 1 && tabBarControl.ActiveTab != null && !IsTabDragging())
                e.CanExecute = true;
        }

        private void SelectNextTab_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            tabBarControl.SelectNextTab();
        }

        /// <summary>
        /// Uses the same rule as SelectNextTab_CanExecute: more than one tab, an active tab, and no
        /// drag in progress.
        /// </summary>
        private void SelectPreviousTab_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (tabBarControl.TabCount > 1 && tabBarControl.ActiveTab != null && !IsTabDragging())
                e.CanExecute = true;
        }

        private void SelectPreviousTab_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            tabBarControl.SelectPreviousTab();
        }

        /// <summary>
        /// Requires an active tab and no tab drag in progress.
        /// </summary>
        private void MoveTabToNewWindow_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (tabBarControl.TabCount > 0 && tabBarControl.ActiveTab != null && !IsTabDragging())
                e.CanExecute = true;
        }

        /// <summary>
        /// Captures the active view before its tab is deleted, removes the tab with
        /// ActivateAfterDelete held false, restores the flag, and only then opens a secondary
        /// window for the captured view.
        /// </summary>
        private void MoveTabToNewWindow_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            IScriptView scriptView = tabBarControl.ActiveTab.ScriptView.GetScriptView();
            tabBarControl.ActivateAfterDelete = false;
            tabBarControl.DeleteTab(tabBarControl.ActiveTab, false);
            tabBarControl.ActivateAfterDelete = true;
            CreateSecondaryWindow(scriptView);
        }
    }
}
