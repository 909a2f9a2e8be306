/*
 * Declares read-only query contracts for scripting completion results: fields, calculation
 * functions and script steps, each exposed through getter methods.
 */
using System;

namespace WindowsUI.Scripting
{
	public interface IFieldResult {
		String GetName();
		FieldType GetFieldType();
		DBDataType GetDataType();
		String GetTooltip();
		bool IsExternal();
	}

	public interface ICalcCompletionResult {
		String GetName();
		String GetDescription();
		String GetPrototype();
		CalcCompletionType GetIconType();
		bool IsCustomFunction();
		bool IsExternalFunction();
		/// <summary>
		/// The flag chooses between runs for the prototype and runs for another rendering.
		/// </summary>
		ITextRun[] GetTextRuns(bool forPrototype);
		FieldType GetFieldType();
		DBDataType GetDataType();
		String GetTooltip();
	}

	public interface IStepCompletionResult {
		IScriptStep GetScriptStep();
	}
}
