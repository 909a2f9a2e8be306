/*
 * Dialog that lists the model's field items, each with a check box, so the user can choose which
 * to transfer. The model holds the checked state and the selection. The window copies them by
 * index into FieldInfoItem rows and writes changes back through SetChecked and
 * SetFieldItemSelectedIdx. Every handler runs the same order of steps: update the list or
 * selection, refresh the detail labels for the selected row, then recompute whether OK is enabled.
 * OK sets DialogResult to true before closing. If the model has no items, the window closes as
 * soon as it loads.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WindowsUI 
{
    /// <summary>
    /// Interaction logic for ContainerDataTransfer.xaml
    /// </summary>
    public partial class ContainerDataTransferWPFWindow : FMWindow
    {
        /// <summary>
        /// The model is the only store of the checked flags, and list rows are rebuilt from it.
        /// </summary>
        private IContainerDataTransferManagedModelWrapper mModel;

        private const int IDD_CONTAINER_DATA_TRANSFER         = 8895;

        public ContainerDataTransferWPFWindow(IContainerDataTransferManagedModelWrapper model)
            : base(
                IDD_CONTAINER_DATA_TRANSFER,
                true    /*bShowOnTaskBar*/,
                true    /*bAffectsMainWindowScreenShots*/,
                false   /*bResizeable*/,
                null    /*owner*/) 
        {
            InitializeComponent();
            mModel = model;
            // Handling Loaded rather than filling the list here means the empty-list check and the
            // first fill run once the window is shown and its named controls exist.
            this.Loaded += new System.Windows.RoutedEventHandler(Window_Loaded);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if ( mModel.GetNumberOfFieldItems() == 0 )
            {
                // no fields to transfer - exit immediately
                this.Close();
                return;
            }

            // False because nothing is selected yet on the first fill, so there is no index to
            // restore.
            SyncListBoxToModel(false);
            SyncInfoToListBox();
            MaintainEnablements();

            IDOK.Focus();

            return;
        }

        /// <summary>
        /// Replaces ItemsSource with fresh rows read from the model. If asked, it restores the
        /// earlier selection, clamped to the new count: index 5 with 3 items becomes 2, and -1
        /// stays unselected.
        /// </summary>
        private void SyncListBoxToModel(bool reselectSelectedIdx)
        {
            int iSelectedIdx = this.IDC_CONTAINERXFER_FIELDS_LISTBOX.SelectedIndex;

            var source = new ObservableCollection<FieldInfoItem>();
            int iNumItems = mModel.GetNumberOfFieldItems();
            for(int i=0; i<iNumItems; i++)
            {
                bool bChecked = mModel.IsChecked(i);
                string fieldName = mModel.GetFieldName(i);
                string tableName = mModel.GetTableName(i);

                var item = new FieldInfoItem
                {
                    ID = i,
                    bChecked = bChecked,
                    FieldName = fieldName,
                    TableName = tableName
                };
                source.Add(item); 
            }
            // A new ItemsSource drops the selection, which is why the index was read before the
            // rebuild.
            this.IDC_CONTAINERXFER_FIELDS_LISTBOX.ItemsSource = source;


            if ( reselectSelectedIdx && iNumItems > 0 )
            {
                if ( iSelectedIdx >= iNumItems )
                    iSelectedIdx = iNumItems-1;

                if ( iSelectedIdx > -1 )
                {
                    // reselect now
                    this.IDC_CONTAINERXFER_FIELDS_LISTBOX.SelectedIndex = iSelectedIdx;
                }
            }
        }

        /// <summary>
        /// INFO1 is fetched for whatever index is selected, including -1. INFO2 to INFO4 are
        /// fetched only for an index in range and are blanked otherwise.
        /// </summary>
        private void SyncInfoToListBox()
        {
            int iSelectedIdx = this.IDC_CONTAINERXFER_FIELDS_LISTBOX.SelectedIndex;

            string info1 = mModel.GetINFO1(iSelectedIdx);
            // Doubling underscores keeps WPF label content from treating them as access key
            // markers, so a name like "ORDER_ID" shows literally.
            info1 = info1.Replace("_", "__");
            IDC_CONTAINERXFER_DESTSETTINGS_INFO_STATIC.Content = info1;
            if ( iSelectedIdx > -1 && iSelectedIdx < mModel.GetNumberOfFieldItems() )
            {
                string info2 = mModel.GetINFO2(iSelectedIdx);
                info2 = info2.Replace("_", "__");

                string info3 = mModel.GetINFO3(iSelectedIdx);
                info3 = info3.Replace("_", "__");

                string info4 = mModel.GetINFO4(iSelectedIdx);
                info4 = info4.Replace("_", "__");

                IDC_CONTAINERXFER_DESTSETTINGS_INFO2_STATIC.Content = info2;
                IDC_CONTAINERXFER_DESTSETTINGS_INFO3_STATIC.Content = info3;
                IDC_CONTAINERXFER_DESTSETTINGS_INFO4_STATIC.Content = info4;
            }
            else
            {
                string info2 = "";
                string info3 = "";
                string info4 = "";

                IDC_CONTAINERXFER_DESTSETTINGS_INFO2_STATIC.Content = info2;
                IDC_CONTAINERXFER_DESTSETTINGS_INFO3_STATIC.Content = info3;
                IDC_CONTAINERXFER_DESTSETTINGS_INFO4_STATIC.Content = info4;
            }
        }

        private void MaintainEnablements()
        {
            bool bTransferPossible = mModel.IsAnyFieldItemChecked();
            // OK stays enabled only while the model reports at least one checked item.
            IDOK.IsEnabled = bTransferPossible;
            // When OK becomes disabled while it has focus, focus moves to Cancel so the keyboard
            // still has a usable target.
            if ( !bTransferPossible && IDOK.IsFocused )
                IDCANCEL.Focus();
        }

        private void OnListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int iSelectedIdx = this.IDC_CONTAINERXFER_FIELDS_LISTBOX.SelectedIndex;

            // The model learns the new selection before the info labels are read from it.
            mModel.SetFieldItemSelectedIdx(iSelectedIdx);
            SyncInfoToListBox();
            MaintainEnablements();
        }

        private void OnListBoxItemDoubleClick(object sender, MouseButtonEventArgs e)
        {
            int iSelectedIdx = this.IDC_CONTAINERXFER_FIELDS_LISTBOX.SelectedIndex;
            mModel.SetFieldItemSelectedIdx(iSelectedIdx);

            // A double-click with no valid selection changes no flag but still refreshes the view.
            if ( iSelectedIdx > -1 && iSelectedIdx < mModel.GetNumberOfFieldItems() )
            {
                mModel.SetChecked(iSelectedIdx, !mModel.IsChecked(iSelectedIdx));
            }

            // True so the clicked row stays selected after the list is rebuilt to show the toggled
            // box.
            SyncListBoxToModel(true);
            SyncInfoToListBox();
            MaintainEnablements();
        }

        private void ListBoxItem_Checked(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.CheckBox checkBox = sender as System.Windows.Controls.CheckBox;
            // The box's Tag is parsed as its row index, and that row is selected so the info
            // labels follow the clicked box.
            int index = Convert.ToInt32(checkBox.Tag.ToString());
            this.IDC_CONTAINERXFER_FIELDS_LISTBOX.SelectedIndex = index;
            if ( index > -1 && index < mModel.GetNumberOfFieldItems() )
            {
                // The box's state is copied, so the Checked events raised when a rebuilt list binds
                // its boxes leave the model as it is.
                mModel.SetChecked(index, checkBox.IsChecked == true);
            }
            SyncInfoToListBox();
            MaintainEnablements();
        }

        private void ListBoxItem_Unchecked(object sender, RoutedEventArgs e)
        {
            // Both directions copy the box's state to the model.
            ListBoxItem_Checked(sender, e);
        }

        private void OnOKTransferClicked(object sender, RoutedEventArgs e)
        {
            // DialogResult true tells the caller the transfer was confirmed. Cancel closes without
            // setting it.
            DialogResult = true;
            this.Close();
            return;
        }

        private void OnCancelCloseClicked(object sender, RoutedEventArgs e)
        {
            this.Close();
            return;
        }
    }

}
