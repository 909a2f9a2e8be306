namespace WindowsUI
{
    /// <summary>
    /// Shown modally while a new hosted file is created from a template; the code that started
    /// the work closes it when the work returns.
    /// </summary>
    public partial class CreateNewInCloudProgressDialogUI : FMWindow
    {
        private const int IDD_CREATE_NEW_IN_CLOUD_PROGRESS = 14150;

        public CreateNewInCloudProgressDialogUI() : base(IDD_CREATE_NEW_IN_CLOUD_PROGRESS, false, false, false, null)
        {
            InitializeComponent();
        }
    }
}
