/*
 * Edits dot display, gesture and panel settings through an IWPFDotControlSetupModelWrapper,
 * writing each change to the model as soon as it is made rather than on a confirm button. SetModel
 * must be called before the dialog loads, since Dialog_Loaded and every handler use the model
 * directly. After each add, remove or move, the panel label is rebuilt from a format string
 * captured at construction. The previous and next buttons are enabled only while the model has
 * more than one panel. Tab is routed through the dot-size spinner's up and down buttons, and mouse
 * down and up swap button images between pressed and normal pictures.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace WindowsUI
{
    public partial class WPFDotControlSetupDialog
    {
        private IWPFDotControlSetupModelWrapper modelWrapper;
        private IManagedEventHandler eventHandler;
        /// <summary>
        /// Format string for the panel label, with {0} the active panel index and {1} the panel
        /// count.
        /// </summary>
        private string template;


        public WPFDotControlSetupDialog()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(Dialog_Loaded);

            // Read before UpdatePanelInfo ever runs, because after that the label's Content holds
            // formatted text, not the format string.
            template = lblPanelInfo.Content.ToString();
        }

        private void Dialog_Loaded(object sender, RoutedEventArgs e)
        {
            chkBxShowDots.IsChecked = modelWrapper.GetShowDots();
            // The dot-size spinner is usable only while dots are shown; chkBxShowDots_Clicked
            // keeps this in step.
            spinnerDotSize.IsEnabled = modelWrapper.GetShowDots();

            chkBxEnableGuestures.IsChecked = modelWrapper.GetEnableGestures();

            UpdatePanelInfo();

            btnPrevPanel.IsEnabled = (modelWrapper.GetTotalPanelNumber() > 1);
            btnNextPanel.IsEnabled = (modelWrapper.GetTotalPanelNumber() > 1);

            // Set initial focus to the first field
            Keyboard.Focus(btnAddPanel);
        }

        public void SetModel(IWPFDotControlSetupModelWrapper modelWrapperClass)
        {
            modelWrapper = modelWrapperClass;
            // Dot size is shown as soon as the model is set, before the dialog loads.
            spinnerDotSize.Text = string.Format("{0}", modelWrapper.GetDotSize());
        }

        public void SetEventHandler(IManagedEventHandler eventWrapper)
        {
            eventHandler = eventWrapper;
        }

        private void spinnerDotSize_GotFocus(object sender, RoutedEventArgs e)
        {
            if (spinnerDotSize.Text.Length == 0)
            {
                // Looks like a bug that the text doesn't update the first time through without this,
                // even though we are doing it during initialization too.    
                spinnerDotSize.Text = string.Format("{0}", modelWrapper.GetDotSize());
            }
        }

        private void UpdatePanelInfo()
        {
            lblPanelInfo.Content = string.Format(template, modelWrapper.GetActivePanelIndex(), modelWrapper.GetTotalPanelNumber());
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            modelWrapper.CloseWindow();
        }

        private void btnRemPanel_Click(object sender, RoutedEventArgs e)
        {
            // The count is taken before removing. With one panel, the label and buttons are left
            // as they are. With two, the removal leaves one, and both navigation buttons are
            // disabled.
            bool doPanelUpdate = ( modelWrapper.GetTotalPanelNumber() > 1 );
            modelWrapper.RemovePanel();
            if (doPanelUpdate)
            {
                UpdatePanelInfo();
                btnPrevPanel.IsEnabled = (modelWrapper.GetTotalPanelNumber() > 1);
                btnNextPanel.IsEnabled = (modelWrapper.GetTotalPanelNumber() > 1);
            }
        }

        private void btnAddPanel_Click(object sender, RoutedEventArgs e)
        {
            modelWrapper.AddPanel();
            UpdatePanelInfo();
            btnPrevPanel.IsEnabled = (modelWrapper.GetTotalPanelNumber() > 1);
            btnNextPanel.IsEnabled = (modelWrapper.GetTotalPanelNumber() > 1);
        }

        private void btnPrevPanel_Click(object sender, RoutedEventArgs e)
        {
            modelWrapper.PreviousPanel();
            UpdatePanelInfo();
        }

        private void btnNextPanel_Click(object sender, RoutedEventArgs e)
        {
            modelWrapper.NextPanel();
            UpdatePanelInfo();
        }

        private void chkBxShowDots_Clicked(object sender, RoutedEventArgs e)
        {
            // The new value is the model's current value flipped, not the checkbox's state, and
            // the spinner's enabled state follows it.
            bool value = ! modelWrapper.GetShowDots();
            modelWrapper.SetShowDots(value);
            spinnerDotSize.IsEnabled = value;
        }

        private void chkBxEnableGuestures_Clicked(object sender, RoutedEventArgs e)
        {
            modelWrapper.SetEnableGestures(! modelWrapper.GetEnableGestures());
        }

        private void spinnerDotSize_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Empty text is ignored so the field can be cleared while typing. TryParse leaves
            // value at 0 on failure, so non-numeric text is treated as 0 and clamped like any
            // other number.
            if (spinnerDotSize.Text.Length > 0)
            {
                int value;
                int.TryParse(spinnerDotSize.Text, out value);
                if (value < spinnerDotSize.MinValue)
                {
                    value = spinnerDotSize.MinValue;
                }
                else if (value > spinnerDotSize.MaxValue)
                {
                    value = spinnerDotSize.MaxValue;
                }
                // The clamped number is stored and written back, so if MaxValue were 10, typing 25
                // would store 10 and show 10.
                modelWrapper.SetDotSize(value);
                spinnerDotSize.Text = value.ToString();
            }
        }

        private void PreviewKeyDownHandler(object sender, KeyEventArgs e)
        {
            // Escape cancels and returns so the Tab logic below is not reached.
            if (e.Key == Key.Escape)
            {
                eventHandler.OnCancel();
                return;
            }
            if (e.Key == Key.Tab)
            {
                bool doHandle = true;
                // Either Shift key held means backward navigation.
                bool tabModifier = ( Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift));
                // Custom focus order: forward goes spinner, up button, down button; backward goes
                // remove-panel button, down button, up button, spinner. Any other Tab falls
                // through to the default navigation.
                if (spinnerDotSize.IsFocused && ( ! tabModifier ))
                {
                    Keyboard.Focus(spinnerDotSize.GetUpButton());
                }
                else if (spinnerDotSize.GetUpButton().IsFocused)
                {
                    if (tabModifier)
                    {
                        Keyboard.Focus(spinnerDotSize);
                    }
                    else
                    {
                        Keyboard.Focus(spinnerDotSize.GetDownButton());
                    }
                }
                else if (spinnerDotSize.GetDownButton().IsFocused && tabModifier)
                {
                    Keyboard.Focus(spinnerDotSize.GetUpButton());
                }
                else if (btnRemPanel.IsFocused && tabModifier)
                {
                    Keyboard.Focus(spinnerDotSize.GetDownButton());
                }
                else
                {
                    doHandle = false;
                }
                // Only the cases moved by hand are marked handled, so default Tab does not move
                // focus a second time.
                if (doHandle)
                {
                    e.Handled = true;
                }
            } 
        }

        private void NoChromeButton_MouseDown(object sender, MouseButtonEventArgs e)
        {
            string imagePath = "";
            Image imgCtrl = null;
            // Each known button gets its pressed image; any other sender leaves imagePath empty,
            // and nothing changes.
            if(sender == btnRemPanel)
            {
                imagePath = @"/WindowsUI;component/SlideControlImages/HUDRemoveItemOnWin.png";
                imgCtrl = imgRemoveSlide;
           }
            else if(sender == btnAddPanel)
            {
                imagePath = @"/WindowsUI;component/SlideControlImages/HUDAddItemOnWin.png";
                imgCtrl = imgAddSlide;
            }
            else if(sender == btnNextPanel)
            {
                imagePath = @"/WindowsUI;component/SlideControlImages/HUDGoRightItemOnWin.png";
                imgCtrl = imgNextPanel;
            }
            else if(sender == btnPrevPanel)
            {
                imagePath = @"/WindowsUI;component/SlideControlImages/HUDGoLeftItemOnWin.png";
                imgCtrl = imgPrevPanel;
            }

            if (imagePath.Length > 0 && imgCtrl != null)
            {
                // Relative pack URI into the WindowsUI assembly's resources.
                BitmapImage bi = new BitmapImage(new Uri(imagePath, UriKind.Relative));
                imgCtrl.Source = bi;
            }
        }

        private void NoChromeButton_MouseUp(object sender, MouseButtonEventArgs e)
        {
            string imagePath = "";
            Image imgCtrl = null;
            // Restores the normal image for the same buttons handled on mouse down.
            if (sender == btnRemPanel)
            {
                imagePath = @"/WindowsUI;component/SlideControlImages/HUDRemoveItemWin@2x.png";
                imgCtrl = imgRemoveSlide;
            }
            else if (sender == btnAddPanel)
            {
                imagePath = @"/WindowsUI;component/SlideControlImages/HUDAddItemWin@2x.png";
                imgCtrl = imgAddSlide;
            }
            else if (sender == btnNextPanel)
            {
                imagePath = @"/WindowsUI;component/SlideControlImages/HUDGoRightItemWin.png";
                imgCtrl = imgNextPanel;
            }
            else if (sender == btnPrevPanel)
            {
                imagePath = @"/WindowsUI;component/SlideControlImages/HUDGoLeftItemWin.png";
                imgCtrl = imgPrevPanel;
            }

            if (imagePath.Length > 0 && imgCtrl != null)
            {
                BitmapImage bi = new BitmapImage(new Uri(imagePath, UriKind.Relative));
                imgCtrl.Source = bi;
            }
        }
    }
}
