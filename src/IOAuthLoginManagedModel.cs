/*
 * Declares an OAuth login model. It enumerates providers by index, starts a login with one, tracks
 * the session, request ID and errors, and reports filter and account-type settings as integers.
 */
using System;

namespace WindowsUI
{
    public interface IOAuthLoginManagedModel
    {
        bool IsOAuthEnabled();
        uint GetNumberOfOAuthProviders();
        /// <summary>
        /// index is expected below GetNumberOfOAuthProviders. The ref values are filled for that
        /// provider, and the bool reports whether that succeeded.
        /// </summary>
        bool GetOAuthProviderInfo(int index, ref string iconURL, ref string providerName, ref int providerID);
        bool LoginOAuthProvider(int index);
        bool HasOAuthSession();
        void DisplayOAuthError();
        bool HasOAuthError();
        /// <summary>
        /// clearSessionIds chooses whether the stored session identifiers are cleared along with
        /// the session.
        /// </summary>
        void ClearOAuthSession(bool clearSessionIds);


        int GetWebServiceConnectionType();
        /// <summary>
        /// window is a native window handle passed as an IntPtr.
        /// </summary>
        void OnSecurityIcon(IntPtr window);


        void GetRequestID(out string request);
        void GetSessionID(out string session);

        bool GetShowDefaultOAuthProviders();
        void SetShowDefaultOAuthProviders(bool show);

        int GetOAuthUserAccountType();


        int GetOAuthProviderFilter();


        uint GetNumberOfOAuthIcons();

    }

}
