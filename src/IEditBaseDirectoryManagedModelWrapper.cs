/*
 * Supplies a base-directory dialog's title and current name, and takes back the edited name to add
 * or update it.
 */
namespace WindowsUI
{
    public interface IEditBaseDirectoryManagedModelWrapper
    {
        string GetDialogTitle();
        string GetBaseDirectoryName();
        bool AddUpdateBaseDirectory(string baseDirectoryName);
    }
}
