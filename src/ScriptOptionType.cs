/*
 * Four options numbered 0 to 3 in declared order.
 */
namespace WindowsUI
{
public enum ScriptOptionType { kHalt, kExit, kResume, kPause };
}
