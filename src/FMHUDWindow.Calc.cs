using System.Windows;
using System.Windows.Input;

namespace WindowsUI
{
    /// <summary>
    /// The deferred calc edit: a calc box that takes the focus is validated only once the focus
    /// moves to another element of the window, or when ValidateDeferredCalcEdit is called.
    /// </summary>
    public partial class FMHUDWindow
    {
        protected FMCalcValidationTextBox mDeferredCalcEdit;

        private bool mValidatingDeferredCalcEdit;

        static FMHUDWindow()
        {
            // Also for focus events a child marked handled, so no focus change is missed.
            EventManager.RegisterClassHandler(typeof(FMHUDWindow), Keyboard.GotKeyboardFocusEvent,
                new KeyboardFocusChangedEventHandler((sender, e) => ((FMHUDWindow)sender).OnGotKeyboardFocus(sender, e)), true);
        }

        /// <summary>
        /// Focus moved within the window: the calc box that had it is validated if it was edited,
        /// and the calc box that now has it becomes the deferred one. Focus that stays on the box,
        /// or goes to its own Specify... button, keeps it deferred.
        /// </summary>
        protected virtual void OnGotKeyboardFocus(object sender, RoutedEventArgs e)
        {
            IInputElement focused = Keyboard.FocusedElement;
            if (mValidatingDeferredCalcEdit || focused == mDeferredCalcEdit)
                return;

            if (mDeferredCalcEdit != null)
            {
                if (mDeferredCalcEdit.AssociatedButton != null && mDeferredCalcEdit.AssociatedButton == focused)
                    return;
                if (mDeferredCalcEdit.NeedsValidation)
                    ValidateDeferredCalcEdit();
            }

            // Read after validation, which puts the focus back on a calc box that failed.
            mDeferredCalcEdit = Keyboard.FocusedElement as FMCalcValidationTextBox;
        }

        /// <summary>
        /// Validates the deferred calc box, if any, and clears it. The box validates through the
        /// window, so OnCalcWillValidate and OnCalcDidValidate run around the check.
        /// </summary>
        protected void ValidateDeferredCalcEdit()
        {
            FMCalcValidationTextBox calcEdit = mDeferredCalcEdit;
            mDeferredCalcEdit = null;
            if (calcEdit == null)
                return;

            mValidatingDeferredCalcEdit = true;
            calcEdit.ValidateCalcString();
            mValidatingDeferredCalcEdit = false;
        }
    }
}
