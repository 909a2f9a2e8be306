/*
 * Runs a two-step e-mail verification dialog. The user enters an address, asks the model to send a
 * code to it, and then types a six-character passcode, one character per text box. The model
 * supplies the labels, the initial e-mail and the first-time flag, checks the address format and
 * sends the mail. Each box is named with a trailing digit; the handlers parse that digit to move
 * focus between neighbouring boxes, spread pasted text and rebuild the passcode, which enables OK
 * only at full length. A one-second DispatcherTimer locks the send button and shows a countdown
 * before another send is possible.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace WindowsUI.AppleSignIn
{
    /// <summary>
    /// Interaction logic for AppleSignInPasscodeWindow.xaml
    /// </summary>
    public partial class AppleSignInPasscodeWindow : FMWindow, INotifyPropertyChanged
    {
        private const int IDD_APPLESIGNIN_PASSCODE = 1667;
        private const int NET_COMMUNICATION_ERROR = 20603;
        /// <summary>
        /// Also sets the naming scheme, passcodeTextBox1 to passcodeTextBox6. Only the last
        /// character of a name is parsed as its index.
        /// </summary>
        private const int NUMBER_OF_PASSCODE = 6;
        private const string passcodeTextBoxPrefix = "passcodeTextBox";
        private IAppleSignInPasscodeManagedModel mModel;
        /// <summary>
        /// Joined text of all boxes, rebuilt by UpdatePasscode and handed to the model on OK.
        /// </summary>
        string PasscodeString;
        /// <summary>
        /// Boxes in index order, collected once in the constructor, so UpdatePasscode joins the
        /// characters from left to right.
        /// </summary>
        ArrayList TextBoxArray;

        DispatcherTimer timer;
        string sendButtonText;

        private string dlgTitleString
        {
            get { return this.mModel?.GetDialogTitleString(); }
        }
        
        public string MainText
        {
            get { return this.mModel?.GetPasscodeLabelString(); }
        }
        
        public string ErrorText
        {
            get { return this.mModel?.GetLastErrorLabelString(); }
        }

        /// <summary>
        /// Leaves mModel null; the ?. in the label properties then makes them return null.
        /// </summary>
        public AppleSignInPasscodeWindow() : this(null)
        {}

        public AppleSignInPasscodeWindow(IAppleSignInPasscodeManagedModel model)
            : base(IDD_APPLESIGNIN_PASSCODE, false, false, false)
        {
            this.mModel = model;
            this.InitializeComponent();

            this.TextBoxArray = new ArrayList();
            for (int i = 1; i <= NUMBER_OF_PASSCODE; i++)
            {
                string tbName = passcodeTextBoxPrefix + i.ToString();
                TextBox tb = FindName(tbName) as TextBox;
                TextBoxArray.Add(tb);
            }

            Loaded += new RoutedEventHandler(Dialog_Loaded);
        }

        void Dialog_Loaded(object sender, RoutedEventArgs e)
        {
            // OK starts disabled; only UpdatePasscode turns it on, once six characters are
            // present.
            ButtonOK.IsEnabled = false;

            // On a first visit only the e-mail part shows, and Enter sends. Later visits show the
            // passcode boxes with focus on the first box, and Enter confirms.
            if (this.mModel.GetIsFirstTime())
            {
                this.MainTextBlock.Visibility = Visibility.Hidden;
                this.PassCodeGrid.Visibility = Visibility.Hidden;
                this.ErrorTextBlock.Visibility = Visibility.Hidden;

                this.SendEmailButton.IsDefault = true;
            }
            else
            {
                this.passcodeTextBox1.Focus();
                this.ButtonOK.IsDefault = true;
                // The error line stays visible only when the model has error text.
                if (String.IsNullOrEmpty(this.ErrorText))
                {
                    this.ErrorTextBlock.Visibility = Visibility.Hidden;
                }
            }

            // Saved because the countdown overwrites Content, and disTimer_Tick restores the
            // caption from this field.
            this.sendButtonText = this.SendEmailButton.Content.ToString();
            this.EmailTextBox.Text = this.mModel.GetEmail();

            if (!String.IsNullOrEmpty(this.dlgTitleString))
            {
                this.Title = this.dlgTitleString;
            }

            // Created here, but started only by DrawVerifyCodeCountDown when a send is attempted.
            timer = new DispatcherTimer();
            timer.Tick += new EventHandler(disTimer_Tick);
            timer.Interval = new TimeSpan(0, 0, 0, 1, 0);
        }

        #region INotifyPropertyChanged Implementation
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the named property; OnPropertyChanged below does the same.
        /// </summary>
        protected void Notify(String propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        void OnPropertyChanged(string propertyName)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion INotifyPropertyChanged Implementation

        private void CloseCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void OnOKButton_Click(object sender, RoutedEventArgs e)
        {
            // OK is enabled only when PasscodeString has six characters. The model gets that code
            // together with whatever e-mail is in the box at this moment.
            this.mModel.SetPasscode(this.PasscodeString);

            this.mModel.SetEmail(this.EmailTextBox.Text);

            this.DialogResult = true;
            this.Close();
        }

        private void OnCancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void SendEmailButton_Click(object sender, RoutedEventArgs e)
        {
            string email = this.EmailTextBox.Text;
            // If the model rejects the address, nothing happens: no countdown and no send.
            if (this.mModel.CheckEmailFormat(email))
            {
                // The countdown starts before sending, so the button is locked even when the send
                // fails and the dialog stays open.
                DrawVerifyCodeCountDown();
                int err = this.mModel.SendEmail(email);
                // A result of zero means the send worked. The passcode area appears, and Enter
                // moves from Send to OK.
                if (err == 0)
                {
                    this.MainTextBlock.Visibility = Visibility.Visible;
                    this.PassCodeGrid.Visibility = Visibility.Visible;

                    this.passcodeTextBox1.Focus();

                    this.SendEmailButton.IsDefault = false;
                    this.ButtonOK.IsDefault = true;
                }
                else if (err == NET_COMMUNICATION_ERROR || mModel.GetMailFailedTimes() == 0)
                {
                    this.DialogResult = false;
                    this.Close();
                }
            }
        }

        /// <summary>
        /// Spreads a box's multi-character text over it and the following boxes, one character
        /// each. For example, pasting 123456 into box 1 puts 1 in box 1, 2 in box 2, and so on up
        /// to 6 in box 6. The loop stops when the text runs out or after box 6, and any leftover
        /// characters are dropped. Each write fires PasscodeTextBox_TextChanged again with a single
        /// character, so that handler moves focus and updates the passcode as the loop goes.
        /// </summary>
        private void HandleTextBoxPaste(TextBox textBox)
        {
            string text = textBox.Text;

            string tbName = textBox.Name;
            string namePrefix = tbName.Substring(0, tbName.Length - 1);
            string indexStr = tbName.Substring(tbName.Length - 1, 1);
            int Index = 0;
            // Index is 0 when the name's last character is not a digit.
            int.TryParse(indexStr, out Index);

            for (; Index <= NUMBER_OF_PASSCODE; Index++)
            {
                tbName = namePrefix + Index.ToString();
                textBox = FindName(tbName) as TextBox;
                textBox.Text = text.Substring(0, 1);
                textBox.Focus();
                if (text.Length <= 1)
                {
                    break;
                }
                text = text.Substring(1, text.Length - 1);
            }
        }

        /// <summary>
        /// In boxes 1 to 5, more than one character is treated as a paste, and exactly one
        /// character moves focus to the next box, so typing flows left to right. Box 6 is instead
        /// cut back to its first character, with the caret at the end. An empty box moves no focus.
        /// Every change ends by rebuilding the passcode.
        /// </summary>
        private void PasscodeTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tb = sender as TextBox;

            string tbName = tb.Name;
            string namePrefix = tbName.Substring(0, tbName.Length - 1);
            string indexStr = tbName.Substring(tbName.Length - 1, 1);
            int Index = 0;
            int.TryParse(indexStr, out Index);

            int nextIndex = Index + 1;
            string nstr = namePrefix + nextIndex.ToString();

            if (Index < NUMBER_OF_PASSCODE)
            {
                if (tb.Text.Length > 1)
                {
                    // handle paste
                    HandleTextBoxPaste(tb);
                }
                else if (tb.Text.Length >= 1)
                {
                    TextBox ntb = FindName(nstr) as TextBox;
                    ntb.Focus();

                    if (tb.Text.Length > 1)
                    {
                        string text = tb.Text;
                        tb.Text = text.Substring(0, 1);
                    }
                }
            }
            else
            {
                if (tb.Text.Length > 1)
                {
                    string text = tb.Text;
                    tb.Text = text.Substring(0, 1);
                    tb.SelectionStart = tb.Text.Length;
                }
            }

            UpdatePasscode();
        }

        /// <summary>
        /// Selecting everything means the next typed character replaces the current one. The event
        /// is marked handled so it goes no further.
        /// </summary>
        private void PasscodeTextBox_MouseDown(object sender, System.Windows.Input.MouseEventArgs e)
        {
            TextBox tb = sender as TextBox;
            tb.Focus();
            tb.SelectAll();
            e.Handled = true;
        }

        /// <summary>
        /// In boxes 2 to 6: Delete or Backspace on an empty box clears and focuses the previous
        /// box; Left selects the previous box; Right selects the next box, or reselects box 6 when
        /// already there. In box 1, Left just reselects it and Right moves to box 2. Other keys
        /// pass through unhandled.
        /// </summary>
        private void PasscodeTextBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            TextBox tb = sender as TextBox;
            string tbName = tb.Name;
            string namePrefix = tbName.Substring(0, tbName.Length - 1);
            string indexStr = tbName.Substring(tbName.Length - 1, 1);
            int Index = 0;
            int.TryParse(indexStr, out Index);

            int previousIndex = Index - 1;
            int nextIndex = Index + 1;
            string prevstr = namePrefix + previousIndex.ToString();
            string nextstr = namePrefix + nextIndex.ToString();
            // For box 1 the name ends in 0, so no box is found; that is why box 1 has its own
            // branch below.
            TextBox ptb = FindName(prevstr) as TextBox;

            if (Index > 1)
            {
                switch (e.Key)
                {
                    case Key.Delete:
                    case Key.Back:
                        if (tb.Text.Length == 0)
                        {
                            ptb.Text = "";
                            ptb.Focus();
                            e.Handled = true;
                        }
                        break;
                    case Key.Left:
                        ptb.Focus();
                        ptb.SelectAll();
                        e.Handled = true;
                        break;
                    case Key.Right:
                        // For box 6 the name ends in 7, so no box is found; this lookup is used
                        // only when Index is below 6.
                        TextBox ntb = FindName(nextstr) as TextBox;
                        if (Index < NUMBER_OF_PASSCODE)
                        {
                            ntb.Focus();
                            ntb.SelectAll();
                            e.Handled = true;
                        }
                        else
                        {
                            tb.Focus();
                            tb.SelectAll();
                            e.Handled = true;
                        }
                        break;
                }
            }
            else
            {
                switch (e.Key)
                {
                    case Key.Left:
                        tb.Focus();
                        tb.SelectAll();
                        e.Handled = true;
                        break;
                    case Key.Right:
                        TextBox ntb = FindName(nextstr) as TextBox;
                        ntb.Focus();
                        ntb.SelectAll();
                        e.Handled = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Empty boxes add nothing. For example, digits in boxes 1, 2 and 4 give a three-character
        /// string, and OK stays off.
        /// </summary>
        private void UpdatePasscode()
        {
            string passcodeStr = "";
            foreach (TextBox tb in TextBoxArray)
            {
                passcodeStr += tb.Text;
            }
            PasscodeString = passcodeStr;

            if (PasscodeString.Length == NUMBER_OF_PASSCODE)
            {
                this.ButtonOK.IsEnabled = true;
            }
            else
            {
                this.ButtonOK.IsEnabled = false;
            }
        }

        #region Counting
        /// <summary>
        /// Seconds left on the send countdown; reset to 30 when the countdown ends.
        /// </summary>
        private int sendEmailTimeOut = 30;
        /// <summary>
        /// Starting at 30, the first 30 ticks show 30s down to 1s and count down by one each time.
        /// The 31st tick finds zero, stops the timer, resets the counter, restores the caption and
        /// enables the button again.
        /// </summary>
        private void disTimer_Tick(object sender, EventArgs e)
        {
            if (sendEmailTimeOut == 0)
            {
                timer.Stop();
                sendEmailTimeOut = 30;
                this.SendEmailButton.Content = this.sendButtonText;
                this.SendEmailButton.IsEnabled = true;
            }
            else
            {
                this.SendEmailButton.IsEnabled = false;

                if (this.SendEmailButton.Dispatcher.CheckAccess()) // CheckAccess returns true if you're on the dispatcher thread
                {
                    this.SendEmailButton.Content = sendEmailTimeOut.ToString() + "s";
                }
                else
                {
                    this.SendEmailButton.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                        new System.Action(
                          delegate ()
                          {
                              this.SendEmailButton.Content = sendEmailTimeOut.ToString() + "s";
                          }
                        ));
                }

                sendEmailTimeOut--;
            }
        }

        /// <summary>
        /// Only starts the timer; the button changes at the first tick, one second later.
        /// </summary>
        private void DrawVerifyCodeCountDown()
        {
            timer.Start();
        }
        #endregion
    }
}
