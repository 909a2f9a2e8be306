/*
 * Column indices run from 0 to 3, and kInvalidColumn sits at -1, below that range.
 */
namespace WindowsUI.DataImport
{
    public enum MappingColumns
	{
	kInvalidColumn = -1,
	kSrcDataColumn = 0,
	kSrcFieldColumn = 1,
	kMappingColumn = 2,
	kTargetColumn = 3
	}
}
