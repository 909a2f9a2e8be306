namespace WindowsUI
{
    public static class AppCommands
    {
        /// <summary>
        /// Application menu commands that the launch center handles itself.
        /// </summary>
        public enum AppMenuCommands : uint
        {
            /// <summary>
            /// The Window menu's Minimize Window item (CommandParameter 50279 in SolutionLaunchCenterUI.xaml).
            /// </summary>
            kCMD_MINIMIZE_TO_TRAY = (uint)FMMenuCmd.ID_FM_MINIMIZE_WINDOW
        }
    }
}
