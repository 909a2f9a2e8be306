/*
 * Lets the user pick a license certificate and, on OK, closes if the model accepts the
 * certificate. If the model does not accept it but the key read from it is an upgrade key, it
 * opens the upgrade dialog through the model. It then closes with a true DialogResult only when
 * the model reports a valid license. Any other sender simply closes the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace WindowsUI.LicenseStatus
{
    /// <summary>
    /// Interaction logic for LicenseEntryWindow.xaml
    /// </summary>
    public partial class LicenseEntryWindow : FMWindow
    {
        private const int IDD_LICENSE_ENTRY = 10102;
        ILicenseStatusManagedModel mModel;
        private String newLicenseKey;
        private String newLicenseCertPath;


        public LicenseEntryWindow(ILicenseStatusManagedModel model) : base((int)IDD_LICENSE_ENTRY)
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
                newLicenseKey = "";
                newLicenseCertPath = browseFileDlg.FileName;
                OKButton.IsEnabled = true;
                OnWindowDismiss(OKButton, e);
            }
        }

        void OnWindowDismiss(object sender, RoutedEventArgs e)
        {
            if (sender == OKButton)
            {
                // The key is read before the path is checked, so the model receives whatever path
                // is stored, including null when no file has been chosen yet.
                newLicenseKey = mModel.GetLicenseKeyFromCertificate(newLicenseCertPath );
                if (newLicenseCertPath != null && newLicenseCertPath != "")
                {
                    // An accepted certificate closes the window without setting DialogResult. Only
                    // the upgrade path sets it to true.
                    if (mModel.IsValidLicenseCertificateProvided(newLicenseCertPath))
                    {
                        Close();
                    }
                    else if (mModel.IsLicenseKeyUpgradeKey(newLicenseKey))
                    {
                        mModel.OpenLicenseEntryUpgradeDlg(newLicenseKey);
                        // Queried after the upgrade dialog call returns. If no valid license is
                        // reported, this window stays open.
                        if (mModel.UserProvideValidLicense())
                        {
                            this.DialogResult = true;
                            Close();
                        }
                    }
                }
            }
            else
            {
                Close();
            }
            e.Handled = true;
        }
    }
}
