/*
 * Shows a dialog that collects an account's name, password, authentication type, user-or-group
 * choice, password-expiry flag and privilege set, reading every starting value from the model and
 * writing them back on OK. On load the privilege and authentication combo boxes are filled from
 * the model. The group/user and password grids are then shown or collapsed according to the
 * selected authentication type and radio button, and the window's MinHeight and Height change by
 * each grid's height. Picking the 'new privilege set' entry runs the model's creation step and
 * sets a flag so that the next SelectionChanged rebuilds the privilege list. OK closes the window
 * only when the model's Save succeeds.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WindowsUI
{
    /// <summary>
    ///     Dialog for adding an account, backed by an IAddAccountManagedModelWrapper model.
    /// </summary>
    public partial class AddAccountWPFWindow : FMWindow
    {
        #region Resources
        /// <summary>
        /// Dialog resource identifier handed to the FMWindow base constructor.
        /// </summary>
        private const int IDD_ADDACCOUNT = 6612;
        #endregion
        private IAddAccountManagedModelWrapper mModel = null;
        private int mLastSelectedIdx;                   //  Last indexed privilege set among the user-defined entries.  
                                                        //      Ignoring any special entries, like ones that have to do with creating a new privilege set.
        private bool mNeedComboBoxRebuild;              //  Initial rebuild of ComboBox needs to be delayed.
        /// <summary>
        /// Index 0 ties the account name box to its button and index 1 ties the password box to its
        /// button; the same indices are used later with GetCalcString, SpecifyCalcString and
        /// SetCalcString.
        /// </summary>
        public AddAccountWPFWindow(IAddAccountManagedModelWrapper model) :
            base(IDD_ADDACCOUNT, true, true, false, null)
        {
            InitializeComponent();
            mModel = model;
            IDC_ADDACCOUNT_ACCOUNT_NAME_EDIT.SetAssociatedButton(0, IDC_ADDACCOUNT_ACCOUNT_NAME_BUTTON, mModel);
            IDC_ADDACCOUNT_PASSWORD_EDIT.SetAssociatedButton(1, IDC_ADDACCOUNT_PASSWORD_BUTTON, mModel);
            // Model values are read in Window_Loaded rather than in the constructor.
            Loaded += Window_Loaded;
        }
        
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //  Text from model for the edit boxes
            string tempString = "";
            // Index 0 is the account name and 1 the password, matching the indices given to
            // SetAssociatedButton.
            mModel.GetCalcString(0, ref tempString);
            IDC_ADDACCOUNT_ACCOUNT_NAME_EDIT.Text = tempString;
            mModel.GetCalcString(1, ref tempString);
            IDC_ADDACCOUNT_PASSWORD_EDIT.Text = tempString;
            // Editable but read-only lets the combo show its text while blocking typed input.
            IDC_ADDACCOUNT_PRIVILEGES_COMBO.IsEditable = true;
            IDC_ADDACCOUNT_PRIVILEGES_COMBO.IsReadOnly = true;
            // BuildAccountTypePopup must run before LoadGroupUserGrid and
            // LoadUserOrGroupRadioButton, because both read
            // IDC_AUTHENTICATED_VIA_COMBO.SelectedIndex to decide what to show.
            BuildPrivilegeSetPopup();
            BuildAccountTypePopup();
            LoadGroupUserGrid();
            // Runs after LoadGroupUserGrid so the radio buttons and name labels end up matching
            // the model's group flag. LoadPasswordGrid, called inside, reads the radio state this
            // sets.
            LoadUserOrGroupRadioButton();
            IDC_ADDACCOUNT_EXPIREPASSWORD_CHECK.IsChecked = mModel.GetUserMustChange();
            IDC_ADDACCOUNT_ACCOUNT_NAME_EDIT.Focus();
        }

        /// <summary>
        ///     Called frequently to make sure the appropriate controls are enabled/disabled
        /// </summary>
        private void MaintainEnablements()
        {
            // OK is enabled only when the model reports the privilege set at the current combo
            // position as enabled; with SelectedIndex -1 the result is whatever the model returns
            // for -1.
            IDOK.IsEnabled = mModel.GetPrivilegeSetEnabled(IDC_ADDACCOUNT_PRIVILEGES_COMBO.SelectedIndex);
        }

        private void LoadUserOrGroupRadioButton()
        {
            // The model's group flag drives both radio buttons and the name label. The password
            // grid is refreshed afterwards because it is shown only when User is checked.
            bool isGroup = mModel.GetIsGroup();
            SetUserOrGroupRadioButton(isGroup);
            SetGroupLabel(isGroup);
            LoadPasswordGrid();
        }
        
        /// <summary>
        /// Both buttons are set explicitly; OnUserCheck and OnGroupCheck likewise clear the
        /// opposite button themselves.
        /// </summary>
        private void SetUserOrGroupRadioButton(bool isGroup)
        {
            if (isGroup)
            {
                IDC_ADDACCOUNT_GROUP_TYPE_RADIO_BUTTON.IsChecked = true;
                IDC_ADDACCOUNT_USER_TYPE_RADIO_BUTTON.IsChecked = false;
            }
            else
            {
                IDC_ADDACCOUNT_GROUP_TYPE_RADIO_BUTTON.IsChecked = false;
                IDC_ADDACCOUNT_USER_TYPE_RADIO_BUTTON.IsChecked = true;
            }
        }

        /// <summary>
        /// Exactly one of the two name labels is visible. Hidden, unlike Collapsed, keeps each
        /// label's layout space.
        /// </summary>
        private void SetGroupLabel(bool isGroup)
        {
            if (isGroup)
            {
                IDC_ADDACCOUNT_GROUP_NAME_STATIC.Visibility = Visibility.Visible;
                IDC_ADDACCOUNT_ACCOUNT_NAME_STATIC.Visibility = Visibility.Hidden;
            }
            else
            {
                IDC_ADDACCOUNT_GROUP_NAME_STATIC.Visibility = Visibility.Hidden;
                IDC_ADDACCOUNT_ACCOUNT_NAME_STATIC.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// wasHidden makes the MinHeight change happen only on a real transition. For a 40-high
        /// grid and MinHeight 300, collapsing a visible grid gives MinHeight 260 and shrinks Height
        /// by 40; showing it again restores MinHeight 300, which WPF then enforces on Height.
        /// </summary>
        private void LoadGroupUserGrid()
        {
            bool wasHidden = GroupUserGrid.Visibility == Visibility.Collapsed;
            int atSelectedIdx = IDC_AUTHENTICATED_VIA_COMBO.SelectedIndex;
            if (mModel.IsAccountTypeSupportUserAndGroup(atSelectedIdx))
            {
                GroupUserGrid.Visibility = Visibility.Visible;
                if (wasHidden) { MinHeight += GroupUserGrid.Height; }                
                if (mModel.IsMiraLorOrExternalType(atSelectedIdx))
                {
                    //  MiraLor and 'External' types don't get this label.
                    IDC_ADDACCOUNT_GROUP_OR_USER_STATIC.Visibility = Visibility.Hidden;
                } else
                {
                    IDC_ADDACCOUNT_GROUP_OR_USER_STATIC.Visibility = Visibility.Visible;
                }
                // The radio button captions come from the model and differ per account type.
                IDC_ADDACCOUNT_USER_TYPE_RADIO_BUTTON.Content = mModel.GetUserRadioButtonLabelString(atSelectedIdx);
                IDC_ADDACCOUNT_GROUP_TYPE_RADIO_BUTTON.Content = mModel.GetGroupRadioButtonLabelString(atSelectedIdx);
                // IsChecked is a nullable bool, so == true treats null as unchecked and shows the
                // account name label.
                if (IDC_ADDACCOUNT_GROUP_TYPE_RADIO_BUTTON.IsChecked == true)
                {
                    IDC_ADDACCOUNT_GROUP_NAME_STATIC.Visibility = Visibility.Visible;
                    IDC_ADDACCOUNT_ACCOUNT_NAME_STATIC.Visibility = Visibility.Hidden;
                }
                else
                {
                    IDC_ADDACCOUNT_GROUP_NAME_STATIC.Visibility = Visibility.Hidden;
                    IDC_ADDACCOUNT_ACCOUNT_NAME_STATIC.Visibility = Visibility.Visible;
                }
            }
            else
            {
                // When the type doesn't support both, the account name label is forced regardless
                // of the radio buttons, and OnOK likewise stores the account as not a group.
                GroupUserGrid.Visibility = Visibility.Collapsed;
                if (!wasHidden) { MinHeight -= GroupUserGrid.Height; Height -= GroupUserGrid.Height; }
                IDC_ADDACCOUNT_GROUP_NAME_STATIC.Visibility = Visibility.Hidden;
                IDC_ADDACCOUNT_ACCOUNT_NAME_STATIC.Visibility = Visibility.Visible;

            }
        }

        /// <summary>
        /// Each item's Tag is its list position. The model's current account type is converted to a
        /// list position by GetIndexByAccountType before it is selected.
        /// </summary>
        private void BuildAccountTypePopup()
        {
            IDC_AUTHENTICATED_VIA_COMBO.Items.Clear();
            {
                int nAcctTypes = mModel.GetNumberOfAccountTypeSets();
                for (int i = 0; i < nAcctTypes; ++i)
                {
                    System.Windows.Controls.ComboBoxItem comboBoxItemNew = new System.Windows.Controls.ComboBoxItem();
                    comboBoxItemNew.Content = mModel.GetAccountTypeName(i);
                    comboBoxItemNew.Tag = i;                    
                    IDC_AUTHENTICATED_VIA_COMBO.Items.Add(comboBoxItemNew);
                }
            }
            int accountIdx = mModel.GetAccountType();
            int selectedIdx  = mModel.GetIndexByAccountType(accountIdx);
            IDC_AUTHENTICATED_VIA_COMBO.SelectedIndex = selectedIdx;
        }

        /// <summary>
        /// The password grid appears only for MiraLor or External types with User checked. The same
        /// wasHidden test keeps MinHeight and Height from being changed twice.
        /// </summary>
        private void LoadPasswordGrid()
        {
            bool wasHidden = PasswordGrid.Visibility == Visibility.Collapsed;
            int atSelectedIdx = IDC_AUTHENTICATED_VIA_COMBO.SelectedIndex;
            if (mModel.IsMiraLorOrExternalType(atSelectedIdx))
            {
                if (IDC_ADDACCOUNT_USER_TYPE_RADIO_BUTTON.IsChecked == true)
                {
                    PasswordGrid.Visibility = Visibility.Visible;
                    if (wasHidden) { MinHeight += PasswordGrid.Height; }
                    IDC_ADDACCOUNT_EXPIREPASSWORD_CHECK.Visibility = Visibility.Visible;
                }
                else
                {
                    PasswordGrid.Visibility = Visibility.Collapsed;
                    if (!wasHidden) { MinHeight -= PasswordGrid.Height; Height -= PasswordGrid.Height; }
                    IDC_ADDACCOUNT_EXPIREPASSWORD_CHECK.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                PasswordGrid.Visibility = Visibility.Collapsed;
                if (!wasHidden) { MinHeight -= PasswordGrid.Height; Height -= PasswordGrid.Height; }
                IDC_ADDACCOUNT_EXPIREPASSWORD_CHECK.Visibility = Visibility.Hidden;
            }
        }
        /// <summary>
        ///     Load the popup to the combo box, making sure to synch the selection with the model
        /// </summary>
        private void BuildPrivilegeSetPopup()
        {
            // Cleared first so that the SelectionChanged events raised by Items.Clear and by
            // setting SelectedIndex below only call MaintainEnablements instead of rebuilding
            // again.
            mNeedComboBoxRebuild = false;
            IDC_ADDACCOUNT_PRIVILEGES_COMBO.Items.Clear();
            //  The first block is the privilege sets
            int nPrivilegeSets = mModel.GetNumberOfPrivilegeSets();
            // Items 0..n-1 sit at positions equal to the model's privilege set indices, so
            // SelectedIndex can be passed straight to the model in MaintainEnablements and OnOK.
            for (int i = 0; i < nPrivilegeSets; ++i)
            {
                System.Windows.Controls.ComboBoxItem comboBoxItemNew = new System.Windows.Controls.ComboBoxItem();
                comboBoxItemNew.Content = mModel.GetPrivilegeSetName(i);
                comboBoxItemNew.Selected += PrivilegeSetPopup_Selected;
                // Disabled sets stay listed but can't be chosen, and PrivilegeSetPopup_Selected
                // also ignores disabled items.
                comboBoxItemNew.IsEnabled = mModel.GetPrivilegeSetEnabled(i);
                comboBoxItemNew.Tag = i;
                IDC_ADDACCOUNT_PRIVILEGES_COMBO.Items.Add(comboBoxItemNew);
            }
            //  Add the separator 
            //  Note, we can't add a ComboBoxItem with Tag=-1, because selecting it would event a SelectionChanged() event which you can't catch directly.  
            //  Instead we add a Separator which fakes out the SelectionChanged() event.
            Separator separator = new Separator();
            // Tag -1 marks the separator, which PrivilegeSetPopup_Selected skips.
            separator.Tag = -1;
            separator.IsEnabled = false;
            IDC_ADDACCOUNT_PRIVILEGES_COMBO.Items.Add(separator);

            //  Add the 'Create new privilege set' string
            {
                System.Windows.Controls.ComboBoxItem comboBoxItemNew = new System.Windows.Controls.ComboBoxItem();
                comboBoxItemNew.Content = mModel.GetNewPrivilegeSetString();
                comboBoxItemNew.Selected += PrivilegeSetPopup_Selected;
                // The tag equals this item's position after n sets and the separator; with 3 sets
                // the items are 0-2, the separator is 3 and this entry is 4. The Selected handler
                // treats any tag the model calls invalid, other than -1, as this entry.
                comboBoxItemNew.Tag = nPrivilegeSets+1;
                IDC_ADDACCOUNT_PRIVILEGES_COMBO.Items.Add(comboBoxItemNew);
            }
            // An invalid index clears the selection to -1 and shows the model's 'unknown' text
            // beside the combo.
            mLastSelectedIdx = mModel.GetSelectedPrivilegeSet();
            if (mModel.IsPrivilegeSetIdxValid(mLastSelectedIdx))
            {
                PrivCombo_Label_Unknown.Content = "";
                PrivCombo_Label_Unknown.Visibility = System.Windows.Visibility.Hidden;
                IDC_ADDACCOUNT_PRIVILEGES_COMBO.SelectedIndex = mLastSelectedIdx;
            }
            else
            {
                //  This could be the last privilege set being edited.
                mLastSelectedIdx = -1;
                IDC_ADDACCOUNT_PRIVILEGES_COMBO.SelectedIndex = mLastSelectedIdx;
                PrivCombo_Label_Unknown.Content = mModel.GetUnknownLabelStr();
                PrivCombo_Label_Unknown.Visibility = System.Windows.Visibility.Visible;
            }
            // Called after the selection is set so the OK button matches it.
            MaintainEnablements();
        }

        /// <summary>
        /// Handles Selected on each privilege item. A valid tag is sent to the model at once rather
        /// than waiting for OK.
        /// </summary>
        private void PrivilegeSetPopup_Selected(Object sender, RoutedEventArgs e)
        {
            IDC_ADDACCOUNT_PRIVILEGES_COMBO.IsDropDownOpen = false;
            ComboBoxItem comboBoxItemNew = sender as ComboBoxItem;
            if (comboBoxItemNew.IsEnabled)
            {
                // The Tag holds the int stored in BuildPrivilegeSetPopup and is parsed back from
                // its string form.
                int n = Convert.ToInt32(comboBoxItemNew.Tag.ToString());
                if (mModel.IsPrivilegeSetIdxValid(n))
                {
                    mLastSelectedIdx = n;
                    mModel.SetSelectedPrivilegeSet(n);
                    PrivCombo_Label_Unknown.Visibility = System.Windows.Visibility.Hidden;
                }
                else if (n != -1) //  Not the separator
                {
                    //  The magic index value, so invoke the 'New privilege set...' dialog
                    mNeedComboBoxRebuild = true;
                    // The model returns the new set's index. If it is valid it becomes the model's
                    // selection. The flag makes the next SelectionChanged rebuild the list so the
                    // new set appears and the model's selection is shown again.
                    n = mModel.DoNewPrivilegeSet();
                    if (mModel.IsPrivilegeSetIdxValid(n))
                    {
                        //  The new, now-visible privilege set is to be treated as 'last selected'
                        mLastSelectedIdx = n;
                        mModel.SetSelectedPrivilegeSet(n);
                    }
                }
            }         
            // Marks the routed event handled so it goes no further.
            e.Handled = true;
        }

        /// <summary>
        /// Clears the group button so only one radio is checked, then refreshes the label and the
        /// password grid, which hides for groups.
        /// </summary>
        private void OnUserCheck(object sender, RoutedEventArgs e)
        {
            IDC_ADDACCOUNT_GROUP_TYPE_RADIO_BUTTON.IsChecked = false;
            SetGroupLabel(false);
            LoadPasswordGrid();
        }

        /// <summary>
        /// Mirror of OnUserCheck for the Group button.
        /// </summary>
        private void OnGroupCheck(Object sender, RoutedEventArgs e)
        {
            IDC_ADDACCOUNT_USER_TYPE_RADIO_BUTTON.IsChecked = false;
            SetGroupLabel(true);
            LoadPasswordGrid();
        }

        /// <summary>
        /// Both grids depend on the selected authentication type, so both are re-evaluated on every
        /// change.
        /// </summary>
        private void IDC_ADDACCOUNT_AUTHENTICATED_VIA_COMBO_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {            
            LoadGroupUserGrid();
            LoadPasswordGrid();
        }

        /// <summary>
        ///     This handles SelectionChanged() events for the PrivilegeSet ComboBox.  Tagged privilege sets trigger an alternate action.
        /// </summary>
        private void IDC_ADDACCOUNT_PRIVILEGES_COMBO_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Set when the 'new privilege set' entry was chosen. The rebuild reloads all sets,
            // including any new one, and reselects the model's current set.
            if (mNeedComboBoxRebuild)
            {
                mNeedComboBoxRebuild = false;
                BuildPrivilegeSetPopup();
            }
            else
            {
                MaintainEnablements();
            }
            e.Handled = true;
        }

        /// <summary>
        /// SpecifyCalcString gets the current text and returns true only when a new string should
        /// replace it. The box is then updated and its text selected; on false the text is left as
        /// it was.
        /// </summary>
        private void DoSpecifyAccountName(Object sender, RoutedEventArgs e)
        {
            string calcString = IDC_ADDACCOUNT_ACCOUNT_NAME_EDIT.Text;
            if (mModel.SpecifyCalcString(0, ref calcString))
            {
                IDC_ADDACCOUNT_ACCOUNT_NAME_EDIT.Text = calcString;
                IDC_ADDACCOUNT_ACCOUNT_NAME_EDIT.Focus();
                IDC_ADDACCOUNT_ACCOUNT_NAME_EDIT.SelectAll();
            }
        }

        private void DoSpecifyPassword(Object sender, RoutedEventArgs e)
        {
            string calcString = IDC_ADDACCOUNT_PASSWORD_EDIT.Text;
            if (mModel.SpecifyCalcString(1, ref calcString))
            {
                IDC_ADDACCOUNT_PASSWORD_EDIT.Text = calcString;
                IDC_ADDACCOUNT_PASSWORD_EDIT.Focus();
                IDC_ADDACCOUNT_PASSWORD_EDIT.SelectAll();
            }
        }

        #region ComboBox Eaters
        /// <summary>
        /// Space opens a closed drop-down. Escape, Enter, Alt combinations and Tab pass through,
        /// and every other key reaching this handler is swallowed, so typing can't change the
        /// selection.
        /// </summary>
        private void OnPrivilegeSetComboPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space && IDC_ADDACCOUNT_PRIVILEGES_COMBO.IsDropDownOpen == false)
            {
                IDC_ADDACCOUNT_PRIVILEGES_COMBO.IsDropDownOpen = true;
                e.Handled = true;                
            } else if ((e.Key == Key.Escape) || (e.Key == Key.Enter))
            {
                e.Handled = false;
            } else if ((Keyboard.Modifiers & ModifierKeys.Alt)== ModifierKeys.Alt)
            {
                e.Handled = false;
            }
            else if (e.Key != Key.Tab)
            {
                e.Handled = true;
            }          
        }
        #endregion
        #region CalcTextBox checking
        /// <summary>
        ///     Check whether the calc edit boxes hold good strings when the focus leaves them.
        /// </summary>
        private void PreviewMouseUpHandler(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {            
            // Validation runs on mouse up unless focus is on the Cancel button.
            if (System.Windows.Input.Keyboard.FocusedElement != null && System.Windows.Input.Keyboard.FocusedElement != IDCANCEL)
            {
                FMUtils.CheckAndValidateCalcTextBoxes(this, mModel, false);
            }
        }
        private void PreviewKeyUpHandler(object sender, KeyEventArgs e)
        {
            // Validation also runs when a Tab key release reaches this handler while an element
            // has keyboard focus.
            if (e.Key == Key.Tab && System.Windows.Input.Keyboard.FocusedElement != null)
            {
                FMUtils.CheckAndValidateCalcTextBoxes(this, mModel, false);
            }
        }
        #endregion
        #region OK/Cancel
        /// <summary>
        /// Writes to the model in a set order: group flag, account type, name, then password and
        /// must-change flag only while the password grid is visible, then privilege set, then Save.
        /// A failed Save leaves the dialog open with the name selected.
        /// </summary>
        private void OnOK(object sender, RoutedEventArgs e)
        {
            //  Take the changes off the dialog and tell the model to take a look
            if (GroupUserGrid.Visibility == Visibility.Visible)
            {
                if (IDC_ADDACCOUNT_GROUP_TYPE_RADIO_BUTTON.IsChecked == true)
                {
                    mModel.SetGroup(true);
                }
                else
                {
                    mModel.SetGroup(false);
                }
            }
            else
            {
                mModel.SetGroup(false);
            }
            
            int selectedIdx = IDC_AUTHENTICATED_VIA_COMBO.SelectedIndex;
            mModel.SetAccountTypeByIndex(selectedIdx);
            string calcString = IDC_ADDACCOUNT_ACCOUNT_NAME_EDIT.Text;
            mModel.SetCalcString(0, ref calcString); // account name

            if (PasswordGrid.Visibility == Visibility.Visible)
            {
                calcString = IDC_ADDACCOUNT_PASSWORD_EDIT.Text;
                mModel.SetCalcString(1, ref calcString); //password

                bool setEnabled = (bool)IDC_ADDACCOUNT_EXPIREPASSWORD_CHECK.IsChecked;
                mModel.SetUserMustChange(setEnabled);
            }

            int prevPrivIdx, newSelectedIdx;
            prevPrivIdx = mModel.GetSelectedPrivilegeSet();
            newSelectedIdx = IDC_ADDACCOUNT_PRIVILEGES_COMBO.SelectedIndex;
            // -1 and the 'new privilege set' position are not valid indices, so in those cases the
            // model keeps its earlier selection.
            if (mModel.IsPrivilegeSetIdxValid(newSelectedIdx) && newSelectedIdx != prevPrivIdx)
            {
                mModel.SetSelectedPrivilegeSet(newSelectedIdx);
            }
            if (mModel.Save())
            {
                DialogResult = true;
                // DialogResult true reports success to whoever showed the dialog modally.
                System.Windows.Window.GetWindow(this).Close();
            }
            else
            {
                IDC_ADDACCOUNT_ACCOUNT_NAME_EDIT.Focus();
                IDC_ADDACCOUNT_ACCOUNT_NAME_EDIT.SelectAll();
            }
        }

        /// <summary>
        /// No form fields are written, but privilege-set choices already sent to the model by
        /// PrivilegeSetPopup_Selected are not reverted here.
        /// </summary>
        private void OnCancel(object sender, RoutedEventArgs e)
        {
            System.Windows.Window.GetWindow(this).Close();
        }
        #endregion
    }
}
