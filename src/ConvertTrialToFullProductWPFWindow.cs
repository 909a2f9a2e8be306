using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Net;
namespace WindowsUI
{
  /// <summary>
  /// Interaction logic for ConvertTrialToFullProductWPFWindow.xaml
  /// </summary>
  public partial class ConvertTrialToFullProductWPFWindow : FMWindow
  {
    /// <summary>
    /// Set once in the constructor and used by every handler; a null model would fail on first use
    /// in Window_Loaded.
    /// </summary>
    private IConvertTrialToFullProductManagedModelWrapper mModel;
    /// <summary>
    /// Once set, OnWebViewNavigated does nothing more, so the check and the fallback run at most
    /// once per window.
    /// </summary>
    private bool mWebViewFellBackToStringDoc;

    private const int IDD_CONVERT_TRIAL_TO_FULL_PRODUCT = 10101;

    public ConvertTrialToFullProductWPFWindow(IConvertTrialToFullProductManagedModelWrapper model)
      : base(IDD_CONVERT_TRIAL_TO_FULL_PRODUCT)
    {
      InitializeComponent();
      mModel = model;
      mWebViewFellBackToStringDoc = false;

      this.Loaded += new RoutedEventHandler(Window_Loaded);
    }

    /// <summary>
    /// The trial button is enabled first and disabled only for an expired trial, so focus lands on
    /// the licence key button in that case.
    /// </summary>
    void Window_Loaded(object sender, RoutedEventArgs e)
    {
      // Throws if the model returns a string that is not an absolute URI.
      Uri myURL = new Uri(mModel.GenerateURL());
      WebView.Navigate(myURL);

      IDC_TRIAL_STATIC.Content = mModel.GetExpirationNotice();
      ID_TRY_TRIAL.IsEnabled = true;
      ID_TRY_TRIAL.Focus();

      if (mModel.GetTrialExpired())
      {
        ID_TRY_TRIAL.IsEnabled = false;
        IDOK.Focus();
      }

      IDCANCEL.Visibility = mModel.GetHideCloseButton() ? Visibility.Hidden : Visibility.Visible;
    }
        // Internet connection check for the case where the web view cannot load the page although a network adapter is available
        private bool CheckConnection()
        {
            bool checkResult = false;

            string url = "http://www.vendor.example";

            try
            {
                var httpRequest = (HttpWebRequest)HttpWebRequest.Create(url);
                // Five seconds, so a dead connection blocks the UI thread for at most about that
                // long.
                httpRequest.Timeout = 5000;
                httpRequest.Credentials = CredentialCache.DefaultNetworkCredentials;
                // Any failure, timeout or non-success status that throws lands in the catch and
                // counts as no connection.
                var response = (HttpWebResponse)httpRequest.GetResponse();
                checkResult = response.StatusCode == HttpStatusCode.OK;

            }
            catch
            {
                // OK, no web access...
            }

            return checkResult;
        }

        void OnWebViewNavigated(object sender, NavigationEventArgs e)
        {
            if (!mWebViewFellBackToStringDoc)
            {
                // Set before navigating to the local page, so the Navigated event that page raises
                // is ignored.
                mWebViewFellBackToStringDoc = true;

                if (sender as WebBrowser != null) // "sender" is the WebBrowser.
                {
                    bool needsFallback = false;

                    if (WebView.Document == null)
                    {
                        // No document? Router must be down or we got here without an internet connection!
                        needsFallback = true;
                    }
                    else
                    {
                        // A loaded document can still be an error page, so a direct request
                        // decides whether the offer page is usable.
                        needsFallback = !CheckConnection();
                        
                    }
                    
                    if (needsFallback) 
                    {
                        // Show "no page loaded" as a local file.
                        Uri failURL = new Uri(mModel.GetFallbackLocalURL());
                        WebView.Navigate(failURL); // Will come here again if this fails, but mWebViewFellBackToStringDoc will be true so we won't infinitely loop!
                    }
                }
            }
        }

        void OnBuyNowClicked(object sender, RoutedEventArgs e)
    {
      mModel.DoBuyNow();
      // The window stays open: there is no license until one is entered, so keeping the window open is the safe thing to do.
    }

    void OnTryFMClicked(object sender, RoutedEventArgs e)
    {
      // Only the trial and licence key paths set DialogResult to true; the close button leaves it
      // unset.
      DialogResult = true;
      Close();
    }

    void OnOKEnterLicKeyClicked(object sender, RoutedEventArgs e)
    {
      // Closes the dialog only when the key is accepted; otherwise the user stays here to retry or
      // buy.
      if (mModel.DoEnterLicenseKey())
      {
        OnTryFMClicked(sender, e);
      }
    }

    void OnCancelCloseClicked(object sender, RoutedEventArgs e)
    {
      Close();
    }
  }


}
