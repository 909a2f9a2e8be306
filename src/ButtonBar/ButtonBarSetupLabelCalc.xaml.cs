/*
 * Edits the label's calculation string in LabelTextBox and keeps it in step with slot 0 of the
 * model's CalcValidationModel. On load the text box is linked to the specify button and that
 * model, filled from it, and refreshed whenever the model reports a CalcString change. Enter
 * validates the text in place. The specify button passes the text to SpecifyCalcString and stores
 * the trimmed result when that call succeeds.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WindowsUI.ButtonBar
{
    /// <summary>
    /// Interaction logic for ButtonBarSetupLabelCalc.xaml
    /// </summary>
    public partial class ButtonBarSetupLabelCalc : System.Windows.Controls.UserControl
    {
        public static readonly DependencyProperty HUDControllerProperty =
            DependencyProperty.Register("HUDContext", typeof(IManagedHUDContext), typeof(ButtonBarSetupLabelCalc));

        public IManagedHUDContext HUDContext
        {
            get
            {
                return (IManagedHUDContext)GetValue(HUDControllerProperty);
            }
            set
            {
                SetValue(HUDControllerProperty, value);
            }
        }

        IManagedButtonModel buttonModel;

        public ButtonBarSetupLabelCalc()
        {
            InitializeComponent();
            KeyDown += FMCalcTextBox_EnterPressed;
        }

        private void FMCalcTextBox_EnterPressed(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Only Enter pressed while the text box itself has focus triggers validation; focus
            // and a full selection are then restored so the user can type over the text.
            if (LabelTextBox.IsFocused && e.Key == System.Windows.Input.Key.Enter) 
            {
                if(HUDContext != null)
                {
                    HUDContext.PreventCloseWindow();
                }
                LabelTextBox.ValidateCalcString();
                if (HUDContext != null)
                {
                    HUDContext.AllowCloseWindow();
                }

                LabelTextBox.SelectAll();
                Keyboard.Focus(LabelTextBox);
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            buttonModel = DataContext as IManagedButtonModel;
            if(buttonModel != null)
            {
                LabelTextBox.SetAssociatedButton(0, btnSpecify, buttonModel.CalcValidationModel);
                string calcStr = "";
                buttonModel.CalcValidationModel.GetCalcString(0, ref calcStr);
                LabelTextBox.Text = calcStr;
                // The undo history is cleared after loading so Undo cannot step back past the
                // model's text.
                FMUtils.ClearUndoStack(LabelTextBox);
                buttonModel.PropertyChanged += ButtonModel_PropertyChanged;
            }
        }

        /// <summary>
        /// Refreshes only when CalcString changes, and clears the undo history again so Undo does
        /// not bring back the old text.
        /// </summary>
        private void ButtonModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (string.Equals(e.PropertyName, "CalcString"))
            {
                string calcStr = "";
                buttonModel.CalcValidationModel.GetCalcString(0, ref calcStr);
                LabelTextBox.Text = calcStr;
                FMUtils.ClearUndoStack(LabelTextBox);
            }
        }

        private void SpecifyButton_Click(object sender, RoutedEventArgs e)
        {
            string tmpCalcStr = LabelTextBox.Text;
            // The text box's own validation is paused while SpecifyCalcString runs.
            LabelTextBox.SuppressValidation = true;
            if (HUDContext != null)
            {
                HUDContext.PreventCloseWindow();
            }
            // The text goes in and, on success, comes back by ref; buttonModel is not
            // null-checked, so this relies on Loaded having found a model.
            bool status = buttonModel.CalcValidationModel.SpecifyCalcString(0, ref tmpCalcStr);
            if (HUDContext != null)
            {
                HUDContext.AllowCloseWindow();
            }
            LabelTextBox.SuppressValidation = false;
            
            if (status == true)
            {
                // The returned text is trimmed before it is shown and stored, so "  a + b  " is
                // saved as "a + b".
                string trimmedValue = tmpCalcStr.Trim();
                LabelTextBox.Text = trimmedValue;
                buttonModel.CalcValidationModel.SetCalcString(0, ref trimmedValue);
                LabelTextBox.SelectAll();
            }

            Keyboard.Focus(LabelTextBox);
        }
    }
}
