/*
 * Hosts the Launch Center window, which shows favorite apps, recent files, a create page and,
 * after sign-in, the cloud files of a chosen team, all read from the model held in mModel. The
 * constructor creates the bound collections, fills them from the model's count-and-index accessors
 * and registers sign-in, sign-out, load-files and credentials callbacks; those callbacks then
 * drive LoadTeams, Teams_SelectionChanged and LoadFMIDFiles, which switch the cloud page between
 * progress, error, list and tile views. Slow model calls run on a thread-pool task and their
 * results are applied through the window's Dispatcher. Menu submenus are rebuilt each time they
 * open, and ExecuteFMCommand maps a chosen item's command id back to an index by subtracting the
 * range base. CloseDialog sets isClosing and then releases mModel, so pending async handlers check
 * isClosing and later entry points check for a null model.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using WindowsUI;

namespace WindowsUI
{
    /// <summary>
    /// Launch Center window.
    /// </summary>
    public partial class LaunchCenterUI : FMWindow, INotifyPropertyChanged, UserIDPopoverInterface, IImageDownloader
    {
        // Private variables

        private ILaunchCenterManagedModel mModel = null;
        private ISignInManagedModelWrapper mSignInModel = null;
        /// <summary>
        /// Popover offered by the add-app tile. MyAppsPreviewLeftMouseButtonDown opens it. A
        /// mouse-activate message, either browse action or its own Closed handler clears it.
        /// </summary>
        private LaunchCenterPopoverUI mPopover = null;
        /// <summary>
        /// User ID popover opened by UserName_Click and closed by SignOut.
        /// </summary>
        private FMPopover mBadgePopover = null;
        /// <summary>
        /// Set by ListViewMouseLeave and cleared by ListViewMouseEnter. MPopover_Closed reads it to
        /// know whether the pointer left a list item while the popover was open.
        /// </summary>
        private bool mouseExited = false;
        /// <summary>
        /// One-shot flag. DragAndDrop_DidDrop sets it before asking the model to reorder. The next
        /// UpdateFavorites or UpdateRecents then skips its reload, and both methods clear it
        /// afterward whether or not they skipped, so only one update is ever suppressed.
        /// </summary>
        private bool ignoreUpdates = false; // use this flag to skip updates when blindly called back.

        /// <summary>
        /// Index into myAppsCollection, where position 0 is always the add-app tile.
        /// DragAndDrop_DidDrop subtracts one to turn it into a model index.
        /// </summary>
        private int dragSourceIndex = -1;
        /// <summary>
        /// Drop position reported by DragAndDrop_AllowDrop, in the same collection coordinates as
        /// dragSourceIndex.
        /// </summary>
        private int dragTargetIndex = -1;

        /// <summary>
        /// Page indices of the CloudFilesView selector. These values are assigned straight to its
        /// SelectedIndex, so they must match the order of its pages.
        /// </summary>
        private enum CloudFileViews
        {
            kListView = 0,
            kTileView = 1,
            kErrorView = 2,
            kProgressView = 3
        };

        /// <summary>
        /// When true, SwitchToCloudFilesView shows the progress page instead of the user's stored
        /// list or tile choice.
        /// </summary>
        private bool fmidFilesInProgress = false;
        /// <summary>
        /// Set by CloseDialog before mModel is released. The dispatcher callbacks in LoadTeams and
        /// LoadFMIDFiles return at once when it is set.
        /// </summary>
        private bool isClosing = false;
        /// <summary>
        /// Last count fetched by SetUserNotificationImage. NotificationCount returns it without
        /// querying the model again.
        /// </summary>
        private ulong notificationCount = 0;
        /// <summary>
        /// Id of the registered window message. It stays 0 until WndProc registers it on the first
        /// message the window receives, and UpdateDocWindowTeamMenu sends whatever value it holds.
        /// </summary>
        uint WM_UPDATE_OCP_TEAM_MENU = 0;

        private enum SignInViews
        {
            kSignInView = 0,
            kFilesView = 1
        };

        // This enum will only be used to determine the initial view when displaying Launch Center
        private enum InitialView
        {
            kNone = -1,
            /// <summary>
            /// Because this member is 100, the ones after it are 101, 102 and 103. LoadTeams
            /// subtracts kFMID from kFavorites to get a page index of 1, and UpdateSegmentFromModel
            /// compares the model's view value against these numbers.
            /// </summary>
            kFMID = 100,
            kFavorites,
            kRecents,
            kCreate
        };

        // This enum will be used to determine what the persistent state of the user wants.
        private enum PersistentState
        {
            /// <summary>
            /// Registry slot that holds the cloud files layout. The value stored there is a
            /// CloudFileViews index: 0 for list, 1 for tile.
            /// </summary>
            kTileView = 0
        }

        /// <summary>
        /// Dialog resource id passed to the FMWindow base constructor.
        /// </summary>
        private const int IDD_LAUNCHCENTER_DIALOG = 1777;
        /// <summary>
        /// Recent files bound to RecentFiles. LoadRecentFiles clears and refills this same instance
        /// rather than replacing it.
        /// </summary>
        public ObservableCollection<FileRepresentation> recentFilesCollection { get; set; }
        /// <summary>
        /// Favorites grid contents. Index 0 is the add-app tile and model app i sits at index i +
        /// 1.
        /// </summary>
        public ObservableCollection<FileRepresentation> myAppsCollection { get; set; }
        /// <summary>
        /// Cloud files of the selected team. ReloadFiles rebuilds it, and both FMIDListView and
        /// FMIDIconView share it as their ItemsSource.
        /// </summary>
        private ObservableCollection<FileRepresentation> fmidCollection { get; set; }

        public bool IsDialogClosing()
        {
            return isClosing;
        }

        /// <summary>
        /// A null or empty stream writes nothing. Otherwise the stream's bytes are copied out with
        /// ToArray and passed along with their length, the thumbnail's path and the size flag.
        /// </summary>
        public void WriteThumbnailToCache(System.IO.MemoryStream memStream, string fullPath, bool isLargeIcon)
        {
            if (memStream != null && memStream.Length > 0)
            {
                mModel.WriteThumbnailToCache(memStream.ToArray(), memStream.Length, fullPath, isLargeIcon);
            }
        }
        #region MenuSupport
        /// <summary>
        /// Visibility for the Tools menu. It is Visible only when the model reports developer mode.
        /// </summary>
        public System.Windows.Visibility IsToolsMenuVisible
        {
            get
            {
                if (this.mModel.IsDeveloperMode() == false)
                {
                    return System.Windows.Visibility.Collapsed;
                }

                return System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// The getter reflects the command's checked state in the model. The setter ignores the
        /// incoming value and executes the command, which toggles it, so a two-way bound check item
        /// stays in step with the model.
        /// </summary>
        public bool IsScriptDebuggerOpened
        {
            get
            {
                return this.mModel.IsFMCommandChecked((uint)FMMenuCmd.ID_DESIGN_DEBUG_SCRIPTS);
            }
            set { mModel.ExecuteFMCommand((uint)FMMenuCmd.ID_DESIGN_DEBUG_SCRIPTS, 0); }
        }

        /// <summary>
        /// Same pattern as IsScriptDebuggerOpened: read the checked state, and toggle it by running
        /// the command.
        /// </summary>
        public bool IsDataViewerOpened
        {
            get
            {
                return this.mModel.IsFMCommandChecked((uint)FMMenuCmd.ID_FM_DATA_VIEWER);
            }
            set { mModel.ExecuteFMCommand((uint)FMMenuCmd.ID_FM_DATA_VIEWER, 0); }
        }

        /// <summary>
        /// Image-failed handler for 32-pixel thumbnails. It swaps in the bundled default thumbnail,
        /// so a missing or unreadable thumbnail file never leaves an empty image.
        /// </summary>
        private void SmallImageFailed(object sender, System.Windows.ExceptionRoutedEventArgs e)
        {
            // Fall back to the default image when this resource failed to load.
            (sender as System.Windows.Controls.Image).Source = new System.Windows.Media.Imaging.BitmapImage(
                new Uri("pack://application:,,,/WindowsUI;Component/LaunchCenter/defaultThumb32@2x.png",
                UriKind.Absolute));
        }

        /// <summary>
        /// Same fallback as SmallImageFailed, but with the 96-pixel default thumbnail used by the
        /// large tiles.
        /// </summary>
        private void LargeImageFailed(object sender, System.Windows.ExceptionRoutedEventArgs e)
        {
            // Fall back to the default image when this resource failed to load.
            (sender as System.Windows.Controls.Image).Source = new System.Windows.Media.Imaging.BitmapImage(
                new Uri("pack://application:,,,/WindowsUI;Component/LaunchCenter/defaultThumb96@2x.png",
                UriKind.Absolute));
        }

        #endregion


        #region MiraLor ID and Team Login Support

        /// <summary>
        /// Stores the sign-in model handed in from outside. The rest of the shown code reaches
        /// sign-in through mModel.GetSignInManagedModel().
        /// </summary>
        public void SetSignInModel(ISignInManagedModelWrapper signInModel)
        {
            mSignInModel = signInModel;
        }

        /// <summary>
        /// An empty URL does nothing. UseShellExecute makes the operating system open the URL with
        /// its default handler.
        /// </summary>
        public void OpenProfile()
        {
            string profileUrl = mModel.GetSignInManagedModel().GetProfileURL();
            if (profileUrl.Length > 0)
            {
                System.Diagnostics.Process.Start(new ProcessStartInfo(profileUrl) { UseShellExecute = true });
            }
        }

        /// <summary>
        /// Same as OpenProfile, but for the notifications page URL.
        /// </summary>
        public void OpenNotifications()
        {
            string notificationsUrl = mModel.GetSignInManagedModel().GetNotificationURL();
            if (notificationsUrl.Length > 0)
            {
                System.Diagnostics.Process.Start(new ProcessStartInfo(notificationsUrl) { UseShellExecute = true });
            }
        }

        public System.UInt64 NotificationCount()
        {
            return notificationCount;
        }

        /// <summary>
        /// Run from the sign-out callback only when sign-out succeeded. Clearing FilesFilter raises
        /// FilesFilter_TextChanged, which pushes the empty search string to the model and reloads
        /// the cloud list.
        /// </summary>
        private void CleanupAfterSignOut()
        {
            // Clear the search string. Sign-in changes which files we display.
            FilesFilter.Text = "";

            // Returns the sign-in selector to its first page and blanks the shown user name.
            FMID.SelectedIndex = 0;
            this.userID.Text = "";

            // Puts back the plain profile image in place of the notification badge set by
            // SetUserNotificationImage.
            this.NotificationImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/WindowsUI;Component/LaunchCenter/Profile.png", UriKind.Absolute)); ;
        }

        /// <summary>
        /// Only asks the model to sign out. The UI is reset later, by CleanupAfterSignOut through
        /// the sign-out callback, and only if sign-out succeeded.
        /// </summary>
        public void SignOut()
        {
            mModel.GetSignInManagedModel().SignOutOfFMID();

            if (mBadgePopover != null)
            {
                mBadgePopover.Close();
                mBadgePopover = null;
            }
        }

        // We maintain a tuple of window handle and window name and alreadyHidden pair
        // to be able to display the window names in the menu and be able to
        // query any menu invocation.
        private List<WindowStatePair> mHiddenWindows = new List<WindowStatePair>();
        /// <summary>
        /// Maps each visible window's handle to its title. ExecuteFMCommand and
        /// OnWindowSubmenuOpened both walk it in enumeration order and treat position n as menu
        /// offset n. The HiddenWindows getter refills it.
        /// </summary>
        private Dictionary<IntPtr, String> mOtherWindows = new Dictionary<IntPtr, string>();

        #endregion

        #region Creation and window communication

        /// <summary>
        /// The order matters. InitializeComponent must run before any named element is touched, and
        /// the three collections must exist before LoadRecentFiles and LoadMyApps fill them.
        /// Callbacks are registered before UpdateSegmentFromModel selects the starting tab and
        /// before LoadTeams is started for an already signed-in user.
        /// </summary>
        public LaunchCenterUI(ILaunchCenterManagedModel model)
            : base(IDD_LAUNCHCENTER_DIALOG, true, true, false, null)
        {
            mModel = model;

            InitializeComponent();

            CustomAppsView.CustomAppsController = mModel.GetCustomAppsManagedModel();
            // Marks the server picker as present for the lifetime of this window. CloseDialog sets
            // it back to false.
            CustomAppsView.CustomAppsController.GetServerPickerManagedModel().SetServerPickerExists(true);
            recentFilesCollection = new ObservableCollection<FileRepresentation>();
            myAppsCollection = new ObservableCollection<FileRepresentation>();
            fmidCollection = new ObservableCollection<FileRepresentation>();
            LoadRecentFiles();

            CustomAppsView.LoadCustomApps();
            LoadMyApps(); // "MyApps" = combined "Favorites" (local dbs) and "Support" (online resources) tabs

            // When the model forbids new databases, the Create button is hidden.
            if (mModel.GetNoNewDatabase())
            {
                CreateButton.Visibility = System.Windows.Visibility.Collapsed;
            }

            /* Register for event that TileView raises when a Custom App has been processed.
             * Close LaunchCenter when event is received.
             */
            this.AddHandler(TileView.ProcessedCustomAppEvent, new System.Windows.RoutedEventHandler(CloseWindowEventHandler));
            // ListViewBecomeVisible attaches focus restoration to the custom apps list whenever
            // TileView reports that list as visible.
            this.AddHandler(TileView.ListViewVisibleEvent, new System.Windows.RoutedEventHandler(ListViewBecomeVisible));

            // Sets the enabled state of the Recents controls from the model and reloads the recent
            // files.
            UpdateRecents();

            // The cloud files area is shown only when the model reports the cloud mode. The
            // credentials-changed callback below keeps it in step afterwards.
            if (mModel.IsFMID() == false)
            {
                FMIDGrid.Visibility = System.Windows.Visibility.Collapsed;
            }

            mModel.GetSignInManagedModel().SetSignOutCallback((bool success) =>
            {
                if (success) CleanupAfterSignOut();
            });

            // The model calls this with the team whose file list is ready. LoadFMIDFiles drops the
            // call if the user has since picked a different team.
            mModel.GetSignInManagedModel().SetLoadFilesCallback((uint teamIndex) =>
            {
                LoadFMIDFiles(teamIndex);
            });

            mModel.SetCredentialsChangedCallback(() =>
            {
                if (mModel.IsFMID())
                {
                    FMIDGrid.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    FMIDGrid.Visibility = System.Windows.Visibility.Collapsed;
                }
            });

            // Runs on every sign-in result, successful or not. It rebuilds the team list and
            // refreshes the user name and notification badge.
            mModel.GetSignInManagedModel().SetSignInCallback((bool success) =>
            {
                LoadTeams();
                SetUserIDName();
                SetUserNotificationImage();
            });

            UpdateSegmentFromModel();

            // When the user was already signed in before the window opened, no sign-in callback
            // will arrive, so the teams are loaded here.
            if (mModel.GetSignInManagedModel().IsLoggedIntoFMID())
            {
                LoadTeams();
            }
        }

        /// <summary>
        /// Returns the stored expanded or collapsed state for a group, keyed by the same team UUID
        /// that WriteExpandedState writes.
        /// </summary>
        public bool ReadExpandedState(string uuid)
        {
            return mModel.GetRegistryHelperManagedModel().ReadExpandedState(uuid);
        }

        private void DisplayPopover(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        private void TileViewSelected(object sender, System.Windows.RoutedEventArgs e)
        {
            SwitchToTileView(false);
        }

        private void ListViewSelected(object sender, System.Windows.RoutedEventArgs e)
        {
            SwitchToListView(false);
        }

        /// <summary>
        /// Updates the toggle buttons and saves the tile preference. The page is switched only when
        /// the error or progress page is not showing, or when forceView is set. For example, a
        /// click on tile while the progress page is up saves 1 but leaves progress visible; the
        /// forced call from SwitchToCloudFilesView applies it later.
        /// </summary>
        private void SwitchToTileView(bool forceView)
        {
            TileViewButton.IsChecked = true;
            ListViewButton.IsChecked = false;

            if ((CloudFilesView.SelectedIndex != (int)CloudFileViews.kErrorView && CloudFilesView.SelectedIndex != (int)CloudFileViews.kProgressView) || forceView)
            {
                CloudFilesView.SelectedIndex = (int)CloudFileViews.kTileView;
            }

            mModel.GetRegistryHelperManagedModel().WriterPersistentInformation((int)PersistentState.kTileView, (int)CloudFileViews.kTileView);
        }

        /// <summary>
        /// Mirror of SwitchToTileView that saves the list preference, 0, under the same registry
        /// slot.
        /// </summary>
        private void SwitchToListView(bool forceView)
        {
            ListViewButton.IsChecked = true;
            TileViewButton.IsChecked = false;

            if ((CloudFilesView.SelectedIndex != (int)CloudFileViews.kErrorView && CloudFilesView.SelectedIndex != (int)CloudFileViews.kProgressView) || forceView)
            {
                CloudFilesView.SelectedIndex = (int)CloudFileViews.kListView;
            }

            mModel.GetRegistryHelperManagedModel().WriterPersistentInformation((int)PersistentState.kTileView, (int)CloudFileViews.kListView);
        }

        #region Registry and init


        /// <summary>
        /// The window's HWND first exists here, so the message hook and the Win32 file-drop
        /// registration have to be made in this override and not in the constructor.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            System.Windows.Interop.WindowInteropHelper wih = new System.Windows.Interop.WindowInteropHelper(this);
            IntPtr hwnd = wih.Handle;
            System.Windows.Interop.HwndSource source = System.Windows.PresentationSource.FromVisual(this) as System.Windows.Interop.HwndSource;
            source.AddHook(WndProc);
            DragAcceptFiles(hwnd, true);
        }

        /// <summary>
        /// Hook that runs before WPF handles each message. A mouse-activate message is marked
        /// handled and closes the add-app popover. A file drop is marked handled and forwarded to
        /// the main window with its original wParam and lParam. It returns zero in every case, and
        /// the registered team-menu message is left unhandled apart from raising a change
        /// notification.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            bool notifyPropertyChanged = false;
            // RegisterWindowMessage returns the same id for the same string everywhere in the
            // session, so registering once and caching the id is enough to match messages sent by
            // other windows.
            if (WM_UPDATE_OCP_TEAM_MENU == 0) WM_UPDATE_OCP_TEAM_MENU = RegisterWindowMessage("UPDATE_OCP_TEAM_MENU");
            if (msg == WM_UPDATE_OCP_TEAM_MENU) notifyPropertyChanged = true;

            if (msg == WM_MOUSEACTIVATE)
            {
                handled = true;
                if (mPopover != null)
                {
                    mPopover.Close();
                    mPopover = null;
                }
            }
            else if (msg == WM_DROPFILES)
            {
                handled = true;
                SendMessage(appKeyGetter.GetMainWndHwnd(), WM_DROPFILES, wParam, lParam);
            }
            // The registered message only refreshes bindings on IsLoggedIntoFMID; nothing else
            // happens for it here.
            if (notifyPropertyChanged == true) NotifyPropertyChanged("IsLoggedIntoFMID");
            return IntPtr.Zero;
        }

        const int WM_DROPFILES = 563;
        const int WM_MOUSEACTIVATE = 0x0021;
        const int MA_NOACTIVATE = 3;

        [DllImport("shell32.dll", CallingConvention = CallingConvention.StdCall)]
        static extern void DragAcceptFiles(IntPtr hwnd, bool fAccept);

        [DllImport("user32.dll")]
        static extern IntPtr SendMessage(IntPtr hwnd, uint msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern uint RegisterWindowMessage(string lpString);

        /// <summary>
        /// Clears the team picker, hides it, selects the files page and shows the progress view. It
        /// then calls InitializeTeams on a thread-pool task so the UI thread is not blocked, and
        /// applies the result on the Dispatcher.
        /// </summary>
        private async void LoadTeams()
        {
            Teams.Items.Clear();
            TeamSelectorView.Visibility = System.Windows.Visibility.Hidden;
            // Computes 101 - 100 = 1, the files page of the FMID selector.
            FMID.SelectedIndex = (int)InitialView.kFavorites - (int)InitialView.kFMID;
            CloudFilesView.SelectedIndex = (int)CloudFileViews.kProgressView;

            // Nullable because the task reads the model through ?., which yields null if mModel
            // has been released.
            bool? success = false;

            await System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                success = mModel?.GetSignInManagedModel().InitializeTeams();
            });

            System.Action resultHandler = new System.Action(() =>
            {
                // The window may have closed while the task ran; CloseDialog sets isClosing before
                // mModel becomes null.
                if (isClosing) return;
                // A failed team fetch shows the error page with the connection-failed text and
                // leaves the picker hidden.
                if (success == false)
                {
                    Teams.Visibility = System.Windows.Visibility.Hidden;
                    CloudFilesView.SelectedIndex = (int)CloudFileViews.kErrorView;
                    ErrorString.Content = this.FindResource("ConnectionFailedError").ToString();
                    return;
                }

                // A successful fetch that returns no teams shows the error page with the
                // no-organizations text.
                if (mModel?.GetSignInManagedModel().GetNumberOfTeams() == 0)
                {
                    Teams.Visibility = System.Windows.Visibility.Hidden;
                    CloudFilesView.SelectedIndex = (int)CloudFileViews.kErrorView;
                    ErrorString.Content = this.FindResource("NoOrganizationsError").ToString();
                    return;
                }

                string[] teams = mModel.GetSignInManagedModel().Teams();
                foreach (string team in teams)
                {
                    System.Windows.Controls.ComboBoxItem item = new System.Windows.Controls.ComboBoxItem();
                    item.Content = team;
                    Teams.Items.Add(item);
                }
                int defaultTeam = mModel.GetSignInManagedModel().DefaultSelectedTeam();
                // When the model reports -1, meaning it has no stored choice, the first team is
                // selected.
                if (defaultTeam == -1)
                {
                    defaultTeam = 0;
                }

                // Setting the index raises Teams_SelectionChanged, which asks the model to load
                // that team's files. Example: model returns -1 and there are three teams, so index
                // 0 is selected and the first team's files are requested.
                Teams.SelectedIndex = defaultTeam;
                // A single team is shown as fixed text and the combo box is collapsed. With two or
                // more teams the combo box is shown instead.
                if (teams.Length == 1)
                {
                    // Don't allow the user to adjust the setting when they only have one team
                    StaticTeamName.Text = teams[0];
                    StaticTeamName.Visibility = System.Windows.Visibility.Visible;
                    Teams.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    StaticTeamName.Visibility = System.Windows.Visibility.Collapsed;
                    Teams.Visibility = System.Windows.Visibility.Visible;
                }
                TeamSelectorView.Visibility = System.Windows.Visibility.Visible;
            });

            // Queues the handler on the window's Dispatcher and waits for it to be dispatched.
            await this.Dispatcher.BeginInvoke(resultHandler, null);
        }

        /// <summary>
        /// Reloads the favorites unless a drag reorder has just set ignoreUpdates. The flag is
        /// cleared either way.
        /// </summary>
        public void UpdateFavorites()
        {
            if (!ignoreUpdates)
            {
                LoadMyApps();
            }
            ignoreUpdates = false;
        }

        /// <summary>
        /// Unless suppressed by ignoreUpdates, dims and disables the Recents button, label and icon
        /// when the model has no recent file set, restores them otherwise, and reloads the list.
        /// The flag is cleared afterwards either way.
        /// </summary>
        public void UpdateRecents()
        {
            if (!ignoreUpdates)
            {
                if (!mModel.GetRecentsManagedModel().IsFileSetAvailable())
                {
                    Recents.IsEnabled = false;
                    RecentLabel.IsEnabled = false;
                    LC_Recent.Opacity = 0.5;
                }
                else
                {
                    Recents.IsEnabled = true;
                    RecentLabel.IsEnabled = true;
                    LC_Recent.Opacity = 1.0;
                }

                LoadRecentFiles();
            }
            ignoreUpdates = false;
        }

        /// <summary>
        /// Selects the starting tab from the model's stored view by calling the tab click handlers
        /// directly with null arguments. kNone or any value outside 100 to 103 leaves the current
        /// tab unchanged.
        /// </summary>
        public void UpdateSegmentFromModel()
        {
            switch (mModel.GetLaunchCenterView())
            {
                case (int)InitialView.kFMID:
                    MyApps_Click(null, null);
                    break;
                case (int)InitialView.kFavorites:
                    Favorites_Click(null, null);
                    break;
                case (int)InitialView.kRecents:
                    Recents_Click(null, null);
                    break;
                case (int)InitialView.kCreate:
                    Create_Click(null, null);
                    break;
            }
        }

        #endregion

        #region MenuItemChangedCallbacks
        /// <summary>
        /// Passes the model's display name for a command id straight through.
        /// </summary>
        public string FMCommandName(uint cmdID)
        {
            return mModel.FMCommandName(cmdID);
        }

        /// <summary>
        /// Same toggle pattern as the other command properties: the getter reads the checked state
        /// and the setter runs the command regardless of the value.
        /// </summary>
        public bool IsPauseOnError
        {
            get
            {
                return this.mModel.IsFMCommandChecked((uint)FMMenuCmd.ID_DEBUG_PAUSE_ON_ERROR);
            }
            set { mModel.ExecuteFMCommand((uint)FMMenuCmd.ID_DEBUG_PAUSE_ON_ERROR, 0); }
        }

        /// <summary>
        /// Win32 menu text marks access keys with &amp; while WPF uses _, so the model's name is
        /// converted for the WPF menu.
        /// </summary>
        public string NameOfToggleScriptTriggers
        {
            get
            {
                // don't localize
                return this.mModel.FMCommandName((uint)FMMenuCmd.ID_DEBUG_TOGGLE_TRIGGERS).Replace("&", "_");
            }
        }

        /// <summary>
        /// Collapses the bound item whenever the model hides the Send Feedback command.
        /// </summary>
        public System.Windows.Visibility IsReleaseVersion
        {
            get
            {
                if (this.mModel.IsFMCommandVisible((uint)FMMenuCmd.ID_HELP_SEND_FEEDBACK) == false)
                    return System.Windows.Visibility.Collapsed;

                return System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// Trial mode shows the buy text; otherwise the replace-license text is shown. Both come
        /// from window resources.
        /// </summary>
        public string NameOfBuyLicenseItem
        {
            get
            {
                if (mModel.IsTrialMode())
                {
                    return this.FindResource("BuyLicenseMenuItem").ToString();
                }
                else
                {
                    return this.FindResource("ReplaceLicenseMenuItem").ToString();
                }
            }
        }

        #endregion

        #region UIEventHandling
        /// <summary>
        /// Handler for the TileView list-visible event. When the custom apps list is visible,
        /// ListViewItemLoaded is attached to its Loaded event so the selected item is focused and
        /// scrolled into view once it loads.
        /// </summary>
        private void ListViewBecomeVisible(object sender, System.Windows.RoutedEventArgs e)
        {
            TileView tView = e.OriginalSource as TileView;
            if (tView == null)
                return;

            System.Windows.Controls.ListView customListView = tView.CustomApps;
            if (customListView == null)
                return;

            if (customListView.IsVisible)
            {
                customListView.Loaded += new System.Windows.RoutedEventHandler(ListViewItemLoaded);
            }
        }


        /*
         * Close LaunchCenter when event is received from TileView because it's processed
         * a Custom App.
         */
        private void CloseWindowEventHandler(object sender, System.Windows.RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Closes the add-app popover before the model's browse dialog opens. Favorites are
        /// reloaded only when the model reports that files were added.
        /// </summary>
        public void BrowseForLocalFiles()
        {
            FavoritesListView.ItemContainerGenerator.ContainerFromIndex(0);

            mPopover.Close();
            mPopover = null;

            if (mModel.BrowseForLocalFiles())
            {
                LoadMyApps();
            }
        }

        /// <summary>
        /// Same as BrowseForLocalFiles for hosted files, except that favorites are reloaded
        /// whatever the browse outcome.
        /// </summary>
        public void BrowseForHostedFiles()
        {
            mPopover.Close();
            mPopover = null;

            FavoritesListView.ItemContainerGenerator.ContainerFromIndex(0);

            mModel.BrowseForHostedFiles();
            LoadMyApps();
        }

        /// <summary>
        /// Order matters: the server picker flag is cleared while mModel is still set, and
        /// isClosing is set before the model is closed and released. After this, mModel is null and
        /// the handlers that check it return early.
        /// </summary>
        public void CloseDialog()
        {
            CustomAppsView.CustomAppsController.GetServerPickerManagedModel().SetServerPickerExists(false);
            isClosing = true;
            mModel.CloseDialog();
            mModel = null;
        }

        /// <summary>
        /// Runs CloseDialog only when it has not already run, so the model is closed once whichever
        /// path closes the window.
        /// </summary>
        private void FMWindow_Closed(object sender, EventArgs e)
        {
            if (isClosing == false)
            {
                CloseDialog();
            }
        }

        /// <summary>
        /// A double-click behaves like OK, which simply closes the window.
        /// </summary>
        private void HandleDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            OnOK(null, null);
        }

        /// <summary>
        /// Select All applies to Favorites on tab 0 and Recents on tab 1. On any other tab nothing
        /// is selected.
        /// </summary>
        private void ExecuteListViewSelectAll(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            System.Windows.Controls.ListView activeListView = null;
            if (tabControl.SelectedIndex == 0) activeListView = FavoritesListView;          // Favorites
            else if (tabControl.SelectedIndex == 1) activeListView = RecentFiles; // Recents

            if (activeListView != null)
            {
                if (activeListView != null) activeListView.SelectAll();
            }
        }

        #endregion

        #region UIUpdating

        /// <summary>
        /// Rebuilds fmidCollection for the team selected in Teams by asking the model for each
        /// file's name, team UUID, path and thumbnail paths. Empty thumbnail paths fall back to the
        /// bundled defaults. Both cloud views are bound to the same collection, so the filter set
        /// on its default view applies to both.
        /// </summary>
        public void ReloadFiles()
        {
            // mModel is null after CloseDialog, and FilesFilter text changes can still arrive
            // then.
            if (mModel == null)
            {
                return;
            }

            string displayName = string.Empty;
            string image32Path = string.Empty;
            string image96Path = string.Empty;
            string locationImage = string.Empty;
            string displayPath = string.Empty;
            string tileViewDisplayPath = string.Empty;
            string teamUUID = string.Empty;
            Uri image32Uri = null;
            Uri image96Uri = null;

            fmidCollection.Clear();
            // The count and every file lookup use the current combo index, so a selection change
            // while this loop runs could mix two teams.
            uint noOfFiles = mModel.GetSignInManagedModel().GetNumberOfFilesForTeam((uint)Teams.SelectedIndex);
            for (uint i = 0; i < noOfFiles; i++)
            {
                locationImage = string.Empty;

                // The model fills the ref strings for each file. Locals keep their last values
                // only when the model leaves them untouched.
                mModel.GetSignInManagedModel().GetFileInfoAtIndexForTeam((uint)Teams.SelectedIndex, i, ref displayName, ref teamUUID, ref displayPath, ref image96Path, ref image32Path);
                if (image32Path == string.Empty)
                {
                    image32Uri = new Uri("pack://application:,,,/WindowsUI;Component/LaunchCenter/defaultThumb32@2x.png",
                                         UriKind.Absolute);
                }
                else
                {
                    image32Uri = new Uri(image32Path, UriKind.Absolute);
                }

                if (image96Path == string.Empty)
                {
                    image96Uri = new Uri("pack://application:,,,/WindowsUI;Component/LaunchCenter/defaultThumb96@2x.png",
                                         UriKind.Absolute);
                }
                else
                {
                    image96Uri = new Uri(image96Path, UriKind.Absolute);
                }

                // fullPath is set to displayPath because cloud files carry a single path.
                // tileViewDisplayPath is always empty for these entries.
                fmidCollection.Add(new FileRepresentation
                {
                    smallThumbnailUri = image32Uri,
                    largeThumbnailUri = image96Uri,
                    displayName = displayName,
                    displayPath = displayPath,
                    tileViewDisplayPath = tileViewDisplayPath,
                    fullPath = displayPath,
                    teamUUID = teamUUID,
                });
            }

            FMIDListView.ItemsSource = fmidCollection;
            FMIDIconView.ItemsSource = fmidCollection;
            (System.Windows.Data.CollectionViewSource.GetDefaultView(FMIDListView.ItemsSource) as System.Windows.Data.CollectionView).Filter = FilesFilterFunction;
            // Shows the number of files the model returned, not how many pass FilesFilterFunction.
            FilesFilter.ResultCount = fmidCollection.Count;
        }

        /// <summary>
        /// Walks from the clicked menu item to its context menu, to the ListViewItem it was opened
        /// on, and to the cloud list that owns that item. The selected paths are added as
        /// favorites, the Favorites tab is shown, and the same paths are selected there with the
        /// first one scrolled into view.
        /// </summary>
        private void FMIDItemsContexualAdd_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Windows.Controls.MenuItem item = sender as System.Windows.Controls.MenuItem;
            if (item == null)
                return;

            System.Windows.Controls.ContextMenu contextMenu = item.Parent as System.Windows.Controls.ContextMenu;
            System.Windows.Controls.ListViewItem listViewItem = contextMenu.PlacementTarget as System.Windows.Controls.ListViewItem;
            if (listViewItem == null)
                return;

            System.Windows.Controls.ListView fmidListView = System.Windows.Controls.ItemsControl.ItemsControlFromItemContainer(listViewItem) as System.Windows.Controls.ListView;
            if (fmidListView == null)
                return;

            List<string> fullPaths = new List<string>();
            // Iterates over a copy, so the selection can change during the loop without
            // invalidating the enumeration.
            foreach (var selectedItem in new System.Collections.ArrayList(fmidListView.SelectedItems))
            {
                FileRepresentation fileRep = selectedItem as FileRepresentation;
                fullPaths.Add(fileRep.fullPath);
            }

            string[] arrayPaths = fullPaths.ToArray();
            this.mModel.GetAppsManagedModel().AddFavorites(arrayPaths, false);
            LoadMyApps();
            Favorites_Click(null, null);

            // Restore the selection to what was previously selected
            FavoritesListView.SelectedItems.Clear();
            // Matches by fullPath against the freshly reloaded collection, because LoadMyApps
            // created new FileRepresentation objects. Example: adding paths A and B selects the
            // tiles for A and B and scrolls to whichever of them comes first.
            FileRepresentation itemToEnsure = null;
            foreach (FileRepresentation fileRep in myAppsCollection)
            {
                if (Array.IndexOf(arrayPaths, fileRep.fullPath) >= 0)
                {
                    FavoritesListView.SelectedItems.Add(fileRep);
                    if (itemToEnsure == null)
                    {
                        itemToEnsure = fileRep;
                    }
                }
            }

            if (itemToEnsure != null)
            {
                FavoritesListView.ScrollIntoView(itemToEnsure);
            }
        }

        /// <summary>
        /// Saves a group's expanded state in the registry, keyed by the teamUUID of the group's
        /// first item. The write is skipped when the sender is not an Expander, its DataContext is
        /// not a group, or that item is not a FileRepresentation.
        /// </summary>
        private void WriteExpandedState(object sender, bool isExpanded)
        {
            System.Windows.Controls.Expander expander = sender as System.Windows.Controls.Expander;
            if (expander != null)
            {
                System.Windows.Data.CollectionViewGroup viewGroup = expander.DataContext as System.Windows.Data.CollectionViewGroup;
                if (viewGroup != null)
                {
                    FileRepresentation fileRep = viewGroup.Items[0] as FileRepresentation;
                    if (fileRep != null)
                    {
                        this.mModel.GetRegistryHelperManagedModel().WriteExpandedState(fileRep.teamUUID, isExpanded);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds myAppsCollection. The add-app tile always goes first, with no context menu and
        /// an empty path; then one tile per model app follows, with its 96-pixel thumbnail or the
        /// default. Model app i therefore sits at collection index i + 1, which DragAndDrop_DidDrop
        /// relies on.
        /// </summary>
        private void LoadMyApps()
        {
            myAppsCollection.Clear();

            uint appCount = this.mModel.GetAppsManagedModel().CountOfApps();
            string filePath = string.Empty;
            string name = string.Empty;
            string displayName, image32Path, displayPath, location, image96Path;

            // DragAndDrop_AllowDrag and MyAppsPreviewLeftMouseButtonDown recognise the add-app
            // tile by the name of this image.
            Uri uriOfImage = new Uri("pack://application:,,,/WindowsUI;Component/LaunchCenter/Plus-288.png");
            name = this.FindResource("AddApp") as String;
            myAppsCollection.Add(new FileRepresentation
            {
                WantsContextualMenu = false,
                largeThumbnailUri = uriOfImage,
                displayName = name,
                fullPath = filePath,
                IsAddAppTile = true,
            });

            for (uint i = 0; i < appCount; i++)
            {
                displayName = image32Path = displayPath = location = image96Path = string.Empty;
                // The model's own name, passed through the out parameter, is used as the tile's
                // displayName.
                mModel.GetAppsManagedModel().AppFileInfo(i, out name, out filePath, out displayPath, out location, out image96Path, out image32Path);
                if (image96Path == string.Empty)
                {
                    uriOfImage = new Uri("pack://application:,,,/WindowsUI;Component/LaunchCenter/defaultThumb96@2x.png",
                                         UriKind.Absolute);
                }
                else
                {
                    uriOfImage = new Uri(image96Path, UriKind.Absolute);
                }

                myAppsCollection.Add(new FileRepresentation
                {
                    WantsContextualMenu = true,
                    largeThumbnailUri = uriOfImage,
                    displayName = name,
                    fullPath = filePath,
                    displayPath = displayPath,
                    location = location,
                });
            }
            FavoritesListView.ItemsSource = myAppsCollection;

            // Refreshes the About link on each reload with the localized URL from the custom apps
            // model.
            string urlStringForBelradorIDPage = mModel.GetCustomAppsManagedModel().GetLocalizedUrlString((uint)ReverseDNSString.kAboutBelradorID);
            AboutBelradorIDHyperLink.NavigateUri = new Uri(urlStringForBelradorIDPage);
        }

        /// <summary>
        /// Refills recentFilesCollection from the model. The out value named tileViewDisplayPath is
        /// used as the small icon URI, with the 32-pixel default when it is empty, and
        /// locationImage becomes the location.
        /// </summary>
        private void LoadRecentFiles()
        {
            uint recentFilesCount = mModel.GetRecentsManagedModel().CountOfRecentFiles();
            string displayName = string.Empty;
            string path = string.Empty;
            string locationImage = string.Empty;
            string displayPath = string.Empty;
            string tileViewDisplayPath = string.Empty;
            System.Uri iconUri = null;

            recentFilesCollection.Clear();
            for (uint i = 0; i < recentFilesCount; i++)
            {
                locationImage = string.Empty;
                mModel.GetRecentsManagedModel().RecentFileInfo(i, out displayName, out path, out displayPath, out locationImage, out tileViewDisplayPath);
                if (tileViewDisplayPath == string.Empty)
                {
                    iconUri = new Uri("pack://application:,,,/WindowsUI;Component/LaunchCenter/defaultThumb32@2x.png",
                                         UriKind.Absolute);
                }
                else
                {
                    iconUri = new Uri(tileViewDisplayPath, UriKind.Absolute);
                }

                recentFilesCollection.Add(new FileRepresentation
                {
                    smallThumbnailUri = iconUri,
                    displayName = displayName,
                    displayPath = displayPath,
                    fullPath = path,
                    location = locationImage,
                });
            }
            RecentFiles.ItemsSource = recentFilesCollection;
        }

        /// <summary>
        /// Select All is available only on Favorites or Recents, and only when that list allows
        /// more than one selection. Otherwise CanExecute keeps its default of false.
        /// </summary>
        private void ListViewSelectAllCanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            System.Windows.Controls.ListView activeListView = null;
            if (tabControl.SelectedIndex == 0) activeListView = FavoritesListView; // Favorites
            else if (tabControl.SelectedIndex == 1) activeListView = RecentFiles;   // Recents

            if (activeListView != null)
            {
                if (activeListView.SelectionMode != System.Windows.Controls.SelectionMode.Single)
                {
                    e.CanExecute = true;
                }
            }
        }

        /// <summary>
        /// Cancels the context menu for items built with WantsContextualMenu = false, which is the
        /// add-app tile.
        /// </summary>
        private void HandleContextMenu(object sender, System.Windows.Controls.ContextMenuEventArgs e)
        {
            FileRepresentation fileRep = (sender as System.Windows.FrameworkElement).DataContext as FileRepresentation;
            if (fileRep.WantsContextualMenu == false)
            {
                e.Handled = true;
            }
        }


        /// <summary>
        /// A press on the add-app tile opens the popover at the tile's screen rectangle and marks
        /// the event handled, so the tile is neither selected nor dragged. A press on any other
        /// tile only drops the popover reference and lets the event continue.
        /// </summary>
        private void MyAppsPreviewLeftMouseButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            mPopover = null;

            FileRepresentation fileRep = (sender as System.Windows.FrameworkElement).DataContext as FileRepresentation;
            System.Windows.Point point = (sender as System.Windows.FrameworkElement).PointToScreen(new System.Windows.Point(0, 0));
            // The rectangle is the element's top-left corner in screen coordinates combined with
            // its rendered size.
            System.Windows.Rect rect = new System.Windows.Rect(point, (sender as System.Windows.FrameworkElement).RenderSize);

            if (fileRep != null && fileRep.largeThumbnailUri.LocalPath.Contains("Plus-288"))
            {
                mPopover = new LaunchCenterPopoverUI(this, rect);
                mPopover.Closed += new EventHandler(MPopover_Closed);
                mPopover.Owner = this;
                mPopover.Show();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Clears the reference so the next press on the add-app tile creates a fresh popover.
        /// </summary>
        private void MPopover_Closed(object sender, EventArgs e)
        {
            if (mouseExited)
            {
                FavoritesListView.ItemContainerGenerator.ContainerFromIndex(0);
            }
            mPopover = null;
        }

        #endregion
        #region Event Handlers to deal with XAML widgets

        /// <summary>
        /// Handle OnOK button push.
        /// </summary>
        protected void OnOK(object sender, System.Windows.RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Handle OnCancel button push.
        /// </summary>
        protected void OnCancel(object sender, System.Windows.RoutedEventArgs e)
        {
            Close();
        }
        #endregion

        #endregion


        /// <summary>
        /// Raised by NotifyPropertyChanged. The menu handlers fire it for computed properties whose
        /// value depends on model state.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #region MenuSupport

        /// <summary>
        /// Handles the relayed menu command. The ranges are tested in order. A go-to-window offset
        /// is resolved to a handle and then passed on to the model. Close and Minimize act on this
        /// window. A favorite host opens the remote dialog with that host's address. A favorite
        /// file opens that app's database and closes the window if the open succeeds. Anything else
        /// is passed to the model with no window handle.
        /// </summary>
        private void ExecuteFMCommand(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            uint cmdID = System.Convert.ToUInt32(e.Parameter);
            IntPtr windowHandle = IntPtr.Zero;

            // The offset from ID_GO_TO_WINDOW is matched against the enumeration order of
            // mOtherWindows. This is the same order in which OnWindowSubmenuOpened numbered the
            // items, so the dictionary must not change between building the menu and choosing an
            // item.
            if (cmdID >= (uint)FMMenuCmd.ID_GO_TO_WINDOW && cmdID < (uint)FMMenuCmd.ID_FM_WINDOW_LAST)
            {
                uint index = 0;
                // Example: ID_GO_TO_WINDOW + 2 gives offset 2, which selects the third entry in
                // the enumeration of mOtherWindows.
                uint windowIdOffset = cmdID - (uint)FMMenuCmd.ID_GO_TO_WINDOW;
                // find the corresponding window handle
                foreach (KeyValuePair<IntPtr, String> kvp in mOtherWindows)
                {
                    if (index == windowIdOffset)
                    {
                        windowHandle = kvp.Key;
                        break;
                    }
                    index++;
                }
            }
            else if (cmdID == (uint)FMMenuCmd.ID_FILE_CLOSE)
            {
                Close();
                return;
            }
            else if (cmdID == (uint)FMMenuCmd.ID_FM_MINIMIZE_WINDOW)
            {
                this.WindowState = System.Windows.WindowState.Minimized;
                return;
            }
            else if (cmdID >= (uint)FMMenuCmd.ID_FAVORITE_HOST && cmdID < (uint)FMMenuCmd.ID_FM_FILE_HOSTS_LAST)
            {
                // The offset from ID_FAVORITE_HOST is the host index used when
                // OnHostsSubmenuOpened built the item.
                uint index = (cmdID - (uint)FMMenuCmd.ID_FAVORITE_HOST);
                string name, address;
                name = address = "";
                mModel.GetFavoriteHostsModelWrapper().GetHostInfoByIndex(index, ref name, ref address);
                mModel.OpenRemoteDialog(address);
                return;
            }
            else
            {
                uint appCount = mModel.GetAppsManagedModel().CountOfApps();
                // cmdIndex is unsigned, so a command below ID_FAVORITE_FILE wraps to a
                // very large value and fails the range check.
                uint cmdIndex = cmdID - (uint)FMMenuCmd.ID_FAVORITE_FILE;
                if (cmdIndex >= 0 && cmdIndex <= appCount)
                {
                    if (cmdIndex < appCount)
                    {
                        string name, displayName, image96Path, image32Path, location, displayPath;
                        // OpenDatabases takes an array of paths, so the single path is passed in a
                        // one-element array.
                        string[] fullPath = { "" };
                        mModel.GetAppsManagedModel().AppFileInfo(cmdIndex, out name, out fullPath[0], out displayPath, out location, out image96Path, out image32Path);
                        if (mModel.OpenDatabases(fullPath))
                        {
                            Close();
                        }
                    }
                    return;
                }
            }

            // windowHandle is still zero unless the go-to-window branch found a matching entry.
            mModel.ExecuteFMCommand(cmdID, windowHandle);
        }

        /// <summary>
        /// True when the model has at least one favorite app.
        /// </summary>
        public bool HasFavorites
        {
            get
            {
                return (0 != mModel.GetAppsManagedModel().CountOfApps());
            }
        }

        /// <summary>
        /// Reflects mHiddenWindows as last filled by the HiddenWindows getter.
        /// </summary>
        public bool HasHiddenWindows
        {
            get
            {
                return mHiddenWindows.Count > 0;
            }
        }

        /// <summary>
        /// Keeps the first static item of the submenu, removes everything after it from the end,
        /// then adds a separator and one item per favorite host when there are any.
        /// </summary>
        private void OnHostsSubmenuOpened(object sender, System.Windows.RoutedEventArgs e)
        {
            var item = sender as System.Windows.Controls.MenuItem;
            if (item != null)
            {
                int i = item.Items.Count;
                while (item.Items.Count > 1)
                {
                    i--;
                    item.Items.RemoveAt(i);
                }
                uint hostCount = mModel.GetFavoriteHostsModelWrapper().CountOfHosts();
                if (hostCount > 0)
                {
                    item.Items.Add(new System.Windows.Controls.Separator());

                    string name = string.Empty;
                    string address = string.Empty;

                    for (uint index = 0; index < hostCount; index++)
                    {
                        mModel.GetFavoriteHostsModelWrapper().GetHostInfoByIndex(index, ref name, ref address);
                        System.Windows.Controls.MenuItem child = new System.Windows.Controls.MenuItem();
                        string shortcut = string.Empty;
                        // The first ten items get access keys _1 to _9 and then _0. Example: index
                        // 9 gives (9 + 1) % 10 = 0, so the label starts with "_0 ".
                        if (index <= 9)
                            shortcut = string.Format(System.Globalization.CultureInfo.InvariantCulture, "_{0} ", ((index + 1) % 10));
                        // Underscores in the host name are doubled so WPF shows them literally
                        // instead of treating them as an access key.
                        child.Header = string.Format("{0} ({1})", shortcut + name.Replace("_", "__"), address);
                        child.Command = Resources["RelayFMCommand"] as System.Windows.Input.ICommand;
                        // The offset is clamped to ID_FM_FILE_HOSTS_LAST - ID_FAVORITE_HOST, so
                        // every host past that point shares the last id in the range.
                        child.CommandParameter = (uint)((int)FMMenuCmd.ID_FAVORITE_HOST + (index <= ((uint)FMMenuCmd.ID_FM_FILE_HOSTS_LAST - (uint)FMMenuCmd.ID_FAVORITE_HOST) ? (int)index : ((int)FMMenuCmd.ID_FM_FILE_HOSTS_LAST - (int)FMMenuCmd.ID_FAVORITE_HOST)));
                        item.Items.Add(child);
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes the two bound properties, keeps the first two static items, then adds one
        /// numbered item per recent file. A separator follows only if there were any, and the Clear
        /// item comes last, enabled only when recent files exist.
        /// </summary>
        private void OnRecentFilesSubmenuOpened(object sender, System.Windows.RoutedEventArgs e)
        {
            /* Required to update the LaunchCenter internal recent count to whether or not the combobox should be enabled.*/
            NotifyPropertyChanged("HasRecentFiles");
            NotifyPropertyChanged("IsRecentsAvailable");

            var item = sender as System.Windows.Controls.MenuItem;
            if (item != null)
            {
                int i = item.Items.Count;
                while (item.Items.Count > 2)
                {
                    i--;
                    item.Items.RemoveAt(i);
                }
                System.Windows.Controls.MenuItem child = null;
                bool recentsAvailable = false;
                string name = null;

                IRecentsManagedModelWrapper recentManagedModel = mModel.GetRecentsManagedModel();
                uint recentFilesCount = recentManagedModel.CountOfRecentFiles();

                if (0 != recentFilesCount)
                {
                    recentsAvailable = true;

                    for (uint index = 0; index < recentFilesCount; index++)
                    {
                        child = new System.Windows.Controls.MenuItem();
                        name = recentManagedModel.GetName4Menu(index);
                        string shortcut = string.Empty;
                        if (index <= 9)
                            shortcut = string.Format(System.Globalization.CultureInfo.InvariantCulture, "_{0} ", ((index + 1) % 10));
                        child.Header = string.Format("{0}", shortcut + name.Replace("_", "__"));
                        child.Command = Resources["RelayFMCommand"] as System.Windows.Input.ICommand;
                        // The item's id is ID_FM_FILE_MRU_FIRST plus its position. It is not
                        // matched by any branch of ExecuteFMCommand, so it goes to the model's
                        // command handler.
                        child.CommandParameter = (uint)FMMenuCmd.ID_FM_FILE_MRU_FIRST + index;
                        item.Items.Add(child);
                    }
                }

                if (recentsAvailable)
                {
                    item.Items.Add(new System.Windows.Controls.Separator());
                }

                child = new System.Windows.Controls.MenuItem();
                child.Header = this.FindResource("ClearRecentFiles") as String;
                child.Command = Resources["RelayFMCommand"] as System.Windows.Input.ICommand;
                child.CommandParameter = (uint)FMMenuCmd.ID_FM_CLEAR_RECENT_FILES;
                child.IsEnabled = HasRecentFiles;
                item.Items.Add(child);
            }
        }

        /// <summary>
        /// Keeps the first two static items and adds one numbered item per favorite app, named
        /// through GetName4Menu.
        /// </summary>
        private void OnFavoriteSubmenuOpened(object sender, System.Windows.RoutedEventArgs e)
        {
            var item = sender as System.Windows.Controls.MenuItem;
            if (item != null)
            {
                int i = item.Items.Count;
                while (item.Items.Count > 2)
                {
                    item.Items.RemoveAt(i - 1);
                    i--;
                }
                uint cmdCount = mModel.GetAppsManagedModel().CountOfApps();

                if (0 != cmdCount)
                {
                    for (uint index = 0; index < cmdCount; index++)
                    {
                        System.Windows.Controls.MenuItem child = new System.Windows.Controls.MenuItem();
                        string shortcut = string.Empty;
                        if (index <= 9)
                            shortcut = string.Format(System.Globalization.CultureInfo.InvariantCulture, "_{0} ", ((index + 1) % 10));
                        string name = mModel.GetAppsManagedModel().GetName4Menu(index);
                        child.Header = string.Format("{0}", shortcut + name.Replace("_", "__"));
                        child.Command = Resources["RelayFMCommand"] as System.Windows.Input.ICommand;
                        // The offset is capped at 255, so the 256th favorite and every one after
                        // it share the id ID_FAVORITE_FILE + 255.
                        child.CommandParameter = (uint)((int)FMMenuCmd.ID_FAVORITE_FILE + (index <= 255 ? (int)index : 255));
                        item.Items.Add(child);
                    }
                }
            }
        }

        /// <summary>
        /// Reading this property refills both mHiddenWindows and mOtherWindows from the model, so
        /// it has side effects. It is the only shown code that fills mOtherWindows, which the
        /// Window submenu and ExecuteFMCommand both enumerate.
        /// </summary>
        public IEnumerable<HiddenWindowViewModel> HiddenWindows
        {
            get
            {
                mHiddenWindows.Clear();
                // retrieve hidden document windows
                String[] hiddenWindowNames;
                Boolean[] isMinimizedFlags;
                mModel.GetListOfHiddenDocWindows(out hiddenWindowNames, out isMinimizedFlags);
                // The two arrays are paired by index: name i goes with minimized flag i.
                for (Int32 i = 0; i < hiddenWindowNames.Count(); ++i)
                {
                    mHiddenWindows.Add(new WindowStatePair(hiddenWindowNames[i], isMinimizedFlags[i]));
                }
                // retrieve all other windows
                mOtherWindows.Clear();

                String[] allWindowNames;
                IntPtr[] allWindowHwnds;
                mModel.GetListOfNonHiddenWindows(out allWindowNames, out allWindowHwnds);
                for (int jdx = 0; jdx < allWindowNames.Count(); jdx++)
                {
                    // Handles are dictionary keys, so each handle the model returns must be unique
                    // or Add throws.
                    mOtherWindows.Add(allWindowHwnds[jdx], allWindowNames[jdx]);
                }

                // Select is lazy, so the view models are created only when the binding enumerates
                // them. Each receives its position in mHiddenWindows.
                return mHiddenWindows.Select((windowState, index) => new HiddenWindowViewModel(index, windowState, this));
            }
        }

        /// <summary>
        /// Asked of the model on every read. OnRecentFilesSubmenuOpened raises its change
        /// notification so bindings pick up the current value.
        /// </summary>
        public bool IsRecentsAvailable
        {
            get
            {
                return mModel.GetRecentsManagedModel().IsFileSetAvailable();
            }
        }

        /// <summary>
        /// True when the model has at least one recent file. It also sets the enabled state of the
        /// Clear menu item.
        /// </summary>
        public bool HasRecentFiles
        {
            get
            {
                return (0 != mModel.GetRecentsManagedModel().CountOfRecentFiles());
            }
        }

        /// <summary>
        /// Asked of the model on every read. WndProc and OnFileSubmenuOpened raise its change
        /// notification.
        /// </summary>
        public bool IsLoggedIntoFMID
        {
            get
            {
                return mModel.GetSignInManagedModel().IsLoggedIntoFMID();
            }
        }

        /// <summary>
        /// Raises the hidden-window notifications, trims the submenu to its first seven static
        /// items, then adds a separator and one item per window in mOtherWindows. Each item's id is
        /// ID_GO_TO_WINDOW plus its position, and the entry for this window is checked. Example: a
        /// submenu left with 12 items loses the last five before the new ones are added.
        /// </summary>
        private void OnWindowSubmenuOpened(object sender, System.Windows.RoutedEventArgs e)
        {
            NotifyPropertyChanged("HiddenWindows");
            NotifyPropertyChanged("HasHiddenWindows");

            var item = sender as System.Windows.Controls.MenuItem;
            if (item != null)
            {
                while (item.Items.Count >= 8)
                {
                    item.Items.RemoveAt(item.Items.Count - 1);
                }

                if (mOtherWindows.Count() > 0)
                {
                    item.Items.Add(new System.Windows.Controls.Separator());

                    // go through all windows and add their titles
                    IntPtr activeWindowHandle = new System.Windows.Interop.WindowInteropHelper(this).Handle;
                    int index = 0;
                    foreach (KeyValuePair<IntPtr, String> kvp in mOtherWindows)
                    {
                        String menuLabel = string.Empty;
                        // Only the first ten windows get an access key, numbered _1 to _9 and then
                        // _0, as in the other submenus.
                        if (index <= 9)
                            menuLabel = string.Format("_{0} {1}", (index + 1) % 10, kvp.Value);
                        else
                            menuLabel = string.Format("{0}", kvp.Value);
                        System.Windows.Controls.MenuItem child = new System.Windows.Controls.MenuItem();
                        child.Header = menuLabel;
                        child.Command = Resources["RelayFMCommand"] as System.Windows.Input.ICommand;
                        child.CommandParameter = (uint)((int)FMMenuCmd.ID_GO_TO_WINDOW + index);
                        if (activeWindowHandle.Equals(kvp.Key))
                        {
                            child.IsChecked = true;
                        }
                        item.Items.Add(child);
                        index++;
                    }
                }
            }
        }

        /// <summary>
        /// Collapses the bound item whenever the model hides the browser settings command.
        /// </summary>
        public System.Windows.Visibility IsBrowserSettingsVisible
        {
            get
            {
                if (this.mModel.IsFMCommandVisible((uint)FMMenuCmd.ID_FM_BROWSER_SETTINGS) == false)
                    return System.Windows.Visibility.Collapsed;

                return System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// Collapses the bound item whenever the model hides the sharing command.
        /// </summary>
        public System.Windows.Visibility IsXDBCSharingVisible
        {
            get
            {
                if (this.mModel.IsFMCommandVisible((uint)FMMenuCmd.ID_FM_SHARING_XDBC) == false)
                    return System.Windows.Visibility.Collapsed;

                return System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// These properties read live model state and have no change events of their own, so they
        /// are refreshed each time the File menu opens.
        /// </summary>
        private void OnFileSubmenuOpened(object sender, System.Windows.RoutedEventArgs e)
        {
            NotifyPropertyChanged("IsLoggedIntoFMID");
            NotifyPropertyChanged("IsXDBCSharingVisible");
            NotifyPropertyChanged("IsBrowserSettingsVisible");
            NotifyPropertyChanged("HasFavorites");
        }

        /// <summary>
        /// Refreshes the checked states and the trigger-toggle label each time the Tools menu
        /// opens.
        /// </summary>
        private void OnToolsSubmenuOpened(object sender, System.Windows.RoutedEventArgs e)
        {
            NotifyPropertyChanged("IsScriptDebuggerOpened");
            NotifyPropertyChanged("IsDataViewerOpened");
            NotifyPropertyChanged("NameOfToggleScriptTriggers");
            NotifyPropertyChanged("IsPauseOnError");
        }

        /// <summary>
        /// Enabled state of the download-updates command, read from the model.
        /// </summary>
        public bool CheckForUpdates
        {
            get
            {
                return mModel.IsFMCommandEnabled((uint)FMMenuCmd.ID_FM_DOWNLOADS_UPDATES);
            }
        }

        /// <summary>
        /// Refreshes the Help menu bindings each time it opens.
        /// </summary>
        private void OnHelpSubmenuOpened(object sender, System.Windows.RoutedEventArgs e)
        {
            NotifyPropertyChanged("IsReleaseVersion");
            NotifyPropertyChanged("CheckForUpdates");
            NotifyPropertyChanged("NameOfBuyLicenseItem");
        }

        private void OnNewSolutionClicked(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        #endregion

        /// <summary>
        /// Tab index 3 holds the cloud files. The four segment buttons are kept mutually exclusive
        /// by hand, here and in the three handlers below.
        /// </summary>
        private void MyApps_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            tabControl.SelectedIndex = 3;
            FMIDButton.IsChecked = true;
            Favorites.IsChecked = false;
            Recents.IsChecked = false;
            Create.IsChecked = false;
        }

        private void Favorites_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            tabControl.SelectedIndex = 0; // 0th index in launch center tab control
            FMIDButton.IsChecked = false;
            Favorites.IsChecked = true;
            Recents.IsChecked = false;
            Create.IsChecked = false;
        }

        private void Recents_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            tabControl.SelectedIndex = 1; // 1st index in launch center tab control
            FMIDButton.IsChecked = false;
            Recents.IsChecked = true;
            Favorites.IsChecked = false;
            Create.IsChecked = false;
        }

        private void Create_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            tabControl.SelectedIndex = 2; // 2nd index in launch center tab control
            FMIDButton.IsChecked = false;
            Create.IsChecked = true;
            Favorites.IsChecked = false;
            Recents.IsChecked = false;
        }

        /// <summary>
        /// Finds the ListView that owns the double-clicked item and opens that list's current
        /// selection.
        /// </summary>
        private void ListViewItem_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            System.Windows.Controls.ListViewItem item = sender as System.Windows.Controls.ListViewItem;
            if (item == null)
                return;

            System.Windows.Controls.ListView listView = System.Windows.Controls.ItemsControl.ItemsControlFromItemContainer(item) as System.Windows.Controls.ListView;
            TileViewMouseDoubleClick(listView);
        }

        private void OnListViewDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            System.Windows.Controls.ListView listView = sender as System.Windows.Controls.ListView;
            if (listView == null)
                return;

            TileViewMouseDoubleClick(listView);
        }

        /// <summary>
        /// Opens the selected files that have a non-empty path and closes the window if the model
        /// reports success. The list is walked twice: once to size the array, once to fill it.
        /// Example: three selected items, one with an empty path, produce an array of two. Nothing
        /// opens when keyboard focus is on a ToggleButton named HeaderSite.
        /// </summary>
        private void TileViewMouseDoubleClick(System.Windows.Controls.ListView listView)
        {
            System.Collections.IList selectedItems = null;

            if (listView == null)
                return;

            selectedItems = listView.SelectedItems;

            int noOfPaths = 0; // At this point some selected files can be hosted and might not be downloaded. Open only the downloaded files.
            foreach (var item in selectedItems)
            {
                if ((item as FileRepresentation).fullPath != string.Empty)
                {
                    noOfPaths++;
                }
            }

            System.Windows.UIElement UIItem = System.Windows.Input.Keyboard.FocusedElement as System.Windows.UIElement;
            if (UIItem != null)
            {
                System.Windows.Controls.Primitives.ToggleButton expanderHeaderItem = UIItem as System.Windows.Controls.Primitives.ToggleButton;
                if (expanderHeaderItem != null)
                {
                    if (expanderHeaderItem.Name == "HeaderSite")
                    {
                        return;
                    }
                }
            }

            if (selectedItems != null)
            {
                string[] fullPaths = new string[noOfPaths];
                int i = 0;
                foreach (var item in selectedItems)
                {
                    FileRepresentation fileRep = item as FileRepresentation;
                    if (fileRep.fullPath != string.Empty)
                    {
                        fullPaths[i] = fileRep.fullPath;
                        i++;
                    }
                }
                if (mModel.OpenDatabases(fullPaths))
                {
                    this.OnOK(null, null);
                }
            }
        }

        /// <summary>
        /// Unlike TileViewMouseDoubleClick, this keeps every selected path, including empty ones.
        /// The event args are never read, which is why MainWindow_PreviewKeyDown can pass null.
        /// </summary>
        private void ListView_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            System.Windows.Controls.ListView selected = sender as System.Windows.Controls.ListView;
            System.Collections.IList listOfSelectedItems = selected?.SelectedItems;
            if (listOfSelectedItems != null)
            {
                string[] fullPaths = new string[listOfSelectedItems.Count];
                int i = 0;
                foreach (var item in listOfSelectedItems)
                {
                    FileRepresentation fileRep = item as FileRepresentation;
                    fullPaths[i] = fileRep.fullPath;
                    i++;
                }
                if (mModel.OpenDatabases(fullPaths))
                {
                    this.OnOK(null, null);
                }
            }
        }

        /// <summary>
        /// Return opens the selection of the current tab. On the cloud tab it does so only when a
        /// list item has focus, and it picks the icon or list view from the page currently showing.
        /// Delete on Favorites or Recents removes the selected items that have a path, first from
        /// the bound collection and then from the model; the add-app tile has an empty path, so it
        /// is never deleted.
        /// </summary>
        private void MainWindow_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            switch (e.Key)
            {
                case System.Windows.Input.Key.Return:
                    if (tabControl.SelectedIndex == 0) // 0th index is my apps
                    {
                        TileViewMouseDoubleClick(FavoritesListView);
                    }
                    else if (tabControl.SelectedIndex == 1) // 1st index is Recents
                    {
                        ListView_MouseDoubleClick(RecentFiles, null);
                    }
                    else if (tabControl.SelectedIndex == 3 && System.Windows.Input.Keyboard.FocusedElement is System.Windows.Controls.ListViewItem)
                    {
                        if (CloudFilesView.SelectedIndex == (int)CloudFileViews.kTileView)
                        {
                            TileViewMouseDoubleClick(FMIDIconView);
                        }
                        else
                        {
                            TileViewMouseDoubleClick(FMIDListView);
                        }
                    }
                    break;
                case System.Windows.Input.Key.Delete:
                    if (tabControl.SelectedIndex == 0 || tabControl.SelectedIndex == 1) // 0th index is my apps, 1st index is Recents
                    {
                        System.Windows.Controls.ListView activeListView = null;
                        if (tabControl.SelectedIndex == 0) activeListView = FavoritesListView;
                        else if (tabControl.SelectedIndex == 1) activeListView = RecentFiles;

                        if (activeListView != null)
                        {
                            List<string> fullPaths = new List<string>();
                            // Iterates over a copy, because removing items from the bound
                            // collection also changes SelectedItems.
                            foreach (var item in new System.Collections.ArrayList(activeListView.SelectedItems))
                            {
                                FileRepresentation fileRep = item as FileRepresentation;
                                if (fileRep != null && fileRep.fullPath != null && fileRep.fullPath != string.Empty)
                                {
                                    fullPaths.Add(fileRep.fullPath);
                                    (activeListView.ItemsSource as ObservableCollection<FileRepresentation>).Remove(item as FileRepresentation);
                                }
                            }
                            if (tabControl.SelectedIndex == 0)
                            {
                                this.mModel.GetAppsManagedModel().DeleteApps(fullPaths.ToArray());
                            }
                            else if (tabControl.SelectedIndex == 1)
                            {
                                this.mModel.GetRecentsManagedModel().DeleteRecents(fullPaths.ToArray());
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Context-menu delete for favorites. Every selected item's path is collected and the item
        /// removed from the bound collection, then the model deletes those paths.
        /// </summary>
        private void MyAppsContexual_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            List<string> fullPaths = new List<string>();
            foreach (var item in new System.Collections.ArrayList(FavoritesListView.SelectedItems))
            {
                FileRepresentation fileRep = item as FileRepresentation;
                fullPaths.Add(fileRep.fullPath);
                ((FavoritesListView.ItemsSource as ObservableCollection<FileRepresentation>)).Remove(item as FileRepresentation);
            }

            this.mModel.GetAppsManagedModel().DeleteApps(fullPaths.ToArray());
        }

        /// <summary>
        /// Adds the selected recent files as favorites, switches to Favorites and reselects the
        /// added items by path, scrolling to the first match. The same steps are used by
        /// FMIDItemsContexualAdd_Click.
        /// </summary>
        private void RecentItemsContexualAdd_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            List<string> fullPaths = new List<string>();
            foreach (var item in new System.Collections.ArrayList(RecentFiles.SelectedItems))
            {
                FileRepresentation fileRep = item as FileRepresentation;
                fullPaths.Add(fileRep.fullPath);
            }

            string[] arrayPaths = fullPaths.ToArray();
            this.mModel.GetAppsManagedModel().AddFavorites(arrayPaths, false);
            LoadMyApps();
            Favorites_Click(null, null);

            // Restore the selection to what was previously selected
            FavoritesListView.SelectedItems.Clear();
            FileRepresentation itemToEnsure = null;
            foreach (FileRepresentation fileRep in myAppsCollection)
            {
                if (Array.IndexOf(arrayPaths, fileRep.fullPath) >= 0)
                {
                    FavoritesListView.SelectedItems.Add(fileRep);
                    if (itemToEnsure == null)
                    {
                        itemToEnsure = fileRep;
                    }
                }
            }

            if (itemToEnsure != null)
            {
                FavoritesListView.ScrollIntoView(itemToEnsure);
            }
        }

        /// <summary>
        /// Context-menu remove for recents. The selected items are removed from the bound
        /// collection, then the model deletes their paths.
        /// </summary>
        private void RecentItemsContexual_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            List<string> fullPaths = new List<string>();
            foreach (var item in new System.Collections.ArrayList(RecentFiles.SelectedItems))
            {
                FileRepresentation fileRep = item as FileRepresentation;
                fullPaths.Add(fileRep.fullPath);
                (RecentFiles.ItemsSource as ObservableCollection<FileRepresentation>).Remove(item as FileRepresentation);
            }

            this.mModel.GetRecentsManagedModel().DeleteRecents(fullPaths.ToArray());
        }

        /// <summary>
        /// Clears mouseExited for MPopover_Closed. The add-app tile gets a white background while
        /// the pointer is over it.
        /// </summary>
        private void ListViewMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            mouseExited = false;
            System.Windows.Controls.ListViewItem item = sender as System.Windows.Controls.ListViewItem;
            if (item != null)
            {
                FileRepresentation fileRep = item.DataContext as FileRepresentation;
                if (fileRep != null)
                {
                    string path = fileRep.largeThumbnailUri.LocalPath;
                    if (fileRep.IsAddAppTile)
                    {
                        item.Background = System.Windows.Media.Brushes.White;
                    }
                }
            }
        }


        /// <summary>
        /// Records that the pointer left a list item; MPopover_Closed reads the flag.
        /// </summary>
        private void ListViewMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            mouseExited = true;
            System.Windows.Controls.ListViewItem item = sender as System.Windows.Controls.ListViewItem;
            if (item != null)
            {
                FileRepresentation fileRep = item.DataContext as FileRepresentation;
                if (fileRep != null)
                {
                    string path = fileRep.largeThumbnailUri.LocalPath;
                }
            }
        }

        /// <summary>
        /// Moving an item down shifts every later position up by one once the source is removed, so
        /// the target is decremented. Both indices then drop by one to skip the add-app tile.
        /// Example: source 2 dropped at 5 becomes target 4, so the model gets Reorder(1, 3).
        /// ignoreUpdates is set first so the next favorites update keeps the on-screen order.
        /// </summary>
        private void DragAndDrop_DidDrop(object sender, DidDropEventArgs args)
        {
            if (dragSourceIndex < dragTargetIndex)
            {
                dragTargetIndex--;
            }

            ignoreUpdates = true;

            this.mModel.GetAppsManagedModel().Reorder((uint)(dragSourceIndex - 1), (uint)(dragTargetIndex - 1));
        }

        /// <summary>
        /// Position 0 belongs to the add-app tile, so nothing may be dropped ahead of it. The
        /// target is recorded even when the drop is refused.
        /// </summary>
        private void DragAndDrop_AllowDrop(object sender, AllowDropEventArgs args)
        {
            dragTargetIndex = args.dropIndex;

            args.allowDrop = (args.dropIndex != 0);
        }

        /// <summary>
        /// Drags start as not allowed. Only tiles other than the add-app tile allow a move, and
        /// they record their collection index for DragAndDrop_DidDrop.
        /// </summary>
        private void DragAndDrop_AllowDrag(object sender, AllowDragEventArgs args)
        {
            args.dragDropEffect = System.Windows.DragDropEffects.None;

            FileRepresentation fileRep = args.draggedObject as FileRepresentation;

            if (fileRep != null)
            {
                if (!fileRep.largeThumbnailUri.LocalPath.Contains("Plus-288"))
                {
                    args.dragDropEffect = System.Windows.DragDropEffects.Move;
                    dragSourceIndex = myAppsCollection.IndexOf(fileRep);
                }
            }
        }

        /// <summary>
        /// When a list loads, its selected item gets keyboard focus and is scrolled into view.
        /// Nothing happens if there is no selection or its container has not been generated yet.
        /// </summary>
        private void ListViewItemLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Windows.Controls.ListView lView = sender as System.Windows.Controls.ListView;
            int index = lView.SelectedIndex;
            if (index != -1)
            {
                System.Windows.Controls.ListViewItem lvi = lView.ItemContainerGenerator.ContainerFromIndex(index) as System.Windows.Controls.ListViewItem;
                if (lvi != null)
                {
                    lvi.Focus();
                    lView.ScrollIntoView(lvi);
                }
            }
        }

        /// <summary>
        /// Refreshes the shown user name whenever the files view's visibility changes.
        /// </summary>
        private void FilesView_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            SetUserIDName();
        }

        /// <summary>
        /// Each time a tile list becomes visible, ListViewItemLoaded is attached to its Loaded
        /// event so focus returns to the selected item.
        /// </summary>
        private void TileView_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            System.Windows.Controls.ListView listView = sender as System.Windows.Controls.ListView;
            if (listView != null && listView.IsVisible)
            {
                listView.Loaded += new System.Windows.RoutedEventHandler(ListViewItemLoaded);
            }
        }

        /// <summary>
        /// Waits 100 ms and then asks the ScrollViewer to recompute its scroll extents on the
        /// Dispatcher. A null viewer is ignored.
        /// </summary>
        public async void DelayedRefreshScrollViewer(System.Windows.Controls.ScrollViewer sviewer)
        {
            if (sviewer != null)
            {
                await System.Threading.Tasks.Task.Delay(100);

                await this.Dispatcher.BeginInvoke(new System.Action(() => { sviewer.InvalidateScrollInfo(); }));
            }
        }

        /// <summary>
        /// Sends the new search text to the model before rebuilding the list, so the model can use
        /// it when it returns the team's files. Nothing happens once mModel has been released.
        /// </summary>
        private void FilesFilter_TextChanged(object sender, System.EventArgs e)
        {
            if (mModel != null)
            {
                mModel.GetSignInManagedModel().SetSearchString(FilesFilter.Text);
                ReloadFiles();
            }
        }

        /// <summary>
        /// Opens the link's absolute URI with the system's default handler.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
        }

        /// <summary>
        /// Runs the work on the window's Dispatcher whatever thread the callback arrives on.
        /// Results for a team that is no longer selected are dropped; teamIndex is compared as a
        /// long, so a selection of -1 never matches. An empty team shows the no-files error;
        /// otherwise the list is rebuilt and the stored list or tile layout is applied.
        /// </summary>
        private async void LoadFMIDFiles(uint teamIndex)
        {
            System.Action resultHandler = new System.Action(() =>
            {
                if (isClosing) return;

                if (teamIndex != Teams.SelectedIndex)
                {
                    return;
                }

                uint? numberOfFiles = mModel?.GetSignInManagedModel().GetNumberOfFilesForTeam((uint)Teams.SelectedIndex);
                if (numberOfFiles == 0)
                {
                    CloudFilesView.SelectedIndex = (int)CloudFileViews.kErrorView;
                    ErrorString.Content = this.FindResource("NoFilesError").ToString();
                }
                else
                {
                    ReloadFiles();
                    SwitchToCloudFilesView(); // Restore the user's preference
                }
            });

            await this.Dispatcher.BeginInvoke(resultHandler, null);
        }

        /// <summary>
        /// Keeps an item when the filter text is empty, or when its displayName contains the text,
        /// ignoring case with ordinal comparison. Example: "inv" matches "Invoices".
        /// </summary>
        private bool FilesFilterFunction(object item)
        {
            if (String.IsNullOrEmpty(FilesFilter.Text))
            {
                return true;
            }
            else
            {
                return ((item as FileRepresentation).displayName.IndexOf(FilesFilter.Text, StringComparison.OrdinalIgnoreCase) >= 0);
            }
        }

        /// <summary>
        /// Fetches the count on a thread-pool task and caches it in notificationCount, then swaps
        /// in the badge image on the Dispatcher when the count is above zero. A count of zero
        /// leaves the image as it was.
        /// </summary>
        private async void SetUserNotificationImage()
        {
            notificationCount = await System.Threading.Tasks.Task<System.UInt64>.Factory.StartNew(() =>
            {
                return mModel.GetSignInManagedModel().GetUserNotificationCount();
            });

            System.Action<System.UInt64> resultHandler = new System.Action<System.UInt64>((System.UInt64 count) =>
            {
                if (count > 0)
                {
                    NotificationImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/WindowsUI;Component/LaunchCenter/NotificationsProfile.png", UriKind.Absolute)); ;
                }
            });

            await this.Dispatcher.BeginInvoke(resultHandler, notificationCount);
        }

        /// <summary>
        /// Reads the user name on a thread-pool task and then sets it on the Dispatcher. The name
        /// is null if the model has been released.
        /// </summary>
        private async void SetUserIDName()
        {
            string UserIdName = await System.Threading.Tasks.Task<string>.Factory.StartNew(() =>
            {
                return mModel?.GetSignInManagedModel().GetFMIDUserName();
            });

            System.Action<string> resultHandler = new System.Action<string>((string fmidUserName) =>
            {
                this.userID.Text = fmidUserName;
            });

            await this.Dispatcher.BeginInvoke(resultHandler, UserIdName);
        }

        /// <summary>
        /// Starts sign-in in the model. The UI refresh happens later through the sign-in callback
        /// registered in the constructor.
        /// </summary>
        private void SignInButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.mModel.GetSignInManagedModel().SignIntoFMID();
        }

        /// <summary>
        /// Places the user ID popover at the clicked element's rectangle, shifted right by the
        /// notification image's width, and owns it by this window's handle. The popover is kept in
        /// mBadgePopover so SignOut can close it.
        /// </summary>
        private void UserName_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Windows.Rect rect = FMPopover.GetAbsolutePlacement(e.OriginalSource as System.Windows.FrameworkElement, true);
            rect.Offset(NotificationImage.Width, 0);
            UserIDPopoverModel badgePopoverModel = new UserIDPopoverModel(this, rect);
            System.Windows.Interop.WindowInteropHelper helper = new System.Windows.Interop.WindowInteropHelper(this);
            mBadgePopover = new FMPopover(badgePopoverModel, typeof(UserIDPopover), helper.Handle);
            if (mBadgePopover != null)
            {
                mBadgePopover.Show();
            }
        }

        /// <summary>
        /// Each time the window becomes visible, the user name and notification badge are fetched
        /// again.
        /// </summary>
        private void FMWindow_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            if((bool)e.NewValue == true)
            {
                SetUserIDName();
                SetUserNotificationImage();
            }
        }

        /// <summary>
        /// Reads the saved layout, defaulting to tile when nothing is stored: a non-zero value
        /// selects tile and 0 selects list. The switch is forced so it replaces the progress or
        /// error page. While fmidFilesInProgress is set, the progress page stays instead.
        /// </summary>
        private void SwitchToCloudFilesView()
        {
            if (fmidFilesInProgress == false)
            {
                if (mModel.GetRegistryHelperManagedModel().ReadPersistentInformation((int)PersistentState.kTileView, (int)CloudFileViews.kTileView) != 0)
                {
                    SwitchToTileView(true);
                }
                else
                {
                    SwitchToListView(true);
                }
            }
            else
            {
                CloudFilesView.SelectedIndex = (int)CloudFileViews.kProgressView;
            }
        }

        private void CloudFilesView_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        /// <summary>
        /// An indeterminate toggle state is ignored. Otherwise the enclosing Expander is found from
        /// the click's original source and its new state is saved.
        /// </summary>
        private void HeaderSite_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Windows.Controls.Primitives.ToggleButton toggle = sender as System.Windows.Controls.Primitives.ToggleButton;
            if (toggle != null)
            {
                if (toggle.IsChecked.HasValue)
                {
                    System.Windows.Controls.Expander expander = WindowsUI.Common.Helper.FindVisualAncestor<System.Windows.Controls.Expander>(e.OriginalSource as System.Windows.UIElement);
                    WriteExpandedState(expander, (bool)toggle.IsChecked);
                }
            }
        }

        /// <summary>
        /// A negative index, as happens while the items are cleared, is ignored. For a combo-box
        /// change while signed in, the filter is cleared, the progress page is shown and the model
        /// is told which team to load; the files then arrive through the load-files callback and
        /// LoadFMIDFiles.
        /// </summary>
        private void Teams_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            int selectedItem = Teams.SelectedIndex;
            if (selectedItem < 0)
            {
                return;
            }

            if (sender is System.Windows.Controls.ComboBox && mModel.GetSignInManagedModel().IsLoggedIntoFMID())
            {
                // Clear the search string. The user's team selection is changing so no need to search
                // in the previous team's files.
                FilesFilter.Text = "";
                FilesFilter.ResultCount = 0;
                CloudFilesView.SelectedIndex = (int)CloudFileViews.kProgressView;
                mModel.GetSignInManagedModel().SelectTeam((uint)selectedItem);
            }
        }

        /// <summary>
        /// Sends the registered team-menu message to the main window. It relies on WndProc having
        /// already registered the message id.
        /// </summary>
        private void UpdateDocWindowTeamMenu()
        {
            SendMessage(appKeyGetter.GetMainWndHwnd(), WM_UPDATE_OCP_TEAM_MENU, IntPtr.Zero, IntPtr.Zero);
        }
    }
}
