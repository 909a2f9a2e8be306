/*
 * Declares a solutions list model that adds or deletes favorites and deletes recents by arrays of
 * selected item strings, and that exposes three file models: recents, favorites and currently open
 * files.
 */
namespace WindowsUI
{
    public interface IMySolutionsListViewModelManagedWrapper
    {
        string GetLocationString();
        bool FromScripting();
        void AddFavorites(string[] selectedItems);
        void DeleteFavorites(string[] selectedItems);
        void DeleteRecents(string[] selectedItems);
        IFileRepresentationManagedModelWrapper GetRecentsFilesModel();
        IFileRepresentationManagedModelWrapper GetFavoriteFilesModel();
        IFileRepresentationManagedModelWrapper GetCurrentlyOpenFilesModel();
        void IncrementEventCount();
        void DecrementEventCount();
    }
}
