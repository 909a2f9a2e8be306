/*
 * Four mapping states with explicit values from 0 through 3.
 */
namespace WindowsUI.DataImport
{
    public enum MappingOption
	{
	IMPORT = 0,
	NO_IMPORT = 1,
	MATCH = 2,
	UNIMPORTABLE = 3
	}
}
