/*
 * Edits per-file sharing settings for a list of files supplied by the model. The list is filled in
 * model order, so a row's position from IndexOf is the file index passed to every model getter and
 * setter. Each selection change refreshes the radio group, the hidden checkbox and both labels
 * from the model. Each radio or checkbox click writes straight to the model for the selected rows.
 * OK calls commitChanges and Cancel calls abortChanges, each then closing the window.
 */
namespace WindowsUI
{
    public partial class FMBrowserSettingsUI : FMWindow
    {
        IFMBrowserSettingsManagedModel mModel;

        /// <summary>
        /// Sharing-state codes as returned by getSharingState and passed to setSharingState; -1
        /// below means no selection.
        /// </summary>
        public const int SharingState_AllUsers = 0;
        public const int SharingState_NoUsers = 1;
        public const int SharingState_SpecifyUsers = 2;

        private const int ID_FM_BROWSER_SETTINGS = 0xC08D; // 49293 decimal

        public FMBrowserSettingsUI(IFMBrowserSettingsManagedModel model) :
            base(ID_FM_BROWSER_SETTINGS, true, true, false, null)
        {
            InitializeComponent();
            this.mModel = model;
        }

        void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            FillListBox();
            // FillListBox selects the first row when there are files, which raises
            // SelectionChanged and refreshes the panel. An empty list changes no selection, so the
            // panel is set up here directly.
            if (listFiles.SelectedIndex == -1)
            {
                setupFileInfo();
            }
            System.Windows.Input.Keyboard.Focus(listFiles);
        }

        void FillListBox()
        {
            listFiles.Items.Clear();

            int i;

            // numberOfFiles is re-read on each pass, and afterwards i equals the number of rows
            // added, so the check below means at least one file.
            for (i = 0; i < mModel.numberOfFiles(); i++)
            {
                string filename = mModel.getFileName(i);
                System.Windows.Controls.ListViewItem item = new System.Windows.Controls.ListViewItem();
                item.Content = filename;
                listFiles.Items.Add(item);
            }

            if (i > 0)
            {
                listFiles.SelectedIndex = 0;
            }

        }

        protected void OnOK(object sender, System.Windows.RoutedEventArgs e)
        { 
            this.mModel.commitChanges();

            this.Close();
        }
        protected void OnCancel(object sender, System.Windows.RoutedEventArgs e)
        {
            this.mModel.abortChanges();
            this.Close();
        }

