/*
 * A dialog that lists a model's events, each with a checked flag and a script name, and lets the
 * user attach scripts and set per-event modes. The model is the source of truth: rows are
 * snapshots built from it by index, and every user change is written back through it. Selecting a
 * row passes the index to the model, which decides whether it is valid, then refreshes that row
 * and the description panel. Checking a row asks the model to pick a script, which may show a
 * dialog, and then copies the model's answer back into the row. A guard flag stops that copy-back
 * from re-entering the check handlers.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WindowsUI
{
    public partial class ScriptTriggerSetupWPFWindow : FMWindow
    {
        /// <summary>
        /// Read only from Loaded onward; holds the selected index as well as all event data.
        /// </summary>
        private IScriptTriggerSetupManagedModelWrapper mModel;
        /// <summary>
        /// True only while DoSelectScript writes the model's checked state into a row;
        /// ListBoxItem_Checked and ListBoxItem_Unchecked do nothing while it is set.
        /// </summary>
        private bool mHandlingDoubleClick = false;

        const int IDD_SET_SCRIPT_TRIGGERS = 5070;

        public ScriptTriggerSetupWPFWindow(IScriptTriggerSetupManagedModelWrapper model)
            : base(IDD_SET_SCRIPT_TRIGGERS)
        {
            InitializeComponent();
            mModel = model;
            Loaded += Window_Loaded;
        }

        /// <summary>
        /// The list is built before SelectedIndex is set so the index refers to existing rows.
        /// Example: the model reports -1 with 3 events, so row 0 is selected; with 0 events the
        /// index stays -1 and MaintainEnablements leaves OK disabled.
        /// </summary>
        private void Window_Loaded(Object sender, RoutedEventArgs e)
        {
            BuildEventList();

            int selectedIdx = mModel.GetSelectedEventIdx();

            if (selectedIdx == -1 && mModel.GetNumberOfEvents() > 0)
                selectedIdx = 0;

            IDC_SET_SCRIPT_TRIGGERS_LISTBOX.SelectedIndex = selectedIdx;
            MakeSelected(selectedIdx);
            MaintainEnablements();
            IDOK.Focus();
        }

        /// <summary>
        /// Row i is built from model event i and gets ID i, so list position and model index stay
        /// the same. Assigning ItemsSource replaces any earlier rows.
        /// </summary>
        protected void BuildEventList()
        {
            ObservableCollection<EventInfoItem> collection = new ObservableCollection<EventInfoItem>();

            int eventCount = mModel.GetNumberOfEvents();

            for (int i = 0; i < eventCount; ++i)
            {
                Boolean isEnabled = mModel.EventEnabled(i);
                Boolean isChecked = mModel.EventChecked(i);
                string name = mModel.EventName(i);
                string scriptName = mModel.EventScriptName(i);

                collection.Add(new EventInfoItem() { ID = i, bChecked = isChecked, EventName = name, ScriptName = scriptName, isEnabled = isEnabled });
            }

            IDC_SET_SCRIPT_TRIGGERS_LISTBOX.ItemsSource = collection;
        }

        /// <summary>
        /// The model's result from SetSelectedEventIdx enables or disables the select button and
        /// the three mode checkboxes. Only a valid index refreshes the row and description; an
        /// invalid one just hides the returns text.
        /// </summary>
        protected void MakeSelected(int thisIdx)
        {
            bool valid = mModel.SetSelectedEventIdx(thisIdx);

            IDC_SET_SCRIPT_TRIGGERS_SELECTBUTTON.IsEnabled = valid;
            IDC_SET_SCRIPT_TRIGGERS_MODEBROWSE.IsEnabled = valid;
            IDC_SET_SCRIPT_TRIGGERS_MODEFIND.IsEnabled = valid;
            IDC_SET_SCRIPT_TRIGGERS_MODEPREVIEW.IsEnabled = valid;

            if (valid)
            {
                // update the row
                string scriptName = mModel.EventScriptName(thisIdx);
                EventInfoItem lbi = IDC_SET_SCRIPT_TRIGGERS_LISTBOX.Items.GetItemAt(thisIdx) as EventInfoItem;
                lbi.ScriptName = scriptName;
                // This can clear the row's check but never sets it.
                if (!mModel.EventScriptSelected(thisIdx))
                    lbi.bChecked = false;

                // fill in description
                IDC_SET_SCRIPT_TRIGGERS_SCRIPTNAME.Content = scriptName;
                IDC_SET_SCRIPT_TRIGGERS_EVENTNAME.Text = mModel.EventName(thisIdx);
                IDC_SET_SCRIPT_TRIGGERS_EVENTTEXT1_Value.Text = mModel.EventDesc(thisIdx);
                String results = mModel.EventResult(thisIdx);

                IDC_SET_SCRIPT_TRIGGERS_RETURNSTEXT1_Value.Text = results;

                // Each mode checkbox is shown only when the event supports that mode. Hidden keeps
                // its layout space, unlike Collapsed.
                if (mModel.EventHasBrowse(thisIdx))
                {
                    IDC_SET_SCRIPT_TRIGGERS_MODEBROWSE.Visibility = System.Windows.Visibility.Visible;
                    IDC_SET_SCRIPT_TRIGGERS_MODEBROWSE.IsChecked = mModel.EventBrowse(thisIdx);
                }
                else
                    IDC_SET_SCRIPT_TRIGGERS_MODEBROWSE.Visibility = System.Windows.Visibility.Hidden;

                if (mModel.EventHasFind(thisIdx))
                {
                    IDC_SET_SCRIPT_TRIGGERS_MODEFIND.Visibility = System.Windows.Visibility.Visible;
                    IDC_SET_SCRIPT_TRIGGERS_MODEFIND.IsChecked = mModel.EventFind(thisIdx);
                }
                else
                    IDC_SET_SCRIPT_TRIGGERS_MODEFIND.Visibility = System.Windows.Visibility.Hidden;

                if (mModel.EventHasPreview(thisIdx))
                {
                    IDC_SET_SCRIPT_TRIGGERS_MODEPREVIEW.Visibility = System.Windows.Visibility.Visible;
                    IDC_SET_SCRIPT_TRIGGERS_MODEPREVIEW.IsChecked = mModel.EventPreview(thisIdx);
                }
                else
                    IDC_SET_SCRIPT_TRIGGERS_MODEPREVIEW.Visibility = System.Windows.Visibility.Hidden;

                // An empty result string, e.g. "", hides both the returns label and its value.
                bool show = results.Length > 0;

                IDC_SET_SCRIPT_TRIGGERS_RETURNSLABEL.Visibility = show ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
                IDC_SET_SCRIPT_TRIGGERS_RETURNSTEXT1_Value.Visibility = show ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
            }
            else
            {
                IDC_SET_SCRIPT_TRIGGERS_RETURNSLABEL.Visibility = System.Windows.Visibility.Hidden;
                IDC_SET_SCRIPT_TRIGGERS_RETURNSTEXT1_Value.Visibility = System.Windows.Visibility.Hidden;
            }

            MaintainEnablements();
        }

        protected void MaintainEnablements()
        {
            IDOK.IsEnabled = mModel.GetSelectedEventIdx() >= 0;
        }

        private void OnListBoxSelectionChanged(Object sender, SelectionChangedEventArgs e)
        {
            int selectedIdx = IDC_SET_SCRIPT_TRIGGERS_LISTBOX.SelectedIndex;
            MakeSelected(selectedIdx);
        }

        /// <summary>
        /// Shows the script dialog and, if the user cancels, restores the earlier checked state.
        /// </summary>
        private void OnListBoxItemDoubleClick(Object sender, MouseButtonEventArgs e)
        {
            // Double clicking a checkbox will also invoke selection
            DoSelectScript(true, true);
        }

        /// <summary>
        /// Only the row item is changed here; the model is not called.
        /// </summary>
        private void OnListBoxItemKeyDown(Object sender, KeyEventArgs e)
        {
            // if the user hits the space bar on a selected check box, toggle check box
            if (e.Key == Key.Space)
            {
                EventInfoItem lbi = IDC_SET_SCRIPT_TRIGGERS_LISTBOX.SelectedItem as EventInfoItem;
                if (lbi != null)
                    lbi.bChecked = !lbi.bChecked;
            }
        }

        /// <summary>
        /// Acts on the model's selected index, which must name an existing row. On success
        /// MakeSelected refreshes the row and details. On failure the row's earlier state is
        /// optionally written back to the model without a dialog. In every case the row then shows
        /// the model's checked state.
        /// </summary>
        private void DoSelectScript(Boolean showDialogOnTrue, Boolean restoreCheckedOnCancel)
        {
            int selectedIdx = mModel.GetSelectedEventIdx();
            EventInfoItem lbi = IDC_SET_SCRIPT_TRIGGERS_LISTBOX.Items.GetItemAt(selectedIdx) as EventInfoItem;
            // This is read from the row before the model call, which may change the event's state.
            Boolean BeforeState = lbi.bChecked;

            if (mModel.SetEventChecked(selectedIdx, true, showDialogOnTrue))
                MakeSelected(selectedIdx);
            else if (restoreCheckedOnCancel)
                mModel.SetEventChecked(selectedIdx, BeforeState, false);

            // The flag brackets the write so the check handlers ignore the change it causes.
            mHandlingDoubleClick = true;
            lbi.bChecked = mModel.EventChecked(selectedIdx);
            mHandlingDoubleClick = false;
        }

        private void OnSelectScriptButtonClicked(Object sender, RoutedEventArgs e)
        {
            DoSelectScript(true, true);
        }

        /// <summary>
        /// The row index comes from the checkbox Tag. DoSelectScript uses the model's selected
        /// index instead, so it relies on the selection set here having reached the model. A
        /// cancelled dialog is not undone here; the final sync in DoSelectScript sets the box to
        /// the model's state.
        /// </summary>
        private void ListBoxItem_Checked(Object sender, RoutedEventArgs e)
        {
            if (!mHandlingDoubleClick)
            {
                (sender as CheckBox).IsChecked = true;
                int selectedIdx = Convert.ToInt32((sender as CheckBox).Tag.ToString());

                IDC_SET_SCRIPT_TRIGGERS_LISTBOX.SelectedIndex = selectedIdx;

                // Guards the Tag value; e.g. Tag "3" with 3 events does nothing.
                if (selectedIdx > -1 && selectedIdx < mModel.GetNumberOfEvents())
                {
                    DoSelectScript(true, false);
                }
            }
        }

        /// <summary>
        /// Unchecking clears the event in the model directly, with no dialog.
        /// </summary>
        private void ListBoxItem_Unchecked(Object sender, RoutedEventArgs e)
        {
            if (!mHandlingDoubleClick)
            {
                (sender as CheckBox).IsChecked = false;
                int selectedIdx = Convert.ToInt32((sender as CheckBox).Tag.ToString());

                IDC_SET_SCRIPT_TRIGGERS_LISTBOX.SelectedIndex = selectedIdx;

                if (selectedIdx > -1 && selectedIdx < mModel.GetNumberOfEvents())
                {
                    mModel.SetEventChecked(selectedIdx, false, false);
                }
            }
        }

        /// <summary>
        /// Every mode handler writes to whichever event the model has selected, not to a
        /// sender-specific index.
        /// </summary>
        private void BrowseChecked(Object sender, RoutedEventArgs e)
        {
            mModel.SetEventBrowse(mModel.GetSelectedEventIdx(), true);
        }

        private void BrowseUnchecked(Object sender, RoutedEventArgs e)
        {
            mModel.SetEventBrowse(mModel.GetSelectedEventIdx(), false);
        }

        private void FindChecked(Object sender, RoutedEventArgs e)
        {
            mModel.SetEventFind(mModel.GetSelectedEventIdx(), true);
        }

        private void FindUnchecked(Object sender, RoutedEventArgs e)
        {
            mModel.SetEventFind(mModel.GetSelectedEventIdx(), false);
        }

        private void PreviewChecked(Object sender, RoutedEventArgs e)
        {
            mModel.SetEventPreview(mModel.GetSelectedEventIdx(), true);
        }

        private void PreviewUnchecked(Object sender, RoutedEventArgs e)
        {
            mModel.SetEventPreview(mModel.GetSelectedEventIdx(), false);
        }

        private void OnOK(Object sender, RoutedEventArgs e)
        {
            DialogResult = true; //Set dialog result as true               
            Close();
        }

        /// <summary>
        /// DialogResult is left unset, so ShowDialog returns false.
        /// </summary>
        private void OnCancel(Object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
