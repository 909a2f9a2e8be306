using System.Windows;
using System.Windows.Controls;

namespace WindowsUI
{
    /// <summary>
    /// Asks for a network path (fmnet:/host/file) and opens it through the host's model. Open is
    /// enabled only while the model calls the path valid; the dialog closes as accepted once the
    /// database has opened.
    /// </summary>
    public partial class NetworkPathDialogUI : FMWindow
    {
        private const int IDD_NETWORK_PATH = 14151;

        private INetworkPathDialogManagedModel mModel;

        public NetworkPathDialogUI(INetworkPathDialogManagedModel model) : base(IDD_NETWORK_PATH, false, false, false, null)
        {
            InitializeComponent();
            mModel = model;
        }

        public string networkPath
        {
            get { return tbNetworkPath.Text; }
            set
            {
                tbNetworkPath.Text = value;
                tbNetworkPath.CaretIndex = tbNetworkPath.Text.Length;
            }
        }

        private void OnPathChanged(object sender, TextChangedEventArgs e)
        {
            btnOK.IsEnabled = mModel.IsPathValid(networkPath);
        }

        private void OnOK(object sender, RoutedEventArgs e)
        {
            string path = networkPath;
            if (!mModel.IsPathValid(path))
            {
                return;
            }

            mModel.ClearSelectedFiles();
            mModel.AddFileSpecification(path);
            if (mModel.OpenDataBase(path))
            {
                DialogResult = true;
            }
        }
    }
}
