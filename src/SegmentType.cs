/*
 * Four segment kinds numbered 0 to 3 in declared order.
 */
namespace WindowsUI
{
public enum SegmentType { kButton, kPopoverButton, kLabel, kQuickFind };
}
