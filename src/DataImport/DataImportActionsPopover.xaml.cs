/*
 * Shows a popover for choosing the import action (add, update in order, or update by matching) and
 * the add-remaining flag. The model keeps the values it had when opened and a working copy. Each
 * radio-button change is pushed to the delegate at once and then read back with fresh enable
 * states, so the controls show what the delegate now holds. A close by Enter applies the working
 * values with the add-remaining correction, and any other close restores the values from when it
 * opened. The file also has a converter that turns a height into a top margin.
 */
using System;  
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace WindowsUI.DataImport
{
    public class DataImportActionPopoverModel : BasicPopoverManagedModel
    {
        DataImportPopoverDelegate mDelegate;

        /// <summary>
        /// Values from when the popover opened. RestoreSettings sends them back when the popover
        /// closes without Enter.
        /// </summary>
        TImportAction mOriImportAction;
        TImportAction mImportAction;

        bool mOriAddRemaining;
        bool mAddRemaining;

        /// <summary>
        /// Holds enable states by index: 0 add, 1 update in order, 2 update by matching, 3
        /// add-remaining checkbox. RefreshSettings replaces the whole array.
        /// </summary>
        bool[] mCtrlStates;

        public DataImportActionPopoverModel(DataImportPopoverDelegate popoverDelegate, TImportAction currentAction, bool addRemaining, bool[] ctrlStates, Rect ownerRect) : base("", ownerRect, PopoverDirection.kPopoverArrowUp)
        {
            mDelegate = popoverDelegate;
            mImportAction = currentAction;
            mOriImportAction = currentAction;
            mAddRemaining = addRemaining;
            mOriAddRemaining = addRemaining;
            mCtrlStates = ctrlStates;
        }

        public TImportAction ImportAction
        {
            get { return mImportAction; }
            set { mImportAction = value; }
        }

        public bool AddRemaining
        {
            get { return mAddRemaining; }
            set { mAddRemaining = value; }
        }

        public bool ActionAddState
        {
            get { return mCtrlStates[0]; }
        }

        public bool ActionUpdateState
        {
            get { return mCtrlStates[1]; }
        }

        public bool ActionUpdateMatchingState
        {
            get { return mCtrlStates[2]; }
        }

        public bool AddRemainingState
        {
            get { return mCtrlStates[3]; }
        }

        /// <summary>
        /// With correctAddRemaining true, the flag is forced false when the action is IOpAdd and
        /// kept otherwise. For example, IOpAdd with flag true sends (IOpAdd, false), while
        /// IOpUpdate with flag true sends (IOpUpdate, true). With false, both values go through
        /// unchanged.
        /// </summary>
        public void ApplySettings(bool correctAddRemaining)
        {
            if ( correctAddRemaining )
                mAddRemaining = (mImportAction != TImportAction.IOpAdd) ? mAddRemaining : false;
            mDelegate.SetImportAction(mImportAction, mAddRemaining);
        }

        /// <summary>
        /// Sends back the values from when the popover opened. This undoes changes that radio
        /// clicks already pushed through ApplySettings(false).
        /// </summary>
        public void RestoreSettings()
        {
            mDelegate.SetImportAction(mOriImportAction, mOriAddRemaining);
        }

        public void RefreshSettings()
        {
            // Overwrites the action, the flag and the control-state array with what the delegate
            // holds now.
            mDelegate.GetImportActionInfo(out mImportAction, out mAddRemaining, out mCtrlStates);
        }

        public override bool EnterToClosePopover()
        {
            return true;
        }

        /// <summary>
        /// Only kCloseUseEnter keeps the edits, and every other id restores the values from open
        /// time. It returns true for every id, so the close always goes ahead.
        /// </summary>
        public override bool WillClosePopover(int id)
        {
            if (id == (int)PopoverCloseCode.kCloseUseEnter)
                ApplySettings(true);
            else
                RestoreSettings();
            return true;
        }

        public override void OnPopoverClosed()
        {
            mDelegate.OnPopoverDismissed();
        }
    }

    public partial class DataImportActionsPopover : UserControl
    {
        /// <summary>
        /// Stays false until Loaded has filled the controls once. This makes the handlers ignore
        /// Checked events raised while the radio buttons are first set in code.
        /// </summary>
        bool bInitialized = false;
        DataImportActionPopoverModel mModel;

        public DataImportActionsPopover(IPopoverManagedModel model)
        {
            InitializeComponent();
            rbAdd.Content = Strings.GetLocalizedDBString(DBStringIDs.kImportActionAddStrID);
            rbUpdateInOrder.Content = Strings.GetLocalizedDBString(DBStringIDs.kImportActionUpdateStrID);
            rbUpdateByMatching.Content = Strings.GetLocalizedDBString(DBStringIDs.kImportActionUpdateMatchingStrID);
            checkBoxAddRemaining.Content = Strings.GetLocalizedDBString(DBStringIDs.kImportActionAddRemainingStrID);
            // For any other model type the cast leaves mModel null, and UpdateControls then does
            // nothing.
            mModel = model as DataImportActionPopoverModel;
            Loaded += Dialog_Loaded;
        }

        private void Dialog_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateControls();
            bInitialized = true;
        }

        /// <summary>
        /// One radio button is checked for each matching action value, and enablement comes from
        /// the control-state array.
        /// </summary>
        private void UpdateControls()
        {
            if (mModel != null)
            {
                rbAdd.IsChecked = (mModel.ImportAction == TImportAction.IOpAdd);
                rbUpdateByMatching.IsChecked = (mModel.ImportAction == TImportAction.IOpUpdateMatching);
                rbUpdateInOrder.IsChecked = (mModel.ImportAction == TImportAction.IOpUpdate);

                rbAdd.IsEnabled = mModel.ActionAddState;
                rbUpdateInOrder.IsEnabled = mModel.ActionUpdateState;
                rbUpdateByMatching.IsEnabled = mModel.ActionUpdateMatchingState;

                checkBoxAddRemaining.IsChecked = mModel.AddRemaining;
                checkBoxAddRemaining.IsEnabled = mModel.AddRemainingState;
            }
        }

        /// <summary>
        /// The action is picked in order of precedence: Add if checked, else update by matching if
        /// checked, else update in order. It is applied without the add-remaining correction, read
        /// back, and the controls are redrawn so enablement follows the new action.
        /// </summary>
        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (bInitialized)
            {
                mModel.ImportAction = rbAdd.IsChecked.Value ? TImportAction.IOpAdd : (rbUpdateByMatching.IsChecked.Value ? TImportAction.IOpUpdateMatching : TImportAction.IOpUpdate);
                mModel.ApplySettings(false);
                mModel.RefreshSettings();
                UpdateControls();
            }
        }

        /// <summary>
        /// Changes only the model. The delegate sees the new flag when the popover closes with
        /// Enter.
        /// </summary>
        private void checkBoxAddRemaining_Click(object sender, RoutedEventArgs e)
        {
            if (bInitialized)
            {
                mModel.AddRemaining = checkBoxAddRemaining.IsChecked.Value;
            }
        }
    }

    class HeightToMarginConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A non-null value must be a boxed double and becomes the top margin. For example,
            // 12.0 gives Thickness(0, 12, 0, 0), and null gives a zero Thickness.
            return (value != null) ? new Thickness(0, (double)value, 0, 0) : new Thickness();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
