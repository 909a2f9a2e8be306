/*
 * Declares what a security-access dialog asks of its model: the dialog's lifecycle from
 * initialization to a save or cancel exit, with change tracking; a filter menu; per-account
 * properties addressed by a string key; creating, duplicating, deleting and moving accounts; user
 * and group lookups; permission checks; and saved column widths. Initialization and filter-menu
 * selection each pair a plain call with an Is...Async query that takes the same arguments.
 * BeginAsyncWaiting and EndAsyncWaiting are separate calls, so a caller must balance them.
 */
using System;

namespace WindowsUI.SecurityAccess
{
    public interface ISecurityAccessManagedModel
    {
        bool IsFinishInitializationAsync();

        bool FinishInitialization();

        string GetDialogTitle();

        void ShowContextualHelp();

        bool PromptToFixEmptyAdminPassword();

        bool PromptOnExitIfNeeded();

        void ShowAdvancedSecurityDialog();

        bool HasUserMadeChanges();

        bool AllowDiscardChanges();

        bool ExitWithSave();

        bool ExitWithCancel();

        /// <summary>
        /// Each tuple pairs an account key string with a uint, and the rest of this interface takes
        /// such a string as its key parameter.
        /// </summary>
        Tuple<string, uint>[] GetAccountKeysAndOrdering();
        string[] GetPrivilegeNames();

        string[] GetFilterMenuNames();
        string GetFilterMenuDescription();
        bool IsWarningFilterMenuDescription();
        int GetFilterMenuSelectedIndex();
        void SetFilterMenuSelectedIndex(int menuIndex);
        /// <summary>
        /// Takes the same menu index as SetFilterMenuSelectedIndex, so a caller can ask about a
        /// selection before making it.
        /// </summary>
        bool IsSetFilterMenuSelectedIndexAsync(int menuIndex);
        string GetAccessListPlaceholderText();

        bool IsAccountTypeColumnVisible();

        bool IsOAuthAccount(string key);
        bool IsAdminAccount(string key);
        bool IsGuestAccount(string key);

        bool IsCurrentUserTeamManager();

        void LaunchXac(string key);

        int GetAccountType(string key);
        void SetAccountType(string key, int type);
        string GetAccountTypeName(string key);

        bool IsGroupSwitchable(string key);
        bool IsGroup(string key);
        void SetGroup(string key, bool isGroup);

        string GetAccountName(string key);
        /// <summary>
        /// Unlike the other setters, renaming returns a bool, so a caller can act on its outcome.
        /// </summary>
        bool SetAccountName(string key, string name);
        string GetAccountNameLabel(string key);
        string GetAccountNameTooltip(string key);
        string GetFMIDAccountGuid(string key);
        /// <summary>
        /// Returns one of the three LocalAccountPasswordStatus values declared at the end of this
        /// file.
        /// </summary>
        LocalAccountPasswordStatus GetPasswordStatus(string key);

        bool LaunchPasswordDialog(string key);
        string GetPasswordDisplayString(string key);
        bool IsPasswordDisplayWarningColor(string key);
        bool GetForceExpire(string key);
        void SetForceExpire(string key, bool forceExpire);
        bool GetEnabled(string key);
        void SetEnabled(string key, bool isEnabled);
        string GetPrivilegeName(string key);
        void SetPrivilegeName(string key, string privName);

        string GetPrivilegeDescription(string key);
        bool LaunchEditPrivilegeDialog(string key);
        bool LaunchNewPrivilegeDialog(string key);
        void LaunchUserDataDialog(string key);

        /// <summary>
        /// The stripNewlines flag picks between the description as stored and a form without line
        /// breaks.
        /// </summary>
        string GetAccountDescription(string key, bool stripNewlines);
        void SetAccountDescription(string key, string description);

        /// <summary>
        /// Returns a string, the same type as the keys the per-account members take.
        /// </summary>
        string CreateAccountItem();

        bool DeleteAccountItems(string[] keys);
        string DuplicateAccountItem(string key);
        bool MoveAccountItem(string fromKey, string toKey);

        FmidSecurityPrincipal[] GetFmidUsersAndGuids(bool getExternal, string filter);
        FmidGroup[] GetFmidGroupsAndGuids(bool getExternal, string filter);
        int GetFmidAuthenticationType(string guid);
        string GetFmidDescriptionForGroup(string groupID);

        bool IsFullAccessMode();
        bool CanManageAdvancedSecurity();

        /// <summary>
        /// Editing, renaming, duplicating and deleting are each checked on their own per key, so
        /// allowing one does not imply another.
        /// </summary>
        bool IsAccountEditable(string key);
        bool IsAccountRenamable(string key);
        bool IsAccountDuplicatable(string key);
        bool IsAccountDeletable(string key);

        void BeginAsyncWaiting();
        void EndAsyncWaiting();

        /// <summary>
        /// The caller passes in its own default width, so the fallback is chosen at each call site.
        /// </summary>
        int ReadColumnWidth(string colName, int defaultWidth);
        void WriteColumnWidth(string colName, int width);
    }

    public enum LocalAccountPasswordStatus
    {
        Empty,
        Expired,
        Set,
    }
}
