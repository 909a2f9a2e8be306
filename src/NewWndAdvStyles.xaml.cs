/*
 * Edits the window style bit set held by the model wrapper. Dialog_Loaded reads the style once,
 * checks one radio button by priority and each check box from its bit, then sets which boxes are
 * enabled. A radio click writes its mode bit to the model at once and re-runs EnableControls. OK
 * writes every control's bit back in turn and then sets the top flag, while Cancel only closes,
 * leaving bits already written by radio clicks in the model.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WindowsUI
{
	/// <summary>
	/// Interaction logic for NewWndAdvStyles.xaml
	/// </summary>
	public partial class NewWindowAdvStylesDlg : FMWindow
	{
        private const int IDD_NEW_WND_STYLES = 1542;

        INewWindowDlgWPFModelWrapper modelWrapper;

        public NewWindowAdvStylesDlg(INewWindowDlgWPFModelWrapper model)
            : base (IDD_NEW_WND_STYLES, true, true, false, null)
        {
            InitializeComponent();

            modelWrapper = model;

            Loaded += Dialog_Loaded;
        }

        public enum DocWndAdvancedStyle : uint
        {
            kWndStyleKioskMode = 0x00000001,             // kiosk mode on/off
            kWndStyleDocumentMode = 0x00000002,          // document mode on/off (default)
            kWndStyleDialogMode = 0x00000004,            // dialog mode on/off
            kWndStyleCard = 0x00000008,                  // card window on/off

            kWndStyleAlwaysOnTop = 0x00000100,           // always on top mode on/off
            kWndStyleResizable = 0x00000200,             // resizable on/off (default)

            kWndStyleButtonClose = 0x00010000,           // close button on/off (default)
            kWndStyleButtonMin = 0x00020000,             // minimize button on/off (default)
            kWndStyleButtonMax = 0x00040000,             // maximize button on/off (default)
            kWndStyleZoomControl = 0x00080000,           // zoom control on/off (default)

            /// <summary>
            /// Above int.MaxValue, so the cast to int in Ok_Click needs unchecked and yields the
            /// sign bit.
            /// </summary>
            kStyleHasBeenSpecified = 0x80000000,        // checkbox in the dialog (default)
        };


        private void Dialog_Loaded(Object sender, RoutedEventArgs e)
        {
            //The radio buttons are always enabled, regardless of the checked states of the check boxes.

            int calcWndStyle = modelWrapper.GetWndStyle();

            // Order settles ties: a style with both the document and dialog bits checks Document;
            // with none of the three bits, no radio starts checked.
            if ((calcWndStyle & (int)DocWndAdvancedStyle.kWndStyleDocumentMode) != 0)
				rbtnDocument.IsChecked = true;
			else if ((calcWndStyle & (int)DocWndAdvancedStyle.kWndStyleAlwaysOnTop) != 0)
				rbtnFloating.IsChecked = true;
			else if ((calcWndStyle & (int)DocWndAdvancedStyle.kWndStyleDialogMode) != 0)
				rbtnDialog.IsChecked = true;


			cboxClose.IsChecked = ((calcWndStyle & (int)DocWndAdvancedStyle.kWndStyleButtonClose) != 0);
			cboxMaximize.IsChecked = ((calcWndStyle & (int)DocWndAdvancedStyle.kWndStyleButtonMax) != 0);
			cboxMinimize.IsChecked = ((calcWndStyle & (int)DocWndAdvancedStyle.kWndStyleButtonMin) != 0);
			cboxZoomControl.IsChecked = ((calcWndStyle & (int)DocWndAdvancedStyle.kWndStyleZoomControl) != 0);
			cboxResizable.IsChecked = ((calcWndStyle & (int)DocWndAdvancedStyle.kWndStyleResizable) != 0);

			// Enabling runs after the checks, so a disabled box still shows the state read from
			// the model.
			EnableControls(calcWndStyle);
            Keyboard.Focus(rbtnDocument);
        }

		/// <summary>
		/// Example: a card style disables minimize, maximize, zoom and resizable; a dialog style
		/// disables only minimize and zoom; the close box stays enabled in every case.
		/// </summary>
		private void EnableControls(int style)
		{
			bool dialog = ((style & (int)DocWndAdvancedStyle.kWndStyleDialogMode) != 0);
			bool card = ((style & (int)DocWndAdvancedStyle.kWndStyleCard) != 0);

			// close button
			cboxClose.IsEnabled = true;

			// min button
			cboxMinimize.IsEnabled = !(dialog || card);
			// max button
			cboxMaximize.IsEnabled = !card;
			// zoom control
			cboxZoomControl.IsEnabled = !(dialog || card);
			// resizable button
			cboxResizable.IsEnabled = !card;
		}


        private void UpdateWndStyle(RadioButton rbtn, int styleMask)
        {
            int wndStyle = modelWrapper.GetWndStyle();

            // A null IsChecked counts as unchecked, so the bit is cleared.
            if (rbtn.IsChecked.GetValueOrDefault() == true)
                wndStyle |= styleMask;
            else
                wndStyle &= ~styleMask;
  

			modelWrapper.SetWndStyle(wndStyle);
        }

        private void UpdateWndStyle(CheckBox cbox, int styleMask)
        {
            int wndStyle = modelWrapper.GetWndStyle();

            // A disabled box clears its bit even when shown checked, so with a card style the
            // maximize bit is dropped on OK.
            if ((cbox.IsEnabled == true) &&
                (cbox.IsChecked.GetValueOrDefault() == true))
            {
                wndStyle |= styleMask;
            }
            else
            {
                wndStyle &= ~styleMask;
            }

            modelWrapper.SetWndStyle(wndStyle);
        }


        private void Ok_Click(object sender, RoutedEventArgs e)
        {
			// Each call rereads and rewrites the model, so the writes build on one another; the
			// three radio calls set the checked mode's bit and clear the other two.
			UpdateWndStyle(rbtnDocument, (int)DocWndAdvancedStyle.kWndStyleDocumentMode);
			UpdateWndStyle(rbtnDialog, (int)DocWndAdvancedStyle.kWndStyleDialogMode);
			UpdateWndStyle(rbtnFloating, (int)DocWndAdvancedStyle.kWndStyleAlwaysOnTop);

			UpdateWndStyle(cboxClose, (int)DocWndAdvancedStyle.kWndStyleButtonClose);
			UpdateWndStyle(cboxMaximize, (int)DocWndAdvancedStyle.kWndStyleButtonMax);
			UpdateWndStyle(cboxMinimize, (int)DocWndAdvancedStyle.kWndStyleButtonMin);
			UpdateWndStyle(cboxZoomControl, (int)DocWndAdvancedStyle.kWndStyleZoomControl);
			UpdateWndStyle(cboxResizable, (int)DocWndAdvancedStyle.kWndStyleResizable);
			
			
			// Applied after all other bits are written; NewWindowOptionsDlg reads this bit to
			// check its advanced style box.
			modelWrapper.SetWndStyle(modelWrapper.GetWndStyle() | unchecked((int)DocWndAdvancedStyle.kStyleHasBeenSpecified));


            // close
            DialogResult = true;
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // No DialogResult is set, so ShowDialog returns false.
            Close();
        }

		private void radioButtonClicked(int styleMask)
		{
			int wndStyle = modelWrapper.GetWndStyle();
			// Clears the bits in the fixed mask, then sets the clicked mode's bit; EnableControls
			// gets the new value so boxes enable or disable at once without changing their checks.
			wndStyle &= ~0x0000010e;
			wndStyle |= styleMask;
			modelWrapper.SetWndStyle(wndStyle);
			EnableControls(wndStyle);

        }

        void PreviewMouseUpHandler(object sender, MouseButtonEventArgs e)
        {
            // Validation runs after any mouse release unless focus is on IDCANCEL, so pressing
            // Cancel does not trigger it.
            if (Keyboard.FocusedElement != null && Keyboard.FocusedElement != IDCANCEL)
            {
                FMUtils.CheckAndValidateCalcTextBoxes(this, modelWrapper, false);
            }
        }

        void PreviewKeyUpHandler(object sender, KeyEventArgs e)
        {
            // On Tab the newly focused text box has its text selected before validation runs.
            if (e.Key == Key.Tab && Keyboard.FocusedElement != null)
            {
                if (Keyboard.FocusedElement is TextBox)
                {
                    TextBox tb = (TextBox)Keyboard.FocusedElement;
                    tb.SelectAll();
                }
                FMUtils.CheckAndValidateCalcTextBoxes(this, modelWrapper, false);
            }
        }


		private void rbtnDocument_Click(object sender, RoutedEventArgs e)
		{
			radioButtonClicked((int)DocWndAdvancedStyle.kWndStyleDocumentMode);
		}

		private void rbtnFloating_Click(object sender, RoutedEventArgs e)
		{
			radioButtonClicked((int)DocWndAdvancedStyle.kWndStyleAlwaysOnTop);
		}

		private void rbtnDialog_Click(object sender, RoutedEventArgs e)
		{
			radioButtonClicked((int)DocWndAdvancedStyle.kWndStyleDialogMode);
		}

	}
}
