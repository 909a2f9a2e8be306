/*
 * Takes its model as an IPopoverManagedModel, registers itself as owner, then fills the list with
 * the target fields for the model's row and preselects the one marked IsSelected. A mouse-up on
 * the list or Return passes the selected field to the model and dismisses the popover. Manage
 * Database is shown only when the model allows it and reloads the list when it reports a change.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WindowsUI.DataImport
{
    /// <summary>
    /// Lists the target fields for the row of its SpecTargetFieldPopoverModel; the chosen field
    /// goes to the model and closes the popover.
    /// </summary>
    public partial class SpecTargetFieldPopover : UserControl
    {
        SpecTargetFieldPopoverModel mModel;

        public SpecTargetFieldPopover(IPopoverManagedModel model)
        {
            // The model must be a SpecTargetFieldPopoverModel; any other type gives null and the
            // next line throws.
            mModel = model as SpecTargetFieldPopoverModel;
            mModel.SetOwner(this);
            InitializeComponent();
            LoadTargetFields();
            buttonManageDatabase.Visibility = mModel.AllowToManageDatabase() ? Visibility.Visible : Visibility.Collapsed;
            // Focus goes to the list once loaded, so arrow keys and Return act on it at once.
            Loaded += (sender, e) => listBoxTargetFields.Focus();
        }

        public bool AllowToCloseByEscape()
        {
            return true;
        }

        private void LoadTargetFields()
        {
            TImportAction action;
            int row;
            MappingOption state;
            // Only the row is used here.
            mModel.GetContextInfo(out action, out row, out state);

            ObservableCollection<object> fields;
            mModel.GetTargetFields(row, out fields);
            listBoxTargetFields.ItemsSource = fields;
            // Null when no field is marked, leaving the list with no selection.
            listBoxTargetFields.SelectedItem = fields.OfType<FieldRepresentation>().FirstOrDefault(f => f.IsSelected);
        }

        private void SelectField()
        {
            FieldRepresentation field = listBoxTargetFields.SelectedItem as FieldRepresentation;
            // A mouse-up with nothing selected does nothing.
            if (field == null)
                return;
            mModel.TargetFieldSelected(field);
            mModel.DismissPopover(this);
        }

        private void listBoxTargetFields_MouseUp(object sender, MouseButtonEventArgs e)
        {
            SelectField();
        }

        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Return with no selection takes the first field; on an empty list nothing
                // happens.
                if (listBoxTargetFields.SelectedItem == null && listBoxTargetFields.Items.Count > 0)
                    listBoxTargetFields.SelectedIndex = 0;
                SelectField();
                // Marked handled so Return is not passed on once the field has been chosen.
                e.Handled = true;
            }
        }

        private void buttonManageDatabase_Click(object sender, RoutedEventArgs e)
        {
            if (mModel.ManageDatabase())
                LoadTargetFields();
        }
    }
}
