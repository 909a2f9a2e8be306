/*
 * Lists worksheets and named ranges through out string arrays with int returns. The selection is
 * set or read as a type plus an index within that category.
 */
namespace WindowsUI.DataImport
{
    public interface ISpecExcelDataManagedModel
	{
	string GetDialogPreamble();
	int GetListOfWorksheets (out string[] arrName);
	int GetListOfNamedRanges (out string[] arrName);
	void SetSelectedIndex(int type, int idxInCategory, string name);
	void GetSelectedItem (out int type, out int idxInCategory);
	}
}
