/*
 * Three import actions with explicit values from 0 to 2, used by DataImportPopoverDelegate.
 */
namespace WindowsUI.DataImport
{
    public enum TImportAction
	{
	IOpAdd = 0,
	IOpUpdate = 1,
	IOpUpdateMatching = 2
	}
}
