/*
 * Exchanges a delimiter as an int predefined choice plus a string, whereas the mapping model uses
 * a bool.
 */
namespace WindowsUI.DataImport
{
    public interface ISpecDelimiterManagedModel
	{
	void GetDelimiter (out int predefined, out string delimiter);
	void SetDelimiter (int predefined, string delimiter);
	}
}
