namespace WindowsUI
{
    /// <summary>
    /// Model behind the open-from-cloud dialog. Workgroup and file indexes run from zero up to the
    /// matching count.
    /// </summary>
    public interface IOpenCloudManagedModel
    {
        // Returns:
        // - 0 if no error
        // - -1 in progress - Keep calling until error or 0.
        // - any other value is an error
        int GetLastError();

        // To be called after GetLastError returns an error.
        // Returns a user-oriented message.
        string lastErrorString();

        string GetAccountName();

        int numberOfWorkGroups();
        string workGroupName(int inIndex);

        int numberOfFiles();
        string fileName(int inIndex);

        /// <summary>
        /// Key that identifies the file to ProcessCloudFiles, independent of its index in the list.
        /// </summary>
        int fileNameKey(int inIndex);

        /// <summary>
        /// Index of the selected workgroup; the dialog uses it as the combo box's starting
        /// selection.
        /// </summary>
        int currentWorkGroup();
        bool setCurrentWorkGroup(int inIndex);
        void ProcessCloudFiles(int[] inCloudFilesToOpen);
        void InitializeModel();
    }
}
