/*
 * Edits a single calculation string, kept at index 0 of the popover model's validation model,
 * through a text box, and writes it back to the model only after validation or a successful
 * specify step. The model is read from DataContext when the control loads, so the click handlers
 * and ValidateAndSave depend on Loaded having run first. Around each step that validates or runs
 * further model work, the HUD context is asked to keep the window open and is released afterwards.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

namespace WindowsUI.ButtonBar {
    public partial class ButtonBarSetupPopover : UserControl, IComponentConnector {
        public static readonly DependencyProperty HUDControllerProperty = DependencyProperty.Register(
            "HUDContext", typeof (IManagedHUDContext), typeof (ButtonBarSetupPopover));

        private IManagedPopoverModel popoverModel;

        public IManagedHUDContext HUDContext {
            get { return GetValue(HUDControllerProperty) as IManagedHUDContext; }
            set { SetValue(HUDControllerProperty, value); }
        }

        public ButtonBarSetupPopover() {
            InitializeComponent();

            // Hooked on the whole control, so Return is caught here while the text box has focus.
            KeyDown += FMCalcTextBox_EnterPressed;
        }

        private void FMCalcTextBox_EnterPressed(object sender, KeyEventArgs e) {
            // Return validates the text while the window is held open, then reselects it and gives
            // focus back to the text box.
            if (tbTitleBarCalc.IsFocused && e.Key == Key.Return) {
                if (HUDContext != null)
                HUDContext.PreventCloseWindow();

                tbTitleBarCalc.ValidateCalcString();

                if (HUDContext != null)
                HUDContext.AllowCloseWindow();

                tbTitleBarCalc.SelectAll();
                Keyboard.Focus(tbTitleBarCalc);
            }
        }

        /// <summary>
        /// A null result from CheckAndValidateCalcTextBoxes counts as valid, and only then is the
        /// text written to the model, so invalid input is not stored by this method.
        /// </summary>
        public bool ValidateAndSave() {
            var isValid = FMUtils.CheckAndValidateCalcTextBoxes(this, popoverModel.CalcValidationModel, true) == null;

            if (isValid) {
                var calc = tbTitleBarCalc.Text;
                popoverModel.CalcValidationModel.SetCalcString(0, ref calc);
            }

            return isValid;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
            popoverModel = DataContext as IManagedPopoverModel;

            if (popoverModel != null) {
                tbTitleBarCalc.SetAssociatedButton(0, btnSpecify, popoverModel.CalcValidationModel);

                var calc = "";
                popoverModel.CalcValidationModel.GetCalcString(0, ref calc);
                tbTitleBarCalc.Text = calc;

                FMUtils.ClearUndoStack(tbTitleBarCalc);

                popoverModel.PropertyChanged += PopoverModel_PropertyChanged;
            }
        }

        private void PopoverModel_PropertyChanged(
            object sender,
            System.ComponentModel.PropertyChangedEventArgs e) {
            // Only a CalcString change reloads the box from the model; other property names are
            // ignored.
            if (string.Equals(e.PropertyName, "CalcString")) {
                var calc = "";
                popoverModel.CalcValidationModel.GetCalcString(0, ref calc);
                tbTitleBarCalc.Text = calc;

                FMUtils.ClearUndoStack(tbTitleBarCalc);
            }
        }

        private void SpecifyButton_Click(object sender, RoutedEventArgs e) {
            var calcText = tbTitleBarCalc.Text;

            if (HUDContext != null)
            HUDContext.PreventCloseWindow();

            // The text box's SuppressValidation flag is held on only for the duration of the
            // SpecifyCalcString call.
            tbTitleBarCalc.SuppressValidation = true;
            var result =
                popoverModel.CalcValidationModel.SpecifyCalcString(0,
                    ref calcText);
            tbTitleBarCalc.SuppressValidation = false;

            if (HUDContext != null)
            HUDContext.AllowCloseWindow();

            // On success the returned text is trimmed before it is shown and stored, so leading
            // and trailing spaces do not reach the model from this path; on failure the box keeps
            // its text and only regains focus.
            if (result) {
                var trimmed = calcText.Trim();

                tbTitleBarCalc.Text = trimmed;
                popoverModel.CalcValidationModel.SetCalcString(0, ref trimmed);

                tbTitleBarCalc.SelectAll();
            }
            Keyboard.Focus(tbTitleBarCalc);
        }

        private void SetScriptTriggerButton_Click(object sender, RoutedEventArgs e) {
            if (HUDContext != null)
            HUDContext.PreventCloseWindow();

            popoverModel.SetScriptTriggers();

            if (HUDContext != null)
            HUDContext.AllowCloseWindow();
        }
    }
}
