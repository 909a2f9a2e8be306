namespace WindowsUI
{
    /// <summary>
    /// The host's model behind the trial-to-full-product window. The host decides the trial and
    /// licence state; the window only shows it and hands the user's choice back.
    /// </summary>
    public interface IConvertTrialToFullProductManagedModelWrapper
    {
        /// <summary>
        /// The absolute URL of the offer page.
        /// </summary>
        string GenerateURL();
        string GetExpirationNotice();
        bool GetTrialExpired();
        bool GetHideCloseButton();
        /// <summary>
        /// The absolute URL of a local page shown when the offer page cannot load.
        /// </summary>
        string GetFallbackLocalURL();
        void DoBuyNow();
        /// <summary>
        /// Returns true only when the host accepted a licence key.
        /// </summary>
        bool DoEnterLicenseKey();
    }
}
