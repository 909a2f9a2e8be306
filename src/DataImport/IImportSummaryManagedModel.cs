/*
 * Declares summary queries: an int dialog id, header and description strings, labels as an out
 * array, and a bool result with a status string and three int counts. There are also two calls
 * that open the log or return a help id.
 */
namespace WindowsUI.DataImport
{
    public interface IImportSummaryManagedModel
	{
	int GetDlgID();
	string GetSummaryHeader();
	string GetSummaryDescription();
	void GetLabels(out string[] labels);
	bool GetImportResults(out string status, out int numOfResult1, out int numOfResult2, out int numOfResult3);
	void OpenLogFile();
	int GetContextualHelpID();
	}
}
