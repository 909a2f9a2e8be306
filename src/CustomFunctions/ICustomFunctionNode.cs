/*
 * Describes one tree node: an int type, a name, selection and expansion flags, and its child nodes
 * as an array.
 */
namespace WindowsUI.CustomFunctions
{
    public interface ICustomFunctionNode
	{
	int GetType();
	string GetName();
	bool IsSelected();
	bool IsExpanded();
	ICustomFunctionNode[] GetAllChildren();
	}
}
