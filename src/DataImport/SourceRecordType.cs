/*
 * Three record types with explicit values from 0 to 2.
 */
namespace WindowsUI.DataImport
{
    public enum SourceRecordType
	{
	kTypeFieldName = 0,
	kTypeData = 1,
	kTypeExcluded = 2
	}
}
