namespace WindowsUI
{
	/// <summary>
	/// Interface for a new window dialog model wrapper.
	/// The concrete implementation of this interface is the class
	/// CRTNewWindowDlgWPFPanelModel under CrossPlatforms\RTC\DialogsShared.
	/// The class is exposed to CLR through the NewWindowDlgWPFPanelModel
	/// class under WindowsIG.
	/// </summary>
	public interface INewWindowDlgWPFModelWrapper : ICalcValidationWrapper
	{
		/// <summary>
		/// Returns the style of the currently selected window.
		/// </summary>
		int GetWndStyle();

		/// <summary>
		/// Sets the window style.
		/// </summary>
		void SetWndStyle(int style);

		/// <summary>
		/// Returns the currently selected layout.
		/// </summary>
		int GetLayoutSelection();

		/// <summary>
		/// Sets the selectd layout.  True is returned if the layout on the
		/// model is set correctly and false otherwise.
		/// </summary>
		bool SetLayoutSelection(int index);

		/// <summary>
		/// Returns information about the currently selected layout.
		/// </summary>
		void GetSelectedLayoutInfo(ref string textString, ref int width, ref int height);

		/// <summary>
		/// Returns the description string for the label above the description window.
		/// </summary>
		void GetDescriptionString(int windowStyle, ref string description);

		/// <summary>
		/// Returns true if the window options should be expanded or false otherise.
		/// </summary>
		bool ShouldExpandWindowOptions();

		/// <summary>
		/// Saves the expanded window options to the preferences.
		/// </summary>
		void SaveWindowOptionsExpandedState(bool expandedState);
	};
}
