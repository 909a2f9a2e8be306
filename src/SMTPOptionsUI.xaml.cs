/*
 * Edits a script step's SMTP settings in a window backed by mModel. On load, each calc text box is
 * tied to its specify button and calculation slot, and each slot's string is read into its box.
 * The load also sets the encryption and authentication combos and enables the username and
 * password controls only when authentication is not the first entry. OnOK validates the boxes,
 * writes every slot and both combo values back to the model, then closes; any failed check leaves
 * the window open. mModel comes from the constructor and must be non-null before Window_Loaded or
 * any button runs.
 */
namespace WindowsUI
{
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;

	public partial class SMTPOptionsUI : FMWindow
	{
		#region Enumerations
		/// <summary>
		/// These values are the calculation slot numbers passed to the model as ints. This window
		/// only uses 5 through 11.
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
			kSMTPPassword = 11
		}
		#endregion

		#region Member data
		/// <summary>
		/// This is the window id passed to the FMWindow base constructor.
		/// </summary>
		private const Int32 IDD_SMTP_OPTIONS = 5999;
		/// <summary>
		/// These default ports are picked by encryption combo index in
		/// IDC_SMTP_CONN_ENCRYPTION_COMBO_SelectionChanged: index 1 gives 465, index 2 gives 587,
		/// and any other index, including -1, gives 25.
		/// </summary>
		private const string DefaultPort = "25";
		private const string DefaultSSLPort = "465";
		private const string DefaultTLSPort = "587";

		private ISMTPOptionsWPFModelWrapper mModel;

		#endregion

		public SMTPOptionsUI(ISMTPOptionsWPFModelWrapper model) : base(IDD_SMTP_OPTIONS, true, true, false, null)
		{
			InitializeComponent();
			mModel = model;
		}

		#region Event Handlers

