using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace WindowsUI.UploadtoServer
{
    /// <summary>
    /// One button for each sign-in provider of the host's OAuth model. After a provider is chosen
    /// the model is polled until it holds a session (the go-to-next handler is then called) or an
    /// error (which the model displays).
    /// </summary>
    public partial class OAuthCollection : UserControl
    {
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
            providerPanel.Children.Clear();
            if (mModel == null || !mModel.IsOAuthEnabled())
                return;

            uint count = mModel.GetNumberOfOAuthProviders();
            for (int index = 0; index < count; index++)
            {
                string iconURL = "", providerName = "";
                int providerID = 0;
                if (!mModel.GetOAuthProviderInfo(index, ref iconURL, ref providerName, ref providerID))
                    continue;

                Button button = new Button { Tag = index, ToolTip = providerName, Margin = new Thickness(0, 0, 6, 6), Padding = new Thickness(4) };
                Uri iconUri;
                if (!string.IsNullOrEmpty(iconURL) && Uri.TryCreate(iconURL, UriKind.RelativeOrAbsolute, out iconUri))
                    button.Content = new Image { Source = new BitmapImage(iconUri), Width = 24, Height = 24 };
                else
                    button.Content = providerName;
                button.Click += OnProviderClick;
                providerPanel.Children.Add(button);
            }
        }

        public void ShutdownOAuthTimer()
        {
            if (mOAuthTimer != null)
            {
                mOAuthTimer.Stop();
                mOAuthTimer = null;
            }
        }

        private void OnProviderClick(object sender, RoutedEventArgs e)
        {
            ShutdownOAuthTimer();
            if (!mModel.LoginOAuthProvider((int)((Button)sender).Tag))
            {
                if (mModel.HasOAuthError())
                    mModel.DisplayOAuthError();
                return;
            }

            mOAuthTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            mOAuthTimer.Tick += OnOAuthTimer;
            mOAuthTimer.Start();
        }

        private void OnOAuthTimer(object sender, EventArgs e)
        {
            if (mModel.HasOAuthError())
            {
                ShutdownOAuthTimer();
                mModel.DisplayOAuthError();
            }
            else if (mModel.HasOAuthSession())
            {
                ShutdownOAuthTimer();
                if (mGoToNext != null)
                    mGoToNext(this, new RoutedEventArgs());
            }
        }
    }
}
