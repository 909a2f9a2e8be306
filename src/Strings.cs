namespace WindowsUI
{
    /// <summary>
    /// Localized strings and the log, through the host's AppServices (FMWindow.appKeyGetter).
    /// </summary>
    public static class Strings
    {
        public static string GetLocalizedFMString(FMStringIDs id)
        {
            return FMWindow.appKeyGetter.GetLocalizedFMString(id);
        }

        public static string GetLocalizedDBString(DBStringIDs id)
        {
            return FMWindow.appKeyGetter.GetLocalizedDBString(id);
        }

        public static void Log(string str)
        {
            FMWindow.appKeyGetter.Log(str);
        }
    }
}
