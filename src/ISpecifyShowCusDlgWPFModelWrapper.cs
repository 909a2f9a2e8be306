/*
 * Extends ICalcValidationWrapper with get and set pairs indexed by button or input field, whose
 * setters return bool. GetInputField returns its text through a ref string.
 */
namespace WindowsUI
{
    public interface ISpecifyShowCusDlgWPFModelWrapper: ICalcValidationWrapper
    {
    bool GetCommitState(int btnIndex);
    bool SetCommitState(int btnIndex, bool value);
    bool GetShowInputField(int inputFieldIndex);
    bool SetShowInputField(int inputFieldIndex, bool value);
    bool GetUsePasswordChar(int inputFieldIndex);
    bool SetUsePasswordChar(int inputFieldIndex, bool value);
    bool SpecifyInputFieldSpec(int inputFieldIndex);
    void GetInputField(int inputFieldIndex, ref string textString);
    /// <summary>
    /// SetInputField takes a bool and returns bool, unlike GetInputField, which yields text.
    /// </summary>
    bool SetInputField(int inputFieldIndex, bool value);
    }
}
