/*
 * A WPF control that shows the server name taken from an IClearTagSetter, passes a clear-tag
 * checkbox state straight back to that setter, and reports its two buttons to an
 * IManagedEventHandler as OK or cancel. Both collaborators come through the constructor and are
 * first used when the control loads.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows.Interop;

namespace WindowsUI
{
    /// <summary>
    /// Interaction logic for HostedTagAlert.xaml
    /// </summary>
    public partial class HostedTagAlertUI : System.Windows.Controls.UserControl
    {

        //Members
        private IManagedEventHandler mEventHandler;
        private IClearTagSetter mSetter;
        /// <summary>
        /// WPF reads a single underscore in access-key-aware content as an access-key marker, so
        /// each one is doubled to make it show literally.
        /// </summary>
        private const string oldStr = "_";
        private const string newStr = "__";

        public HostedTagAlertUI(IClearTagSetter setter, IManagedEventHandler eventHandler)
        {
            mSetter = setter;
            mEventHandler = eventHandler;
            InitializeComponent();
            this.Loaded += Dialog_Loaded;
        }

        private void Dialog_Loaded(object sender, RoutedEventArgs e)
        {
            string sServer;

            mSetter.GetServer(out sServer);
            // For example, "my_server" becomes "my__server" and is displayed as "my_server".
            sServer = sServer.Replace(oldStr, newStr);
            this.ServerName.Content = sServer;
            this.ServerName.Visibility = System.Windows.Visibility.Visible;
            this.ServerText.Visibility = System.Windows.Visibility.Visible;
            hostedButton.Focus();
        }

        public void Local_Click(object sender, RoutedEventArgs e)
        {
            mEventHandler.OnOK();
        }

        public void Hosted_Click(object sender, RoutedEventArgs e)
        {
            mEventHandler.OnCancel();
        }

        private void Clear_Unchecked(object sender, RoutedEventArgs e)
        {
            // The checkbox writes its state to the setter at once, not when a button is clicked.
            mSetter.SetClearTag(false);
        }

        private void Clear_Checked(object sender, RoutedEventArgs e)
        {
            mSetter.SetClearTag(true);
        }
    }
}
