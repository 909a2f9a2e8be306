/*
 * A dialog for choosing a team and then a workflow, filled entirely from a model that runs
 * queries. Each Update_fromModel_ method refreshes one control from the model. They all run on
 * load, and in smaller groups when the model reports that a teams or workflows query has finished.
 * While a query is active the lists keep their old contents. Two flags mute the selection handlers
 * while the code itself rebuilds a control, so a reload doesn't write back into the model. OK and
 * Cancel both disconnect and cancel queries before closing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WindowsUI
{
    /// <summary>
    /// Interaction logic for SelectConnectWorkflow.xaml
    /// </summary>
    public partial class SelectConnectWorkflowUI : FMWindow
    {
        private const int IDD_SELECTCONNECTWORKFLOW_WIN = 11085;

        public SelectConnectWorkflowUI
            (ISelectConnectWorkflowManagedModel model)
                : base
                    (
                    IDD_SELECTCONNECTWORKFLOW_WIN, UsesStandardButtons: true,
                    UsesDialogStyle: true,
                    UsesProductStyle: false
                    )
        {
            InitializeComponent();
            mModel = model;
            // Controls are filled on Loaded, after InitializeComponent has created them and mModel
            // is set.
            this.Loaded += Window_Loaded;
        }

        #region View

        private void Update_fromModel_DialogPreamble()
        {
            IDC_SCWF_PREABLE.Text = mModel.GetDialogPreamble();
        }

        private bool mProcessingTeamsPopup = false;

        /// <summary>
        /// Ignored while mProcessingTeamsPopup is set, so adding and preselecting items during a
        /// reload doesn't change the model's team. Otherwise it sends the item's Tag, which is the
        /// model index rather than the row, to the model. Handled is set in both cases so the event
        /// goes no further.
        /// </summary>
        private void TeamPopupItem_Selected
            (object sender, System.Windows.RoutedEventArgs e)
        {
            if (!mProcessingTeamsPopup)
            {
                IDC_SCWF_TEAMS.IsDropDownOpen = false;

                var comboBoxItem = sender as ComboBoxItem;
                if (comboBoxItem.IsEnabled)
                {
                    int newTeamIdx
                        = Convert.ToInt32(comboBoxItem.Tag.ToString());
                    mModel.SetSelectedTeam(newTeamIdx);

                    // Update title to reflect new team
                    Update_fromModel_WorkflowListTitle();
                }
            }
            e.Handled = true;
        }

        private void Update_fromModel_TeamsPopup()
        {
            // While a query runs, the previous items stay as they are.
            if (mModel.IsQueryActive()) return; // No teams yet - don't update

            mProcessingTeamsPopup = true;

            // Reload items
            IDC_SCWF_TEAMS.Items.Clear();
            int numItems = mModel.GetNumberOfTeamItems();
            // With zero teams the combo box is left empty and disabled.
            bool enable = numItems > 0;
            IDC_SCWF_TEAMS.IsEnabled = enable;
            if (enable)
            {
                for (int i = 0; i < numItems; ++i)
                {
                    string teamName = mModel.GetTeam(i);
                    // Skipping a null name shifts later rows. For example, if team 1 is null,
                    // model team 2 ends up in row 1.
                    if (teamName == null) continue;

                    ComboBoxItem item = new ComboBoxItem();
                    item.Content = teamName;
                    item.Selected += TeamPopupItem_Selected;
                    item.IsEnabled = true;
                    // Store the index
                    item.Tag = i;
                    IDC_SCWF_TEAMS.Items.Add(item);
                }

                // Default selection
                int selIdx = mModel.GetSelectedTeamIndex();
                // An invalid selection from the model falls back to the first row. The visible
                // list skips null names, so the model's team is found by the index in each Tag.
                if (!mModel.TeamIdxIsValid(selIdx))
                    IDC_SCWF_TEAMS.SelectedIndex = 0;
                else
                {
                    // Tags are unique because each index is added once, so at most one item
                    // matches.
                    foreach (ComboBoxItem teamItem in IDC_SCWF_TEAMS.Items)
                    {
                        if ((int)teamItem.Tag == selIdx)
                        {
                            IDC_SCWF_TEAMS.SelectedItem = teamItem;
                        }
                    }
                }
            }

            mProcessingTeamsPopup = false;
        }

        private void Update_fromModel_WorkflowListTitle()
        {
            string title = mModel.GetWorkflowListTitle();
            IDC_SCWF_WFTListTitle.Text = title;

            // Hidden, unlike Collapsed, keeps the spinner's space, so the title doesn't shift.
            IDC_SCWF_WFTListSpinner.Visibility = mModel.IsQueryActive()
                                               ? Visibility.Visible
                                               : Visibility.Hidden;
        }

        private bool mProcessingWorkflowList = false;

        private void Update_fromModel_WorkflowListBox()
        {
            // Reset before the early return, so the flag is false whenever this method exits.
            mProcessingWorkflowList = false;

            if (mModel.IsQueryActive()) return; // No workflows yet

            // Clearing and re-adding items raises SelectionChanged, including SelectedIndex -1
            // after Clear. While this flag is set, OnListSelectionChanged swallows those events
            // instead of sending them to the model.
            mProcessingWorkflowList = true;

            // Reload items
            IDC_SCWF_WFListBox.Items.Clear();
            int numItems = mModel.GetNumberOfFlowItems();
            bool enable = numItems > 0;
            IDC_SCWF_WFListBox.IsEnabled = enable;
            if (enable)
            {
                for (int i = 0; i < numItems; ++i)
                {
                    string item = mModel.GetFlowName(i);
                    IDC_SCWF_WFListBox.Items.Add(new ValuedListBoxItem<string>(item));
                }
            }

            mProcessingWorkflowList = false;
        }

        private void Update_fromModel_SelectedFlowItem()
        {
            if (mModel.IsQueryActive()) return;
            if (mProcessingWorkflowList) return;

            if (IDC_SCWF_WFListBox.Items.Count > 0)
            {
                int selIdx = mModel.GetSelectedItemIndex();

                // If this changes the index, SelectionChanged fires with the reload flag already
                // false, so the same index is written back and the info and OK button refresh.
                IDC_SCWF_WFListBox.SelectedIndex = selIdx;
            }
            else
            {
                IDC_SCWF_WFListBox.SelectedIndex = 0;
            }

            if (IDC_SCWF_WFListBox.SelectedItem != null)
            {
                IDC_SCWF_WFListBox.ScrollIntoView(IDC_SCWF_WFListBox.SelectedItem);
            }
        }

        private void Update_fromModel_SelectedFlowInfo()
        {
            string title = mModel.GetWorkflowItemTitle();

            string desc = mModel.GetWorkflowItemDescription();

            IDC_SCWF_WFItemTitle.Text = title;
            IDC_SCWF_WFItemDesc.Text = desc;
        }

        private void Update_SelectButton()
        {
            bool enable
                = !mModel.IsQueryActive()
                    && mModel.RowIsValid(mModel.GetSelectedItemIndex());

            IDOK.IsEnabled = enable;
        }

        /// <summary>
        /// The list box must be reloaded before SelectedFlowItem reads its item count, and the OK
        /// button is set last from the final selection.
        /// </summary>
        private void Update_fromModel_ALL_CONTROLS()
        {
            Update_fromModel_DialogPreamble();
            Update_fromModel_TeamsPopup();
            Update_fromModel_WorkflowListTitle();
            Update_fromModel_WorkflowListBox();
            Update_fromModel_SelectedFlowItem();
            Update_fromModel_SelectedFlowInfo();

            Update_SelectButton();
        }

        private void Window_Loaded
            (object sender, System.Windows.RoutedEventArgs e)
        {
            Update_fromModel_ALL_CONTROLS();
        }

        #endregion View

        #region ViewInterface

        /// <summary>
        /// The flag stays set around both calls, so selection events stay muted even if TeamsPopup
        /// returns early while a query is still active.
        /// </summary>
        public void TeamsQueryFinished()
        {
            mProcessingTeamsPopup = true;
            Update_fromModel_DialogPreamble();
            Update_fromModel_TeamsPopup();
            mProcessingTeamsPopup = false;
        }

        /// <summary>
        /// Info is refreshed before the selection is pushed into the list box. If that changes the
        /// selection, OnListSelectionChanged refreshes the info again.
        /// </summary>
        public void WorkflowsQueryFinished()
        {
            Update_fromModel_WorkflowListTitle();
            Update_fromModel_WorkflowListBox();
            Update_fromModel_SelectedFlowInfo();
            Update_fromModel_SelectedFlowItem();

            Update_SelectButton();
        }

        private void OnListSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (mProcessingWorkflowList)
            {
                e.Handled = true;
                return;
            }

            // SelectedIndex is -1 when nothing is selected, and that value goes to the model as it
            // is.
            int selIdx = IDC_SCWF_WFListBox.SelectedIndex;
            mModel.SetSelectedItem(selIdx);

            Update_fromModel_SelectedFlowInfo();

            Update_SelectButton();
        }

        private void OnListDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A double-click acts as OK only when there are flows and the model's currently
            // selected row is valid.
            if (mModel.GetNumberOfFlowItems() > 0)
            {
                int valIdx = mModel.GetSelectedItemIndex();
                if (mModel.RowIsValid(valIdx))
                {
                    OnOK(sender, e);
                }
            }
        }

        #endregion ViewInterface

        #region Event handling

        /// <summary>
        /// Setting DialogResult to true makes ShowDialog return true. Cancel leaves it unset, so
        /// ShowDialog returns false there.
        /// </summary>
        protected void OnOK(object sender, System.Windows.RoutedEventArgs e)
        {
            mModel.Disconnect();
            mModel.CancelAllQueries();
            this.DialogResult = true;
            Close();
        }

        protected void OnCancel(object sender, RoutedEventArgs e)
        {
            mModel.Disconnect();
            mModel.CancelAllQueries();
            Close();
        }

        #endregion Event handling

        #region Private instance variables

        private ISelectConnectWorkflowManagedModel mModel;

        #endregion Private instance variables
    }
}
