/*
 * Gets and sets a new table name, with a bool result on set. It exposes an indexed item list with
 * a count and a selected index.
 */
namespace WindowsUI
{
    public interface ISpecifyTableForTemplateManagedModel
    {
    string GetDialogPreamble();
    string GetNewTableName();
    bool SetNewTableName(string name);
    int GetNumberOfItems();
    string GetItem(int whichIdx);
    void SetSelectedIndex(int index);
    }
}
