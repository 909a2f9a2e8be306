/*
 * Code-behind for a modal dialog that shows a message from the model and offers OK, Cancel and a
 * way to open an associated log file. The model passed to the constructor is kept for the window's
 * lifetime and queried when the window loads and when the log is requested. OK marks the result
 * true before closing, while Cancel only closes.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace WindowsUI
{
    public partial class SaveCopyAsSelfContainedUI : FMWindow
    {
        private ISaveCopyAsSelfContainedManagedModel m_Model;
        private const int IDD_SELF_CONTAINED_COPY = 8897;

        public SaveCopyAsSelfContainedUI(ISaveCopyAsSelfContainedManagedModel model) : base(IDD_SELF_CONTAINED_COPY, false, true, false, null)
        {
            InitializeComponent();
            m_Model = model;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // A TextBlock shows underscores as they are, so the text is not escaped for access keys.
            IDC_SELFCONTAINEDCOPYERROR_TEXT_STATIC.Text = m_Model.GetDialogText();

            // Focus starts on OK, so the keyboard acts on it first.
            this.IDOK.Focus();
        }

        protected void OnOK(object sender, RoutedEventArgs e)
        {
            // Cancel never sets DialogResult, so ShowDialog returns true only for this path.
            this.DialogResult = true;
            this.Close();
        }

        protected void OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        protected void OnOpenLog(object sender, RoutedEventArgs e)
        {
            string associatedLog = m_Model.GetAssociatedLogFileLocation();
            // A null location means there is no log, so the request is ignored.
            if (associatedLog == null)
                return;
            // A path that does not exist is skipped silently, with no error shown.
            if (File.Exists(associatedLog))
            {
                // UseShellExecute opens the log with the program the shell associates with its
                // file type, rather than trying to run it as an executable.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(associatedLog) { UseShellExecute = true });
            }
        }
    }
}
