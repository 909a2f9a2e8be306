namespace WindowsUI
{
	/// <summary>
	/// We have this interface because our model,  InsertFileOptionsManagedModel,
	/// is in .net and we want to call it from C# so we can use WPF and WinForms files.
	/// The model is used by both Browse and Allow User to Insert From than File type array,
	/// so we have a member to tell the GUI which is needed.
	/// This interface is used for opening and inserting (or referencing) files.
	/// </summary>
	public interface IInsertFileOptionsManagedModelWrapper : ICalcValidationWrapper
	{

		/// <summary>
		/// Index arguments refer to positions below GetNumberOfFilters.
		/// </summary>
		int	GetNumberOfFilters();

		string GetFilterName(int whichIdx);

		string GetFilterExts(int whichIdx);

		/// <summary>
		/// Returns the new filter's index.
		/// </summary>
		int DoNewFilter();

		bool DoEditFilter();

		bool DoDeleteFilter();

		int FileFilterSelectedIdx();

		void SetFileFilterSelectedIdx(int whichIdx);

		/// <summary>
		/// Used to decide whether editing or deleting the selected filter makes sense.
		/// </summary>
		bool SelectedFilterIsDefault();

		bool AppendDefaultFilter();

		void RemoveDefaultFilter();

		/// <summary>
		/// Index of the storage choice, matching the user choice, reference and insert strings.
		/// </summary>
		int GetStorageOptionIdx();

		/// <summary>
		/// The setters return false when an index is rejected.
		/// </summary>
		bool SetStorageOptionIdx(int whichIdx);

		string GetStorage_UserChoice();

		string GetStorage_Reference();

		string GetStorage_Insert();

		string GetDefaultAllFiles();

		string GetDefaultInsertFileTitle();

		int GetDisplayIdx();

		bool SetDisplayIdx(int whichIdx);

		int GetCompressionIdx();

		bool SetCompressionIdx(int whichIdx);
	};
}
