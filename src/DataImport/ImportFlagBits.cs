/*
 * Each member is a distinct single bit from 1 to 32, so members combine with |; for example,
 * kSplitRepetitions | kMatchFieldNames is 5.
 */
namespace WindowsUI.DataImport
{
    public enum ImportFlagBits
	{
	kSplitRepetitions = (1<<0),
	kDoAutoEntry = (1<<1),
	kMatchFieldNames = (1<<2),
	kAddRemainingRows = (1<<3),
	kCopyContainersAsIs = (1<<4),
	kKeepOriginalData = (1<<5)
	}
}
