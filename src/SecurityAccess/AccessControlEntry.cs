/*
 * Wraps one account of a security model, identified by a string key, as a bindable item for a WPF
 * view. Almost every property reads straight through the model on each get, and setters write back
 * through it and then raise PropertyChanged for every property whose value may follow from the
 * change. The privilege set list, its "new item" flag and two events are static, so all live
 * entries share them. A privilege set pick on one entry is broadcast and applied by every selected
 * entry. Entries subscribe to the static events in the constructor and must be disposed to
 * unsubscribe.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;

namespace WindowsUI.SecurityAccess
{
    /// <summary>
    /// Each property named here is evaluated by a call into the model, so the debugger display
    /// depends on the model answering for this key.
    /// </summary>
    [DebuggerDisplay("Name = {Name}, AccountType = {AccountType}, PrivilegeSet = {PrivilegeSet}, Description = {Description}, AuthenticationOrder = {AuthenticationOrder}, IsActive = {IsActive}, IsSelected = {IsSelected}, IsGroup = {IsGroup}")]
    public class AccessControlEntry : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// The only per-instance UI state kept outside the model; it decides whether this entry
        /// applies privilege set changes broadcast by any entry.
        /// </summary>
        private bool isSelected;

        /// <summary>
        /// Carries the chosen privilege set name to every subscribed entry through the static
        /// PrivilegeSetChanged event.
        /// </summary>
        private class PrivilegeSetEventArgs : EventArgs
        {
            public string NewPrivilegeSet { get; set; }
        }

        /// <summary>
        /// Set by UpdatePrivilegeSets; when true the shared list ends with a blank item and the
        /// new-item text, so its last two indexes are not real privilege sets.
        /// </summary>
        private static bool IsNewPrivilegeSetItemAvailable = false;
        /// <summary>
        /// The model is checked before the key, so with both null the model error is thrown. The
        /// key is rejected when null, empty or whitespace, and authOrder is rejected when 0 because
        /// it is 1-based.
        /// </summary>
        public AccessControlEntry(string key, uint authOrder, ISecurityAccessManagedModel model)
        {
            if (model == null)
                throw new ArgumentNullException(nameof(model));

            Model = model;

            if (key == null)
                throw new ArgumentNullException(nameof(key));

            Key = key;

            if (string.IsNullOrWhiteSpace(Key))
            {
                throw new ArgumentOutOfRangeException(nameof(key), key, "User Account key cannot be null, empty, or consist only of whitespace");
            }

            if (authOrder == 0)
            {
                throw new ArgumentOutOfRangeException(nameof(authOrder), authOrder, "Authentication Order must be 1-indexed.");
            }

            AuthenticationOrder = authOrder;
            // Captured at construction so that RefreshPrivilegeSetAsync posts back to the
            // constructing thread; where Current is null, later refreshes do nothing.
            SynchronizationContext = SynchronizationContext.Current;
            // These static events hold a reference to this entry, which keeps it reachable and
            // receiving notifications until Dispose removes the handlers.
            PrivilegeSetChanged += AccessControlEntry_PrivilegeSetChanged;
            PrivilegeSetListChanged += AccessControlEntry_PrivilegeSetListChanged;
        }

        private ISecurityAccessManagedModel Model { get; set; }

        public string Key { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Built once on first use of the type and shared by all entries.
        /// </summary>
        public static string[] SwitchableAccountTypes { get; } = {
            Strings.GetLocalizedFMString(FMStringIDs.kAccountTypeMiraLorStrID),
            Strings.GetLocalizedFMString(FMStringIDs.kAccountTypeExternalStrID)
        };

        public string Name
        {
            // Read from the model on every access, so a rename in the model shows on the next get
            // or notification.
            get { return Model.GetAccountName(Key); }
        }

        public string DisplayName 
        { 
            get { return this.Name; }
        }
        public AccountType AccountType
        {
            get
            {
                // The raw model value may carry a group flag in its lowest bit, which the
                // conversion strips for most types.
                var dracoAccountType = Model.GetAccountType(Key);
                return this.ConvertFromDracoAccountType(dracoAccountType);
            }
            set
            {
                // The conversion reads IsGroup from the model, so the group flag of the account is
                // kept in the raw value written back.
                var newAccountType = this.ConvertToDracoAccountType(value);

                // Comparing raw values means that re-setting the same type raises no
                // notifications.
                if (Model.GetAccountType(Key) != newAccountType)
                {
                    Model.SetAccountType(Key, newAccountType);
                    // Raises notifications for every property derived from the account type, from
                    // labels to password status.
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("AccountType"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("AccountTypeDisplayName"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsAccountTypeSwitchable"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SwitchableAccountTypes"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FilteredAccountTypeIndex"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsGroupSwitchable"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsGroup"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("AccountNameLabel"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("AccountNameTooltip"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DisplayName"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsFmid"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PasswordDetailsSectionVisibility"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PasswordStatus"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PasswordDisplayString"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsPasswordStatusWarning"));
                }
            }
        }

        public string AccountTypeDisplayName
        {
            get { return Model.GetAccountTypeName(Key); }
        }

        /// <summary>
        /// Shared by all entries; it stays null until UpdatePrivilegeSets runs, which the index
        /// getter and setter trigger lazily.
        /// </summary>
        public static List<string> PrivilegeSetList { get; set; }

        public int PrivilegeSetIndex
        {
            get
            {
                // Loads the shared list on first use, using this entry's model for all entries.
                if ((PrivilegeSetList == null) || (PrivilegeSetList.Count == 0))
                {
                    UpdatePrivilegeSets( Model );
                }

                // Returns -1 when the current privilege set is not in the list. For example, with
                // list A, B, blank, new-item and PrivilegeSet B, the result is 1.
                return PrivilegeSetList.FindIndex(ps => this.PrivilegeSet == ps);
            }
            set
            {
                if ((PrivilegeSetList == null) || (PrivilegeSetList.Count <= 0))
                {
                    UpdatePrivilegeSets( Model );
                }

                // With the two extra items, any index from Count-2 upward opens the new privilege
                // set dialog; for a list of four items, indexes 2 and 3 do so and assign nothing.
                if (IsNewPrivilegeSetItemAvailable && value >= (PrivilegeSetList.Count - 2))
                {
                    this.LaunchNewPrivilegeSetDialog();
                    return;
                }

                // Out-of-range values such as -1 are ignored without notification.
                if (value >= 0 && value < PrivilegeSetList.Count)
                {
                    // Broadcasts instead of setting this entry directly: every subscribed entry
                    // receives it, each selected one applies it, and any unselected entry, this
                    // one included, ignores it.
                    PrivilegeSetChanged?.Invoke(this, new PrivilegeSetEventArgs { NewPrivilegeSet = PrivilegeSetList[value] });
                }
            }
        }

        public string Description
        {
            // The boolean picks the model's single-line form; here the full description is
            // requested.
            get { return Model.GetAccountDescription(Key, false); }
        }

        public string SingleLineDescription
        {
            get { return Model.GetAccountDescription(Key, true); }
        }

        /// <summary>
        /// Fixed at construction and never changed by this class.
        /// </summary>
        public uint AuthenticationOrder
        {
            get;
            private set;
        }

        public bool IsActive
        {
            get
            {
                return Model.GetEnabled(Key);
            }
            set
            {
                // Compares with the model's current value, so no write or notification happens
                // when it already matches.
                if (IsActive != value)
                {
                    Model.SetEnabled( Key, value );
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsActive"));
                }
            }
        }

        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                if (isSelected != value)
                {
                    isSelected = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsSelected"));
                }
            }
        }
        
        /// <summary>
        /// Maps 0 to LocalFile and 1 to ExternalServer; success is judged by reading the index
        /// back. An index of 5 changes nothing and returns false, while a matching index returns
        /// true without writing.
        /// </summary>
        public bool SetFilteredAccountTypeIndex(int index)
        {
            var setSucceeded = true;

            if (FilteredAccountTypeIndex != index)
            {
                switch (index)
                {
                    case 0:
                        this.AccountType = AccountType.LocalFile;
                        break;
                    case 1:
                        this.AccountType = AccountType.ExternalServer;
                        break;
                }

                setSucceeded = FilteredAccountTypeIndex == index;
            }

            return setSucceeded;
        }

        /// <summary>
        /// Returns true without touching the model when the name is unchanged.
        /// </summary>
        public bool SetName(string name)
        {
            bool setSucceeded = true;

            if (this.Name != name)
            {
                setSucceeded = Model.SetAccountName( Key, name );

                // For MiraLorID accounts only the model's result decides success. The name read
                // back is not compared.
                if (this.AccountType != AccountType.MiraLorID)
                {
                    // For all other types both the model's result and a read-back of the name must
                    // agree.
                    setSucceeded &= this.Name == name;
                }

                // Raised whether or not the rename succeeded, so the view re-reads the name the
                // model now holds.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Name"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DisplayName"));
            }

            return setSucceeded;
        }

        /// <summary>
        /// The result comes only from reading the description back from the model after the write.
        /// </summary>
        public bool SetDescription(string description)
        {
            bool setSucceeded = true;

            if (this.Description != description)
            {
                Model.SetAccountDescription(Key, description);
                setSucceeded = this.Description == description;

                PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( "Description" ) );
                PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( "SingleLineDescription" ) );
            }

            return setSucceeded;
        }
        public bool IsGuest
        {
            get
            {
                return Model.IsGuestAccount(Key);
            }
        }

        /// <summary>
        /// Reads the group flag from the model; the setter writes only on a real change and then
        /// notifies the properties listed below.
        /// </summary>
        public bool IsGroup
        {
            get
            {
                return Model.IsGroup(Key);
            }
            set
            {
                if (this.IsGroup != value)
                {
                    Model.SetGroup( Key, value );
                    
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsGroup"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("AccountType"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("AccountNameLabel"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("AccountNameTooltip"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DisplayName"));
                }
            }
        }

        public bool IsGroupSwitchable
        {
            get
            {
                return Model.IsGroupSwitchable(Key);
            }
        }

        public bool IsAccountTypeSwitchable
        {
            // Only External Server and non-guest local accounts can be switched
            get { return (this.AccountType == AccountType.ExternalServer) || ((this.AccountType == AccountType.LocalFile) && !this.IsGuest); }
        }

        /// <summary>
        /// Pairs with SetFilteredAccountTypeIndex, which accepts the same 0 and 1 values.
        /// </summary>
        public int FilteredAccountTypeIndex
        {
            // Every type but ExternalServer maps to 0, including guest, MiraLorID and group types.
            get { return (this.AccountType == AccountType.ExternalServer) ? 1 : 0; }
        }

        public string AccountNameLabel => Model.GetAccountNameLabel(Key);

        public string AccountNameTooltip => Model.GetAccountNameTooltip(Key);
        
        public bool IsFmid => this.AccountType == AccountType.MiraLorID;

        /// <summary>
        /// Hidden keeps the layout space and Collapsed gives it up. ExternalServer and guest
        /// accounts get Hidden, non-guest LocalFile accounts get Visible, and every other type,
        /// MiraLorID for one, gets Collapsed.
        /// </summary>
        public System.Windows.Visibility PasswordDetailsSectionVisibility
        {
            get
            {
                if (this.AccountType == AccountType.ExternalServer || (this.IsGuest))
                {
                    return System.Windows.Visibility.Hidden;
                }
                else if (this.AccountType == AccountType.LocalFile)
                {
                    return System.Windows.Visibility.Visible;
                }

                return System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Changing the force-expire flag also raises notifications for the three password status
        /// properties read from the model.
        /// </summary>
        public bool IsPasswordForceExpire
        {
            get { return Model.GetForceExpire(Key); }
            set 
            {
                if (this.IsPasswordForceExpire != value)
                {
                    Model.SetForceExpire( Key, value );
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsPasswordForceExpire"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PasswordStatus"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PasswordDisplayString"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsPasswordStatusWarning"));
                }
            }
        }

        public LocalAccountPasswordStatus PasswordStatus
        {
            get { return Model.GetPasswordStatus(Key); }
        }

        public string PasswordDisplayString
        {
            get { return Model.GetPasswordDisplayString( Key ); }
        }

        public bool IsPasswordStatusWarning
        {
            get { return Model.IsPasswordDisplayWarningColor( Key ); }
        }

        public bool IsAccountEditable => Model.IsAccountEditable(Key);

        public bool IsAccountRenamable => Model.IsAccountRenamable(Key);

        public bool IsAccountDuplicatable => Model.IsAccountDuplicatable(Key);

        public bool IsAccountDeletable => Model.IsAccountDeletable(Key);

        /// <summary>
        /// Replaces the shared list with a new instance and recomputes the new-item flag, then
        /// tells every subscribed entry to refresh its list, name and index bindings.
        /// </summary>
        public static void UpdatePrivilegeSets(ISecurityAccessManagedModel model)
        {
            if (model == null)
                throw new ArgumentNullException(nameof(model));
            
            PrivilegeSetList = new List<string>(model.GetPrivilegeNames());
            IsNewPrivilegeSetItemAvailable = model.IsFullAccessMode();

            if (IsNewPrivilegeSetItemAvailable)
            {
                // The blank item comes before the new-item text; the index setter depends on both
                // being the last two items.
                PrivilegeSetList.Add( string.Empty );
                PrivilegeSetList.Add( NewPrivilegeSetItemText );
            }

            PrivilegeSetListChanged?.Invoke(model, new EventArgs());
        }

        /// <summary>
        /// The setter is private and runs only from the PrivilegeSetChanged handler; it skips
        /// unchanged and blank values, so the blank list item is never assigned.
        /// </summary>
        public string PrivilegeSet
        {
            get
            {
                return Model.GetPrivilegeName(Key);
            }
            private set
            {
                if (value == PrivilegeSet || string.IsNullOrWhiteSpace(value))
                {
                    return;
                }

                Model.SetPrivilegeName(Key, value);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PrivilegeSet"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PrivilegeSetIndex"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsPasswordStatusWarning"));

                // Double check in case the call did not make it back to us,
                // like when we call Model.SetPrivilegeName(Key, X) we expect
                // to have Model.GetPrivilegeName(X) to be returned here. But 
                // sometimes the privilege set is a combined one, so GetPrivilegeName
                // returns the name of some other Privilege set.
                RefreshPrivilegeSetAsync();
            }
        }

        /// <summary>
        /// Static, so one call to UpdatePrivilegeSets reaches every entry that has not been
        /// disposed.
        /// </summary>
        static event EventHandler PrivilegeSetListChanged;

        /// <summary>
        /// Re-raises the three list-dependent property names so each bound view re-reads them from
        /// the shared list and the model.
        /// </summary>
        void AccessControlEntry_PrivilegeSetListChanged(object sender, EventArgs e)
        {
            PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( "PrivilegeSetList" ) );
            PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( "PrivilegeSet" ) );
            PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( "PrivilegeSetIndex" ) );
        }

        /// <summary>
        /// Static, so one index change on any entry reaches every entry that has not been disposed.
        /// </summary>
        static event EventHandler<PrivilegeSetEventArgs> PrivilegeSetChanged;

        /// <summary>
        /// Applies the broadcast name only when this entry is selected and differs, so a
        /// multi-selection takes one pick together.
        /// </summary>
        void AccessControlEntry_PrivilegeSetChanged(object sender, PrivilegeSetEventArgs e)
        {
            if (this.IsSelected && this.PrivilegeSet != e.NewPrivilegeSet)
            {
                this.PrivilegeSet = e.NewPrivilegeSet;
            }
        }
        /// <summary>
        /// Returns the model's dialog result; the notifications below are raised whether or not the
        /// dialog succeeded.
        /// </summary>
        public bool LaunchSetPasswordDialog()
        {
            var passwordDialogResult = Model.LaunchPasswordDialog( Key );

            // Update the password side notes
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PasswordDisplayString"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PasswordStatus"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsPasswordStatusWarning"));

            // Also update the force expire field if neccessary
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsPasswordForceExpire"));
            return passwordDialogResult;
        }

        /// <summary>
        /// Does not reload the shared list; it only raises notifications so the views re-read it
        /// and this entry's privilege set.
        /// </summary>
        public bool LaunchEditPrivilegeSetDialog()
        {
            var editPrivilegeDialogResult = Model.LaunchEditPrivilegeDialog( Key );
            // Update the current list item to match it's new state
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PrivilegeSetList"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PrivilegeSet"));
            return editPrivilegeDialogResult;
        }

        /// <summary>
        /// Reached from the index setter when the new-item entry is picked.
        /// </summary>
        public bool LaunchNewPrivilegeSetDialog()
        {
            var result = Model.LaunchNewPrivilegeDialog(Key);

            if (result)
            {
                // Broadcasts this entry's privilege set as read after the dialog, so other
                // selected entries take the same set.
                PrivilegeSetChanged?.Invoke(this, new PrivilegeSetEventArgs { NewPrivilegeSet = this.PrivilegeSet });
            }

            // Runs whatever the dialog result, reloading the shared list for every entry and then
            // posting a late PrivilegeSet refresh.
            UpdatePrivilegeSets(Model);
            RefreshPrivilegeSetAsync();

            return result;
        }

        public void LaunchUserDataDialog()
        {
            Model.LaunchUserDataDialog( Key );
        }

        /// <summary>
        /// Types from LocalFile through ExternalServer, Amazon and Google pass unchanged; any other
        /// raw value has its lowest bit cleared, so 7 becomes 6 and 6 stays 6.
        /// </summary>
        private AccountType ConvertFromDracoAccountType(int dracoAccountType)
        {
            //Local, External, Amazon and Google accounts keep their account type as is
            //For everything else clear the lowest bit (the group flag)
            if ((dracoAccountType >= (int)AccountType.LocalFile && dracoAccountType <= (int)AccountType.ExternalServer)
                || (dracoAccountType == (int)AccountType.Amazon)
                || (dracoAccountType == (int)AccountType.Google))
            {
                return (AccountType)dracoAccountType;
            }

            return (AccountType)(dracoAccountType & ~1);
        }

        /// <summary>
        /// Other types get 1 added when the model currently reports a group, so a type of 6 becomes
        /// 7 for a group.
        /// </summary>
        private int ConvertToDracoAccountType(AccountType accountType)
        {
            // local/external : 0 1
            if ((accountType >= AccountType.LocalFile && accountType <= AccountType.ExternalServer) || (accountType == AccountType.Amazon) || (accountType == AccountType.Google))
            {
                return (int)accountType;
            }
            // other : odd/even
            return (int)accountType + ((accountType != AccountType.ExternalServer) &&  IsGroup ? 1 : 0);
        }

        /// <summary>
        /// The group flag is set before the name; when the rename fails only the group flag is
        /// restored, because the name was not changed.
        /// </summary>
        public bool SetAccountNameAndGroup(string accountName, bool isGroup)
        {
            var wasGroup = IsGroup;
            IsGroup = isGroup;

            var nameSet = SetName(accountName);

            if (!nameSet)
            {
                IsGroup = wasGroup;
            }

            return nameSet;
        }

        /// <summary>
        /// Holds SynchronizationContext.Current from the constructor, and may be null.
        /// </summary>
        SynchronizationContext SynchronizationContext { get; set; }

        /// <summary>
        /// Post returns at once, so the PrivilegeSet notification runs later on the captured
        /// context, after the current call has finished and the model may report a combined set.
        /// </summary>
        private void RefreshPrivilegeSetAsync()
        {
            SendOrPostCallback doOnMainThread = (o) =>
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PrivilegeSet"));
            };
            SynchronizationContext?.Post(doOnMainThread, null);
        }

        /// <summary>
        /// Initialised once per type and appended as the last item of the shared list in full
        /// access mode.
        /// </summary>
        private static readonly string NewPrivilegeSetItemText = Strings.GetLocalizedFMString(FMStringIDs.kNewPrivilegesMenuItemStrID);


        /// <summary>
        /// Needed to drop this entry from the static events; without it the entry stays reachable
        /// and keeps reacting.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only removes the two static event handlers; with disposing false it does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                PrivilegeSetChanged -= AccessControlEntry_PrivilegeSetChanged;
                PrivilegeSetListChanged -= AccessControlEntry_PrivilegeSetListChanged;
            }
        }
    }
}
