/*
 * Collects a license certificate for an upgrade and closes only when the model accepts the license
 * key it holds together with the upgrade key. The upgrade key must be supplied through
 * SetUpgradeLicenseKey after construction. Browsing stores the chosen file, clears the stored key
 * and runs the OK path at once. On OK, a non-empty stored key is checked directly. Otherwise the
 * key is first read from the certificate.
 */
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Controls;

namespace WindowsUI.LicenseStatus
{
    /// <summary>
    /// Interaction logic for LicenseEntryUpgradeWindow.xaml
    /// </summary>
    public partial class LicenseEntryUpgradeWindow : FMWindow
    {
        private const int IDD_LICENSE_ENTRY = 10103;
        ILicenseStatusManagedModel mModel;
        private String newLicenseKey;
        /// <summary>
        /// Stays null until SetUpgradeLicenseKey is called, and while it is null or empty the OK
        /// path never closes the window.
        /// </summary>
        private String upgradeKey;
        private String newLicenseCertPath;

        public LicenseEntryUpgradeWindow(ILicenseStatusManagedModel model) : base((int)IDD_LICENSE_ENTRY)
        {
            mModel = model ?? throw new ArgumentNullException(nameof(model));

            InitializeComponent();
        }

        void OnBrowseClick(object sender, RoutedEventArgs e)
        {
            OpenFileDialog browseFileDlg = new OpenFileDialog();
            browseFileDlg.Filter = mModel.GetBrowseFilterStr();
            browseFileDlg.Multiselect = false;
            if (browseFileDlg.ShowDialog() == true)
            {
                // Clearing the key routes the OK check into the certificate branch, because the
                // key branch is taken only for a non-empty key.
                newLicenseKey = "";
                newLicenseCertPath = browseFileDlg.FileName;
                OKButton.IsEnabled = true;
                // Calling the OK handler directly validates the chosen file immediately, without a
                // second click.
                OnWindowDismiss(OKButton, e);
            }
        }

        /// <summary>
        /// This function is to be called after constructing this dialog.
        /// Has to provide upgrade license key
        /// </summary>
        public void SetUpgradeLicenseKey(String upgradeLicenseKey) { upgradeKey = upgradeLicenseKey; }


        void OnWindowDismiss(object sender, RoutedEventArgs e)
        {
            if (sender == OKButton)
            {
                bool isValidUpgradeLicenseKeyProvided = false;
                if (newLicenseKey != null && newLicenseKey != "")
                {
                    if (upgradeKey != null && upgradeKey != "")
                    {
                        if (mModel.IsValidUpgradeLicenseKeyProvided(newLicenseKey, upgradeKey))
                            isValidUpgradeLicenseKeyProvided = true;
                    }
                }
                else if (newLicenseCertPath != null && newLicenseCertPath != "")
                {
                    // The extracted key is kept in the field, so a later OK press takes the key
                    // branch with it and does not read the file again.
                    newLicenseKey = mModel.GetPriorVersionLicenseKeyFromCertificate(newLicenseCertPath);
                    if (upgradeKey != null && upgradeKey != "")
                    {
                        if (mModel.IsValidUpgradeLicenseKeyProvided(newLicenseKey, upgradeKey))
                            isValidUpgradeLicenseKeyProvided = true;
                    }
                }

                // A failed check leaves the window open, and nothing here reports the failure.
                if(isValidUpgradeLicenseKeyProvided)
                    Close();
            }
            else
            {
                Close();
            }
            // Marks the routed event handled so it does not propagate further.
            e.Handled = true;
        }
    }
}
