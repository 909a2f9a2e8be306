/*
 * Lists tables and fields with their selected indexes through out parameters, where the field list
 * also takes query text. It sets a value by name and repetition and validates repetition text.
 */
namespace WindowsUI
{
    public interface ISpecifyTargetManagedModel
    {
    bool SpecifyCalculation(ref string repString);
    void GetListOfTables(out string[] tablesList, out int selectedTableIndex);
    void GetListOfFields(out string [] fieldsList, string queryText, out int selectedFieldIndex);
    bool SetValue(string name, string repetition, bool isField);
    string GetVariableName();
    string GetRepetition();
    string GetTitleString();
    /// <summary>
    /// May rewrite the repetition through ref, and hands back a new selection start and length.
    /// </summary>
    bool ValidateRepetition(ref string repetition, out int newSelStart, out int newSelLength);
    bool UpdateSelectedTable(int selIndex);
    bool ShouldDisableCalcRepetitions();
    }
}