		private void Window_Loaded(System.Object sender, System.Windows.RoutedEventArgs e)
		{
			// Each edit box is bound to its slot, its specify button and the model before any text
			// is loaded into it.
			IDC_SMTP_NAME_EDIT.SetAssociatedButton((int)MailCalculations.kSMTPNameDescription, IDC_SMTP_NAME_BUTTON, mModel);
			IDC_SMTP_EMAIL_ADDR_EDIT.SetAssociatedButton((int)MailCalculations.kSMTPEmailAddr, IDC_SMTP_EMAIL_ADDR_BUTTON, mModel);
			IDC_SMTP_REPLY_ADDR_EDIT.SetAssociatedButton((int)MailCalculations.kSMTPReplyAddr, IDC_SMTP_REPLY_ADDR_BUTTON, mModel);
			IDC_SMTP_SERVER_EDIT.SetAssociatedButton((int)MailCalculations.kSMTPServer, IDC_SMTP_SERVER_BUTTON, mModel);
			IDC_SMTP_PORT_EDIT.SetAssociatedButton((int)MailCalculations.kSMTPPort, IDC_SMTP_PORT_BUTTON, mModel);
			IDC_SMTP_USERNAME_EDIT.SetAssociatedButton((int)MailCalculations.kSMTPUserName, IDC_SMTP_USERNAME_BUTTON, mModel);
			IDC_SMTP_PASSWORD_EDIT.SetAssociatedButton((int)MailCalculations.kSMTPPassword, IDC_SMTP_PASSWORD_BUTTON, mModel);

			// One buffer is reused for every GetCalcString call below, and each read's result is
			// copied into a box before the next read.
			string pStr = "";

			// read data from script step
			mModel.GetCalcString((int)MailCalculations.kSMTPNameDescription, ref pStr);
			IDC_SMTP_NAME_EDIT.Text = pStr;
			FMUtils.ClearUndoStack(IDC_SMTP_NAME_EDIT);

			// A blank or whitespace-only port means no stored port. In that case TLS (index 2) is
			// selected and 587 is shown; otherwise the encryption index comes from the model.
			mModel.GetCalcString((int)MailCalculations.kSMTPPort, ref pStr);
			if (pStr.Trim() == "")
			{
				IDC_SMTP_CONN_ENCRYPTION_COMBO.SelectedIndex = 2; // default TLS
				pStr = DefaultTLSPort;
			}
			else
			{
				IDC_SMTP_CONN_ENCRYPTION_COMBO.SelectedIndex = mModel.GetEncryptionType();
			}

			// The port text is assigned after the encryption combo is set. The port from the step
			// therefore replaces any default that a selection change may have written into this
			// box.
			IDC_SMTP_PORT_EDIT.Text = pStr;
			FMUtils.ClearUndoStack(IDC_SMTP_PORT_EDIT);

			mModel.GetCalcString((int)MailCalculations.kSMTPEmailAddr, ref pStr);
			IDC_SMTP_EMAIL_ADDR_EDIT.Text = pStr;
			FMUtils.ClearUndoStack(IDC_SMTP_EMAIL_ADDR_EDIT);


			mModel.GetCalcString((int)MailCalculations.kSMTPReplyAddr, ref pStr);
			IDC_SMTP_REPLY_ADDR_EDIT.Text = pStr;
			FMUtils.ClearUndoStack(IDC_SMTP_REPLY_ADDR_EDIT);

			mModel.GetCalcString((int)MailCalculations.kSMTPServer, ref pStr);
			IDC_SMTP_SERVER_EDIT.Text = pStr;
			FMUtils.ClearUndoStack(IDC_SMTP_SERVER_EDIT);


			mModel.GetCalcString((int)MailCalculations.kSMTPUserName, ref pStr);
			IDC_SMTP_USERNAME_EDIT.Text = pStr;
			FMUtils.ClearUndoStack(IDC_SMTP_USERNAME_EDIT);

			// The box holds the password calc string, and the mask text fetched from the model is
			// then applied for display.
			mModel.GetCalcString((int)MailCalculations.kSMTPPassword, ref pStr);
			IDC_SMTP_PASSWORD_EDIT.Text = pStr;

			mModel.GetPasswordMaskText(ref pStr);

			IDC_SMTP_PASSWORD_EDIT.SetPasswordMask(pStr);
			FMUtils.ClearUndoStack(IDC_SMTP_PASSWORD_EDIT);

			int index;
			// The model's authentication type is one-based and the combo is zero-based, so type 1
			// maps to index 0. A result below zero or past the last item falls back to 0: with
			// three items, type 0 gives -1 and type 4 gives 3, and both become 0. OnOK adds the 1
			// back.
			index = mModel.GetAuthenticationType() - 1;
			if (index < 0 || index >= IDC_SMTP_AUTHENTICATION_COMBO.Items.Count)
			{
				index = 0;
			}
			IDC_SMTP_AUTHENTICATION_COMBO.SelectedIndex = index;


			// This runs after the authentication index is set, so the username and password
			// controls match the loaded selection.
			EnableControls();

			IDC_SMTP_NAME_EDIT.Focus();
		}

		#region User Interface Event Handlers

