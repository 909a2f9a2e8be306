/*
 * Declares the debugger model contract. DebuggerCommand values are passed to
 * UpdateCommandEnablement, HandleCommand and TooltipForCommand. DebuggerNotification names the
 * kinds of change a debugger view may be told about. The model also exposes step state by short
 * row index, error state, and the call stack as IStackFrame items selected by an int index. It
 * further offers data viewer and running-state queries. StackFrameType distinguishes the frame
 * kinds an IStackFrame reports.
 */
using System.Windows;

namespace WindowsUI.Scripting
{
    public enum DebuggerCommand
    {
        kEditScript,
        kContinue,
        kHalt,
        kStepOver,
        kStepInto,
        kStepOut,
        kSetNextStep,
        kToggleBreakpoint,
        kRemoveAllBreakpoints,
        kToggleScriptTriggers,
        kToggleDataViewer,
        kAuthenticate,
        kPauseOnError
    };

    public enum DebuggerNotification
    {
        kInvalid,
        kAll,
        kErrorState,
        kTriggerState,
        kCallStack,
        kScript,
        kExecutionLine,
        kCurrentLine,
        kAuthenticationState,
        kDataViewDisplayState,
        kBringToFront,
        kWorkspaceModality,
        kUIForWindowActivated
    }
    
    public interface IScriptDebuggerManagedModel : IModelessBase
    {
        bool GetIsRemote();

        string GetDialogTitle();

        // command list
        bool UpdateCommandEnablement(DebuggerCommand command);
        bool HandleCommand(DebuggerCommand command);
        string TooltipForCommand(DebuggerCommand command);

        bool GetEnableScriptTriggers();
        bool GetScriptAuthenticated();

        string GetScriptHeaderToBeAdded();

        string GetScriptNameAndPrivilegeDescription();

        // step state
        short GetSelectedStepIndex();
        void SetSelectedStepIndex(short whichRow);
        short GetExecutionPointerIndex();
        bool GetBreakpoint(short whichRow);

        /// <summary>
        /// Unlike GetBreakpoint, this takes a stack index rather than a row, plus an ignorePaused
        /// flag.
        /// </summary>
        bool GetCanSetBreakpoints(short stackIndex, bool ignorePaused);

        // error state
        bool GetPauseOnError();
        void SetPauseOnError(bool value);
        int GetLastErrorCode();
        string GetLastErrorDescription();

        // frames
        void SetSelectedScriptStackFrame(int stackIndex);
        int GetSelectedScriptStackFrameIndex();
        IStackFrame[] GetStackFrames();

        void ReleaseLastScriptView();
        void CloseDebuggerWindow();

        void UpdateDataViewer();
        bool IsDataViewerVisible();

        bool IsScriptRunning();
    };


    public enum StackFrameType
    {
        kScript,
        kButton,
        kMenuItem,
        kTrigger
    };

    public interface IStackFrame
    {
        StackFrameType GetStackFrameType();

        // returns the human oriented display string, which is the script name for script frames and the stackFrameTooltip for other frame types
        string GetDisplayString();

        // returns the tooltip string
        string GetTooltipString();

        bool IsActive();

        bool IsSelected();

        /// <summary>
        /// Returns an IScriptView, the same view type the edit workspace model works with.
        /// </summary>
        IScriptView GenerateScriptingFabric();
    }
}
