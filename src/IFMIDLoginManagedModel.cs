namespace WindowsUI
{
    public interface IFMIDLoginManagedModel
    {
        /// <summary>
        /// Starting URL for the embedded sign-in browser.
        /// </summary>
        string GetLoginURL();

        // Callback from browser, return value decides what the browser does with the navigation request
        int HandleFMPOAuthURL(string url);

        /// <summary>
        /// 100509: Insert Via URL can't authenticate with Google
        /// Google no longer supports authentication through embedded browsers.
        /// Let the caller hook the log-in URL navigation, and redirect to system browser if a valid OAuth URL is passed in.
        /// </summary>
        /// <param name="url">URL to launch system browser</param>
        bool RedirectToSystemBrowser(string url);
    }
}
