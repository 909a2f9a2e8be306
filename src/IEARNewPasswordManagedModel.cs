using System.Security;

namespace WindowsUI
{
    /// <summary>
    /// We have this interface because our model,  EARNewPasswordManagedModel,
    /// is in .net and we want to call it from C# so we can use WPF and WinForms files.
    /// 
    /// This interface is used when a solution is created with "Reset password on first
    /// open" untheck and wants to encrypt the data in the file.
    /// </summary>
    public interface IEARNewPasswordManagedModel
    {
        /// <summary>
        /// The password is set as a SecureString but read back as a plain string.
        /// </summary>
        string GetEncryptionPassword();

        void SetEncryptionPassword(SecureString toThis);

        string GetPasswordHint();

        void SetPasswordHint(string toThis);

        /// <summary>
        /// Rates a candidate password before it is committed.
        /// </summary>
        string GetPaswordQuality(string proposedPassword);

        /// <summary>
        /// Text to show when Caps Lock is on while the user types a password.
        /// </summary>
        string GetCapsLockMsg();
    };

}
