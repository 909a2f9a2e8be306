namespace WindowsUI
{
	/// <summary>
	/// Supplies content for the progress dialog.
	/// </summary>
	public interface IProgressManagedModel
	{
		/// <summary>
		/// Text is returned through the ref string.
		/// </summary>
		void GetWindowTitle(ref string strTitle);
		/// <param name="nResult">Above native value passed through as OnWindowClosed(int nResult)</param>
		void OnWindowClosed(int nResult);

		/// <summary>
		/// Represents ProgressMode enum values,  make selection that
		/// configures the progress dialog.
		/// </summary>
		int GetProgressMode();

		/// <param name="minVal">UINT (32-bit unsigned integer)</param>
		/// <param name="maxVal">UINT (32-bit unsigned integer)</param>
		void GetProgressRange(ref int minVal, ref int maxVal);

		/// <returns>UINT (32-bit unsigned integer)</returns>
		int GetCurrentProgress();

		/// <summary>
		/// Text shown beside the progress bar.
		/// </summary>
		void GetProgressDescription(ref string strDescription);

		/// <param name="btnID">UINT (32-bit unsigned integer)</param>
		void GetButtonText(int btnID, ref string strText);
	}
}
