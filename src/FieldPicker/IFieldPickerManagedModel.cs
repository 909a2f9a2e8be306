/*
 * Declares an internal delegate that yields a Point for an input element, and the model behind a
 * field picker. Tables and fields come back through out arrays. Placement, label placement,
 * control style and sort order travel as ints. Selected fields are added, removed, tested, counted
 * and cleared by name. Drag support pairs GenerateDragDropXML with GetSizeHeader and reports the
 * drag image size as two floats.
 */
using System.Windows;

namespace WindowsUI.FieldPicker
{
    /// <summary>
    /// Being internal, this delegate is usable only inside its own assembly.
    /// </summary>
    internal delegate Point GetPositionDelegate(IInputElement element);

    public interface IFieldPickerManagedModel
    {
    int LaunchManageDB();

    /// <summary>
    /// Table names come back together with a bool enabled array.
    /// </summary>
    void GetListOfTables(out string[] tablesList, out bool[] enabledList);
    /// <summary>
    /// Field names and field types come back as two arrays from one call.
    /// </summary>
    void GetListOfFields(out string[] fieldNames, out string[] fieldTypes);
    void GetListOfFieldTypes(out string[] fieldTypes);
    void GetListOfFieldTypeImageNames(out string[] fieldTypes, out string[] fieldTypeImageNames);

    bool IsCurrentLayoutTable();
    int GetSelectedTableIndex();
    void UpdateSelectedTable(int selectedIndex);

        // the field editing and viewing style
    int GetFieldPlacement();
    void SetFieldPlacement(int fieldPlacement);
    int GetLabelPlacement();
    void SetLabelPlacement(int labelPlacement);
    int GetControlStyle();
    void SetControlStyle(int style);

    ControlStyle[] GetControlStyleMenuItemList ();

        // the expanded state of the FP drawer
    void SetExpandedState(bool newState);
    bool IsExpanded();
        // the field selection menu
    void SetSortOrder(int newOrder);
    int GetSortOrder();
    /// <summary>
    /// SortOrderChanged is a separate bool query next to the int get and set pair.
    /// </summary>
    bool SortOrderChanged();
        // context menu commands
    bool CreateField(out string fieldName, out string fieldType);
    /// <summary>
    /// newName is passed by ref, so the implementation can replace the name the caller ends up
    /// with.
    /// </summary>
    bool ChangeFieldName(string name, ref string newName);
    bool ChangeFieldType(string name, int newFieldType);
    void LaunchFieldOptions (string name, bool isAiAction);
    bool CommitField(bool abort);
    void DeleteField();

    bool HasAccess();
    bool CanCreateOrEditField();
    bool CanEditLayout();

    /// <summary>
    /// Reorder moves an item from one int position to another and returns bool.
    /// </summary>
    bool Reorder(int src, int dest);
    float DragImageWidth();
    float DragImageHeight();
    /// <summary>
    /// Fills both the dragged field names and the XML text in one call.
    /// </summary>
    void GenerateDragDropXML(out string[] fieldNames, out string xmlBuffer);
    byte[] GetSizeHeader(int size);

    void AddFieldSelected(string fieldName);
    void RemoveFieldSelected(string fieldName);
    bool KeyInSelected(string fieldName);
    int FieldsSelectedCount();
    void ClearFieldsSelected();
    void ShowContextualHelp();
    void FieldPickerTabSelected();
    }
}
