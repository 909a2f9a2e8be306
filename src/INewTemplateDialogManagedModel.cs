/*
 * Supplies the default file name for a new-template dialog.
 */
namespace WindowsUI
{
    public interface INewTemplateDialogManagedModel
    {
        string GetDefaultFileName();
    }

}
