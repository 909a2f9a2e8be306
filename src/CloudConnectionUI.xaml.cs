/*
 * A sign-in window for a cloud connection that collects a name and password and passes them to the
 * model given to its constructor. On load it points its web view at the URL the model supplies and
 * focuses the name box. OK either asks the model to log in, closing after a fixed number of failed
 * attempts, or stores the credentials when the model wants no login. Hover handlers underline a
 * link and switch the cursor. The forgot-password link runs the model's reset dialog.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace WindowsUI
{
    /// <summary>
    /// Interaction logic for CloudConnection.xaml
    /// </summary>
    public partial class CloudConnectionUI : Window
    {
       ICloudConnectionManagedModel mModel;
       /// <summary>
       /// Failed logins allowed before the window closes itself; starts at 5 and is counted down
       /// only when a login fails in OnOK.
       /// </summary>
       int mMaxTries;

        public CloudConnectionUI(ICloudConnectionManagedModel model)
        {
            InitializeComponent();
            mModel = model;
            mMaxTries = 5;
         }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            WindowHelper.InitWindow(this, true, false);
            // The web view shows the page the model names for this connection.
            string url = mModel.GetWebURL();
            // A null or empty URL leaves the web view where it is.
            if (!string.IsNullOrEmpty(url))
                WebView.Navigate(url);
            tbName.Focus();
        }

        protected void OnOK(object sender, RoutedEventArgs e)
        {
            string error = string.Empty;
            if (mModel.WantsLogin())
            {
                if (mModel.Login(tbName.Text, tbPassword.SecurePassword, ref error))
                {
                    this.Close();
                }
                else
                {
                    // The model hands back the reason in error, for the user to read.
                    MessageBox.Show(this, error, mModel.GetMessageBoxTitle(), MessageBoxButton.OK, MessageBoxImage.Error);

                    // Focus goes to the password if a name was typed, otherwise back to the name,
                    // with the text selected so it can be retyped.
                    if (tbName.Text.Length != 0)
                    {
                        tbPassword.Focus();
                        tbPassword.SelectAll();
                    }
                    else
                    {
                        tbName.Focus();
                        tbName.SelectAll();
                    }

                    // Predecrement: starting from 5, the fifth failure brings it to 0 and closes
                    // the window.
                    if(--mMaxTries <=0 )
                        this.Close();
                }
            }
            else
            {
                // No login is tried here; the model just receives the credentials.
                mModel.SetUserNameAndPassword(tbName.Text, tbPassword.SecurePassword);
                this.Close();
            }
        }

        protected void OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void OnMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // The cast requires the link's content to be a TextBlock and throws otherwise.
            TextBlock block = (TextBlock)link.Content;

            block.TextDecorations = TextDecorations.Underline;
            this.Cursor = Cursors.Hand;
        }

        private void MouseExit(object sender, System.Windows.Input.MouseEventArgs e)
        {
            TextBlock block = (TextBlock)link.Content;
            // ClearValue drops the local underline so the TextBlock falls back to the decorations
            // it would otherwise have.
            block.ClearValue(TextBlock.TextDecorationsProperty);
            this.Cursor = Cursors.Arrow;
        }

        private void ForgotPassword_Click(object sender, RoutedEventArgs e)
        {
            string name = tbName.Text;
            // The reset dialog returns the name through the ref parameter; the name box changes
            // only when the dialog reports success.
            if (mModel.ResetPasswordDialog(ref name))
            {
                tbName.Text = name;
            }
        }


    }
}
