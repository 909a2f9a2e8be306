/*
 * Declares lookups of categories and add-ons, both switched by a boolean installed flag. It also
 * has a per-ID details query that returns three strings through out parameters, and two commands
 * that take an ID or nothing.
 */
namespace WindowsUI.Addon
{
    public interface IAddonInfoModel
    {
	int GetAddonCategories(bool bGetInstalled, out string[] categories);
	AddonInfo[] GetAddonsOfCategory(bool bGetInstalled, string category);
	bool GetAddonAdditionalInfo(string addonID, out string tableNames, out string layoutNames, out string scriptNames);
	void GotoMarketplace();
	void SetToBeInstalledAddonID(string addonID);
    }
}
