/*
 * Declares the model behind an open-remote dialog. It loads favorite hosts, queries a host's files
 * asynchronously through a callback, and reports errors per host address. It also edits favorites,
 * caches thumbnails and collects the files to open, and hands out network-path, server-picker and
 * registry sub-models.
 */
using System;

namespace WindowsUI
{
    /// <summary>
    /// We have this interface because our model,  OpenRemoteManagedModel,
    /// is in .net and we want to call it from C# so we can use WPF and WinForms files.
    /// </summary>
    public interface IOpenRemoteManagedModel
    {
        void LoadFavoriteHostInfo(int inIndex, ref string displayName, ref string address, ref string port, out uint key);
        /// <summary>
        /// The Action&lt;int&gt; receives an int from the model. Errors for the host are then read
        /// by address through GetLastError and GetLastErrorString.
        /// </summary>
        void InitializeHostFiles(string hostIPAdress, string hostDisplayName, bool temporarilyTrustHost, Action<int> callBack);
        int GetLastError(string hostAddress);
        int NumberOfHostFiles();
        /// <summary>
        /// hostAddress is passed by ref, so the model can rewrite it, and the port and key come
        /// back through out parameters.
        /// </summary>
        bool AddFavoriteHost(string displayName, ref string hostAddress, out uint outPort, out uint key);
        /// <summary>
        /// index is a uint, while NumberOfHostFiles returns an int, so a caller converts when
        /// looping up to the count.
        /// </summary>
        void FileInfo(uint index, ref string fileName, ref string filePath, ref string largeThumbnailPath, ref string miniThumbnailPath, ref bool isFavorite);
        IRegistryHelperManagedModel GetRegistryHelperManagedModel();
        string GetLastErrorString(string hostAddress, string displayName);
        bool IsCertificateError(int err);
        void AddFavorites(string[] selectedItems);
        void DeleteFavorites(string[] selectedItems);
        void WriteThumbnailToCache(byte[] image, long imageSize, string filepath, bool largeIcon);
        void ResetDBAuthInfo();
        /// <summary>
        /// temporarilyTrustHost is passed by ref, so the confirmation step can change the value
        /// that InitializeHostFiles later takes.
        /// </summary>
        bool ConfirmConnection(string hostAddress, ref bool temporarilyTrustHost);
        INetworkPathDialogManagedModel GetNetworkPathDialogModel();
        IServerPickerManagedModel GetServerPickerManagedModel();
        void AddFileToOpen(string filePath);
        void ClearSelectedFiles();
        bool AllowsMultipleSelect();
        string GetInitialHost();
        string GetDefaultPort();
    }
}
