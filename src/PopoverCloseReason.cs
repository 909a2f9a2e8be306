/*
 * Two int close codes: IDOK is 1 and IDCANCEL is 2.
 */
namespace WindowsUI
{
public static class PopoverCloseReason
{
  public const int IDOK = 					1;
  public const int IDCANCEL = 				2;
}
}
