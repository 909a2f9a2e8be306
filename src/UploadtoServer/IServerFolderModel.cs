/*
 * Declares a callback that reports success as a bool, and a model for choosing a server
 * destination folder and creating, naming and cleaning up folders.
 */
namespace WindowsUI.UploadtoServer
{
    public delegate void FinishCallback(bool success);

    public interface IServerFolderModel
    {
        void SetDestination(string dest);
        /// <summary>
        /// The getters return their strings through out parameters instead of return values.
        /// </summary>
        void GetDestination(out string dest);
        void GetServerFolders(Folder root);
        void CreateLocalDirectoriesOnServer();
        void CleanupLocalFolders();
        void GetServerAddress(out string dest);
        void CreateNewFolderAndGetItsName(out string name, string parent);
        bool CommitNewFolderName(string name, string oldName);
    }
}
