namespace WindowsUI.FieldPicker
{
/// <summary>
/// Implicit values: None 0, Top 1, Left 2, Within 3.
/// </summary>
public enum LabelPlacement  { None,Top,Left,Within }

}
