namespace WindowsUI
{
    /// <summary>
    /// We have this interface because our model,  FavoriteHostsModelWrapper,
    /// is in .net and we want to call it from C# so we can use WPF and WinForms files.
    /// </summary>
    public interface IFavoriteHostsModelWrapper
    {
        /// <summary>
        /// Indices passed to GetHostInfoByIndex are below this count.
        /// </summary>
        uint CountOfHosts();
        void GetHostInfoByIndex(uint index, ref string displayName, ref string hostAddress);
    }
}
