/*
 * Asks for the password to open an item. On load it fills the preamble and hint from the model,
 * hides the hint rows when there is no hint, and shows the warning image if the model asks for it.
 * OK stays enabled only while the password box is non-empty, and it passes the secure password to
 * the model before notifying the event handler.
 */
namespace WindowsUI
{
    /// <summary>
    /// Interaction logic for EAROpen.xaml
    /// </summary>
    public partial class EAROpenUI : System.Windows.Controls.UserControl
    {
        private IEAROpenManagedModel mModel;
        private IManagedEventHandler mEventHandler;

        public EAROpenUI(IEAROpenManagedModel model,
            IManagedEventHandler eventHandler)
            : base()
        {
            InitializeComponent();

            mModel = model;
            mEventHandler = eventHandler;
        }


        void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            string preamble = mModel.GetDialogPreamble();
            // Doubling each underscore shows it as a literal character instead of letting it be
            // read as an access-key marker.
            preamble = preamble.Replace("_", "__");
            preambleInner.Text = preamble;

            string hint = mModel.GetHint();
            hint = hint.Replace("_", "__");
            hintContentStaticInner.Text = hint;

            // Both the hint label and its content are hidden for an empty hint, and nothing in
            // this control shows them again.
            if (mModel.GetHint().Length == 0)
            {
                hintStatic.Visibility = System.Windows.Visibility.Hidden;
                hintContentStatic.Visibility = System.Windows.Visibility.Hidden;
            }

            passwordEdit.Focus();

            // The warning image is only ever made visible here, never hidden.
            if (mModel.GetShowWarning())
            {
                warningImage.Visibility = System.Windows.Visibility.Visible;
            }

            UpdateOK();
        }

        void PasswordBox_HandleCapsLock(object sender,
            System.Windows.Input.KeyEventArgs e)
        {
        }

        private void UpdateOK()
        {
            button2.IsEnabled = passwordEdit.Password.Length > 0;
        }

        protected void OnPasswordUpdated(object sender, System.Windows.RoutedEventArgs e)
        {
            UpdateOK();
        }

        protected void OnOK(object sender, System.Windows.RoutedEventArgs e)
        {
            // Uses the same non-empty test as UpdateOK, so OK with an empty box does nothing.
            if (passwordEdit.Password.Length > 0)
            {
                mModel.SetEncryptionPassword(passwordEdit.SecurePassword);
                mEventHandler.OnOK();
            }
        }

        protected void OnCancel(object sender, System.Windows.RoutedEventArgs e)
        {
            mEventHandler.OnCancel();
        }
    }
}
