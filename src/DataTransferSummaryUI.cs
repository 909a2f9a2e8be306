/*
 * Summary window for a finished transfer, filled from a model in Window_Loaded. It shows a
 * preface, a success or failure marker, status, transferred and skipped values, an epilogue, and
 * an Open Log button when the model has a log file. OK sets DialogResult to true; Cancel only
 * closes.
 */
using System;
using System.Diagnostics;
using System.Windows;

namespace WindowsUI
{
    /// <summary>
    /// Interaction logic for DataTransferSummary.xaml
    /// </summary>
    public partial class DataTransferSummaryUI : FMWindow
    {
        private IDataTransferSummaryManagedModel mModel;

        private const int IDD_CONTAINER_DATA_TRANSFER_SUMMARY = 8896;

        public DataTransferSummaryUI(IDataTransferSummaryManagedModel model)
            : base(
                IDD_CONTAINER_DATA_TRANSFER_SUMMARY,
                false   /*bShowOnTaskBar*/,
                true    /*bAffectsMainWindowScreenShots*/, 
                false   /*bResizeable*/, 
                null    /*owner*/) 
        {
            InitializeComponent();
            mModel = model;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            String preface = mModel.GetDialogPreface();
            // Only the preface gets underscore doubling, so WPF does not read them as access key
            // markers. The other labels take the model's text unchanged.
            preface = preface.Replace("_", "__");
            this.IDC_CONTAINERSUMMARY_PREAMBLE_STATIC.Content = preface;
            // One of the success and failure elements is visible at a time. Hidden keeps their
            // layout space reserved.
            this.IDC_CONTAINERSUMMARY_SUCCESS.Visibility = mModel.IsSuccess() ? Visibility.Visible : Visibility.Hidden;
            this.IDC_CONTAINERSUMMARY_FAILURE.Visibility = mModel.IsSuccess() ? Visibility.Hidden : Visibility.Visible;
            this.IDC_CONTAINERSUMMARY_STATUS_STATIC.Content = mModel.GetStatusValue();
            this.IDC_CONTAINERSUMMARY_XFERRED_STATIC.Content = mModel.GetTransferredValue();
            this.IDC_CONTAINERSUMMARY_SKIPPED_STATIC.Content = mModel.GetSkippedValue();
            this.IDC_CONTAINERSUMMARY_EPILOG_STATIC.Content = mModel.GetDialogEpilogue();
            // Without a log file, the button is both disabled and hidden.
            this.IDC_CONTAINERSUMMARY_OPENLOG_BUTTON.IsEnabled = mModel.HasAssociatedLogFile();
            this.IDC_CONTAINERSUMMARY_OPENLOG_BUTTON.Visibility = mModel.HasAssociatedLogFile() ? Visibility.Visible : Visibility.Hidden;
            this.IDOK.Focus();
        }

        protected void OnOK(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            this.Close();
            return;
        }

        protected void OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
            return;
        }

        protected void OnOpenLog(object sender, RoutedEventArgs e)
        {
            String sLogFileFullPath = mModel.GetAssociatedLogFileLocation();
            // The file's existence is checked at click time as well as the model flag, so a log
            // that was moved or deleted opens nothing.
            if ( mModel.HasAssociatedLogFile() && System.IO.File.Exists(sLogFileFullPath) )
            {
                // UseShellExecute hands the path to the shell, which opens it with the program
                // registered for its file type.
                Process.Start(new ProcessStartInfo(sLogFileFullPath) { UseShellExecute = true });
            }
        }
    }
}
