/*
 * kEmpty is 0 and the rest are single bits from 1 to 32, so flags combine with |.
 * kKeepOriginalData equals the ImportFlagBits member of the same name, 32.
 */
namespace WindowsUI.DataImport
{
    public enum TargetFieldFlags
	{
	kEmpty = 0,
	kIsAutoEnterField = (1<<0),
	kPerformAutoEnter = (1<<1),
	kUnimportable = (1<<2),
	kUnmatchable = (1<<3),
	kIsTextField = (1<<4),
	kKeepOriginalData = (1<<5)
	}
}
