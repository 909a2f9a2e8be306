/*
 * Declares the members a login model exposes: reading and setting host address, account name and
 * password, choosing keychain saving, reporting connection state and its display strings, starting
 * a connection under a transaction ID, and supplying the insecure, secure and no-SSL icons.
 */
using System.Windows.Threading;
using System;

namespace WindowsUI
{
    public interface IConcurrentLoginManagedModel
    {
        string HostAddress();
        string AccountName();
        string Password();
        void SetHostAddress(string tothis);
        void SetAccountName(string tothis);
        void SetPassword(string tothis);
        void SetSaveToKeychain(bool tothis);
        int ConnectionState();
        string GetConnectingString(bool contactFailed = false);
        string GetConnectionString(int connectionState);
        void ConnectToServer(string hostAddress, int transactionID);
        bool IsOAuthEnabled();
        int GetConnectionState();
        void SecurityIconClicked(System.IntPtr window);
        void SetTransactionID(int transactionID);
        System.Drawing.Icon GetInsecureIcon();
        System.Drawing.Icon GetSecureIcon();
        System.Drawing.Icon GetNoSSLIcon();
    };
}
