namespace WindowsUI
{
    /// <summary>
    /// The host's services, shared by every window of the library. This part holds no WPF type so
    /// that WPF-free code (Strings) and the tests can use it.
    /// </summary>
    public partial class FMWindow
    {
        /// <summary>
        /// Set by the host before it creates any window of this library.
        /// </summary>
        public static AppServices appKeyGetter;
    }
}
