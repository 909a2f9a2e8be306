/*
 * Three alignments numbered 0 to 2 in declared order.
 */
namespace WindowsUI
{
public enum SegmentAlignment { kAlignLeft, kAlignCentered, kAlignRight };
}
