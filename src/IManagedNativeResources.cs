namespace WindowsUI
{
    /// <summary>
    /// This interface powers the (named) DISCONNECT
    /// </summary>
    public interface IManagedNativeResources
    {
        /// <summary>
        /// Detaches the managed object from its native resources.
        /// </summary>
        void Disconnect();
    }
}
