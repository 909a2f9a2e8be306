/*
 * Lets the user pick an upload destination folder on the current host from a tree, create
 * subfolders under it and rename pending folders in place, then commits or discards those local
 * folder edits through the uploading model. Tree selection sets the shared selected folder that
 * the subfolder command, the rename handlers and OK all act on. A rename swaps a row's label for
 * its sibling edit box on double-click and is validated when that box loses focus. OK moves focus
 * first so an open edit is finished before the model pushes the local folders and, on success,
 * changes the target; Cancel reverts the local folder edits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Input;

namespace WindowsUI.UploadtoServer
{
    /// <summary>
    /// Interaction logic for ChangeFolderDlg.xaml
    /// </summary>
    public partial class ChangeFolderDlg : FMWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// This is read from the model on each binding request, so it shows whatever host is
        /// current when read; no change notification is raised for it in this dialog.
        /// </summary>
        public string HostAddress
        {
            get { return mModel.GetCurrentHost(); }
        }

#region Properties

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when a handler is attached; bindings to computed properties
        /// such as AllowCreateSubfolder refresh only through this call.
        /// </summary>
        private void NotifyPropertyChanged(String propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        public bool AllowCreateSubfolder
        {
            get
            {
                // False until a tree item is selected, after which the model decides per folder;
                // the value is computed on each read, so TreeViewSelectionChanged has to announce
                // it for bound controls to update.
                return (mSelectedFoder != null) && mModel.SupportSubfolder(mSelectedFoder);
            }
        }

        #endregion // Properties

#region Implementation

        private IUploadingModel mModel;

        private const int IDD_UPLOAD_CHANGE_TARGET = 8635;

        private TextBox mCurrentEditBox;
        /// <summary>
        /// Once Cancel sets this, it stays true for the rest of the dialog's life, so any later
        /// lost-focus event reverts the name instead of renaming.
        /// </summary>
        private bool mIsClosing; // Flag to prevent the current edit box from losing
                                 // focus before OnCancel or OnOK can be called.

        private IHostFolder mSelectedFoder;
        /// <summary>
        /// TextBox_LostFocus sets this when an edited name is rejected or the dialog is closing;
        /// OK_Click clears it, forces that lost focus, then reads it to decide whether to stay
        /// open.
        /// </summary>
        bool mFailedFolderName;


        /// <summary>
        /// The tree is filled after InitializeComponent so that folderTreeView exists, and
        /// DataContext is the dialog itself so bindings resolve against its own properties.
        /// </summary>
        public ChangeFolderDlg(IUploadingModel model) : base(IDD_UPLOAD_CHANGE_TARGET)
        {
            mModel = model;

            mIsClosing = false;

            InitializeComponent();
            DataContext = this;

            folderTreeView.ItemsSource = mModel.GetTopFolders();

        }

        #region Event Handlers

        private void Dialog_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // The flag is set before focus moves, so the lost-focus handler of an open edit box
            // reverts the name rather than renaming it; the local folder changes are then
            // discarded.
            mIsClosing = true;
            (sender as Button).Focus();
            mModel.RevertLocalFolders();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {            
            mFailedFolderName = false;
            // Moving the focus to okButton makes an open edit box lose focus,
            // which triggers TextBox_LostFocus and may flag an invalid name
            okButton.Focus();
            // A rejected name keeps the dialog open with the name reverted so the user can retry,
            // and nothing is pushed to the model.
            if (mFailedFolderName) return;
            else
            {
                // If pushing the local folders fails, they are reverted and the destination is
                // left unchanged, yet the dialog still closes with DialogResult true.
                if (mModel.PushLocalFolders())
                {
                    // Update the upload destination
                    if (mSelectedFoder != null)
                         mModel.ChangeTarget(mSelectedFoder);
                }
                else
                {
                    mModel.RevertLocalFolders();
                }


            DialogResult = true;
            Close();
            }
        }

#endregion // Event Handlers


        private bool SetDestinationForTreeControl(FolderTreeViewModel Tree, string dest)
        {
            return true;
        }

        private void TreeViewSelectionChanged(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Swaps a row's label for its edit box, seeds the box with the label text and selects all
        /// of it so typing replaces the whole name; does nothing if either control is missing. The
        /// ref parameters are only read here.
        /// </summary>
        private void MakeEditable(ref TextBlock _label, ref TextBox _edit)
        {
            if (_label == null || _edit == null)
            {
                return;
            }

            _label.Visibility = Visibility.Collapsed;
            _edit.Visibility = Visibility.Visible;
            _edit.Text = _label.Text;
            _edit.Focusable = true;

            _edit.Focus();
            _edit.SelectAll();
        }

        private void TreeViewSelectedItemChanged(object sender, RoutedEventArgs e)
        {
        }

        private void NewFolder_Click(object sender, RoutedEventArgs e)
        {
            if (mSelectedFoder == null)
                return;

            // The model creates the subfolder under the selected one; selecting it below makes
            // TreeViewSelectionChanged store it as the new mSelectedFoder.
            var newFolder = mModel.CreateSubfolder(mSelectedFoder);

            // ContainerFromItem only finds top-level items; a nested folder is expanded through
            // the IsExpanded that its row binds.
            var item = (TreeViewItem)folderTreeView.ItemContainerGenerator.ContainerFromItem(mSelectedFoder);

            // Show the new entry
            mSelectedFoder.IsExpanded = true;
            // The parent is deselected before the child is selected, so the selection moves to the
            // new folder rather than staying on the parent.
            mSelectedFoder.IsSelected = false;
            if (item != null)
                item.IsExpanded = true;
            newFolder.IsSelected = true;

            // Adjust the focus
            folderTreeView.Focus();
        }

#region Edit Folder Name
        /// <summary>
        /// A double-click on a row's label starts an in-place rename, but only for a selected
        /// folder marked Pending; other clicks pass through to the tree. The edit box is taken as
        /// the second child of the label's parent Grid, so the row template must keep that layout,
        /// and marking the event handled keeps the tree from acting on the double-click.
        /// </summary>
        private void TreeItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (mSelectedFoder != null
                && e.ClickCount == 2
                && mSelectedFoder.Pending)
            {
                var textblock = sender as TextBlock;
                var grid = textblock.Parent as Grid;
                TextBox textbox = grid.Children[1] as TextBox;
                MakeEditable(ref textblock, ref textbox);
                mCurrentEditBox = textbox;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Ends an in-place rename: the name is applied only when the dialog is not closing and the
        /// model accepts it for the selected folder; otherwise the folder's name is reverted and
        /// the failure flag set for OK_Click. Either way the row flips back to its label, found as
        /// the first child of the same Grid.
        /// </summary>
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            var textbox = sender as TextBox;
            string text = textbox.Text;

            if (mIsClosing == false
                && mModel.ValidateFolderName(mSelectedFoder, text))
            {
                mSelectedFoder.Rename(text);
                mFailedFolderName = false;
            }
            else
            {
                mFailedFolderName = true;
                mSelectedFoder.RevertName();
            }

            var grid = textbox.Parent as Grid;
            var textblock = grid.Children[0] as TextBlock;
            textblock.Visibility = Visibility.Visible;
            textbox.Visibility = Visibility.Collapsed;
            mCurrentEditBox = null;
            e.Handled = true;
        }
        #endregion

        private void TreeViewSelectionChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Anything that is not an IHostFolder gives null here, which disables subfolder
            // creation and makes NewFolder_Click do nothing.
            mSelectedFoder = e.NewValue as IHostFolder;
            NotifyPropertyChanged("AllowCreateSubfolder");
            // ContainerFromItem finds only top-level rows, so only those are scrolled into view.
            TreeViewItem selectedItem = folderTreeView.ItemContainerGenerator.ContainerFromItem(mSelectedFoder) as TreeViewItem;

            // If anything is selected then make sure we scroll it into view.
            if(selectedItem != null)
            {
                selectedItem.BringIntoView();
            }
        }

        #endregion // Implementation

    }

    /// <summary>
    /// Plain tree node holding a name, an upload flag and a destination path; its child list is
    /// created with each instance and can be changed through the IList it exposes.
    /// </summary>
    public class Folder
    {
        public IList<Folder> Children { get { return _children; } }
        public string Name { get; set; }

        public bool Writable { get; set; } // Whether or not files can be uploaded to this folder

        public string FullDestinationName { get; set; } // Network path

        List<Folder> _children = new List<Folder>();
    }
}
