/*
 * Backs an about window that shows text from an optional model, copies the model's clipboard text
 * on a copy command and forwards the release notes, acknowledgements and license buttons to the
 * model. Every model call is null-conditional, so a window built with the parameterless
 * constructor shows null text and ignores clicks. The constructor subscribes to system
 * user-preference changes and Window_Closing unsubscribes. Between those two points each change
 * re-reads the model's dark-mode state and raises PropertyChanged only when that state differs
 * from the last value read.
 */
using System.Windows;
using System.ComponentModel;

using Microsoft.Win32;
using System.Windows.Input;
using Windows.System;
using System.Windows.Controls;

namespace WindowsUI.About
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow : FMWindow, INotifyPropertyChanged
    {
        private IAboutManagedModel Model { get; set; }
        private const int IDD_ABOUT_BOX = 1129;
        /// <summary>
        /// Holds the value from the most recent read of IsWindowsAppDarkMode, which the
        /// preference-change handler compares against.
        /// </summary>
        private bool wasWindowsAppDarkMode = false;

        #region Construction

        public AboutWindow()
            : this(null)
        {
        }

        public AboutWindow(IAboutManagedModel model)
            : base(IDD_ABOUT_BOX, resize: false, minimizeBox: false, maximizeBox: false)
        {
            this.Model = model;
            // SystemEvents is static, so this subscription keeps the window referenced until
            // Window_Closing removes it.
            SystemEvents.UserPreferenceChanged += SystemEvents_UserPreferenceChanged;
            InitializeComponent();
        }

        #endregion

        #region Bindings

        public string MainText
        {
            get
            {
                return Model?.GetMainText();
            }
        }

        public string ClipboardText
        {
            get
            {
                return Model?.GetClipboardText();
            }
        }

        #endregion

        #region Commands

        private void CloseCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.Close();
        }

        private void CopyCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            string clipboardText = this.ClipboardText;
            // With no model this text is null and the clipboard is left untouched.
            if (clipboardText != null)
            {
                Clipboard.SetData(DataFormats.UnicodeText, clipboardText);
            }
        }

        #endregion
        private void ReleaseNotesButton_Click(object sender, RoutedEventArgs e)
        {
            Model?.ShowReleaseNotes();
        }

        #region Button Clicks

        private void AcknowledgementsButton_Click(object sender, RoutedEventArgs e)
        {
            Model?.ShowAcknowledgements();
        }

        private void LicenseAgreementButton_Click(object sender, RoutedEventArgs e)
        {
            Model?.ShowLicenseAgreement();
        }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsWindowsAppDarkMode
        {
            get
            {
                bool? isDarkMode = Model?.IsDarkMode();
                // A null model counts as light mode, and every read of the property overwrites the
                // cached value.
                wasWindowsAppDarkMode = isDarkMode.HasValue && isDarkMode.Value;

                return wasWindowsAppDarkMode;
            }
        }

        private void SystemEvents_UserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
        {
            // The cached value on the left is read before the getter refreshes it. For example,
            // cached false with the model now reporting true raises the event, and a later
            // preference change while still true raises nothing.
            if (wasWindowsAppDarkMode != this.IsWindowsAppDarkMode)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsWindowsAppDarkMode)));
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            SystemEvents.UserPreferenceChanged -= SystemEvents_UserPreferenceChanged;
        }
    }
}