        private void listFiles_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            setupFileInfo();
        }

        private void setupFileInfo()
        {
            setRadioGroupState();
            setCheckboxState();
            setAccessString();
            setFileName();
        }

        /// <summary>
        /// Derives one state for the whole selection: the first row's state is kept unless another
        /// row differs, which makes the result SpecifyUsers. For example, rows with AllUsers (0)
        /// and NoUsers (1) give 2, so the specify radio is checked but disabled because two rows
        /// are selected. With no selection the state stays -1, and every radio is unchecked and
        /// disabled.
        /// </summary>
        private void setRadioGroupState()
        {
            int state = -1;

            bool editable = false;

            System.Collections.IList sitem = listFiles.SelectedItems;

            if (sitem.Count > 0)
            {
                editable = true;
                foreach (System.Windows.Controls.ListViewItem item in sitem)
                {
                    int index = listFiles.Items.IndexOf(item);
                    int state2 = mModel.getSharingState(index);
                    if (state == -1)
                    {
                        state = state2;
                    }
                    else if (state2 != state)
                    {
                        state = FMBrowserSettingsUI.SharingState_SpecifyUsers;
                    }
                    // The controls are editable only if every selected row is editable.
                    editable = editable && mModel.getIsEditable(index);
                }
            }

            this.allUsersRadio.IsChecked = state == FMBrowserSettingsUI.SharingState_AllUsers;
            this.specifyUsersRadio.IsChecked = state == FMBrowserSettingsUI.SharingState_SpecifyUsers;
            this.noUsersRadio.IsChecked = state == FMBrowserSettingsUI.SharingState_NoUsers;

            this.allUsersRadio.IsEnabled = editable;
            // The specify radio and its button need exactly one selected row.
            this.specifyUsersRadio.IsEnabled = editable && (sitem.Count == 1);
            this.specifyButton.IsEnabled = editable && (state == FMBrowserSettingsUI.SharingState_SpecifyUsers) && (sitem.Count == 1);
            this.noUsersRadio.IsEnabled = editable;
            this.dontDisplayCheckbox.IsEnabled = editable;
        }

        private void setCheckboxState()
        {
            // With no selection the checkbox keeps its previous value.
            if (listFiles.SelectedItems.Count == 1)
            {
                this.dontDisplayCheckbox.IsChecked = 
                    this.mModel.getFileHidden(listFiles.SelectedIndex);
            }
            else if (listFiles.SelectedItems.Count > 1)
            {
                // For several rows the box is checked only when all of them are hidden, so one
                // visible row unchecks it.
                bool all_hidden = true;
                foreach (System.Windows.Controls.ListViewItem item in this.listFiles.SelectedItems)
                {
                    int index = this.listFiles.Items.IndexOf(item);
                    if (!this.mModel.getFileHidden(index) && all_hidden) { all_hidden = false; }
                }
                this.dontDisplayCheckbox.IsChecked = all_hidden;
            }
        }

        private void setFileName()
        {
            string str;
            // One row shows its file name, several rows show the model's selection text, and none
            // shows the model's unknown text.
            if (this.listFiles.SelectedItems.Count == 1)
            {
                str = mModel.getFileName(this.listFiles.SelectedIndex);
            }
            else if (this.listFiles.SelectedItems.Count > 1)
            {
                str = mModel.getSelectedString();
            }
            else 
            {
                str = mModel.getUnknownString();
            }

            // Underscores are doubled so the label shows them literally instead of as access-key
            // markers.
            str = str.Replace("_", "__");
            this.fileLabel.Content = str;
        }
        private void setAccessString()
        {
            // The access text is shown only for a single selected row and is blanked otherwise.
            string str = "";
            if (this.listFiles.SelectedItems.Count == 1)
            {
                str = mModel.getAccessString(this.listFiles.SelectedIndex);
            }
            this.accessLabel.Content = str;
        }

        private void specifyButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.mModel.showSpecifyPrivilegesDialog(this.listFiles.SelectedIndex);
        }



        private void setAllSelectedFilesToSharingState(int sharingState)
        {
            foreach (System.Windows.Controls.ListViewItem item in this.listFiles.SelectedItems)
            {
                int simage = this.listFiles.Items.IndexOf(item);
                this.mModel.setSharingState(simage, sharingState);
            }
        }


        private void allUsersRadio_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.listFiles.SelectedItems.Count > 0)
            {
                setAllSelectedFilesToSharingState(SharingState_AllUsers);
                // The specify button applies only in the SpecifyUsers state, so it is turned off
                // once another state is set.
                this.specifyButton.IsEnabled = false;
            }
        }

        private void specifyUsersRadio_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.specifyButton.IsEnabled = true;
            // The dialog runs for the first selected row. A result of 1 stores SpecifyUsers, and
            // any other result reloads the panel from the model so the radios return to the file's
            // previous state.
            if (mModel.showSpecifyPrivilegesDialog(this.listFiles.SelectedIndex) == 1)
            {
                mModel.setSharingState(this.listFiles.SelectedIndex, SharingState_SpecifyUsers);
            }
            else
            {
                setupFileInfo();
            }
        }

        private void noUsersRadio_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.listFiles.SelectedItems.Count > 0)
            {
                setAllSelectedFilesToSharingState(SharingState_NoUsers);
                this.specifyButton.IsEnabled = false;
            }
        }

        private void dontDisplayCheckbox_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Every selected file is changed, as the box shows the whole selection.
            foreach (System.Windows.Controls.ListViewItem item in this.listFiles.SelectedItems)
            {
                this.mModel.setFileHidden(this.listFiles.Items.IndexOf(item), this.dontDisplayCheckbox.IsChecked.Value);
            }
        }
    }
}
