namespace WindowsUI
{
    /// <summary>
    /// 100959: Folder Monitoring UI
    /// Cross-platform Interface for C# class to wrap internal model for AutoImportManagedModel
    /// </summary>
    public interface IAutoImportManagedModelWrapper
    {
        /// <summary>
        /// Values the view edits are applied only when CommitUserChanges is called.
        /// </summary>
        string GetDisplayPath();
        short GetFieldNamesRow();
        string GetLayoutName();
        string GetScriptName();
        void SetFieldNamesRow(short fieldNamesRow);
        void SetLayoutName(string layoutName);
        void SetScriptName(string scriptName);
        void CommitUserChanges();

    }
}
