/*
 * Four values, from kNoAction at 0 through kUnknownAction at 3.
 */
namespace WindowsUI
{
public enum StepActionType { kNoAction, kSingleStepAction, kPerformScriptAction, kUnknownAction };
}
