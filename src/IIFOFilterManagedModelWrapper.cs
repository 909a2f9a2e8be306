namespace WindowsUI
{
	/// <summary>
	/// We have this interface because our model, IFOFilterManagedModel
	/// is in .net and we want to call it from C# so we can use WPF and WinForms files.
	/// This is the dialog we use to edit the calc for which folders a calc references, or
	/// which files (within a folder (aka container)) there are.
	/// </summary>
	public interface IIFOFilterManagedModelWrapper : ICalcValidationWrapper
	{

		/// <summary>
		/// Reads and writes the filter's calc and extension text.
		/// </summary>
		string GetDialogTitle();

		void SetExtensionsList(string toThis);

		string GetFilterItemExts();

		string GetSpecifyCalcItemString();

		/// <summary>
		/// Templates are indexed from zero up to this count.
		/// </summary>
		int GetFilterTemplates_Count();

		string GetFilterTemplates_DisplayString(int whichIdx);

		string GetItemCalc(int whichIdx);

		string GetExtensions(int whichIdx);
	};
}
