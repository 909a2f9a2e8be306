/*
 * A user control that edits three signature calculations (title, message and prompt) and a
 * presentation type through a device options model, and reports OK and Cancel to an event handler.
 * SetModel must be called before the control loads, because Dialog_Loaded and the box associations
 * use modelWrapper. SetEventHandler must be called before OK, Cancel or Escape is used. On load,
 * stored calcs are read only for one device selection value. On OK, the boxes are validated, the
 * step parameters are reset, and then each value is written in turn, stopping at the first
 * failure, before OnOK is called.
 */
namespace WindowsUI
{
	using System;
	using System.Drawing;
	using System.Runtime.ExceptionServices;
	using System.Security.Policy;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;
	using System.Windows.Input;
	using System.Windows.Media;
	using System.Windows.Threading;

	using Brushes = System.Windows.Media.Brushes;
	using Button = System.Windows.Controls.Button;
	using CheckBox = System.Windows.Controls.CheckBox;
	using ComboBox = System.Windows.Controls.ComboBox;
	using KeyEventArgs = System.Windows.Input.KeyEventArgs;
	using ListViewItem = System.Windows.Controls.ListViewItem;
	using UserControl = System.Windows.Controls.UserControl;

	using System.Windows.Automation.Peers;
	using System.Windows.Automation.Provider;

	using Microsoft.Toolkit.Uwp.Notifications;
	using Microsoft.Web.WebView2.Core;
	using System.IO.Compression;

	public partial class WPFSignatureOptionsDialog : UserControl
	{
		#region Enumerations
		/// <summary>
		/// These are the slot numbers for the three calculations. SetModel passes the same values
		/// as the literals 1, 2 and 3.
		/// </summary>
		public enum CalcsPosition
		{
			kSignatureTitleCalcPos = 1, 
			kSignatureMessageCalcPos = 2,
			kSignaturePromptCalcPos = 3
		}
		#endregion

		#region Private Member Variables
		private IWPFDeviceOptionsModelWrapper modelWrapper = null;	// The WPF model class - stored as interface only.
		IManagedEventHandler eventHandler = null;				// And the event handler (again as an interface only ref.)
		#endregion

		public WPFSignatureOptionsDialog()
		{
			InitializeComponent();
			Loaded += Dialog_Loaded;
		}

		#region Event Handlers

		private void Dialog_Loaded(Object sender, RoutedEventArgs e)
		{
			String str = "";
			String msg = "";
			String title = "";				

			// Load the device options.
			if (modelWrapper.GetDeviceSelection() == 7)
			{
				// Stored calcs are read only when the device selection returns 7. For any other
				// value, all three boxes get empty strings.
				modelWrapper.GetCalcString((int)CalcsPosition.kSignatureTitleCalcPos, ref title);
				modelWrapper.GetCalcString((int)CalcsPosition.kSignatureMessageCalcPos, ref msg);
				modelWrapper.GetCalcString((int)CalcsPosition.kSignaturePromptCalcPos, ref str);
			}

			tbTitle.Text = title;
			tbMessage.Text = msg;
			tbPrompt.Text = str;

			// The combo position is the model's presentation type as-is, and Ok_Click writes
			// SelectedIndex back unchanged.
			cbxPresentation.SelectedIndex = modelWrapper.GetSignaturePresentationType();			

			Keyboard.Focus(tbTitle);
		}

		/// <summary>
		/// The model is stored and each box is tied to its slot and specify button. This must
		/// happen before Loaded fires.
		/// </summary>
		public void SetModel(IWPFDeviceOptionsModelWrapper modelWrapperClass)
		{
			modelWrapper = modelWrapperClass;

			tbTitle.SetAssociatedButton(1, btnSpecifyTitle, modelWrapper);
			tbMessage.SetAssociatedButton(2, btnSpecifyMessage, modelWrapper);
			tbPrompt.SetAssociatedButton(3, btnSpecifyPrompt, modelWrapper);
		}

		public void SetEventHandler(IManagedEventHandler eventWrapper)
		{
			eventHandler = eventWrapper;
		}

