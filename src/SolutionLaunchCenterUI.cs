/*
 * Drives a launch dialog that lists local favorite and recent files, lists the files of a remote
 * host, and builds menus, all on top of a native model wrapper held in mModel. Local items go into
 * one shared collection, grouped by category, that feeds both the list view and the tile view.
 * Host files arrive asynchronously: a request is started, then a 200 ms polling timer waits for
 * the model to answer, and a 3 s timer shows a waiting message if the answer is slow. The
 * reloadFiles flag blocks ReloadFiles while the dialog changes files itself, and loadingLocalFiles
 * blocks favorites rewrites during a rebuild. Submenus are rebuilt each time they open, and their
 * command parameters must match the index arithmetic in ExecuteFMCommand.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace WindowsUI
{
	public partial class SolutionLaunchCenterUI : FMWindow, INotifyPropertyChanged
	{
		/// <summary>
		/// Registers the window handle with the shell so that files dropped on it arrive as
		/// WM_DROPFILES messages; called once the handle exists in OnSourceInitialized.
		/// </summary>
		[DllImport("shell32.dll")]
		static extern void DragAcceptFiles(IntPtr hwnd, bool fAccept);

		/// <summary>
		/// Sends a message synchronously to another window; used to pass dropped-file messages on
		/// to the main application window.
		/// </summary>
		[DllImport("user32.dll")]
		static extern IntPtr SendMessage(IntPtr hwnd, uint msg, IntPtr wParam, IntPtr lParam);

		/// <summary>
		/// Pane id handed to the FMWindow base constructor.
		/// </summary>
		private const int IDD_LAUNCH_CENTER = 14500;
		private const int IDD_LAUNCH_CENTER_HOSTS = 14502;

		/// <summary>
		/// Localized group labels stored in FileRepresentation.category; grouping, drop rules and
		/// the collection-change refresh all compare against these exact strings.
		/// </summary>
		string FavoritesString = Strings.GetLocalizedFMString(FMStringIDs.kFavoriteFilessStrID);
		string RecentString = Strings.GetLocalizedFMString(FMStringIDs.kRecentFilesStrID);
		/// <summary>
		/// True only while LoadLocalFiles refills listViewItems, so the CollectionChanged handler
		/// skips rewriting favorites for every re-added item.
		/// </summary>
		bool loadingLocalFiles = false;

		/// <summary>
		/// Read by ListViewLoaded to choose which local view gets focus.
		/// </summary>
		bool tileViewSelected = false;
		/// <summary>
		/// Set once the hover delay has elapsed over a tile, so later tiles show their star at
		/// once; cleared when the mouse leaves the main view.
		/// </summary>
		bool favoriteStarTimerFired = false;

		/// <summary>
		/// One pending hover timer at a time; it is replaced on each tile enter and cancelled on
		/// tile exit.
		/// </summary>
		System.Windows.Threading.DispatcherTimer favoriteStarTimer = null;

		/// <summary>
		/// GetLastError returns -1 while the host has not answered, 0 on success, and any other
		/// value for an error whose text comes from GetLastErrorString.
		/// </summary>
		private enum FileListResultError
		{
			kWaitingForHostResponse = -1
		}

		/// <summary>
		/// Compared with the integer from GetDefaultsOverride; kNone (0) means the persisted tab
		/// position is used.
		/// </summary>
		private enum DefaultsOverride
		{
			kNone,
			kLocal,
			kHosts
		}

		/// <summary>
		/// Integer keys for the registry helper; UpdateSegmentFromModel reads kTabPosition.
		/// </summary>
		private enum PersistentState
		{
			kTabPosition,
			kTileListView,
			kFavoriteExpansion,
			kRecentExpansion,
			kCurrentlyOpenExpansion,
			kHideShowHosts,
			kFavoriteFilter
		}

		///////////////////////////////////////////////////////////////////////
		//
		// public data members
		//
		private ISolutionLaunchCenterManagedModelWrapper mModel = null;
		/// <summary>
		/// Single source for both LocalFiles and LocalFilesIcon, so both views share one default
		/// collection view and a single grouping and filter.
		/// </summary>
		public ObservableCollection<FileRepresentation> listViewItems { get; set; }
		/// <summary>
		/// Shared by HostFilesListView and HostFilesIconView; LoadHostFiles clears and refills it
		/// in place.
		/// </summary>
		public ObservableCollection<FileRepresentation> hostFilesListViewItems { get; set; }
		public ObservableCollection<HostRepresentation> hostListViewItems;
		/// <summary>
		/// Set after the timers are stopped in the Closed handler.
		/// </summary>
		public bool isClosing = false;

		///////////////////////////////////////////////////////////////////////
		//
		// private data members
		//
		private System.Windows.Threading.DispatcherTimer mTimer = null;
		/// <summary>
		/// Polls the host file request every 200 ms; see FileRetrievalTimerHandler.
		/// </summary>
		private System.Windows.Threading.DispatcherTimer mFileRetrievalTimer = null;
		/// <summary>
		/// Delays the waiting indicator by 3 s so fast host answers show nothing.
		/// </summary>
		private System.Windows.Threading.DispatcherTimer mProgressTimer = null;

		/// <summary>
		/// Both are rebuilt on every HiddenWindows read. The enumeration order of mOtherWindows is
		/// what maps a CMD_OPEN_DOC_WND offset to a window handle, both in the Window submenu and
		/// in ExecuteFMCommand.
		/// </summary>
		List<WindowStatePair> mHiddenWindows = new List<WindowStatePair>();
		/// <summary>
		/// Keyed by window handle, with the window title as value.
		/// </summary>
		Dictionary<IntPtr, string> mOtherWindows = new Dictionary<IntPtr, string>();

		//
		// const
		//
		const int WM_DROPFILES = 563;

		/// <summary>
		/// While true, TextFilter_TextChanged does nothing.
		/// </summary>
		bool mFilterIMEPreview = false;

		///////////////////////////////////////////////////////////////////////
		//
		// class methods
		//
		public SolutionLaunchCenterUI(ISolutionLaunchCenterManagedModelWrapper model) : base(
				IDD_LAUNCH_CENTER, // id of the pane you're mating to
				true, // this window has menus,  should pretty much always be true, period.
				true, // this window is Submenu Buddy window, which means it won't
				// activate the app at show-window time, this is good for panes
				// that get mounted in other application windows
				true, // a valid Database is not required
				model // C++ backing UI model
				)
		{
			// Must run before any named control below is touched.
			InitializeComponent();

			LocalFiles.Loaded += ListViewLoaded;
			LocalFilesIcon.Loaded += ListViewLoaded;

			OperatingSystem osInfo = Environment.OSVersion;
			// Example: version 6.1 skips the margin changes, while 6.2 and 10.0 both apply them.
			if ((osInfo.Version.Major > 6) ||
				 (osInfo.Version.Major == 6 && osInfo.Version.Minor >= 2))
			{
				// Adjust visual Effects for Window 8.x +
				SplitView.Margin = new Thickness(0, -2, 0, 0);
				LocalFiles.Margin = new Thickness(1, 1, -4, -2);
				LocalFilesIcon.Margin = new Thickness(0, 0, -3, -2);
				TabNavigation.Margin = new Thickness(-3, 11, -4, 36);
			}

			// Must be set before LoadLocalFiles and UpdateSegmentFromModel, which both call into
			// the model.
			mModel = model;

			// Set Dialog title
			this.Title += " - " + mModel.FMCommandName((uint)FMMenuCmd.ID_SLC_GET_PRODUCT_NAME);
			// The collections must exist before LoadLocalFiles clears and fills them.
			hostListViewItems = new ObservableCollection<HostRepresentation>();

			listViewItems = new ObservableCollection<FileRepresentation>();
			hostFilesListViewItems = new ObservableCollection<FileRepresentation>();

			mModel.GetHostsViewModel().CountOfFavoriteHosts();
			String cachedSortColumnName = String.Empty;
			String cachedSortDirection = String.Empty;
			String cachedFilter = String.Empty;
			String cachedSortHeader = String.Empty;

			// Runs before the CollectionChanged handler is attached, so the first fill neither
			// rewrites favorites nor refreshes the view.
			LoadLocalFiles();

			listViewItems.CollectionChanged += listViewItems_CollectionChanged;

			// Chooses the starting tab from the model override or the persisted position.
			UpdateSegmentFromModel();
		}

		/// <summary>
		/// Gives keyboard focus to whichever local view is the current one once it has loaded.
		/// </summary>
		private void ListViewLoaded(object sender, RoutedEventArgs e)
		{
			if (!tileViewSelected)
			{
				LocalFiles.Focus();
			}
			else
			{
				LocalFilesIcon.Focus();
			}
		}

		/// <summary>
		/// When a list becomes visible, for example after a switch between list and tile view, it
		/// takes focus; the sender is assumed to be a ListView.
		/// </summary>
		private void VisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if ((bool)e.NewValue)
			{
				(sender as System.Windows.Controls.ListView).Focus();
			}
		}

		/// <summary>
		/// Timers are stopped first so that no tick reaches the model after CloseDialog.
		/// </summary>
		private void FMWindow_Closed(object sender, EventArgs e)
		{
			ShutdownTimers();

			isClosing = true;
			mModel.CloseDialog();
		}

		/// <summary>
		/// A null or empty stream is ignored; otherwise a byte copy and its length go to the host
		/// model's thumbnail cache.
		/// </summary>
		public void WriteThumbnailToCache(System.IO.MemoryStream memStream, string fullPath, bool isLargeIcon)
		{
			if (memStream != null && memStream.Length > 0)
			{
				mModel.GetHostsViewModel().WriteThumbnailToCache(memStream.ToArray(), memStream.Length, fullPath, isLargeIcon);
			}
		}

		/// <summary>
		/// Escape empties the filter box and drops keyboard focus; marking the key handled stops it
		/// from travelling further.
		/// </summary>
		private void HandleKeyDown(object sender, KeyEventArgs e)
		{
			System.Windows.Controls.TextBox tb = sender as System.Windows.Controls.TextBox;

			if (e.Key == Key.Escape)
			{
				tb.Clear();
				Keyboard.ClearFocus();
				e.Handled = true;
			}
		}

		/// <summary>
		/// A double click opens the current selection in the same way as the OK button.
		/// </summary>
		private void HandleDoubleClick(object sender, MouseButtonEventArgs e)
		{
			OnOK(null, null);
		}

		/// <summary>
		/// Each timer is stopped and nulled so that StartProgressTimer and StartFileRetrievalTimer
		/// would build fresh ones.
		/// </summary>
		private void ShutdownTimers()
		{
			if (mTimer != null)
			{
				mTimer.Stop();
				mTimer = null;
			}

			if (mFileRetrievalTimer != null)
			{
				mFileRetrievalTimer.Stop();
				mFileRetrievalTimer = null;
			}

			if (mProgressTimer != null)
			{
				mProgressTimer.Stop();
				mProgressTimer = null;
			}
		}

		#region MouseButtonEvents

		/// <summary>
		/// A plain click opens the button's own context menu below it; buttons without one do
		/// nothing.
		/// </summary>
		private void btnTool_Click(object sender, RoutedEventArgs e)
		{
			System.Windows.Controls.Button tbtn = sender as System.Windows.Controls.Button;

			if (tbtn.ContextMenu != null)
			{
				tbtn.ContextMenu.PlacementTarget = tbtn;
				tbtn.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;

				tbtn.ContextMenu.IsOpen = true;
			}
		}

		#endregion

		/// <summary>
		/// Hides only the spinner; MessageView is left for FileRetrievalTimerHandler to set.
		/// </summary>
		private void StopProgressTimer()
		{
			if (mProgressTimer != null)
			{
				mProgressTimer.Stop();
			}
			this.progressIndicator.Visibility = Visibility.Hidden;
		}

		/// <summary>
		/// Fires once, 3 s after StartProgressTimer, and only if the host has not answered by then;
		/// it stops itself so the message is not reapplied.
		/// </summary>
		private void ProgressTimerHandler(object sender, EventArgs e)
		{
			this.progressIndicator.Visibility = Visibility.Visible;
			this.MessageViewText.Text = Strings.GetLocalizedDBString(DBStringIDs.kWaitingForResponseStrID);
			this.MessageView.Visibility = Visibility.Visible;

			// this this to stop the timer as many times as you like - okay if you
			// happen to be stopping it when it has never been started -
			mProgressTimer.Stop();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			this.Icon = new BitmapImage(new Uri("pack://application:,,,/WindowsUI;Component/SolutionLaunchCenter/defaultThumb24.png", UriKind.Absolute));
			this.Icon = null;
		}

		/// <summary>
		/// The window handle first exists here, so the message hook and drag-accept registration
		/// cannot run any earlier.
		/// </summary>
		protected override void OnSourceInitialized(EventArgs e)
		{
			base.OnSourceInitialized(e);

			IntPtr handle = new WindowInteropHelper(this).Handle;
			(PresentationSource.FromVisual(this) as HwndSource).AddHook(WndProc);
			DragAcceptFiles(handle, true);
		}

		/// <summary>
		/// Dropped files are not handled by this dialog: the message is marked handled and
		/// forwarded with its original wParam (the drop handle) to the main window. Every other
		/// message passes through, with handled left false.
		/// </summary>
		private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			if (msg == WM_DROPFILES)
			{
				handled = true;

				IntPtr wndHwnd = FMWindow.appKeyGetter.GetMainWndHwnd();
				SendMessage(wndHwnd, WM_DROPFILES,
						wParam, lParam);

			}
			return IntPtr.Zero;
		}

		// Handles either double click or the OK button
		protected void OnOK(object sender, RoutedEventArgs e)
		{
			// Blocks ReloadFiles while OpenFiles may change recent files; the flag is restored at
			// the end even if the window closed.
			reloadFiles = false;

			System.Windows.Controls.TabItem selectedTabItem = TabNavigation.SelectedItem as System.Windows.Controls.TabItem;

			System.Collections.IList theSelectedItems = null;

			// The tab name "Local" selects the local views; any other tab is treated as the hosts
			// tab. Within a tab, the visible view supplies the selection.
			if (selectedTabItem.Name == "Local")
			{
				if (LocalFiles.IsVisible)
				{
					theSelectedItems = LocalFiles.SelectedItems;
				}
				else
				{
					theSelectedItems = LocalFilesIcon.SelectedItems;
				}
			}
			else
			{
				if (this.HostFilesIconView.IsVisible)
				{
					theSelectedItems = HostFilesIconView.SelectedItems;
				}
				else
				{
					theSelectedItems = HostFilesListView.SelectedItems;
				}
			}

			// The full paths of the selected rows are passed to the model, and the dialog closes
			// only if the model reports success; an empty selection yields an empty array.
			if (theSelectedItems != null)
			{
				String[] fileLocations = new String[theSelectedItems.Count];
				int index = 0;
				foreach (System.Object item in theSelectedItems)
				{
					FileRepresentation fileRow = item as FileRepresentation;
					fileLocations[index] = fileRow.fullPath;
					index++;
				}

				if (mModel.OpenFiles(fileLocations))
				{
					Close();
				}
			}
			reloadFiles = true;
		}

		protected void OnBrowseForFiles(object sender, RoutedEventArgs e)
		{
			// Same pattern as the other model actions: the dialog closes only when the model
			// reports true.
			if (mModel.OpenBrowseFileDialog())
			{
				Close();
			}
		}

		protected void OnCancel(object sender, RoutedEventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Refreshing a default view re-runs whatever filter that view carries against the new
		/// text. Both local views share one collection and so one default view, which is why
		/// refreshing one of them is enough.
		/// </summary>
		private void TextFilter_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (!mFilterIMEPreview)
			{
				System.Windows.Controls.TextBox tBox = sender as System.Windows.Controls.TextBox;
				if (tBox.Text == String.Empty)
				{
					// The clear button appears only while there is filter text.
					FileListClearFilterButton.Visibility = Visibility.Hidden;
				}
				else
				{
					FileListClearFilterButton.Visibility = Visibility.Visible;
				}
				if (LocalFiles.ItemsSource != null)
				{
					CollectionViewSource.GetDefaultView(this.LocalFiles.ItemsSource).Refresh();
				}
				else if (LocalFilesIcon.ItemsSource != null)
				{
					CollectionViewSource.GetDefaultView(this.LocalFilesIcon.ItemsSource).Refresh();
				}

				if (this.HostFilesListView.ItemsSource != null)
				{
					CollectionViewSource.GetDefaultView(this.HostFilesListView.ItemsSource).Refresh();
				}
				else if (this.HostFilesIconView.ItemsSource != null)
				{
					CollectionViewSource.GetDefaultView(this.HostFilesIconView.ItemsSource).Refresh();
					ScrollViewer filterScrollView1 = FMUtils.FindVisualChild<System.Windows.Controls.ScrollViewer>(this.HostFilesIconView);
					// After the host tile view shrinks or grows, the scroll info is invalidated
					// after a short delay so the scrollbar matches the new content.
					DelayedRefreshScrollViewer(filterScrollView1);
				}
			}
		}

		private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
		{
		}

		private void OnNewFromExistingClicked(object sender, RoutedEventArgs e)
		{
			NewFromExisting();
		}

		private void OnStarterSolutionClicked(object sender, RoutedEventArgs e)
		{
			NewStarterSolution();
		}

		private void OnNewSolutionClicked(object sender, RoutedEventArgs e)
		{
			NewDatabase();
		}

		private void UpdateFavorites()
		{
			// Re-reads the favorite flag of every host file from the model by full path.
			for (int i = 0; i < this.hostFilesListViewItems.Count; i++)
			{
				hostFilesListViewItems[i].favorite = mModel.GetHostsViewModel().IsFavorite(hostFilesListViewItems[i].fullPath);
			}
		}

		private void NewFromExisting()
		{
			// Opens a model dialog and closes this window only when the model returns true;
			// NewStarterSolution and NewDatabase work the same way.
			if (mModel.DisplayConversionDialog())
			{
				Close();
			}
		}

		private void NewStarterSolution()
		{
			if (mModel.NewStarterSolution())
			{
				Close();
			}
		}

		/// <summary>
		/// Implement Remove from recent files and Remove from Favorites
		/// </summary>
		protected void Keydown_Handler(object sender, KeyEventArgs e)
		{
			// Blocks ReloadFiles while the model's lists are being edited.
			reloadFiles = false;
			if (e.Key == Key.Delete)
			{
				System.Windows.Controls.ListView theList = sender as System.Windows.Controls.ListView;
				if (theList != null)
				{
					List<String> favoritesToRemove = new List<String>();
					List<String> recentsToRemove = new List<String>();
					// SelectedItems is copied first because removing an item from the source
					// changes the selection during the loop. Starred rows are removed from
					// favorites and the rest from recents, and the ItemsSource is assumed to be an
					// ObservableCollection.
					foreach (var item in new System.Collections.ArrayList(theList.SelectedItems))
					{
						FileRepresentation val = item as FileRepresentation;
						if (val.favorite)
						{
							favoritesToRemove.Add(val.fullPath);
						}
						else
						{
							recentsToRemove.Add(val.fullPath);
						}
						((ObservableCollection<FileRepresentation>)theList.ItemsSource).Remove(item as FileRepresentation);
					}

					mModel.GetMySolutionsListViewModel().DeleteFavorites(favoritesToRemove.ToArray());
					mModel.GetMySolutionsListViewModel().DeleteRecents(recentsToRemove.ToArray());
				}
			}
			reloadFiles = true;
		}

		protected void OnModifyFavorite(object sender, RoutedEventArgs e)
		{
			reloadFiles = false;
			// If the clicked star's row is selected, the new state applies to every selected row
			// in that list; otherwise it applies only to the clicked row.
			ListViewItem listItem = FMUtils.FindVisualParent<ListViewItem>(sender as ToggleButton);
			String[] favoriteArrayToAddOrRemove;
			if (listItem.IsSelected)
			{
				int index = 0;
				ListView lv = FMUtils.FindVisualParent<ListView>(listItem);
				favoriteArrayToAddOrRemove = new String[lv.SelectedItems.Count];
				foreach (var item in lv.SelectedItems)
				{
					FileRepresentation val = item as FileRepresentation;
					val.favorite = (sender as ToggleButton).IsChecked.Value;
					favoriteArrayToAddOrRemove[index++] = val.fullPath;
				}
			}
			else
			{
				FileRepresentation val = (sender as System.Windows.Controls.Primitives.ToggleButton).DataContext as FileRepresentation;
				val.favorite = (sender as ToggleButton).IsChecked.Value;
				favoriteArrayToAddOrRemove = new String[1];
				favoriteArrayToAddOrRemove[0] = val.fullPath;
			}
			// Redraws the list so that the new star states show.
			FMUtils.FindVisualParent<ListView>(sender as ToggleButton).Items.Refresh();
			// The checked state decides whether the collected paths are added to or removed from
			// the model's favorites.
			if ((sender as System.Windows.Controls.Primitives.ToggleButton).IsChecked.Value == true)
			{
				mModel.GetMySolutionsListViewModel().AddFavorites(favoriteArrayToAddOrRemove);
			}
			else
			{
				mModel.GetMySolutionsListViewModel().DeleteFavorites(favoriteArrayToAddOrRemove);
			}
			reloadFiles = true;
		}

		private void NewDatabase()
		{
			if (mModel.NewDatabase())
			{
				Close();
			}
		}

		/// <summary>
		/// Refills hostFilesListViewItems with the files InitalizeHostFiles loaded and binds both
		/// host views to it. An empty thumbnail path falls back to the bundled default images.
		/// </summary>
		private void LoadHostFiles()
		{
			String name = String.Empty;
			String fullPath = String.Empty;
			String largeThumbnailPath = String.Empty;
			String smallThumbnailPath = String.Empty;
			bool favorite = false;

			// Items are rebuilt in model order, indices 0 to count-1, and FileInfo fills the ref
			// strings for each index.
			hostFilesListViewItems.Clear();
			int count = mModel.GetHostsViewModel().NumberOfHostFiles();
			for (uint i = 0; i < count; i++)
			{
				mModel.GetHostsViewModel().FileInfo(i, ref name, ref fullPath, ref largeThumbnailPath, ref smallThumbnailPath, ref favorite);
				hostFilesListViewItems.Add(new FileRepresentation
				{
					smallThumbnailUri = new Uri(smallThumbnailPath == String.Empty ? "pack://application:,,,/WindowsUI;Component/SolutionLaunchCenter/defaultThumb24.png" : smallThumbnailPath, UriKind.Absolute),
					largeThumbnailUri = new Uri(largeThumbnailPath == String.Empty ? "pack://application:,,,/WindowsUI;Component/SolutionLaunchCenter/defaultThumb96.png" : largeThumbnailPath, UriKind.Absolute),
					displayName = name,
					displayPath = fullPath,
					tileViewDisplayPath = fullPath,
					fullPath = fullPath,
					favorite = favorite
				});
			}

			HostFilesListView.ItemsSource = hostFilesListViewItems;
			HostFilesIconView.ItemsSource = hostFilesListViewItems;
		}

		/// <summary>
		/// Polls the host's answer to InitalizeHostFiles every 200 ms until it is no longer waiting;
		/// a host that fills the list at once gets it on the first tick.
		/// </summary>
		private void StartFileRetrievalTimer()
		{
			if (null == mFileRetrievalTimer)
			{
				mFileRetrievalTimer = new System.Windows.Threading.DispatcherTimer();
				mFileRetrievalTimer.Tick += FileRetrievalTimerHandler;
				mFileRetrievalTimer.Interval = TimeSpan.FromMilliseconds(200);
			}

			mFileRetrievalTimer.Start();
		}

		private void FileRetrievalTimerHandler(object sender, EventArgs e)
		{
			// -1 keeps the timer polling; any other result ends the request, stops both timers,
			// and either loads the files (0) or shows the model's error text.
			int err = mModel.GetHostsViewModel().GetLastError();
			if (err == (int)FileListResultError.kWaitingForHostResponse)
			{
				return;
			}

			mFileRetrievalTimer.Stop();
			StopProgressTimer();
			if (err == 0)
			{
				this.MessageView.Visibility = Visibility.Collapsed;
				LoadHostFiles();
			}
			else
			{
				this.MessageViewText.Text = mModel.GetHostsViewModel().GetLastErrorString();
				this.MessageView.Visibility = Visibility.Visible;
			}
		}

		private void UpdateHostNameTitle(String hostName)
		{
			// A Label treats a single underscore as an access-key marker, so underscores are
			// doubled; for example "a_b" becomes "a__b" and displays as "a_b".
			this.HostName.Content = hostName.Replace("_", "__");
		}


		#region ProgressTimerMethods

		private void StartProgressTimer()
		{
			// Built once and reused; each Start begins the 3 s wait again.
			if (null == mProgressTimer)
			{
				mProgressTimer = new System.Windows.Threading.DispatcherTimer();
				mProgressTimer.Tick += ProgressTimerHandler;
				mProgressTimer.Interval = TimeSpan.FromMilliseconds(3000);   // Only put up message if things are taking longish
			}

			mProgressTimer.Start();
		}
		#endregion

		/// <summary>
		/// Null is ignored. After a 100 ms wait, scroll info is invalidated on the dispatcher once
		/// the filtered layout has settled; being async void, callers do not wait for it.
		/// </summary>
		public async void DelayedRefreshScrollViewer(ScrollViewer sviewer)
		{
			if (sviewer != null)
			{
				await Task.Delay(100);
				await this.Dispatcher.BeginInvoke(new Action(() =>
				{
					sviewer.InvalidateScrollInfo();
				}));
			}
		}

		/// <summary>
		/// Favorites go in first, marked as favorites under the Favorites label, followed by recent
		/// files that are not favorites; a file present in both lists therefore appears once, under
		/// Favorites.
		/// </summary>
		private void LoadLocalFiles()
		{
			String displayName = String.Empty;
			String fullPath = String.Empty;
			String smallThumbnailPath = String.Empty;
			String largeThumbnailPath = String.Empty;
			String displayPath = String.Empty;
			String tileViewDisplayPath = String.Empty;
			bool favorite = false;

			Uri thumbnailSmallUri = null;
			Uri thumbnailLargeUri = null;

			loadingLocalFiles = true;

			listViewItems.Clear();
			// The loading flag spans the whole rebuild so the Add events raised here do not
			// rewrite favorites.
			mModel.GetMySolutionsListViewModel().GetLocationString();

			int count = mModel.GetMySolutionsListViewModel().GetFavoriteFilesModel().FileCount();
			for (int i = 0; i < count; i++)
			{
				displayName = mModel.GetMySolutionsListViewModel().GetFavoriteFilesModel().DisplayName(i);
				fullPath = mModel.GetMySolutionsListViewModel().GetFavoriteFilesModel().FullPath(i);
				displayPath = mModel.GetMySolutionsListViewModel().GetFavoriteFilesModel().DisplayPath(i);
				smallThumbnailPath = mModel.GetMySolutionsListViewModel().GetFavoriteFilesModel().SmallThumbnailPath(i);
				tileViewDisplayPath = mModel.GetMySolutionsListViewModel().GetFavoriteFilesModel().TileViewDisplayPath(i);

				// An empty thumbnail path falls back to the bundled 24 px image, and an empty
				// large path to the 96 px one.
				if (smallThumbnailPath == String.Empty)
				{
					thumbnailSmallUri = new Uri("pack://application:,,,/WindowsUI;Component/SolutionLaunchCenter/defaultThumb24.png", UriKind.Absolute);
				}
				else
				{
					thumbnailSmallUri = new Uri(smallThumbnailPath, UriKind.Absolute);
				}

				largeThumbnailPath = mModel.GetMySolutionsListViewModel().GetFavoriteFilesModel().LargeThumbnailPath(i);
				if (largeThumbnailPath == String.Empty)
				{
					thumbnailLargeUri = new Uri("pack://application:,,,/WindowsUI;Component/SolutionLaunchCenter/defaultThumb96.png", UriKind.Absolute);
				}
				else
				{
					thumbnailLargeUri = new Uri(largeThumbnailPath, UriKind.Absolute);
				}

				listViewItems.Add(new FileRepresentation
				{
					smallThumbnailUri = thumbnailSmallUri,
					largeThumbnailUri = thumbnailLargeUri,
					displayName = displayName,
					displayPath = displayPath,
					tileViewDisplayPath = tileViewDisplayPath,
					fullPath = fullPath,
					favorite = true,
					category = FavoritesString
				}
					);
			}

			count = mModel.GetMySolutionsListViewModel().GetRecentsFilesModel().FileCount();
			for (int i = 0; i < count; i++)
			{
				favorite = mModel.GetMySolutionsListViewModel().GetRecentsFilesModel().IsFavorite(i);
				// Recent files that are also favorites are skipped because they were already added
				// above.
				if (favorite == false)
				{
					displayName = mModel.GetMySolutionsListViewModel().GetRecentsFilesModel().DisplayName(i);
					fullPath = mModel.GetMySolutionsListViewModel().GetRecentsFilesModel().FullPath(i);
					displayPath = mModel.GetMySolutionsListViewModel().GetRecentsFilesModel().DisplayPath(i);
					smallThumbnailPath = mModel.GetMySolutionsListViewModel().GetRecentsFilesModel().SmallThumbnailPath(i);
					tileViewDisplayPath = mModel.GetMySolutionsListViewModel().GetRecentsFilesModel().TileViewDisplayPath(i);

					if (smallThumbnailPath == String.Empty)
					{
						thumbnailSmallUri = new Uri("pack://application:,,,/WindowsUI;Component/SolutionLaunchCenter/defaultThumb24.png", UriKind.Absolute);
					}
					else
					{
						thumbnailSmallUri = new Uri(smallThumbnailPath, UriKind.Absolute);
					}

					largeThumbnailPath = mModel.GetMySolutionsListViewModel().GetRecentsFilesModel().LargeThumbnailPath(i);
					if (largeThumbnailPath == String.Empty)
					{
						thumbnailLargeUri = new Uri("pack://application:,,,/WindowsUI;Component/SolutionLaunchCenter/defaultThumb96.png", UriKind.Absolute);
					}
					else
					{
						thumbnailLargeUri = new Uri(largeThumbnailPath, UriKind.Absolute);
					}

					favorite = mModel.GetMySolutionsListViewModel().GetRecentsFilesModel().IsFavorite(i);

					listViewItems.Add(new FileRepresentation
					{
						smallThumbnailUri = thumbnailSmallUri,
						largeThumbnailUri = thumbnailLargeUri,
						displayName = displayName,
						displayPath = displayPath,
						tileViewDisplayPath = tileViewDisplayPath,
						fullPath = fullPath,
						favorite = favorite,
						category = RecentString
					}
						);
				}
			}

			LocalFiles.ItemsSource = listViewItems;
			LocalFilesIcon.ItemsSource = listViewItems;

			// Grouping by category is added only once, so repeated reloads do not stack group
			// levels; the tile view shares this same default view.
			CollectionView view = (CollectionView)CollectionViewSource.GetDefaultView(LocalFiles.ItemsSource);
			PropertyGroupDescription groupDescription = new PropertyGroupDescription("category");
			if (view.GroupDescriptions.Count == 0)
				view.GroupDescriptions.Add(groupDescription);

			loadingLocalFiles = false;
		}

		/// <summary>
		/// The dropped item becomes a favorite under the Favorites label.
		/// </summary>
		private void DragAndDrop_DidDrop(object sender, DidDropEventArgs args)
		{
			FileRepresentation currentObject = args.draggedObject as FileRepresentation;
			currentObject.category = FavoritesString;
			currentObject.favorite = true;
		}

		/// <summary>
		/// A drop is allowed only when an item next to the drop point is in Favorites. Example with
		/// [F0, F1, R2]: dropIndex 2 checks indices 1 (F) and 2 (R) and allows the drop, while
		/// dropIndex 3 checks 2 and 3 (out of range) and refuses it.
		/// </summary>
		private void DragAndDrop_AllowDrop(object sender, AllowDropEventArgs args)
		{
			bool allowDrop = false;

			List<int> indexes = new List<Int32>();
			indexes.Add(args.dropIndex - 1);
			indexes.Add(args.dropIndex);

			foreach (var index in indexes)
			{
				if ((index >= 0) && (index < listViewItems.Count))
				{
					allowDrop = allowDrop || (listViewItems[index].category == FavoritesString);
				}
			}

			args.allowDrop = allowDrop;
		}

		/// <summary>
		/// Items in the "CurrentlyOpen" category are copied and all others are moved; anything that
		/// is not a FileRepresentation cannot be dragged.
		/// </summary>
		private void DragAndDrop_AllowDrag(object sender, AllowDragEventArgs args)
		{
			args.dragDropEffect = DragDropEffects.None;

			FileRepresentation currentObject = args.draggedObject as FileRepresentation;
			if (currentObject != null)
			{
				args.dragDropEffect = ((currentObject.category == "CurrentlyOpen") ? DragDropEffects.Copy : DragDropEffects.Move);
			}
		}

		/// <summary>
		/// Saves the paths of all starred items in list order, so the order of listViewItems
		/// becomes the stored favorites order.
		/// </summary>
		private void RewriteFavorites()
		{
			reloadFiles = false;
			List<String> favoriteFiles = new List<String>();
			foreach (FileRepresentation frep in listViewItems)
			{
				if (frep.favorite)
				{
					favoriteFiles.Add(frep.fullPath);
				}
			}

			mModel.GetMySolutionsListViewModel().GetFavoriteFilesModel().WriteData(favoriteFiles.ToArray());
			reloadFiles = true;
		}

		/// <summary>
		/// Only Add is handled, and only the first new item is looked at. Outside a reload,
		/// favorites are rewritten, and a new item that is not under Favorites triggers a refresh
		/// of the grouped view.
		/// </summary>
		private void listViewItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:

					FileRepresentation newItem = e.NewItems[0] as FileRepresentation;
					if (newItem != null)
					{
						// re-write the favorite file
						if (!loadingLocalFiles)
						{
							RewriteFavorites();
						}

						if (newItem.category != FavoritesString)
						{
							CollectionView view = (CollectionView)CollectionViewSource.GetDefaultView(LocalFiles.ItemsSource);
							if (view != null)
							{
								view.Refresh();
							}
						}
					}
					break;
			}
		}

		public void SetScriptIsRunning(bool isRunning)
		{
			// The whole dialog is disabled while a script runs, and mTimer is paused until it
			// finishes.
			this.IsEnabled = !isRunning;
			if (mTimer != null)
			{
				if (isRunning)
				{
					mTimer.Stop();
				}
				else
				{
					mTimer.Start();
				}
			}
		}

		/// <summary>
		/// Cleared around the dialog's own file edits so that outside calls to ReloadFiles do not
		/// rebuild the list midway through them.
		/// </summary>
		bool reloadFiles = true;
		public void ReloadFiles()
		{
			// Works only on the Local tab. The selected paths are remembered, the list is rebuilt,
			// and rows are reselected by full path; null or empty paths never match.
			if (reloadFiles == true && (TabNavigation.SelectedItem as System.Windows.Controls.TabItem).Name == "Local")
			{
				// Save anything recently added to the list
				System.Collections.IList theSelectedItems = null;

				System.Windows.Controls.ListView theList = null;
				if (LocalFiles.IsVisible)
				{
					theList = LocalFiles;
					theSelectedItems = theList.SelectedItems;
				}
				else
				{
					theList = LocalFilesIcon;
					theSelectedItems = theList.SelectedItems;
				}

				int count = 0;
				if (theSelectedItems != null)
				{
					count = theSelectedItems.Count;
				}
				String[] fileLocations = new String[count];
				int index = 0;

				if (theSelectedItems != null)
				{
					foreach (System.Object item in theSelectedItems)
					{
						FileRepresentation fileRow = item as FileRepresentation;
						fileLocations[index++] = fileRow.fullPath;
					}
				}

				LoadLocalFiles();
				// For Each item in the listview IF it is in the fileLocations, select it

				foreach (var item in theList.Items)
				{
					if (Array.Exists(fileLocations, s => !String.IsNullOrEmpty(s) && s == (item as FileRepresentation).fullPath))
					{
						theList.SelectedItems.Add(item);
					}
				}
			}
		}

		public void UpdateSegmentFromModel()
		{
			int tab = 0;

			// A Hosts or Local override wins; otherwise the persisted tab is read, defaulting to
			// Local.
			int defaultsOverride = mModel.GetDefaultsOverride();

			if (defaultsOverride == (int)DefaultsOverride.kHosts)
			{
				tab = (int)FPConstants.Panes.kTabIndex_Hosts;
			}
			else if (defaultsOverride == (int)DefaultsOverride.kLocal)
			{
				tab = (int)FPConstants.Panes.kTabIndex_Local;
			}
			else
			{
				tab = mModel.GetRegistryHelper().ReadPersistentInformation(
					(int)PersistentState.kTabPosition, (int)FPConstants.Panes.kTabIndex_Local);
			}

			TabNavigation.SelectedIndex = tab;
		}

		#region WindowEventHandlers
		private void FMWindow_Deactivated(object sender, EventArgs e)
		{
			if (mTimer != null)
			{
				// Polls less often while the dialog is inactive (2000 ms against 200 ms while
				// active).
				mTimer.Interval = TimeSpan.FromMilliseconds(2000);
			}
		}

		private void FMWindow_Activated(object sender, EventArgs e)
		{
			if (mTimer != null)
			{
				mTimer.Interval = TimeSpan.FromMilliseconds(200);
			}
		}

		private void ToggleButton_PreviewMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			// Marks a double click on the star toggle handled, so the double click goes no further
			// along the event's route.
			e.Handled = true;
		}

		/// <summary>
		/// Failed thumbnails fall back to the bundled default image of the same size.
		/// </summary>
		private void LargeImageFailed(object sender, System.Windows.ExceptionRoutedEventArgs e)
		{
			System.Windows.Controls.Image i = sender as System.Windows.Controls.Image;
			i.Source = new BitmapImage(new Uri("pack://application:,,,/WindowsUI;Component/SolutionLaunchCenter/defaultThumb96.png", UriKind.Absolute));
		}

		private void SmallImageFailed(object sender, System.Windows.ExceptionRoutedEventArgs e)
		{
			System.Windows.Controls.Image i = sender as System.Windows.Controls.Image;
			i.Source = new BitmapImage(new Uri("pack://application:,,,/WindowsUI;Component/SolutionLaunchCenter/defaultThumb24.png", UriKind.Absolute));
		}
		#endregion

		#region DataGettersSetters
		public IEnumerable<HiddenWindowViewModel> HiddenWindows
		{
			// Each read asks the model again and rebuilds both collections from parallel arrays.
			// The returned Select is lazy, so it reads mHiddenWindows when it is enumerated and
			// gives each entry its position as index.
			get
			{
				mHiddenWindows.Clear();
				String[] hiddenWindowNames;
				bool[] withFindbar;
				mModel.GetListOfHiddenDocWindows(out hiddenWindowNames, out withFindbar);
				for (int i = 0; i < hiddenWindowNames.Count(); i++)
				{
					mHiddenWindows.Add(new WindowStatePair(hiddenWindowNames[i], withFindbar[i]));
				}

				mOtherWindows.Clear();
				String[] otherWindowNames;
				IntPtr[] otherWindowRefs;
				mModel.GetListOfNonHiddenWindows(out otherWindowNames, out otherWindowRefs);
				for (int i = 0; i < otherWindowNames.Count(); i++)
				{
					mOtherWindows.Add(otherWindowRefs[i], otherWindowNames[i]);
				}

				return mHiddenWindows.Select((windowState, index) => new HiddenWindowViewModel(index, windowState, this));
			}
		}

		public bool HasHiddenWindows
		{
			// Counts the list as the last HiddenWindows read left it, which is why it is notified
			// after HiddenWindows.
			get
			{
				return (mHiddenWindows.Count > 0);
			}
		}

		public bool HasRecentFiles
		{
			get
			{
				return (mModel.GetMySolutionsListViewModel().GetRecentsFilesModel().FileCount() > 0);
			}
		}

		public bool HasFavorites
		{
			// True if there is any local favorite file or any favorite host.
			get
			{
				return (mModel.GetMySolutionsListViewModel().GetFavoriteFilesModel().FileCount() > 0 ||
					mModel.GetHostsViewModel().CountOfFavoriteHosts() > 0);
			}
		}

		public Visibility IsXDBCSharingVisible
		{
			// Visible only while the model reports the command as visible; the properties that
			// follow use the same pattern.
			get
			{
				if (!mModel.IsFMCommandVisible((uint)FMMenuCmd.ID_FM_SHARING_XDBC)) /* CMD_RUNTIME_XDBCSHARING */
				{
					return Visibility.Collapsed;
				}
				else
				{
					return Visibility.Visible;
				}
			}
		}

		public Visibility IsBrowserSettingsVisible
		{
			get
			{
				if (!mModel.IsFMCommandVisible((uint)FMMenuCmd.ID_FM_BROWSER_SETTINGS)) //CMD_RUNTIME_BROWSER_SETTINGS
				{
					return Visibility.Collapsed;
				}
				else
				{
					return Visibility.Visible;
				}
			}
		}

		public Visibility IsDeveloperMode
		{
			get
			{
				if (!mModel.IsFMCommandVisible((uint)FMMenuCmd.ID_SLC_DEVELOPER_MODE)) //CMD_PROVO_TOGGLE_DEVELOPER_MODE
				{
					return Visibility.Collapsed;
				}
				else
				{
					return Visibility.Visible;
				}
			}
		}

		public Visibility IsTrialVersion
		{
			get
			{
				if (!mModel.IsFMCommandVisible(49368)) //CMD_ENTER_SERIAL_NUM
				{
					return Visibility.Collapsed;
				}
				else
				{
					return Visibility.Visible;
				}
			}
		}

		public string FMCommandName(uint cmdID)
		{
			return mModel.FMCommandName(cmdID);
		}
		#endregion

		/// ///////////////////////////////////////////////////////////////////////
		//
		// event handlers
		//
		#region EventHandlers
		#region CommandEventHandlers

		private void ExecuteFMCommand(object sender, ExecutedRoutedEventArgs e)
		{
			// Routes menu commands. Document window ids pick a window handle, close and minimize
			// are handled here, favorite ids open a file or a host, and everything else goes to
			// the model.
			uint cmd = Convert.ToUInt32(e.Parameter);
			IntPtr wnd = System.IntPtr.Zero;

			// The offset from CMD_OPEN_DOC_WND counts entries in the enumeration order of
			// mOtherWindows; for example, CMD_OPEN_DOC_WND+2 passes the handle of the third entry.
			// With no match, the handle stays zero.
			if (cmd >= (uint)FPConstants.DocManagement_CmdIDRange.CMD_OPEN_DOC_WND &&
					  cmd < ((uint)FPConstants.DocManagement_CmdIDRange.CMD_OPEN_DOC_WND + 255))
			{
				// Show the earlier window
				uint offset = 0;
				uint cmdRef = cmd - ((uint)FPConstants.DocManagement_CmdIDRange.CMD_OPEN_DOC_WND);
				foreach (var pair in mOtherWindows)
				{
					if (offset == cmdRef)
					{
						wnd = pair.Key;
						break;
					}
					offset++;
				}
			}
			else if (cmd == (uint)FPConstants.Host_CmdIDRange.CMD_CLOSE_DIALOG)
			{
				Close();
				return;
			}
			else if (cmd == (uint)AppCommands.AppMenuCommands.kCMD_MINIMIZE_TO_TRAY)
			{
				WindowState = WindowState.Minimized;
				return;
			}
			else
			{
				int localCount = mModel.GetMySolutionsListViewModel().GetFavoriteFilesModel().FileCount();
				int hostCount = mModel.GetHostsViewModel().CountOfFavoriteHosts();
				// Favorite ids are numbered local files first, then hosts. With 3 local files and
				// 2 hosts, CMD_OPEN_FAVORITE_1+1 opens local file 1, and CMD_OPEN_FAVORITE_1+4
				// opens host 4-3=1.
				int index = (int)cmd - (int)FPConstants.FavoriteFile_CmdIDRange.CMD_OPEN_FAVORITE_1;

				if ((index >= 0) && (index <= (hostCount + localCount)))
				{
					// Process Command for Local Files ...
					//		   Note ... CMD_OPEN_FAVORITE_1 to CMD_OPEN_FAVORITE_255
					if (index < localCount)
					{
						string[] fileLocations = new String[1];
						fileLocations[0] = mModel.GetMySolutionsListViewModel().GetFavoriteFilesModel().FullPath(index);
						if (mModel.OpenFiles(fileLocations))
						{
							Close();
						}
						return;
					}

					// Otherwise Process Command for Hosts ...
					//		   Note ... CMD_OPEN_HOST_FAVORITE_1 to CMD_OPEN_HOST_FAVORITE_255
					else if (index < (localCount + hostCount))
					{
						// Switches to the Hosts tab and starts an asynchronous file listing. The
						// old list is cleared and the message hidden, then the 3 s progress timer
						// and the 200 ms poll begin.
						index = index - localCount;
						TabNavigation.SelectedIndex = (int)FPConstants.Panes.kTabIndex_Hosts;
						String name = String.Empty;        // hostname
						String computerName = String.Empty; // computer name
						String propellerPath = String.Empty;
						String thumbnailPath = String.Empty;
						bool isJustDatabase = false;
						int accountPrivilegeSetID = -1;
						mModel.GetHostsViewModel().LoadFavoriteHostInfo(index, ref name, ref propellerPath, ref thumbnailPath, ref computerName, ref isJustDatabase, ref accountPrivilegeSetID);
						mModel.GetHostsViewModel().InitalizeHostFiles(name, propellerPath, thumbnailPath, computerName, isJustDatabase, false, false);
						hostFilesListViewItems.Clear();
						this.MessageView.Visibility = Visibility.Collapsed;
						StartProgressTimer();
						StartFileRetrievalTimer();
						UpdateHostNameTitle(name);

						return;
					}
					return;
				}
			}

			mModel.ExecuteFMCommand(cmd, wnd);
		}

		private void ExecuteListViewSelectAll(object sender, ExecutedRoutedEventArgs e)
		{
			System.Windows.Controls.ListView list = sender as System.Windows.Controls.ListView;
			if (list != null)
			{
				// Select All acts only on the ListView that raised it.
				list.SelectAll();
			}
		}

		private void ListViewSelectAllCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			System.Windows.Controls.ListView list = sender as System.Windows.Controls.ListView;
			if (list != null)
			{
				e.CanExecute = true;
			}
		}
		#endregion

		public Boolean CheckForUpdates
		{
			get
			{
				return mModel.IsFMCommandEnabled((uint)FMMenuCmd.ID_FM_DOWNLOADS_UPDATES);   // CMD_RUNTIME_CHECK_FOR_UPDATES
			}
		}

		public bool IsScriptDebuggerOpened
		{
			get
			{
				return mModel.IsFMCommandChecked((uint)FMMenuCmd.ID_DESIGN_DEBUG_SCRIPTS);   // CMD_RUNTIME_SCRIPT_DEBUGGER
			}

			set
			{
				// The assigned value is ignored: the setter runs the command, which flips the
				// checked state that the getter reports. The two properties below behave the same
				// way.
				mModel.ExecuteFMCommand((uint)FMMenuCmd.ID_DESIGN_DEBUG_SCRIPTS, IntPtr.Zero);   // CMD_RUNTIME_SCRIPT_DEBUGGER
			}
		}

		public bool IsDataViewerOpened
		{
			get
			{
				return mModel.IsFMCommandChecked((uint)FMMenuCmd.ID_FM_DATA_VIEWER);   // CMD_RUNTIME_DATA_VIEWER
			}

			set
			{
				mModel.ExecuteFMCommand((uint)FMMenuCmd.ID_FM_DATA_VIEWER, IntPtr.Zero);   // CMD_RUNTIME_DATA_VIEWER
			}
		}

		public bool IsPauseOnError
		{
			get
			{
				return mModel.IsFMCommandChecked((uint)FMMenuCmd.ID_DEBUG_PAUSE_ON_ERROR);   // CMD_RUNTIME_PAUSE_ON_ERROR
			}

			set
			{
				mModel.ExecuteFMCommand((uint)FMMenuCmd.ID_DEBUG_PAUSE_ON_ERROR, IntPtr.Zero);   // CMD_RUNTIME_PAUSE_ON_ERROR
			}
		}

		public string NameOfToggleScriptTriggers
		{
			get
			{
				// The command name marks access keys with "&", but WPF expects "_"; for example
				// "&Go" becomes "_Go".
				return mModel.FMCommandName((uint)FMMenuCmd.ID_DEBUG_TOGGLE_TRIGGERS)   // CMD_TOGGLE_SCRIPT_TRIGGERS
					.Replace("&", "_");
			}
		}

		#region OnSubmenuOpened
		private void OnFileSubmenuOpened(object sender, RoutedEventArgs e)
		{
			// Opening a submenu re-raises the change notices so bindings query the model again for
			// current state.
			NotifyPropertyChanged("IsXDBCSharingVisible");
			NotifyPropertyChanged("IsBrowserSettingsVisible");
			NotifyPropertyChanged("HasFavorites");
		}

		private void OnToolsSubmenuOpened(object sender, RoutedEventArgs e)
		{
			NotifyPropertyChanged("IsScriptDebuggerOpened");
			NotifyPropertyChanged("IsDataViewerOpened");
			NotifyPropertyChanged("NameOfToggleScriptTriggers");
			NotifyPropertyChanged("IsPauseOnError");
		}

		private void OnWindowSubmenuOpened(object sender, RoutedEventArgs e)
		{
			// HiddenWindows is notified first so that its getter refreshes mOtherWindows, assuming
			// a binding reads it, before the list below is built.
			NotifyPropertyChanged("HiddenWindows");
			NotifyPropertyChanged("HasHiddenWindows");

			System.Windows.Controls.MenuItem mi = sender as System.Windows.Controls.MenuItem;
			if (mi != null)
			{
				// clear doc window submenu items
				while (mi.Items.Count >= 8)
				{
					mi.Items.RemoveAt(mi.Items.Count - 1);
				}

				if (mOtherWindows.Count() > 0)
				{
					mi.Items.Add(new System.Windows.Controls.Separator());
					IntPtr hwnd = (new WindowInteropHelper(this)).Handle;
					int index = 0;
					foreach (var pair in mOtherWindows)
					{
						System.Windows.Controls.MenuItem menuItem = new System.Windows.Controls.MenuItem();
						if (index <= 9)
						{
							// The first ten windows get access keys 1 to 9 and then 0 (index 9
							// gives "_0"); later ones get none.
							menuItem.Header = String.Format("_{0} {1}", (index + 1) % 10, pair.Value);
						}
						else
						{
							menuItem.Header = String.Format("{0}", pair.Value);
						}
						menuItem.Command = this.Resources["RelayFMCommand"] as System.Windows.Input.ICommand;
						// CMD_OPEN_DOC_WND plus the loop index, matching the offset count in
						// ExecuteFMCommand; the window this dialog belongs to is checked.
						menuItem.CommandParameter = (UInt32)((uint)FPConstants.DocManagement_CmdIDRange.CMD_OPEN_DOC_WND + index);
						if (hwnd.Equals(pair.Key))
						{
							menuItem.IsChecked = true;
						}

						mi.Items.Add(menuItem);
						++index;
					}
				}
			}
		}

		private void OnRecentFilesSubmenuOpened(object sender, RoutedEventArgs e)
		{
			NotifyPropertyChanged("HasRecentFiles");

			System.Windows.Controls.MenuItem mi = sender as System.Windows.Controls.MenuItem;
			if (mi != null)
			{
				// clear menu
				while (mi.Items.Count > 1)
				{
					mi.Items.RemoveAt(0);
				}

				IFileRepresentationManagedModelWrapper recentFileList = mModel.GetMySolutionsListViewModel().GetRecentsFilesModel();

				int count = recentFileList.FileCount();
				if (count > 0)
				{
					mi.Items.Insert(0, new System.Windows.Controls.Separator());

					for (int i = (count - 1); i >= 0; i--)
					{
						System.Windows.Controls.MenuItem menuItem = new System.Windows.Controls.MenuItem();
						String name = recentFileList.GetName4Menu(i);
						// Access keys cycle 1 to 9, then 0, and repeat after that (i=10 gives
						// "_1"); underscores in names are doubled.
						menuItem.Header = String.Format("_{0} {1}", (i + 1) % 10, name.Replace("_", "__"));
						menuItem.Command = this.Resources["RelayFMCommand"] as System.Windows.Input.ICommand;
 						menuItem.CommandParameter = (UInt32)((uint)FPConstants.RecentFile_CmdIDRange.CMD_OPEN_RECENT_1 + i);
						mi.Items.Insert(0, menuItem);
					}
				}
			}
		}

		private void OnFavoriteSubmenuOpened(object sender, RoutedEventArgs e)
		{
			System.Windows.Controls.MenuItem mi = sender as System.Windows.Controls.MenuItem;
			if (mi != null)
			{
				// clear menu
				while (mi.Items.Count > 0)
				{
					mi.Items.RemoveAt(0);
				}

				// The menu ends up as files, then a separator, then hosts, because each group is
				// inserted at the top in reverse. Host parameters start after the file count,
				// matching ExecuteFMCommand's split: with 2 files and 1 host, the host gets offset
				// 2, which maps to host 0.
				int countOfFavoriteHosts = mModel.GetHostsViewModel().CountOfFavoriteHosts();
				int countOfFavoriteFiles = mModel.GetMySolutionsListViewModel().GetFavoriteFilesModel().FileCount();

				// list favorite hosts
				if (countOfFavoriteHosts > 0)
				{
					String hostName = String.Empty;
					String hostPath = String.Empty;
					String hostComputer = String.Empty;
					String hostThumbnail = String.Empty;
					bool isJustDatabase = false;
					int accountPrivilegeSetID = -1;

					for (int i = countOfFavoriteHosts - 1; i >= 0; i--)
					{
						mModel.GetHostsViewModel().LoadFavoriteHostInfo(i, ref hostName, ref hostPath, ref hostThumbnail, ref hostComputer, ref isJustDatabase, ref accountPrivilegeSetID);

						System.Windows.Controls.MenuItem menuItem = new System.Windows.Controls.MenuItem();
						int parameterIndex = (i + countOfFavoriteFiles);

						menuItem.Header = String.Format("{0} ({1})", hostName.Replace("_", "__"), hostComputer);
						menuItem.Command = this.Resources["RelayFMCommand"] as System.Windows.Input.ICommand;
						// Offsets are capped at 255 so the id never passes the last favorite
						// command.
						menuItem.CommandParameter = (uint)((uint)FPConstants.FavoriteFile_CmdIDRange.CMD_OPEN_FAVORITE_1 + (parameterIndex <= 255 ? parameterIndex : 255));
						mi.Items.Insert(0, menuItem);
					}
				}

				// list favorite files
				if (countOfFavoriteFiles > 0)
				{
					// seperator between host and file favorites
					if (countOfFavoriteHosts > 0)
					{
						mi.Items.Insert(0, new System.Windows.Controls.Separator());
					}

					for (int i = (countOfFavoriteFiles - 1); i >= 0; i--)
					{
						System.Windows.Controls.MenuItem menuItem = new System.Windows.Controls.MenuItem();
						String name = mModel.GetMySolutionsListViewModel().GetFavoriteFilesModel().GetName4Menu(i);
						menuItem.Header = name.Replace("_", "__");
						menuItem.Command = this.Resources["RelayFMCommand"] as System.Windows.Input.ICommand;
						menuItem.CommandParameter = (uint)((int)FPConstants.FavoriteFile_CmdIDRange.CMD_OPEN_FAVORITE_1 + (i <= 255 ? i : 255));
						mi.Items.Insert(0, menuItem);
					}
				}
			}
		}

		private void OnHelpSubmenuOpened(object sender, RoutedEventArgs e)
		{
			NotifyPropertyChanged("IsTrialVersion");
			NotifyPropertyChanged("CheckForUpdates");
		}
		#endregion
		#endregion
		#region NotifyPropertyChanged
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raises PropertyChanged only when something is subscribed.
		/// </summary>
		public void NotifyPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		#endregion
		#region Hover
		/// <summary>
		/// Runs once, 1.5 s after a tile is entered: it shows that tile's star and sets
		/// favoriteStarTimerFired so later tiles show theirs at once.
		/// </summary>
		private void FavoriteStarTimerEventHandler(object sender, EventArgs e, ToggleButton favoriteButton)
		{
			favoriteStarTimer.Stop();
			favoriteStarTimer = null;
			favoriteStarTimerFired = true;
			if (favoriteButton != null)
			{
				favoriteButton.Visibility = Visibility.Visible;
			}
		}

		private void TileMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
		{
			// Before the delay has fired, entering a tile restarts the 1.5 s timer with the new
			// tile's button; afterwards, the star shows immediately.
			ListViewItem theItem = sender as ListViewItem;
			if (theItem != null)
			{
				ToggleButton favoriteButton = FMUtils.FindVisualChild<ToggleButton>(theItem);
				if (!favoriteStarTimerFired)
				{
					if (favoriteStarTimer != null)
					{
						favoriteStarTimer.Stop();
						favoriteStarTimer = null;
					}
					favoriteStarTimer = new DispatcherTimer();
					favoriteStarTimer.Tick += (a, b) => FavoriteStarTimerEventHandler(a, b, favoriteButton);
					favoriteStarTimer.Interval = TimeSpan.FromMilliseconds(1500);
					favoriteStarTimer.Start();
				}
				else if (favoriteButton != null)
				{
					favoriteButton.Visibility = Visibility.Visible;
				}
			}
		}
		private void MainViewMouseExit(object sender, System.Windows.Input.MouseEventArgs e)
		{
			// Leaving the main view brings back the hover delay for the next tile.
			favoriteStarTimerFired = false;
		}

		private void TileMouseExit(object sender, System.Windows.Input.MouseEventArgs e)
		{
			// Cancels a pending delay so a tile the mouse has already left does not show its star
			// later; an unchecked star is then hidden.
			if (favoriteStarTimer != null)
			{
				favoriteStarTimer.Stop();
				favoriteStarTimer = null;
			}
			ListViewItem theItem = sender as ListViewItem;
			if (theItem != null)
			{
				ToggleButton favoriteButton = FMUtils.FindVisualChild<ToggleButton>(theItem);
				if (favoriteButton.IsChecked == false)
				{
					favoriteButton.Visibility = Visibility.Hidden;
				}
			}
		}
		#endregion

		/// <summary>
		/// Sends focus back to the visible local view after an expander is clicked.
		/// </summary>
		private void Expander_Clicked(object sender, RoutedEventArgs e)
		{
			(LocalFilesIcon.IsVisible ?
			LocalFilesIcon :
			LocalFiles).Focus();
		}
	}
}
