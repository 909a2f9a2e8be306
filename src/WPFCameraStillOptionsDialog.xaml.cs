/*
 * A WPF options dialog for a camera still device. On load, it shows the saved camera, resolution
 * and light mode when the model's device is this one, and defaults otherwise. OK resets the step
 * parameters and then writes the three choices back in order. SetModel and SetEventHandler must be
 * called before the control loads.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace WindowsUI
{
    /// <summary>
    /// Interaction logic for CameraStillOptions.xaml
    /// </summary>
    public partial class WPFCameraStillOptionsDialog : System.Windows.Controls.UserControl
    {
        private const int CameraStillDeviceSelection = 3;

        private IWPFDeviceOptionsModelWrapper modelWrapper;
        private IManagedEventHandler eventHandler;

        public WPFCameraStillOptionsDialog()
        {
            InitializeComponent();
            this.Loaded += Dialog_Loaded;
        }

        private void Dialog_Loaded(object sender, RoutedEventArgs e)
        {
            // The defaults are camera index 1, resolution 0 and light mode 0, the same as in the
            // barcode dialog.
            if (modelWrapper.GetDeviceSelection() != CameraStillDeviceSelection)
            {
                cbWhichCamera.SelectedIndex = 1;
                cbCameraResolution.SelectedIndex = 0;
                cbLightMode.SelectedIndex = 0;
            }
            else
            {
                cbWhichCamera.SelectedIndex = modelWrapper.GetWhichCamera();
                cbCameraResolution.SelectedIndex = modelWrapper.GetCameraResolution();
                cbLightMode.SelectedIndex = modelWrapper.GetLightMode();
            }

            System.Windows.Input.Keyboard.Focus(cbWhichCamera);
        }

        public void SetModel(IWPFDeviceOptionsModelWrapper modelWrapperClass)
        {
            this.modelWrapper = modelWrapperClass;
        }

        public void SetEventHandler(IManagedEventHandler eventWrapper)
        {
            this.eventHandler = eventWrapper;
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // Each setter runs only if every earlier call returned true, so a failure leaves the
            // dialog open with no OnOK; cancel needs no model call.
            bool ok = modelWrapper.ResetStepParams();
            int cameraId = cbWhichCamera.SelectedIndex;
            if (ok)
                ok = this.modelWrapper.SetWhichCamera(cameraId);
            if (ok)
                ok = this.modelWrapper.SetCameraResolution(cbCameraResolution.SelectedIndex);
            if (ok)
                ok = this.modelWrapper.SetLightMode(cbLightMode.SelectedIndex);
            if (ok)
                eventHandler.OnOK();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            eventHandler.OnCancel();
        }
    }
}
