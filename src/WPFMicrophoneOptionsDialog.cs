/*
 * Hosts the microphone recording options: a start-immediately checkbox and an optional maximum
 * duration held as a calc string in the model. SetModel must run before the control loads, because
 * both it and Dialog_Loaded use the model wrapper. SetEventHandler must run before OK, Cancel or
 * Escape are used. On load, saved settings are read back only when the model's device selection
 * matches the microphone constant. OK validates the duration, then resets and rewrites the step
 * parameters in a chain that stops at the first failure. The preview mouse and key handlers re-run
 * calc validation as focus moves, so errors get logged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WindowsUI
{
    ////////////////////////////////////////////////////////////////////////////////////////////////////
    // WPF microphone options dialog
    ////////////////////////////////////////////////////////////////////////////////////////////////////
    public partial class WPFMicrophoneOptionsDialog : UserControl
    {
        /// <summary>
        /// Indexes the calc strings held by the model wrapper; kMaximumDurationCalcPos has the
        /// value 0 and is passed as an int to every calc call in this control.
        /// </summary>
        public enum CalcsPosition
        {
            kMaximumDurationCalcPos
        }

        /// <summary>
        /// Device-selection value compared in Dialog_Loaded; only when the model reports exactly
        /// this value are the stored start and duration settings shown.
        /// </summary>
        private const int kMicrophoneDeviceSelection = 5;

        /// <summary>
        /// Assigned by SetModel and null until then; Dialog_Loaded and every button handler
        /// dereference it without a check.
        /// </summary>
        private IWPFDeviceOptionsModelWrapper modelWrapper;
        /// <summary>
        /// Assigned by SetEventHandler; used only by OK, Cancel and the Escape key to report the
        /// outcome.
        /// </summary>
        private IManagedEventHandler eventHandler;

        ////////////////////////////////////////////////////////////////////////////////////////////////////
        // constructor
        ////////////////////////////////////////////////////////////////////////////////////////////////////
        public WPFMicrophoneOptionsDialog()
        {
            // Creates the XAML-named controls, so SetModel can bind tbMaxDuration as soon as the
            // constructor returns.
            InitializeComponent();

            // Control setup waits for Loaded, which gives the host time to call SetModel after
            // construction.
            this.Loaded += Dialog_Loaded;
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////
        // Dialog Loaded
        ////////////////////////////////////////////////////////////////////////////////////////////////////
        private void Dialog_Loaded(object sender, RoutedEventArgs e)
        {
            // Stays empty unless the microphone branch fills it, and an empty value is later
            // replaced by the default.
            string microphoneMaximumDuration = "";

            // Get an initialize the state of the controls in the dialog box

            if (modelWrapper.GetDeviceSelection() != kMicrophoneDeviceSelection)
            {
                // For any other device both options start off, whatever the model holds.
                cbStartImmediately.IsChecked = false;
                cbMaxDuration.IsChecked = false;
            }
            else
            {
                cbStartImmediately.IsChecked = modelWrapper.IsStartImmediately();
                cbMaxDuration.IsChecked = modelWrapper.HasMaxDuration();
                // The saved duration calc is copied into the local through the ref parameter.
                modelWrapper.GetCalcString((int)CalcsPosition.kMaximumDurationCalcPos, ref microphoneMaximumDuration);
            }

            // The text box, the seconds label and the specify button are enabled together only
            // while the checkbox is checked; cbMaxDuration_Clicked keeps the same rule.
            tbMaxDuration.IsEnabled = (bool)cbMaxDuration.IsChecked;
            lblSeconds.IsEnabled = (bool)cbMaxDuration.IsChecked;
            btnSpecifyMaxDuration.IsEnabled = (bool)cbMaxDuration.IsChecked;

            // An empty calc falls back to "60". For example, a non-microphone device shows 60 in a
            // disabled field.
            if (microphoneMaximumDuration.Length == 0)
                microphoneMaximumDuration = "60";
            tbMaxDuration.Text = microphoneMaximumDuration;

            // Initial keyboard focus goes to the duration checkbox rather than the text box.
            Keyboard.Focus(cbMaxDuration);
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////
        // SetModel
        ////////////////////////////////////////////////////////////////////////////////////////////////////
        public void SetModel(IWPFDeviceOptionsModelWrapper modelWrapperClass)
        {
            modelWrapper = modelWrapperClass;
            // Binds the text box to calc position 0 and its specify button, using the model just
            // stored, so this must follow the assignment above.
            tbMaxDuration.SetAssociatedButton((int)CalcsPosition.kMaximumDurationCalcPos, btnSpecifyMaxDuration, modelWrapper);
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
            // Stays true when the duration is unchecked, so validation is skipped in that case.
            bool okayToProceed = true;
            // Stays empty when unchecked, so an empty calc is written to the model and any stored
            // duration is cleared.
            string maxDuration = "";

            if ((bool)(cbMaxDuration.IsChecked))
            {
                // The raw text is read after validation and saved without trimming.
                okayToProceed = tbMaxDuration.ValidateCalcString();
                maxDuration = tbMaxDuration.Text;
            }

            if (okayToProceed)
            {

                // The steps run in order: reset, start-immediately, then duration. Each runs only
                // if the previous one returned true, and OnOK fires only when all three succeed. A
                // false result leaves the dialog open without notifying the handler.
                bool stepParamWasReset = modelWrapper.ResetStepParams();

                if (stepParamWasReset)
                    stepParamWasReset = modelWrapper.SetStartImmediately((bool)cbStartImmediately.IsChecked);

                if (stepParamWasReset)
                    stepParamWasReset = modelWrapper.SetCalcString((int)CalcsPosition.kMaximumDurationCalcPos, ref maxDuration);

                // Tell the managed code to process
                if (stepParamWasReset)
                    eventHandler.OnOK();
            }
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
        // btnSpecifyMaxDuration_Click
        ////////////////////////////////////////////////////////////////////////////////////////////////////
        private void btnSpecifyMaxDuration_Click(object sender, RoutedEventArgs e)
        {
            // The current text is passed by ref; on success the model replaces it with the
            // specified calc.
            string maxDuration = tbMaxDuration.Text;
            if (modelWrapper.SpecifyCalcString((int)CalcsPosition.kMaximumDurationCalcPos, ref maxDuration))
            {
                // Surrounding whitespace is trimmed, e.g. "  30 " becomes "30". A non-empty result
                // checks the duration box, and a blank result unchecks it.
                string theMaxDurationCalc = maxDuration.Trim();
                tbMaxDuration.Text = theMaxDurationCalc;

                // Set cbMaxDuration because the calc might have becomed non-blank or blank again
                cbMaxDuration.IsChecked = theMaxDurationCalc.Length > 0;

                // The new calc is selected and focused so it can be edited at once.
                tbMaxDuration.SelectAll();
                Keyboard.Focus(tbMaxDuration);
            }
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////
        // cbMaxDuration_Clicked
        ////////////////////////////////////////////////////////////////////////////////////////////////////
        private void cbMaxDuration_Clicked(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool and is cast directly, so the checkbox is expected to be
            // two-state.
            Boolean visibilityFlag = (bool)cbMaxDuration.IsChecked;
            tbMaxDuration.IsEnabled = visibilityFlag;
            lblSeconds.IsEnabled = visibilityFlag;
            btnSpecifyMaxDuration.IsEnabled = visibilityFlag;

            // Focus moves to the text box only when the option is turned on.
            if (visibilityFlag)
            {
                tbMaxDuration.SelectAll();
                Keyboard.Focus(tbMaxDuration);
            }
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
