/*
 * Exposes a theme list by count and int index, marks themes for import by index, and returns a
 * file name string.
 */
namespace WindowsUI
{
    public interface IThemePickerUIWPFModelWrapper
    {
    int GetThemeListSize();
    string GetName(int i);
    void SelectThemeForImport(int index, bool importVal);
    string GetThemeFileNameString();
    }
}
