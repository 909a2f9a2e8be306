using System.Security;

namespace WindowsUI
{
    /// <summary>
    /// We have this interface because our model,  EAROpenManagedModel,
    /// is in .net and we want to call it from C# so we can use WPF and WinForms files.
    /// 
    /// This interface is used when the open document detects a file with data encrypted under a password
    /// that can be changed. See the EAROpenManagedModel class for usage details, OpenFile_Header.cpp
    /// and OpenFile_Container.cpp for calls into the model, and EAROpenManagedModel.cpp for the
    /// implementation of this interface.
    /// </summary>


    public interface IEAROpenManagedModel
    {
        /// <summary>
        /// Text for the dialog that asks for the encryption password when opening a file.
        /// </summary>
        string GetDialogPreamble();

        string GetHint();

        /// <summary>
        /// The password is passed as a SecureString rather than a plain string.
        /// </summary>
        void SetEncryptionPassword(SecureString toThis);

        string GetCapsLockMsg();

        /// <summary>
        /// Whether the dialog should show its warning.
        /// </summary>
        bool GetShowWarning();
    };
}
