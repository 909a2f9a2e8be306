/*
 * Shows and edits the camera-video options of a step held by an IWPFDeviceOptionsModelWrapper.
 * SetModel and SetEventHandler must be called before the dialog loads, because Dialog_Loaded and
 * the button handlers use both fields without null checks. Loading copies the model's values into
 * the controls, or uses fixed defaults when the step is not a camera-video step. OK validates the
 * maximum duration, writes each setting back in turn, and reports OnOK only when every write
 * succeeds. Mouse-up and Tab key-up both run FMUtils.CheckAndValidateCalcTextBoxes over the
 * dialog.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace WindowsUI
{
    public partial class WPFCameraVideoOptionsDialog
    {
        // declare an enumeration that corresponds to the calcs held by the model
        public enum CalcsPosition 
        { 
            /// <summary>
            /// Index of the maximum-duration calc, passed to every calc-string call on the model
            /// and to the text box.
            /// </summary>
            kMaximumDurationCalcPos = 0
        };

        private IWPFDeviceOptionsModelWrapper modelWrapper;
        private IManagedEventHandler eventHandler;


        public WPFCameraVideoOptionsDialog()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(Dialog_Loaded);
        }

        private void Dialog_Loaded(object sender, RoutedEventArgs e)
        {
            string param_value = "";
            // When the model's selected device is not the camera-video step, the controls get
            // defaults and param_value stays empty.
            if (modelWrapper.GetDeviceSelection() != (int)FMDataModel.EFMStep.kCameraVideo)
            {
                cbWhichCamera.SelectedIndex = 1;
                cbCameraResolution.SelectedIndex = 0;
                cbLightMode.SelectedIndex = 0;
                cbStartImmediately.IsChecked = false;
                cbMaxDuration.IsChecked = false;
            }
            else
            {
                cbWhichCamera.SelectedIndex =  modelWrapper.GetWhichCamera();
                cbCameraResolution.SelectedIndex = modelWrapper.GetCameraResolution();
                cbLightMode.SelectedIndex = modelWrapper.GetLightMode();
                cbStartImmediately.IsChecked = modelWrapper.IsStartImmediately();
                cbMaxDuration.IsChecked = modelWrapper.HasMaxDuration();
                modelWrapper.GetCalcString((int)CalcsPosition.kMaximumDurationCalcPos, ref param_value);
            }
            // The duration text box, its label and the Specify button are enabled only while the
            // checkbox is checked, both here and in cbMaxDuration_Clicked.
            tbMaxDuration.IsEnabled = cbMaxDuration.IsChecked == true;
            lblSeconds.IsEnabled = cbMaxDuration.IsChecked == true;
            btnSpecifyMaxDuration.IsEnabled = cbMaxDuration.IsChecked == true;
            // An empty calc string, including the defaults case, shows 60.
            if (param_value.Length == 0)
            {
                param_value = "60";
            }
            tbMaxDuration.Text = param_value;

            // Set initial focus to the first field
            Keyboard.Focus(cbWhichCamera);
        }

        public void SetModel(IWPFDeviceOptionsModelWrapper modelWrapperClass)
        {
            modelWrapper = modelWrapperClass;
            tbMaxDuration.SetAssociatedButton((int)CalcsPosition.kMaximumDurationCalcPos, btnSpecifyMaxDuration, modelWrapperClass);
        }

        public void SetEventHandler(IManagedEventHandler eventWrapper)
        {
            eventHandler = eventWrapper;
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // With the checkbox off, validation is skipped and maxDurationValue stays empty, so
            // SetCalcString receives an empty string.
            bool valid = true;
            string maxDurationValue = "";
            if (cbMaxDuration.IsChecked == true)
            {
                valid = tbMaxDuration.ValidateCalcString();
                maxDurationValue = tbMaxDuration.Text;
            }
            if (valid == true)
            {
                bool ok;
                // Step parameters are reset first, then each setter runs only if every earlier
                // call returned true; the first false leaves the dialog open without OnOK.
                ok = modelWrapper.ResetStepParams();
                int whichCamera = cbWhichCamera.SelectedIndex;
                if (ok == true)
                {
                    ok = modelWrapper.SetWhichCamera(whichCamera);
                }
                if (ok == true)
                {
                    ok = modelWrapper.SetCameraResolution(cbCameraResolution.SelectedIndex);
                }
                if (ok == true)
                {
                    ok = modelWrapper.SetLightMode(cbLightMode.SelectedIndex);
                }
                if (ok == true)
                {
                    ok = modelWrapper.SetStartImmediately(cbStartImmediately.IsChecked == true);
                }
                if (ok == true)
                {
                    ok = modelWrapper.SetCalcString((int)CalcsPosition.kMaximumDurationCalcPos, ref maxDurationValue);
                }
                if (ok == true)
                {
                    eventHandler.OnOK();
                }
            }
        }
 
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            eventHandler.OnCancel();
        }

        private void btnSpecifyMaxDuration_Click(object sender, RoutedEventArgs e)
        {
            string param_value = tbMaxDuration.Text;
            // SpecifyCalcString may rewrite param_value; on true the trimmed result replaces the
            // text, and the checkbox follows whether that text is non-empty.
            if (modelWrapper.SpecifyCalcString((int)CalcsPosition.kMaximumDurationCalcPos, ref param_value))
            {
                string trimmedString = param_value.Trim();
                tbMaxDuration.Text = trimmedString;
                cbMaxDuration.IsChecked = (trimmedString.Length > 0);
                tbMaxDuration.SelectAll();
                Keyboard.Focus(tbMaxDuration);
            }
        }

        private void cbMaxDuration_Clicked(object sender, RoutedEventArgs e)
        {
            bool isOn = cbMaxDuration.IsChecked == true;
            tbMaxDuration.IsEnabled = isOn;
            lblSeconds.IsEnabled = isOn;
            btnSpecifyMaxDuration.IsEnabled = isOn;
            // Turning the option on selects the current text and focuses it, so the user can type
            // over it.
            if (isOn == true)
            {
                tbMaxDuration.SelectAll();
                Keyboard.Focus(tbMaxDuration);
            }
        }

        private void PreviewKeyDownHandler(object sender, KeyEventArgs e)
        {
            // Escape cancels without marking the key handled.
            if (e.Key == Key.Escape)
            {
                eventHandler.OnCancel();
            } 
        }

        private void PreviewMouseUpHandler(object sender, MouseButtonEventArgs e)
        {
            // Validation is skipped when focus is on Cancel, so clicking Cancel does not trigger
            // validation first.
            if (Keyboard.FocusedElement != null && Keyboard.FocusedElement != btnCancel)
            {
                FMUtils.CheckAndValidateCalcTextBoxes(this, modelWrapper, false);
            }
        }

        private void PreviewKeyUpHandler(object sender, KeyEventArgs e)
        {
            // Runs on key-up so the check happens after Tab has moved focus.
            if (e.Key == Key.Tab && Keyboard.FocusedElement != null)
            {
                FMUtils.CheckAndValidateCalcTextBoxes(this, modelWrapper, false);
            }
        }
    }
}
