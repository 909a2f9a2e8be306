/*
 * Declares setters for a title, description, category and two string arrays, plus a parameterless
 * call that builds the package.
 */
namespace WindowsUI.AddonCreation
{
    public interface IAddonCreationManagedModel
    {
	void CreateAddonXMLPackage();
	void setTitle(string title);
	void setDesc(string desc);
	void setCategory(string cat);
	void setFeatures(string[] features);
	void setOptimized(string[] optimized);
    }
}
