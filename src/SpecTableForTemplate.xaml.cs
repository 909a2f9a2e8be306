/*
 * A dialog that lets the user either choose an existing table from the model's list or enter a new
 * table name. Choose passes the list index to the model and closes. Create closes only if the
 * model accepts the typed name. Button enablement is recomputed on selection, focus and text
 * changes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WindowsUI
{
    public partial class SpecTableForTemplate : FMWindow
    {
        private ISpecifyTableForTemplateManagedModel mModel;

        const int IDD_SPECIFY_TABLE_FOR_TEMPLATE = 14063;

        public SpecTableForTemplate(ISpecifyTableForTemplateManagedModel model)
            : base(IDD_SPECIFY_TABLE_FOR_TEMPLATE)
        {
            InitializeComponent();
            mModel = model;

            Loaded += Window_Loaded;
            // Focus is set after rendering because the list containers may not exist yet at Loaded
            // time.
            ContentRendered += Content_Rendered;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            atContent.Text = mModel.GetDialogPreamble();
            tbNewTable.Text = mModel.GetNewTableName();

            for (int i = 0; i < mModel.GetNumberOfItems(); ++i)
            {
                string s = mModel.GetItem(i);
                lvTableList.Items.Add(new GenericStringItem() { GenericString = s });
            }
            if (lvTableList.Items.Count > 0)
            {
                lvTableList.SelectedIndex = 0;
            }

            btnChoose.IsEnabled = lvTableList.SelectedIndex >= 0;
            // Whitespace-only names leave Create disabled; e.g. "  " trims to length 0.
            btnCreate.IsEnabled = tbNewTable.Text.Trim().Length > 0;
        }

        private void Content_Rendered(object sender, System.EventArgs e)
        {
            if (lvTableList.Items.Count > 0)
            {
                //Set focus in the list control.
                lvTableList.Focus();

                //Set focus on the item 0.
                (lvTableList.ItemContainerGenerator.ContainerFromIndex(0) as ListViewItem).Focus();
            }
        }

        private void OnListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Deselection is not allowed; it snaps back to row 0. With an empty list this may
            // leave the index at -1.
            if (lvTableList.SelectedIndex == -1)
                lvTableList.SelectedIndex = 0;

            UpdateControls();
        }

        private void OnListDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // This acts on the current selection, not necessarily the item under the pointer.
            OnChooseClicked(sender, e);
        }

        private void OnChooseClicked(object sender, RoutedEventArgs e)
        {
            // This may pass -1 when the list is empty.
            mModel.SetSelectedIndex(lvTableList.SelectedIndex);
            DialogResult = true; //Set dialog result as true               
            Close();
        }

        private void OnCreateClicked(object sender, RoutedEventArgs e)
        {
            if (mModel.SetNewTableName(tbNewTable.Text))
            {
                DialogResult = true; //Set dialog result as true               
                Close();
            }
        }

        private void UpdateControls()
        {
            // Choose is disabled while the name box has focus, so only one of the two actions is
            // offered at a time.
            btnChoose.IsEnabled = (tbNewTable.IsFocused == false) && (lvTableList.SelectedIndex >= 0);
            btnCreate.IsEnabled = tbNewTable.Text.Trim().Length > 0;
        }

        private void tbNewTable_GotFocus(object sender, RoutedEventArgs e)
        {
            UpdateControls();
        }

        private void tbNewTable_LostFocus(object sender, RoutedEventArgs e)
        {
            UpdateControls();
        }

        private void tbNewTable_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateControls();
        }

        /// <summary>
        /// Clicking the list moves focus off the name box, which re-enables Choose through the
        /// LostFocus handler.
        /// </summary>
        private void lvTableList_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            lvTableList.Focus();
        }
    }
}
