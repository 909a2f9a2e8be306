namespace WindowsUI
{
    /// <summary>
    /// Command ranges and tab indexes of the solution launch center. Each range starts at the
    /// FMMenuCmd member that carries the same command in the launch center.
    /// </summary>
    public static class FPConstants
    {
        /// <summary>
        /// The Window menu's entries for the other open windows: CMD_OPEN_DOC_WND + index.
        /// </summary>
        public enum DocManagement_CmdIDRange : uint
        {
            CMD_OPEN_DOC_WND = (uint)FMMenuCmd.ID_GO_TO_WINDOW
        }

        /// <summary>
        /// The File menu's Close item (CommandParameter 57602 in SolutionLaunchCenterUI.xaml).
        /// </summary>
        public enum Host_CmdIDRange : uint
        {
            CMD_CLOSE_DIALOG = (uint)FMMenuCmd.ID_FILE_CLOSE
        }

        /// <summary>
        /// Local favourites take CMD_OPEN_FAVORITE_1 + index; host favourites follow them.
        /// </summary>
        public enum FavoriteFile_CmdIDRange : uint
        {
            CMD_OPEN_FAVORITE_1 = (uint)FMMenuCmd.ID_FAVORITE_FILE
        }

        public enum RecentFile_CmdIDRange : uint
        {
            CMD_OPEN_RECENT_1 = (uint)FMMenuCmd.ID_FM_FILE_MRU_FIRST
        }

        /// <summary>
        /// The tab indexes of TabNavigation in SolutionLaunchCenterUI.xaml.
        /// </summary>
        public enum Panes
        {
            kTabIndex_Local = 0,
            kTabIndex_Hosts = 1
        }
    }
}
