namespace WindowsUI
{
    /// <summary>
    /// 93411
    /// Cross-platform Interface C# class to wrap internal model for CustomFontSizeManagedModel
    /// </summary>
    public interface ICustomFontSizeManagedModelWrapper
    {
        /// <summary>
        /// SetFontSize returns false when the size falls outside the minimum and maximum.
        /// </summary>
        int GetMinCustomSize();
        int GetMaxCustomSize();
        int GetFontSize();
        bool SetFontSize(int theSize);
        void CommitChanges();
    };
}
