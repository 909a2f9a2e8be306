/*
 * Dialog for editing a custom device guide height and width held by the model wrapper. On Loaded
 * it copies the model's current values into two text fields, and keystroke handlers reject typed
 * text that contains a non-digit. OK commits and closes with DialogResult true only when both
 * fields are non-empty, both parse as int, and SetHeight then SetWidth each return true; otherwise
 * the dialog stays open. Cancel closes without committing.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WindowsUI
{
    /// <summary>
    /// Interaction logic for CustomDeviceGuideSizeWPFWindow.xaml
    /// </summary>
    public partial class CustomDeviceGuideSizeWPFWindow : FMWindow
    {
        private ICustomDeviceGuideSizeManagedModelWrapper mModel;

        public CustomDeviceGuideSizeWPFWindow(ICustomDeviceGuideSizeManagedModelWrapper model) : base(IDD_CUSTOM_DEVICE_GUIDE_SIZE, true, true, false, null)
        {
            this.InitializeComponent();
            this.mModel = model;

            // Fields are filled on Loaded rather than here, after InitializeComponent has created
            // the text boxes.
            this.Loaded += Window_Loaded;
        }

        const int IDD_CUSTOM_DEVICE_GUIDE_SIZE = 6040;

        private static bool TextContainsOnlyAllowed(string thetext)
        {
            // Empty text has no match, so it counts as allowed, while "12a" matches and is
            // rejected.
            Regex regex = new Regex("[^0-9]+"); //regex that matches any non-numeric character

            return !regex.IsMatch(thetext);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            string height = System.Convert.ToString(mModel.GetHeight());
            IDC_CUSTOM_DEVICE_GUIDE_SIZE_HEIGHT_FIELD.Text = height;

            string width = System.Convert.ToString(mModel.GetWidth());
            IDC_CUSTOM_DEVICE_GUIDE_SIZE_WIDTH_FIELD.Text = width;

            //height is set to have cursor / focus in it
            IDC_CUSTOM_DEVICE_GUIDE_SIZE_HEIGHT_FIELD.Focus();
        }


        protected bool WithinAllowedRangeText(string thetext)
        {
            // int.Parse throws for empty text or digit strings beyond int range, so callers must
            // pass a valid number.
            int value = int.Parse(thetext);
            return WithinAllowedRange(value);
        }

        protected bool WithinAllowedRange(int theValue)
        {
            // Both bounds are inclusive: with min 10 and max 500, the values 10 and 500 pass while
            // 9 and 501 fail.
            if (theValue < mModel.GetMinCustomSize())
            {
                return false;
            }

            if (theValue > mModel.GetMaxCustomSize())
            {
                return false;
            }
            return true;
        }

        protected void OnEditPreChange_Height(object sender, TextCompositionEventArgs e)
        {
            // Setting Handled stops the typed text before it reaches the text box.
            e.Handled = !TextContainsOnlyAllowed(e.Text);
        }

        protected void OnEditPreChange_Width(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !TextContainsOnlyAllowed(e.Text);
        }

        protected void OnOK(object sender, RoutedEventArgs e)
        {            
            if (IDC_CUSTOM_DEVICE_GUIDE_SIZE_HEIGHT_FIELD.Text.Length > 0 && IDC_CUSTOM_DEVICE_GUIDE_SIZE_WIDTH_FIELD.Text.Length > 0)//minimal check
            {
                int newHeight;
                // TryParse fails for digit strings beyond int range such as 99999999999, and the
                // dialog then stays open without committing.
                if (int.TryParse(IDC_CUSTOM_DEVICE_GUIDE_SIZE_HEIGHT_FIELD.Text, out newHeight) && mModel.SetHeight(newHeight))
                {
                    int newWidth;
                    if (int.TryParse(IDC_CUSTOM_DEVICE_GUIDE_SIZE_WIDTH_FIELD.Text, out newWidth) && mModel.SetWidth(newWidth))
                    {
                        mModel.CommitChanges();
                        this.DialogResult = true;
                        Close();
                    }                    
                }
            }
        }

        protected void OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
