namespace WindowsUI
{
    /// <summary>
    /// 8/23/12 Device Guide UI
    /// This interface declares the interface used to the C# wrapper around the
    /// C++/CLI CustomDeviceGuideSizeManagedModel class.
    /// </summary>
    public interface ICustomDeviceGuideSizeManagedModelWrapper
    {
        /// <summary>
        /// SetHeight and SetWidth are bounded by the minimum and maximum custom sizes and return
        /// false when a value is rejected.
        /// </summary>
        int GetMinCustomSize();
        int GetMaxCustomSize();
        int GetHeight();
        int GetWidth();
        bool SetHeight(int theHeight);
        bool SetWidth(int theWidth);
        /// <summary>
        /// Changes take effect only on CommitChanges.
        /// </summary>
        void CommitChanges();
    };
}
