using System.Windows;
using System.Windows.Input;

namespace WindowsUI
{
    public static partial class FMUtils
    {
        /// <summary>
        /// Validates the enabled calc text boxes under root with model and returns the first that
        /// fails (its error is then selected and it has the focus), or null when all pass. With
        /// validateAll false, as on a click or Tab, only the boxes edited since they last passed and
        /// that the focus has left are checked, and a box whose own Specify... button took the
        /// focus is skipped. With validateAll true, as before saving, every box is checked.
        /// </summary>
        public static FMCalcValidationTextBox CheckAndValidateCalcTextBoxes(DependencyObject root, ICalcValidationWrapper model, bool validateAll)
        {
            foreach (FMCalcValidationTextBox box in FindVisualChildren<FMCalcValidationTextBox>(root))
            {
                if (!box.IsEnabled)
                    continue;
                if (!validateAll && (!box.NeedsValidation || box.IsKeyboardFocusWithin
                    || (box.AssociatedButton != null && box.AssociatedButton == Keyboard.FocusedElement)))
                    continue;
                if (!box.ValidateCalcString(model))
                    return box;
            }
            return null;
        }
    }
}
