/*
 * Declares a launch-center model that hands out sub-models for apps, recents, custom apps,
 * favorite hosts, sign-in and registry settings. It runs commands by numeric ID, opens local,
 * hosted or remote files, lists document windows, and reports mode flags.
 */
using System;
using System.Windows.Threading;

namespace WindowsUI
{
    public interface ILaunchCenterManagedModel
    {
        IAppsManagedModelWrapper GetAppsManagedModel();
        IRecentsManagedModelWrapper GetRecentsManagedModel();
        ICustomAppsManagedModelWrapper GetCustomAppsManagedModel();
        IFavoriteHostsModelWrapper GetFavoriteHostsModelWrapper();
        ISignInManagedModelWrapper GetSignInManagedModel();
        IRegistryHelperManagedModel GetRegistryHelperManagedModel();

        bool BrowseForLocalFiles();
        string FMCommandName(uint cmdID);
        bool IsFMCommandVisible(uint cmdID);
        bool IsFMCommandEnabled(uint cmdID);
        /// <summary>
        /// lParam defaults to IntPtr.Zero, so a caller may omit it. cmdID is the same numeric ID
        /// that FMCommandName and the IsFMCommand queries take.
        /// </summary>
        void ExecuteFMCommand(uint cmdID, IntPtr lParam = default(IntPtr));

        bool GetNoNewDatabase();
        void CloseDialog();

        bool OpenDatabases(string[] filesToOpen);

        bool BrowseForHostedFiles();
        void OpenRemoteDialog(string ipAddress);
        int GetLaunchCenterView();
        /// <summary>
        /// The two out arrays are parallel: the flag at position i belongs to the window name at
        /// position i. The same holds for names and handles in GetListOfNonHiddenWindows.
        /// </summary>
        void GetListOfHiddenDocWindows(out string[] arrWnds, out bool[] arrWndEnabled);
        void GetListOfNonHiddenWindows(out string[] arrWnds, out IntPtr[] arrHandles);
        bool IsFMCommandChecked(uint cmdID);

        bool IsDeveloperMode();
        bool IsFMID();
        bool IsTrialMode();
        /// <summary>
        /// imageSize is passed alongside the byte array, and largeIcon selects which thumbnail size
        /// is written.
        /// </summary>
        void WriteThumbnailToCache(Byte[] image, long imageSize, string filepath, bool largeIcon);

        /// <summary>
        /// Register a callback to execute when CredentialsChangedFMV2 is received
        /// </summary>
        /// <param name="callback">Function to execute when the notification is received</param>
        void SetCredentialsChangedCallback(Action callback);
    }
}
