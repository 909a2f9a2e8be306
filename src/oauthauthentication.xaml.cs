using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WindowsUI
{
    /// <summary>
    /// Interaction logic for oauthauthentication.xaml
    /// </summary>
    public partial class OAuthAuthenticationUI : FMWindow
    {
        /// <summary>
        /// Positions the dialog passes as int to the model's calc-string methods to pick which
        /// stored value to read, write, validate or edit; only members 12 through 21 are used here.
        /// </summary>
        public enum MailCalculations
        {
            kToCalculation = 0,
            kCCCalculation = 1,
            kBCCCalculation = 2,
            kSubjectCalculation = 3,
            kMessageCalculation = 4,
            kSMTPNameDescription = 5,
            kSMTPEmailAddr = 6,
            kSMTPReplyAddr = 7,
            kSMTPServer = 8,
            kSMTPPort = 9,
            kSMTPUserName = 10,
            kSMTPPassword = 11,
            kOAuthNameDescription = 12,
            kOAuthEmailAddr = 13,
            kOAuthReplyAddr = 14,
            kOAuthUserID = 15,
            kOAuthAccountEmail = 16,
            kOAuthPrivateKey = 17,
            kOAuthMPrincipalName = 18,
            kOAuthMTenantID = 19,
            kOAuthMClientID = 20,
            kOAuthMClientSecret = 21,
        }

        /// <summary>
        /// Model the dialog reads every field from when it loads and writes back to only when OK
        /// passes validation.
        /// </summary>
        private IOAuthAuthenticationWPFModelWrapper mModel;

        /// <summary>
        /// Passed as the first argument to the FMWindow base constructor.
        /// </summary>
        const int IDD_OAUTH_OPTIONS = 0x2306;

        /// <summary>
        /// Only stores the model; fields and the provider choice are filled in Window_Loaded, not
        /// here.
        /// </summary>
        public OAuthAuthenticationUI(IOAuthAuthenticationWPFModelWrapper model)
          : base(IDD_OAUTH_OPTIONS, true, true, false, null)
        {
            InitializeComponent();

            mModel = model;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The model's provider value is one-based and the combo index zero-based, so a stored
            // 2 selects index 1. A stored 0, or any value past the last combo item, falls back to
            // index 0.
            int oAuthProvider = mModel.GetOauthProvider() - 1;
            if (oAuthProvider < 0 || oAuthProvider >= IDC_OAUTH_PROVIDER_COMBO.Items.Count)
            {
                oAuthProvider = 0;
            }
            IDC_OAUTH_PROVIDER_COMBO.SelectedIndex = oAuthProvider;

            // Binds each edit box to its calculation position, its button and the model; the two
            // Preview handlers' call to FMUtils.CheckAndValidateCalcTextBoxes receives this window
            // and the model.
            this.IDC_OAUTH_NAME_EDIT.SetAssociatedButton((int)MailCalculations.kOAuthNameDescription,
              this.IDC_OAUTH_NAME_BUTTON, mModel);
            this.IDC_OAUTH_EMAIL_ADDR_EDIT.SetAssociatedButton((int)MailCalculations.kOAuthEmailAddr,
              this.IDC_OAUTH_EMAIL_ADDR_BUTTON, mModel);
            this.IDC_OAUTH_REPLY_ADDR_EDIT.SetAssociatedButton((int)MailCalculations.kOAuthReplyAddr,
              this.IDC_OAUTH_REPLY_ADDR_BUTTON, mModel);
            this.IDC_USER_ID_EDIT.SetAssociatedButton((int)MailCalculations.kOAuthUserID,
              this.IDC_USER_ID_BUTTON, mModel);
            this.IDC_SERVICE_ACCOUNT_EDIT.SetAssociatedButton((int)MailCalculations.kOAuthAccountEmail,
              this.IDC_SERVICE_ACCOUNT_BUTTON, mModel);
            this.IDC_PRIVATE_KEY_EDIT.SetAssociatedButton((int)MailCalculations.kOAuthPrivateKey,
              this.IDC_PRIVATE_KEY_BUTTON, mModel);
            this.IDC_PRINCIPAL_NAME_EDIT.SetAssociatedButton((int)MailCalculations.kOAuthMPrincipalName, 
              this.IDC_PRINCIPAL_NAME_BUTTON, mModel);
            this.IDC_TENANT_ID_EDIT.SetAssociatedButton((int)MailCalculations.kOAuthMTenantID, 
              this.IDC_TENANT_ID_BUTTON, mModel);
            this.IDC_CLIENT_ID_EDIT.SetAssociatedButton((int)MailCalculations.kOAuthMClientID, 
              this.IDC_CLIENT_ID_BUTTON, mModel);
            this.IDC_CLIENT_SECRET_EDIT.SetAssociatedButton((int)MailCalculations.kOAuthMClientSecret, 
              this.IDC_CLIENT_SECRET_BUTTON, mModel);

            // One buffer is passed by ref to every GetCalcString and GetPasswordMaskText call
            // below, so each box's value is read just before it is assigned.
            string data = "";
            mModel.GetCalcString((int)MailCalculations.kOAuthNameDescription, ref data);
            IDC_OAUTH_NAME_EDIT.Text = data;
            // Clearing the undo stack after the assignment makes the loaded value the starting
            // point, so Undo cannot step back past it.
            FMUtils.ClearUndoStack(IDC_OAUTH_NAME_EDIT);

            mModel.GetCalcString((int)MailCalculations.kOAuthEmailAddr, ref data);
            IDC_OAUTH_EMAIL_ADDR_EDIT.Text = data;
            FMUtils.ClearUndoStack(IDC_OAUTH_EMAIL_ADDR_EDIT);

            mModel.GetCalcString((int)MailCalculations.kOAuthReplyAddr, ref data);
            IDC_OAUTH_REPLY_ADDR_EDIT.Text = data;
            FMUtils.ClearUndoStack(IDC_OAUTH_REPLY_ADDR_EDIT);

            mModel.GetCalcString((int)MailCalculations.kOAuthUserID, ref data);
            IDC_USER_ID_EDIT.Text = data;
            FMUtils.ClearUndoStack(IDC_USER_ID_EDIT);

            mModel.GetCalcString((int)MailCalculations.kOAuthAccountEmail, ref data);
            IDC_SERVICE_ACCOUNT_EDIT.Text = data;
            FMUtils.ClearUndoStack(IDC_SERVICE_ACCOUNT_EDIT);

            mModel.GetCalcString((int)MailCalculations.kOAuthPrivateKey, ref data);
            IDC_PRIVATE_KEY_EDIT.Text = data;
            // The mask text is fetched into the same buffer, so this must come after the key's
            // value has been copied into Text or the mask would overwrite it.
            mModel.GetPasswordMaskText(ref data);
            IDC_PRIVATE_KEY_EDIT.SetPasswordMask(data);
            FMUtils.ClearUndoStack(IDC_PRIVATE_KEY_EDIT);

            mModel.GetCalcString((int)MailCalculations.kOAuthMPrincipalName, ref data);
            IDC_PRINCIPAL_NAME_EDIT.Text = data;
            FMUtils.ClearUndoStack(IDC_PRINCIPAL_NAME_EDIT);

            mModel.GetCalcString((int)MailCalculations.kOAuthMTenantID, ref data);
            IDC_TENANT_ID_EDIT.Text = data;
            FMUtils.ClearUndoStack(IDC_TENANT_ID_EDIT);

            mModel.GetCalcString((int)MailCalculations.kOAuthMClientID, ref data);
            IDC_CLIENT_ID_EDIT.Text = data;
            FMUtils.ClearUndoStack(IDC_CLIENT_ID_EDIT);

            mModel.GetCalcString((int)MailCalculations.kOAuthMClientSecret, ref data);
            IDC_CLIENT_SECRET_EDIT.Text = data;
            mModel.GetPasswordMaskText(ref data);
            IDC_CLIENT_SECRET_EDIT.SetPasswordMask(data);
            FMUtils.ClearUndoStack(IDC_CLIENT_SECRET_EDIT);

            // Enable/Disable the appropriate controls.
            EnableControls();

            // This EnableControls call comes after the email address text has been loaded, so a
            // non-zero provider clears and disables that box for the value just read.
            IDC_OAUTH_PROVIDER_COMBO.Focus();
        }

        /// <summary>
        /// Validation runs in a fixed order and stops at the first failure, leaving the dialog open
        /// with focus on the offending field. Only when every field passes are all values written
        /// to the model and the window closed.
        /// </summary>
        protected void OnOK(object sender, RoutedEventArgs e)
        {
            bool validateCalcOK = true;
            // The && chain short-circuits, so once one box fails, later boxes are not checked. The
            // private key and client secret boxes are left out here and are validated through the
            // model below.
            validateCalcOK = this.IDC_OAUTH_NAME_EDIT.ValidateCalcString() &&
              this.IDC_OAUTH_EMAIL_ADDR_EDIT.ValidateCalcString() &&
              this.IDC_OAUTH_REPLY_ADDR_EDIT.ValidateCalcString() &&
              this.IDC_USER_ID_EDIT.ValidateCalcString() &&
              this.IDC_SERVICE_ACCOUNT_EDIT.ValidateCalcString() &&
              this.IDC_PRINCIPAL_NAME_EDIT.ValidateCalcString() &&
              this.IDC_TENANT_ID_EDIT.ValidateCalcString() &&
              this.IDC_CLIENT_ID_EDIT.ValidateCalcString();

            if (validateCalcOK)
            {
                int start = 0;
                int end = 0;
                string data = IDC_PRIVATE_KEY_EDIT.GetCalcString();
                // The model reports the bad span as start and end positions; for example start 4
                // and end 9 select five characters in the box so the user sees where the error is.
                validateCalcOK = mModel.ValidateCalcString((int)MailCalculations.kOAuthPrivateKey, ref data, ref start, ref end);
                if (!validateCalcOK)
                {
                    IDC_PRIVATE_KEY_EDIT.SelectionStart = start;
                    IDC_PRIVATE_KEY_EDIT.SelectionLength = end - start;
                    Keyboard.Focus(this.IDC_PRIVATE_KEY_EDIT);
                }
            }

            if (validateCalcOK)
            {
                int start = 0;
                int end = 0;
                string data = IDC_CLIENT_SECRET_EDIT.GetCalcString();
                // Runs only if the private key passed, so at most one field is highlighted per
                // click.
                validateCalcOK = mModel.ValidateCalcString((int)MailCalculations.kOAuthMClientSecret, ref data, ref start, ref end);
                if (!validateCalcOK)
                {
                    IDC_CLIENT_SECRET_EDIT.SelectionStart = start;
                    IDC_CLIENT_SECRET_EDIT.SelectionLength = end - start;
                    Keyboard.Focus(this.IDC_CLIENT_SECRET_EDIT);
                }
            }

            if (validateCalcOK)
            {
                // At this point the UI is validated.  Put the UI data into the model
                String data = IDC_OAUTH_NAME_EDIT.Text;
                // Writes happen only after every check has passed, so a failure leaves the model
                // unchanged.
                mModel.SetCalcString((int)MailCalculations.kOAuthNameDescription, ref data);

                data = IDC_OAUTH_EMAIL_ADDR_EDIT.Text;
                mModel.SetCalcString((int)MailCalculations.kOAuthEmailAddr, ref data);

                data = IDC_OAUTH_REPLY_ADDR_EDIT.Text;
                mModel.SetCalcString((int)MailCalculations.kOAuthReplyAddr, ref data);

                data = IDC_USER_ID_EDIT.Text;
                mModel.SetCalcString((int)MailCalculations.kOAuthUserID, ref data);

                data = IDC_SERVICE_ACCOUNT_EDIT.Text;
                mModel.SetCalcString((int)MailCalculations.kOAuthAccountEmail, ref data);

                // The two masked fields are read through GetCalcString, the same call used to
                // validate them, rather than through Text.
                data = IDC_PRIVATE_KEY_EDIT.GetCalcString();
                mModel.SetCalcString((int)MailCalculations.kOAuthPrivateKey, ref data);

                data = IDC_PRINCIPAL_NAME_EDIT.Text;
                mModel.SetCalcString((int)MailCalculations.kOAuthMPrincipalName, ref data);

                data = IDC_TENANT_ID_EDIT.Text;
                mModel.SetCalcString((int)MailCalculations.kOAuthMTenantID, ref data);

                data = IDC_CLIENT_ID_EDIT.Text;
                mModel.SetCalcString((int)MailCalculations.kOAuthMClientID, ref data);

                data = IDC_CLIENT_SECRET_EDIT.GetCalcString();
                mModel.SetCalcString((int)MailCalculations.kOAuthMClientSecret, ref data);

                // Converts the zero-based combo index back to the one-based value read in
                // Window_Loaded.
                mModel.SetOauthProvider(IDC_OAUTH_PROVIDER_COMBO.SelectedIndex + 1);

                // Reached only on success; every failure path above leaves the dialog open.
                this.Close();
            }
        }

        /// <summary>
        /// Closes without writing anything to the model, so all edits made in the dialog are
        /// discarded.
        /// </summary>
        protected void OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Checks the calc text boxes on any mouse release unless focus is on the Cancel button, so
        /// clicking Cancel does not first trigger a validation check.
        /// </summary>
        private void PreviewMouseUpHandler(object sender, MouseButtonEventArgs e)
        {
            if ((Keyboard.FocusedElement != null) && (Keyboard.FocusedElement != IDCANCEL))
            {
                FMUtils.CheckAndValidateCalcTextBoxes(this, mModel, false);
            }
        }

        /// <summary>
        /// Checks the calc text boxes when Tab is released and an element holds keyboard focus,
        /// covering moves between fields by keyboard.
        /// </summary>
        private void PreviewKeyUpHandler(object sender, KeyEventArgs e)
        {
            if ((e.Key == Key.Tab) && (Keyboard.FocusedElement != null))
            {
                FMUtils.CheckAndValidateCalcTextBoxes(this, mModel, false);
            }
        }

        /// <summary>
        /// Index 0 shows the oAuthGoogle panel and enables the email address row; any other index
        /// shows oAuthMicrosoft, disables that row and empties its box. The row's label is made
        /// visible only in the index 0 branch.
        /// </summary>
        private void EnableControls()
        {
            if (IDC_OAUTH_PROVIDER_COMBO.SelectedIndex == 0)
            {
                IDC_OAUTH_EMAIL_ADDR_LABEL.Visibility = Visibility.Visible;
                IDC_OAUTH_EMAIL_ADDR_LABEL.IsEnabled = true;
                IDC_OAUTH_EMAIL_ADDR_EDIT.IsEnabled = true;
                IDC_OAUTH_EMAIL_ADDR_BUTTON.IsEnabled = true;
                oAuthGoogle.Visibility = Visibility.Visible;
                oAuthMicrosoft.Visibility = Visibility.Collapsed;
            }
            else
            {
                IDC_OAUTH_EMAIL_ADDR_LABEL.IsEnabled = false;
                IDC_OAUTH_EMAIL_ADDR_EDIT.IsEnabled = false;
                // Because the box is emptied, OK with a non-zero provider stores an empty string
                // for kOAuthEmailAddr, and switching back to index 0 does not restore the earlier
                // value.
                IDC_OAUTH_EMAIL_ADDR_EDIT.Text = "";
                IDC_OAUTH_EMAIL_ADDR_BUTTON.IsEnabled = false;
                oAuthMicrosoft.Visibility = Visibility.Visible;
                oAuthGoogle.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Re-applies the Google or Microsoft layout each time the provider selection changes.
        /// </summary>
        private void IDC_OAUTH_PROVIDER_COMBO_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            EnableControls();
        }

        /// <summary>
        /// Each button handler passes its own edit box and calculation position to
        /// GenericSpecifyCalcText.
        /// </summary>
        private void IDC_OAUTH_NAME_BUTTON_Click(object sender, RoutedEventArgs e)
        {
            GenericSpecifyCalcText(IDC_OAUTH_NAME_EDIT, (int)MailCalculations.kOAuthNameDescription);
        }

        private void IDC_OAUTH_EMAIL_ADDR_BUTTON_Click(object sender, RoutedEventArgs e)
        {
            GenericSpecifyCalcText(IDC_OAUTH_EMAIL_ADDR_EDIT, (int)MailCalculations.kOAuthEmailAddr);
        }

        private void IDC_OAUTH_REPLY_ADDR_BUTTON_Click(object sender, RoutedEventArgs e)
        {
            GenericSpecifyCalcText(IDC_OAUTH_REPLY_ADDR_EDIT, (int)MailCalculations.kOAuthReplyAddr);
        }

        private void IDC_USER_ID_BUTTON_Click(object sender, RoutedEventArgs e)
        {
            GenericSpecifyCalcText(IDC_USER_ID_EDIT, (int)MailCalculations.kOAuthUserID);
        }

        private void IDC_SERVICE_ACCOUNT_BUTTON_Click(object sender, RoutedEventArgs e)
        {
            GenericSpecifyCalcText(IDC_SERVICE_ACCOUNT_EDIT, (int)MailCalculations.kOAuthAccountEmail);
        }

        private void IDC_PRIVATE_KEY_BUTTON_Click(object sender, RoutedEventArgs e)
        {
            GenericSpecifyCalcText(IDC_PRIVATE_KEY_EDIT, (int)MailCalculations.kOAuthPrivateKey);
        }

        private void IDC_PRINCIPAL_NAME_BUTTON_Click(object sender, RoutedEventArgs e)
        {
            GenericSpecifyCalcText(IDC_PRINCIPAL_NAME_EDIT, (int)MailCalculations.kOAuthMPrincipalName);
        }

        private void IDC_TENANT_ID_BUTTON_Click(object sender, RoutedEventArgs e)
        {
            GenericSpecifyCalcText(IDC_TENANT_ID_EDIT, (int)MailCalculations.kOAuthMTenantID);
        }

        private void IDC_CLIENT_ID_BUTTON_Click(object sender, RoutedEventArgs e)
        {
            GenericSpecifyCalcText(IDC_CLIENT_ID_EDIT, (int)MailCalculations.kOAuthMClientID);
        }

        private void IDC_CLIENT_SECRET_BUTTON_Click(object sender, RoutedEventArgs e)
        {
            GenericSpecifyCalcText(IDC_CLIENT_SECRET_EDIT, (int)MailCalculations.kOAuthMClientSecret);
        }

        /// <summary>
        /// Hands the box's current calc string to the model's SpecifyCalcString. If that returns
        /// true, the returned text is trimmed, for example "  Name " becomes "Name", placed in the
        /// box, fully selected and focused. If it returns false, the box is left unchanged.
        /// </summary>
        private void GenericSpecifyCalcText(FMCalcValidationTextBox tb, int calcPos)
        {
            string data = tb.GetCalcString();
            if (mModel.SpecifyCalcString(calcPos, ref data))
            {
                string str = data.Trim();
                tb.Text = str;
                tb.SelectAll();
                Keyboard.Focus(tb);
            }
        }
    }
}
