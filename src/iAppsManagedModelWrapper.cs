namespace WindowsUI
{
    /// <summary>
    /// We have this interface because our model,  AppsManagedModel,
    /// is in .net and we want to call it from C# so we can use WPF and WinForms files.
    /// </summary>
    public interface IAppsManagedModelWrapper
    {
        /// <summary>
        /// Indices passed to GetName4Menu and AppFileInfo are expected to lie in the range from
        /// zero up to, but not including, this count.
        /// </summary>
        uint CountOfApps();
        string GetName4Menu(uint inIndex);
        void AppFileInfo(uint inIndex, out string fileName, out string filePath, out string displayPath, out string location, out string largeThumbnailPath, out string miniThumnailPath);
        /// <summary>
        /// Items are identified by string, not by index, so selections survive a reorder.
        /// </summary>
        void DeleteApps(string[] selectedItems);
        void AddFavorites(string[] favorites, bool isCommandlineFormat);
        /// <summary>
        /// Moves the item at index from to index to.
        /// </summary>
        void Reorder(uint from, uint to);
    }
}
