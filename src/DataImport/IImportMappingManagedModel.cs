/*
 * Declares the model behind an import mapping dialog. Source data is read by record index into a
 * string array. Source and target tables are listed through out arrays, and the target list also
 * carries an enabled array. All mappings come back at once as four arrays: source field, state,
 * target field and option. Options, auto-enter and keep-original settings are set per target row
 * or for all rows at once, and WindowWillClose takes an int close code and returns bool.
 */
namespace WindowsUI.DataImport
{
    public interface IImportMappingManagedModel
	{
	string GetSourceRecordDesc(int index, int total);
	int GetFieldNamesRow();
	void SetFieldNamesRow(int row);

	int GetCountOfSourceFields();
	int CountOfTotalRecords();
	bool GetSourceData(int recordIndex, out string[] arrRecordInStrings);

	void GetRecordTypePopupState(out bool hidden, out bool enabled);
	bool IsDataSourceSpecified();
	string GetDataSourceName();
	string GetDataSourceIconName();

	int GetListOfSourceTables(out string[] sourceTalbes);
	void SourceTableSelected(int index);

	bool IsSourceSameFileAsTarget();
	/// <summary>
	/// The returned int comes back with two arrays: table names and a matching bool enabled array.
	/// </summary>
	int GetListOfTargetTables(out string[] tablesList, out bool[] enabledList);
	int TargetTableSelected(int index);

	bool IsValidTableName(string tableName, bool suppressWarning);
	void SetTargetTableName(string tableName);
	bool IsImportAsNewTable();

	bool AllowToChangeImportAction();
	void SetImportAction(int action, bool addRemaining);
	/// <summary>
	/// Mirrors SetImportAction: the action comes back as an int, addRemaining and a states array
	/// come back through out parameters.
	/// </summary>
	int GetImportAction(out bool addRemaining, out bool[] states);
	
	void GetFieldSortingSettings(out bool visible, out bool enabled, out int selectedIndex, out bool[] itemStates);
	void SetTargetFieldsSorting(int sorting);
	/// <summary>
	/// Mapping states are ints here, while DataImportPopoverDelegate works in MappingOption values.
	/// </summary>
	void GetAllMappings (out string[] sourceFields, out int[] mappingStates, out string[] targetFields, out int[] options);
	void SetMapping(int row, string strSrcField, int state, string strTgtField);
	void MoveTargetField(int fromRow, int toRow);
	bool AllowToChangeTargetField();

	bool AllowToChangeMappingState();
	void GetAvailableMappingStates(int row, out int[] states);
	/// <summary>
	/// The four state colors come back as uint values, whereas the popover delegate returns a Color
	/// per MappingOption.
	/// </summary>
	void GetMappingStateColor(out uint import, out uint noImport, out uint matched, out uint invalid);

	bool ShouldHideLeftOptionsPanel();
	void GetCharacterSetSettings(out bool enableControl, out int selectedIndex, out bool[] itemStates);
	void SetSelectedCharacterSet(int selectedIndex);

	/// <summary>
	/// The delimiter is described here by a bool predefined flag plus a string.
	/// </summary>
	bool GetDelimiter(out bool predefined, out string delimiter);
	void SetDelimiter(bool isPredefined, string delimiter);

	/// <summary>
	/// isChecked is an int, not a bool, so it can carry more than two values, while SetImportOption
	/// takes a bool.
	/// </summary>
	void GetImportOption(int optBit, out bool isApplicable, out int isChecked);
	void SetImportOption(int optBit, bool value);

	bool GetAutoEnterForTargetField(int fieldRow);
	void SetAutoEnterForTargetField(int fieldRow, bool performAutoEnter);
	/// <summary>
	/// The "ForAll" setters apply one value across every target row instead of taking a row index.
	/// </summary>
	void SetAutoEnterForAllTargetFields(bool performAutoEnter);
	bool GetKeepOriginalDataForTargetField(int fieldRow);
	void SetKeepOriginalDataForTargetField(int fieldRow, bool keepOriginalData);
	void SetKeepOriginalDataForAllTargetFields(bool keepOriginalData);

	void HandleError(int errorCode);
	bool ShouldEnableOkayButton();
	bool WindowWillClose(int code);

	bool IsEditingMode();
	bool IsImportData();
	bool AllowToManageDatabase();
	bool ManageDatabase();
	}
}
