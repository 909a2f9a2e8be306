/*
 * Mirrors the tree, filter and expand calls of ICustomFunctionsManagedModel over
 * ICustomFunctionNode. Instead of editing commands, it adds per-node check state and a per-node
 * enabled query, plus title and file name strings.
 */
using WindowsUI.CustomFunctions;

namespace WindowsUI.ImportFunctions
{
    public interface IImportFunctionsManagedModel
    {
	string GetTitle();
	string GetFileName();
	void Expand(ICustomFunctionNode node, bool save);
	void Collapse(ICustomFunctionNode node);
	void ClearGroupFilter();
	void SetGroupFilter(ICustomFunctionNode group);
	void SetSearchFilter(string search);
	bool GetCheck(ICustomFunctionNode node);
	/// <summary>
	/// The check state is set per node with a bool and read back through GetCheck.
	/// </summary>
	void SetCheck (ICustomFunctionNode node, bool bCheck);
	bool IsItemEnabled(ICustomFunctionNode node);
	void CloseWindow();
	int GetLevel(ICustomFunctionNode isn);
	ICustomFunctionNode[] GetGroups ();
	ICustomFunctionNode[] GetRootChildren ();
    }
}
