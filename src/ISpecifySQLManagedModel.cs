/*
 * Reads and writes a query as an int type plus DSN and SQL text. SpecifyDSN and SpecifyCalc each
 * return bool and give back text through an out string.
 */
namespace WindowsUI
{
    public interface ISpecifySQLManagedModel
    {
    bool IsRuntimeMode();
    bool GetSQLQuery(out int queryType, out string dsnText, out string sqlText);
    bool SetSQLQuery(int queryType, string dsnText, string sqlText);
    bool SpecifyDSN(out string dsnText);
    bool SpecifyCalc(out string calcText);
    }
}
