/*
 * Declares the layout-management model contract. Callers read a title, groups, root children and
 * per-node details from it. They push group and search filters, selection and expand/collapse
 * state back to it. They also ask it to create, delete, duplicate, open, move and change menu
 * inclusion for nodes passed as arrays. NotificationType names the two events such a model may
 * signal.
 */
using System.Windows;
using Microsoft.Toolkit.Uwp.Notifications;

namespace WindowsUI.ManageLayouts
{
    public enum NotificationType
    {
        kCatalogChangeNotification,         // the library has changed (items may have been deleted/renamed etc)
        kShuttingDownNotification           // we have lost our connection to the solution/a critical service, our data is no longer available
    }

    public interface IManageLayoutsManagedModel : IModelessBase
    {
        string GetTitle();
        string GetAssociatedTableName(ILayoutNode isn);
        string GetMenuSetName(ILayoutNode isn);
        int GetLevel(ILayoutNode isn);
        void EditItem(ILayoutNode isn);
        bool NewItem(int type, bool includeInMenu);
        ILayoutNode[] GetGroups();
        ILayoutNode[] GetRootChildren();
        bool DeleteItems(ILayoutNode[] nodes);
        void DuplicateItems(ILayoutNode[] nodes, bool renameNodes);
        void OpenItems(ILayoutNode[] nodes);
        void ClearGroupFilter();
        void SetGroupFilter(ILayoutNode group);
        void SetSearchFilter(string search);
        void Expand(ILayoutNode node, bool save);
        void Collapse(ILayoutNode node);
        void SetSelection(ILayoutNode[] nodes);
        void MoveSelectedItems(ILayoutNode parent, int targetIndex);
        void SetIncludeInMenu(ILayoutNode[] nodes, bool includeInMenu);
        int GetMemberScriptTriggerCount(ILayoutNode node);
        int GetMemberCount();
        void CloseWindow();
        /// <summary>
        /// ReadColumnWidth and WriteColumnWidth both key a width by colName. The read call also
        /// carries a defaultWidth chosen by the caller.
        /// </summary>
        int ReadColumnWidth(string colName, int defaultWidth);
        void WriteColumnWidth(string colName, int width);
    }
}
