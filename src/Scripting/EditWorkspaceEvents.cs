/*
 * Handles the event side of the script editing window: key, mouse, drag, menu, tab bar and window
 * lifecycle events. Most handlers read and change the window's shared state, such as the left and
 * right panel flags, the active panel, and the rename and closing flags, and then call helpers
 * that rebuild the script list or the step list. Tab activation, reveal and closing keep the
 * script list on the left in step with the tab bar and the fabric control in the middle. Panel
 * visibility and width preferences are stored under the current user's registry, in the
 * application key's ScriptWorkspace subkey.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using System.Windows.Documents;
using System.Windows.Automation;
using System.Windows.Controls.Primitives;
using WindowsUI.Common;

namespace WindowsUI.Scripting
{
	public partial class EditWorkspace : FMWindow
	{
		/// <summary>
		/// Enter opens the selected scripts, the context-menu key shows the item menu, and
		/// navigation keys refresh the preview tab. Nothing happens while the left panel is hidden.
		/// </summary>
		private void scriptsTree_KeyUp(object sender, KeyEventArgs e)
        {
            if (!mIsLeftPanelShown)
                return;

            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                // mIgnoreNextKeyUp lets one Enter key-up pass without opening scripts. The flag is
                // reset here, so only the first Enter after it is set is ignored.
                if (mIgnoreNextKeyUp)
                {
                    mIgnoreNextKeyUp = false;
                    return;
                }
                OpenSelectedScripts(true);
            }
            else if (e.Key == Key.Apps)
            {
                // The key is marked handled before the selection check, so with nothing selected
                // the key is still consumed and no menu opens.
                e.Handled = true;
                if (scriptsTree.SelectedItems.Count == 0)
                    return;

                ContextMenu contextMenu = contextMenu_GetMenuWithUpdatedItems(sender, false);

                ScriptItem item = scriptsTree.SelectedItem as ScriptItem;
                // The menu is anchored to the selected row's container. It opens just below that
                // row (VerticalOffset is the row height) and 100 pixels in from its left edge.
                ListBoxItem listBoxItem = (ListBoxItem)scriptsTree.ItemContainerGenerator.ContainerFromItem(item);
                contextMenu.PlacementTarget = listBoxItem;
                contextMenu.Placement = PlacementMode.Relative;
                contextMenu.VerticalOffset = listBoxItem.ActualHeight;
                contextMenu.HorizontalOffset = 100;
                OpenContextMenu(contextMenu);
            }
            else if (e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.Home || e.Key == Key.End)
            {
                // This is mainly for when user selects the top most item in the tree with a Shift-Up
                // After this the IsSelected is not set properly for the top most item
                ShowPreviewTab(false);
                return;
            }
        }

		private void Window_GiveFeedback(object sender, GiveFeedbackEventArgs e)
		{
			// The insertion marker is cleared only when the drop would be refused and the fabric
			// control is not dragging, so the fabric control's own drag feedback is left alone.
			if (e.Effects == System.Windows.DragDropEffects.None && !fabricControl.IsDragging)
			{
				if (mInsertionAdorner != null)
				{
					mInsertionAdorner.ClearFeedback();
				}
			}
		}

		private void Window_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
		{
			// Pressing Escape during a drag cancels it; otherwise the default drag action
			// continues.
			if (e.EscapePressed)
			{
				e.Action = DragAction.Cancel;
			}
		}

		private void externalHelp_Click(object sender, RoutedEventArgs e)
		{
			ShowExternalHelp();
		}

		private void scriptsTree_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// A height change can make the vertical scroll bar appear or disappear, which changes
			// the usable width; a width change always requires the rows to be resized.
			if (e.HeightChanged)
			{
				HandleLeftPanelResize();
			}
			if (e.WidthChanged)
			{
				ResizeLeftPanelItems();
			}
		}

		/// <summary>
		/// Recomputes item widths only when the list's vertical scroll bar visibility has changed
		/// since the last check.
		/// </summary>
		private void HandleLeftPanelResize()
		{
			// The layout is forced first so that ComputedVerticalScrollBarVisibility reflects the
			// new height rather than the previous layout pass.
			scriptsTree.UpdateLayout();

			Visibility scrollBarVisibility = Visibility.Collapsed;
			// If no ScrollViewer is found in the list template, the scroll bar is treated as
			// collapsed.
			ScrollViewer sv = Common.Helper.FindVisualChild<ScrollViewer>(scriptsTree);
			if (sv != null)
				scrollBarVisibility = sv.ComputedVerticalScrollBarVisibility;

			if (scrollBarVisibility != mLeftPanelScrollBarVisibility)
			{
				mLeftPanelScrollBarVisibility = scrollBarVisibility;
				ResizeLeftPanelItems();
			}
		}

		/// <summary>
		/// Every top-level row in scriptsTree gets the same width, computed once by
		/// GetLeftPanelItemWidth.
		/// </summary>
		private void ResizeLeftPanelItems()
		{
			double newWidth = GetLeftPanelItemWidth();

			foreach (ScriptItem item in scriptsTree.Items)
			{
				item.SetItemWidth(newWidth);
			}
		}

		/// <summary>
		/// Returns the list's actual width, minus the system scroll bar width when the bar is
		/// visible. For example, 250 wide with a visible 17-pixel bar gives 233.
		/// </summary>
		private double GetLeftPanelItemWidth()
		{
			double newWidth = scriptsTree.ActualWidth;
			if (mLeftPanelScrollBarVisibility == Visibility.Visible)
			{
				newWidth -= SystemParameters.VerticalScrollBarWidth;
			}
			return newWidth;
		}

		private void leftSplitter_DragCompleted(object sender, DragCompletedEventArgs e)
		{
			// The width is saved only when a splitter drag finishes, not on every intermediate
			// move.
			SetLeftPanelWidthPref(leftPanel.Width);
		}

		private void mainMenuWindow_ItemClicked(object sender, EventArgs e)
		{
			// Each window entry carries its IWindow in Tag, set when the Window menu is rebuilt in
			// mainMenuWindow_SubmenuOpened.
			IWindow w = (sender as MenuItem).Tag as IWindow;
			w.Activate();
		}

		/// <summary>
		/// The first eight items are the menu's fixed entries. Everything after them is the window
		/// list from the previous opening, so it is removed and rebuilt each time, with the active
		/// window checked.
		/// </summary>
		private void mainMenuWindow_SubmenuOpened(object sender, RoutedEventArgs e)
		{
			// clear out old open windows
			if (mainMenuWindow.Items.Count > 8)
			{
				// Removes from the end backwards so that the indexes still to be removed stay
				// valid; index 8 and above covers the separator and window entries added on the
				// last opening.
				for (int i = mainMenuWindow.Items.Count - 1; i >= 8; i--)
				{
					mainMenuWindow.Items.RemoveAt(i);
				}
			}

			// The separator sits at index 8, so it is also removed and re-added on every opening.
			mainMenuWindow.Items.Add(new Separator());

			// get list of windows (regardless of type)
			foreach (IWindow window in mScriptingModel.GetWindows())
			{
				MenuItem item = new MenuItem();
				item.Header = window.GetName();
				item.Tag = window;
				item.Click += new RoutedEventHandler(mainMenuWindow_ItemClicked);
				// A check mark shows which listed window is currently active.
				item.IsChecked = window.IsActive();

				mainMenuWindow.Items.Add(item);
			}
		}

		private void mainMenuEdit_SubmenuOpened(object sender, RoutedEventArgs e)
		{
			// During a tab rename the Undo and Redo items show plain localized labels. Otherwise
			// the fabric control supplies the command text, passing false when the middle panel is
			// active and true for the other panels.
			if (mInTabRename)
				menuMainUndo.Header = Strings.GetLocalizedFMString(FMStringIDs.kUndoStrID);
			else if (mActivePanel == Panel.Middle)
				menuMainUndo.Header = fabricControl.GetUndoCommandText(false);
			else
				menuMainUndo.Header = fabricControl.GetUndoCommandText(true);

			if (mInTabRename)
				menuMainRedo.Header = Strings.GetLocalizedFMString(FMStringIDs.kRedoStrID);
			else if (mActivePanel == Panel.Middle)
				menuMainRedo.Header = fabricControl.GetRedoCommandText(false);
			else
				menuMainRedo.Header = fabricControl.GetRedoCommandText(true);

			// The disable-steps label is always taken from the fabric control, whatever the rename
			// state.
			menuMainDisable.Header = fabricControl.GetDisableStepsCommandText();
		}

		private string GetShowHideScriptsText()
		{
			// "Hide" is offered only when the script management UI is visible and the left panel
			// is shown; in every other state the menu offers "Show".
			if (mScriptManagementUIVisibility == Visibility.Visible && mIsLeftPanelShown)
				return Strings.GetLocalizedFMString(FMStringIDs.kFMScriptWorkspaceMenuViewHideScriptsID);
			return Strings.GetLocalizedFMString(FMStringIDs.kFMScriptWorkspaceMenuViewShowScriptsID);
		}

		private string GetShowHideStepsText()
		{
			// Same rule as for scripts, but based on the right panel.
			if (mScriptManagementUIVisibility == Visibility.Visible && mIsRightPanelShown)
				return Strings.GetLocalizedFMString(FMStringIDs.kFMScriptWorkspaceMenuViewHideStepsID);
			return Strings.GetLocalizedFMString(FMStringIDs.kFMScriptWorkspaceMenuViewShowStepsID);
		}

		private void mainMenuView_SubmenuOpened(object sender, RoutedEventArgs e)
		{
			menuMainViewShowHideScripts.Header = GetShowHideScriptsText();
			menuMainViewShowHideSteps.Header = GetShowHideStepsText();
		}

		private void fabricControl_HandleQueuedUpdate(object sender, EventArgs e)
		{
			// The flag is cleared before the catalog change is handled, so a notification queued
			// while it is being handled sets the flag again for the next update.
			if (fabricControl.HasQueuedNotifications)
			{
				fabricControl.HasQueuedNotifications = false;
				HandleCatalogChangeNotification();
			}
		}

		private void tabBarControl_TabActivated(object sender, FMTab.TabEventArgs e)
		{
			// mInTabActivation stays true for the whole activation and is cleared only at the end,
			// so code called from here can tell it is running inside a tab switch.
			mInTabActivation = true;

			FMScriptTab tab = tabBarControl.ActiveTab;
			if (tab != null)
				Strings.Log("Activating " + tab.ScriptView.GetScript().GetName());
			ClearSearchIfNeeded(tab.ScriptView);

			// Reveals the new tab's script in the left list before the script is loaded into the
			// fabric control.
			tabBarControl_TabRevealActive(sender, e);

			// panel active must be calculated before LoadScript so that the cursor is in the right pane
			if (!tabBarControl.IsSpecialTabMode && tabBarControl.ActiveTab != null && !mInNotification)
				SetActivePanel(Panel.Middle);
			LoadScript(tab.ScriptView, false, true);

			// Records the activated tab's script view as the model's selected view.
			mWorkspaceModel.SetSelectedScriptView(tab.ScriptView.GetScriptView());

			if (tabBarControl.ActiveTab != null)
			{
				string scriptName = tab.ScriptView.GetScript().GetName();
				// Keeps the tab caption in step with the script's current name and repaints the
				// tab bar only when they differ.
				if (scriptName != tab.ScriptView.TabName)
				{
					tab.ScriptView.TabName = scriptName;
					tabBarControl.InvalidateVisual();
				}
			}

			mInTabActivation = false;
		}

		private void tabBarControl_TabDeactivated(object sender, FMTab.TabEventArgs e)
		{
			FMScriptTab tab = tabBarControl.ActiveTab;
			if (tab != null)
				Strings.Log("Deactivating " + tab.ScriptView.GetScript().GetName());
			// The fabric control's selection is saved into the outgoing tab's view before the
			// fabric control is detached from it, so the selection can be restored when the tab is
			// activated again.
			fabricControl.SaveSelectionInto(tab.ScriptView.Selection);
			fabricControl.SetScriptView(null);
		}

		private void tabBarControl_TabRenaming(object sender, FMTab.TabEventArgs e)
		{
			// The comment key binding is removed while the tab's name is being edited and is put
			// back in OnTabRenamed.
			UnhookCommentKeyBinding();
			mInTabRename = true;
		}

		/// <summary>
		/// Shared end of a tab rename. result is true when the new name was accepted and false when
		/// the edit was abandoned.
		/// </summary>
		private void OnTabRenamed(bool result, FMTab.TabEventArgs e)
		{
			// When the window is closing, it returns before doing anything else, so the comment
			// key binding is not rehooked.
			if (mIsClosing)
				return;

			if (mInTabRename)
			{
				mInTabRename = false;

				// e.Index is checked against the current tab count before the tab list is indexed.
				if (tabBarControl.TabCount > 0 && e.Index < tabBarControl.TabCount)
				{
					FMScriptTab tab = tabBarControl.GetAllTabs()[e.Index] as FMScriptTab;
					if (result)
					{
						// A preview tab that has been renamed stops being the model's preview
						// view.
						if (tab != null && mWorkspaceModel.IsPreviewScriptView(tab.ScriptView.GetScriptView()))
							mWorkspaceModel.SetPreviewScriptView(null);
						ClearSearchIfNeeded(tab.ScriptView);
					}
					else
					{
						// A rejected rename ends the script's pending edit through AbortEditing.
						tab.ScriptView.GetScript().AbortEditing();
					}
				}

				// Whatever the result, names are refreshed and focus and the active panel return
				// to the fabric control in the middle.
				tabBarControl.RefreshNames();
				fabricControl.SetFocus();
				SetActivePanel(Panel.Middle);
			}

			// Rehooked even when no rename was in progress, because this line is outside the
			// mInTabRename block.
			RehookCommentKeyBinding();
		}

		private void tabBarControl_TabRenamed(object sender, FMTab.TabEventArgs e)
		{
			OnTabRenamed(true, e);
		}

		private void tabBarControl_TabNotRenamed(object sender, FMTab.TabEventArgs e)
		{
			OnTabRenamed(false, e);
		}

		private void tabBarControl_TabClosing(object sender, FMTab.TabEventArgs e)
		{
			// Any open popover and any pending name edit are committed before the tab goes away.
			CommitPopover();
			CommitRenamedText(true);
		}

		private void tabBarControl_TabClosed(object sender, FMTab.TabEventArgs e)
		{
			// fabricControl.HasChanged() is true in cases where the fabric control was used after
			// the last save to the script, even if the focus is on the tab bar so we need to
			// explicitly make the fabric control forget the scriptview it was last responsible for
			fabricControl.SetScriptView(null);

			// The script list is rebuilt only when the closed tab's script was also removed from
			// the list.
			if (e.DeleteFromList)
				RebuildScriptList(false);

			if (tabBarControl.TabCount == 0)
			{
				// With no tabs left, the editing grid is hidden and the left panel is forced
				// visible.
				ShowEditScriptGrid(Visibility.Hidden);
				if (!mIsLeftPanelShown)
					ShowLeftPanel(true);

				// if we're rebuilding the tree as a result of pressing Escape
				// when the tree was filtered to show only the now-closed scripts,
				// then the tree will now be empty, so clear its selection
				if (tabBarControl.ActiveTab == null)
				{
					if (mWorkspaceType == WorkspaceType.kMain)
					{
						scriptsTree.UnselectAll();
					}
				}
			}
		}

		/// <summary>
		/// Shows the left panel, activates the tab at e.Index if it is not already active, then
		/// rebuilds the script list and focuses the selected row.
		/// </summary>
		private void tabBarControl_TabReveal(object sender, FMTab.TabEventArgs e)
		{
			// show left panel in case it is hidden
			if (!mIsLeftPanelShown)
				ShowLeftPanel(true);

			// reveal the clicked tab
			if (e.Index != -1)
			{
				FMScriptTab t = tabBarControl.GetAllTabs()[e.Index] as FMScriptTab;

				if (t != null)
				{
					if (t != tabBarControl.ActiveTab)
						tabBarControl.ActivateTab(e.Index);

					// drawBlueLine is cleared on the revealed tab, and the tab bar is repainted to
					// show the change.
					t.drawBlueLine = false;
					tabBarControl.InvalidateVisual();
				}

			}

			RebuildScriptList(false);

			// Make sure that the list box has actually repainted
			if (scriptsTree.SelectedItems.Count > 0)
			{
				scriptsTree.ScrollIntoView(scriptsTree.Items.GetItemAt(scriptsTree.SelectedIndex));

				// Keyboard focus goes to the row container of the selected item, not to the list
				// as a whole.
				Keyboard.Focus((ListBoxItem)scriptsTree.ItemContainerGenerator.ContainerFromItem(scriptsTree.SelectedItem));
			}

		}

		/// <summary>
		/// Walks a folder's children depth first, looking for a selected script. Each folder on the
		/// path to it is expanded, and the method returns true when one is found. depth grows by
		/// one for each child visited at this level, and nested calls start from the parent's
		/// running count, so idx is advanced by that count. For example, a folder at row 3 whose
		/// second child is selected gives idx = 3 + 2 = 5.
		/// </summary>
		bool SearchFolder(IScriptNode rootNode, int depth, ref int idx)
		{
			foreach (IScriptNode node in rootNode.GetAllChildren())
			{
				++depth;
				if (node != null)
				{
					if (node.GetType() == (int)ScriptItemType.Folder)
					{
						if (SearchFolder(node, depth, ref idx) == true)
						{
							node.Expand();
							return true;
						}
					}
					else if (node.GetType() == (int)ScriptItemType.Script)
					{
						if (node.IsSelected())
						{
							idx += depth;
							return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// In the main workspace only, reveals the active tab's script in the tree and then finds
		/// the row index of the selected script, looking inside collapsed folders too.
		/// </summary>
		private void tabBarControl_TabRevealActive(object sender, FMTab.TabEventArgs e)
		{
			if (mWorkspaceType == WorkspaceType.kMain)
			{
				if (tabBarControl.ActiveTab != null)
				{
					tabBarControl.ActiveTab.ScriptView.GetScriptView().RevealInTree();
				}

				// foundIndex stays -1 when no top-level row and no script inside a collapsed
				// folder is selected.
				int foundIndex = -1;
				for (int x = 0; x < scriptsTree.Items.Count; x++)
				{
					ScriptItem item = (ScriptItem)scriptsTree.Items[x];
					// Collapsed folders are searched through their script nodes because their
					// children have no rows yet. The folder is expanded once the selected script
					// is found inside it.
					if ((item.Type == ScriptItemType.Folder) && (item.Expanded == false))
					{
						int idx = x;
						if (SearchFolder(item.ScriptNode, 0, ref idx))
						{
							foundIndex = idx;
							ExpandFolder(item);
							break;
						}
					}
					else if (item.ScriptNode != null &&
						item.ScriptNode.IsSelected())
					{
						foundIndex = x;
						break;
					}
				}

				// to avoid an endless loop and waiting for the scriptList to render, we'll sync the scriptListAndTabs again
				// since the control might not be fully processed until this method completes
				if (scriptsTree.SelectedItems.Count == 1 && foundIndex == scriptsTree.SelectedIndex)
				{
					SyncScriptListAndTabs();
					return;
				}

				// mInvalidScript is true only around this sync call and the selection update that
				// follows, and is cleared at the end of the method.
				if (foundIndex == -1)
				{
					mInvalidScript = true;
					SyncScriptListAndTabs();
				}

				// When foundIndex is -1, this assignment clears the list selection.
				scriptsTree.SelectedIndex = foundIndex;

				scriptsTree.ScrollIntoView(scriptsTree.SelectedItem);
				mInvalidScript = false;
			}
		}

		private void RefreshActiveTab()
		{
			FMScriptTab t = tabBarControl.ActiveTab;
			if (t != null)
			{
				// Forces the active script to rebuild and then redraws the fabric control; nothing
				// happens when no tab is active.
				t.ScriptView.GetScript().ForceRebuild();
				RefreshFabric();
			}
		}

		private void tabBarControl_TabRefresh(object sender, FMTab.TabEventArgs e)
		{
			RefreshActiveTab();
		}

		private void tabBarControl_TabRightClicked(object sender, FMTab.TabEventArgs e)
		{
		}

		/// <summary>
		/// Converts the layout button being edited into a named script. The workspace switches from
		/// button modal to modal script mode, with its labels, title, buttons and line numbers
		/// changed to match.
		/// </summary>
		private void buttonPromote_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			// The empty name makes LaunchSaveAsScriptDialog use the localized default script name.
			string name = string.Empty;
			ScriptView v = tabBarControl.ActiveTab.ScriptView;
			if (LaunchSaveAsScriptDialog(v.GetScriptView(), Strings.GetLocalizedFMString(FMStringIDs.kScriptingConvertToScript), ref name) == true)
			{
				// Only a layout button is converted. For other script types a confirmed name has
				// no effect here.
				if (v.GetScript().GetScriptType() == ScriptType.kLayoutButton)
				{
					// Convert modal button workspace into a modal script workspace
					mWorkspaceType = WorkspaceType.kModal;
					fabricControl.SetWorkspaceType(mWorkspaceType);
					v.GetScript().PromoteToScript(name);
					labelScriptOrAction.Content = Strings.GetLocalizedFMString(FMStringIDs.kScriptMenuNameStrID);
					this.Title = System.String.Concat(Strings.GetLocalizedFMString(FMStringIDs.kScriptingWorkspaceSecondaryWindowTitleStrID),
													  Strings.GetLocalizedFMString(FMStringIDs.kABlankStrID),
													  "\"", v.GetScript().GetName(), "\"");
					// Toggle buttons visibility
					buttonPromote.Visibility = Visibility.Hidden;
					addToFavorites.Visibility = Visibility.Visible;
					// The full-access checkbox appears only when the model reports global access.
					checkboxRunWithFullAccess.Visibility = mWorkspaceModel.HasGlobalAccess() ? Visibility.Visible : Visibility.Collapsed;
					buttonOK.Visibility = Visibility.Hidden;
					buttonSave.Visibility = Visibility.Visible;
					// Turn on line numbers
					fabricControl.LineNumbers = true;
					fabricControl.Render(true);
					fabricControl.SetFocus();
				}
			}
		}

		private void checkboxRunWithFullAccess_Click(object sender, RoutedEventArgs e)
		{
			// This checkbox is enabled only for modal button workspaces
			// For modal button workspaces there is always an existing script
			IScript script = tabBarControl.ActiveTab.ScriptView.GetScript();
			// Each click flips the script's current full-access setting.
			script.GrantRunWithFullAccess(!script.HasRunWithFullAccess());
		}

		private void CheckBox_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// Swallows double clicks on checkboxes so they do not reach handlers further along the
			// route.
			e.Handled = true;
		}

		private void menuContextIconAndText_Click(object sender, RoutedEventArgs e)
		{
			ContextMenu contextMenu = (ContextMenu)this.Resources["ToolbarContextMenu"];
			contextMenu.StaysOpen = false;

			MenuItem menuiconandtext = Common.Helper.FindMenuItemByTag(contextMenu, "menuContextIconAndText");
			// The toolbar grows by 16 only when switching from icon-only mode, so repeated clicks
			// on the already checked item do not keep growing it.
			if (!menuiconandtext.IsChecked)
			{
				MenuItem menuicononly = Common.Helper.FindMenuItemByTag(contextMenu, "menuContextIconOnly");
				menuiconandtext.IsChecked = true;
				menuicononly.IsChecked = false;
				// Increases the height of the toolbar in this mode
				toolbarGrid.Height += 16;
			}
		}

		private void menuContextIconOnly_Click(object sender, RoutedEventArgs e)
		{
			ContextMenu contextMenu = (ContextMenu)this.Resources["ToolbarContextMenu"];
			contextMenu.StaysOpen = false;

			MenuItem menuicononly = Common.Helper.FindMenuItemByTag(contextMenu, "menuContextIconOnly");
			// Mirror of the icon-and-text handler: the 16-pixel shrink happens only when the
			// previous mode was icon and text.
			if (!menuicononly.IsChecked)
			{
				MenuItem menuiconandtext = Common.Helper.FindMenuItemByTag(contextMenu, "menuContextIconAndText");
				menuicononly.IsChecked = true;
				menuiconandtext.IsChecked = false;
				toolbarGrid.Height -= 16;

				// Decreases the height of the toolbar in this mode
				// -16 because there u want to decrease height only when last mode was icon and text
			}
		}

		private void scriptsTree_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
            // While the left panel is hidden, navigation keys are swallowed so the hidden list's
            // selection does not change.
            if (!mIsLeftPanelShown)
			{
				if (e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.Home || e.Key == Key.End || e.Key == Key.PageUp || e.Key == Key.PageDown)
				{
					e.Handled = true;
				}
			}
			else if (e.Key == Key.Space)
			{
				// Space toggles include-in-menu for the selection through the model, then
				// refreshes each selected row's check mark from its node.
				mWorkspaceModel.ExecuteCommand(ScriptNodeCommand.kIncludeInMenu);
				foreach (ScriptItem item in scriptsTree.SelectedItems)
				{
					item.SetChecked(item.ScriptNode.IsIncludedInMenu());
				}
			}
			else if (e.Key == Key.Up || e.Key == Key.Down)
			{
				if (scriptsTree.Items.Count == 0)
				{
					e.Handled = true;
					return;
				}

				// With nothing selected, Up jumps to the last row and Down to the first; with a
				// selection, the list's default handling moves it.
				if (scriptsTree.SelectedIndex == -1)
				{
					if (e.Key == Key.Up)
					{
						e.Handled = true;
						scriptsTree.SelectedIndex = (scriptsTree.Items.Count - 1);
						scriptsTree.ScrollIntoView(scriptsTree.SelectedItem);

						// open preview tab
						// need to focus the listbox otherwise the SelectItem event will not be called
						FocusLeftPanel();
					}
					else // Down
					{
						e.Handled = true;
						scriptsTree.SelectedIndex = 0;
						scriptsTree.ScrollIntoView(scriptsTree.SelectedItem);

						// open preview tab
						// need to focus the listbox otherwise the SelectItem event will not be called
						FocusLeftPanel();
					}
				}
			}
			else if (e.Key == Key.Left || e.Key == Key.Right)
			{
				// Left and Right are consumed without effect when the list is empty or nothing is
				// selected.
				if (scriptsTree.Items.Count == 0)
				{
					e.Handled = true;
					return;
				}

				if (scriptsTree.SelectedIndex == -1)
				{
					e.Handled = true;
					return;
				}

				// Folder expand and collapse, and the jump to a parent folder, apply only when
				// exactly one row is selected.
				if (scriptsTree.SelectedIndex >= 0 && scriptsTree.SelectedItems.Count == 1)
				{
					ScriptItem item = scriptsTree.SelectedItem as ScriptItem;
					if (item.Type == ScriptItemType.Folder)
					{
						if (e.Key == Key.Left)
						{
							CollapseFolder(item);
						}
						else
						{
							ExpandFolder(item);
						}
					}
					else
					{
						// Select the item's parent folder
						if (e.Key == Key.Left)
						{
							// Walks upward to the nearest row with a smaller Indent, which is the
							// enclosing folder. For example, a script at row 5 with indent 2 under
							// a folder at row 3 with indent 1 moves the selection to row 3. A
							// top-level script finds no such row and keeps its selection.
							int idx = scriptsTree.SelectedIndex;
							while (idx > 0)
							{
								idx--;
								if ((scriptsTree.Items[idx] as ScriptItem).Indent < item.Indent)
								{
									scriptsTree.SelectedIndex = idx;
									Keyboard.Focus((ListBoxItem)scriptsTree.ItemContainerGenerator.ContainerFromItem(scriptsTree.SelectedItem));
									break;
								}
							}
						}
					}
				}
			}
		}

		private void ScriptingWorkspace_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Focus is dropped from any active control before the close is checked.
			KillFocus(false);	// drop any active controls otherwise play lickety split will fail

			if (mWorkspaceType == WorkspaceType.kMain)
			{
				// The main workspace asks the model whether the whole workspace may close, and
				// cancels the close if it may not.
				if (!mWorkspaceModel.CloseWorkspace())
				{
					e.Cancel = true;
				}
			}
			else if (mWorkspaceType == WorkspaceType.kSecondaryWindow && !mShuttingDown)
			{
				if (tabBarControl.ActiveTab != null)
				{
					IScriptView sv = tabBarControl.ActiveTab.ScriptView.GetScriptView();

					// only handle commit if scriptView is in a window
					if (mWorkspaceModel.IsInWindow(sv, false) == true)
					{
						if (!sv.GetScript().CanClose())
						{
							e.Cancel = true;
						}
					}
				}
			}
			else if (mWorkspaceType == WorkspaceType.kModal || mWorkspaceType == WorkspaceType.kButtonModal)
			{
				if (tabBarControl.ActiveTab != null)
				{
					IScriptView sv = tabBarControl.ActiveTab.ScriptView.GetScriptView();

                    if (!sv.GetScript().CanClose())
                    {
                        e.Cancel = true;
                    }
                }
			}

			// Once the close is not cancelled, mIsClosing and the tab bar's closing flag are set.
			// Other handlers, such as OnTabRenamed and FMWindow_IsEnabledChanged, check mIsClosing
			// and skip their work.
			if (!e.Cancel)
			{
				// Force a close since we are committed to it (launchedDialog valid only until next command)
				mIsClosing = true;
				tabBarControl.mIsWindowClosing = true;
			}
		}

		private void scriptsFind_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
			{
				e.Handled = true;
				KillSearchFind();
			}
		}

		private void KillLibraryFind()
		{
			imgKillLibraryFind.Visibility = Visibility.Collapsed;
			libraryFind.Text = "";
			// Clearing the text alone does not change the list; the rebuild is what removes the
			// filtering.
			RebuildScriptStepList(); // Remove the filtering
		}

		private void libraryFind_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
			{
				e.Handled = true;
				KillLibraryFind();
			}
		}

		private void popoverButton_Click(object sender, RoutedEventArgs e)
		{
			// Walks up the visual tree from the clicked element to its ListBoxItem, whose content
			// is the PopoverItem the button belongs to.
			DependencyObject elem = e.OriginalSource as UIElement;
			while (elem != null && !(elem is ListBoxItem))
			{
				elem = VisualTreeHelper.GetParent(elem);
			}
			if (elem != null)
			{
				ListBoxItem cc = elem as ListBoxItem;
				PopoverItem pi = cc.Content as PopoverItem;
				// The step is notified of a change only when the parameter's dialog returns true.
				if (pi.GetParameter().LaunchDialog(Window.GetWindow(this)) == true)
					pi.GetStep().ValueChanged();
			}
			// The click is marked handled whether or not a list row was found.
			e.Handled = true;
		}

		private void scriptsFind_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			// mLeftFilterOnNextTextChange is set only for typed text that is not empty.
			if (e.Text.Length > 0)
				mLeftFilterOnNextTextChange = true; // Hack to appy filtering even if text changed event was already handled once
		}

		private void popoverGrid_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
		}

		private void FMWindow_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (!mIsClosing)
			{
				// When no tab or view is active, the compatibility button is updated as compatible
				// with all.
				CompatibilityType type = CompatibilityType.kCompatibilityAll;
				if (tabBarControl.ActiveTab != null)
				{
					ScriptView sv = tabBarControl.ActiveTab.ScriptView;
					if (sv != null)
					{
						type = sv.GetCompatibility();
					}
				}
				UpdateCompatibilityButton(type, IsEnabled);
				UpdateLeftPanelButton(IsEnabled);
				UpdateRightPanelButton(IsEnabled);
				updateSortAZButton();
			}
		}

		private void ShowHideScriptManagementUI(IScriptNode[] nodes)
		{
			// The script management UI is collapsed only when there are no script nodes and the
			// search box is empty; a search with no matches keeps it visible.
			if (nodes.Length == 0 && scriptsFind.Text.Length == 0)
				ScriptManagementUIVisibility(Visibility.Collapsed);
			else
				ScriptManagementUIVisibility(Visibility.Visible);
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			InvalidateVisual();	// we've changed after opening, need to repaint
			switch (mWorkspaceType)
			{
				case WorkspaceType.kMain:
					{
						IScriptView[] scriptViews = mWorkspaceModel.GetStoredScriptViews();

						// With no stored script views the left panel is always shown; otherwise
						// the saved preference decides.
						bool showLeftPanel = true;
						if (scriptViews.Length > 0)
						{
							showLeftPanel = GetIsLeftPanelShownPref();
						}

						// The panel is shown while the tab list is initialized, and the stored
						// preference is applied only afterwards.
						ShowLeftPanel(true);
						tabBarControl.InitializeTabList(scriptViews);
						tabBarControl.InvalidateVisual();
						ShowLeftPanel(showLeftPanel);
						if (!showLeftPanel)
						{
							// With the left panel hidden the list is not synced, but the
							// management UI visibility is still updated from the current search.
							ShowHideScriptManagementUI(mWorkspaceModel.GetScriptNodes(scriptsFind.Text, false));
						}
						if (showLeftPanel)
						{
							SyncScriptListAndTabs();
						}
						break;
					}
				case WorkspaceType.kSecondaryWindow:
					{
						// A secondary window opens with the middle panel active, its one script in
						// a tab, and the right panel in its saved state.
						SetActivePanel(Panel.Middle);
						if (scriptViewToBeLoaded != null)
						{
							FMTab tab = new FMScriptTab(scriptViewToBeLoaded);
							tabBarControl.AddTab(tab, true, false);
							RebuildScriptStepList();
						}
						ShowRightPanel(GetIsRightPanelShownPref());
						break;
					}
				case WorkspaceType.kModal:
				case WorkspaceType.kButtonModal:
					{
						// Modal workspaces load their single script into a tab and keep the
						// default panel layout.
						if (scriptViewToBeLoaded != null)
						{
							FMTab tab = new FMScriptTab(scriptViewToBeLoaded);
							tabBarControl.AddTab(tab, true, false);
							RebuildScriptStepList();
						}
						break;
					}
			}
		}

		/// <summary>
		/// When a search filter is active and the newly selected script is not among the filtered
		/// rows, the filter is cleared.
		/// </summary>
		private void ClearSearchIfNeeded(ScriptView sv)
		{
			// Clear search/filter on tab selection
			if (scriptsFind.Text.Length > 0)
			{
				CommitRenamedText(true);

				IScriptView scriptView = sv.GetScriptView();
				// Views that are open in a window are left alone and keep the current filter.
				if (scriptView != null && !mWorkspaceModel.IsInWindow(scriptView, false))
				{
					// The new tab is not in the tree so turn off the filter, if this is a window, it gets filters

					// Go through scripts and folders
					List<IScriptView> scriptViewList = new List<IScriptView>();
					
					foreach (ScriptItem item in scriptsTree.Items)
					{
						if (item.Type == ScriptItemType.Script)
						{
							scriptViewList.Add(mWorkspaceModel.GetScriptView(item.ScriptNode));
						}
						else if (item.Type == ScriptItemType.Folder)
						{
							// add all children of folder
							AddItemsFromFolder(item.ScriptNode, scriptViewList);
						}
					}
					// Rows are matched by key, and null entries are skipped.
					if (scriptViewList.Find(x => x != null && x.GetKey() == scriptView.GetKey()) == null)
					{
						// Don't filter showing the selected script type
						mSyncScriptsListAndTabs = false;
						KillSearchFind();
						mSyncScriptsListAndTabs = true;
					}
				}
			}
		}

		/// <summary>
		/// Recursively adds the script views under a folder node; each non-folder child, at any
		/// depth, adds one entry.
		/// </summary>
		private void AddItemsFromFolder(IScriptNode node, List<IScriptView> items)
		{
			foreach (IScriptNode subNode in node.GetAllChildren())
			{
				if((subNode != null) && (subNode.GetType() == (int)ScriptItemType.Folder))
				{
					AddItemsFromFolder(subNode, items);
				}
				else
				{
					items.Add(mWorkspaceModel.GetScriptView(subNode));
				}
			}
		}

		public void SelectScript(IScriptView scriptView, Int16 stepIndex)
		{
			// A temporary ScriptView wrapper is built only to compute the key used to look up an
			// open tab.
			FMTab tab = tabBarControl.FindTab((new ScriptView(scriptView, this)).Key);

			if (tab != null)
			{
				tabBarControl.ActivateTab(tab.Index);
				// -1 means no step is requested. Otherwise collapsed parent steps are expanded
				// before the step is selected, so the selected step can be seen.
				if (stepIndex != -1)
				{
					fabricControl.ExpandAllCollapsedUpLevelSteps(stepIndex);
					fabricControl.SelectedIndex = stepIndex;
				}
				fabricControl.ScrollSelectionIntoView();
			}
			else
			{
				// A script with no open tab is opened in a new tab instead.
				OpenScriptViewInNewTab(scriptView);
			}
		}

		/// <summary>
		/// Asks the user for a name for the script to be loaded
		/// </summary>
		/// <param name="cancelClosesWorkspace"></param>
		private void LaunchRenameDialog(bool cancelClosesWorkspace)
		{
			if (scriptViewToBeLoaded != null)
			{
				// Script/Layout button cannot be renamed by their users from the dialog
				if (scriptViewToBeLoaded.GetScript().GetScriptType() == ScriptType.kLayoutButton ||
					scriptViewToBeLoaded.GetScript().GetScriptType() == ScriptType.kCustomMenuItem)
				{
					return;
				}
				string title = Strings.GetLocalizedFMString(FMStringIDs.kScriptingSaveAs);
				string name = scriptViewToBeLoaded.GetScript().GetName();

				if (LaunchSaveAsScriptDialog(scriptViewToBeLoaded.GetScriptView(), title, ref name) == true)
				{
					scriptViewToBeLoaded.SetName(name);
					this.Title = mWorkspaceModel.GetTitle(scriptViewToBeLoaded.GetScriptView());
				}
				else
				{
					// When cancelClosesWorkspace is true, cancelling the dialog closes the whole
					// window.
					if (cancelClosesWorkspace == true)
					{
						this.Close();
					}
				}
			}
		}

		private void Window_ContentRendered(object sender, EventArgs e)
		{
			// Rename if necessary
			if ((mWorkspaceType == WorkspaceType.kModal) && !mShuttingDown && scriptViewToBeLoaded.GetScript().IsANewScript())
			{
				LaunchRenameDialog(true);
			}
		}

		/// <summary>
		/// Launch script naming dialog box
		/// </summary>
		private bool LaunchSaveAsScriptDialog(INameValidator nameValidator, string title, ref string scriptName)
		{
			// An empty name is replaced with the localized default name before the dialog opens.
			if (scriptName == string.Empty)
			{
				scriptName = Strings.GetLocalizedFMString(FMStringIDs.kNewScriptNameStrID);
			}

			GenericNewNameDialog dialog = new GenericNewNameDialog(nameValidator, title, scriptName, "");
			dialog.Owner = this;
			// Any open popover is committed before the modal dialog takes focus.
			CommitPopover();
			bool? result = dialog.ShowDialog();
			if (result == true)
			{
				// scriptName is overwritten only when the dialog is confirmed; on cancel the
				// caller keeps its value.
				scriptName = dialog.NewName;
				return true;
			}
			return false;
		}

		private void SetIsRightPanelShownPref(Boolean isRightPanelShown)
		{
			string appKey = WindowsUI.FMWindow.appKeyGetter.GetAppRegistryKey();
			// OpenSubKey returns null when the subkey does not exist, and in that case nothing is
			// written.
			RegistryKey key = Registry.CurrentUser.OpenSubKey(appKey + @"\ScriptWorkspace", true);
			if (key != null)
			{
				string keyValue = "IsRightPanelShown";
				if (mWorkspaceType == WorkspaceType.kSecondaryWindow)
				{
					// The "SW" suffix keeps the right panel preference for secondary windows
					// separate from the one used by other workspace types.
					keyValue += "SW";
				}
				key.SetValue(keyValue, isRightPanelShown, RegistryValueKind.DWord);
				key.Close();
			}
		}

		public Boolean GetIsRightPanelShownPref()
		{
			string appKey = WindowsUI.FMWindow.appKeyGetter.GetAppRegistryKey();
			RegistryKey key = Registry.CurrentUser.OpenSubKey(appKey + @"\ScriptWorkspace", true);
			if (key != null)
			{
				string keyValue = "IsRightPanelShown";
				if (mWorkspaceType == WorkspaceType.kSecondaryWindow)
				{
					keyValue += "SW";
				}
				object value = key.GetValue(keyValue);
				key.Close();
				if (value != null)
				{
					return Convert.ToBoolean(value);
				}
			}
			// A missing key or value means the panel is shown.
			return true;
		}

		private void SetIsLeftPanelShownPref(Boolean isLeftPanelShown)
		{
			string appKey = WindowsUI.FMWindow.appKeyGetter.GetAppRegistryKey();
			RegistryKey key = Registry.CurrentUser.OpenSubKey(appKey + @"\ScriptWorkspace", true);
			if (key != null)
			{
				string keyValue = "IsLeftPanelShown";
				key.SetValue(keyValue, isLeftPanelShown, RegistryValueKind.DWord);
				key.Close();
			}
		}

		private Boolean GetIsLeftPanelShownPref()
		{
			string appKey = WindowsUI.FMWindow.appKeyGetter.GetAppRegistryKey();
			RegistryKey key = Registry.CurrentUser.OpenSubKey(appKey + @"\ScriptWorkspace", true);
			if (key != null)
			{
				string keyValue = "IsLeftPanelShown";
				object value = key.GetValue(keyValue);
				key.Close();
				if (value != null)
				{
					return Convert.ToBoolean(value);
				}
			}
			// A missing key or value means the left panel is shown.
			return true;
		}

		private void SetLeftPanelWidthPref(GridLength width)
		{
			string appKey = WindowsUI.FMWindow.appKeyGetter.GetAppRegistryKey();
			RegistryKey key = Registry.CurrentUser.OpenSubKey(appKey + @"\ScriptWorkspace", true);
			if (key != null)
			{
				string keyValue = "LeftPanelWidth";
				// The width is stored as a DWord from the GridLength's numeric value.
				key.SetValue(keyValue, width.Value, RegistryValueKind.DWord);
				key.Close();
			}
		}

		private GridLength GetLeftPanelWidthPref()
		{
			string appKey = WindowsUI.FMWindow.appKeyGetter.GetAppRegistryKey();
			RegistryKey key = Registry.CurrentUser.OpenSubKey(appKey + @"\ScriptWorkspace", true);
			if (key != null)
			{
				string keyValue = "LeftPanelWidth";
				object value = key.GetValue(keyValue);
				key.Close();
				if (value != null)
				{
					return new GridLength(Convert.ToInt32(value));
				}
			}
			// Without a stored value, the panel's current width is returned unchanged.
			return leftPanel.Width;
		}
	}
}//end namespace
