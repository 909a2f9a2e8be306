/*
 * Shows a tree of server categories and their host rows, all read from an
 * IServerPickerManagedModel controller. Once the control is loaded, the controller is initialized
 * on a background task. LoadHosts then rebuilds the tree, and callbacks are registered through
 * which the controller inserts favorites and bonjour hosts, renames rows or asks for a reload
 * after sign-in. Search text, selection and double-clicks become controller calls and bubbling
 * SelectionChange, DoubleClick and HostNameChange events for the enclosing window. Favorites are
 * added and edited in one popover, whose mode sits in editingMode and whose target row sits in
 * popoverHostRepresentation until OnOK or OnCancel closes it. Shared flags for closing, loading
 * and searching decide which handlers act.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;


namespace WindowsUI
{
    /// <summary>
    /// Interaction logic for ServerPickerUI.xaml
    /// </summary>
    public partial class ServerPickerUI : UserControl, AddEditHostPopoverInterface
    {
        /// <summary>
        /// Registered once for the type and bubbling, so any ancestor can handle it. It is raised
        /// after a selection change settles, and from OnOK when an edit changes the selected host.
        /// </summary>
        public static readonly RoutedEvent SelectionChangeEvent =
                 EventManager.RegisterRoutedEvent("SelectionChangeEvent",
                 RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ServerPickerUI));

        // Provide CLR accessors for the event  
        public event RoutedEventHandler SelectionChange
        {
            // specify what should happen when an event handler is added or removed.  
            add { this.AddHandler(SelectionChangeEvent, value); }
            remove { this.RemoveHandler(SelectionChangeEvent, value); }
        }

        /// <summary>
        /// Raised only when the controller does not want local and favorite hosts; in that mode a
        /// double-click picks the host rather than opening the editor.
        /// </summary>
        public static readonly RoutedEvent DoubleClickEvent =
                 EventManager.RegisterRoutedEvent("DoubleClickEvent",
                 RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ServerPickerUI));

        // Provide CLR accessors for the event  
        public event RoutedEventHandler DoubleClick
        {
            // specify what should happen when an event handler is added or removed.  
            add { this.AddHandler(DoubleClickEvent, value); }
            remove { this.RemoveHandler(DoubleClickEvent, value); }
        }

        /// <summary>
        /// Raised from OnOK after an edit that left the selection unchanged, so listeners can
        /// refresh the shown name.
        /// </summary>
        public static readonly RoutedEvent HostNameChangeEvent =
        EventManager.RegisterRoutedEvent("HostNameChangeEvent",
        RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ServerPickerUI));

        // Provide CLR accessors for the event  
        public event RoutedEventHandler HostNameChange
        {
            // specify what should happen when an event handler is added or removed.  
            add { this.AddHandler(HostNameChangeEvent, value); }
            remove { this.RemoveHandler(HostNameChangeEvent, value); }
        }

        /// <summary>
        /// Non-null while a popover is open. ShowAddEditHostPopover takes a non-null value as a
        /// request to close, so a second request shuts the popover.
        /// </summary>
        private FMPopover mAddEditHostPopover;
        /// <summary>
        /// Must be assigned before the Loaded event; if it is still null then, UserControlLoaded
        /// returns early and the tree is never built.
        /// </summary>
        public IServerPickerManagedModel ServerPickerController { get; set; }

        public ServerPickerUI()
        {
            InitializeComponent();

            // Loading waits for Loaded, when the parent window exists for the Closing hook and the
            // popover's owner handle.
            Loaded += UserControlLoaded;
        }

        public void ResetPopover()
        {
            // Called after each close so that the next show builds a new popover, instead of
            // closing a stale one.
            mAddEditHostPopover = null;
        }

        /// <summary>
        /// Compared with the number the controller passes to the add-node callback, so declaration
        /// order matters: kFavoriteNode is 2 and kBonjourNode is 3.
        /// </summary>
        private enum HostCategoryEnum
        {
            kSignInNode,
            kFMIDNode,
            kFavoriteNode,
            kBonjourNode,
            kFMIDLeaf,
            kFavoriteLeaf,
            kBonjourLeaf,
        };

        public string DefaultHostAddress()
        {
            // Reads the row last set for editing; after OnOK or OnCancel this is a fresh
            // HostRepresentation.
            return popoverHostRepresentation.HostAddress;
        }

        public string DefaultHostName()
        {
            return popoverHostRepresentation.HostName;
        }

        /// <summary>
        /// Set to 1 by ShowAddHostPopover and to 2 by the edit paths before the popover opens; OnOK
        /// branches on it.
        /// </summary>
        private uint editingMode;
        private enum PopoverType
        {
            kAdd,
            kEdit,
        };

        #region PrivateVariables
        /// <summary>
        /// Set when the parent window starts closing; it stops the per-host loop in LoadHosts and
        /// the rest of InitializeHosts after its await.
        /// </summary>
        private bool mIsClosing = false;
        /// <summary>
        /// Becomes true once a row matching the controller's last selected host is found in the
        /// current rebuild, so later matches are not marked.
        /// </summary>
        private bool mHasInitialSelection = false;
        /// <summary>
        /// True while a search rebuild runs, so HostsSelectedItemChanged raises no events for
        /// selection changes the rebuild causes.
        /// </summary>
        private bool mSearchInProgress = false;

        /// <summary>
        /// Its first tick comes one second after loading starts and shows the progress indicator;
        /// InitializeHosts stops it, so faster loads never show the indicator.
        /// </summary>
        private DispatcherTimer dispatcherTimer;
        /// <summary>
        /// True while the controller initializes or LoadHosts runs; the Delete key and context
        /// menus do nothing in that time.
        /// </summary>
        private bool loadingFMIDServers = false;

        /// <summary>
        /// Set by LoadHosts for each category; any key that is neither bonjour nor favorites lands
        /// in mSignInCategory. The add-node callback and the favorite edit and delete handlers work
        /// through these references.
        /// </summary>
        private HostCategory mBonjourCategory;
        private HostCategory mFavoritesCategory;
        private HostCategory mSignInCategory;

        System.Collections.Generic.Dictionary<string, HostCategory> keyToHostCategoryDictionary = new System.Collections.Generic.Dictionary<string, HostCategory>();
        System.Collections.Generic.Dictionary<string, HostRepresentation> keyToHostRepresentationDictionary = new System.Collections.Generic.Dictionary<string, HostRepresentation>();

        private HostRepresentation popoverHostRepresentation = new HostRepresentation();
        /// <summary>
        /// Its address is matched during rebuilds to restore the selection, and compared to skip
        /// repeated selection events. It becomes null when the new selection is not a
        /// HostRepresentation, such as a category.
        /// </summary>
        private HostRepresentation mPreviouslySelectedItem = new HostRepresentation();

        /// <summary>
        /// Counts bonjour hosts added through the callback, so each callback reads the next child
        /// index; LoadHosts sets it to the loaded bonjour child count on every rebuild.
        /// </summary>
        private uint mBonjourAddIndex = 0;
        #endregion

        /// <summary>
        /// Created in UserControlLoaded; LoadHosts dereferences it, so it only works after a load
        /// with a controller.
        /// </summary>
        Hosts fmHosts = null;

        /// <summary>
        /// Rebuilds the whole tree from the controller: it clears the categories and key maps,
        /// turns each top-level key into a category and each child key into a host row. The search
        /// field's count is the top-level count plus each category's child count; for example, 3
        /// categories holding 2, 0 and 5 hosts give 3 + 7 = 10. It touches bound collections and
        /// controls, so it must run on the UI thread.
        /// </summary>
        private void LoadHosts(bool isSearching, bool firstTimeLoad)
        {
            loadingFMIDServers = true;
            string orgId = string.Empty;
            bool hostAlreadySelected = false;
            string lastSelectedHostFullKeyPath = string.Empty;

            // Reset here and set again from the bonjour category's child count below, so the
            // add-node callback continues after the last loaded host.
            mBonjourAddIndex = 0;

            mHasInitialSelection = false;

            fmHosts.HostCategories.Clear();
            keyToHostCategoryDictionary.Clear();
            keyToHostRepresentationDictionary.Clear();

            HostsSearchField.ResultCount = 0;

            // Number of categories; the loop below makes one category per key read at index i.
            uint childCount = ServerPickerController.GetCountOfChildrenForKey("");

            // Account for bonjour key if it wasn't obscured  
            HostsSearchField.ResultCount = HostsSearchField.ResultCount + (int)childCount;

            for (int i = 0; i < childCount; i++)
            {
                // lastSelectedHostFullKeyPath is never reassigned, so each pass reads the
                // top-level key at index i.
                string key = ServerPickerController.KeyForChildAtIndexForKey((uint)i, lastSelectedHostFullKeyPath);
                // The category and its hosts carry their team's ID; the category's expanded state
                // is stored under it.
                orgId = ServerPickerController.GetOrgID(key);
                Uri uri = null;

                // Picks the icon by category kind; a key that matches none of these kinds gets a
                // null Uri.
                if (ServerPickerController.IsFMIDNode(key) || ServerPickerController.IsSignInNode(key))
                {
                    uri = new Uri("pack://application:,,,/WindowsUI;Component/LaunchCenter/Home.png", UriKind.Absolute);
                }
                else if (ServerPickerController.IsFavoritesNode(key))
                {
                    uri = new Uri("pack://application:,,,/WindowsUI;Component/LaunchCenter/favoritehost.png", UriKind.Absolute);
                }
                else if (ServerPickerController.IsBonjourNode(key))
                {
                    uri = new Uri("pack://application:,,,/WindowsUI;Component/LaunchCenter/BonjourHost.png", UriKind.Absolute);
                }

                HostRepresentation hostCategory = new HostRepresentation
                {
                    HostName = ServerPickerController.DisplayName(key),
                    HostAddress = ServerPickerController.GetHostAddress(key),
                    fullKeyPath = key,
                    orgID = orgId,
                };

                Visibility signInVisibility = ServerPickerController.IsSignInNode(key) ? Visibility.Visible : Visibility.Hidden;

                // The searching flag reaches AddCategory as true only when a search rebuild runs
                // and the search box also holds text.
                HostCategory category = fmHosts.AddCategory(hostCategory.HostName, ServerPickerController.IsFavoritesNode(key), signInVisibility, uri, orgId, isSearching && (HostsSearchField.searchTextBox.Text.Length > 0), key);

                if (ServerPickerController.IsBonjourNode(key))
                {
                    mBonjourCategory = category;
                }
                else if (ServerPickerController.IsFavoritesNode(key))
                {
                    mFavoritesCategory = category;
                }
                else
                {
                    mSignInCategory = category;
                }
                uint numberOfChildren = ServerPickerController.GetCountOfChildrenForKey(key);
                // Example: if the bonjour category loads 3 hosts, the next bonjour host the
                // controller adds is read at child index 3.
                if (category == mBonjourCategory)
                    mBonjourAddIndex = numberOfChildren;

                // Account for Host Categories being added to the UI. 
                HostsSearchField.ResultCount = HostsSearchField.ResultCount + (int)numberOfChildren;

                for (uint j = 0; j < numberOfChildren; j++)
                {
                    // if the user has quit, we don't need to continue the search
                    if (mIsClosing)
                    {
                        // This break leaves only the current category's loop; the outer loop still
                        // creates the remaining categories, with no hosts.
                        break;
                    }

                    string childKey = ServerPickerController.KeyForChildAtIndexForKey(j, key);
                    // Only the first child the controller reports as last selected is marked,
                    // since mHasInitialSelection is set as soon as s is true.
                    bool s = !mHasInitialSelection && ServerPickerController.IsLastSelectedHost(childKey);

                    HostRepresentation.MenuTypeEnum menuType = HostRepresentation.MenuTypeEnum.kNoMenu;
                    // Favorites rows get the favorite menu and all other rows the local one; rows
                    // get no menu when local and favorite hosts are not wanted.
                    if (ServerPickerController.WantsLocalAndFavoriteHosts())
                    {
                        menuType = ServerPickerController.IsFavoritesNode(key) ? HostRepresentation.MenuTypeEnum.kFavoriteHost : HostRepresentation.MenuTypeEnum.kLocalHost;
                    }
                   
                    HostRepresentation hostRep = new HostRepresentation
                    {
                        selected = s,
                        orgID = orgId,
                        MenuType = menuType,
                        HostName = ServerPickerController.DisplayName(childKey),
                        HostAddress = ServerPickerController.GetHostAddress(childKey),
                        canBeDeleted = false,
                        fullKeyPath = childKey
                    };

                    var host = fmHosts.HostCategories;
                    if (s)
                    {
                        // select this item
                        mHasInitialSelection = true;
                    }


                    // select and expand the last active host
                    bool selectThisRow = false;
                    // Across all categories, only the first row whose address equals the
                    // previously selected item's is selected again, and its category is expanded.
                    if (!hostAlreadySelected && mPreviouslySelectedItem != null && mPreviouslySelectedItem.HostAddress == hostRep.HostAddress)
                    {
                        selectThisRow = true;
                        hostAlreadySelected = true;
                    }

                    if (selectThisRow)
                    {
                        hostRep.selected = true;
                        // Indexes by the outer loop's i into the collection that was cleared at
                        // the top of this method.
                        host[i].Expanded = true;
                    }

                    // add the host (local, favorite, signIn) to the category (bonjour, favorites, fmid)
                    host[i].HostEntries.Add(hostRep);
                    // The edit callback finds the row to rename through this key.
                    keyToHostRepresentationDictionary[childKey] = hostRep;
                }
            }

            // When no row matched the controller's last selected host, both the remembered address
            // and the controller's record are cleared, so later rebuilds do not try to restore
            // that host.
            if (!mHasInitialSelection)
            {
                if (mPreviouslySelectedItem != null)
                {
                    mPreviouslySelectedItem.HostAddress = string.Empty;
                }
                ServerPickerController.ClearLastSelectedHost();
            }

            loadingFMIDServers = false;
        }

        /// <summary>
        /// This is async void, so the caller goes on as soon as the background work starts. The
        /// controller initializes off the UI thread, and the rest resumes on the captured
        /// synchronization context, which is the UI thread when called from it.
        /// </summary>
        private async void InitializeHosts(bool firstTimeLoad)
        {
            await Task.Factory.StartNew(() =>
            {
                // initialize the object in a background thread
                loadingFMIDServers = true;
                ServerPickerController.Initialize();
                loadingFMIDServers = false;
            });

            // Returns before touching any control if the window started closing during
            // initialization.
            if (mIsClosing)
                return;

            // re-enable our search field and button if we were disabled
            AddFavoriteHostButton.IsEnabled = true;
            HostsSearchField.IsEnabled = true;

            // load hosts and stop the little spinny busy thingy
            LoadHosts(false, firstTimeLoad);
            LoadingProgressIndicator.Visibility = System.Windows.Visibility.Hidden;
            // Stopping the timer keeps a later tick from showing the hidden indicator again.
            dispatcherTimer.Stop();

            // Registered only on the first load; the reload after sign-in passes false, so the
            // callback is not set a second time.
            if (firstTimeLoad)
            {
                // To avoid a lot of work, just set one callback for the add node callback.
                // We will check the category type and add accordingly.
                ServerPickerController.SetAddNodeCallBack((uint category) =>
                {
                    // Moves the work onto the tree's dispatcher thread before changing bound
                    // collections; Invoke makes the caller wait until the change is done.
                    HostsTreeView.Dispatcher.Invoke((Action)(() =>
                    {
                        // if this is a fav add it to the favorites
                        if (category == (uint)HostCategoryEnum.kFavoriteNode)
                        {
                            // Reads the favorite at child index 0 and inserts it at the top,
                            // selected and keyed for the edit callback, then expands the category
                            // so the row shows.
                            string lastKeyPath = ServerPickerController.KeyForChildAtIndexForKey(0, mFavoritesCategory.keyPath);
                            HostRepresentation hostRepresentation = new HostRepresentation { HostName = ServerPickerController.GetHostName(lastKeyPath), HostAddress = ServerPickerController.GetHostAddress(lastKeyPath), fullKeyPath = lastKeyPath, selected = true, MenuType = HostRepresentation.MenuTypeEnum.kFavoriteHost };
                            mFavoritesCategory.HostEntries.Insert(0, hostRepresentation);
                            keyToHostRepresentationDictionary[lastKeyPath] = hostRepresentation;
                            mFavoritesCategory.Expanded = true;
                        }

                        // if this is a bonjour host add it to the bonjour node
                        if (category == (uint)HostCategoryEnum.kBonjourNode)
                        {
                            // Reads the next bonjour child by mBonjourAddIndex and appends it; the
                            // increment moves the following callback on to the next index.
                            string lastKeyPath = ServerPickerController.KeyForChildAtIndexForKey(mBonjourAddIndex, mBonjourCategory.keyPath);
                            HostRepresentation hostRepresentation = new HostRepresentation { HostName = ServerPickerController.DisplayName(lastKeyPath), HostAddress = ServerPickerController.GetHostAddress(lastKeyPath), fullKeyPath = lastKeyPath, MenuType = HostRepresentation.MenuTypeEnum.kLocalHost };
                            mBonjourCategory.HostEntries.Add(hostRepresentation);
                            mBonjourAddIndex++;
                        }
                    }));
                });
            }
        }

#region EventHandlers
        private void FilesFilter_TextChanged(object sender, EventArgs e)
        {
            // Ignored once closing has started or while no controller is assigned.
            if (mIsClosing || ServerPickerController == null)
                return;

            // Hands the search text to the controller; the callback rebuilds the tree with
            // mSearchInProgress set, so the rebuild's selection changes raise no events.
            ServerPickerController.SetSearchString((sender as FMSearchControl).searchTextBox.Text, (bool success) =>
            {
                mSearchInProgress = true;
                LoadHosts(true, false);
                mSearchInProgress = false;
            });
        }

        private void OnParentWindowClosing(object sender, CancelEventArgs e)
        {
            mIsClosing = true;
        }

        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Only shows the indicator; InitializeHosts hides it again and stops the timer.
            LoadingProgressIndicator.Visibility = System.Windows.Visibility.Visible;
        }

        private void UserControlLoaded(object sender, RoutedEventArgs e)
        {
            //set the ClosingHandler on the parentWindow
            Window parentWindow = Window.GetWindow(this);
            if (parentWindow != null)
            {
                parentWindow.Closing += OnParentWindowClosing;
            }

            // Without a controller, only the Closing hook is set, and the controls stay enabled
            // with an empty tree.
            if (ServerPickerController == null)
                return;

            // disable the search and add host buttons until we're initialized
            AddFavoriteHostButton.IsEnabled = false;
            HostsSearchField.IsEnabled = false;

            // Create a timer to do the 'busy' thing while we load favorites and host servers
            dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += dispatcherTimer_Tick;
            // A one-second interval, so the indicator waits a second before it appears.
            dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
            dispatcherTimer.Start();

            fmHosts = new Hosts(ServerPickerController);
            fmHosts.HostCategories = new ObservableCollection<HostCategory>();
            // Returns at its first await; loading goes on in the background and the rest of this
            // method runs first.
            InitializeHosts(true);

            // set the hosts collections datasource
            HostsTreeView.ItemsSource = fmHosts.HostCategories;

            // Without local and favorite hosts, the add button's grid column is removed and the
            // button hidden.
            if (!ServerPickerController.WantsLocalAndFavoriteHosts())
            {
                // Remove the 2nd column from the Search button grid.
                // This removes the add host button.
                SearchAddButtonGrid.ColumnDefinitions.RemoveAt(1);
                AddFavoriteHostButton.Visibility = System.Windows.Visibility.Hidden;
            }

            // set our callback for all of the views so we can update edited language
            ServerPickerController.SetEditNodeCallBack((string fullKeyPath, string hostName, string hostAddress) =>
            {
                HostRepresentation hostRep;
                // Only rows recorded in the key map get renamed; callbacks for other keys change
                // nothing.
                if (keyToHostRepresentationDictionary.TryGetValue(fullKeyPath, out hostRep))
                {
                    HostsTreeView.Dispatcher.Invoke((Action)(() =>
                    {
                        hostRep.HostName = hostName;
                        hostRep.HostAddress = hostAddress;
                    }));
                }
            });

            ServerPickerController.SetFMIDSignInCallback(() =>
            {
                // Initializes again and rebuilds after sign-in, without registering the add-node
                // callback again.
                InitializeHosts(false); 
            });
        }
#endregion

    /// <summary>
    /// Button to sign in under a disabled MiraLor ID. 
    /// </summary>
    private void SignInClick(object sender, RoutedEventArgs e)
        {
            // Only calls the controller; the tree is reloaded through the sign-in callback set in
            // UserControlLoaded.
            ServerPickerController.SignIn();
        }

        // edit a favorite host...we allow for editing of
        // favorites both from the context menu as well as
        // from a double click event
        private void EditFavoriteHost(HostRepresentation hostRep)
        {
            // The edit target and mode are set first; the editor opens only for rows the
            // controller says can be deleted.
            popoverHostRepresentation = hostRep;
            editingMode = 2;
            if (hostRep != null && ServerPickerController.CanBeDeleted(hostRep.fullKeyPath))
            {
                TreeViewItem favoriteCategoryTreeViewItem = HostsTreeView.ItemContainerGenerator.ContainerFromItem(mFavoritesCategory) as TreeViewItem;
                if (favoriteCategoryTreeViewItem != null)
                {
                    var ri = FMPopover.GetAbsolutePlacement(favoriteCategoryTreeViewItem.ItemContainerGenerator.ContainerFromItem(hostRep) as TreeViewItem, true);
                    var favoritesTreeRect = FMPopover.GetAbsolutePlacement(HostsTreeView, true);

                    ScrollViewer structure = FMUtils.FindVisualChild<ScrollViewer>(HostsTreeView);
                    if (structure != null)
                    {
                        // The anchor spans the whole tree width from the tree's left edge, not
                        // just the row.
                        ri.Width = HostsTreeView.ActualWidth;
                        ri.X = favoritesTreeRect.X;
                    }

                    ShowAddEditHostPopover(ri, PopoverDirection.kPopoverArrowLeft, PopoverType.kEdit, ref hostRep);
                }
            }
        }

        /// <summary>
        /// Follows the same steps as EditFavoriteHost, but without the CanBeDeleted check; the row
        /// comes from the menu item's DataContext.
        /// </summary>
        private void EditFavoriteContextualMenuClick(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            if (mi != null)
            {
                HostRepresentation hostRep = mi.DataContext as HostRepresentation;
                popoverHostRepresentation = hostRep;
                editingMode = 2;
                TreeViewItem favoriteCategoryTreeViewItem = HostsTreeView.ItemContainerGenerator.ContainerFromItem(mFavoritesCategory) as TreeViewItem;
                if (favoriteCategoryTreeViewItem != null)
                {
                    var ri = FMPopover.GetAbsolutePlacement(favoriteCategoryTreeViewItem.ItemContainerGenerator.ContainerFromItem(hostRep) as TreeViewItem, true);
                    var favoritesTreeRect = FMPopover.GetAbsolutePlacement(HostsTreeView, true);

                    ScrollViewer structure = FMUtils.FindVisualChild<ScrollViewer>(HostsTreeView);
                    if (structure != null)
                    {
                        ri.Width = HostsTreeView.ActualWidth;
                        ri.X = favoritesTreeRect.X;
                    }

                    ShowAddEditHostPopover(ri, PopoverDirection.kPopoverArrowLeft, PopoverType.kEdit, ref hostRep);
                }
            }
        }

        private void DeleteFavoriteContextualMenuClick(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            if (mi != null)
            {
                HostRepresentation hostRep = mi.DataContext as HostRepresentation;
                if (hostRep != null)
                {
                    // The controller deletes first, then the row is removed from the favorites
                    // category only.
                    ServerPickerController.DeleteChild(hostRep.fullKeyPath);
                    mFavoritesCategory.HostEntries.Remove(hostRep);
                }
            }
        }

        private void AddFavoriteContextualMenuClick(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            if (mi != null)
            {
                HostRepresentation hostRep = mi.DataContext as HostRepresentation;
                // Only for rows that are not favorites yet; the error text the controller fills in
                // is not read.
                if (hostRep != null && !hostRep.Favorite)
                {
                    string error = string.Empty;
                    ServerPickerController.AddFavoriteHost(hostRep.DisplayName, hostRep.HostAddress, ref error);
                }
            }
        }

        private void HostsTreeView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            HostRepresentation hostRep;
            object dataContext = (sender as FrameworkElement).DataContext;

            // An exact type check, so category rows and subclasses of HostRepresentation are
            // skipped and left unhandled.
            if (dataContext.GetType() == typeof(HostRepresentation))
            {
                hostRep = dataContext as HostRepresentation;
                if (!ServerPickerController.WantsLocalAndFavoriteHosts())
                {
                    ServerPickerController.SetLastSelectedHost(hostRep.fullKeyPath);
                    RaiseEvent(new RoutedEventArgs(DoubleClickEvent));
                }
                else
                {
                    Action EditService = () =>
                    {
                        EditFavoriteHost(hostRep);
                    };

                    // Deferred through the dispatcher so the popover opens after the double-click
                    // has been processed.
                    Dispatcher.BeginInvoke(EditService);
                }

                // Marked handled so that ancestors do not react to the same double-click.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Stores the choice in the controller only when local and favorite hosts are wanted, then
        /// raises SelectionChange unless a search rebuild runs or the address equals the previous
        /// one. Example: selecting a row again with the same address after a rebuild raises
        /// nothing.
        /// </summary>
        private async void HostsSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<Object> e)
        {
            HostRepresentation hostRep = e.NewValue as HostRepresentation;
            if (hostRep != null && ServerPickerController.WantsLocalAndFavoriteHosts())
            {
                ServerPickerController.SetLastSelectedHost(hostRep.fullKeyPath);
            }

            // if we're searching, don't raise this event as we'll get it when
            // we reload the tree, restoring the selection
            bool raiseSelection = true;
            if (mSearchInProgress)
            {
                raiseSelection = false;
            }

            // if we're trying to select something we've already selected
            // don't validate
            if (mPreviouslySelectedItem != null && hostRep != null && hostRep.HostAddress == mPreviouslySelectedItem.HostAddress)
            {
                raiseSelection = false;
            }

            if (raiseSelection)
            {
                // Stored before the yield, so a change that arrives meanwhile compares against
                // this row.
                mPreviouslySelectedItem = hostRep;

                // let the control regain focus before continuing
                // to prevent any system crashes/fatal errors
                await Task.Yield();

                // raise our selection event for the main window
                RaiseEvent(new RoutedEventArgs(SelectionChangeEvent));
            }
        }

        private void HostsTreeView_KeyDown(object sender, KeyEventArgs e)
        {
            // delete the selected item
            if (e.Key == Key.Delete && !loadingFMIDServers)
            {
                // Delete removes the selected row only when it can be deleted and no load is
                // running, and it removes it from the favorites category.
                HostRepresentation selectedHostRep = HostsTreeView.SelectedItem as HostRepresentation;
                if (selectedHostRep != null && ServerPickerController.CanBeDeleted(selectedHostRep.fullKeyPath))
                {
                    ServerPickerController.DeleteChild(selectedHostRep.fullKeyPath);
                    mFavoritesCategory.HostEntries.Remove(selectedHostRep);
                }
            }
        }

        #region AddEditHostPopoverInterface
        public void OnCancel()
        {
            // Assumes a popover is open; both OnCancel and OnOK close it, drop the reference and
            // reset the edit target.
            mAddEditHostPopover.Close();
            ResetPopover();
            popoverHostRepresentation = new HostRepresentation();
        }

        public void OnOK(string hostName, string hostAddress)
        {
            string error = string.Empty;
            bool selectChanged = false;

            // Mode 1 adds a favorite. Mode 2 edits the row in popoverHostRepresentation, and the
            // controller reports whether the edit changed the selected host, which picks
            // SelectionChange or HostNameChange.
            if (editingMode == 1)
            {
                ServerPickerController.AddFavoriteHost(hostName, hostAddress, ref error);
            }
            else if (editingMode == 2)
            {
                ServerPickerController.EditFavoriteHost(hostName, hostAddress, popoverHostRepresentation.fullKeyPath, ref selectChanged);

                // raise our selection event for the main window
                if (selectChanged)
                {
                    RaiseEvent(new RoutedEventArgs(SelectionChangeEvent));
                }
                else 
                {
                    RaiseEvent(new RoutedEventArgs(HostNameChangeEvent));
                }
            }

            mAddEditHostPopover.Close();
            ResetPopover();
            popoverHostRepresentation = new HostRepresentation();
        }
        #endregion
        #region Add Host
        private void ShowAddEditHostPopover(Rect ownerRect, PopoverDirection direction, PopoverType popoverType, ref HostRepresentation hostRep)
        {
            // A second request while a popover is open only closes it, without opening a new one.
            if (mAddEditHostPopover != null)
            {
                mAddEditHostPopover.Close();
                mAddEditHostPopover = null;
                return;
            }
            string titleString = string.Empty;
            if (popoverType == PopoverType.kAdd)
            {
                titleString = FindResource("AddFavorite").ToString();
            }
            else
            {
                titleString = FindResource("EditFavorite").ToString();
            }

            // Passes this control, which implements AddEditHostPopoverInterface, to the popover
            // model together with the anchor and title.
            AddEditHostPopoverModel popoverModel = new AddEditHostPopoverModel(this, ownerRect, direction, titleString, ref hostRep);
            // The parent window's native handle goes to the new popover.
            System.Windows.Interop.WindowInteropHelper helper = new System.Windows.Interop.WindowInteropHelper(Window.GetWindow(this));
            mAddEditHostPopover = new FMPopover(popoverModel, typeof(AddEditHostPopover), helper.Handle);
            if (mAddEditHostPopover != null)
            {
                mAddEditHostPopover.Show();
            }
        }

        private void ShowAddHostPopover(object sender, RoutedEventArgs e)
        {
            // Add mode with an empty row; popoverHostRepresentation keeps its current value.
            editingMode = 1;
            HostRepresentation hostRep = new HostRepresentation();

            // Anchored to the clicked element, with an upward arrow.
            var r = FMPopover.GetAbsolutePlacement(e.OriginalSource as FrameworkElement, true);
            ShowAddEditHostPopover(r, PopoverDirection.kPopoverArrowUp, PopoverType.kAdd, ref hostRep);
        }

        private void MenuItem_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Marking the event handled keeps the context menu from opening while hosts load.
            if (loadingFMIDServers)
            {
                // during initialization we don't
                // want anyone to edit favorites, so
                // just disable the context menu...
                e.Handled = true;
            }
        }
        #endregion
    }
}
