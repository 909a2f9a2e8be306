using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace WindowsUI.UploadtoServer
{
    /// <summary>
    /// One ExternalAccount button for each sign-in provider of the host's OAuth model. After a
    /// provider is chosen the model is polled until it holds a session (the go-to-next handler is
    /// then called) or an error (which the model displays).
    /// </summary>
    public partial class OAuthCollection : UserControl
    {
        /// <summary>
        /// mModel is used in LoginProvider and OnOAuthTimer without a null check; those run only
        /// from buttons that LoadOAuthIcons creates when mModel is set.
        /// </summary>
        private IOAuthLoginManagedModel mModel;
        private RoutedEventHandler mGoToNext;
        private DispatcherTimer mOAuthTimer;

        public OAuthCollection()
        {
            InitializeComponent();
        }

        public IOAuthLoginManagedModel OAuthModel
        {
            set { mModel = value; }
        }

        public void SetGoToNext(RoutedEventHandler goToNext)
        {
            mGoToNext = goToNext;
        }

        public void LoadOAuthIcons()
        {
            List<ExternalAccount> accounts = new List<ExternalAccount>();
            if (mModel != null && mModel.IsOAuthEnabled())
            {
                uint count = mModel.GetNumberOfOAuthProviders();
                for (int index = 0; index < count; index++)
                {
                    string iconURL = "", providerName = "";
                    int providerID = 0;
                    // A provider whose info cannot be read is skipped, but each command keeps the
                    // model's index, so button positions need not match provider indexes.
                    if (!mModel.GetOAuthProviderInfo(index, ref iconURL, ref providerName, ref providerID))
                        continue;

                    Uri iconUri;
                    ImageSource icon = null;
                    // An empty or unparsable URL still adds the button, only without an icon.
                    if (!string.IsNullOrEmpty(iconURL) && Uri.TryCreate(iconURL, UriKind.RelativeOrAbsolute, out iconUri))
                        icon = new BitmapImage(iconUri);
                    accounts.Add(new ExternalAccount(new AuthenticateExternalAccountCommand(index, LoginProvider), icon, providerName));
                }
            }
            // Set even when OAuth is off, so a reload replaces any earlier buttons with an empty
            // list.
            providerList.ItemsSource = accounts;
        }

        public void ShutdownOAuthTimer()
        {
            if (mOAuthTimer != null)
            {
                mOAuthTimer.Stop();
                mOAuthTimer = null;
            }
        }

        private void LoginProvider(int index)
        {
            // Picking another provider while one is still polled stops the old timer, so two
            // timers never both call go-to-next.
            ShutdownOAuthTimer();
            if (!mModel.LoginOAuthProvider(index))
            {
                if (mModel.HasOAuthError())
                    mModel.DisplayOAuthError();
                return;
            }

            // A DispatcherTimer ticks on the UI thread, where go-to-next and the error display
            // run.
            mOAuthTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            mOAuthTimer.Tick += OnOAuthTimer;
            mOAuthTimer.Start();
        }

        private void OnOAuthTimer(object sender, EventArgs e)
        {
            // Error is checked before session, so when both are set the error is shown and
            // go-to-next is not called.
            if (mModel.HasOAuthError())
            {
                ShutdownOAuthTimer();
                mModel.DisplayOAuthError();
            }
            else if (mModel.HasOAuthSession())
            {
                // Stopped before go-to-next runs, so a later tick cannot call it a second time.
                ShutdownOAuthTimer();
                if (mGoToNext != null)
                    mGoToNext(this, new RoutedEventArgs());
            }
        }
    }
}
