/*
 * Edits two calc strings for a refresh object: a name and a repetition. It also has a
 * portal-refresh mode that shows a preamble and hides the repetition row. SetModel binds each text
 * box to its calc position and must run before the control loads, because Dialog_Loaded reads both
 * calcs from the model. The specify buttons share GenericSpecifyCalcText, which only updates the
 * text boxes; the model is written on OK. OK saves the name first and the repetition second, and
 * notifies the handler only when both saves succeed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WindowsUI
{
    ////////////////////////////////////////////////////////////////////////////////////////////////////
    // WPF refresh object option dialog
    ////////////////////////////////////////////////////////////////////////////////////////////////////
    public partial class WPFRefreshObjectOptionDlg : UserControl
    {
        /// <summary>
        /// Calc positions in the model: the name is 0 and the repetition is 1.
        /// </summary>
        public enum CalcDiskPosition
        {
            kNameCalculationPos,
            kRepetitionCalculationPos
        }
        /// <summary>
        /// Set by SetModel; Dialog_Loaded and the handlers use it without a null check.
        /// </summary>
        private ISpecifyRefreshObjectDlgWPFModelWrapper modelWrapper;
        /// <summary>
        /// Set by SetEventHandler; used by OK, Cancel and Escape.
        /// </summary>
        private IManagedEventHandler eventHandler;

        ////////////////////////////////////////////////////////////////////////////////////////////////////
        // constructor
        ////////////////////////////////////////////////////////////////////////////////////////////////////
        public WPFRefreshObjectOptionDlg()
        {
            // Builds the named controls that SetModel binds.
            InitializeComponent();

            // The model is read on Loaded, after the host has had a chance to call SetModel.
            this.Loaded += Dialog_Loaded;
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////
        // Dialog Loaded
        ////////////////////////////////////////////////////////////////////////////////////////////////////
        private void Dialog_Loaded(object sender, RoutedEventArgs e)
        {
            // One local serves both reads. For the repetition read it is passed by ref while still
            // holding the name text.
            string Name = "";

            // Get an initialize the state of the controls in the dialog box
            modelWrapper.GetCalcString((int)CalcDiskPosition.kNameCalculationPos, ref Name);
            nameTB.Text = Name;

            modelWrapper.GetCalcString((int) CalcDiskPosition.kRepetitionCalculationPos, ref Name);
            repetitionTB.Text = Name;

            // Check if this is for portal refresh
            if (modelWrapper.IsForPortalRefresh())
            {
                // Only in portal-refresh mode is the preamble shown, and the repetition row
                // hidden.
                string Preamble = modelWrapper.GetPortalRefreshPreamble();
                // Every underscore is doubled, e.g. "My_Table" becomes "My__Table", the escape WPF
                // access-key text uses for a literal underscore.
                Preamble = Preamble.Replace("_", "__");
                preambleInner.Text = Preamble;
                // Hidden rather than Collapsed, so the hidden row still reserves its space in the
                // layout.
                repetitionLabel.Visibility = Visibility.Hidden;
                repetitionTB.Visibility = Visibility.Hidden;
                repetitionButton.Visibility = Visibility.Hidden;
            }

            // The name calc starts selected and focused.
            nameTB.SelectAll();
            Keyboard.Focus(nameTB);
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////
        // SetModel
        ////////////////////////////////////////////////////////////////////////////////////////////////////
        public void SetModel(ISpecifyRefreshObjectDlgWPFModelWrapper modelWrapperClass)
        {
            modelWrapper = modelWrapperClass;

            // Each text box is bound to its own calc position and its own specify button.
            nameTB.SetAssociatedButton((int)CalcDiskPosition.kNameCalculationPos, nameButton, modelWrapperClass);
            repetitionTB.SetAssociatedButton((int)CalcDiskPosition.kRepetitionCalculationPos, repetitionButton, modelWrapperClass);
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////
        // SetEventHandler - handle events back in interface builder
        ////////////////////////////////////////////////////////////////////////////////////////////////////
        public void SetEventHandler(IManagedEventHandler eventWrapper)
        {
            eventHandler = eventWrapper;
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////
        // Ok_Click - userpicked Ok 
        ////////////////////////////////////////////////////////////////////////////////////////////////////
        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // The name is trimmed and its line feeds are removed, e.g. " Foo\nBar " becomes
            // "FooBar". The repetition is only trimmed.
            string nameStr = nameTB.Text.Trim();
            // Remove any newline that's in the string
            nameStr = nameStr.Replace("\n", "");
            string repetitionStr = repetitionTB.Text.Trim();
            // The && short-circuits, so a failed name save skips the repetition save, and OnOK
            // fires only if both return true.
            if (modelWrapper.SetCalcString((int) CalcDiskPosition.kNameCalculationPos, ref nameStr) &&
                modelWrapper.SetCalcString((int) CalcDiskPosition.kRepetitionCalculationPos, ref repetitionStr))
            {
                // Tell the managed code to process
                eventHandler.OnOK();
            }
        }

        /// <summary>
        /// Shared by both specify buttons. On success the model's result is trimmed into the box
        /// and selected, but it reaches the model only when OK is pressed.
        /// </summary>
        private void GenericSpecifyCalcText(System.Windows.Controls.TextBox tb, int calcPos)
        {
            string calc = tb.Text;
            
            if (modelWrapper.SpecifyCalcString(calcPos, ref calc))
            {
                string theCalc = calc.Trim();
                tb.Text = theCalc;

                tb.SelectAll();
                Keyboard.Focus(tb);
            }
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////
        // nameButton_Click
        ////////////////////////////////////////////////////////////////////////////////////////////////////
        private void nameButton_Click(object sender, RoutedEventArgs e)
        {
            // Name box at position 0.
            GenericSpecifyCalcText(nameTB, (int)CalcDiskPosition.kNameCalculationPos);
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////
        // repetitionButton_Click
        ////////////////////////////////////////////////////////////////////////////////////////////////////
        private void repetitionButton_Click(object sender, RoutedEventArgs e)
        {
            // Repetition box at position 1.
            GenericSpecifyCalcText(repetitionTB, (int)CalcDiskPosition.kRepetitionCalculationPos);
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////
        // Cancel_Click - user canceled
        ////////////////////////////////////////////////////////////////////////////////////////////////////
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Tell the managed code to process
            eventHandler.OnCancel();
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////
        // PreviewKeyDownHandler
        ////////////////////////////////////////////////////////////////////////////////////////////////////
        private void PreviewKeyDownHandler(object sender, KeyEventArgs e)
        {
            // Escape cancels the same way the Cancel button does.
            if (e.Key == Key.Escape)
            {
                eventHandler.OnCancel();
            }
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////
        // PreviewMouseUpHandler
        ////////////////////////////////////////////////////////////////////////////////////////////////////
        private void PreviewMouseUpHandler(object sender, MouseButtonEventArgs e)
        {
            // Log whether the calc string has an error when the focus has moved away
            if (System.Windows.Input.Keyboard.FocusedElement != null && System.Windows.Input.Keyboard.FocusedElement != btnCancel)
                FMUtils.CheckAndValidateCalcTextBoxes(this, modelWrapper, false);
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////
        // PreviewKeyUpHandler
        ////////////////////////////////////////////////////////////////////////////////////////////////////
        private void PreviewKeyUpHandler(object sender, KeyEventArgs e)
        {
            // Log whether the calc string has an error when the focus has moved away
            if (e.Key == Key.Tab && System.Windows.Input.Keyboard.FocusedElement != null)
                FMUtils.CheckAndValidateCalcTextBoxes(this, modelWrapper, false);
        }
    }
}
