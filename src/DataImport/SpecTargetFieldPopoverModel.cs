/*
 * Acts as the model behind a target-field popover for one import row, passing every request on to
 * a DataImportPopoverDelegate. The row index is fixed at construction and used for context,
 * selection and closing calls. An optional popover control, attached through SetOwner, decides
 * whether Escape may close the popover. On close, the delegate first corrects the row's mapping
 * state and is then told that the popover was dismissed.
 */
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Windows.Media.Effects;

namespace WindowsUI.DataImport
{
    public class SpecTargetFieldPopoverModel : BasicPopoverManagedModel
    {
        #region Public Methods

        /// <summary>
        /// The base popover gets an empty title and an upward arrow placed against ownerRect.
        /// </summary>
        public SpecTargetFieldPopoverModel(DataImportPopoverDelegate popoverDelegate, int row, Rect ownerRect) : base("", ownerRect, PopoverDirection.kPopoverArrowUp)
        {
            mRowIndex = row;
            mDelegate = popoverDelegate;
        }

        public void GetTargetFields(int row, out System.Collections.ObjectModel.ObservableCollection<object> fields)
        {
            // Uses the row passed in, not the stored row index.
            mDelegate.GetTargetFields(row, out fields);
        }

        public void GetContextInfo(out TImportAction currentAction, out int clickedRow, out MappingOption state)
        {
            clickedRow = mRowIndex;
            mDelegate.GetContextInfo(clickedRow, out currentAction, out state);
        }

        public void TargetFieldSelected(FieldRepresentation field)
        {
            mDelegate.SetTargetFieldForRow(mRowIndex, field);
        }

        public void SetOwner(SpecTargetFieldPopover owner)
        {
            mPopoverControl = owner;
        }

        #endregion

        #region Popover Callbacks

        public override bool EscapeToClosePopover()
        {
            // With no owner attached, Escape always closes the popover.
            if (mPopoverControl == null)
                return true;

            return mPopoverControl.AllowToCloseByEscape();
        }

        public override void OnPopoverClosed()
        {
            // The mapping state is corrected before the dismissal notice, so handlers of
            // OnPopoverDismissed see the corrected state.
            mDelegate.CorrectMappingStateIfNeeded(mRowIndex);
            mDelegate.OnPopoverDismissed();
        }

        public bool AllowToManageDatabase()
        {
            return mDelegate.AllowToManageDatabase();
        }
        
        public bool ManageDatabase()
        {
            return mDelegate.ManageDatabase();
        }

        #endregion

        #region Data Members

        int mRowIndex;
        DataImportPopoverDelegate mDelegate;
        SpecTargetFieldPopover mPopoverControl;

        #endregion
    }
}
