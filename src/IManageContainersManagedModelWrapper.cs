namespace WindowsUI
{
    /// <summary>
    /// This interface is the wrapper for the C++ model for the container management dialog,
    /// accessible from the Tools menu -> Examine Data Containers.
    /// </summary>
    public interface IManageContainersManagedModelWrapper
    {
        /// <summary>
        /// Index arguments refer to the base directory list.
        /// </summary>
        int NumberOfBaseDirectories();

        int GetSelectedBaseDirectoryIdx();

        bool SetSelectedBaseDirectoryIdx(int toThis);

        string GetDirectoryString(int whichOne);

        /// <summary>
        /// Returns an int, apparently the index of the new directory.
        /// </summary>
        int DoNewDirectory();

        bool DoEditDirectory();

        bool DoDeleteDirectory();

        /// <returns>True if the user has permission to see at least some base directories.</returns>
        bool CanCreateBaseDirectories();

        /// <summary>
        /// Rights are checked per directory.
        /// </summary>
        bool CanModifyBaseDirectory(int whichIdx);

        bool CanDeleteBaseDirectory(int whichIdx);

        /// <summary>
        /// If true, the container will create thumbnails if they are missing.
        /// </summary>
        bool GetGenerateThumbnails();

        void SetGenerateThumbnails(bool toThis);

        /// <summary>
        /// Get whether the base directory is to be used for managed containers or not.
        /// </summary>
        bool GetIsPermanentStorage();

        /// <summary>
        /// Set whether the base directory is to be used for managed containers or not.
        /// </summary>
        void SetIsPermanentStorage(bool toThis);

        /// <summary>
        /// The data transfer flow: check for pending data, then run the transfer.
        /// </summary>
        bool HasDataToTransfer();
        void SetHasDataToTransfer(bool toThis);
        bool DoTransferData();
        /// <summary>
        /// doCommit decides whether changes are kept or dropped.
        /// </summary>
        bool Commit(bool doCommit);

        bool AllowDiscardChanges();

        /// <summary>
        /// Lets the view warn the user before a directory in use is changed.
        /// </summary>
        bool UsedByAFieldDefinition(int thisIdx);

        bool ContainsFilesInUse(int thisIdx);

        bool IsRemote();

        /// <summary>
        /// Remembers which panel was shown last so it can be restored.
        /// </summary>
        void SetLastPanelViewed(int whichIdx);
        int LastPanelViewed();
    };

}