		/// <summary>
		/// The &amp;&amp; chain stops at the first box that fails, so later boxes are not checked.
		/// Username and password are validated only when authentication is not index 0. A failure
		/// leaves the window open.
		/// </summary>
		protected void OnOK(System.Object sender, System.Windows.RoutedEventArgs e)
		{
			bool bNoError = IDC_SMTP_NAME_EDIT.ValidateCalcString() && 
				IDC_SMTP_EMAIL_ADDR_EDIT.ValidateCalcString() && 
				IDC_SMTP_REPLY_ADDR_EDIT.ValidateCalcString() && 
				IDC_SMTP_SERVER_EDIT.ValidateCalcString() && 
				IDC_SMTP_PORT_EDIT.ValidateCalcString();

			if (IDC_SMTP_AUTHENTICATION_COMBO.SelectedIndex != 0)
			{
				bNoError = bNoError && IDC_SMTP_USERNAME_EDIT.ValidateCalcString();

				if (bNoError == true)
				{
					int pos1 = 0;
					int pos2 = 0;

					String passwordCalcText = IDC_SMTP_PASSWORD_EDIT.GetCalcString();
					// The password is validated through the model rather than the box. On failure,
					// pos1 and pos2 mark the bad range, which is selected: pos1 = 4 and pos2 = 9
					// select five characters starting at 4.
					bNoError = mModel.ValidateCalcString((int)MailCalculations.kSMTPPassword, ref passwordCalcText, ref pos1, ref pos2);

					if (bNoError == false)
					{
						IDC_SMTP_PASSWORD_EDIT.SelectionStart = pos1;
						IDC_SMTP_PASSWORD_EDIT.SelectionLength = pos2 - pos1;
						Keyboard.Focus(IDC_SMTP_PASSWORD_EDIT);
					}
				}
			}

			// So if all validated then write to step
			if (bNoError == true)
			{
				// Username and password are written even when authentication is index 0 and their
				// controls are disabled, so their text is kept in the step.
				String pStr;

				pStr = IDC_SMTP_NAME_EDIT.Text;
				mModel.SetCalcString((int)MailCalculations.kSMTPNameDescription, ref pStr);
				pStr = IDC_SMTP_EMAIL_ADDR_EDIT.Text;
				mModel.SetCalcString((int)MailCalculations.kSMTPEmailAddr, ref pStr);
				pStr = IDC_SMTP_REPLY_ADDR_EDIT.Text;
				mModel.SetCalcString((int)MailCalculations.kSMTPReplyAddr, ref pStr);
				pStr = IDC_SMTP_SERVER_EDIT.Text;
				mModel.SetCalcString((int)MailCalculations.kSMTPServer, ref pStr);
				pStr = IDC_SMTP_PORT_EDIT.Text;
				mModel.SetCalcString((int)MailCalculations.kSMTPPort, ref pStr);
				pStr = IDC_SMTP_USERNAME_EDIT.Text;
				mModel.SetCalcString((int)MailCalculations.kSMTPUserName, ref pStr);

				// As in validation, the password is taken from GetCalcString rather than Text.
				pStr = IDC_SMTP_PASSWORD_EDIT.GetCalcString();
				mModel.SetCalcString((int)MailCalculations.kSMTPPassword, ref pStr);

				// Authentication is stored as index + 1, the inverse of the load. Encryption is
				// stored as the raw combo index.
				mModel.SetAuthenticationType(IDC_SMTP_AUTHENTICATION_COMBO.SelectedIndex + 1);
				mModel.SetEncryptionType(IDC_SMTP_CONN_ENCRYPTION_COMBO.SelectedIndex);

				// Return 
				Close();
			}
		}

