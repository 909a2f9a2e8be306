/*
 * A WPF user control that lists template tiles supplied by the CustomAppsController model, shows
 * details for the selected tile and creates a file from it. On load it sets up notification
 * polling, link targets and a credentials callback. LoadCustomApps runs the controller's
 * Initialize off the UI thread and then fills customAppsCollection one kind at a time; the
 * selection handler relies on that order to work out each tile's index within its kind. A
 * double-click or the create button runs PerformCustomAppAction. That method moves between the
 * local and cloud dialogs, then creates the file on disk or through CreateTemplateOnCloud behind a
 * modal progress window, and raises ProcessedCustomAppEvent when it succeeds.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using Microsoft.Win32;
using WindowsUI.Common;
using System.Threading.Tasks;

namespace WindowsUI
{
    /// <summary>
    /// Interaction logic for TileView.xaml
    /// </summary>
	public partial class TileView : UserControl
    {
        /// <summary>
        /// Stops a second MouseDoubleClick subscription when Loaded fires more than once, which WPF
        /// does each time the control is re-added to a visual tree.
        /// </summary>
        private bool m_bMouseDblClickHandlerRegistered = false;
        /// <summary>
        /// One-shot timer started by each LoadCustomApps call. It shows the indeterminate progress
        /// bar if it fires, then clears itself.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer mStartProgressTimer;

        /// <summary>
        /// Wraps the bubbling ListViewVisibleEvent, which is raised each time the tile list's
        /// IsVisible changes.
        /// </summary>
        public event RoutedEventHandler ProcessedListViewVisible
        {
            add { AddHandler(ListViewVisibleEvent, value); }
            remove { RemoveHandler(ListViewVisibleEvent, value); }
        }

        /// <summary>
        /// Wraps the bubbling ProcessedCustomAppEvent, which is raised after a file has been
        /// created or opened so a host can react, such as by closing.
        /// </summary>
        public event RoutedEventHandler ProcessedCustomApp
        {
            add { AddHandler(TileView.ProcessedCustomAppEvent, value); }
            remove { RemoveHandler(TileView.ProcessedCustomAppEvent, value); }
        }

        /// <summary>
        /// The tile list's ItemsSource. Only LoadCustomApps clears and refills it, and its order of
        /// kinds and indices must match the model's.
        /// </summary>
        public ObservableCollection<CustomAppRepresentation> customAppsCollection { get; set; }

        /// <summary>
        /// Registered as a dependency property so the controller can be set by binding. Because of
        /// that, it may only be read on the UI thread.
        /// </summary>
        public static readonly DependencyProperty CustomAppsControllerProperty =
            DependencyProperty.Register("CustomAppsController", typeof(ICustomAppsManagedModelWrapper), typeof(TileView));

        /// <summary>
        /// Bubbling, so a handler on any ancestor element receives it.
        /// </summary>
        public static readonly RoutedEvent ProcessedCustomAppEvent =
            EventManager.RegisterRoutedEvent("ProcessedCustomAppEvent", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TileView));

        public static readonly RoutedEvent ListViewVisibleEvent =
        EventManager.RegisterRoutedEvent("ListViewVisibleEvent", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TileView));

        /// <summary>
        /// Most handlers read this through GetValue, so it must be set before the control loads;
        /// otherwise UserControlLoaded returns early and does no setup.
        /// </summary>
        public ICustomAppsManagedModelWrapper CustomAppsController
        {
            get { return GetValue(CustomAppsControllerProperty) as ICustomAppsManagedModelWrapper; }
            set { SetValue(CustomAppsControllerProperty, value); }
        }

        // Enum used to access and interpret the result of FileMaker's model dialog.
        private enum DialogResponse : int
        {
            /// <summary>
            /// The codes returned by BrowseForLocalFiles and by the cloud dialog's dialogResponse:
            /// OK ends the choice loop, while Local and Cloud switch to the other dialog.
            /// </summary>
            IDOK = 1,
            IDLocal = 3,
            IDCloud = 4,
        }

        /// <summary>
        /// Number of polling ticks left before the notification timer gives up. It counts down from
        /// 10 and is not reset.
        /// </summary>
        private int timeOut = 10;

        /// <summary>
        /// Wires the load handlers and creates an empty collection. Tiles are only added by
        /// LoadCustomApps, which must be called separately.
        /// </summary>
        public TileView()
		{
            InitializeComponent();
            Loaded += new RoutedEventHandler(UserControlLoaded);
            Unloaded += new RoutedEventHandler(UserControlUnloaded);

            customAppsCollection = new ObservableCollection<CustomAppRepresentation>();
		}

		// We are closing and we don't want dialog box to be shown.
		private void OnParentWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
		{
		}

        /// <summary>
        /// Does nothing unless both the tile list and the controller exist. It starts notification
        /// polling, sets links and the create button, selects the first tile and registers the
        /// reload callback.
        /// </summary>
        private void UserControlLoaded(object sender, RoutedEventArgs e)
		{
			if ((CustomApps == null) || (CustomAppsController == null))
			{
				return;
			}

			// Polls every 300 ms, because the notification may only become available some time
			// after load; InProductTimer_tick stops it.
			timer = new System.Windows.Threading.DispatcherTimer();
			timer.Tick += new EventHandler(InProductTimer_tick);
			timer.Interval = TimeSpan.FromMilliseconds(300);
			timer.Start();

			// Check for InProduct notification
			if (CustomAppsController.GetAvailableInProduct())
			{
				InProductNotification.Visibility = System.Windows.Visibility.Visible;
                InProductNotificationTitleTextBlock.Text = CustomAppsController.GetInProductTitle();
                InProductNotificationContentTextBlock.Text = CustomAppsController.GetInProductContent();
                InProductNotificationLink.Inlines.Clear();
                InProductNotificationLink.Inlines.Add(CustomAppsController.GetInProductButtonLabel());
                InProductNotificationLink.NavigateUri = new System.Uri(CustomAppsController.GetInProductLink());
            }
			else
			{
				InProductNotification.Visibility = System.Windows.Visibility.Collapsed;
			}
			
			// Register double click handler
			if (!m_bMouseDblClickHandlerRegistered && (CustomAppsController != null) && !CustomAppsController.IsCreatingPortal())
			{
				m_bMouseDblClickHandlerRegistered = true;
				// Not subscribed when IsCreatingPortal is true, so in that mode a double-click
				// does nothing, matching the hidden create button.
				CustomApps.MouseDoubleClick += new MouseButtonEventHandler(CustomApps_MouseDoubleClick);
			}

			// Create button visibility
            button.Visibility = ShouldShowCreateTemplateButton;

            // Select the first item.
			if ((CustomApps.SelectedIndex == -1) && (CustomAppsController != null))
			{
				// Only when nothing is selected yet. The selection handler then fills the detail
				// pane for the first tile.
				CustomApps.SelectedIndex = 0;
			}

            // We don't want to call CustomAppsController unless it is ready.
            if ((CustomAppsController.GetVisibleDynamicTemplateKinds() & (int)ModelKind.kNewSolution) != 0)
            {
                // These links are only set when the new-solution kind is visible. Otherwise they
                // keep whatever targets the markup gives them.
                string ourUrlString = CustomAppsController.GetLocalizedUrlString((int)URLStrings.kLearn);
                hyperLinkLearn.NavigateUri = new System.Uri(ourUrlString);

                ourUrlString = CustomAppsController.GetLocalizedUrlString((int)URLStrings.kBelradorConnect);
                hyperLinkBelradorConnect.NavigateUri = new System.Uri(ourUrlString);

                ourUrlString = CustomAppsController.GetLocalizedUrlString((int)URLStrings.kMarketplace);
                hyperLinkBrowseMarketPlace.NavigateUri = new System.Uri(ourUrlString);

                ourUrlString = CustomAppsController.GetLocalizedUrlString((int)URLStrings.kFindAPartner);
                hyperLinkFindAPartner.NavigateUri = new System.Uri(ourUrlString);

                ourUrlString = CustomAppsController.GetLocalizedUrlString((int)URLStrings.kCommunityGoogleGroups);
                hyperLinkFMCommunity.NavigateUri = new System.Uri(ourUrlString);
            }

			// Assumes the control is already inside a Window when it loads; GetWindow returns null
			// otherwise.
			System.Windows.Window parent = Window.GetWindow(this);
			parent.Closing += OnParentWindowClosing;

            // Register for any sign-in/out events so we can update the UI
            CustomAppsController.SetCredentialsChangeCallback(() =>
            {
                // Each sign-in or sign-out rebuilds the whole tile list through the public
                // LoadCustomApps.
                LoadCustomApps();
            });
        }

        /// <summary>
        /// Stops notification polling if it is still running, so ticks do not touch the controls
        /// after the control leaves the tree.
        /// </summary>
        private void UserControlUnloaded( object sender, RoutedEventArgs e )
		{
			if (timer != null && timer.IsEnabled)
			{
				timer.Stop();
				timer = null;
			}
		}  
		
		/// <summary>
		/// Shows the notification and stops once the controller reports one. Otherwise it hides the
		/// notification and counts down; with timeOut at 10 this means at most 11 ticks, about 3.3
		/// seconds, before it stops.
		/// </summary>
		private void InProductTimer_tick(object sender, EventArgs e)
		{
			if (timer != null)
			{
				if (CustomAppsController.GetAvailableInProduct())
				{
					InProductNotification.Visibility = System.Windows.Visibility.Visible;
                    InProductNotificationTitleTextBlock.Text = CustomAppsController.GetInProductTitle();
                    InProductNotificationContentTextBlock.Text = CustomAppsController.GetInProductContent();
                    InProductNotificationLink.Inlines.Clear();
                    InProductNotificationLink.Inlines.Add(CustomAppsController.GetInProductButtonLabel());
                    InProductNotificationLink.NavigateUri = new System.Uri(CustomAppsController.GetInProductLink());
                    timer.Stop();
					timer = null;
				}
				else
				{
					// Reached after ten empty ticks have brought timeOut from 10 to 0.
					if (timeOut == 0)
					{
						timer.Stop();
						timer = null;
					}
					else
					{
						InProductNotification.Visibility = System.Windows.Visibility.Collapsed;
						timeOut--;
					}
				}
			}
		}
		
		/// <summary>
		/// Fills the detail pane for the first selected tile, or switches to the second tab for the
		/// marketplace "new solution" tile. It marks the event handled so it does not bubble
		/// further.
		/// </summary>
		private void CustomApps_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (CustomApps.SelectedItems.Count > 0)
			{
				CustomAppRepresentation customApp = CustomApps.SelectedItems[0] as CustomAppRepresentation;
				if ((customApp.appKind == DynamicTemplateKind.kDynamicTemplateKindNewSolution) && (customApp.actionType == (int)ActionType.kActionTypeOpenMarketPlaceURL))
				{
					// The marketplace tile has no file details, so the second tab is shown in
					// place of the name, description and image.
					appInfoTabControl.SelectedIndex = 1;
				}
				else
				{
					appInfoTabControl.SelectedIndex = 0;
					CustomAppName.Text = customApp.displayName;
					CustomAppDescription.Text = customApp.appDescription;
					if (customApp.previewImageUri != null)
					{
						CustomAppImage.Source = new System.Windows.Media.Imaging.BitmapImage(customApp.previewImageUri);
					}
					// Only basic and add-on templates have a table, layout and script summary. For
					// every other kind the summary panel is collapsed.
					if ((customApp.appKind == DynamicTemplateKind.kDynamicTemplateKindAddOnTemplate) || (customApp.appKind == DynamicTemplateKind.kDynamicTemplateKindBasicTemplate))
					{
						// The model counts each kind from zero, and LoadCustomApps adds a kind's
						// tiles in that order, so the index is the tile's place among its own kind.
						int selectedIndex = customAppsCollection.Where(app => app.appKind == customApp.appKind).ToList().IndexOf(customApp);
						// For example, with a collection of [New0, Basic0, Basic1, AddOn0],
						// selecting Basic1 filters to [Basic0, Basic1] and asks for summary index
						// 1. A result of -1 leaves the panel as it was.
						if (selectedIndex >= 0)
						{
							uint index = Convert.ToUInt32(selectedIndex);
							string tables, layouts, scripts;
							CustomAppsController.CustomAppDescriptionSummary(customApp.appKind, index, out tables, out layouts, out scripts);
							CustomAppInfoStackPanel.Visibility = System.Windows.Visibility.Visible;
							// An empty value or "None" in any letter case hides both the title and
							// the text of that section.
							if (!tables.Equals("") && !tables.Equals("None", StringComparison.InvariantCultureIgnoreCase))
							{
								CustomAppInfoTablesTitle.Visibility = System.Windows.Visibility.Visible;
								CustomAppInfoTablesText.Visibility = System.Windows.Visibility.Visible;
								CustomAppInfoTablesText.Text = tables;
							}
							else
							{
								CustomAppInfoTablesTitle.Visibility = System.Windows.Visibility.Collapsed;
								CustomAppInfoTablesText.Visibility = System.Windows.Visibility.Collapsed;
							}
							if (!layouts.Equals("") && !layouts.Equals("None", StringComparison.InvariantCultureIgnoreCase))
							{
								CustomAppInfoLayoutsTitle.Visibility = System.Windows.Visibility.Visible;
								CustomAppInfoLayoutsText.Visibility = System.Windows.Visibility.Visible;
								CustomAppInfoLayoutsText.Text = layouts;
							}
							else
							{
								CustomAppInfoLayoutsTitle.Visibility = System.Windows.Visibility.Collapsed;
								CustomAppInfoLayoutsText.Visibility = System.Windows.Visibility.Collapsed;
							}
							if (!scripts.Equals("") && !scripts.Equals("None", StringComparison.InvariantCultureIgnoreCase))
							{
								CustomAppInfoScriptsTitle.Visibility = System.Windows.Visibility.Visible;
								CustomAppInfoScriptsText.Visibility = System.Windows.Visibility.Visible;
								CustomAppInfoScriptsText.Text = scripts;
							}
							else
							{
								CustomAppInfoScriptsTitle.Visibility = System.Windows.Visibility.Collapsed;
								CustomAppInfoScriptsText.Visibility = System.Windows.Visibility.Collapsed;
							}
						}
					}
					else
					{
						CustomAppInfoStackPanel.Visibility = System.Windows.Visibility.Collapsed;
					}
					// Each newly shown tile starts at the top of its details.
					CustomAppInfoScrollViewer.ScrollToTop();
				}
			}
            else if(e.RemovedItems.Count > 0){
                // If the last selected tile is deselected, the list selects it again, so a tile
                // stays selected. Setting SelectedItem fires this handler again with that tile.
                this.CustomApps.SelectedItem = e.RemovedItems[0];
            }
			e.Handled = true;
		}
		
		/// <summary>
		/// Returns the local dialog's code as a DialogResponse value and passes the chosen name and
		/// folder back through the ref parameters.
		/// </summary>
		private int GetLocalPath(ref string fileName, ref string savePath, string uuid)
		{
            // This is where we get the local path from FileMaker
            return CustomAppsController.BrowseForLocalFiles(ref fileName, ref savePath, uuid);
        }

		/// <summary>
		/// Shows the cloud save dialog modally over this control's window, then copies the chosen
		/// name, server, organisation and host back. savePath is not changed here.
		/// </summary>
		private int GetCloudPath(ref string orgID, ref string serverID, ref string hostAddress, ref string fileName, ref string savePath, string uuid)
		{
            string invalidCharsError = CustomAppsController.GetInvalidFileNameErrorMessage();
            NewTemplateDialogUI saveAsDialog = new NewTemplateDialogUI(CustomAppsController.GetServerPickerManagedModel(), fileName, CustomAppsController.DoesTemplateExistLocally(uuid), invalidCharsError);
            saveAsDialog.HasInteropLayer = false;
            saveAsDialog.Owner = Window.GetWindow(this);
            saveAsDialog.ShowDialog();
            fileName = saveAsDialog.fileName;
            serverID = saveAsDialog.serverID;
            orgID = saveAsDialog.orgID;
            hostAddress = saveAsDialog.hostAddress;
            // Returning Local instead of OK sends PerformCustomAppAction back to the local dialog.
            return saveAsDialog.dialogResponse;
		}

		// show progress window and open solution when done.
		private async void CreateTemplateOnCloud(CustomAppRepresentation customApp, string orgID, string serverID, string hostAddress, string defaultFileName, CreateNewInCloudProgressDialogUI progress)
		{
			// Written by the background task and read after the await, so it carries the result
			// between the two threads.
			int ret = 0;
			// blocking network call
            var tempController = CustomAppsController;
            // The controller is copied to a local first, because a dependency property cannot be
            // read from a worker thread.
            await Task.Factory.StartNew(() =>
            {
				ret = tempController.CreateSolutionOnCloud(orgID, serverID, hostAddress, defaultFileName, customApp.templateURL, customApp.languageURL);
            });

            await this.Dispatcher.BeginInvoke((System.Delegate)new Action(() =>
            {
				progress.Close();
				// Zero means success, and the file is then opened from the host. The event is
				// raised only if that open also succeeds.
				if (ret == 0)
				{
					if (CustomAppsController.OpenFileOnCloud(hostAddress, defaultFileName))
					{
						RaiseEvent(new RoutedEventArgs(ProcessedCustomAppEvent));
					}
				}
				else
				{
					// Only these two error codes produce a message. Any other nonzero result just
					// closes the progress window.
					if (ret == (int)DBError.kFileFileAlreadyExistsOnCloud)
					{
						string fileAlreadyExistsErrormsg = string.Format(Strings.GetLocalizedFMString(FMStringIDs.kFileFileAlreadyExistsOnCloudStrID), defaultFileName);
						MessageBox.Show(fileAlreadyExistsErrormsg, "FileMaker Pro", MessageBoxButton.OK, MessageBoxImage.Error);
					}
					else if (ret == (int)DBError.kErrCreateCloudDownload)
					{
						string createCloudErrorMsg = string.Format(Strings.GetLocalizedFMString(FMStringIDs.kFileCannotBeCreateOnCloudStrID), defaultFileName);
						MessageBox.Show(createCloudErrorMsg, "FileMaker Pro", MessageBoxButton.OK, MessageBoxImage.Error);
					}
				}
            }), null);
		}
		
		/// <summary>
		/// Acts on the selected tile. Create-new goes straight to CreateTemplate. Copy, update and
		/// other actions ask for a destination, then create locally or in the cloud.
		/// </summary>
		private void PerformCustomAppAction()
		{
            if (CustomAppsController != null)
            {
                CustomAppRepresentation customApp = CustomApps.SelectedItem as CustomAppRepresentation;
                if (customApp != null)
                {
                    if (customApp.actionType == (int)ActionType.kActionTypeCreateNew)
                    {
                        // Create new cloud file from starter solution.
                        if (CustomAppsController.CreateTemplate(customApp.appKind, customApp.actionType, null, null))
                        {
                            // Close on success.
                            RaiseEvent(new RoutedEventArgs(ProcessedCustomAppEvent));
                        }
                    }
                    else if (customApp.actionType == (int)ActionType.kActionTypeOpenMarketPlaceURL)
                    {
                        // Only happens from the +New... choice, so we don't expect this.
                    }
                    else
                    {
                        // Local or Cloud, so we need a file path and start a dialog.
                        string fileName = string.Empty;
                        string orgID = string.Empty;
                        string hostAddress = string.Empty;
                        string serverID = string.Empty;
                        if ((customApp.actionType == (int)ActionType.kActionTypeCreateCopy) || (customApp.actionType == (int)ActionType.kActionTypeUpdateFromTemplate))
                        {
                            fileName = customApp.fileName;
                        }
                        else
                        {
                            fileName = customApp.displayName;
                        }

                        // The extension is added only once, before the dialogs run. The cloud
                        // branch removes it again because that dialog takes a name without it.
                        if (!fileName.EndsWith(".fmp12"))
                        {
                            fileName = fileName + ".fmp12";
                        }
                        string savePath = string.Empty;
                        // Starting with Local makes the local browse dialog the first one shown.
                        int ret = (int)DialogResponse.IDLocal;    // Reasonable default
                        bool bLocal = false;

                        // Keeps switching dialogs while either dialog asks for the other one. OK
                        // leaves with a destination; any other code leaves and nothing is created.
                        while (ret == ((int)DialogResponse.IDCloud) || (ret == ((int)DialogResponse.IDLocal)))
                        {
                            if (ret == ((int)DialogResponse.IDLocal))
                            {
                                // Local path selected
                                ret = GetLocalPath(ref fileName, ref savePath, customApp.uuid);
                                bLocal = true;
                            }
                            else if (ret == ((int)DialogResponse.IDCloud))
                            {
                                // Cloud path selected.
                                int fmpIndex = fileName.IndexOf(".fmp12");
                                // Greater than zero, not zero or more, so a name that is just the
                                // extension is left as it is.
                                if (fmpIndex > 0)
                                {
                                    fileName = fileName.Remove(fmpIndex);
                                }
                                ret = GetCloudPath(ref orgID, ref serverID, ref hostAddress, ref fileName, ref savePath, customApp.uuid);
                                bLocal = false;
                            }
                        }
                        if (ret == ((int)DialogResponse.IDOK))
                        {
                            // Close on success.
                            if (bLocal)
                            {
                                // The source file is the tile's own path and name, while savePath
                                // is the destination the local dialog chose.
                                string fullFileName = customApp.sourcePath + customApp.fileName;

                                if (CustomAppsController.CreateTemplate(customApp.appKind, customApp.actionType, fullFileName, savePath))
                                {
                                    RaiseEvent(new RoutedEventArgs(ProcessedCustomAppEvent));
                                }
                            }
                            else
                            {
                                // cloud path selected.
                                // configure progress window
                                CreateNewInCloudProgressDialogUI progress = new CreateNewInCloudProgressDialogUI();
                                progress.Owner = Window.GetWindow(this);
                                // Must come before ShowDialog, which blocks until
                                // CreateTemplateOnCloud closes the progress window.
                                CreateTemplateOnCloud(customApp, orgID, serverID, hostAddress, fileName, progress);
                                progress.ShowDialog();
                            }
                        }
                    }
                }
            }
		}
        
        private void CustomApps_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                // Acts only when the click landed inside a list item, so double-clicks on empty
                // space or the scroll bar do nothing.
                if ((Helper.FindVisualAncestor<ListViewItem>(e.OriginalSource as UIElement)) != null)
                {
                    PerformCustomAppAction();
                }
            }
        }

		private void CreateTemplate_Click(object sender, RoutedEventArgs e)
		{
            if (CustomAppsController != null)
            {
                PerformCustomAppAction();
            }
        }

		/// <summary>
		/// Appends one tile per model index, 0 to count-1, for one kind. This order is what the
		/// selection handler uses to map a tile back to its index.
		/// </summary>
		private void LoadCustomApps(DynamicTemplateKind kind, ObservableCollection<CustomAppRepresentation> collection)
		{
			if (CustomAppsController != null)
			{
				uint count = CustomAppsController.CountOfCustomApps(kind);
				for (uint index = 0; index < count; index++)
				{
                    // Each row of the custom apps list.
					CustomAppInfo fileInfo;
					CustomAppsController.CustomAppFileInfo(out fileInfo, kind, index);
					Uri thumbnailUri = null;
                    Uri previewImageUri = null;
					// The conditions are checked in order, so a new-solution or basic tile with an
					// empty sourcePath takes this branch. Here the image names are used as whole
					// URIs unless the template exists locally, in which case they are prefixed
					// with sourcePath.
					if (((fileInfo.actionType == 4) || (kind== DynamicTemplateKind.kDynamicTemplateKindStarterSolution)) || (fileInfo.sourcePath == string.Empty))
					{
						// If no template is found locally, we just use the default bundled ones.
						if (!CustomAppsController.DoesTemplateExistLocally(fileInfo.uuid))
						{
							thumbnailUri = new Uri(fileInfo.imageName);
							previewImageUri = new Uri(fileInfo.previewImageName);
						}
						else
						{
							// If a template is found locally, we need to show it's Preview image instead of default bundled Preview image.
							previewImageUri = new Uri(fileInfo.sourcePath + fileInfo.previewImageName);
							thumbnailUri = new Uri(fileInfo.sourcePath + fileInfo.imageName);
						}
					}
					else if (kind == DynamicTemplateKind.kDynamicTemplateKindNewSolution)
					{
                        // New-solution images are resources packed into the assembly. ".png" is
                        // added to the stored names.
                        string thumbnailUriPrefix = "pack://application:,,,/WindowsUI;Component/LaunchCenter/" + fileInfo.imageName;
                        previewImageUri = new Uri(("pack://application:,,,/WindowsUI;Component/LaunchCenter/" + fileInfo.previewImageName + ".png"), UriKind.Absolute);
                        thumbnailUri = new Uri(thumbnailUriPrefix + ".png", UriKind.Absolute);
                    }
					else if ((kind == DynamicTemplateKind.kDynamicTemplateKindBasicTemplate) || (kind == DynamicTemplateKind.kDynamicTemplateKindAddOnTemplate))
					{
						// We always use local in this case.
						previewImageUri = new Uri(fileInfo.sourcePath + fileInfo.previewImageName);
						// The thumbnail is joined with a backslash but the preview is not, so
						// sourcePath must fit both joins. Kinds that match no branch get null
						// images.
						thumbnailUri = new Uri(fileInfo.sourcePath + @"\" + fileInfo.imageName);
					}
					bool isAddAppTile = false;

					if (fileInfo.imageName == "Resources-288")
					{
						isAddAppTile = true;
					}

					collection.Add(new CustomAppRepresentation {IsAddAppTile = isAddAppTile, appKind = kind, largeThumbnailUri = thumbnailUri, previewImageUri = previewImageUri, appDescription = fileInfo.description, fileName = fileInfo.fileName, displayName = fileInfo.displayName, sourcePath = fileInfo.sourcePath, actionType = fileInfo.actionType, uuid = fileInfo.uuid, templateURL = fileInfo.templateURL, languageURL = fileInfo.languageURL });
				}
			}
		}

        /// <summary>
        /// Notification polling timer. It is created in UserControlLoaded and set back to null
        /// whenever polling stops.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer timer;

        /// <summary>
        /// Set only when a load finishes. CloudStateViews uses it to choose between the available
        /// and loading tabs.
        /// </summary>
        bool isCustomAppsFinishedLoading = false;

        /// <summary>
        /// Rebuilds the tiles: it clears the list, runs the controller's Initialize on a worker
        /// thread, then adds the visible kinds on the UI thread. It is called from outside this
        /// code and again after every sign-in or sign-out.
        /// </summary>
        async public void LoadCustomApps()
        {
            // Check to see if it's been 2 seconds since the services request was made, if so start progress timer
            mStartProgressTimer = new System.Windows.Threading.DispatcherTimer();
            mStartProgressTimer.Tick += new EventHandler(StartProgressTimer_tick);
            mStartProgressTimer.Interval = TimeSpan.FromMilliseconds(2000); // wait for 2 seconds
            mStartProgressTimer.Start();

            customAppsCollection.Clear();

            // Read before the await, while still on the UI thread, so the visible kinds reflect
            // the state at the start of the load.
            int visibleKinds = CustomAppsController.GetVisibleDynamicTemplateKinds();

            // bring CustomAppsController to background thread as it may take several seconds.
            var temp = CustomAppsController;
            await Task.Factory.StartNew(() =>
            {
                temp.Initialize();
            });

            // Switch back to UI thread to manipulate the data since it's UI bound.
            await this.Dispatcher.BeginInvoke((Delegate)new Action(() =>
            {
                // Kinds are added in this fixed order, each kind's tiles in the model's index order,
                // which the selection code counts on.
                if ((visibleKinds & (int)ModelKind.kNewSolution) != 0)
                {
                    LoadCustomApps(DynamicTemplateKind.kDynamicTemplateKindNewSolution, customAppsCollection);
                }

                if ((visibleKinds & (int)ModelKind.kBasic) != 0)
                {
                    LoadCustomApps(DynamicTemplateKind.kDynamicTemplateKindBasicTemplate, customAppsCollection);
                }

                if ((visibleKinds & (int)ModelKind.kPresetSolution) != 0)
                {
                    LoadCustomApps(DynamicTemplateKind.kDynamicTemplateKindStarterSolution, customAppsCollection);
                }

                if ((visibleKinds & (int)ModelKind.kAddOnTemplate) != 0)
                {
                    LoadCustomApps(DynamicTemplateKind.kDynamicTemplateKindAddOnTemplate, customAppsCollection);
                }

                CustomApps.ItemsSource = customAppsCollection;

                CollectionView view = (CollectionView)CollectionViewSource.GetDefaultView(CustomApps.ItemsSource);
                PropertyGroupDescription groupDescription = new PropertyGroupDescription("category");
                // The default view belongs to the same collection each time, so without this check
                // every reload would add another grouping level.
                if (view.GroupDescriptions.Count == 0)
                {
                    view.GroupDescriptions.Add(groupDescription);
                }

                // always reset to first tab.
                this.CloudStateViews.SelectedIndex = 0;

                this.isCustomAppsFinishedLoading = true;

            }), null);
        }

        /// <summary>
        /// Fires only if the load has gone on for about two seconds. It then shows the progress bar
        /// and stops, so it runs once.
        /// </summary>
        private void StartProgressTimer_tick(object sender, EventArgs e)
        {
            if (mStartProgressTimer != null)
            {
                IndeterminateProgressBar.Visibility = Visibility.Visible;
                mStartProgressTimer.Stop();
                mStartProgressTimer = null;
            }
        }
        
        private void CustomApps_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(ListViewVisibleEvent));
        }

        /// <summary>
        /// Shows the available tab only when the view becomes visible after a load has finished.
        /// Hiding the view, or showing it too early, selects the loading tab.
        /// </summary>
        private void CloudStateViews_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var visible = CloudStateViews.IsVisible;
            if ((bool)e.NewValue && isCustomAppsFinishedLoading)
            {
                this.CloudStateViews.SelectedIndex = 0; // available
            }
            else
            {
                this.CloudStateViews.SelectedIndex = 1; // loading
            }
        }

        /// <summary>
        /// Collapsed only while the controller reports IsCreatingPortal. With no controller, the
        /// button is shown.
        /// </summary>
        public System.Windows.Visibility ShouldShowCreateTemplateButton
        {
            get
            {
                if ((CustomAppsController != null) && CustomAppsController.IsCreatingPortal())
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Forces the expander open, so clicking it never collapses it.
        /// </summary>
        private void Expander_Clicked(object sender, RoutedEventArgs e)
        {
            (sender as Expander).IsExpanded = true;
        }

        /// <summary>
        /// UseShellExecute hands the URI to the shell, which opens it with the registered handler.
        /// Without it, Process.Start would try to run the URI as a program.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // consuming app should use their default browser rather than our own makeshift web view.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
        }

        private void InProductNotificationCloseBtn_Click(object sender, RoutedEventArgs e)
        {
            // Telling the controller first makes later checks, in the polling tick and the next
            // load, report no notification, so it stays hidden.
            CustomAppsController.SetAvailableInProduct(false);
            InProductNotification.Visibility = System.Windows.Visibility.Collapsed;
        }

    }
}
