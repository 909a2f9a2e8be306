/*
 * Declares the model behind uploading files to a host: connecting, signing in, choosing or
 * creating a target folder, queueing files, then uploading with optional callbacks. Mode names the
 * stages an upload item can be in, and SSLState names the SSL states of a connection. The model
 * also exposes its OAuth login model and read-only status flags.
 */
namespace WindowsUI.UploadtoServer
{
    /// <summary>
    /// Takes an item index, a mode as an int rather than a Mode value, and a double progress value.
    /// </summary>
    public delegate void ProgressCallback(int index, int mode, double progress);

    public enum Mode
    {
        kAdded,
        kUploading,
        kProcessing,
        kOpening,
        kCancelled,
        kDone,
        kFailed
    }

    public enum SSLState
    {
        kUnknown,
        kVerifiedSSL,
        kUnverifiedSSL
    }

    public interface IUploadingModel
    {
        IOAuthLoginManagedModel oAuthModel { get; }

        /// <summary>
        /// Connect reports its result through a bool callback, while ConnectSync returns a bool
        /// directly.
        /// </summary>
        void Connect(string address, System.Action<bool> callback);
        bool ConnectSync(string address);
        string GetCurrentHost();
        string GetConnectingHost();
        string GetCurrentTargetName();
        /// <summary>
        /// The user name and password come back through out parameters, and the bool result reports
        /// the outcome.
        /// </summary>
        bool GetCurrentHostKeychainCredentials(out string outUserName, out string outPassword);
        bool SupportExternalSignIn();

        bool ShouldOpenUploadedFiles { get; set; }

        void RefreshSignInState();
        bool IsSignedIn();
        bool SignIn(string username, string password, bool saveToKeychain);

        void AddFilesClosedForUpload();
        void AddFiles(string[] filePaths);
        IHostFolder[] GetTopFolders();
        void ChangeTarget(IHostFolder folder);
        IHostFolder CreateSubfolder(IHostFolder parent);
        bool SupportSubfolder(IHostFolder parent);
        bool ServerAllowChangeUploadDBFolder();
        bool PushLocalFolders();
        bool ValidateFolderName(IHostFolder folder, string newName);
        void RevertLocalFolders();
        IUploadingItem[] GetUploadingItems();

        void Upload();
        /// <summary>
        /// The Upload overloads differ only in the callbacks they take: none, a finish callback, or
        /// a finish and a progress callback.
        /// </summary>
        void Upload(FinishCallback onFinish);
        void Upload(FinishCallback onFinish, ProgressCallback onProgress);
        bool IsUploading { get; }
        bool IsFinished { get; }
        bool IsConnectedCloud { get; }
        bool IsConnectedCloud1x { get; }
        bool IsFMIDLoggedIn { get; }
        bool CheckFmid(string serverName);
        void Cancel();
        void CleanUp();
        int FailedLogins { get; }
        int ServerMajorVersion { get; }
        void ShowCertificate();
        /// <summary>
        /// Returns a plain int even though the SSLState enum is declared above.
        /// </summary>
        int GetSSLState();

        void OpenSelectedFilesInClient();
    }
}
