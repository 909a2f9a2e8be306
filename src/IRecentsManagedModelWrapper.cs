namespace WindowsUI
{
    /// <summary>
    /// We have this interface because our model,  RecentsManagedModel,
    /// is in .net and we want to call it from C# so we can use WPF and WinForms files.
    /// </summary>
    public interface IRecentsManagedModelWrapper
    {
        /// <summary>
        /// Indices are expected to be below this count.
        /// </summary>
        uint CountOfRecentFiles();
        string GetName4Menu(uint inIndex);
        /// <summary>
        /// Unlike the apps info, there is no large thumbnail here.
        /// </summary>
        void RecentFileInfo(uint inIndex, out string fileName, out string filePath, out string displayPath, out string location, out string miniThumnailPath);
        void DeleteRecents(string[] selectedItems);
        /// <summary>
        /// Whether the file set can be offered.
        /// </summary>
        bool IsFileSetAvailable();
    }
}
