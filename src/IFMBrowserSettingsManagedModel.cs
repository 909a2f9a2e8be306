/*
 * Declares a settings model that lists files by index. Each file has editable, sharing-state,
 * access and hidden values, and the model can commit or abort pending changes.
 */
namespace WindowsUI
{
    public interface IFMBrowserSettingsManagedModel
    {
        void commitChanges();
        void abortChanges();
        int showSpecifyPrivilegesDialog(int index);


        //integrated sections
        int numberOfFiles();
        string getFileName(int index);
        bool getIsEditable(int index);
        /// <summary>
        /// The sharing state is a plain int, read here and written back by setSharingState with the
        /// same index.
        /// </summary>
        int getSharingState(int index);
        void setSharingState(int index, int state);
        string getAccessString(int index);
        bool getFileHidden(int index);
        void setFileHidden(int index, bool isHidden);

        string getUnknownString();
        string getSelectedString();
    }
}
