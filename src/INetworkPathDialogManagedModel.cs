/*
 * Declares a network-path dialog model that checks a path, collects and clears file
 * specifications, and opens a database from a path.
 */
namespace WindowsUI
{
    public interface INetworkPathDialogManagedModel
    {
        bool OpenDataBase(string networkPath);

        void AddFileSpecification(string filePath);

        void ClearSelectedFiles();

        bool IsPathValid(string networkPath);
    }
}
