using System.Windows;


namespace WindowsUI
{
    /// <summary>
    /// Interaction logic for DiskFullExtInfoWPFWindow.xaml
    /// </summary>
    public partial class DiskFullExtInfoWPFWindow : FMWindow
    {
        private IDiskFullExtInfoManagedModelWrapper mModel;

        private const int IDD_DISK_FULL_EXTENDED_INFO_ERROR = 8897;

        /// <summary>
        /// construct the dialog
        /// </summary>
        /// <param name="model">data model that this dialog controls</param>
        public DiskFullExtInfoWPFWindow(IDiskFullExtInfoManagedModelWrapper model) : base(IDD_DISK_FULL_EXTENDED_INFO_ERROR, false, true, false)
        {
            this.InitializeComponent();

            mModel = model;

            this.Loaded += Window_Loaded; // to finish initializing ui
        }


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // get dialog title
            Title = mModel.GetDialogTitle();

            // get dialog texts
            string epilog = mModel.GetDialogPreambleText();
            // Each model text goes straight into its own control, one after another. The reused
            // local carries nothing from one step to the next.
            IDC_DISKFULL_PREAMBLE_STATIC_CONTENTS.Text = epilog;
            epilog = mModel.GetDestinationText();
            IDC_DISKFULL_DESTINATION.Text = epilog;
            epilog = mModel.GetFreeText();
            IDC_DISKFULL_FREE_SPACE.Text = epilog;
            epilog = mModel.GetRequiredText();
            IDC_DISKFULL_REQUIRED_SPACE.Text = epilog;
            epilog = mModel.GetEpilogText();
            IDC_DISKFULL_EPILOG_STATIC.Text = epilog;

            // set the focus onto the OK button
            IDOK.Focus();
        }

        protected void OnOK(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
