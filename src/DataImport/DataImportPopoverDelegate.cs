/*
 * Declares the callbacks a popover uses to read and change import settings per mapping row. It
 * works in TImportAction and MappingOption values and returns colors as
 * System.Windows.Media.Color. Row calls take an int row index. Target fields come back as an
 * ObservableCollection, and the auto-enter and text field lists come back as lists of
 * ImportMappingDialog.FieldMapping.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace WindowsUI.DataImport
{
    public interface DataImportPopoverDelegate
	{
	/// <summary>
	/// Returns the action, the add-remaining flag and a bool array of states in one call, so the
	/// popover reads all three together.
	/// </summary>
	void GetImportActionInfo(out TImportAction action, out bool addRemaining, out bool[] states);
	void SetImportAction(TImportAction action, bool addRemaining);
	void GetAvailableMappingStates(int row, out MappingOption[] states);
	void SetMappingState(int row, MappingOption state);
	Color GetStateColor(MappingOption state);
	void GetContextInfo (int row, out TImportAction currentAction, out MappingOption state);
	void GetTargetFields (int row, out System.Collections.ObjectModel.ObservableCollection<object> fields);
	void SetTargetFieldForRow(int row, FieldRepresentation selectedField);
	/// <summary>
	/// Takes only the row, so the model decides whether any correction applies.
	/// </summary>
	void CorrectMappingStateIfNeeded(int row);
	bool AllowToManageDatabase();
	bool ManageDatabase();
	void GetAutoEnterFields (out List<ImportMappingDialog.FieldMapping> fields);
	void SetAutoEnter(string field, bool doAutoEnter);
	void GetTextFields (out List<ImportMappingDialog.FieldMapping> fields);
	void SetKeepOriginalData(string field, bool keepOriginalData);
	void OnPopoverDismissed();
	}
}
