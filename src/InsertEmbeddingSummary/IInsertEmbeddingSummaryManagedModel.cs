/*
 * Has the same shape as IImportSummaryManagedModel without the log and help calls: an int id,
 * texts, labels, and a bool result with a status and three ints.
 */
namespace WindowsUI.InsertEmbeddingSummary
{
    public interface IInsertEmbeddingSummaryManagedModel
	{
	int GetDlgID();
	string GetSummaryHeader();
	string GetSummaryDescription();
	void GetLabels(out string[] labels);
	bool GetInsertEmbeddingResults(out string status, out int result1, out int result2, out int result3);
	}
}
