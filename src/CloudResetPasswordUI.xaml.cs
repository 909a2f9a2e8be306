/*
 * Declares two model contracts for cloud dialogs: one for login with a SecureString password plus
 * web address and title lookups, one for password reset, whose ref parameters carry back message
 * and alert text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Security;

namespace WindowsUI
{
    public interface ICloudConnectionManagedModel
    {
        bool Login(String userName,
            SecureString password,
            ref String message);

        String GetWebURL();

        String GetMessageBoxTitle();

        void SetUserNameAndPassword(String userName,
            SecureString password);

        bool WantsLogin();

        bool ResetPasswordDialog(ref String userName);
    }

    public interface ICloudResetPasswordManagedModel
    {
        bool ResetPassword(String userName,
            ref String message,
            ref String alertTitle);

        String GetCloudUserName();
    }
}
