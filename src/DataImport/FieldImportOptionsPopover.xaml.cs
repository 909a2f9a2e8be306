/*
 * Shows a popover to pick the mapping state of one mapping row: import, do not import, or match.
 * The model asks the delegate which states the row allows and what colour each has. The view shows
 * only the allowed buttons, marks the current state with a check image and focuses its button
 * after loading. Choosing a state by click, Enter or Space sends it to the delegate for that row
 * and closes the popover at once.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace WindowsUI.DataImport
{
    public class MappingOptionsPopoverModel : BasicPopoverManagedModel
    {
        DataImportPopoverDelegate mDelegate;

        /// <summary>
        /// Sent to the delegate with every query and change, so all of them refer to this one row.
        /// </summary>
        int mMappingRow;
        MappingOption mMappingState;

        public MappingOptionsPopoverModel(DataImportPopoverDelegate popoverDelegate, int mappingRow, MappingOption state, Rect ownerRect) : base("", ownerRect, PopoverDirection.kPopoverArrowUp)
        {
            mDelegate = popoverDelegate;
            mMappingRow = mappingRow;
            mMappingState = state;
        }

        public MappingOption MappingState
        {
            get { return mMappingState; }
        }

        public System.Windows.Media.Color GetStateColor(MappingOption state)
        {
            return mDelegate.GetStateColor(state);
        }

        public void GetAvailableMappingStates(out MappingOption[] states)
        {
            // Starts from an empty array; the delegate's out value then replaces it.
            states = new MappingOption[] { };
            mDelegate.GetAvailableMappingStates(mMappingRow, out states);
        }

        /// <summary>
        /// Stores the choice locally first so MappingState matches it, then sends it to the
        /// delegate for this row.
        /// </summary>
        public void MappingStateSelected(MappingOption state)
        {
            mMappingState = state;
            mDelegate.SetMappingState(mMappingRow, mMappingState);
        }

        public override void OnPopoverClosed()
        {
            mDelegate.OnPopoverDismissed();
        }
    }

    public partial class FieldImportOptionsPopover : UserControl
    {
        MappingOptionsPopoverModel mModel;
        /// <summary>
        /// Empty until the constructor fills it from the delegate. The visibility getters test
        /// membership in it.
        /// </summary>
        MappingOption[] mAvailableStates = new MappingOption[]{};
        
        public FieldImportOptionsPopover(IPopoverManagedModel model)
        {
            mModel = model as MappingOptionsPopoverModel;
            // States are fetched before InitializeComponent so the visibility bindings find them
            // filled.
            mModel.GetAvailableMappingStates(out mAvailableStates);
            InitializeComponent();
            labelImport.Content = Strings.GetLocalizedDBString(DBStringIDs.kImportMappingStateImportStrID);
            labelDoNotImport.Content = Strings.GetLocalizedDBString(DBStringIDs.kImportMappingStateNoImportStrID);
            labelMatch.Content = Strings.GetLocalizedDBString(DBStringIDs.kImportMappingStateMatchStrID);
            Loaded += Dialog_Loaded;
        }

        private void Dialog_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateControls();
            // Focus is queued at Input priority so it runs after the loading work already pending.
            // The current state's button gets focus, so Enter or Space right away picks the
            // current state again.
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Input, new System.Action(() =>
            {
                if (mModel.MappingState == MappingOption.IMPORT )
                {
                    buttonImport.Focus();
                }
                else if (mModel.MappingState == MappingOption.NO_IMPORT)
                {
                    buttonDoNotImport.Focus();
                }
                else if ( mModel.MappingState == MappingOption.MATCH )
                {
                    buttonMatch.Focus();
                }
            }));
        }

        /// <summary>
        /// Maps the control to its state. Any other control, including null when nothing focusable
        /// has focus, gives IMPORT.
        /// </summary>
        private MappingOption StackPanel2State(Control ctrl)
        {
            MappingOption state = MappingOption.IMPORT;
          
            if (ctrl == buttonImport)
                state = MappingOption.IMPORT;
            else if ( ctrl == buttonDoNotImport )
                state = MappingOption.NO_IMPORT;
            else if ( ctrl == buttonMatch )
                state = MappingOption.MATCH;
            
            return state;
        }

        private void MappingStateSelected(MappingOption state)
        {
            mModel.MappingStateSelected(state);
            // Closes right after reporting, so one choice always ends the popover.
            mModel.DismissPopover(this);
        }

        private void UpdateControls()
        {
            if (mModel != null)
            {
                // When the state is one of these three, exactly one check image shows. Hidden
                // keeps the space of the other images in the layout.
                imgImportCheck.Visibility = (mModel.MappingState == MappingOption.IMPORT) ? Visibility.Visible : Visibility.Hidden;
                imgDonotImportCheck.Visibility = (mModel.MappingState == MappingOption.NO_IMPORT) ? Visibility.Visible : Visibility.Hidden;
                imgMatchCheck.Visibility = (mModel.MappingState == MappingOption.MATCH) ? Visibility.Visible : Visibility.Hidden;
            }
        }
        
        //
        // Accessor methods
        // 
        public Visibility ImportStateVisibility
        {
            get
            {
                // Collapsed rather than Hidden, so a state the row doesn't allow takes no space.
                if (mAvailableStates.Contains(MappingOption.IMPORT))
                    return Visibility.Visible;
				else
					return Visibility.Collapsed;
            }  
    
            // The empty setter ignores writes; the value always comes from mAvailableStates.
            set { }
        }

        public Visibility NoImportStateVisibility
        {
            get
            {
                if (mAvailableStates.Contains(MappingOption.NO_IMPORT))
                    return Visibility.Visible;
				else
					return Visibility.Collapsed;
            }
            
            set { }
        }

        public Visibility MatchStateVisibility
        {
            get
            {
                if (mAvailableStates.Contains(MappingOption.MATCH))
                    return Visibility.Visible;
				else
					return Visibility.Collapsed;
            }
            
            set { }
        }

        public SolidColorBrush ImportStateColor
        {
            get
            {
                // Each read builds a new brush from the colour the delegate gives for that state.
                return new SolidColorBrush(mModel.GetStateColor(MappingOption.IMPORT));
            }
        }

        public SolidColorBrush NoImportStateColor
        {
            get
            {
                return new SolidColorBrush(mModel.GetStateColor(MappingOption.NO_IMPORT));
            }
        }

        public SolidColorBrush MatchStateColor
        {
            get
            {
                return new SolidColorBrush(mModel.GetStateColor(MappingOption.MATCH));
            }
        }

        //
        // Event handlers
        //
        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Handled in the preview phase and marked handled, so Return and Space are used up
            // here. The state comes from whichever control has keyboard focus.
            if (e.Key == Key.Return || e.Key == Key.Space)
            {
                MappingOption state = StackPanel2State(Keyboard.FocusedElement as Control);
                MappingStateSelected(state);
                e.Handled = true;
            }
        }

        private void ImportState_Click(object sender, RoutedEventArgs e)
        {
            // The clicked button decides the state through StackPanel2State.
            MappingOption state = StackPanel2State(sender as Control);
            UpdateControls();
            MappingStateSelected(state);
        }
    }
}
