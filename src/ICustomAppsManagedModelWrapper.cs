/*
 * Declares the model behind a custom-app picker and inherits INameValidator. Apps are counted and
 * read per DynamicTemplateKind by unsigned index, then created from a source path or created and
 * opened on a cloud host. The model also handles table-name editing, a modal-dialog counter, a
 * credentials-change callback and the strings for an in-product message.
 */
using System;
using WindowsUI.Scripting;


namespace WindowsUI
{
    /// <summary>
    /// We have this interface because our model,  CustomAppsManagedModel,
    /// is in .net and we want to call it from C# so we can use WPF and WinForms files.
    /// </summary>
    public interface ICustomAppsManagedModelWrapper : INameValidator
    {
        IServerPickerManagedModel GetServerPickerManagedModel();

        int GetVisibleDynamicTemplateKinds();

        int CountOfVisibleDyanmicTemplateKinds();

        uint CountOfCustomApps(DynamicTemplateKind kind);
        /// <summary>
        /// index is expected below CountOfCustomApps for the same kind; the details come back in
        /// appInfo.
        /// </summary>
        void CustomAppFileInfo(out CustomAppInfo appInfo, DynamicTemplateKind kind, uint index);
        /// <summary>
        /// The bool reports success, and the table, layout and script names come back through the
        /// three out strings.
        /// </summary>
        bool CustomAppDescriptionSummary(DynamicTemplateKind kind, uint inIndex, out string tableNames, out string layoutNames, out string scriptNames);

        bool CreateTemplate(DynamicTemplateKind kind, uint actionType, string sourcePath, string destinationPath);
        int CreateSolutionOnCloud(string orgID, string serverID, string hostAddress, string fileName, string templateURL, string languageURL);

        bool IsCreatingPortal();

        void SetSelectedTemplatePath(string templatePath);

        void SetNewTableName(string tableName);
        string GetNewTableName();
        string SetNewTableNameButUnique(string tableName);

        int CountOfExistingTableKeys();

        bool SpecifyTable(string templateName);
        /// <summary>
        /// This call and DecrementModalDialogCount are counterparts, so each increment should be
        /// matched by one decrement.
        /// </summary>
        void IncrementModalDialogCount();
        void DecrementModalDialogCount();
        string GetLocalizedUrlString(uint idxString);

        bool HasFMID();
        /// <summary>
        /// defaultFileName and savePath are passed by ref, so the call can read them and also
        /// replace them.
        /// </summary>
        int BrowseForLocalFiles(ref string defaultFileName, ref string savePath, string uuid);
        bool IsTeamManager();

        void Initialize();
        bool DoesTemplateExistLocally(string uuid);
        
        string GetInvalidFileNameErrorMessage();

        /// <summary>
        /// The callback takes no arguments and is invoked with no data about what changed.
        /// </summary>
        void SetCredentialsChangeCallback(Action callback);
        bool OpenFileOnCloud(string hostAddress, string fileName);

        // In-product support
        bool GetAvailableInProduct();
        void SetAvailableInProduct(bool isAvailable);
        string GetInProductTitle();
        string GetInProductContent();
        string GetInProductButtonLabel();
        string GetInProductLink();

    }
}
