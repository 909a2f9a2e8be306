namespace WindowsUI
{
    /// <summary>
    /// We have this interface because our model,  ContainerDataTransferManagedModel,
    /// is in .net and we want to call it from C# so we can use WPF and WinForms files.
    /// 
    /// This interface is used for both the "garbage collection" dialog, see
    /// the ContainerGCManagedModel class, and our model for the container management
    /// dialog's data transfer panel. See GetModelHelper.cpp, ManageContainersManagedModel.cpp,
    /// and ManageContainersManagedModel.h for details.
    /// </summary>
    public interface IContainerDataTransferManagedModelWrapper
    {
        /// <summary>
        /// Index arguments in this interface are positions in this field item list.
        /// </summary>
        int GetNumberOfFieldItems();

        bool IsChecked(int whichIdx);

        void SetChecked(int whichIdx, bool toThis);

        string GetFieldName(int whichIdx);

        string GetTableName(int whichIdx);

        /// <summary>
        /// INFO1 through INFO4 are extra per-row columns, read by the same index as the field name.
        /// </summary>
        string GetINFO1(int whichIdx);

        string GetINFO2(int whichIdx);

        string GetINFO3(int whichIdx);

        string GetINFO4(int whichIdx);

        bool IsAnyFieldItemChecked();

        /// <summary>
        /// The selected row may differ from the rows that are checked.
        /// </summary>
        int FieldItemSelectedIdx();

        void SetFieldItemSelectedIdx(int whichIdx);

        /// <summary>
        /// Called after checking items; IsAnyFieldItemChecked can gate it.
        /// </summary>
        void DoTransfer();
    };
}
