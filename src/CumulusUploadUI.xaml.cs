/*
 * Runs a WPF upload dialog on top of an ICommonUploadModel and reports the outcome to an
 * IManagedEventHandler. On load it shows the user name and starts a 250 ms Windows Forms timer.
 * The first tick stops the timer and logs in. On success it loads workgroups and files; on failure
 * it cancels the dialog. Upload_Click starts the upload and restarts the timer, and each later
 * tick re-reads file states, asks the model to continue and moves through DialogStages until the
 * dialog can swap Upload for Done. In high-contrast mode the selected row's text is recoloured to
 * stay readable.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;

namespace WindowsUI
{
	/// <summary>
	/// Interaction logic for CumulusUploadUI.xaml
	/// </summary>
	public partial class CumulusUploadUI : System.Windows.Controls.UserControl
	{
		/// <summary>
		/// Stage of the dialog. Cancel_Click, Upload_Click, LoadFilesIntoList and timer_Tick read
		/// it and move it forward.
		/// </summary>
		private enum DialogStages
		{
			beforeUploadStarted,
			uploadInProgress,
			uploadsFinished,
			cancelled
		};

		/// <summary>
		/// Rows bound to the list through FilesRows. LoadFilesIntoList updates existing items in
		/// place, matched by filename, and appends new ones.
		/// </summary>
		private ObservableCollection<UploadingFileItem> files = new ObservableCollection<UploadingFileItem>() { };
		private ObservableCollection<string> workgroups = new ObservableCollection<string>() { };
		private TextBlock userNameBlock = new TextBlock();
		/// <summary>
		/// A Windows Forms timer raises Tick on the thread that created it, so timer_Tick can touch
		/// WPF controls directly.
		/// </summary>
		private System.Windows.Forms.Timer updateTimer = new System.Windows.Forms.Timer();
		private ICommonUploadModel mModel;
        private IManagedEventHandler mEventHandler;
		private string userName;
        private DialogStages dlgState;
        /// <summary>
        /// Set only once every file reports a terminal state after a cancel. The cancelled stage
        /// alone does not close the dialog.
        /// </summary>
        private bool fullyCancelled;
        private bool isLoggedIn;
        /// <summary>
        /// Index of the row whose text was recoloured for high contrast. -1 means there is no row
        /// to revert.
        /// </summary>
        private int oldFileSelectionIndex;

        public CumulusUploadUI(ICommonUploadModel model, IManagedEventHandler eventHandler)
        {
        	mModel = model;
            mEventHandler = eventHandler;
        	this.InitializeComponent();
        	// All stage and login setup waits for Loaded, because it needs the XAML controls to
        	// exist.
        	this.Loaded += new System.Windows.RoutedEventHandler(this.Dialog_Loaded);
        	isLoggedIn = false;
        }

        private void Dialog_Loaded(object sender, RoutedEventArgs e)
        {
        	dlgState = DialogStages.beforeUploadStarted;
        	fullyCancelled = false;
            oldFileSelectionIndex = -1;
            // The user name is shown in a TextBlock placed inside the label, so long names are
            // trimmed with an ellipsis.
            mModel.GetUser(out userName);
            userNameBlock.Text = userName;
            userNameBlock.TextTrimming = TextTrimming.CharacterEllipsis;
            userIDLabel.Content = userNameBlock;

            // Login only starts the timer; the actual model login happens on the first tick. The
            // list loaded here therefore comes before login.
            Login();
            LoadFilesIntoList();
            UpdateUploadBtnState();

            UploadButton.Focus();
        }

       	private void Login()
        {
        	// Once logged in, the timer is left alone here.
        	if (!isLoggedIn)
        	{
	            updateTimer.Interval = 250;
	            updateTimer.Tick += new System.EventHandler(this.timer_Tick);
	            updateTimer.Start();
	        }
        }

        private void LoadWorkgroups()
        {
        	// Both the combo items and the workgroups collection are cleared first, so repeated
        	// loads do not duplicate entries.
        	workgroupCombo.Items.Clear();
        	workgroups.Clear();
        	string[] tmpWorkgroups;
        	mModel.GetWorkgroupNames(out tmpWorkgroups);
            for (int i = 0; i < tmpWorkgroups.Length; i++)
            {
                workgroups.Add(tmpWorkgroups[i]);
                workgroupCombo.Items.Add(tmpWorkgroups[i]);
            }

            // Selects the first workgroup name returned by the model.
            workgroupCombo.SelectedIndex = 0;
       	}

        // Called repeatedly while uploads are in progress to update the file list display.
        private void LoadFilesIntoList()
        {
        	string[] filenames;
        	string[] paths;
        	bool[] filesIncluded;
            int[] fileSizes;
        	bool[] openAfterHostedUpload;
        	int[] uploadingState;
            int[] errorState;
        	bool[] uploadEncrypted;
        	string[] uploadStatus;
        	bool[] uploadProgressIndeterminate;
        	bool[] uploadFileOpenable;
        	bool[] canOpenEncryptedFiles;

        	// All out arrays are parallel and indexed by file position. Each is read at index i
        	// for every i below filenames.Length.
        	mModel.GetListOfFilesAndStates(out filenames, out paths,
        								out filesIncluded, out fileSizes,
            							out openAfterHostedUpload, 
            							out uploadingState, out errorState,
            							out uploadEncrypted, out uploadStatus, 
            							out uploadProgressIndeterminate, out uploadFileOpenable,
            							out canOpenEncryptedFiles);

        	bool anyStillUploading = false;
        	bool allFinished = true;
            // Each model entry is matched to an existing row by filename. A match copies the fresh
            // state onto the old object, so the bound row keeps its identity; otherwise the entry
            // is appended.
            for (int i = 0; i < filenames.Length; i++)
            {
            	int j;
            	bool existsAlready = false;
            	for (j = 0; j < files.Count; j++)
            	{
            		UploadingFileItem ufi = files[j];
            		if (ufi.Filename == filenames[i])
            		{
            			existsAlready = true;
            			break;
            		}
            	}

            	// Built for every entry, even when it is not added. It turns the raw model values
            	// into the item properties that are copied below.
            	UploadingFileItem newFile = new UploadingFileItem(i, mModel, filenames[i], paths[i],
            								filesIncluded[i], fileSizes[i], openAfterHostedUpload[i],
            								uploadingState[i], errorState[i], uploadEncrypted[i], 
            								uploadStatus[i], uploadProgressIndeterminate[i], uploadFileOpenable[i],
            								canOpenEncryptedFiles[i]);
            	
	            if (existsAlready)
	            {
	            	files[j].StatusStr = newFile.StatusStr;
	            	files[j].Included = newFile.Included;
	            	files[j].UploadState = newFile.UploadState;
	            	files[j].OpenHosted = newFile.OpenHosted;
	            	files[j].Progress = newFile.Progress;
	            	files[j].ErrorState = newFile.ErrorState;
	            	files[j].Encrypted = newFile.Encrypted;
	            	files[j].UploadStatusStr = newFile.UploadStatusStr;
	            	files[j].IsProgressIndeterminate = newFile.IsProgressIndeterminate;
	            	files[j].IsFileOpenable = newFile.IsFileOpenable;
	            	files[j].CanOpenEncryptedFiles = newFile.CanOpenEncryptedFiles;
	            }
	            else
	            {
            		files.Add(newFile);
				}
            	// True if at least one file still reports Uploading. After an upload starts, this
            	// decides when the stage moves to uploadsFinished.
            	anyStillUploading |= newFile.Uploading;
            	
            	// Allow for initial zero-length array, which happens in API, to not proceed
            	// with updates -- end result being for zero-length array case (no files are ready for upload),
            	// is that user can cancel and stop while file list displayed (so as to allow them
            	// to select new files when list via API call is empty).
            	allFinished = allFinished && (newFile.Finished || newFile.Cancelled || newFile.NotAllowed || newFile.NotUploaded);
            }

            // Wait until we have transitioned from a state of uploading to finished, before reporting all finished success.
            if (allFinished && dlgState == DialogStages.cancelled)
            {
            	// Example: three files are cancelled, but one still uploads on this tick.
            	// allFinished is false, so closing waits for a later tick where all three are
            	// terminal.
            	fullyCancelled = true;
            }
            // This moves to uploadsFinished only from uploadInProgress. Before an upload or after
            // a cancel, an idle list does not change the stage.
            if (!anyStillUploading && dlgState == DialogStages.uploadInProgress)
            {
            	dlgState = DialogStages.uploadsFinished;
            }
        }
 
        /// <summary>
        /// Called once the dialog may close. It leaves Done as the only way out.
        /// </summary>
        private void UpdateButtons()
        {
        	// Focus is captured before Upload is hidden, and passed to Done only if Upload had it.
        	bool focusDone = UploadButton.IsFocused;
        	
        	UploadButton.Visibility = Visibility.Hidden;
        	DoneButton.Visibility = Visibility.Visible;
        	CancelButton.IsEnabled = false;
        	
        	if (focusDone)
        	{
        		DoneButton.Focus();
        	}
        }

        public ObservableCollection<UploadingFileItem> FilesRows
        {
            get { return files; }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
        	// During an upload, Cancel only asks the model to stop, and the dialog stays open
        	// until timer_Tick sees fullyCancelled. In any other stage it stops polling and hands
        	// the cancel to the event handler.
        	if (dlgState == DialogStages.uploadInProgress)
        	{
        		mModel.CancelCurrentUploads();
                dlgState = DialogStages.cancelled;
            }
            else
            {
                updateTimer.Stop();
                mEventHandler.OnCancel();
            }
        }
        
        /// <summary>
        /// Lets the host stop polling from outside the control.
        /// </summary>
        public void CancelTimerInterface()
        {
        	updateTimer.Stop();
        }

        private void Upload_Click(object sender, RoutedEventArgs e)
        {
        	// ConfirmUpload is evaluated only after login, because && short-circuits. The upload
        	// starts only from beforeUploadStarted, so a second click does nothing.
        	if (isLoggedIn && mModel.ConfirmUpload() && dlgState == DialogStages.beforeUploadStarted)
        	{
        		dlgState = DialogStages.uploadInProgress;
            	// Browse and the workgroup combo are locked while uploading, so neither the file
            	// set nor the workgroup can change under the model.
            	UploadButton.IsEnabled = false;
            	Browse.IsEnabled = false;
				workgroupCombo.IsEnabled = false;
				
				// Start upload through model here
        		mModel.StartUpload();
        		
        		// Restarts the timer, which the first tick stopped during login. From here it
        		// drives the upload.
        		updateTimer.Start();
        	}
        }

        private void Done_Click(object sender, RoutedEventArgs e)
        {
            mEventHandler.OnOK();
        }

		#region workgroup UI methods
        private void WorkgroupPopup_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Select workgroup in plugin
            mModel.UpdateSelectedWorkgroup(workgroupCombo.SelectedIndex);
            // The model refreshes its error state for the new workgroup before the list is
            // re-read, so the rows show the new state.
            mModel.UpdateOverrideErrorState();

			// Repopulate file list based on new workgroup status
			LoadFilesIntoList();
            UpdateUploadBtnState();
        }

        #endregion

        #region file UI methods
        private void Browse_Click(object sender, RoutedEventArgs e)
        {
            // Create OpenFileDialog 
            OpenFileDialog fileDialog = new OpenFileDialog();

            // Allow multiple selection and set filter for file extension 
            fileDialog.Multiselect = true;
            // The filter string comes from the content of a XAML element rather than from code.
            fileDialog.Filter = OBRINOFilesFilterItem.Content.ToString();

            // Display OpenFileDialog by calling ShowDialog method 
            bool? result = fileDialog.ShowDialog();

            // Add the selected files to the uploads 
            if (result == true)
            {
                // Every selected path goes to the model one at a time. The rows come from
                // re-reading the model, not from the dialog result.
                for (int i = 0; i < fileDialog.FileNames.Length; i++)
                {
	            	mModel.AddFileToUploads(fileDialog.FileNames[i]);
            	}
            	
            	LoadFilesIntoList();
        		UpdateUploadBtnState();
            }
            
            UploadButton.Focus();
        }

        #endregion

       private void timer_Tick(object myObject, EventArgs myEventArgs)
        {
        	if (!isLoggedIn)
        	{
        		// Stopped before Login so no tick runs while login is in progress. After a
        		// successful login it stays stopped until Upload_Click restarts it.
        		updateTimer.Stop();
        		isLoggedIn = mModel.Login(false);

                if (!isLoggedIn)
                {
                    mEventHandler.OnCancel();
                }
                else
                {
                    LoadWorkgroups();
                    LoadFilesIntoList();
                    UpdateUploadBtnState();
                    // Focus goes to Upload when there is something to upload, and otherwise to the
                    // list so the user can choose files.
                    if (UploadButton.IsEnabled)
                    {
                        UploadButton.Focus();
                    }
                    else
                    {
                        filesList.Focus();
                    }
                }
        	}
        	else
        	{
        		// Continue with uploads only after login is done
        		bool autoClose = false;

	            // Refreshing first lets LoadFilesIntoList move the stage, using the file states,
	            // before it is checked below.
	            LoadFilesIntoList();
	            bool moreToUpload = mModel.ContinueUpload();

		        // Cancel is enabled only while the model reports an upload that can still be
		        // cancelled.
		        CancelButton.IsEnabled = mModel.HasCancellableUploadInProgress();

	            // Check if all complete/cancelled
	            if (dlgState == DialogStages.uploadsFinished)
	            {
	            	// Uploads can finish in the list while the model still has work queued. In
	            	// that case the stage drops back to uploadInProgress so polling continues.
	            	if (!moreToUpload)
	            	{
	            		autoClose = true;
	            	}
	            	else
	            	{
	            		// Any remaining uploads are not in UI completed info, so continue with uploads state.
	            		dlgState = DialogStages.uploadInProgress;
	            	}
	            }
	            else if (dlgState == DialogStages.cancelled)
	            {
	            	// Check for complete set of cancels (and not just one in temporary set cancelled state)
	            	if (fullyCancelled)
	            	{
	            		autoClose = true;
	            	}
	            }

	            if (autoClose)
	            {
		        	// The timer is stopped before the buttons change, so no further tick acts on
		        	// the closing state.
		        	updateTimer.Stop();
		        	UpdateButtons();

		        	// Refresh one more time, to allow information to update once buttons have changed.
		        	LoadFilesIntoList();
				}
			}
        }

        /// <summary>
        /// An empty list, or one with no included item, disables Upload.
        /// </summary>
        private void UpdateUploadBtnState()
        {
        	// Enable upload button when at least one item is selected for upload
        	bool foundIncludedFile = false;
        	foreach (UploadingFileItem ufi in files)
        	{
        		foundIncludedFile = foundIncludedFile | ufi.included;
        	}
        	
        	// Once UpdateButtons hides Upload, its enabled state is left alone.
        	if (UploadButton.IsVisible)
        	{
				UploadButton.IsEnabled = foundIncludedFile;	        		
        	}
        }

        private void fileCheckChanged(object sender, RoutedEventArgs e)
        {
        	// The button is updated from the current rows before the re-read. The re-read then
        	// shows any error the model attached to the changed selection.
        	UpdateUploadBtnState();
    		
    		// Repopulate list to ensure that errors at time of selection are updated on screen.
    		LoadFilesIntoList();
        }

        private void FileList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int newFileSelectionIndex = filesList.SelectedIndex;

            // The previously recoloured row is reverted in any mode, so leaving high contrast
            // still restores its text.
            if (oldFileSelectionIndex >= 0)
            {
                Object oldObject = filesList.Items.GetItemAt(oldFileSelectionIndex);
                if (oldObject != null)
                {
                    UpdateColorsForItem(oldObject, true);
                }
            }

            // Only high contrast recolours the new selection and remembers its index. In normal
            // mode nothing is tracked.
            if (SystemParameters.HighContrast)
            {
                oldFileSelectionIndex = newFileSelectionIndex;
                // Get selected row 
                Object selectedItem = filesList.SelectedItem;
                if (selectedItem != null)
                {

                    UpdateColorsForItem(selectedItem, false);
                }
            }
            else
            {
                oldFileSelectionIndex = -1;
            }
        }

        private void UpdateColorsForItem(Object obj, bool revert)
        {
            // gets the list view item
            ListViewItem row = (ListViewItem)filesList.ItemContainerGenerator.ContainerFromItem(obj);
            if (row == null)
                return;
            // These names are looked up inside the row's visual tree. Any that the template lacks
            // come back null and are left unchanged.
            CheckBox filenameCheckBox = FindByName("uploadCheck", row) as CheckBox;
            Label preUploadStatus = FindByName("preUploadStatus", row) as Label;
            Label postUploadStatus = FindByName("postUploadStatus", row) as Label;
            CheckBox openHostedCheck = FindByName("openHostedCheck", row) as CheckBox;
            Label cancelStatus = FindByName("cancelStatus", row) as Label;

            if (filenameCheckBox != null)
                ChangeTextColor(filenameCheckBox, revert);
            if (openHostedCheck != null)
                ChangeTextColor(openHostedCheck, revert);
            if (preUploadStatus != null)
                ChangeTextColor(preUploadStatus, revert);
            if (postUploadStatus != null)
                ChangeTextColor(postUploadStatus, revert);
            if (cancelStatus != null)
                ChangeTextColor(cancelStatus, revert);
        }

        private void ChangeTextColor(ContentControl ctl, bool revert)
        {
            System.Windows.Media.Color newColor = new Color();
            // Reverting restores the system window text colour, not the control's earlier brush.
            if (revert)
                newColor = SystemColors.WindowTextColor;
            else
            {
                // Inverts the highlight colour per channel in scRGB and keeps its alpha. Example:
                // a highlight of (0.0, 0.2, 0.8) gives text of (1.0, 0.8, 0.2).
                newColor.ScR = 1 - SystemColors.HighlightColor.ScR;
                newColor.ScG = 1 - SystemColors.HighlightColor.ScG;
                newColor.ScB = 1 - SystemColors.HighlightColor.ScB;
                newColor.ScA = SystemColors.HighlightColor.ScA;
            }

            SolidColorBrush newBrush = new SolidColorBrush(newColor);
            ctl.Foreground = newBrush;
        }

        /// <summary>
        /// Depth-first search of the visual tree using an explicit stack. It returns the first
        /// element whose Name matches, which can be root itself, or null.
        /// </summary>
        private FrameworkElement FindByName(string name, FrameworkElement root)
        {
            Stack<FrameworkElement> tree = new Stack<FrameworkElement>();
            tree.Push(root);

            while (tree.Count > 0)
            {
                FrameworkElement current = tree.Pop();
                if (current.Name == name)
                    return current;

                int count = VisualTreeHelper.GetChildrenCount(current);
                for (int i = 0; i < count; ++i)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(current, i);
                    // Children that are not FrameworkElement are skipped, and so are their
                    // descendants.
                    if (child is FrameworkElement)
                        tree.Push((FrameworkElement)child);
                }
            }

            return null;
        }
    }
}
