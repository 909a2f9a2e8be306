/*
 * Declares the calls a UI makes on an add-account model, and inherits the calc-string calls of
 * ICalcValidationWrapper. Privilege sets and account types are each addressed by an integer index,
 * and each has a count getter that bounds that index. The UI reads names and flags by index,
 * records choices through the setters, and calls Save at the end to commit.
 */
using System;

namespace WindowsUI
{
    /// <summary>
    /// 101140 + 101192: Add users UI
    /// Cross-platform Interface C# class to wrap internal model for AddAccountManagedModel and ListUsersNewAccountManagedModel
    /// </summary>
    public interface IAddAccountManagedModelWrapper : ICalcValidationWrapper
    {
        //Privilege Sets
        int GetNumberOfPrivilegeSets();
        /// <summary>
        /// whichIdx is meant to fall below GetNumberOfPrivilegeSets; IsPrivilegeSetIdxValid lets a
        /// caller test an index before using it.
        /// </summary>
        string GetPrivilegeSetName(int whichIdx);
        bool GetPrivilegeSetEnabled(int whichIdx);
        int GetSelectedPrivilegeSet();
        bool SetSelectedPrivilegeSet(int whichIdx);
        bool IsPrivilegeSetIdxValid(int whichIdx);
        string GetUnknownLabelStr();
        string GetNewPrivilegeSetString();

        int DoNewPrivilegeSet();

        bool GetUserMustChange();
        void SetUserMustChange(bool toThis);


        //Account Type
        int GetNumberOfAccountTypeSets();
        string GetAccountTypeName(int whichIdex);
        int GetAccountType();
        /// <summary>
        /// Turns an account-type value, such as one from GetAccountType, into the index that the
        /// index-based account-type calls take.
        /// </summary>
        int GetIndexByAccountType(int accountType);
        bool IsAccountTypeSupportUserAndGroup(int index);
        bool IsMiraLorOrExternalType(int index);
        string GetUserRadioButtonLabelString(int index);
        string GetGroupRadioButtonLabelString(int index);
        bool GetIsGroup();
        void SetGroup(bool isGroup);
        void SetAccountTypeByIndex(int index);

        /// <summary>
        /// The bool result reports the outcome of the commit.
        /// </summary>
        bool Save();
    }

}
