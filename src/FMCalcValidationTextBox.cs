using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace WindowsUI
{
    /// <summary>
    /// A text box that holds the calculation of one calc slot of a host model. SetAssociatedButton
    /// ties it to its slot, its Specify... button and the model; the dialogs then validate it through
    /// ValidateCalcString or FMUtils.CheckAndValidateCalcTextBoxes and write GetCalcString back with
    /// SetCalcString.
    /// </summary>
    public class FMCalcValidationTextBox : TextBox
    {
        /// <summary>
        /// The longest calculation the box accepts, the same limit as the calculation dialog.
        /// </summary>
        public const int TextLimit = 30000;

        private int mCalcPos = -1;
        private Button mAssociatedButton;
        private ICalcValidationWrapper mModel;
        private bool mSuppressValidation;
        private string mAcceptedText = "";

        /// <summary>
        /// Set when the user changes the text (it changes while the box has the focus) and cleared
        /// when it passes validation, so a focus change checks only the boxes that were edited.
        /// Text put in by the dialog, from the model or the Specify dialog, does not set it.
        /// </summary>
        internal bool NeedsValidation { get; set; }

        /// <summary>
        /// While true, the box reports itself valid without asking the model, e.g. while the
        /// Specify dialog edits the formula.
        /// </summary>
        public bool SuppressValidation
        {
            set { mSuppressValidation = value; }
            get { return mSuppressValidation; }
        }

        internal Button AssociatedButton { get { return mAssociatedButton; } }

        /// <summary>
        /// Ties the box to its calc slot, its Specify... button and the model that validates it.
        /// A focus move onto that button does not validate the box, so a bad formula can still be
        /// fixed in the calculation dialog.
        /// </summary>
        public void SetAssociatedButton(int calcPos, Button button, ICalcValidationWrapper model)
        {
            mCalcPos = calcPos;
            mAssociatedButton = button;
            mModel = model;
        }

        /// <summary>
        /// The calculation the box holds; subclasses leave out what is only shown.
        /// </summary>
        public virtual string GetCalcString()
        {
            return Text;
        }

        public bool ValidateCalcString()
        {
            return ValidateCalcString(mModel);
        }

        /// <summary>
        /// Asks the model whether the calculation is valid. On failure the reported error range
        /// (start to end) is selected and the box takes the keyboard focus.
        /// </summary>
        public bool ValidateCalcString(ICalcValidationWrapper model)
        {
            if (mSuppressValidation || model == null || mCalcPos < 0)
                return true;

            string calcString = GetCalcString();
            int errStart = 0;
            int errEnd = 0;
            Func<bool> validate = () => model.ValidateCalcString(mCalcPos, ref calcString, ref errStart, ref errEnd);
            FMWindow window = System.Windows.Window.GetWindow(this) as FMWindow;
            bool valid = window != null ? window.ValidateCalc(validate) : validate();
            if (valid)
            {
                NeedsValidation = false;
            }
            else
            {
                int start = Math.Max(0, Math.Min(errStart, Text.Length));
                int end = Math.Max(start, Math.Min(errEnd, Text.Length));
                Select(start, end - start);
                Keyboard.Focus(this);
            }
            return valid;
        }

        /// <summary>
        /// Text past TextLimit is reported to the model and rolled back to the last accepted text.
        /// </summary>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            if (Text.Length > TextLimit)
            {
                if (mModel != null)
                    mModel.HandleTextLengthError((int)DBError.kErr_TextLength, TextLimit);
                Text = mAcceptedText;
                CaretIndex = Text.Length;
                return;
            }
            mAcceptedText = Text;
            if (IsKeyboardFocusWithin)
                NeedsValidation = true;
            base.OnTextChanged(e);
        }
    }
}
