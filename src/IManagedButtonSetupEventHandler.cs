namespace WindowsUI
{
    /// <summary>
    /// Managed implementations of the methods on the native ButtonSetupEventHandler, which is part
    /// of ButtonResizeSource in ButtonSetup.cpp.
    /// </summary>
    public interface IManagedButtonSetupEventHandler : IManagedNativeResources
    {
        /// <summary>
        /// Called by ButtonResize-Source.
        /// </summary>
        /// <param name="height">The desired height in tabbed palette coordinates.</param>
        void ResizeWindowHeight(int height);
    }
}
