/*
 * A WPF options dialog for a barcode device. SetModel builds a list of BarCode items from a bit
 * mask and stores it as the "BarCodeCollection" resource. SetEventHandler supplies the close
 * callbacks, and both must be called before the control loads. On load, the dialog shows either
 * saved settings or defaults. The checkbox and keyboard handlers keep the multi-selected rows
 * checked alike. OK turns the list back into a mask and writes every setting through the model,
 * stopping at the first failure.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows.Controls.Primitives;

namespace WindowsUI
{
    /// <summary>
    /// Presentation model class for individual items in the barcode list.
    /// </summary>
    /// 
    public class BarCode : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private bool isSelected;

        public string Name { get; set; }

        public uint Index { get; set; }

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }
        protected void OnPropertyChanged(string info)
        {
            // The delegate is copied first, so a handler removed between the null test and the
            // call cannot cause a null call.
            PropertyChangedEventHandler temp = PropertyChanged;
            if (temp != null)
            {
                temp(this, new PropertyChangedEventArgs(info));
            }
        }
    }

    /// <summary>
    /// Interaction logic for BarCodeOptions.xaml
    /// </summary>
    public partial class WPFBarCodeOptionsDialog : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// This value is compared with the model's device selection to decide whether the saved
        /// settings belong to this dialog; the two scan-from values are what SetScanFromType takes
        /// and GetScanFromType returns.
        /// </summary>
        private const int BarCodeDeviceSelection = 6;
        private const int ScanFromCamera = 0;
        private const int ScanFromField = 1;

        private IWPFDeviceOptionsModelWrapper modelWrapper;
        private IManagedEventHandler eventHandler;
        /// <summary>
        /// Stays false until Dialog_Loaded has set the radio buttons, so that initial check does
        /// not start field specification.
        /// </summary>
        private bool bDialogLoaded;
        /// <summary>
        /// Set only when the field button is clicked automatically from rbScanFromField_Checked;
        /// cleared after every click.
        /// </summary>
        private bool bRollbackToCamera;
        /// <summary>
        /// Remembers an Alt press that arrived as its own key event, so that a following B still
        /// counts as Alt+B.
        /// </summary>
        private bool altKeyPressed;

        public WPFBarCodeOptionsDialog()
        {
            bDialogLoaded = false;
            bRollbackToCamera = false;
            InitializeComponent();
            this.Loaded += Dialog_Loaded;
        }

        private void Dialog_Loaded(object sender, RoutedEventArgs e)
        {
            bool bCameraChecked;

            // With no saved barcode settings, the defaults are camera scanning, camera index 1,
            // resolution 0 and light mode 0.
            if (modelWrapper.GetDeviceSelection() != BarCodeDeviceSelection)
            {
                bCameraChecked = true;
                cbWhichCamera.SelectedIndex = 1;
                cbCameraResolution.SelectedIndex = 0;
                cbLightMode.SelectedIndex = 0;
            }
            else
            {
                bCameraChecked = (modelWrapper.GetScanFromType() == ScanFromCamera);
                cbWhichCamera.SelectedIndex = modelWrapper.GetWhichCamera();
                cbCameraResolution.SelectedIndex = modelWrapper.GetCameraResolution();
                cbLightMode.SelectedIndex = modelWrapper.GetLightMode();
            }

            // Setting IsChecked fires the Checked handlers, but bDialogLoaded is still false here,
            // so checking field scanning does not open the field dialog.
            rbScanFromCamera.IsChecked = bCameraChecked;
            rbScanFromField.IsChecked = !bCameraChecked;
            EnableControls(bCameraChecked);
            System.Windows.Input.Keyboard.Focus(bCameraChecked ? rbScanFromCamera : rbScanFromField);
            bDialogLoaded = true;
        }

        private void EnableControls(bool cameraSelected)
        {
            cbWhichCamera.IsEnabled = cameraSelected;
            cbCameraResolution.IsEnabled = cameraSelected;
            // Light mode applies only to camera index 1; rbCamera_SelectionChanged keeps this in
            // step when the camera changes.
            cbLightMode.IsEnabled = cameraSelected && (cbWhichCamera.SelectedIndex == 1);
            btnSpecifyScanFromField.IsEnabled = !cameraSelected;
        }

        public void SetModel(IWPFDeviceOptionsModelWrapper modelWrapperClass)
        {
            this.modelWrapper = modelWrapperClass;
            ObservableCollection<BarCode> barCodeCollection = new ObservableCollection<BarCode>();
            uint defaultValues = this.modelWrapper.GetSupportedBarCode();
            // Item i stands for bit i of the supported mask; for example, a count of 3 and a mask
            // of 5 (binary 101) gives items 0 and 2 checked.
            for (int i = 0; i < this.modelWrapper.GetBarCodeCount(); ++i)
            {
                String sBarCodeName = "";
                uint selectValue = (uint)(1 << i);

                this.modelWrapper.GetNameOfBarCode(selectValue, ref sBarCodeName);

                barCodeCollection.Add(new BarCode() { 
                        Name = sBarCodeName, 
                        Index = (uint)i, 
                        IsSelected = ((defaultValues & selectValue) != 0)
                    }
                );
            }
            this.Resources["BarCodeCollection"] = barCodeCollection;            
        }

        public void SetEventHandler(IManagedEventHandler eventWrapper)
        {
            this.eventHandler = eventWrapper;
        }

        /// <summary>
        /// Rebuilds the mask from list positions, so items 0 and 2 checked give 5. A zero mask only
        /// warns and leaves the dialog open. Each model setter runs only if all earlier ones
        /// returned true, and OnOK fires only when every one succeeds. The camera values are
        /// written even when scanning from the field.
        /// </summary>
        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            uint selectedBarCode = 0;
            ObservableCollection<BarCode> barCodeCollection = (ObservableCollection<BarCode>)this.Resources["BarCodeCollection"];
            for (int i = 0; i < barCodeCollection.Count(); ++i)
            {
                if (barCodeCollection[i].IsSelected)
                {
                    selectedBarCode |= (uint)(1 << i);
                }
            }

            if (selectedBarCode == 0)
            {
                this.modelWrapper.NoBarCodeSelectedWarning();
                return;
            }

            bool ok = modelWrapper.ResetStepParams();
            if (ok)
                ok = this.modelWrapper.SetSupportedBarCode(selectedBarCode);
            if (ok)
                ok = this.modelWrapper.SetScanFromType(this.rbScanFromCamera.IsChecked == true
                    ? ScanFromCamera : ScanFromField);
            int cameraId;
            if (ok)
            {
                cameraId = cbWhichCamera.SelectedIndex;
                ok = this.modelWrapper.SetWhichCamera(cameraId);
            }
            if (ok)
                ok = this.modelWrapper.SetCameraResolution(cbCameraResolution.SelectedIndex);
            if (ok)
                ok = this.modelWrapper.SetLightMode(cbLightMode.SelectedIndex);
            if (ok)
                ok = this.modelWrapper.SetScanFromFieldSpec(rbScanFromField.IsChecked == true);
            if (ok)
                eventHandler.OnOK();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            eventHandler.OnCancel();
        }

        private void btnSpecifyScanFromField_Click(object sender, RoutedEventArgs e)
        {
            // The rollback happens only when the model call fails and the click came from
            // rbScanFromField_Checked; checking the camera button also fires
            // rbScanFromCamera_Checked, which turns the camera controls back on.
            if (!modelWrapper.SpecifyScanFromField() && bRollbackToCamera)
            {
                rbScanFromCamera.IsChecked = true;
                rbScanFromField.IsChecked = false;
                System.Windows.Input.Keyboard.Focus(rbScanFromCamera);
            }
            bRollbackToCamera = false;
        }

        private void rbCamera_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged can fire while the XAML is still loading, before both named fields
            // are assigned.
            if (cbLightMode != null && cbWhichCamera != null)
            {
                cbLightMode.IsEnabled = cbWhichCamera.SelectedIndex == 1;
            }
        }

        private void rbScanFromCamera_Checked(object sender, RoutedEventArgs e)
        {
            EnableControls(true);
        }

        private void rbScanFromField_Checked(object sender, RoutedEventArgs e)
        {
            if (bDialogLoaded)
            {
                EnableControls(false);
                // if specifying the field fails, fall back to scanning from the camera
                bRollbackToCamera = true;
                // The click is queued on the dispatcher, so the model call runs after the current
                // Checked event has finished.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    btnSpecifyScanFromField.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                }));
            }
        }

        /// <summary>
        /// Checks or unchecks every selected barcode in the list, skipping the one at ignoreIndex.
        /// </summary>
        /// <param name="check"></param>
        /// <param name="ignoreIndex"></param>
        private void ListBox_SetSelectedItems(bool check, int ignoreIndex)
        {
            ObservableCollection<BarCode> barCodeCollection = (ObservableCollection<BarCode>)this.Resources["BarCodeCollection"];

            // Index equals the item's position because SetModel assigns Index = i; an ignoreIndex
            // of -1 skips nothing.
            foreach (BarCode item in this.lbBarCode.SelectedItems)
            {
                if ((long)item.Index != ignoreIndex)
                {
                    barCodeCollection[(int)item.Index].IsSelected = check;
                }
            }
            return;
        }

        private void BarcodeCheckBox_KeyDown(object sender, KeyEventArgs e)
        {
            // See if the space-bar was pressed on the selected items.
            if (e.Key == Key.Space)
            {
                if (lbBarCode.SelectedItems.Count > 0)
                {
                    // Invert the checkbox.
                    bool inverted = !((BarCode)lbBarCode.SelectedItems[0]).IsSelected;
                    ListBox_SetSelectedItems(inverted, -1);
                    e.Handled = true;
                }
            }
            // Handle Ctrl-A in our way instead of the default way for a multiselect Listbox.
            else if (e.Key == Key.A)
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    // This only selects the rows; their checkboxes stay as they are.
                    this.lbBarCode.SelectAll();
                }
            }
        }

        /// <summary>
        /// Checks or unchecks the other selected items along with the clicked one.
        /// </summary>
        /// <param name="sender">The sender being used.</param>
        /// <param name="e">Holds the state.</param>
        private void BarcodeCheckBox_PreviewMouseUp(object sender, RoutedEventArgs e)
        {
            CheckBox senderAsCheckBox = sender as CheckBox;
            if (senderAsCheckBox != null)
            {
                // The row index is passed as ignoreIndex because the clicked checkbox toggles
                // itself; target is the state it is about to take.
                ListBoxItem item = FMUtils.FindVisualParent<ListBoxItem>(senderAsCheckBox);
                int index = this.lbBarCode.ItemContainerGenerator.IndexFromContainer(item);

                // An unselected row changes only its own checkbox.
                if (item.IsSelected)
                {
                    // Invert the checkbox.
                    bool target = senderAsCheckBox.IsChecked != true;
                    ListBox_SetSelectedItems(target, index);
                }
            }
        }

        private void PreviewKeyDownHandler(object sender, KeyEventArgs e)
        {
            // Escape cancels, and the Alt checks below still run.
            if (e.Key == Key.Escape)
                eventHandler.OnCancel();
            if (altKeyPressed || Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
            {
                altKeyPressed = false;
                if (e.SystemKey == Key.B)
                {
                    // The "ALTB" tag tells lbBarCode_GotFocus that focus arrived through Alt+B.
                    lbBarCode.Tag = "ALTB";
                }
            }
            if (e.SystemKey == Key.LeftAlt || e.SystemKey == Key.RightAlt)
            {
                altKeyPressed = true;
            }
        }

        private void lbBarCode_GotFocus(object sender, RoutedEventArgs e)
        {
            // We came here from a Preview which has already happened and therefore can't override Tab processing,
            // so let's set the focus manually.
            if (this.lbBarCode.SelectedItems.Count == 0 && (string)this.lbBarCode.Tag == "ALTB")
            {
                // Focuses the first row without selecting it, then clears the tag so later focus
                // changes are left alone.
                ListBoxItem item = (ListBoxItem)lbBarCode.ItemContainerGenerator.ContainerFromIndex(0);
                FocusManager.SetFocusedElement(this, item);
                lbBarCode.SelectedItem = null;
                lbBarCode.Tag = "";
            }
        }
    }
}
