using System.Windows.Controls;
using System.Windows.Input;

namespace WindowsUI
{
    /// <summary>
    /// A calc text box for a secret. SetPasswordMask shows the host's mask in place of a literal
    /// (a quoted text constant) while GetCalcString keeps the real calculation; a formula stays
    /// readable. Any edit replaces the masked literal with what is typed.
    /// </summary>
    public class FMCalcPasswordTextBox : FMCalcValidationTextBox
    {
        private string mMaskedCalc;
        private bool mSettingMask;

        public void SetPasswordMask(string mask)
        {
            string calc = GetCalcString();
            bool isLiteral = calc.Length >= 2 && calc[0] == '"' && calc[calc.Length - 1] == '"';
            if (!isLiteral || string.IsNullOrEmpty(mask))
                return;
            mSettingMask = true;
            Text = mask;
            mSettingMask = false;
            mMaskedCalc = calc;
        }

        public override string GetCalcString()
        {
            return mMaskedCalc ?? Text;
        }

        /// <summary>
        /// The mask is selected on entry, so typing replaces it as a whole.
        /// </summary>
        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            if (mMaskedCalc != null)
                SelectAll();
        }

        /// <summary>
        /// A click that focuses the box keeps the mask selected rather than placing the caret.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            if (mMaskedCalc != null && !IsKeyboardFocusWithin)
            {
                Focus();
                e.Handled = true;
            }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            if (!mSettingMask)
                mMaskedCalc = null;
            base.OnTextChanged(e);
        }
    }
}
