/*
 * Declares a reauthentication model that reports the file name, hostname and connection type,
 * takes a username and password, and records the result as a bool.
 */
using System;

namespace WindowsUI
{
    public interface IReauthenticateManagedModelWrapper
    {
        void SetResult(bool value);

        void GetDBFileName(out string filename);

        void SetUsername(string name);

        void SetPassword(string password);

        void OnSecurityIcon(IntPtr window);

        int GetConnectionType();

        void GetHostname(out string hostname);
    }
}
