/*
 * A name getter, plus a setter that returns bool.
 */
namespace WindowsUI
{
    public interface IThemeStyleNameDialogWPFModelWrapper
    {
    string GetName();
    bool SetName(string name);
    }
}
