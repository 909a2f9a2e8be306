using System;
using System.Security;

namespace WindowsUI
{
    /// <summary>
    /// We have this interface because our model,  NewLoginManagedModel,
    /// is in .net and we want to call it from C# so we can use WPF and WinForms files.
    /// 
    /// This interface is used for the user login dialog.
    /// </summary>
    // 101019.
    public interface INewLoginManagedModel
    {
        /// <summary>
        /// 101019, Decouples the ""Welcome to MiraLor for iPad" and the
        /// "LocHlpHlpr" code still.
        /// </summary>
        void GetFileName(out string fileName);

        /// <summary>
        /// The get and set pairs hold the credentials being entered.
        /// </summary>
        void GetUsername(out string userName);

        void SetUsername(string name);
        
        void GetPassword(out string password);

        void SetPassword(string password);

        bool GetGuestEnabled();

        bool GetAllowCredentials();

        void SetAllowCredentials(bool val);

        /// <summary>
        /// Connection type as an int code.
        /// </summary>
        int GetConnectionType();

        void LoginAsGuest();

        void GetDialogTitle(out string title);

        void GetDialogText(out string text);

        void GetDialogButton(out string buttonText);

        void GetHostNameLabelString(out string hostname);

        /// <summary>
        /// window is the owner handle for the security UI.
        /// </summary>
        void OnSecurityIcon(IntPtr window);

        void SetOAuthUsed(bool val);

        bool IsOAuthLoginRequired();

        /// <summary>
        /// Returns whether the password change succeeded.
        /// </summary>
        bool PerformPasswordChange();
        
        int GetDialogType();

        // Doesn't prompt for login, validates user's username and password.
        int PerformValidation();
        void AddToKeyChainWrapper();
        bool IsProAdvanced();
        // Doesn't prompt for login, gets the maximum username length.
        int GetMaxNameLen();
        /// <summary>
        /// Alert shown when input exceeds GetMaxNameLen.
        /// </summary>
        void TextLengthAlert();


    }
}
