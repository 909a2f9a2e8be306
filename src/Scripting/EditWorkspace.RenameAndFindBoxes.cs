/*
 * Reads and writes a ShowMenuItems flag under a ScriptWorkspace subkey of the current user's
 * application registry key. It also handles focus, key and mouse events for the rename box and the
 * two find boxes. While either find box holds keyboard focus, the window's last input binding is
 * taken out of InputBindings, and it is put back when focus leaves, so the got-focus and
 * lost-focus handlers must fire in pairs. Several handlers reset mTickCount, and StartRename sets
 * mInCommit only around the node's own rename call.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WindowsUI.Common;
using Action = System.Action;

namespace WindowsUI.Scripting
{
    public partial class EditWorkspace : FMWindow
    {
        /// <summary>
        /// Writes nothing when the subkey does not exist, because OpenSubKey returns null rather
        /// than creating it. The bool is stored as a DWORD.
        /// </summary>
        private void SetShowMenuItemsPref(bool showMenuItems)
        {
            string keyName = appKeyGetter.GetAppRegistryKey();
            RegistryKey regKey = Registry.CurrentUser.OpenSubKey(keyName + "\\ScriptWorkspace", true);
            if(regKey != null)
            {
                regKey.SetValue("ShowMenuItems", showMenuItems, RegistryValueKind.DWord);
                regKey.Close();
            }
        }
        /// <summary>
        /// Defaults to true when either the subkey or the value is missing, so menu items show
        /// until a preference has been saved. A stored DWORD of 0 reads back as false and any other
        /// number as true.
        /// </summary>
        private bool GetShowMenuItemsPref()
        {
            string keyName = appKeyGetter.GetAppRegistryKey();
            RegistryKey regKey = Registry.CurrentUser.OpenSubKey(keyName + "\\ScriptWorkspace", true);
            if(regKey != null)
            {
                object result = regKey.GetValue("ShowMenuItems");
                regKey.Close();
                if(result != null)
                {
                    return Convert.ToBoolean(result);
                }
            }
            return true;
        }
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            mTickCount = 0;
        }
        public void ResetTimer()
        {
            mTickCount = 0;
        }
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            KillFocus(false);
            e.Handled = true;
        }
        private void mainMenu_GotFocus(object sender, RoutedEventArgs e)
        {
            KillTabRename();
            CommitPopover();
        }
        private void libraryFind_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }
        private void scriptsFind_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Returns true only when the node accepts the rename. If the node refuses, the pending
        /// rename is dropped, the rename box is hidden and the tick count is reset. mInCommit is
        /// raised before the node call and lowered after it on both paths.
        /// </summary>
        private bool StartRename()
        {
            bool didStartRename = false;
            if(mRenameScript != null)
            {
                mInCommit = true;
                if(!mRenameScript.ScriptNode.StartRename())
                {
                    mRenameScript = null;
                    mTickCount = 0;
                    renameScript.Visibility = Visibility.Collapsed;
                }
                else
                {
                    didStartRename = true;
                }
                mInCommit = false;
            }
            return didStartRename;
        }

        /// <summary>
        /// Each text change retries StartRename, and the result is ignored.
        /// </summary>
        private void renameScript_TextChanged(object sender, TextChangedEventArgs e)
        {
            StartRename();
        }

        /// <summary>
        /// Acts only when nothing is selected. It picks the first item of type ScriptStep, so
        /// folders are skipped, and if there is none the selection stays at -1.
        /// </summary>
        private void SelectFirstLibraryNonFolder()
        {
            if(libraryTree.SelectedIndex == -1)
            {
                for(int i = 0; i < libraryTree.Items.Count; i++)
                {
                    ScriptStepItem item = libraryTree.Items[i] as ScriptStepItem;
                    if(item.Type == ScriptStepItemType.ScriptStep)
                    {
                        libraryTree.SelectedIndex = i;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// The Down arrow moves keyboard focus from the find box into the library list. When the
        /// list is empty, the key is swallowed so focus stays in the box. Otherwise the first
        /// non-folder is selected if needed and scrolled into view before its container takes
        /// focus.
        /// </summary>
        private void libraryFind_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Down)
            {
                if(libraryTree.Items.Count == 0)
                {
                    e.Handled = true;
                }
                else
                {
                    SelectFirstLibraryNonFolder();
                    libraryTree.ScrollIntoView(libraryTree.SelectedItem);
                    ListBoxItem container = (ListBoxItem)libraryTree.ItemContainerGenerator.ContainerFromItem(libraryTree.SelectedItem);
                    Keyboard.Focus(container);
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Takes the last entry in InputBindings as the binding to set aside. It is remembered so
        /// that RehookCommentKeyBinding can add it back.
        /// </summary>
        private void UnhookCommentKeyBinding()
        {
            mInsertCommentBinding = InputBindings[InputBindings.Count - 1];
            InputBindings.Remove(mInsertCommentBinding);
        }
        /// <summary>
        /// The null check and the reset make a call with no matching unhook do nothing, so the
        /// binding is never added twice.
        /// </summary>
        private void RehookCommentKeyBinding()
        {
            if(mInsertCommentBinding != null)
            {
                InputBindings.Add(mInsertCommentBinding);
                mInsertCommentBinding = null;
            }
        }
        private void scriptsFind_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            UnhookCommentKeyBinding();
        }

        private void scriptsFind_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            RehookCommentKeyBinding();
        }

        private void libraryFind_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            UnhookCommentKeyBinding();
        }

        private void libraryFind_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            RehookCommentKeyBinding();
        }

        /// <summary>
        /// Starts from the list's actual width, or from mRightPanelDefaultWidth when that width is
        /// 0 before layout. It subtracts the system scrollbar width only while the vertical
        /// scrollbar is showing. For example, a width of 300 with a 17-pixel scrollbar gives 283.
        /// </summary>
        private double GetRightPanelItemWidth()
        {
            double listBoxWidth = libraryTree.ActualWidth;
            if(listBoxWidth == 0)
            {
                listBoxWidth = mRightPanelDefaultWidth;
            }
            Visibility scrollBarVisibility = Visibility.Collapsed;
            ScrollViewer scrollViewer = Common.Helper.FindVisualChild<ScrollViewer>(libraryTree);
            if(scrollViewer != null)
            {
                scrollBarVisibility = scrollViewer.ComputedVerticalScrollBarVisibility;
            }
            if(scrollBarVisibility == Visibility.Visible)
            {
                listBoxWidth -= SystemParameters.VerticalScrollBarWidth;
            }

            return listBoxWidth;
        }
    }
}
