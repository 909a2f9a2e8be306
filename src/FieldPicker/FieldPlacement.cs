/*
 * Two placements; by default numbering, Vertical is 0 and Horizontal is 1.
 */
namespace WindowsUI.FieldPicker
{
public enum FieldPlacement { Vertical, Horizontal }
}
