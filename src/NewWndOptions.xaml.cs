/*
 * Edits a new window's name and position, each stored in the model wrapper under a
 * CalcStorageIndex slot, and opens the advanced style dialog. Dialog_Loaded pairs each text box
 * with its slot and specify button, fills the boxes from the model, and checks the advanced style
 * box from the style's top bit. A specify button sends the box's string to SpecifyCalcString and
 * writes back the trimmed result on success. OK stores the five strings in order and closes only
 * if every one is accepted. NewWindowAdvStylesDlg gets the same modelWrapper, so its style changes
 * land in the model this dialog reads.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace WindowsUI
{
	/// <summary>
	/// Interaction logic for NewWndOptions.xaml
	/// </summary>
	public partial class NewWindowOptionsDlg : FMWindow
	{
        private const int IDD_NEW_WINDOW_OPTIONS = 1525;
		
        /// <summary>
        /// Values run from 0 in declaration order and are the slot numbers passed to GetCalcString,
        /// SetCalcString and SpecifyCalcString.
        /// </summary>
        public enum CalcStorageIndex
		{
			kCalcPosWndName,
			kCalcPosWndHeight,
			kCalcPosWndWidth,
			kCalcPosWndTop,
			kCalcPosWndLeft,
			kCalcPosLayoutByCalc,
		};

		/// <summary>
		/// A separate type from NewWindowAdvStylesDlg.DocWndAdvancedStyle with the same bit values;
		/// both dialogs read and write one style integer through the model wrapper.
		/// </summary>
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

			kStyleHasBeenSpecified = 0x80000000,        // checkbox in the dialog (default)
		};

		public enum  NumericDataIndex
		{
			kAdvStyleOption,
			kCardWindowPosition,
			kCardWindowOpaqueOverlay,
			kCardWindowCloseButton,
		}

		/// <summary>
		/// Two pairs share a value: kCurrentLayout and kOriginalLayout are both 1, kSelectedLayout
		/// and kLayoutByCalcIndex both 5, so turning 1 or 5 back into a name may give either
		/// member.
		/// </summary>
		public enum LayoutsMenuSelection
		{
			kCurrentLayout = 1,		// Current
			kOriginalLayout = 1,	// For backward compatibility
			kLayoutNameFromCalc = 3,
			kLayoutNumberFromCalc = 4,
			kSelectedLayout = 5,
			kLayoutByCalcIndex = 5,
		};
		
		enum CardWindowCloseButtonOptions
		{
			kCardWndCloseButtonByPlatform,
			kCardWndCloseButtonAlways,
			kCardWndCloseButtonNo,
		};

		enum CardWindowOpaqueOverlayOptions
		{
			kCardWndOpaqueOverlayByPlatform,
			kCardWndOpaqueOverlayAlways,
			kCardWndOpaqueOverlayNo,
		};

		enum CardWindowPosition
		{
			kCardWndPositionDefault,
			kCardWndPositionCustomized,
		};

		INewWindowDlgWPFModelWrapper modelWrapper;

		public NewWindowOptionsDlg(INewWindowDlgWPFModelWrapper model)
            : base(IDD_NEW_WINDOW_OPTIONS, true, true, false, null)
		{
			InitializeComponent();
			
			modelWrapper = model;

			Loaded += Dialog_Loaded;
        }


		private void Dialog_Loaded(Object sender, RoutedEventArgs e)
		{
			string strName = "";
			// Each box is bound to its slot and button before any text is loaded.
			tboxWndName.SetAssociatedButton((int)CalcStorageIndex.kCalcPosWndName, btnSpecifyName, modelWrapper);
			tboxWndHeight.SetAssociatedButton((int)CalcStorageIndex.kCalcPosWndHeight, btnSpecifyHeight, modelWrapper);
			tboxWndWidth.SetAssociatedButton((int)CalcStorageIndex.kCalcPosWndWidth, btnSpecifyWidth, modelWrapper);
			tboxWndTop.SetAssociatedButton((int)CalcStorageIndex.kCalcPosWndTop, btnSpecifyTop, modelWrapper);
			tboxWndLeft.SetAssociatedButton((int)CalcStorageIndex.kCalcPosWndLeft, btnSpecifyLeft, modelWrapper);

			int nWndStyle = modelWrapper.GetWndStyle();

			modelWrapper.GetCalcString((int)CalcStorageIndex.kCalcPosWndName, ref strName);
			tboxWndName.Text = strName;

			modelWrapper.GetCalcString((int)CalcStorageIndex.kCalcPosWndHeight, ref strName);
			tboxWndHeight.Text = strName;

			modelWrapper.GetCalcString((int)CalcStorageIndex.kCalcPosWndWidth, ref strName);
			tboxWndWidth.Text = strName;

			modelWrapper.GetCalcString((int)CalcStorageIndex.kCalcPosWndTop, ref strName);
			tboxWndTop.Text = strName;

			modelWrapper.GetCalcString((int)CalcStorageIndex.kCalcPosWndLeft, ref strName);
			tboxWndLeft.Text = strName;

			// int & uint promotes both operands to long; a negative style sign-extends, so the top
			// bit test works without unchecked.
			cboxSpecifyAdvStyle.IsChecked = ((nWndStyle & (uint)DocWndAdvancedStyle.kStyleHasBeenSpecified) != 0);
            Keyboard.Focus(tboxWndName);
        }


        private void UpdateWndStyle(RadioButton rbtn, int styleMask)
        {
            int wndStyle = modelWrapper.GetWndStyle();

            if (rbtn.IsChecked.GetValueOrDefault() == true)
                wndStyle |= styleMask;
            else
                wndStyle &= ~styleMask;


            modelWrapper.SetWndStyle(wndStyle);
        }

        private void UpdateWndStyle(CheckBox cbox, int styleMask)
        {
            int wndStyle = modelWrapper.GetWndStyle();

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
			string window_name, height, width, top, left;
			window_name = tboxWndName.Text;

			// ret holds the result of each store in turn, and a failed store skips the rest. Once
			// all five strings are accepted, the dialog closes.
			bool ret = modelWrapper.SetCalcString((int)CalcStorageIndex.kCalcPosWndName, ref window_name);
			if (ret)
			{			
				// A box showing its placeholder stores an empty string, so the hint text is not
				// saved; top and left store their Text as is.
				height = tboxWndHeight.IsPlaceholderActive ? "" : tboxWndHeight.Text;
				ret = modelWrapper.SetCalcString((int)CalcStorageIndex.kCalcPosWndHeight, ref height);
			}			
			if (ret)
			{			
				width = tboxWndWidth.IsPlaceholderActive ? "" : tboxWndWidth.Text;
				ret = modelWrapper.SetCalcString((int)CalcStorageIndex.kCalcPosWndWidth, ref width);			
			}
			if (ret)
			{			
				top = tboxWndTop.Text;
				ret = modelWrapper.SetCalcString((int)CalcStorageIndex.kCalcPosWndTop, ref top);			
			}
			if (ret)
			{			
				left = tboxWndLeft.Text;
				ret = modelWrapper.SetCalcString((int)CalcStorageIndex.kCalcPosWndLeft, ref left);
			}	

			// Example: if the width store fails, name and height stay stored in the model, top and
			// left are skipped, and the dialog stays open.
			if (ret)
			{
				DialogResult = true;
				Close();
			}
        }

        /// <summary>
        /// Starts from the raw Text; on success the model's string is trimmed, written back,
        /// selected and focused; on failure the box is left as it was.
        /// </summary>
        private void GenericSpecifyCalcText(TextBox tb, int calcPos)
        {
            string strBuffer = tb.Text;
            bool success = modelWrapper.SpecifyCalcString(calcPos, ref strBuffer);
            if (success)
            {
                string strTrimmed = strBuffer.Trim();
                tb.Text = strTrimmed;
                tb.SelectAll();
                Keyboard.Focus(tb);
            }
        }

        private  void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        void PreviewMouseUpHandler(object sender, MouseButtonEventArgs e)
        {
            if (Keyboard.FocusedElement != null && Keyboard.FocusedElement != IDCANCEL)
            {
                FMUtils.CheckAndValidateCalcTextBoxes(this, modelWrapper, false);
            }
        }

        void PreviewKeyUpHandler(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab && Keyboard.FocusedElement != null)
            {
                if (Keyboard.FocusedElement is TextBox)
                {
                    TextBox tb = (TextBox) Keyboard.FocusedElement;
                    tb.SelectAll();
                }
                FMUtils.CheckAndValidateCalcTextBoxes(this, modelWrapper, false);
            }
        }

        /// <summary>
        /// Same steps as GenericSpecifyCalcText, but starts from GetCalcString rather than Text.
        /// </summary>
        void SpecifyButtonClicked(FMCalcValidationTextBox tbox, int calcIndex)
        {
            string strBuffer = tbox.GetCalcString();
            bool success = modelWrapper.SpecifyCalcString(calcIndex, ref strBuffer);
            if (success)
            {
                string strTrimmed = strBuffer.Trim();
                tbox.Text = strTrimmed;
                tbox.SelectAll();
                Keyboard.Focus(tbox);
            }
        }

        private void btnSpecifyName_Click(object sender, RoutedEventArgs e)
        {
            SpecifyButtonClicked(tboxWndName, (int)CalcStorageIndex.kCalcPosWndName);
        }

        private void btnSpecifyHeight_Click(object sender, RoutedEventArgs e)
        {
            SpecifyButtonClicked(tboxWndHeight, (int)CalcStorageIndex.kCalcPosWndHeight);
        }

        private void btnSpecifyWidth_Click(object sender, RoutedEventArgs e)
        {
            SpecifyButtonClicked(tboxWndWidth, (int)CalcStorageIndex.kCalcPosWndWidth);
        }

        private void btnSpecifyTop_Click(object sender, RoutedEventArgs e)
        {
            SpecifyButtonClicked(tboxWndTop, (int)CalcStorageIndex.kCalcPosWndTop);
        }

        private void btnSpecifyLeft_Click(object sender, RoutedEventArgs e)
        {
            SpecifyButtonClicked(tboxWndLeft, (int)CalcStorageIndex.kCalcPosWndLeft);
        }



		/// <summary>
		/// Handles both the check box and the specify button; the flag is read from the model
		/// before any dialog opens, so the box can be restored on cancel.
		/// </summary>
		private void SpecifyAdvStyle_Click(object sender, RoutedEventArgs e)
		{
			bool chkBoxIsChecked = ((modelWrapper.GetWndStyle() & (uint)DocWndAdvancedStyle.kStyleHasBeenSpecified) != 0);
			NewWindowAdvStylesDlg newAndAdvWndStyleDlg;
			// && binds before ||, so the dialog opens when the box has just been checked or when
			// the button is clicked.
			if (sender == cboxSpecifyAdvStyle && cboxSpecifyAdvStyle.IsChecked == true ||
			    sender == btnSpecifyStyles)
			{
				newAndAdvWndStyleDlg = new NewWindowAdvStylesDlg(modelWrapper);
				// Setting Owner keeps the style dialog over this window while it is shown.
				newAndAdvWndStyleDlg.Owner = this;
				if (newAndAdvWndStyleDlg.ShowDialog() == true)
				{
					// On OK the sub-dialog has already set the top bit in the model, so the box
					// now matches it.
					cboxSpecifyAdvStyle.IsChecked = true;
				} else {
					// Cancel after checking the box restores it to the model's earlier flag;
					// cancel after the button leaves the box untouched.
					if (sender == cboxSpecifyAdvStyle)
						cboxSpecifyAdvStyle.IsChecked = chkBoxIsChecked;
				}
			} else {
				// Unchecking the box clears only the top bit; every other style bit stays in the
				// model.
				if (sender == cboxSpecifyAdvStyle && cboxSpecifyAdvStyle.IsChecked == false)
					modelWrapper.SetWndStyle(modelWrapper.GetWndStyle() & Int32.MaxValue);		// & (~kStyleHasBeenSpecified)
			}
		}
	}
}
