namespace WindowsUI
{
    /// <summary>
    /// We have this interface because our model,  FileRepresentationManagedModel,
    /// is in .net and we want to call it from C# so we can use WPF.
    /// </summary>
    public interface IFileRepresentationManagedModelWrapper
    {
        /// <summary>
        /// Index arguments refer to positions below FileCount.
        /// </summary>
        string DisplayName(int inIndex);
        string GetName4Menu(int inIndex);
        string FullPath(int index);
        string DisplayPath(int index);
        string TileViewDisplayPath(int index);
        string LargeThumbnailPath(int index);
        string SmallThumbnailPath(int index);
        bool IsFavorite(int index);
        int FileCount();
        int GetContainerType();
        /// <summary>
        /// Writes out data for the selected items, identified by string.
        /// </summary>
        void WriteData(string[] selectedItems);

    }
}
