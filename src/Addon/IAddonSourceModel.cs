/*
 * Extends IAddonInfoModel and IModelessBase with install, rename, drag-and-drop, uninstall and
 * view-persistence calls, most of them keyed by string add-on IDs. Drag support pairs
 * GenerateDragDropXML, which fills an XML string through an out parameter, with GetSizeHeader,
 * which returns bytes for a given int size.
 */
namespace WindowsUI.Addon
{
    public interface IAddonSourceModel: IAddonInfoModel,IModelessBase
    {
	bool ShowInstallAddonUI();
	int InstallAddon(string addonID);

	bool GetAddonDimention(string addonID, out int w, out int h);
	bool AddonAllowsRenaming(string addonID);
	int ChangeAddonName(string addonID, string newName);
	
	bool CanInstallWithRelationship();
	bool CanModifyLayout();
	bool ShouldDragObjects(string[] keys);
	bool ValidateDrop(string[] keys, string parent, int index);
	byte[] GetSizeHeader(int size);
	
	void GenerateDragDropXML(string addonID, int width, int height, out string xmlBuffer);
	/// <summary>
	/// UninstallAddon is overloaded. This form returns bool and takes a name. The other form
	/// returns int and takes a keepTables flag, the same value GetUninstallAddonOptions hands back
	/// as an out parameter.
	/// </summary>
	bool UninstallAddon(string addonID, string addonName);
	bool GetUninstallAddonOptions(string addonID, out bool keepTables);
	int UninstallAddon(string addonID, bool keepTables);
	
	void CloseWindow();
	void AddonTabSelected();
	void ShowContextualHelp();
	/// <summary>
	/// The active view is exchanged as a plain int in both directions.
	/// </summary>
	int ReadAddonActiveView();
	void WriteAddonActiveView(int view);
    }
}
