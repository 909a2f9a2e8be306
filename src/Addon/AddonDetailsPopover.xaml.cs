/*
 * Backs a left-arrow popover that edits an import action number and an add-remaining flag on
 * behalf of a delegate. The model records the starting values at construction. Once the view has
 * loaded, radio button changes push edits to the delegate live. On close, the model either commits
 * the current values (Enter) or pushes the recorded originals back, then tells the delegate the
 * popover was dismissed.
 */
using System.Windows;
using System.Windows.Controls;

namespace WindowsUI.Addon
{
    public class AddonDetailsPopoverModel : BasicPopoverManagedModel
    {
        private AddonDetailsPopoverDelegate mDelegate;
        /// <summary>
        /// Starting values, kept so RestoreSettings can undo live changes already pushed to the
        /// delegate.
        /// </summary>
        private int mOriImportAction;
        private int mImportAction;
        private bool mOriAddRemaining;
        private bool mAddRemaining;
        /// <summary>
        /// Indexed 0 to 3 by the four state properties below; the caller must supply at least four
        /// entries or those getters throw.
        /// </summary>
        private bool[] mCtrlStates;

        public AddonDetailsPopoverModel(AddonDetailsPopoverDelegate popoverDelegate, int currentAction, bool addRemaining, bool[] ctrlStates, Rect ownerRect) : base("", ownerRect, PopoverDirection.kPopoverArrowLeft)
        {
            mDelegate = popoverDelegate;
            mImportAction = currentAction;
            mOriImportAction = currentAction;
            mAddRemaining = addRemaining;
            mOriAddRemaining = addRemaining;
            mCtrlStates = ctrlStates;
        }

        public int ImportAction
        {
            get { return mImportAction; }
            set { mImportAction = value; }
        }

        public bool AddRemaining
        {
            get { return mAddRemaining; }
            set { mAddRemaining = value; }
        }

        public bool ActionAddState => mCtrlStates[0];

        public bool ActionUpdateState => mCtrlStates[1];

        public bool ActionUpdateMatchingState => mCtrlStates[2];

        public bool AddRemainingState => mCtrlStates[3];

        public void ApplySettings(bool correctAddRemaining)
        {
            if (correctAddRemaining)
            {
                // An action of 0 forces the flag off: action 0 with flag true sends false, while
                // action 2 with flag true sends true.
                mAddRemaining = mImportAction != 0 && mAddRemaining;
            }
            mDelegate.SetImportAction(mImportAction, mAddRemaining);
        }

        public void RestoreSettings()
        {
            mDelegate.SetImportAction(mOriImportAction, mOriAddRemaining);
        }

        public void RefreshSettings()
        {
        }

        public override bool EnterToClosePopover()
        {
            return true;
        }

        public override bool WillClosePopover(int id)
        {
            // Any other close code, not only a cancel, reverts to the starting values.
            if (id == (int)PopoverCloseCode.kCloseUseEnter)
            {
                ApplySettings(true);
            }
            else
            {
                RestoreSettings();
            }
            return true;
        }

        public override void OnPopoverClosed()
        {
            mDelegate.OnPopoverDismissed();
        }
    }

    public partial class AddonDetailsPopover : UserControl
    {
        private bool bInitialized;
        private AddonDetailsPopoverModel mModel;

        public AddonDetailsPopover(IPopoverManagedModel model)
        {
            InitializeComponent();
            // Null if the model is another IPopoverManagedModel type.
            mModel = model as AddonDetailsPopoverModel;
            Loaded += Dialog_Loaded;
        }

        private void Dialog_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateControls();
            bInitialized = true;
        }

        private void UpdateControls()
        {
        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // Skips Checked events raised while the XAML is being set up, before Dialog_Loaded has
            // run.
            if (bInitialized)
            {
                // Pushes live without forcing the flag off, so a later Enter close still applies
                // that correction.
                mModel.ApplySettings(false);
                mModel.RefreshSettings();
                UpdateControls();
            }
        }

        private void checkBoxAddRemaining_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
