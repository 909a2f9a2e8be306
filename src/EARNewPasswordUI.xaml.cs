/*
 * Lets the user enter and confirm a new encryption password and a hint. On load it fills the first
 * box and the hint from the model, and every password change re-runs the enablement check. OK
 * writes the secure password and the hint back to the model before notifying the event handler,
 * while Cancel only notifies the handler.
 */
namespace WindowsUI
{
    /// <summary>
    /// Interaction logic for EARNewPassword.xaml
    /// </summary>
    public partial class EARNewPasswordUI : System.Windows.Controls.UserControl
    {
        private IEARNewPasswordManagedModel mModel;
        private IManagedEventHandler mEventHandler;

        public EARNewPasswordUI(IEARNewPasswordManagedModel model,
            IManagedEventHandler eventHandler)
            : base()
        {
            InitializeComponent();

            mModel = model;
            mEventHandler = eventHandler;
        }

        /// <summary>
        /// Shows the model's quality text for the first box and shows the mismatch label when the
        /// two boxes differ. OK is enabled only when the boxes match and are non-empty, so two
        /// empty boxes hide the label yet leave OK disabled.
        /// </summary>
        private void MaintainEnablements()
        {
            string pwd = passwordEdit1.Password;
            string confirmPwd = passwordEdit2.Password;

            string quality = mModel.GetPaswordQuality(pwd);
            pwQContentStatic.Content = quality;

            bool matching = pwd.Equals(confirmPwd);

            if (matching)
            {
                matchStatic.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                matchStatic.Visibility = System.Windows.Visibility.Visible;
            }
            button2.IsEnabled = matching && (pwd.Length > 0);
        }

        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Only the first box is pre-filled, so a non-empty stored password leaves the boxes
            // unequal and the mismatch label visible until the confirmation is typed.
            passwordEdit1.Password = mModel.GetEncryptionPassword();
            hintEdit.Text = mModel.GetPasswordHint();
            passwordEdit1.Focus();

            MaintainEnablements();
        }

        void PasswordBox_KeyDown1(object sender, System.Windows.Input.KeyEventArgs e)
        {
            PasswordBox_HandleCapsLock(passwordEdit1);
        }

        void PasswordBox_KeyDown2(object sender, System.Windows.Input.KeyEventArgs e)
        {
            PasswordBox_HandleCapsLock(passwordEdit2);
        }

        void PasswordBox_HandleCapsLock(System.Windows.Controls.PasswordBox password_box)
        {
        }

        protected void OnPasswordUpdated(object sender, System.Windows.RoutedEventArgs e)
        {
            MaintainEnablements();
        }

        protected void OnOK(object sender, System.Windows.RoutedEventArgs e)
        {
            // Rechecks the enablement result so the model is written only when the passwords match
            // and are non-empty.
            if (button2.IsEnabled)
            {
                mModel.SetEncryptionPassword(passwordEdit1.SecurePassword);
                mModel.SetPasswordHint(hintEdit.Text);

                mEventHandler.OnOK();
            }
        }
        protected void OnCancel(object sender, System.Windows.RoutedEventArgs e)
        {
            mEventHandler.OnCancel();
        }
    }
}
