namespace WindowsUI
{
	/// <summary>
	/// Interface for calc validation wrapper.
	///  
	/// This wrapper combines the KFValidationOptionsController class
	/// with a view into a dialog (KFValidationSummary) that can be seen in the
	/// validation options dialog as well as the define calculation dialog.
	/// </summary>
	public interface ICalcValidationWrapper
    {
		/// <summary>
		/// Reports a text length error to the user; maxLength is the limit that was exceeded.
		/// </summary>
		void HandleTextLengthError(int errCode, int maxLength);
        /// <summary>
        /// Checks if the field can have a specified calculation string
        /// </summary>
        bool SpecifyCalcString(int calcPos, ref string calcString);
        /// <summary>
        /// calcPos selects which calc slot to use; the calc strings are passed by ref, so the model
        /// can read and rewrite them.
        /// </summary>
        void GetCalcString(int calcPos, ref string calcString);
        bool SetCalcString(int calcPos, ref string calcString);
        /// <summary>
        /// On failure, the error selection range is written back through the two ref ints so the
        /// view can highlight the offending text.
        /// </summary>
        bool ValidateCalcString(int calcPos, ref string calcString, ref int errSelectionStart, ref int errSelectionEnd);

	};

}
