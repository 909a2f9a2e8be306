/*
 * Mirrors the model's mapping rows in mMappings and rebuilds them with LoadMappings after each
 * change passed on, instead of editing rows in place. Each button opens a popover anchored at the
 * clicked control through ShowPopover, with at most one open at a time; the popover calls back
 * through the delegate methods, and once it is dismissed the rows are reloaded and the buttons
 * re-enabled from the model. A row's row value equals its position in mMappings, which the
 * delegate methods use as an index. Every way of closing asks the model's WindowWillClose, which
 * may keep the window open.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace WindowsUI.DataImport
{
    /// <summary>
    /// The import field-mapping window. It shows the host's mapping rows and opens the import
    /// popovers, acting as their DataImportPopoverDelegate; every delegate call is handed on to
    /// the host's IImportMappingManagedModel.
    /// </summary>
    public partial class ImportMappingDialog : FMWindow, DataImportPopoverDelegate
    {
        /// <summary>
        /// One mapping row. targetFieldOptions holds TargetFieldFlags bits.
        /// </summary>
        public class FieldMapping
        {
            public int row { get; set; }
            public string sourceData { get; set; }
            public string sourceField { get; set; }
            public MappingOption mappingState { get; set; }
            /// <summary>
            /// Built through a throwaway FieldRepresentation, so the rows and the popover lists
            /// turn a state into an icon the same way; it is built anew on each read.
            /// </summary>
            public ImageSource mappingStateIcon { get { return new FieldRepresentation { mappingState = mappingState }.mappingStateIcon; } }
            public string targetField { get; set; }
            public uint targetFieldOptions { get; set; }
        }

        private IImportMappingManagedModel mModel;
        private ObservableCollection<FieldMapping> mMappings = new ObservableCollection<FieldMapping>();
        private FMPopover mPopover;

        public ImportMappingDialog(IImportMappingManagedModel model) : base(0, true, false, true)
        {
            mModel = model;
            // Touches only the model and the list, so it can run before InitializeComponent;
            // UpdateControls needs the buttons and comes after it.
            LoadMappings();
            InitializeComponent();
            listviewMappings.ItemsSource = mMappings;
            UpdateControls();
        }

        /// <summary>
        /// Rebuilds the rows from the model; the source data column shows the first record.
        /// </summary>
        private void LoadMappings()
        {
            string[] sourceFields, targetFields, sourceData;
            int[] states, options;
            // The four arrays are read by the same row index, up to the length of sourceFields, so
            // the other three must be at least that long.
            mModel.GetAllMappings(out sourceFields, out states, out targetFields, out options);
            // Only record 0 is read. When the model returns false every row shows an empty string;
            // a shorter record, say 3 values for 5 fields, leaves rows 3 and 4 empty.
            if (!mModel.GetSourceData(0, out sourceData))
                sourceData = new string[0];

            // Every FieldMapping is replaced, so lists handed out before, such as those from
            // GetAutoEnterFields, keep the old objects, which no longer change.
            mMappings.Clear();
            for (int row = 0; row < sourceFields.Length; row++)
            {
                // The int from the model is cast to the enum without a range check.
                MappingOption state = (MappingOption)states[row];
                mMappings.Add(new FieldMapping
                {
                    row = row,
                    sourceData = row < sourceData.Length ? sourceData[row] : "",
                    sourceField = sourceFields[row],
                    mappingState = state,
                    targetField = targetFields[row],
                    targetFieldOptions = (uint)options[row]
                });
            }
        }

        private void UpdateControls()
        {
            buttonImportAction.IsEnabled = mModel.AllowToChangeImportAction();
            buttonOK.IsEnabled = mModel.ShouldEnableOkayButton();
        }

        /// <summary>
        /// The first row with that target name, or -1. Comparison is by value, so a null name
        /// matches the first row whose target is null.
        /// </summary>
        private int RowOfTargetField(string field)
        {
            FieldMapping mapping = mMappings.FirstOrDefault(m => m.targetField == field);
            return mapping != null ? mapping.row : -1;
        }

        private List<FieldMapping> MappingsWithOption(TargetFieldFlags flag)
        {
            // Rows without a target field are left out even when their option bit is set.
            return mMappings.Where(m => !string.IsNullOrEmpty(m.targetField) && (m.targetFieldOptions & (uint)flag) != 0).ToList();
        }

        private void ShowPopover(IPopoverManagedModel popoverModel, Type contentType)
        {
            // Opening a popover closes the one already shown.
            if (mPopover != null)
                mPopover.Close();
            // The popover is given this window's handle as its owner.
            mPopover = new FMPopover(popoverModel, contentType, new WindowInteropHelper(this).Handle);
            mPopover.Show();
        }

        private static Rect AnchorRect(object sender)
        {
            // The clicked control's placement, which each popover model takes as its anchor.
            return FMPopover.GetAbsolutePlacement(sender as FrameworkElement, true);
        }

        #region DataImportPopoverDelegate

        public void GetImportActionInfo(out TImportAction action, out bool addRemaining, out bool[] states)
        {
            action = (TImportAction)mModel.GetImportAction(out addRemaining, out states);
        }

        public void SetImportAction(TImportAction action, bool addRemaining)
        {
            mModel.SetImportAction((int)action, addRemaining);
            // Reloaded because a new action can change the rows' states and targets.
            LoadMappings();
        }

        public void GetAvailableMappingStates(int row, out MappingOption[] states)
        {
            int[] modelStates;
            mModel.GetAvailableMappingStates(row, out modelStates);
            states = modelStates.Select(s => (MappingOption)s).ToArray();
        }

        public void SetMappingState(int row, MappingOption state)
        {
            // The row keeps its source and target field; only the state changes.
            mModel.SetMapping(row, mMappings[row].sourceField, (int)state, mMappings[row].targetField);
            LoadMappings();
        }

        /// <summary>
        /// The model packs each colour as ARGB in a uint.
        /// </summary>
        public Color GetStateColor(MappingOption state)
        {
            uint import, noImport, matched, invalid;
            mModel.GetMappingStateColor(out import, out noImport, out matched, out invalid);
            // For example NO_IMPORT takes noImport; any state other than the three named ones
            // takes invalid.
            uint packed = state == MappingOption.IMPORT ? import
                : state == MappingOption.NO_IMPORT ? noImport
                : state == MappingOption.MATCH ? matched
                : invalid;
            // The top byte is alpha, then red, green and blue: 0xFF00FF00 gives A 255, R 0, G 255,
            // B 0.
            System.Drawing.Color clr = System.Drawing.Color.FromArgb((int)packed);
            return Color.FromArgb(clr.A, clr.R, clr.G, clr.B);
        }

        public void GetContextInfo(int row, out TImportAction currentAction, out MappingOption state)
        {
            bool addRemaining;
            bool[] states;
            currentAction = (TImportAction)mModel.GetImportAction(out addRemaining, out states);
            // The state comes from the loaded row, not a fresh call to the model.
            state = mMappings[row].mappingState;
        }

        public void GetTargetFields(int row, out ObservableCollection<object> fields)
        {
            // Lists every row that has a target field, marking the field of the asked row as
            // selected.
            fields = new ObservableCollection<object>();
            foreach (FieldMapping mapping in mMappings)
            {
                if (string.IsNullOrEmpty(mapping.targetField))
                    continue;
                fields.Add(new FieldRepresentation
                {
                    fieldName = mapping.targetField,
                    mappingState = mapping.mappingState,
                    fieldOptions = (int)mapping.targetFieldOptions,
                    IsSelected = mapping.row == row
                });
            }
        }

        /// <summary>
        /// A field already shown on another row is moved to this row; any other field is mapped
        /// to it.
        /// </summary>
        public void SetTargetFieldForRow(int row, FieldRepresentation selectedField)
        {
            // Say row 2 picks a field shown on row 5: MoveTargetField(5, 2) runs. A field on no
            // row is set on row 2 with its source and state kept. Picking row 2's own field
            // changes nothing and skips the reload.
            int fromRow = RowOfTargetField(selectedField.fieldName);
            if (fromRow == row)
                return;
            if (fromRow >= 0)
                mModel.MoveTargetField(fromRow, row);
            else
                mModel.SetMapping(row, mMappings[row].sourceField, (int)mMappings[row].mappingState, selectedField.fieldName);
            LoadMappings();
        }

        /// <summary>
        /// A row whose state is no longer among its available states takes the first one.
        /// </summary>
        public void CorrectMappingStateIfNeeded(int row)
        {
            MappingOption[] states;
            GetAvailableMappingStates(row, out states);
            // For example, with IMPORT and NO_IMPORT available and the row at MATCH, the row
            // becomes IMPORT. An empty list leaves the row as it is.
            if (states.Length > 0 && !states.Contains(mMappings[row].mappingState))
                SetMappingState(row, states[0]);
        }

        public bool AllowToManageDatabase()
        {
            return mModel.AllowToManageDatabase();
        }

        public bool ManageDatabase()
        {
            bool changed = mModel.ManageDatabase();
            // Rows are reloaded only when the model reports a change.
            if (changed)
                LoadMappings();
            return changed;
        }

        public void GetAutoEnterFields(out List<FieldMapping> fields)
        {
            fields = MappingsWithOption(TargetFieldFlags.kIsAutoEnterField);
        }

        public void SetAutoEnter(string field, bool doAutoEnter)
        {
            int row = RowOfTargetField(field);
            // A name on no row is ignored; with duplicates the first row is used.
            if (row >= 0)
                mModel.SetAutoEnterForTargetField(row, doAutoEnter);
        }

        public void GetTextFields(out List<FieldMapping> fields)
        {
            fields = MappingsWithOption(TargetFieldFlags.kIsTextField);
        }

        public void SetKeepOriginalData(string field, bool keepOriginalData)
        {
            int row = RowOfTargetField(field);
            if (row >= 0)
                mModel.SetKeepOriginalDataForTargetField(row, keepOriginalData);
        }

        public void OnPopoverDismissed()
        {
            // Cleared so the next ShowPopover does not close a popover that is already gone.
            mPopover = null;
            LoadMappings();
            // What changed in the popover can change whether Import and the action button are
            // enabled.
            UpdateControls();
        }

        #endregion

        #region Event Handlers

        private void buttonImportAction_Click(object sender, RoutedEventArgs e)
        {
            TImportAction action;
            bool addRemaining;
            bool[] states;
            GetImportActionInfo(out action, out addRemaining, out states);
            ShowPopover(new DataImportActionPopoverModel(this, action, addRemaining, states, AnchorRect(sender)), typeof(DataImportActionsPopover));
        }

        private void buttonAutoEnterFields_Click(object sender, RoutedEventArgs e)
        {
            ShowPopover(new AutoEnterFieldsPopoverModel(this, AnchorRect(sender)), typeof(AutoEnterFieldsPopover));
        }

        private void buttonTextFields_Click(object sender, RoutedEventArgs e)
        {
            ShowPopover(new TextFieldsPopoverModel(this, AnchorRect(sender)), typeof(TextFieldsPopover));
        }

        private void buttonMappingState_Click(object sender, RoutedEventArgs e)
        {
            // When the model forbids it, the click does nothing.
            if (!mModel.AllowToChangeMappingState())
                return;
            // The control's Tag must hold the row as an int, or the cast throws.
            int row = (int)((FrameworkElement)sender).Tag;
            ShowPopover(new MappingOptionsPopoverModel(this, row, mMappings[row].mappingState, AnchorRect(sender)), typeof(FieldImportOptionsPopover));
        }

        private void buttonTargetField_Click(object sender, RoutedEventArgs e)
        {
            if (!mModel.AllowToChangeTargetField())
                return;
            int row = (int)((FrameworkElement)sender).Tag;
            ShowPopover(new SpecTargetFieldPopoverModel(this, row, AnchorRect(sender)), typeof(SpecTargetFieldPopover));
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window; when the model refuses, it stays open and
            // nothing else happens.
            if (mModel.WindowWillClose(PopoverCloseReason.IDOK))
                DialogResult = true;
        }

        /// <summary>
        /// Any close but Import's (Cancel, Esc, the title bar's X, Alt+F4) goes to the model as a
        /// cancel, which may keep the window open.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            // DialogResult true means the Import path has already asked the model, so the cancel
            // question is not put as well.
            if (DialogResult != true && !mModel.WindowWillClose(PopoverCloseReason.IDCANCEL))
                e.Cancel = true;
            base.OnClosing(e);
        }

        #endregion
    }
}