		// Event handler for the OK button
		private void Ok_Click(Object sender, RoutedEventArgs e)
		{
			bool bNoError = true;

			// All three boxes must pass, and the first failing box stops the remaining checks.
			if (tbTitle.ValidateCalcString() == false ||
				tbMessage.ValidateCalcString() == false ||
				tbPrompt.ValidateCalcString() == false)
			{
				bNoError = false;
			}

			if (bNoError == true)
			{
				// The old step parameters are reset before any value is written. Each later write
				// runs only if the previous step returned true, so a failure anywhere skips
				// eventHandler.OnOK and leaves the dialog open.
				String pStr;

				// Clear any old custom step params
				bNoError = modelWrapper.ResetStepParams();

				// Specific sig calcs if needed
				if (bNoError == true)
				{
					pStr = tbTitle.Text;
					bNoError = modelWrapper.SetCalcString((int)CalcsPosition.kSignatureTitleCalcPos, ref pStr);
				}

				if (bNoError == true)
				{
					pStr = tbMessage.Text;
					bNoError = modelWrapper.SetCalcString((int)CalcsPosition.kSignatureMessageCalcPos, ref pStr);
				}

				if (bNoError == true)
				{
					pStr = tbPrompt.Text;
					bNoError = modelWrapper.SetCalcString((int)CalcsPosition.kSignaturePromptCalcPos, ref pStr);
				}

				if (bNoError == true)
				{
					bNoError = modelWrapper.SetSignaturePresentationType(cbxPresentation.SelectedIndex);
				}

				// If no errors found
				if (bNoError == true)
				{
					// Assign new settings to script step.							
					eventHandler.OnOK();
				}
			}
		}

		// Event handler for the Cancel button
		private void Cancel_Click(Object sender, RoutedEventArgs e)
		{
			eventHandler.OnCancel();
		}

		/// <summary>
		/// The box's Text is passed to the model's specify interface. Only a true result replaces
		/// it with the trimmed edit, selects it and focuses the box; the message and prompt buttons
		/// below do the same for their own slots.
		/// </summary>
		private void btnSpecifyTitle_Click(System.Object sender, System.Windows.RoutedEventArgs e)
		{
			String pStr = tbTitle.Text;

			bool result = modelWrapper.SpecifyCalcString((int)CalcsPosition.kSignatureTitleCalcPos, ref pStr);

			if (result == true)
			{
				String resultStr = pStr.Trim();
				tbTitle.Text = resultStr;
				tbTitle.SelectAll();

				Keyboard.Focus(tbTitle);
			}
		}

		private void btnSpecifyMessage_Click(System.Object sender, System.Windows.RoutedEventArgs e)
		{
			String pStr = tbMessage.Text;

			bool result = modelWrapper.SpecifyCalcString((int)CalcsPosition.kSignatureMessageCalcPos, ref pStr);

			if (result == true)
			{
				String resultStr = pStr.Trim();
				tbMessage.Text = resultStr;
				tbMessage.SelectAll();
				Keyboard.Focus(tbMessage);
			}
		}

		private void btnSpecifyPrompt_Click(System.Object sender, System.Windows.RoutedEventArgs e)
		{
			String pStr = tbPrompt.Text;

			bool result = modelWrapper.SpecifyCalcString((int)CalcsPosition.kSignaturePromptCalcPos, ref pStr);

			if (result == true)
			{
				String resultStr = pStr.Trim();
				tbPrompt.Text = resultStr;
				tbPrompt.SelectAll();
				Keyboard.Focus(tbPrompt);
			}
		}

		// Escape cancels the dialog.
		private void PreviewKeyDownHandler(Object sender, KeyEventArgs e)
		{
			// Escape cancels through the event handler without running any validation.
			if (e.Key == Key.Escape)
			{
				eventHandler.OnCancel();
			}
		}

		// If new focus is on something that isn't cancel then
		// we capture and trigger the validation and calling of callbacks.
		private void PreviewMouseUpHandler(Object sender, MouseButtonEventArgs e)
		{
			if ((Keyboard.FocusedElement != null) &&
				(Keyboard.FocusedElement as Control) != btnCancel)
			{
				FMUtils.CheckAndValidateCalcTextBoxes(this, modelWrapper, false);
			}
		}

		// As mouse up above but for KEyUp events e.g. Tab to use keyboard to move through
		// on screen items to focus
		private void PreviewKeyUpHandler(Object sender, KeyEventArgs e)
		{
			if ((e.Key == Key.Tab) && (Keyboard.FocusedElement != null))
			{
				FMUtils.CheckAndValidateCalcTextBoxes(this, modelWrapper, false);
			}
		}

		#endregion // Event Handlers
	}
}
