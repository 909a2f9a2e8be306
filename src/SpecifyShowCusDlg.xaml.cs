/*
 * Drives a modal WPF dialog that edits a custom dialog's settings held by a model wrapper: title,
 * message, three button labels, window top, left, height and width, and three optional input
 * fields with label, password and commit flags. On Loaded the wrapper's calc strings and flags are
 * copied into the controls. The Specify buttons and Show checkboxes change only these controls
 * through the wrapper's specify calls, and nothing is stored until OK. OK validates both tabs,
 * then writes the values through the wrapper in && chains and closes with DialogResult true only
 * if every write succeeds. Preview and focus handlers validate calc boxes when the user tabs,
 * clicks or switches tabs, hold focus on a bad box, and remember the focused element per tab.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WindowsUI
{
    /* <summary>
    // Specify Show Custom Dialog Dialog
    /// Interaction logic for WPFSpecifyShowCusDlgDialog.xaml
    /// </summary>*/
    public partial class WPFSpecifyShowCusDlgDialog : FMWindow
    {
        /// <summary>
        /// Source and store of every calc string and flag; it is also cast to
        /// ICalcValidationWrapper when a single calc box validates itself during a tab change.
        /// </summary>
        private ISpecifyShowCusDlgWPFModelWrapper modelWrapper;
        /// <summary>
        /// Focused element remembered for each tab, written by OnTabItemSelecting and read by
        /// Tab_SelectionChanged; each stays null until first written, and Tab_SelectionChanged then
        /// falls back to a default control.
        /// </summary>
        private IInputElement focusedObjInGeneralTab;
        private IInputElement focusedObjInInputFieldsTab;
        /// <summary>
        /// Dialog ID handed to the FMWindow base constructor together with three flags.
        /// </summary>
        private const int IDD_SPECIFY_SHOW_CUSTOM_DIALOG = 6601;

        public WPFSpecifyShowCusDlgDialog(ISpecifyShowCusDlgWPFModelWrapper modelWrapperClass)
        : base(IDD_SPECIFY_SHOW_CUSTOM_DIALOG, true, true, false)
        {
            // InitializeComponent must run first so the named controls exist before the tab
            // control is configured below; the controls get their values later, in Dialog_Loaded.
            InitializeComponent();
            modelWrapper = modelWrapperClass;
            Loaded += Dialog_Loaded;

            // With synchronisation on, selecting a tab moves the Items view's current item, and
            // that is what raises the CurrentChanging event subscribed next; without it
            // OnTabItemSelecting would not run.
            tabCtrlSpecifyCusDlg.IsSynchronizedWithCurrentItem = true;

            // Subscribe to the CurrentChanging event. This event fires *before* the selection changes.
            tabCtrlSpecifyCusDlg.Items.CurrentChanging += OnTabItemSelecting;
        }

        /* <summary>
        Sets undo stack, associates textbox with control and sets up calcs in dialog, also sets focus.
        </summary>*/
        private void Dialog_Loaded(object sender,  RoutedEventArgs e)
        {
            // Each calc box is paired with its Specify button and calc position before any text is
            // loaded; the same position is used for that box when loading, validating and saving.
            tbTitle.SetAssociatedButton((int)CalcDiskPosition.kTitleCalculationPos,
                btnSpecifyTitle, modelWrapper);
                tbMessage.SetAssociatedButton((int)CalcDiskPosition.kMessageCalculationPos,
                    btnSpecifyMessage, modelWrapper);
            tbButtonLabel1.SetAssociatedButton((int)CalcDiskPosition.kButton1CalculationPos,
                btnSpecifyButtonLabel1, modelWrapper);
            tbButtonLabel2.SetAssociatedButton((int)CalcDiskPosition.kButton2CalculationPos,
                btnSpecifyButtonLabel2, modelWrapper);
            tbButtonLabel3.SetAssociatedButton((int)CalcDiskPosition.kButton3CalculationPos,
                btnSpecifyButtonLabel3, modelWrapper);
            tbInputFieldLabel1.SetAssociatedButton((int)CalcDiskPosition.kInput1CalculationPos,
                btnSpecifyInputFieldLabel1, modelWrapper);
            tbInputFieldLabel2.SetAssociatedButton((int)CalcDiskPosition.kInput2CalculationPos,
                btnSpecifyInputFieldLabel2, modelWrapper);
            tbInputFieldLabel3.SetAssociatedButton((int)CalcDiskPosition.kInput3CalculationPos,
                btnSpecifyInputFieldLabel3, modelWrapper);

            // The four window-geometry boxes get placeholders below, and their Specify buttons go
            // through SpecifyButtonClicked rather than GenericSpecifyCalcText.
            tboxWndTop.SetAssociatedButton((int)CalcDiskPosition.kCalcPosWndTop,btnSpecifyTop, modelWrapper);
            tboxWndLeft.SetAssociatedButton((int)CalcDiskPosition.kCalcPosWndLeft,
                btnSpecifyLeft, modelWrapper);
            tboxWndHeight.SetAssociatedButton((int)CalcDiskPosition.kCalcPosWndHeight,
                btnSpecifyHeight, modelWrapper);
            tboxWndWidth.SetAssociatedButton((int)CalcDiskPosition.kCalcPosWndWidth,
                btnSpecifyWidth, modelWrapper);

            // One buffer is passed by ref to each GetCalcString call in turn and copied into a box
            // straight after, so each box takes the string from the call just before it.
            string tempCalcStr = "";
            modelWrapper.GetCalcString((int)CalcDiskPosition.kTitleCalculationPos, ref tempCalcStr);
            tbTitle.Text = tempCalcStr;
            // Clearing the undo stack after loading makes the loaded text the earliest state undo
            // can return to; the same step follows every load below.
            FMUtils.ClearUndoStack(tbTitle);

            modelWrapper.GetCalcString((int)CalcDiskPosition.kMessageCalculationPos, ref tempCalcStr);
            tbMessage.Text = tempCalcStr;
            FMUtils.ClearUndoStack(tbMessage);

            modelWrapper.GetCalcString((int)CalcDiskPosition.kCalcPosWndTop, ref tempCalcStr);
            tboxWndTop.Text = tempCalcStr;
            FMUtils.ClearUndoStack(tboxWndTop);

            modelWrapper.GetCalcString((int)CalcDiskPosition.kCalcPosWndLeft, ref tempCalcStr);
            tboxWndLeft.Text = tempCalcStr;
            FMUtils.ClearUndoStack(tboxWndLeft);

            modelWrapper.GetCalcString((int)CalcDiskPosition.kCalcPosWndHeight, ref tempCalcStr);
            tboxWndHeight.Text = tempCalcStr;
            FMUtils.ClearUndoStack(tboxWndHeight);

            modelWrapper.GetCalcString((int)CalcDiskPosition.kCalcPosWndWidth, ref tempCalcStr);
            tboxWndWidth.Text = tempCalcStr;
            FMUtils.ClearUndoStack(tboxWndWidth);

            // Placeholders are set after the texts are loaded; OK and ValidateTextBox read
            // IsPlaceholderActive so a shown placeholder counts as an empty string.
            tboxWndTop.PlaceholderText = Strings.GetLocalizedFMString(FMStringIDs.kPtStrID);
            tboxWndLeft.PlaceholderText = Strings.GetLocalizedFMString(FMStringIDs.kPtStrID);
            tboxWndHeight.PlaceholderText = Strings.GetLocalizedFMString(FMStringIDs.kPtStrID);
            tboxWndWidth.PlaceholderText = Strings.GetLocalizedFMString(FMStringIDs.kPtStrID);

            modelWrapper.GetCalcString((int)CalcDiskPosition.kButton1CalculationPos, ref tempCalcStr);
            tbButtonLabel1.Text = tempCalcStr;
            FMUtils.ClearUndoStack(tbButtonLabel1);

            modelWrapper.GetCalcString((int)CalcDiskPosition.kButton2CalculationPos, ref tempCalcStr);
            tbButtonLabel2.Text = tempCalcStr;
            FMUtils.ClearUndoStack(tbButtonLabel2);

            modelWrapper.GetCalcString((int)CalcDiskPosition.kButton3CalculationPos, ref tempCalcStr);
            tbButtonLabel3.Text = tempCalcStr;
            FMUtils.ClearUndoStack(tbButtonLabel3);

            // Commit, show, password and input-field calls take indexes 1 to 3, while calc strings
            // use CalcDiskPosition codes.
            cbCommitData1.IsChecked = modelWrapper.GetCommitState(1);
            cbCommitData2.IsChecked = modelWrapper.GetCommitState(2);
            cbCommitData3.IsChecked = modelWrapper.GetCommitState(3);

            // Each of the three input fields loads the same way: show flag, label text, then
            // either its password flag and field description or its disabled controls.
            bool showInputField = modelWrapper.GetShowInputField(1);
            cbShowInputField1.IsChecked = showInputField;
            modelWrapper.GetCalcString((int)CalcDiskPosition.kInput1CalculationPos, ref tempCalcStr);
            tbInputFieldLabel1.Text = tempCalcStr;
            FMUtils.ClearUndoStack(tbInputFieldLabel1);
            // The label is loaded even for a hidden input field, so OK saves it back unchanged;
            // the password flag is not, and keeps its XAML default.
            if (showInputField)
            {
                cbPassword1.IsChecked = modelWrapper.GetUsePasswordChar(1);
                // DisplayInputField puts the wrapper's description of field 1 into lblInputField1.
                DisplayInputField(1, lblInputField1);
            }
            else
                EnableControls(false, cbPassword1, tbInputFieldLabel1, btnSpecifyInputFieldLabel1);

            showInputField = modelWrapper.GetShowInputField(2);
            cbShowInputField2.IsChecked = showInputField;
            modelWrapper.GetCalcString((int)CalcDiskPosition.kInput2CalculationPos, ref tempCalcStr);
            tbInputFieldLabel2.Text = tempCalcStr;
            FMUtils.ClearUndoStack(tbInputFieldLabel2);
            if (showInputField)
            {
                cbPassword2.IsChecked = modelWrapper.GetUsePasswordChar(2);
                DisplayInputField(2, lblInputField2);
            }
            else
                EnableControls(false, cbPassword2, tbInputFieldLabel2, btnSpecifyInputFieldLabel2);

            showInputField = modelWrapper.GetShowInputField(3);
            cbShowInputField3.IsChecked = showInputField;
            modelWrapper.GetCalcString((int)CalcDiskPosition.kInput3CalculationPos, ref tempCalcStr);
            tbInputFieldLabel3.Text = tempCalcStr;
            FMUtils.ClearUndoStack(tbInputFieldLabel3);
            if (showInputField)
            {
                cbPassword3.IsChecked = modelWrapper.GetUsePasswordChar(3);
                DisplayInputField(3, lblInputField3);
            }
            else
                EnableControls(false, cbPassword3, tbInputFieldLabel3, btnSpecifyInputFieldLabel3);

            // Focus ends on the title with its text selected, so typing replaces it.
            tbTitle.SelectAll();
            Keyboard.Focus(tbTitle);

        }

        /// <summary>
        /// Sets IsEnabled on one input field's password checkbox, label box and Specify button;
        /// unlike EnableControlsRelatedToInputField it leaves the description block and caption
        /// label untouched.
        /// </summary>
        private void EnableControls(bool enable, CheckBox cb, TextBox tb, System.Windows.Controls.Button btn)
        {
            cb.IsEnabled = enable;
            tb.IsEnabled = enable;
            btn.IsEnabled = enable;
        }


        /// <summary>
        /// Checks the nine General-tab boxes in the order title, message, buttons 1 to 3, top,
        /// left, height, width; &amp;&amp; stops at the first invalid box, so only that box gets an
        /// error selection and focus. Passing tabGeneral lets ValidateTextBox switch to this tab
        /// first.
        /// </summary>
        private bool ValidateGeneralTab()
        {
            if (ValidateTextBox((int)CalcDiskPosition.kTitleCalculationPos, tbTitle, tabGeneral) &&
                ValidateTextBox((int)CalcDiskPosition.kMessageCalculationPos, tbMessage, tabGeneral) &&
                ValidateTextBox((int)CalcDiskPosition.kButton1CalculationPos,
                    tbButtonLabel1, tabGeneral) &&
                ValidateTextBox((int)CalcDiskPosition.kButton2CalculationPos,
                    tbButtonLabel2, tabGeneral) &&
                ValidateTextBox((int)CalcDiskPosition.kButton3CalculationPos,
                    tbButtonLabel3, tabGeneral) &&
                ValidateTextBox((int)CalcDiskPosition.kCalcPosWndTop,
                    tboxWndTop, tabGeneral) &&
                ValidateTextBox((int)CalcDiskPosition.kCalcPosWndLeft,
                    tboxWndLeft, tabGeneral) &&
                ValidateTextBox((int)CalcDiskPosition.kCalcPosWndHeight,
                    tboxWndHeight, tabGeneral) &&
                ValidateTextBox((int)CalcDiskPosition.kCalcPosWndWidth,
                    tboxWndWidth, tabGeneral))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same pattern for the three input-field labels, checked whether or not the field is
        /// shown, because OK stores each label either way.
        /// </summary>
        private bool ValidateInputFieldsTab()
        {
            if (ValidateTextBox((int)CalcDiskPosition.kInput1CalculationPos,
                    tbInputFieldLabel1, tabInputFields) &&
                ValidateTextBox((int)CalcDiskPosition.kInput2CalculationPos,
                    tbInputFieldLabel2, tabInputFields) &&
                ValidateTextBox((int)CalcDiskPosition.kInput3CalculationPos,
                    tbInputFieldLabel3, tabInputFields))
            {
                return true;
            }
            return false;
        }


        /* <summary>
        Validates strings and stores the final strings from the text boxes.
        </summary>*/
        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // The General tab is checked first; if it fails, the Input Fields tab is not checked
            // and nothing is written.
            if (ValidateGeneralTab() && ValidateInputFieldsTab())
            {
                string titleCalc = tbTitle.Text;
                string messageCalc = tbMessage.Text;
                string button1Calc = tbButtonLabel1.Text;
                string button2Calc = tbButtonLabel2.Text;
                string button3Calc = tbButtonLabel3.Text;


                // A false from any Set call stops its && chain, leaves the values already written
                // in the wrapper, skips the rest and keeps the dialog open. The text read here is
                // what ValidateTextBox may just have replaced with the wrapper's returned string.
                if (modelWrapper.SetCalcString((int)CalcDiskPosition.kTitleCalculationPos, ref titleCalc) &&
                    modelWrapper.SetCalcString((int)CalcDiskPosition.kMessageCalculationPos, ref messageCalc) &&
                    modelWrapper.SetCalcString((int)CalcDiskPosition.kButton1CalculationPos, ref button1Calc) &&
                    modelWrapper.SetCalcString((int)CalcDiskPosition.kButton2CalculationPos, ref button2Calc) &&
                    modelWrapper.SetCalcString((int)CalcDiskPosition.kButton3CalculationPos, ref button3Calc) &&
                    modelWrapper.SetCommitState(1, cbCommitData1.IsChecked == true) &&
                    modelWrapper.SetCommitState(2, cbCommitData2.IsChecked == true) &&
                    modelWrapper.SetCommitState(3, cbCommitData3.IsChecked == true))
                {
                    // A box showing its placeholder is stored as an empty string, matching what
                    // ValidateTextBox validated for it.
                    string heightCalc = tboxWndHeight.IsPlaceholderActive ? "" : tboxWndHeight.Text;
                    string widthCalc = tboxWndWidth.IsPlaceholderActive ? "" : tboxWndWidth.Text;
                    string topCalc = tboxWndTop.IsPlaceholderActive ? "" : tboxWndTop.Text;
                    string leftCalc = tboxWndLeft.IsPlaceholderActive ? "" : tboxWndLeft.Text;
                    string inputField1Calc = tbInputFieldLabel1.Text;
                    string inputField2Calc = tbInputFieldLabel2.Text;
                    string inputField3Calc = tbInputFieldLabel3.Text;

                    // For each input field the show flag is written, then SetInputField with the
                    // same value, then the password flag, which is stored true only if both the
                    // Show box and the password box are checked. For example, field 2 hidden with
                    // password ticked stores false. The label is written for hidden fields too.
                    if (modelWrapper.SetCalcString((int)CalcDiskPosition.kCalcPosWndHeight,
                            ref heightCalc) &&
                        modelWrapper.SetCalcString((int)CalcDiskPosition.kCalcPosWndWidth,
                            ref widthCalc) &&
                        modelWrapper.SetCalcString((int)CalcDiskPosition.kCalcPosWndTop,
                            ref topCalc) &&
                        modelWrapper.SetCalcString((int)CalcDiskPosition.kCalcPosWndLeft,
                            ref leftCalc) &&
                        modelWrapper.SetShowInputField(1, cbShowInputField1.IsChecked == true) &&
                        modelWrapper.SetInputField(1, cbShowInputField1.IsChecked == true) &&
                        modelWrapper.SetUsePasswordChar(1,
                            cbShowInputField1.IsChecked == true && cbPassword1.IsChecked == true) &&
                        modelWrapper.SetCalcString((int)CalcDiskPosition.kInput1CalculationPos, ref inputField1Calc) &&
                        modelWrapper.SetShowInputField(2, cbShowInputField2.IsChecked == true) &&
                        modelWrapper.SetInputField(2, cbShowInputField2.IsChecked == true) &&
                        modelWrapper.SetUsePasswordChar(2,
                            cbShowInputField2.IsChecked == true && cbPassword2.IsChecked == true) &&
                        modelWrapper.SetCalcString((int)CalcDiskPosition.kInput2CalculationPos, ref inputField2Calc) &&
                        modelWrapper.SetShowInputField(3, cbShowInputField3.IsChecked == true) &&
                        modelWrapper.SetInputField(3, cbShowInputField3.IsChecked == true) &&
                        modelWrapper.SetUsePasswordChar(3,
                            cbShowInputField3.IsChecked == true && cbPassword3.IsChecked == true) &&
                        modelWrapper.SetCalcString((int)CalcDiskPosition.kInput3CalculationPos, ref inputField3Calc))
                    {
                        // DialogResult is set only here; Cancel, Esc or any failed step closes or
                        // stays open without setting it.
                        DialogResult = true;
                        Close();
                    }
                }
            }
        }

        /* <summary> Validates textboxes.
         * Any bad string is blocked until it is fixed; on error the invalid part is selected.
         * </summary> */
        private bool ValidateTextBox(int calcPos, System.Windows.Controls.TextBox tb,
            System.Windows.Controls.TabItem tab)
        {
            // Both offsets stay 0 unless ValidateCalcString sets them; they become the error
            // selection.
            int errSelStart = 0;
            int errSelEnd = 0;
            string tempCalcStr = tb.Text;

            // Empty if placeholder text is still there
            switch (calcPos)
            {
                // Only the four window-geometry positions can show a placeholder. Each case checks
                // the named geometry box rather than tb, so a position must be passed with its own
                // box. Other positions keep tb.Text.
                case (int)CalcDiskPosition.kCalcPosWndHeight:
                    tempCalcStr = tboxWndHeight.IsPlaceholderActive ? "" : tb.Text;
                    break;
                case (int)CalcDiskPosition.kCalcPosWndWidth:
                    tempCalcStr = tboxWndWidth.IsPlaceholderActive ? "" : tb.Text;
                    break;
                case (int)CalcDiskPosition.kCalcPosWndTop:
                    tempCalcStr = tboxWndTop.IsPlaceholderActive ? "" : tb.Text;
                    break;
                case (int)CalcDiskPosition.kCalcPosWndLeft:
                    tempCalcStr = tboxWndLeft.IsPlaceholderActive ? "" : tb.Text;
                    break;
            }
            // The wrapper may rewrite tempCalcStr through ref; on failure errSelStart and
            // errSelEnd mark the bad span.
            bool valid = modelWrapper.ValidateCalcString(calcPos, ref tempCalcStr,
                ref errSelStart, ref errSelEnd);

            if (!valid)
            {
                // If not in correct tab, go there first.

                if (tabCtrlSpecifyCusDlg.SelectedItem != tab)
                {
                    // The error's tab is selected before focusing, because the content of a tab
                    // that is not selected is not shown and its box cannot take focus.
                    tabCtrlSpecifyCusDlg.SelectedItem = tab;

                    // This is needed to force the layout to update before focusing the invalid textbox.
                    this.UpdateLayout();

                    // Selection and focus are queued on the dispatcher so they run after this call
                    // returns and the new tab's content is laid out. Example: errSelStart 3 and
                    // errSelEnd 7 select 4 characters starting at index 3.
                    this.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        // Set the selection for the invalid character(s) in the textbox.
                        tb.SelectionStart = errSelStart;
                        tb.SelectionLength = (errSelEnd - errSelStart);
                        Keyboard.Focus(tb);
                    }));
                    // Returns false at once so the caller's && chain stops; focus arrives later
                    // from the queued action.
                    return valid;
                }

                // Only step we need if the tab is already selected.
                tb.SelectionStart = errSelStart;
                tb.SelectionLength = (errSelEnd - errSelStart);

                Keyboard.Focus(tb);
                return valid;
            }

            // On success the box takes the wrapper's possibly rewritten string, so a later OK
            // reads that form.
            tb.Text = tempCalcStr;
            return valid;
        }

        /* <summary>
        Cancel button or Esc key pressed (clicked event handler) </summary>*/
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes without writing anything; every edit lives only in the controls until OK.
            Close();
        }


        // ================================================================================

        /* <summary>
        Called when a specify button is clicked; sets the field/button/title text in the DIALOG only.
        Only when the OK button is hit are the calc Strings set to the final value.
        </summary> */
        private void GenericSpecifyCalcText(System.Windows.Controls.TextBox tb, int calcPos)
        {
            // Starts from the box's current text, so the specify call receives what the user has
            // typed, not the stored calc.
            string tempCalcStr = tb.Text;

            // Only a true return changes the box; the result is trimmed, so '  Name ' becomes
            // 'Name', then selected and focused.
            if (modelWrapper.SpecifyCalcString(calcPos, ref tempCalcStr))
            {
                string trimmedString = tempCalcStr.Trim();
                tb.Text = trimmedString;
                tb.SelectAll();
                Keyboard.Focus(tb);
            }
        }

        /* <summary>
        Difference between this and GenericSpecifyCalcText is this takes an FMCalcValidationTextBox
        and starts from its calc string.
         </summary> */
        private void SpecifyButtonClicked(FMCalcValidationTextBox tbox, int calcIndex)
        {
            string tempCalcStr = tbox.GetCalcString();

            if (modelWrapper.SpecifyCalcString(calcIndex, ref tempCalcStr))  // pass by reference
            {
                // On false the box keeps its text; on true the trimmed result replaces it and is
                // selected so it can be retyped.
                string trimmedString = tempCalcStr.Trim();
                tbox.Text = trimmedString;
                tbox.SelectAll();
                Keyboard.Focus(tbox);
            }
        }

        /// <summary>
        /// Each Specify handler pairs a box with the same position it was given in Dialog_Loaded;
        /// the title, message and label buttons use GenericSpecifyCalcText, and the four geometry
        /// buttons use SpecifyButtonClicked.
        /// </summary>
        private void btnSpecifyTitle_Click(object sender, RoutedEventArgs e)
        {
            GenericSpecifyCalcText(tbTitle, (int)CalcDiskPosition.kTitleCalculationPos);
        }

        private void btnSpecifyMessage_Click(object sender, RoutedEventArgs e)
        {
            GenericSpecifyCalcText(tbMessage, (int)CalcDiskPosition.kMessageCalculationPos);
        }

        private void btnSpecifyHeight_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            SpecifyButtonClicked(tboxWndHeight, (int)CalcDiskPosition.kCalcPosWndHeight);
        }
        private void btnSpecifyWidth_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            SpecifyButtonClicked(tboxWndWidth, (int)CalcDiskPosition.kCalcPosWndWidth);
        }
        private void btnSpecifyTop_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            SpecifyButtonClicked(tboxWndTop, (int)CalcDiskPosition.kCalcPosWndTop);
        }
        private void btnSpecifyLeft_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            SpecifyButtonClicked(tboxWndLeft, (int)CalcDiskPosition.kCalcPosWndLeft);
        }

        private void btnSpecifyButtonLabel1_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            GenericSpecifyCalcText(tbButtonLabel1, (int)CalcDiskPosition.kButton1CalculationPos);
        }

        private void btnSpecifyButtonLabel2_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            GenericSpecifyCalcText(tbButtonLabel2, (int)CalcDiskPosition.kButton2CalculationPos);
        }

        private void btnSpecifyButtonLabel3_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            GenericSpecifyCalcText(tbButtonLabel3, (int)CalcDiskPosition.kButton3CalculationPos);
        }

        private void btnSpecifyInputFieldLabel1_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            GenericSpecifyCalcText(tbInputFieldLabel1, (int)CalcDiskPosition.kInput1CalculationPos);
        }

        private void btnSpecifyInputFieldLabel2_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            GenericSpecifyCalcText(tbInputFieldLabel2, (int)CalcDiskPosition.kInput2CalculationPos);
        }

        private void btnSpecifyInputFieldLabel3_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            GenericSpecifyCalcText(tbInputFieldLabel3, (int)CalcDiskPosition.kInput3CalculationPos);
        }


        /// <summary>
        /// Specifying a field from its button checks its Show box and enables its controls only
        /// when the specify call returns true; setting IsChecked in code does not raise Click, so
        /// cbShowInputField1_Clicked does not run the specify call a second time.
        /// </summary>
        private void btnSpecInputField1_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (SpecifyInputField(1, lblInputField1))
            {
                cbShowInputField1.IsChecked = true;
                EnableControlsRelatedToInputField(true, lblInputField1, cbPassword1,
                    tbInputFieldLabel1, lblLabel1, btnSpecifyInputFieldLabel1);
            }
        }

        private void btnSpecInputField2_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (SpecifyInputField(2, lblInputField2))
            {
                cbShowInputField2.IsChecked = true;
                EnableControlsRelatedToInputField(true, lblInputField2, cbPassword2,
                    tbInputFieldLabel2, lblLabel2, btnSpecifyInputFieldLabel2);
            }
        }

        private void btnSpecInputField3_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (SpecifyInputField(3, lblInputField3))
            {
                cbShowInputField3.IsChecked = true;
                EnableControlsRelatedToInputField(true, lblInputField3, cbPassword3,
                    tbInputFieldLabel3, lblLabel3, btnSpecifyInputFieldLabel3);
            }
        }

        /// <summary>
        /// The buffer starts empty; the TextBlock shows whatever GetInputField leaves in it.
        /// </summary>
        private void DisplayInputField(int fieldIndex, System.Windows.Controls.TextBlock lbl)
        {
            string val = "";
            modelWrapper.GetInputField(fieldIndex, ref val);
            lbl.Text = val;
        }

        /* <summary>
        Asks the model to show the field specification dialog. If it returns true the field
        is valid, so the results are read back into the text block.
        Input fields are labeled 1,2,3
        </summary>*/
        private bool SpecifyInputField(int fieldIndex, System.Windows.Controls.TextBlock lbl)
        {
            // The specify call stores the field spec in the wrapper itself; this method only
            // re-reads it for display on success, and its result decides the Show checkbox in the
            // callers.
            bool valid = modelWrapper.SpecifyInputFieldSpec(fieldIndex);
            if (valid)
            {
                DisplayInputField(fieldIndex, lbl);
            }
            return valid;
        }

        /// <summary>
        /// Checking the box runs the field specify call at once; if that returns false the box is
        /// unchecked again. Unchecking never clears the spec, but OK then stores the show and input
        /// flags as false.
        /// </summary>
        private void cbShowInputField1_Clicked(object sender, System.Windows.RoutedEventArgs e)
        {
            var cb = (CheckBox)sender;  // (obj,args) are defaults for clicked handler.
            if (cb.IsChecked == true)
            {
                if (!SpecifyInputField(1, lblInputField1))
                    cb.IsChecked = false;
            }

            // Enablement follows the final checked state, after a false return may have reset it.
            EnableControlsRelatedToInputField(cb.IsChecked == true, lblInputField1,
                cbPassword1, tbInputFieldLabel1, lblLabel1, btnSpecifyInputFieldLabel1);
        }

        private void cbShowInputField2_Clicked(object sender, System.Windows.RoutedEventArgs e)
        {
            var cb = (CheckBox)sender;
            if (cb.IsChecked == true)
            {
                if (!SpecifyInputField(2, lblInputField2))
                    cb.IsChecked = false;
            }

            EnableControlsRelatedToInputField(cb.IsChecked == true, lblInputField2,
                cbPassword2, tbInputFieldLabel2, lblLabel2, btnSpecifyInputFieldLabel2);
        }

        private void cbShowInputField3_Clicked(object sender, System.Windows.RoutedEventArgs e)
        {
            var cb = (CheckBox)sender;
            if (cb.IsChecked == true)
            {
                if (!SpecifyInputField(3, lblInputField3))
                    cb.IsChecked = false;
            }

            EnableControlsRelatedToInputField(cb.IsChecked == true, lblInputField3,
                cbPassword3, tbInputFieldLabel3, lblLabel3, btnSpecifyInputFieldLabel3);
        }

        /// <summary>
        /// Enables or disables all five controls tied to one input field: description block,
        /// password box, label box, its caption label and its Specify button.
        /// </summary>
        private void EnableControlsRelatedToInputField(bool enable, TextBlock fieldInfo,
            System.Windows.Controls.CheckBox cb, System.Windows.Controls.TextBox tb,
            System.Windows.Controls.Label lbl, System.Windows.Controls.Button btn)
        {
            fieldInfo.IsEnabled = enable;
            cb.IsEnabled = enable;
            tb.IsEnabled = enable;
            lbl.IsEnabled = enable;
            btn.IsEnabled = enable;
        }

        // Executed when the tabs change; restores the focus remembered for the selected tab.
        private void Tab_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 1 is the Input Fields tab and index 0 the tab holding tbTitle; a remembered
            // element that is still null defaults to cbShowInputField1 or tbTitle.
            if (tabCtrlSpecifyCusDlg.SelectedIndex == 1)  // InputFields tab
            {
                if (focusedObjInInputFieldsTab == null)
                    focusedObjInInputFieldsTab = cbShowInputField1;

                // Focus is queued so it runs after the tab switch has shown the new content.
                Dispatcher.BeginInvoke((Action)(() => Keyboard.Focus(focusedObjInInputFieldsTab)));
                return;
            }
            if (tabCtrlSpecifyCusDlg.SelectedIndex == 0) // Window tab
            {
                if (focusedObjInGeneralTab == null)
                    focusedObjInGeneralTab = tbTitle;

                Dispatcher.BeginInvoke((Action)(() => Keyboard.Focus(focusedObjInGeneralTab)));
            }

        }

        /// <summary>
        /// Runs before the current item changes. When SelectedIndex reads 1, the focused element is
        /// saved as the General tab's, and when it reads 0, as the Input Fields tab's;
        /// Tab_SelectionChanged later restores from those fields.
        /// </summary>
        private void OnTabItemSelecting(object sender, System.ComponentModel.CurrentChangingEventArgs e)
        {
            // Intended to remember the object which has the keyboard focus when changing tabs
            if (tabCtrlSpecifyCusDlg.SelectedIndex == 1)
            {
                focusedObjInGeneralTab = Keyboard.FocusedElement;
                return;
            }
            else if (tabCtrlSpecifyCusDlg.SelectedIndex == 0)
                focusedObjInInputFieldsTab = Keyboard.FocusedElement;
        }

        /// <summary>
        /// Guards leaving a tab, acting only when keyboard focus is moving onto a TabItem, such as
        /// when a tab header is clicked.
        /// </summary>
        protected void tabItem_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            FMCalcValidationTextBox badTextBox = null;
            if (e.NewFocus is System.Windows.Controls.TabItem)
            {
                    // If a calc box held focus, only that box is checked; otherwise every calc box
                    // in the window is checked through FMUtils, which returns the bad box or null.
                    if(e.OldFocus is FMCalcValidationTextBox)
                {
                    // Only need to check whether the current field is valid.
                    FMCalcValidationTextBox tb = (FMCalcValidationTextBox)e.OldFocus;
                    if (tb != null && !tb.ValidateCalcString((ICalcValidationWrapper)modelWrapper))
                        badTextBox = tb;
                }
                else
                {
                    // Validate all the fields so the first error can be reported.
                    badTextBox = FMUtils.CheckAndValidateCalcTextBoxes(this, modelWrapper, true);
                }

                if (badTextBox != null)
                {
                    // Marking the preview event handled cancels the focus move, so the tab switch
                    // is blocked and focus goes to the bad box.
                    e.Handled = true;
                    Keyboard.Focus(badTextBox);

                    return;
                }

                // Validate the tab being left.
                if (sender == this.tabGeneral)
                {
                    // A failed whole-tab check also cancels the focus move; ValidateGeneralTab and
                    // ValidateInputFieldsTab have already selected and focused the bad text.
                    if (!ValidateGeneralTab())
                    {
                        e.Handled = true; // stops focus change
                        return;
                    }
                }
                else if(sender == this.tabInputFields && !ValidateInputFieldsTab())
                {
                    e.Handled = true;
                    return;
                }
            }
        }

        private void PreviewMouseUpHandler(object sender, MouseButtonEventArgs e)
        {
            // Skipped while Cancel has focus, so a click on Cancel does not trigger calc
            // validation; the returned box is not used here.
            if (Keyboard.FocusedElement != null && Keyboard.FocusedElement != btnCancel)
            {
                FMUtils.CheckAndValidateCalcTextBoxes(this, modelWrapper, false);
            }
        }

        private void PreviewKeyUpHandler(object sender, KeyEventArgs e)
        {
            // Only the Tab key triggers a check of the window's calc boxes; other keys pass
            // through unchecked.
            if (e.Key == Key.Tab && Keyboard.FocusedElement != null)
            {
                FMUtils.CheckAndValidateCalcTextBoxes(this, modelWrapper, false);
            }
        }

        // Codes for calculation positions in the disk file. The numeric codes below are the ones
        // the Mac app stores; do not change.
        public enum CalcDiskPosition
        {
            /// <summary>
            /// Values are cast to int and passed as the calc position everywhere in the dialog; no
            /// member uses 10, and ValidateTextBox's placeholder cases rely on 8, 9, 11 and 12
            /// naming the geometry boxes.
            /// </summary>
            kTitleCalculationPos = 0,
            kMessageCalculationPos = 1,
            kInput1CalculationPos = 2,
            kInput2CalculationPos = 3,
            kInput3CalculationPos = 4,
            kButton1CalculationPos = 5,
            kButton2CalculationPos = 6,
            kButton3CalculationPos = 7,
            kCalcPosWndHeight = 8,
            kCalcPosWndWidth = 9,
            kCalcPosWndTop = 11,
            kCalcPosWndLeft = 12
        }

    }
}
