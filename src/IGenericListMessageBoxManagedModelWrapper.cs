namespace WindowsUI
{
	/// <summary>
	/// We have this interface because our model,  GenericListMessageBoxManagedModel,
	/// is in .net and we want to call it from C# so we can use WPF and WinForms files.
	/// 
	/// This interface is used to get the data to display in a generic message box
	/// with a list and that may allow selections in the list. 
	/// </summary>
	public interface IGenericListMessageBoxManagedModelWrapper
	{
			/// <summary>
			/// Text members supply the dialog content; selection members record what the user
			/// picked.
			/// </summary>
			string GetDialogTitle();

			string GetDialogPreamble();

			/// <summary>
			/// Tells the view which selection mode to offer.
			/// </summary>
			FMEnums.GLMBM_ItemsSelectionsSupported GetSelectionsSupported();

			int GetNumberOfItems();

			string GetItem(int whichIdx);

			bool RowIsValid(int whichIdx);

			void SetSelectedItems_All();

			void SetSelectedItems_None();

			/// <summary>
			/// Adds one row to the selection; reset it first with SetSelectedItems_None.
			/// </summary>
			void AppendSelectedItem(int whichIdx);

			/// <summary>
			/// Through the ref bool, also reports whether the button stays enabled regardless of
			/// selection.
			/// </summary>
			string GetOKButton(ref bool isAlwaysEnabled);

			string GetAlternateButton(ref bool isAlwaysEnabled);

			/// <summary>
			/// Only read GetAlternateButton when this returns true.
			/// </summary>
			bool GetAlternateSupported();
	};

}
