/*
 * Shows a dialog where the user picks a host in a server picker, waits for the model to report
 * that host's files, and then browses, filters, favorites and opens them. Choosing a host goes
 * through HandleSelectionChanged, which clears the shared hostFilesListViewItems collection and
 * asks the model for the host's files. The model's callback enters ProcessResponse, which either
 * fills the collection through LoadHostFiles or switches DetailView to the progress or message
 * page. The list view and the tile view bind the same collection and share its one default
 * collection view, so the text filter and SelectedFiles see the same items whichever view is
 * visible. Every view switch writes the mode back to persistent storage, and the constructor reads
 * it back.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows.Interop;
using System.Linq;
using System.Threading.Tasks;

namespace WindowsUI
{
    public partial class OpenRemoteUI : FMWindow, IImageDownloader
    {
        /// <summary>
        /// Dialog identifier handed to the FMWindow base constructor.
        /// </summary>
        private const int IDD_OPENREMOTE_DIALOG = 1888;

        /// <summary>
        /// Supplies the host's files, favorites, thumbnail cache, persistent settings and error
        /// text, and receives the paths chosen on OK.
        /// </summary>
        private IOpenRemoteManagedModel mModel = null;
        /// <summary>
        /// One backing collection for both HostFilesListView and HostFilesIconView; it is emptied
        /// on every host change and refilled only by LoadHostFiles.
        /// </summary>
        private ObservableCollection<FileRepresentation> hostFilesListViewItems { get; set; }
        /// <summary>
        /// Remembers the current mode so that ProcessResponse can bring back the same page after a
        /// load, since HandleSelectionChanged leaves DetailView on kNoView.
        /// </summary>
        private bool tileViewSelected = false;
        /// <summary>
        /// True while HostsSelectedItemChanged runs, so a tree selection change raised during its
        /// handling returns at once instead of starting a second request.
        /// </summary>
        private bool preventHostSelectionReentrancy = false;
        /// <summary>
        /// Read by ProcessResponse's default branch to fetch the error text for this host; when it
        /// is null the blank page is shown instead.
        /// </summary>
        private HostRepresentation lastSelectedHost = null;
        /// <summary>
        /// Set when the window closes; IsDialogClosing and FilesFilter_TextChanged read it.
        /// </summary>
        private bool isClosing = false;
        /// <summary>
        /// Row index saved from a detail list that became hidden while a refocus was pending;
        /// ListViewItemLoaded focuses that row and then resets the value to -1, which means nothing
        /// is pending.
        /// </summary>
        private int firstSeledctedIndex = -1;
        public bool hasInitialHostBeenSelected = false;
        /// <summary>
        /// Set by ShouldRefocusDetailView when focus is inside a ListView at the moment the view is
        /// switched, and consumed by DetailView_IsVisibleChanged.
        /// </summary>
        private bool shouldFocusDetailView;

		/// <summary>
		/// The values are used directly as DetailView.SelectedIndex, so their order has to match
		/// the order of the pages inside DetailView.
		/// </summary>
		private enum DetailViews
		{
			kProgressView = 0,
			kMessageView,
			kListView,
			kTileView,
			kNoView
		};

        /// <summary>
        /// Negative result codes from the model's file-list callback; ProcessResponse treats 0 as
        /// success and any other value as a generic error.
        /// </summary>
        private enum FileListResultError
        {
            kWaitingForHostResponse = -1,
            kNoPermissionToViewFiles = -3
        };

        private enum HostCategoryEnum
        {
            kFavoite = 0,
            kLocal,
        };

        /// <summary>
        /// Slot numbers passed as ints to the registry helper's read and write methods.
        /// </summary>
        public enum PersistentState
        {
            kTileView = 0,
            kFavoriteHostsExpandedState,
            kLocalHostsExpandedState
        }

        /// <summary>
        /// Connects the picker to the model's picker sub-model, listens for the picker's routed
        /// events, binds both file views to one filtered collection, and restores the saved mode.
        /// The Switch call replaces the kNoView page set just before it with the kTileView or
        /// kListView page.
        /// </summary>
        public OpenRemoteUI(IOpenRemoteManagedModel model) : base(IDD_OPENREMOTE_DIALOG, true, true, false, null)
        {
            InitializeComponent();
            mModel = model;
            ServerPicker.ServerPickerController = mModel.GetServerPickerManagedModel();

            // Handlers registered on the window catch these routed events as they come up from the
            // ServerPicker.
            this.AddHandler(ServerPickerUI.SelectionChangeEvent, new RoutedEventHandler(SelectionChangedEventHandler));
            this.AddHandler(ServerPickerUI.HostNameChangeEvent, new RoutedEventHandler(HostNameChangedEventHandler));

            // When the model allows only one file, both views are forced to single selection, so
            // OnOK and the favorite toggle act on at most one row.
            if (!mModel.AllowsMultipleSelect())
            {
                HostFilesListView.SelectionMode = SelectionMode.Single;
                HostFilesIconView.SelectionMode = SelectionMode.Single;
            }

            hostFilesListViewItems = new ObservableCollection<FileRepresentation>();
            HostFilesListView.ItemsSource = hostFilesListViewItems;
            HostFilesIconView.ItemsSource = hostFilesListViewItems;
            // Both views share this default view, so this one Filter covers both;
            // FilesFilterFunction reads FilesFilter.Text again on every Refresh.
            CollectionViewSource.GetDefaultView(HostFilesListView.ItemsSource).Filter = FilesFilterFunction;
            DetailView.SelectedIndex = (int)DetailViews.kNoView;

			// The kTileView slot holds the view mode: 1 means tiles, and any other value falls back to the
			// list. The Switch methods write this slot back.
			if (mModel.GetRegistryHelperManagedModel().ReadPersistentInformation((int)PersistentState.kTileView, 1) == 1)
            {
                SwitchToTileView();
            }
            else
            {
                SwitchToListView();
            }

            // Collapses every item container that DetailView generates, while SelectedIndex still
            // decides which page is shown.
            Style style = new Style();
            style.Setters.Add(new Setter(UIElement.VisibilityProperty, Visibility.Collapsed));
            DetailView.ItemContainerStyle = style;
        }

        /// <summary>
        /// After a host is renamed, the title is taken from the tree's current selection; a
        /// selection that is not a HostRepresentation gives an empty title.
        /// </summary>
        private void HostNameChangedEventHandler(object sender, RoutedEventArgs e)
        {
            HostRepresentation host = ServerPicker.HostsTreeView.SelectedItem as HostRepresentation;
            UpdateHostNameTitle(host);
        }

        /// <summary>
        /// Takes the same path as HostsSelectedItemChanged, but without going through the
        /// reentrancy flag.
        /// </summary>
        private void SelectionChangedEventHandler(object sender, RoutedEventArgs e)
        {
            HostRepresentation host = ServerPicker.HostsTreeView.SelectedItem as HostRepresentation;
            HandleSelectionChanged(host);
        }

        /// <summary>
        /// Sends the paths of all selected rows in the list the menu was opened from to the model's
        /// favorites. The rows' own favorite flags are not changed, and nothing is sent when that
        /// list cannot be found.
        /// </summary>
        private void AddToMyApps_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            ListView menuListView = null;
            if (mi != null)
            {
                // Tag is bound to the context menu's PlacementTarget, the row it was opened on.
                menuListView = ItemsControl.ItemsControlFromItemContainer(mi.Tag as ListViewItem) as ListView;
            }
			if (menuListView != null)
            {
                List<string> pathArray = new List<string>();

                // Iterates over a copy of SelectedItems, so the loop works on a fixed snapshot of
                // the selection.
                foreach (var file in new ArrayList(menuListView.SelectedItems))
                {
                    FileRepresentation fileRep = file as FileRepresentation;
                    pathArray.Add(fileRep.fullPath);
                }
                mModel.AddFavorites(pathArray.ToArray());
            }
        }

        /// <summary>
        /// A left-button double click with at least one selected file acts like OK; other buttons,
        /// an empty selection or null arguments do nothing.
        /// </summary>
        private void HandleDoubleClick(object sender, MouseButtonEventArgs e)
        {
            List<FileRepresentation> selectedFiles = SelectedFiles();
            if (null != e)
            {
                if (MouseButton.Left == e.ChangedButton && selectedFiles.Count() > 0)
                {
                    OnOK(null, null);
                }
            }
        }

        private void FMWindow_Closed(object sender, EventArgs e)
        {
            isClosing = true;
        }

		/// <summary>
		/// Hands each selected file's full path to the model in view order, then closes with
		/// DialogResult true. With no selection the dialog still closes as accepted and no paths
		/// are sent.
		/// </summary>
		protected void OnOK(object sender, RoutedEventArgs e)
        {
            List<FileRepresentation> selectedFiles = SelectedFiles();
			for (int i = 0; i < selectedFiles.Count; i++)
            {
                mModel.AddFileToOpen(selectedFiles[i].fullPath);
            }

            DialogResult = true;
            Close();
        }

        protected void OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

		/// <summary>
		/// Shows the progress page when a timer fires.
		/// </summary>
		private void ProgressTimerHandler(object sender, EventArgs e)
        {
            DetailView.SelectedIndex = (int)DetailViews.kProgressView;
        }

        /// <summary>
        /// Lets callers check whether the window has already closed.
        /// </summary>
        public bool IsDialogClosing()
        {
            return isClosing;
        }

        /// <summary>
        /// A null or empty stream is skipped; otherwise a copy of the buffer and its length go to
        /// the model's cache, keyed by path and icon size.
        /// </summary>
        public void WriteThumbnailToCache(MemoryStream memStream, string fullPath, bool isLargeIcon)
        {
            if ((memStream != null) && (memStream.Length > 0))
            {
                mModel.WriteThumbnailToCache(memStream.ToArray(), memStream.Length, fullPath, isLargeIcon);
            }
        }

        /// <summary>
        /// Rebuilds the shared collection by asking the model for each file by index, then
        /// refreshes the view, re-fits the list columns and scrolls the tile view to the top.
        /// ResultCount is set to the full file count, not to the filtered count.
        /// </summary>
        private void LoadHostFiles()
        {
            hostFilesListViewItems.Clear();
            string name = string.Empty;
            string fullPath = string.Empty;
            string largeThumbnailUri = string.Empty;
            string smallThumbnailUri = string.Empty;
			Uri iconUri = null;
            Uri iconPlaceholderPath = null;
            int count = mModel.NumberOfHostFiles();
            bool favorite = false;
            for (uint i = 0; i < count; i++)
            {
                // The ref locals are overwritten on every pass, but each item gets its own new Uri
                // objects, so earlier items keep their values.
                mModel.FileInfo(i, ref name, ref fullPath, ref largeThumbnailUri, ref smallThumbnailUri, ref favorite);
                // An empty small thumbnail gets the packaged 32 px default and an empty large one
                // the 96 px default; a non-empty string from the model must be an absolute URI, or
                // the Uri constructor throws.
                if (smallThumbnailUri == string.Empty)
                {
                    iconPlaceholderPath = new Uri("pack://application:,,,/WindowsUI;Component/LaunchCenter/defaultThumb32@2x.png", UriKind.Absolute);
                }
                else
                {
                    iconPlaceholderPath = new Uri(smallThumbnailUri, UriKind.Absolute);
                }
                if (largeThumbnailUri == string.Empty)
                {
                    iconUri = new Uri("pack://application:,,,/WindowsUI;Component/LaunchCenter/defaultThumb96@2x.png", UriKind.Absolute);
                }
                else
                {
                    iconUri = new Uri(largeThumbnailUri, UriKind.Absolute);
                }

                hostFilesListViewItems.Add(new FileRepresentation
                {
                    smallThumbnailUri = iconPlaceholderPath,
                    largeThumbnailUri = iconUri,
                    displayName = name,
                    fullPath = fullPath,
                    favorite = favorite
                });
            }

            CollectionView CIView = (CollectionView)CollectionViewSource.GetDefaultView(HostFilesIconView.ItemsSource);
            if (CIView != null)
            {
                CIView.Refresh();
                // Columns are re-fitted after Refresh, so they measure the new rows.
                ResizeListViewColumns();
                ScrollViewer scrollViewer = FMUtils.FindVisualChild<ScrollViewer>(HostFilesIconView);
                if (scrollViewer != null)
                {
                    scrollViewer.ScrollToTop();
                }
                // The scroll info is refreshed later again, after the new tiles have had time to
                // be laid out.
                DelayedRefreshScrollViewer(scrollViewer);
            }
            // Uses the unfiltered total; FilesFilter_TextChanged later sets the filtered count.
            FilesFilter.ResultCount = count;
        }

        /// <summary>
        /// An auto-sized GridView column only measures again when its Width changes, so each NaN
        /// column is first pinned to its ActualWidth and then set back to NaN, which makes it fit
        /// the current content.
        /// </summary>
        private void ResizeListViewColumns()
        {
            GridView grd = HostFilesListView.View as GridView;
            if (grd != null)
            {
                foreach (var column in grd.Columns)
                {
                    if (Double.IsNaN(column.Width))
                    {
                        column.Width = column.ActualWidth;
                    }
                    column.Width = Double.NaN;
                }
            }
        }

        /// <summary>
        /// Waits 100 ms and then queues InvalidateScrollInfo on the dispatcher, so the scroll
        /// viewer computes its extent again after layout has had time to settle. A null viewer is
        /// ignored, and since the method is async void, callers go on without waiting.
        /// </summary>
        public async void DelayedRefreshScrollViewer(ScrollViewer sviewer)
        {
            if (null != sviewer)
            {
                await Task.Delay(100);
                await Dispatcher.BeginInvoke(
                    new Action(() => { sviewer.InvalidateScrollInfo(); }), new object[0]);
            }
        }

        /// <summary>
        /// Maps the model's result code to a page: 0 loads the files and brings back the remembered
        /// mode, -1 shows progress, -3 shows the permission message, and any other code shows the
        /// model's error text for the last host, or the blank page when there is none.
        /// </summary>
        private void ProcessResponse(int err)
        {
            switch (err)
            {
                case 0:
                    LoadHostFiles();

                    // The Switch method selects the matching page, replacing kNoView, and also
                    // writes the mode to storage again.
                    if (tileViewSelected)
                        TileViewSelected(null, null);
                    else
                        ListViewSelected(null, null);
                    break;

                case (int)FileListResultError.kWaitingForHostResponse:
                    DetailView.SelectedIndex = (int)DetailViews.kProgressView;
                    break;

                case (int)FileListResultError.kNoPermissionToViewFiles:
                    DetailView.SelectedIndex = (int)DetailViews.kMessageView;
                    ErrorMessageText.Text = FindResource("NoPermissionToViewFiles") as string;
                    break;

                default:
                    if (lastSelectedHost != null)
                    {
                        ErrorMessageText.Text = mModel.GetLastErrorString(lastSelectedHost.HostAddress, lastSelectedHost.DisplayName);
                        DetailView.SelectedIndex = (int)DetailViews.kMessageView;
                    }
                    else
                    {
                        DetailView.SelectedIndex = (int)DetailViews.kNoView;
                    }
                    break;
            }
        }

        /// <summary>
        /// The host is stored, auth info is reset, and the list and page are cleared before the
        /// request, so files from the previous host never show while the new result is pending. For
        /// a null host no request is made and only the title is cleared.
        /// </summary>
        private void HandleSelectionChanged(HostRepresentation host)
        {
            lastSelectedHost = host;

            mModel.ResetDBAuthInfo();

            hostFilesListViewItems.Clear();
            DetailView.SelectedIndex = (int)DetailViews.kNoView;

            if (host != null)
            {
                // If a user switched to a new server (or if a new server was selected in the end)
                // clear the current search.
                FilesFilter.Text = string.Empty;
                mModel.InitializeHostFiles(host.HostAddress, host.DisplayName, host.TemporarilyTrustHost, ((int error) =>
                {
                    ProcessResponse(error);
                }));
                UpdateHostNameTitle(host);
            }
            else
            {
                UpdateHostNameTitle(null);
            }
        }

        private void ToggleButton_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            /* If we don't prevent the double click form being handled, it kills the switching behavior, as the
             * first click and the second click cause the switch to happen, and the third click is interpreted as
             * a doubleclick, which causes only the transition to work. We don't want any double clicks to impact
             * the transitioning.
             */
            e.Handled = true;
        }

        /* Text preview images are very small and vary considerably due to their nature, and we do not want to replace
         * all text preview icons with this default that is never update. So, we will only resort to using the default
         * preview icons if there is no file previewed image.
         */

        private void LargeImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
            (sender as System.Windows.Controls.Image).Source = new BitmapImage(new Uri(
                "pack://application:,,,/WindowsUI;Component/LaunchCenter/defaultThumb96@2x.png", UriKind.Absolute));
        }

        /// <summary>
        /// When a small thumbnail fails to load, the 24 px default is put in its place; the sender
        /// must be an Image. LoadHostFiles uses the 32 px image as the placeholder instead.
        /// </summary>
        private void SmallImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
            (sender as System.Windows.Controls.Image).Source = new BitmapImage(new Uri(
                "pack://application:,,,/WindowsUI;Component/LaunchCenter/defaultThumb24@2x.png", UriKind.Absolute));
        }

        /// <summary>
        /// A null host clears the title.
        /// </summary>
        private void UpdateHostNameTitle(HostRepresentation host)
        {
            string str = string.Empty;
            if (host != null)
            {
                str = host.DisplayName;
            }

            HostNameTitle.Text = str;
        }

        //Note sinlge click on a server icon selects it
        private void HostsSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // A selection change raised while this handler is still running is ignored.
            if (preventHostSelectionReentrancy)
            {
                return;
            }
            preventHostSelectionReentrancy = true;

            // A tree item that is not a HostRepresentation counts as no selection and clears the
            // file list.
            HostRepresentation host = e.NewValue as HostRepresentation;
            if (host != null)
            {
                HandleSelectionChanged(host);
            }
            else
            {
                HandleSelectionChanged(null);
            }

            preventHostSelectionReentrancy = false;
        }

        /// <summary>
        /// OK is enabled only while the view that raised the event has a selected row.
        /// </summary>
        private void ListViewChanged(object sender, SelectionChangedEventArgs e)
        {
            ListView lview = sender as ListView;
            OKButton.IsEnabled = lview.SelectedIndex == -1 ? false : true;
        }

		// Custom event handlers for listview ensure the select all event only fires when the listview has focus.
		// The default select all event isn't localized so won't work with submenus, and on windows the key press for select all is swallowed before the event gets to list view.
		private void ExecuteListViewSelectAll(object sender, ExecutedRoutedEventArgs e)
		{
			var listView = sender as ListView;
			if (listView != null)
			{
				(sender as ListView).SelectAll(); // Actually perform select all
			}
		}

		/// <summary>
		/// CanExecute stays at its default, false, for any sender that is not a ListView.
		/// </summary>
		private void ListViewSelectAllCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			if (sender is ListView)
			{
				e.CanExecute = true;
			}
		}

		/// <summary>
		/// When the star is toggled on a selected row, the new state applies to every selected row
		/// in that list; on an unselected row it applies only to that row. The flags are set
		/// locally, the list is refreshed, and then the paths go to AddFavorites or DeleteFavorites
		/// depending on the toggle. For example, with three rows selected, checking one star marks
		/// all three and adds three paths.
		/// </summary>
		protected void OnModifyFavorite(object sender, RoutedEventArgs e)
        {
            ListViewItem lvi = (sender as ToggleButton).FindVisualParent<ListViewItem>();
			string[] selectedfiles;
            if (lvi.IsSelected)
            {
                var count = 0;
                var listView = lvi.FindVisualParent<ListView>();

                // The array is sized to the selection, and count fills it in order.
                selectedfiles = new string[listView.SelectedItems.Count];
                foreach (var fileItem in listView.SelectedItems)
                {
                    FileRepresentation fileRep = fileItem as FileRepresentation;
                    fileRep.favorite = (sender as ToggleButton).IsChecked.Value;
                    selectedfiles[count] = fileRep.fullPath;
                    count = count + 1;
                }
            }
            else
            {
                // For a row that is not selected, only that row changes.
                FileRepresentation fileRep = ((FrameworkElement)sender).DataContext as FileRepresentation;
                fileRep.favorite = (sender as ToggleButton).IsChecked.Value;
                selectedfiles = new string[1];
                selectedfiles[0] = fileRep.fullPath;
            }

            (sender as ToggleButton).FindVisualParent<ListView>().Items.Refresh();

            //update model
            if ((sender as ToggleButton).IsChecked.Value)
            {
                mModel.AddFavorites(selectedfiles);
            }
            else
            {
                mModel.DeleteFavorites(selectedfiles);
            }
        }

        /// <summary>
        /// Empty filter text shows every file; otherwise the filter keeps names that contain the
        /// text in any case, so "rep" matches "Sales Report".
        /// </summary>
        private bool FilesFilterFunction(object item)
        {
            if (String.IsNullOrEmpty(FilesFilter.Text))
                return true;

            return ((item as FileRepresentation).displayName.IndexOf(FilesFilter.Text, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        private void FilesFilter_TextChanged(object sender, EventArgs e)
        {
            /* The "HostFilesListView.ItemsSource != null" means whether the file source has been created (not NULL). If we search before
             * the source file has been created, it will crash.
             * Starting in Windows MiraLor 15 Beta 4, we are closing OpenRemoteUI when the model is doing ends OnExit(). Also,
             * we delay releasing the OpenRemoteUI instance (on the model side) and when we pop up OpenRemoteUI again, we
             * revive the OpenRemoteUI instance. Because we have two timers and we do not know the exact sequence of them
             * executing. in FilesFilter_TextChanged(), I have added "isClosing" to make sure it is fine when we search
             * after we want to close OpenRemoteUI.
            */
            if (HostFilesListView.ItemsSource != null && !isClosing)
            {
                CollectionViewSource.GetDefaultView(
                        HostFilesListView.ItemsSource).Refresh();
                // Read after Refresh, so the count reflects only the rows that pass the filter.
                FilesFilter.ResultCount = HostFilesListView.Items.Count;
                // Only the tile view gets the delayed scroll refresh.
                if (HostFilesIconView.IsVisible)
                {
                    var scrollViewer = FMUtils.FindVisualChild<ScrollViewer>(HostFilesIconView);
                    DelayedRefreshScrollViewer(scrollViewer);
                }
            }
        }

        /// <summary>
        /// Walks the filtered collection view and collects the items whose IsSelected flag is set,
        /// in view order; rows hidden by the filter are left out. Both branches get the default
        /// view of the same collection.
        /// </summary>
        private List<FileRepresentation> SelectedFiles()
        {
            List<FileRepresentation> fileRepsArray = new List<FileRepresentation>();
            CollectionView cv = null;
            if (this.TileView.IsChecked.Value)
            {
                cv = (CollectionView)CollectionViewSource.GetDefaultView(HostFilesIconView.ItemsSource);
            }
            else
            {
                cv = (CollectionView)CollectionViewSource.GetDefaultView(HostFilesListView.ItemsSource);
            }

            int cvCount = cv.Count;
            for (int i = 0; i < cvCount; i++)
            {
                FileRepresentation file = cv.GetItemAt(i) as FileRepresentation;
                if (file != null && file.IsSelected)
                {
                    fileRepsArray.Add(file);
                }
            }

            return fileRepsArray;
        }

		// This action opens a network path (user type in a network path that starts with "fmnet").
		private void OpenFileFromNetworkPath(object sender, RoutedEventArgs e)
        {
            // With a host selected, the dialog is pre-filled with "fmnet:/" plus the host address
            // and "/", plus the display name and ".fmp12" when exactly one file is selected. For
            // example, host "hostA" with "Sales" selected gives fmnet:/hostA/Sales.fmp12. With
            // zero or several files selected, only the host part is filled in.
            INetworkPathDialogManagedModel networkPathDialogModel = mModel.GetNetworkPathDialogModel();

            HostRepresentation host = ServerPicker.HostsTreeView.SelectedItem as HostRepresentation;

            NetworkPathDialogUI networkPathDialog = new NetworkPathDialogUI(networkPathDialogModel);
            networkPathDialog.HasInteropLayer = false;
            networkPathDialog.Owner = this;

            if (host != null)
            {
                string url = "fmnet:/";
                url += host.HostAddress;
                url += "/";

                List<FileRepresentation> selectedFiles = SelectedFiles();
                if (selectedFiles.Count == 1)
                {
                    FileRepresentation selectedDatabaseFile = selectedFiles[0];
                    url += selectedDatabaseFile.displayName;
                    url += ".fmp12";
                }

                networkPathDialog.networkPath = url;
            }

            // If the network path dialog is accepted, this dialog also closes as accepted, without
            // passing any files to AddFileToOpen.
            if (networkPathDialog.ShowDialog() == true)
            {
                DialogResult = true;
                Close();
            }
        }

        private void TileViewSelected(object sender, RoutedEventArgs e)
        {
            SwitchToTileView();
        }

        private void ListViewSelected(object sender, RoutedEventArgs e)
        {
            SwitchToListView();
        }

        /// <summary>
        /// Keeps the two toggles mutually exclusive, records the mode for ProcessResponse, shows
        /// the tile page, and stores 1, which the constructor reads as tile mode.
        /// </summary>
        private void SwitchToTileView()
        {
            this.TileView.IsChecked = true;
            ListView.IsChecked = false;
            tileViewSelected = true;
            DetailView.SelectedIndex = (int)DetailViews.kTileView;

            // save last viewMode state to registry.
			mModel.GetRegistryHelperManagedModel().WriterPersistentInformation((int)PersistentState.kTileView, 1);
        }

        /// <summary>
        /// Same as SwitchToTileView, but stores 0, which the constructor treats as list mode.
        /// </summary>
        private void SwitchToListView()
        {
            ListView.IsChecked = true;
            this.TileView.IsChecked = false;
            tileViewSelected = false;
            DetailView.SelectedIndex = (int)DetailViews.kListView;

            // save last viewMode state to registry.
			mModel.GetRegistryHelperManagedModel().WriterPersistentInformation((int)PersistentState.kTileView, 0);
        }

        /// <summary>
        /// The press is marked handled so that the toggle button's own click handling does not run;
        /// SwitchToTileView sets both toggles itself. The focus check comes first, while focus is
        /// still in the old view.
        /// </summary>
        private void TileView_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ShouldRefocusDetailView();
            SwitchToTileView();
            e.Handled = true;
        }

        /// <summary>
        /// Sets the refocus flag when the focused element is a ListView or sits inside one; it
        /// never clears the flag.
        /// </summary>
        private void ShouldRefocusDetailView()
        {
            var element = FocusManager.GetFocusedElement(this) as FrameworkElement;
            if (null != element)
            {
                var parent = element as ListView;
                if (null == parent)
                {
                    parent = element.FindVisualParent<ListView>();
                }
                if (null != parent)
                {
                    shouldFocusDetailView = true;
                }
            }
        }

        private void ListView_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ShouldRefocusDetailView();
            SwitchToListView();
            e.Handled = true;
        }

        /// <summary>
        /// When a list finishes loading, it focuses and scrolls to the saved row. If the row's
        /// container does not exist yet, the index is kept for a later Loaded event.
        /// </summary>
        private void ListViewItemLoaded(object sender, RoutedEventArgs e)
        {
            ListView lvItem = sender as ListView;

            if (firstSeledctedIndex != -1)
            {
                ListViewItem item = lvItem.ItemContainerGenerator.ContainerFromIndex(firstSeledctedIndex) as ListViewItem;
                if (item != null)
                {
                    item.Focus();
                    lvItem.ScrollIntoView(item);
                    firstSeledctedIndex = -1;
                }
            }
        }

        /// <summary>
        /// While a refocus is pending, the list that becomes visible subscribes ListViewItemLoaded
        /// and clears the flag, and a list that hides saves its selected index. When the old view
        /// hides before the new one shows, the new view focuses the row that was selected in the
        /// old one; both views share one collection view, so the index points to the same item.
        /// </summary>
        private void DetailView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (shouldFocusDetailView == true)
            {
                ListView lview = sender as ListView;
                if (lview != null && lview.IsVisible)
                {
                    lview.Loaded += ListViewItemLoaded;
                    shouldFocusDetailView = false;
                }
                else
                {
                    firstSeledctedIndex = lview.SelectedIndex;
                }
            }
        }
    }
}
