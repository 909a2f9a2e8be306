/*
 * Lists the cloud files of a chosen workgroup and lets the user open the selected ones. Loading is
 * asynchronous on the model side: GetLastError returns -1 while loading, 0 when files are ready
 * and anything else on failure. FillListBox polls once and, while the result is -1, a one-second
 * DispatcherTimer keeps polling through timer_Tick. The result decides which of three grids is
 * shown: files, progress or error. The name text box filters the list, and opening passes the file
 * keys held in the item tags to ProcessCloudFiles.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace WindowsUI
{
    public partial class OpenCloudUI : UserControl
    {
        /// <summary>
        /// All three grids start collapsed until the first status check picks one. InitializeModel
        /// runs only after both fields are assigned.
        /// </summary>
        public OpenCloudUI(
            IOpenCloudManagedModel model, IManagedEventHandler eventHandler)
        {
            InitializeComponent();
            mModel = model;
            mEventHandler = eventHandler;
            mFilter = nameTextBox.Text;
            buttonCancel.Focus();
            filesGrid.Visibility = Visibility.Collapsed;
            errorGrid.Visibility = Visibility.Collapsed;
            progressGrid.Visibility = Visibility.Collapsed;
            mModel.InitializeModel();
        }

        private void UserControl_Loaded(
            object sender, RoutedEventArgs e)
        {
            String name = mModel.GetAccountName();
            // In WPF label content a single underscore marks an access key, so each one is doubled
            // to show it literally: "a_b" becomes "a__b" and displays as "a_b".
            name = name.Replace("_", "__");
            userName.Content = name;

            int numWorkgroups = mModel.numberOfWorkGroups();
            // With no workgroups there is nothing to load, so Open is disabled and the model's
            // error text is shown.
            if (numWorkgroups == 0)
            {
                buttonOpen.IsEnabled = false;
                DisplayError();
            }
            else
            {
                for (int i = 0; i < numWorkgroups; ++i)
                {
                    comboWorkgroups.Items.Add(mModel.workGroupName(i));
                }

                nameTextBox.Focus();
                nameTextBox.SelectAll();
            }
            // When this changes the selection, the SelectionChanged handler sets the model's
            // workgroup and starts the first FillListBox.
            comboWorkgroups.SelectedIndex = mModel.currentWorkGroup();
        }

        /// <summary>
        /// Runs every second while loading. ShowFiles and DisplayError stop the timer, so polling
        /// ends on the first non -1 result.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            mLastError = mModel.GetLastError();
            if (mLastError == 0)
            {
                ShowFiles();
            }
            else if (mLastError == -1)
            {
                UpdateProgressUI();
            }
            else
            {
                DisplayError();
            }
        }

        private void ShowFiles()
        {
            listFiles.Items.Clear();
            buttonOpen.IsEnabled = false;

            int count = mModel.numberOfFiles();
            // Matching is a case-insensitive substring test, and an empty filter keeps every file.
            // For example, "Rep" matches "Q3 report".
            var filter = mFilter.ToLower();
            for (int i = 0; i < count; ++i)
            {
                var name = mModel.fileName(i);
                var item = new ListViewItem();
                if (mFilter.Length == 0 ||
                    name.ToLower().Contains(filter))
                {
                    item.Content = name;
                    // OpenSelectedFiles later casts this tag back to int to build the key array.
                    item.Tag = mModel.fileNameKey(i);
                    listFiles.Items.Add(item);
                    listFiles.SelectedIndex = 0;
                    // Open ends up enabled only if at least one file passed the filter, and the
                    // first match stays selected.
                    buttonOpen.IsEnabled = true;
                }
            }

            if (mTimer != null)
            {
                mTimer.Stop();
            }
            if (filesGrid.Visibility != Visibility.Visible)
            {
                filesGrid.Visibility = Visibility.Visible;
                progressGrid.Visibility = Visibility.Collapsed;
                errorGrid.Visibility = Visibility.Collapsed;
            }
            // Focus moves to the list only when the user is not typing in the filter box, so
            // typing is not interrupted.
            if (!nameTextBox.IsFocused)
            {
                listFiles.Focus();
            }
        }

        private void DisplayError()
        {
            buttonOpen.IsEnabled = false;
            if (errorGrid.Visibility != Visibility.Visible)
            {
                filesGrid.Visibility = Visibility.Collapsed;
                progressGrid.Visibility = Visibility.Collapsed;
                errorGrid.Visibility = Visibility.Visible;
            }
            var errStr = mModel.lastErrorString();
            errStr = errStr.Replace("_", "__");
            errorString.Content = errStr;
            
            if (mTimer != null)
            {
                mTimer.Stop();
            }
            
            buttonCancel.Focus();
        }

        private void UpdateProgressUI()
        {
            buttonOpen.IsEnabled = false;
            if (progressGrid.Visibility != Visibility.Visible)
            {
                filesGrid.Visibility = Visibility.Collapsed;
                progressGrid.Visibility = Visibility.Visible;
                errorGrid.Visibility = Visibility.Collapsed;
            }

            // Show progress text after first 4 seconds
            if ((DateTime.UtcNow - mTimerStarted).TotalSeconds > 4)
            {
                // The template label holds the token in the verbatim string as a placeholder for
                // the workgroup name. The elapsed time is measured from mTimerStarted, which
                // FillListBox resets on each new load.
                var str = progressStringTemplate.Content.ToString();
                var wgName = mModel.workGroupName(
                    comboWorkgroups.SelectedIndex).Replace("_", "__");
                str = str.Replace(@"\1770", wgName);
                progressString.Content = str;
            }
            else
            {
                progressString.Content = "";
            }
        }

        /// <summary>
        /// Called on workgroup changes and on every filter keystroke. An in-progress result
        /// restarts polling and the four-second clock.
        /// </summary>
        private void FillListBox()
        {
            mLastError = mModel.GetLastError();

            if (mLastError == 0)
            {
                ShowFiles();
            }
            else if (mLastError == -1)
            {
                // in progress
                if (mTimer != null)
                {
                    // Without this stop, the replaced timer would keep running unreferenced and
                    // timer_Tick would fire twice per interval.
                    mTimer.Stop();
                }

                mTimerStarted = DateTime.UtcNow;
                UpdateProgressUI();
                mTimer = new DispatcherTimer();
                mTimer.Tick += new EventHandler(timer_Tick);
                mTimer.Interval = TimeSpan.FromSeconds(1);
                mTimer.Start();
            }
            else
            {
                DisplayError();
            }
        }

        private void comboWorkgroups_SelectionChanged(object sender,
            SelectionChangedEventArgs e)
        {
            mModel.setCurrentWorkGroup(comboWorkgroups.SelectedIndex);
            FillListBox();
        }

        private void comboWorkgroups_DropDownClosed(object sender,
            EventArgs e)
        {
            // Also reloads when the user reselects the same workgroup, which does not raise
            // SelectionChanged.
            mModel.setCurrentWorkGroup(comboWorkgroups.SelectedIndex);
            FillListBox();
        }

        private void OpenSelectedFiles()
        {
            if (listFiles.SelectedItems.Count == 0)
            {
                return;
            }

            // The event handler is notified before the model receives the files. Keys are gathered
            // in SelectedItems order.
            mEventHandler.OnOK();
            var files = new int[listFiles.SelectedItems.Count];
            int count = 0;
            foreach (ListViewItem item in listFiles.SelectedItems)
            {
                files[count] = (int)item.Tag;
                ++count;
            }

            mModel.ProcessCloudFiles(files);
        }

        protected void OnOK(object sender, RoutedEventArgs e)
        {
            OpenSelectedFiles();
        }

        protected void OnCancel(object sender, RoutedEventArgs e)
        {
            // Polling stops before cancel is reported, so no further tick reaches the model.
            if (mTimer != null)
            {
                mTimer.Stop();
            }
            mEventHandler.OnCancel();
        }

        private void nameTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            mFilter = nameTextBox.Text;
            FillListBox();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Stops polling once the control leaves the tree.
            if (mTimer != null)
            {
                mTimer.Stop();
            }
        }

        private void OnDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (listFiles.SelectedItems.Count == 0)
            {
                return;
            }

            var item = (ListViewItem)listFiles.SelectedItem;
            // The position is relative to the selected item. A double-click outside its bounds,
            // such as on empty space below the rows, gives coordinates outside 0..ActualWidth or
            // 0..ActualHeight and is ignored.
            var pt = e.GetPosition(item);
            if (pt.X < 0 || pt.X > item.ActualWidth
                || pt.Y < 0 || pt.Y > item.ActualHeight)
            {
                return;
            }

            OpenSelectedFiles();
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (listFiles.SelectedItems.Count == 0)
            {
                // Open is enabled exactly when at least one file is selected.
                buttonOpen.IsEnabled = false;
            }
            else
            {
                buttonOpen.IsEnabled = true;
            }
        }

        private IOpenCloudManagedModel mModel;
        private IManagedEventHandler mEventHandler;
        /// <summary>
        /// Stays null until the first in-progress result and is replaced on each new load.
        /// </summary>
        private DispatcherTimer mTimer;
        /// <summary>
        /// The moment the current load began polling, used for the four-second delay.
        /// </summary>
        private DateTime mTimerStarted;
        private string mFilter;
        /// <summary>
        /// The latest status code read from GetLastError.
        /// </summary>
        private int mLastError;
    }
}
