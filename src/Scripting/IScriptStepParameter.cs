using System.Windows;
using System.Windows.Media;

namespace WindowsUI.Scripting
{
    /// <summary>
    /// Parameters can nest, because GetParameters returns further parameters of this same
    /// interface.
    /// </summary>
    public interface IScriptStepParameter
    {
        ParameterType GetParameterType();
        ParameterDialogType GetParameterDialogType();

        DBDataType GetDataType();
        bool IsRequired();
        bool IsOptional();
        bool IsVisible();
        bool IsSpecified();
        bool IsCompatible();
        bool IsEnabled();

        Color GetColor();

        string GetLabel();

        string GetValue();  // for calculations, returns the current formula, for other items returns calcResult
        ICalcModel GetCalcModel();

        bool SetValue(string newValue);
        bool SetValueWithoutDirty(string newValue); // used when the value can come in as non-dirtying, as is the case for label changes by FMSvrGetCompatibility
        /// <summary>
        /// Takes the candidate string, so a value can be checked before SetValue or
        /// SetValueWithoutDirty is called.
        /// </summary>
        bool ValidateValue(string value);
        bool Toggle();
        bool LaunchDialog(Window windowToRestore);
        bool IsMainDialog();
        bool IsAlternateDialog();

        int GetListIndex();
        bool SetListIndex(int index);

        void SetInvalidString(string invalString, bool showDialogOnOpen);

        bool IsCustom();
        int GetID();

        bool StartEditing();

        string GetPopoverLabel();
        bool CanResetToDefault();
        void ResetToDefault();
        bool IsSelectScriptDialog();
        bool ShowScript();

        IScriptStepParameter[] GetParameters();
        IEditWorkspaceManagedModel GetWorkspaceModel();
    }
}
