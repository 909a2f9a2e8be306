using System.Windows;
using System.Windows.Controls;

namespace WindowsUI
{
    /// <summary>
    /// Names a new file made from a template and picks the host to create it on. The host comes
    /// from a server picker popover. dialogResponse tells the caller what was chosen: IDOK with a
    /// name and host, IDLOCAL to save locally instead, or IDCANCEL.
    /// </summary>
    public partial class NewTemplateDialogUI : FMWindow, ServerPickerPopoverInterface
    {
        private const int IDD_NEW_TEMPLATE = 14152;

        private const int IDLOCAL = 3;

        private IServerPickerManagedModel mServerPickerModel;
        private string mInvalidCharsError;
        private FMPopover mServerPickerPopover;

        public string fileName { get; set; }
        public string serverID { get; set; }
        public string orgID { get; set; }
        public string hostAddress { get; set; }
        public int dialogResponse { get; set; }

        public NewTemplateDialogUI(IServerPickerManagedModel serverPickerModel, string fileName, bool existsLocally, string invalidCharsError)
            : base(IDD_NEW_TEMPLATE, false, false, false, null)
        {
            InitializeComponent();
            mServerPickerModel = serverPickerModel;
            mInvalidCharsError = invalidCharsError;
            dialogResponse = PopoverCloseReason.IDCANCEL;
            this.fileName = fileName;
            serverID = orgID = hostAddress = string.Empty;

            // Saving locally copies the template's own local file, so it is offered only when
            // the template exists on this machine.
            btnLocal.Visibility = existsLocally ? Visibility.Visible : Visibility.Collapsed;
            tbFileName.Text = fileName;
            tbFileName.SelectAll();
        }

        private void UpdateOKButton()
        {
            btnOK.IsEnabled = tbFileName.Text.Trim().Length > 0 && !string.IsNullOrEmpty(hostAddress);
        }

        private void OnFileNameChanged(object sender, TextChangedEventArgs e)
        {
            UpdateOKButton();
        }

        private void OnChooseHost(object sender, RoutedEventArgs e)
        {
            // A second click while the popover is open closes it.
            if (mServerPickerPopover != null)
            {
                mServerPickerPopover.Close();
                return;
            }

            // Only hosts that can take a new file are listed.
            mServerPickerModel.SetRequiresCreateNewInCloud(true);
            Rect ownerRect = FMPopover.GetAbsolutePlacement(btnHost, true);
            ServerPickerPopoverModel popoverModel = new ServerPickerPopoverModel(this, ownerRect, mServerPickerModel);
            System.Windows.Interop.WindowInteropHelper helper = new System.Windows.Interop.WindowInteropHelper(this);
            mServerPickerPopover = new FMPopover(popoverModel, typeof(ServerPickerPopover), helper.Handle);

            ServerPickerPopover content = mServerPickerPopover.popoverDashboard.Children.Count > 0 ? mServerPickerPopover.popoverDashboard.Children[0] as ServerPickerPopover : null;
            if (content != null)
            {
                content.ServerPicker.SelectionChange += (s, args) => SelectHost(content.ServerPicker.HostsTreeView.SelectedItem as HostRepresentation);
                content.ServerPicker.DoubleClick += (s, args) => mServerPickerPopover?.Close();
            }
            mServerPickerPopover.Show();
        }

        private void SelectHost(HostRepresentation host)
        {
            if (host == null)
            {
                return;
            }
            hostAddress = host.HostAddress;
            orgID = host.orgID;
            serverID = mServerPickerModel.GetServerID(host.fullKeyPath);
            btnHost.Content = string.IsNullOrEmpty(host.DisplayName) ? host.HostAddress : host.DisplayName;
            UpdateOKButton();
        }

        /// <summary>
        /// Called by the server picker popover's model once the popover has closed.
        /// </summary>
        public void ResetPopover()
        {
            mServerPickerPopover = null;
        }

        private void OnOK(object sender, RoutedEventArgs e)
        {
            string name = tbFileName.Text.Trim();
            if (name.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0)
            {
                MessageBox.Show(this, mInvalidCharsError, Title, MessageBoxButton.OK, MessageBoxImage.Error);
                tbFileName.Focus();
                return;
            }

            fileName = name;
            dialogResponse = PopoverCloseReason.IDOK;
            Close();
        }

        private void OnLocal(object sender, RoutedEventArgs e)
        {
            fileName = tbFileName.Text.Trim();
            dialogResponse = IDLOCAL;
            Close();
        }
    }
}
