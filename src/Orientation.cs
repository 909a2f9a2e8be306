/*
 * Two values: kHorizontal is 0 and kVertical is 1 by default numbering.
 */
namespace WindowsUI
{
public enum Orientation { kHorizontal, kVertical };
}
