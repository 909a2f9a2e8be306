/*
 * Four delimiter choices with explicit values from 0 to 3.
 */
namespace WindowsUI.DataImport
{
    public enum PredefinedDelimiters
	{
	kTab = 0,
	kComma = 1,
	kSemicolon = 2,
	kSpace = 3
	}
}
