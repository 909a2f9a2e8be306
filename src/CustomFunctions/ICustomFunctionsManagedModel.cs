/*
 * Declares a two-value notification enum and the model behind a custom-function tree. Nodes travel
 * as ICustomFunctionNode instances. The tree comes from GetGroups and GetRootChildren, while
 * filters, selection, duplication, deletion and moves are set by node. Sort order is an int key
 * plus an ascending flag, followed by update, reorder and rebuild calls.
 */
namespace WindowsUI.CustomFunctions
{
    /// <summary>
    /// With default numbering, kCatalogChangeNotification is 0 and kShuttingDownNotification is 1.
    /// </summary>
    public enum NotificationType { kCatalogChangeNotification, kShuttingDownNotification };

    public interface ICustomFunctionsManagedModel
	{
	string GetTitle();
	string GetCountText(int count, bool showAllFolders);
	string GetParameters(ICustomFunctionNode isn);
	string GetAvailability(ICustomFunctionNode isn);
	int GetLevel(ICustomFunctionNode isn);

	void EditItem(ICustomFunctionNode isn);
	void CloseWindow();
	void OnOK();
	bool OnCancel();

	bool NewItem(int type);
	bool Import();
	void DoCopy();
	bool CanInteract();
	bool CanPaste();
	/// <summary>
	/// A single entry point serves both paste and import, selected by the boolean argument.
	/// </summary>
	void DoPasteOrImport(bool isPaste);

	void Expand(ICustomFunctionNode node, bool save);
	void Collapse(ICustomFunctionNode node);
	void ClearGroupFilter();
	void SetGroupFilter(ICustomFunctionNode group);
	void SetSearchFilter(string search);
	void SetSelection(ICustomFunctionNode[] nodes);
	/// <summary>
	/// The renameNodes flag travels with the duplicated node array.
	/// </summary>
	void DuplicateItems(ICustomFunctionNode[] nodes, bool renameNodes);
	bool DeleteItems(ICustomFunctionNode[] nodes);
	void MoveSelectedItems(ICustomFunctionNode parent, int targetIndex);
	/// <summary>
	/// ReadColumnWidth receives the caller's default width alongside the column name, and
	/// WriteColumnWidth stores an int under the same name.
	/// </summary>
	int ReadColumnWidth(string colName, int defaultWidth);
	void WriteColumnWidth(string colName, int width);

	int  GetOrderBy();
	void SetOrderBy(int orderBy);

	bool GetIsAscending();
	void SetIsAscending(bool isAscending);

	void UpdateSortOrdering();
	void UpdateCustomOrdering();
	void ReorderTree();
	void ReBuildTree();

	ICustomFunctionNode[] GetGroups();
	ICustomFunctionNode[] GetRootChildren();
	}
}
