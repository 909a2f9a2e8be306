namespace WindowsUI
{
    /// <summary>
    /// We have this interface because our model,  ISaveCopyAsSelfContainedManagedModel,
    /// is in .net and we want to call it from C# so we can use WPF and WinForms files.
    /// </summary>
    public interface ISaveCopyAsSelfContainedManagedModel
    {
        /// <summary>
        /// Dialog text and log path.
        /// </summary>
        string GetDialogText();
        string GetAssociatedLogFileLocation();

    }
}
