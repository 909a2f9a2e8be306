/*
 * Declares the model behind an upload dialog. It covers the list of files, login to a host, choice
 * of workgroup, server and destination, and starting, continuing, confirming or cancelling
 * uploads. Per-file state comes back as parallel arrays, and most string results come back through
 * out parameters rather than return values.
 */
namespace WindowsUI
{
    /// <summary>
    /// Cross-platform Interface C# class to wrap internal model for UploadManagedModel
    /// </summary>
    public interface ICommonUploadModel
    {
        void AddFileToUploads(string name);
        /// <summary>
        /// Each out array holds one attribute for every file, so position i in all twelve arrays
        /// describes the same file. That same i is the index that CheckFile and SetOpenHosted take.
        /// </summary>
        void GetListOfFilesAndStates(out string[] names, out string[] status, out bool[] included, out int[] uploadState, out bool[] openHosted, out int[] progress, out int[] errorState, out bool[] encrypted, out string[] progressLabel, out bool[] progressIndeterminate, out bool[] openable, out bool[] canOpenEncryptedFiles);
        void CheckFile(int index, bool state);
        void SetOpenHosted(int index, bool state);
        bool UploadStarted();
        void StartUpload();
        bool ContinueUpload();
        bool ConfirmUpload();
        void UpdateOverrideErrorState();
        void CancelCurrentUploads();
        void GetUser(out string user);
        void GetPassword(out string password);
        /// <summary>
        /// Returns the user and password together, and sets bFromKeyChain to tell whether they came
        /// from the key chain.
        /// </summary>
        void GetLoginInfo(out string user, out string password, out bool bFromKeyChain);
        bool HasCancellableUploadInProgress();
        void GetWorkgroupNames(out string[] list);
        void UpdateSelectedWorkgroup(int index);
        void SetOpenSelectedFilesOnServer(bool value);
        void SetUser(string user);
        void SetPassword(string password);
        bool Login(bool savePassword);
        void Relogin();
        void SetServer(string server);
        /// <summary>
        /// type selects a host type. GetServerAddressFromTypeIndex takes the same type plus an
        /// index into the list returned here.
        /// </summary>
        void GetServersForHostType(out string[] list, int type);
        void GetServerAddressFromTypeIndex(out string server, int type, int index);
        void SetDestination(string dest);
        void GetDestination(out string dest);
        bool InvokeChangeFolderDlg();
        bool UpdateServerSSLState(bool iconsOnly);
        bool IsCanLoginServer();
        bool IsCanLoginExternal();
        bool IsConnectedToHost();
        int GetConnectionState();
        void SecurityIconClicked();
        void GetHostName(out string hostname);
        void GetSecurityAlertText(out string SecurityAlertText);
        bool RequireDatabasesBeOpen();
        bool AllowFolders();
        /// <summary>
        /// This call and EndCacheEarPasswords form a pair meant to bracket the work that uses the
        /// cached passwords.
        /// </summary>
        void BeginCacheEarPasswords();
        void EndCacheEarPasswords();
        void AddLocalFiles();
        void FetchFolderInfoFromHost();

    };
}
