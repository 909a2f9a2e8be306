/*
 * Drives the upload window through its screens: picking a host in the server picker connects to it
 * or reuses the current connection, then shows the login, denied or upload screen, and keeps the
 * security icon in step with the screen and the connection's SSL state. The model holds the
 * current and connecting host, the sign-in state and the list of files; the window reads it
 * through bound properties that it announces by name after each change. Files are added by
 * browsing or dropping and uploaded with per-file progress callbacks, and the window closes
 * through Cancel, Done or too many failed sign-ins. SetModel has to run before any handler or the
 * unload cleanup, as they all use the model.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System;
using System.Threading.Tasks;
using Microsoft.Win32;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Threading;

namespace WindowsUI.UploadtoServer
{
    /// <summary>
    /// Interaction logic for UploadtoServerWindow.xaml
    /// </summary>
    public partial class UploadtoServerWindow : FMWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// Values are cast to tabMain.SelectedIndex, so their order must match the order of the
        /// tabs.
        /// </summary>
        private enum UploadingScreen
        {
            kNoneSelected,
            kLogin,
            kUploading,
            kDenied
        }

        IUploadingModel mModel;
        IServerPickerManagedModel mServerPickerModel;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Depth-first search of the visual tree for the first element whose runtime type equals
        /// type exactly (subclasses do not match) and whose Name equals name; the default empty
        /// name matches only unnamed elements. Templates are applied on the way down so templated
        /// children exist to search. Returns null for a null element or when nothing matches.
        /// </summary>
        public static System.Windows.Media.Visual GetDescendantByType(System.Windows.Media.Visual element, Type type, string name = "")
        {
            if (element == null)
            {
                return null;
            }
            if (element.GetType() == type)
            {
                FrameworkElement fe = element as FrameworkElement;
                if (fe != null && fe.Name == name)
                {
                    return fe;
                }

            }
            Visual foundElement = null;
            if (element is FrameworkElement)
            {
                (element as FrameworkElement).ApplyTemplate();
            }
            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(element); i++)
            {
                foundElement = GetDescendantByType(VisualTreeHelper.GetChild(element, i) as Visual, type, name);
                if (foundElement != null)
                    break;

            }

            return foundElement;
        } //end of GetDescendantByType

        public UploadtoServerWindow() : base(0)
        {
            InitializeComponent();
            DataContext = this;

            // Listens for the picker's selection routed event on the window, and hands the OAuth
            // control GotoUpload as the step to take after an external sign-in.
            this.AddHandler(ServerPickerUI.SelectionChangeEvent, new RoutedEventHandler(SelectionChangedEventHandler));

            // set callback
            oAuthCollection.SetGoToNext(this.GotoUpload);

            // Clean ups
            Unloaded += this.tearDownDialog;
        }
        
        /// <summary>
        /// Runs on Unloaded: stops the OAuth timer and lets the model clean up; it relies on
        /// SetModel having given the window a model.
        /// </summary>
        public void tearDownDialog(object sender, RoutedEventArgs e)
        {
            oAuthCollection.ShutdownOAuthTimer();
            mModel.CleanUp();
        }

        private void SelectionChangedEventHandler(object sender, RoutedEventArgs e)
        {
            object selectedItem = ServerPicker.HostsTreeView.SelectedItem;
            // Anything other than a HostRepresentation, including no selection, leaves the host
            // address empty.
            string hostAddress = "";
            if (selectedItem is HostRepresentation)
            {
                hostAddress = (selectedItem as HostRepresentation).HostAddress;
            }
            
            // The picked host is already both current and connecting, so no new connection is
            // made: a signed-in session goes straight to uploads, otherwise a non-empty host gets
            // the login screen, and an empty address leaves the tab as it is.
            if (hostAddress == mModel.GetCurrentHost() && hostAddress == mModel.GetConnectingHost())
            {
                if (mModel.IsSignedIn())
                {
                    GotoUpload(null, null);
                }
                else if (hostAddress != "")  // Already connected
                {                
                    tabMain.SelectedIndex = (int)UploadingScreen.kLogin;
                }
                UpladteSecurityIcon();
                return;
            }

            if (mModel.CheckFmid(hostAddress))  // FMID has connected
            {
                // The login screen is shown in its cloud form, with the on-premise grid and OAuth
                // labels hidden, without connecting again.
                tabMain.SelectedIndex = (int)UploadingScreen.kLogin;

                NotifyPropertyChanged("HostAddress");
                // Update OAuth buttons
                UpdateOAuthCollection();
                onpremiseLoginGrid.Visibility = Visibility.Collapsed;
                mOAuthLoginLabels.Visibility = Visibility.Collapsed;
                mCloud2LoginLabels.Visibility = Visibility.Visible;
                IsConnecting = false;
                UpladteSecurityIcon();
                return;
            }

            // Connect to new host server here
            mModel.Connect(hostAddress, (bool success) =>
            {
                // Ignore previous connecting host
                if (hostAddress != mModel.GetCurrentHost()) // User picks another host
                    return;

                // On success the host-dependent bindings are refreshed and a screen is chosen:
                // signed in leads to uploads, an FMID login on a cloud host that is not signed in
                // leads to the denied screen, and anything else to login.
                if (success)
                {
                    NotifyPropertyChanged("HostAddress");
                    NotifyPropertyChanged("AllowChangeDestination");
                    NotifyPropertyChanged("IsConnectedCloud1x");
                    NotifyPropertyChanged("IsConnectedOnPremise");

                    if (mModel.IsSignedIn())  // Already signed in
                    {
                        GotoUpload(null, null);
                        
                    }
                    else if (mModel.IsFMIDLoggedIn && mModel.IsConnectedCloud)
                    {
                        tabMain.SelectedIndex = (int)UploadingScreen.kDenied;
                    }
                    else
                    {
                        tabMain.SelectedIndex = (int)UploadingScreen.kLogin;
                        // Restore saved user credentials
                        string username = "", pwd = "";
                        // Saved credentials fill the form and tick the save box; without them the
                        // form and box are cleared so values left from a previous host do not
                        // remain.
                        if (mModel.GetCurrentHostKeychainCredentials(out username, out pwd))
                        {
                            txtUsername.Text = username;
                            txtPassword.Password = pwd;
                            savecredentialscheckbox.IsChecked = true;
                        }
                        else
                        {
                            txtUsername.Text = "";
                            txtPassword.Password = "";
                            savecredentialscheckbox.IsChecked = false;
                        }

                        // Announced because the text fields were set in code just above.
                        NotifyPropertyChanged("CanSignIn");
                        // Update OAuth buttons
                        UpdateOAuthCollection();

                        // Cloud hosts sign in through the cloud labels; other hosts show the
                        // username and password grid with the OAuth labels.
                        if (mModel.IsConnectedCloud)
                        {
                            onpremiseLoginGrid.Visibility = Visibility.Collapsed;
                            mOAuthLoginLabels.Visibility = Visibility.Collapsed;
                            mCloud2LoginLabels.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            onpremiseLoginGrid.Visibility = Visibility.Visible;
                            mOAuthLoginLabels.Visibility = Visibility.Visible;
                            mCloud2LoginLabels.Visibility = Visibility.Collapsed;
                        }
                    }
                }
                else
                {
                    // A failed connection returns to the empty screen, which also hides the
                    // security icon.
                    tabMain.SelectedIndex = (int)UploadingScreen.kNoneSelected;
                }

                IsConnecting=false;
                UpladteSecurityIcon();
            });

            // These run after Connect is started: the window shows the empty tab in its connecting
            // state until the callback resets IsConnecting and picks a screen.
            IsConnecting = true;

            tabMain.SelectedIndex = (int)UploadingScreen.kNoneSelected;
            UpladteSecurityIcon();

        }

        private void NotifyPropertyChanged(String propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        public bool IsConnecting
        {
            get { return _IsConnecting; }
            set
            {
                // Both names are raised because IsNotConnecting is derived from this field.
                _IsConnecting = value;
                NotifyPropertyChanged("IsConnecting");
                NotifyPropertyChanged("IsNotConnecting");
            }
        }
        private bool _IsConnecting;

        public bool IsNotConnecting
        {
            get { return !IsConnecting; }
        }

        public string HostAddress
        {
            get { return mModel.GetCurrentHost(); }
        }

        public string Destination
        {
            get { return mModel.GetCurrentTargetName(); }
        }

        public bool CanSignIn
        {
            get
            {
                // True only when both username and password are non-empty;
                // OnCredentialsTextChanged announces it again as the user types.
                return txtUsername.Text.Length > 0 && txtPassword.Password.Length > 0;
            }
        }

        public bool AllowChangeDestination
        {
            // Changing the folder is offered only for non-cloud hosts whose server permits it.
            get { return !mModel.IsConnectedCloud && mModel.ServerAllowChangeUploadDBFolder(); }
        }

        public bool IsConnectedCloud1x
        {
            get { return mModel.IsConnectedCloud1x; }
        }

        public bool IsConnectedOnPremise
        {
            // On-premise here means neither cloud flag is set.
            get { return !(mModel.IsConnectedCloud || mModel.IsConnectedCloud1x); }
        }

        public bool IsAbleToUpload
        {
            // Upload is offered only while no upload is running and none has finished; the upload
            // completion callback announces it again.
            get { return !mModel.IsUploading && !mModel.IsFinished; }
        }

        public IUploadingModel Model
        {
            get {return mModel;}
        }

        /// <summary>
        /// Replaces the model only when it differs and keeps the previous picker model when null is
        /// passed; the picker controller and OAuth model are reassigned from the current fields on
        /// every call.
        /// </summary>
        public void SetModel(IUploadingModel model, IServerPickerManagedModel serverPickerModel)
        {
            if (mModel != model)
            {
                mModel = model;
            }
            if (serverPickerModel != null)
            {
                mServerPickerModel = serverPickerModel;
            }
            ServerPicker.ServerPickerController = mServerPickerModel;

            oAuthCollection.OAuthModel = mModel.oAuthModel;
        }

        /// <summary>
        /// Connects synchronously on a thread-pool thread and raises the host-related change
        /// notifications from that thread on success; the task's result is the connection outcome.
        /// </summary>
        private Task<bool> Connect(string server)
        {
            return Task.Run(() =>
            {
                bool success = mModel.ConnectSync(server);

                if (success)
                {

                    NotifyPropertyChanged("HostAddress");
                    NotifyPropertyChanged("AllowChangeDestination");
                }

                return success;
            });
        }

        protected void OnBrowseFiles(object sender, RoutedEventArgs args)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Multiselect = true;
            // The filter string is taken from the content of AllFilesFilterItem, and several files
            // can be picked at once.
            dialog.Filter = AllFilesFilterItem.Content.ToString();

            if (dialog.ShowDialog() == true)
            {
                // Process item here
                mModel.AddFiles(dialog.FileNames);
                // The list is rebound to the model's items after adding, then the empty-list hint
                // is hidden and the Upload button re-evaluated.
                FilesListView.ItemsSource = mModel.GetUploadingItems();

                if (dialog.FileNames.Count() >= 0)
                {
                    TextBlockNoItems.Visibility = Visibility.Hidden;
                }

                // Update UI Context
                UpdateUploadButton(sender, null);
            }
        }

        /// <summary>
        /// Resets the upload screen to its pre-upload state: drop and browse enabled, Upload shown,
        /// Done hidden, Cancel enabled. Its RoutedEventHandler shape lets it be handed to the OAuth
        /// control and called with nulls from code.
        /// </summary>
        private void GotoUpload(object sender, RoutedEventArgs e)
        {
            FilesListView.AllowDrop = true;
            buttonBrowse.IsEnabled = true;
            buttonUpload.Visibility = Visibility.Visible;
            buttonDone.Visibility = Visibility.Collapsed;
            buttonUploadCancel.IsEnabled = true;
            // Refresh signin state immediately because 'GotoUpload' was triggered by connected event
            mModel.RefreshSignInState();
            // This runs before the list is rebound below, so the rebinding reflects any change it
            // makes to the items.
            mModel.AddFilesClosedForUpload();
            // Navigate back to upload screen
            tabMain.SelectedIndex = (int)UploadingScreen.kUploading;

            NotifyPropertyChanged("Destination");
            FilesListView.ItemsSource = mModel.GetUploadingItems();

            // Sign-in has completed by this point, so the OAuth timer is stopped.
            oAuthCollection.ShutdownOAuthTimer();
            UpdateUploadButton(sender, e);

            UpladteSecurityIcon();
            // The empty-list hint is only hidden here when items exist; nothing here makes it
            // visible again.
            if (mModel.GetUploadingItems().Count() > 0)
            {
                TextBlockNoItems.Visibility = Visibility.Hidden;
            }
        }

        private void OnSignIn(object sender, RoutedEventArgs args)
        {
            // The save checkbox value is cast from bool?, so it has to be checked or unchecked,
            // not indeterminate. After a failed sign-in the window closes once the model counts
            // five or more failures; below that the login screen stays.
            if (mModel.SignIn(txtUsername.Text, txtPassword.Password, (bool)savecredentialscheckbox.IsChecked))
            {
                this.GotoUpload(null, null);
            }
            else
            {
                if (mModel.FailedLogins >= 5) // Too many successive fails
                {
                    Close(); // Exit modal dialog loop
                }
            }
        }

        private void OnChangeDestination(object sender, RoutedEventArgs e)
        {
            // The destination dialog edits the model's folders directly; only when it returns true
            // are the list, the destination text and the Upload button refreshed.
            ChangeFolderDlg folderDlg = new ChangeFolderDlg(mModel);
            folderDlg.HasInteropLayer = false;
            folderDlg.Owner = this;
            if (folderDlg.ShowDialog() == true)
            {
                FilesListView.ItemsSource = mModel.GetUploadingItems();
                NotifyPropertyChanged("Destination");
                UpdateUploadButton(sender, e);
            }
        }

        private void OnUpload(object sender, RoutedEventArgs e)
        {
            // Starts the upload with two callbacks: one for the end of the whole upload, which
            // swaps Upload for Done and disables Cancel, and one for each progress event, which
            // updates the item at the given index.
            mModel.Upload((bool success) => {
                buttonUpload.Visibility = Visibility.Collapsed;
                buttonDone.Visibility = Visibility.Visible;
                buttonUploadCancel.IsEnabled = false;

                NotifyPropertyChanged("IsAbleToUpload");
                
            }, (int index, int mode, double progress) => {
                // The index points into FilesListView.Items, so the list must keep the order the
                // model uploads in.
                var item = (IUploadingItem)FilesListView.Items.GetItemAt(index);
                // Progress
                if (mode == (int)Mode.kUploading)
                {
                    // StatusTabIndex picks the item's status view: 1 while uploading, 2 when done,
                    // 0 after failure or cancellation. Progress arrives as a fraction and is shown
                    // as a percentage, so 0.25 becomes 25.
                    item.StatusTabIndex = 1;
                    item.Progress = progress * 100;
                    item.IsUploading = true;

                    item.NotifyPropertyChanged("Message");
                    item.NotifyPropertyChanged("StatusTabIndex");
                    item.NotifyPropertyChanged("Progress");
                    item.NotifyPropertyChanged("CanToggleUpload");

                }
                else if (mode == (int)Mode.kOpening || mode == (int)Mode.kProcessing)
                {
                    // Opening and processing change only the item's message.
                    item.NotifyPropertyChanged("Message");
                }
                // Done
                else if (mode == (int)Mode.kDone)
                {
                    item.StatusTabIndex = 2;
                    item.IsFinished = true;
                    item.IsUploading = false;
                    item.NotifyPropertyChanged("Message");
                    item.NotifyPropertyChanged("StatusTabIndex");
                    item.NotifyPropertyChanged("CanOpen");
                    item.NotifyPropertyChanged("CanToggleUpload");
                }
                // Error
                else if (mode == (int)Mode.kFailed)
                {
                    // Failure and cancellation both end the item with status 0; only failure also
                    // announces HasError.
                    item.StatusTabIndex = 0;
                    item.IsFinished = true;
                    item.IsUploading = false;

                    item.NotifyPropertyChanged("StatusTabIndex");
                    item.NotifyPropertyChanged("HasError");
                    item.NotifyPropertyChanged("ValidationMessage");
                    item.NotifyPropertyChanged("CanToggleUpload");
                }
                else if (mode == (int)Mode.kCancelled)
                {
                    item.StatusTabIndex = 0;
                    item.IsFinished = true;
                    item.IsUploading = false;

                    item.NotifyPropertyChanged("StatusTabIndex");
                    item.NotifyPropertyChanged("ValidationMessage");
                    item.NotifyPropertyChanged("CanToggleUpload");
                }
            });

            // Mark all items as uploading
            foreach(var uploadItem in FilesListView.Items)
            {
                // Every listed item is marked uploading here, and adding files, starting another
                // upload and switching servers are all disabled.
                var item = uploadItem as IUploadingItem;
                item.IsUploading = true;
                item.NotifyPropertyChanged("CanToggleUpload");

            }
            FilesListView.AllowDrop = false;
            buttonUpload.IsEnabled = false;
            buttonBrowse.IsEnabled = false;
            ServerPicker.IsEnabled = false;

            NotifyPropertyChanged("IsAbleToUpload");
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            // While an upload runs, Cancel asks the model to cancel and disables itself, keeping
            // the window open; otherwise it closes the window.
            if (mModel.IsUploading)
            {
                mModel.Cancel();
                buttonUploadCancel.IsEnabled = false;
            }
            else
                Close();
        }

        private void OnDone(object sender, RoutedEventArgs e)
        {
            // Done opens the selected files in the client before closing.
            mModel.OpenSelectedFilesInClient();
            Close();
        }

        private void OnShowCertificate(object sender, RoutedEventArgs e)
        {
            mModel.ShowCertificate();
        }

        private void UpdateOAuthCollection()
        {
            // External sign-in buttons appear only when the host supports them; otherwise the grid
            // is Hidden, so it keeps its space in the layout.
            if (mModel.SupportExternalSignIn())
            {
                oAuthGrid.Visibility = Visibility.Visible;
                oAuthCollection.LoadOAuthIcons();
            }
            else
            {
                oAuthGrid.Visibility = Visibility.Hidden;
            }
        }

        private void OnCredentialsTextChanged(object sender, RoutedEventArgs e)
        {
            NotifyPropertyChanged("CanSignIn");
        }

        private void FilesListView_Drop(object sender, DragEventArgs e)
        {
            // Only file drops are handled; the dropped paths go through the same add, rebind and
            // button update as browsing.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string [] files = e.Data.GetData(DataFormats.FileDrop) as string[];

                mModel.AddFiles(files);
                FilesListView.ItemsSource = mModel.GetUploadingItems();

                if (files.Count() >= 0)
                {
                    TextBlockNoItems.Visibility = Visibility.Hidden;
                }

                // Update UI Context
                UpdateUploadButton(sender, e);
            }
        }

        private void UpdateUploadButton(object sender, RoutedEventArgs e)
        {
            // Upload is enabled when at least one item has no error and is marked to upload, so an
            // empty list leaves it disabled. The arguments are not used.
            var files = mModel.GetUploadingItems();

            bool shouldEnable = false;
            foreach(var item in files)
            {
                if (!item.HasError && item.ShouldUpload)
                {
                    shouldEnable = true;
                    break;
                }
            }

            buttonUpload.IsEnabled = shouldEnable;

        }

        #region SecurityDialog
        private void UpladteSecurityIcon()
        {
            // Reads the current tab, so callers switch screens before calling it. On the empty and
            // denied screens the icon is hidden whatever the SSL state; elsewhere a verified
            // connection shows a locked icon, an unverified one an unlocked icon, and any other
            // state hides it. A second image is stored in Tag.
            if (tabMain.SelectedIndex == (int)UploadingScreen.kNoneSelected || tabMain.SelectedIndex == (int)UploadingScreen.kDenied)
            {
                ShowSecurityAlertTextAndButton(false);
                return;
            }


            int sslState = mModel.GetSSLState();
            if (sslState == (int)SSLState.kVerifiedSSL)
            {
                ShowSecurityAlertTextAndButton(true);
                SecurityIconButton.Background = new ImageBrush(new BitmapImage(new Uri("pack://application:,,,/WindowsUI;Component/CommonIcons/ssl_lock_circular.png")));
                SecurityIconButton.Tag = new Uri("pack://application:,,,/WindowsUI;Component/CommonIcons/ssl_lock_circular_pressed.png");
            }
            else if (sslState == (int)SSLState.kUnverifiedSSL)
            {
                ShowSecurityAlertTextAndButton(true);
                SecurityIconButton.Background = new ImageBrush(new BitmapImage(new Uri("pack://application:,,,/WindowsUI;Component/CommonIcons/ssl_unlock_circular.png")));
                SecurityIconButton.Tag = new Uri("pack://application:,,,/WindowsUI;Component/CommonIcons/ssl_unlock_circular_pressed.png");
            }
            else
            {
                ShowSecurityAlertTextAndButton(false);
            }
        }

        private void ShowSecurityAlertTextAndButton(bool bShow)
        {
            // Hidden rather than Collapsed, so the icon keeps its space in the layout.
            if (bShow)
            {
                SecurityIconButton.Visibility = Visibility.Visible;
            }
            else
            {
                SecurityIconButton.Visibility = Visibility.Hidden;
            }
        }


        #endregion // SecurityDialog


    } //end of UploadtoServerWindow Class

} //end of WindowsUI.UploadtoServer namespace