		protected void OnCancel(System.Object sender, System.Windows.RoutedEventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Calc boxes are revalidated on mouse up unless focus has moved to IDCANCEL. This lets the
		/// window be cancelled without being stopped by validation.
		/// </summary>
		private void PreviewMouseUpHandler(System.Object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if ((System.Windows.Input.Keyboard.FocusedElement != null) &&
				(System.Windows.Input.Keyboard.FocusedElement as Control) != IDCANCEL)
			{
				FMUtils.CheckAndValidateCalcTextBoxes(this, mModel, false);
			}
		}

		/// <summary>
		/// Tab moves focus between fields, so calc boxes are revalidated on its key-up as well.
		/// </summary>
		private void PreviewKeyUpHandler(System.Object sender, System.Windows.Input.KeyEventArgs e)
		{
			if ((e.Key == System.Windows.Input.Key.Tab) && (System.Windows.Input.Keyboard.FocusedElement != null))
			{
				FMUtils.CheckAndValidateCalcTextBoxes(this, mModel, false);
			}
		}

		private void EnableControls()
		{
			// Authentication index 0 needs no username, and the label, box and button for both
			// username and password follow this one flag.
			bool bAuthenticationNeedsUserName = IDC_SMTP_AUTHENTICATION_COMBO.SelectedIndex != 0;

			IDC_SMTP_USERNAME_LABEL.IsEnabled = bAuthenticationNeedsUserName;
			IDC_SMTP_USERNAME_EDIT.IsEnabled = bAuthenticationNeedsUserName;
			IDC_SMTP_USERNAME_BUTTON.IsEnabled = bAuthenticationNeedsUserName;

			IDC_SMTP_PASSWORD_LABEL.IsEnabled = bAuthenticationNeedsUserName;
			IDC_SMTP_PASSWORD_EDIT.IsEnabled = bAuthenticationNeedsUserName;
			IDC_SMTP_PASSWORD_BUTTON.IsEnabled = bAuthenticationNeedsUserName;
		}

		#endregion // User Interface Event Handlers

		private void IDC_SMTP_AUTHENTICATION_COMBO_SelectionChanged(System.Object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			EnableControls();
		}

		private void IDC_SMTP_CONN_ENCRYPTION_COMBO_SelectionChanged(System.Object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			// Any change of encryption replaces whatever port was typed with that mode's default.
			int newIndex = IDC_SMTP_CONN_ENCRYPTION_COMBO.SelectedIndex;
			switch (newIndex)
			{
				case 1:
					IDC_SMTP_PORT_EDIT.Text = DefaultSSLPort;
					break;
				case 2:
					IDC_SMTP_PORT_EDIT.Text = DefaultTLSPort;
					break;
				default:
					IDC_SMTP_PORT_EDIT.Text = DefaultPort;
					break;
			}
		}

		#endregion // Event Handlers

		#region Calculations text buttons

		// Short versions to match the OS X code. Take the tb name & calcpos to click the specify button for.
		private void IDC_SMTP_NAME_BUTTON_Click(System.Object sender, System.Windows.RoutedEventArgs e)
		{
			GenericSpecifyCalcText(IDC_SMTP_NAME_EDIT, (int)MailCalculations.kSMTPNameDescription);
		}


		private void IDC_SMTP_EMAIL_ADDR_BUTTON_Click(System.Object sender, System.Windows.RoutedEventArgs e)
		{
			GenericSpecifyCalcText(IDC_SMTP_EMAIL_ADDR_EDIT, (int)MailCalculations.kSMTPEmailAddr);
		}

		private void IDC_SMTP_REPLY_ADDR_BUTTON_Click(System.Object sender, System.Windows.RoutedEventArgs e)
		{
			GenericSpecifyCalcText(IDC_SMTP_REPLY_ADDR_EDIT, (int)MailCalculations.kSMTPReplyAddr);
		}

		private void IDC_SMTP_SERVER_BUTTON_Click(System.Object sender, System.Windows.RoutedEventArgs e)
		{
			GenericSpecifyCalcText(IDC_SMTP_SERVER_EDIT, (int)MailCalculations.kSMTPServer);
		}

		private void IDC_SMTP_PORT_BUTTON_Click(System.Object sender, System.Windows.RoutedEventArgs e)
		{
			GenericSpecifyCalcText(IDC_SMTP_PORT_EDIT, (int)MailCalculations.kSMTPPort);
		}

		private void IDC_SMTP_USERNAME_BUTTON_Click(System.Object sender, System.Windows.RoutedEventArgs e)
		{
			GenericSpecifyCalcText(IDC_SMTP_USERNAME_EDIT, (int)MailCalculations.kSMTPUserName);
		}

		private void IDC_SMTP_PASSWORD_BUTTON_Click(System.Object sender, System.Windows.RoutedEventArgs e)
		{
			GenericSpecifyCalcText(IDC_SMTP_PASSWORD_EDIT, (int)MailCalculations.kSMTPPassword);
		}

		// General method to be called to show the specify interface and update keyboard focus.
		private void GenericSpecifyCalcText(FMCalcValidationTextBox tb, int calcPos)
		{
			// The current calc string is passed to the model's specify interface. Only when it
			// returns true is the edited result trimmed, placed in the box, selected and focused;
			// on false the box is left unchanged.
			String pCalc = tb.GetCalcString();
			if (mModel.SpecifyCalcString(calcPos, ref pCalc))
			{
				String resultStr = pCalc.Trim();
				tb.Text = resultStr;
				tb.SelectAll();
				Keyboard.Focus(tb);
			}
		}
		#endregion
	}
}
