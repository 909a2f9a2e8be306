/*
 * Like ICustomFunctionNode, but adds menu inclusion, where IncludeInMenu takes a flag and returns
 * bool.
 */
namespace WindowsUI.ManageLayouts
{
    public interface ILayoutNode
	{
	int GetType();
	string GetName();
	bool IncludeInMenu(bool flag);
	bool IsIncludedInMenu();
	bool IsSelected();
	bool IsExpanded();
	ILayoutNode[] GetAllChildren();
	}
}
