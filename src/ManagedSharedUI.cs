/*
 * Shared UI types: a record of custom app fields, a border style choice, and the callback contract
 * through which the add/edit host popover gets its defaults and reports OK or cancel.
 */
namespace WindowsUI
{
    /// <summary>
    /// As a struct, this record is copied whenever it is assigned or passed by value.
    /// </summary>
    public struct CustomAppInfo
    {
        public uint inIndex;
        public string displayName;
        public string fileName;
        public string sourcePath;
        public string description;
        public string imageName;
        public uint actionType;
        public string previewImageName;
        public string uuid;
        public string templateURL;
        public string languageURL;
    };

    public enum BorderType
    {
        kNone, 
        kLine
    };

    public interface AddEditHostPopoverInterface
    {
        /// <summary>
        /// Receives the host name and address when the user confirms.
        /// </summary>
        void OnOK(string hostName, string hostAddress);
        void OnCancel();
        string DefaultHostAddress();
        string DefaultHostName();
    }
}
