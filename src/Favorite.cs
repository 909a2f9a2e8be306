/*
 * Declares the flags that come back for each favorite and the contract for a favorites model. A
 * favorites view reads entries by index and addresses hosts and their items through pairs of long
 * keys.
 */
using System;

namespace WindowsUI
{
    /// <summary>
    /// The values are distinct bits, so an int can hold both, for example 0x3 for expanded and
    /// selected.
    /// </summary>
    public enum FAVORITE_FLAGS
    {
        FAVORITE_EXPANDED = 0x00000001,

        FAVORITE_SELECTED = 0x00000002
    }

    public interface IManageFavoritesManagedModel : IModelessBase 
    {
        /// <summary>
        /// Fills the name, keys and flag bits for the entry at the index through the ref
        /// parameters.
        /// </summary>
        Boolean GetFavorite(int index, ref string name, ref long hostKey, ref long itemKey, ref int flags);
        int GetCountOfFavorites();
        int GetCountOfChildren(long key);
        Boolean  FavoritesHostCanBeDeleted(long hostKey);
        Boolean HostChildrenCanBeDeleted(long hostKey);
        Boolean FavoritesHostCanBeEdited(long hostKey);

        void GetToolTip(long hostKey, long itemKey, ref string tooltip);
        void SetSearchString(ref string searchText);
        /// <summary>
        /// Takes both the source and the target as host and item key pairs.
        /// </summary>
        Boolean MoveFavorite(long fromHost, long fromItem, long toHost, long toItem);
        void SetSelection(long hostKey, long itemKey);
        void ClearSelection();
        Boolean OnAddFavorite();
        Boolean OnDeleteFavorite(long hostKey, long favoriteKey);
        Boolean OnOpenFavorite(long hostKey, long favoriteKey);
        void OnExpandHost(long hostKey);
        bool OnEditHost(long hostKey);
        void OnRefreshHosts();
        void CloseWindow();
    };
}
