
/*
 * Declares the per-script contract. It covers reading steps and the name, editing steps by short
 * index against an ISelection, and save, revert and editing-session control. It also covers undo
 * and redo with selection snapshots, pasting, breakpoints and collapsing of step blocks. Several
 * editing members return a ref bool outNeedToReload alongside their bool result. Move also passes
 * its targetIndex by ref, so the same variable carries a value in and back out.
 */
namespace WindowsUI.Scripting
{
    public interface IScript
    {
        IScripting GetScriptingModel();
        /// <summary>
        /// Callers that omit the arguments pass showHideSteps as false and includeDebugAuthenticate
        /// as true.
        /// </summary>
        IScriptStep[] GetScriptSteps(bool showHideSteps = false, bool includeDebugAuthenticate = true);
        IScriptStep GetScriptStep(short index);
        ScriptType GetScriptType();
        string GetName();

        // command text
        string GetDisableStepsCommandText(ISelection selection);
        string GetUndoCommandText(bool bReturnCantUndo);
        string GetRedoCommandText(bool bReturnCantRedo);

        void PromoteToScript(string name);
        bool HasAccess();
        bool CanCreateScripts();
        void ReloadStepList();

        // collapse state
        short GetCollaspedSectionStartIndex(short endIndex);
        short GetCollaspedSectionEndIndex(short startIndex);
        void CalcScriptCollapseStatus();

        void SetAllowNotifications(bool allow);

        // access
        bool HasRunWithFullAccess();
        void GrantRunWithFullAccess(bool access);
        bool IsVisibleToSiriShortcut();
        void SetSiriShortcutVisibility(bool visible);

        void ForceRebuild();
        bool IsDirty();
        bool IsOpen();
        bool CanClose();
        IError Save();
        bool Revert();
        bool StartEditing();
        void AbortEditing();

        // step editing
        short GetStepCount();
        /// <summary>
        /// Steps are addressed by short, so indexes stay within 0 to 32767. Because outNeedToReload
        /// is ref, the caller must pass an already-assigned bool variable, not a literal.
        /// </summary>
        bool InsertStep(short index, verbType stepID, int pluginID, int externalID, ref bool outNeedToReload);
        bool ReplaceStep(short index, verbType stepID, int pluginID, int externalID);
        bool DeleteSteps(ISelection selection, bool isCutOperation, ref bool outNeedToReload);
        void Copy(ISelection selection);
        /// <summary>
        /// targetIndex is ref as well, so the value the caller passes in may differ after the call
        /// and should be read back.
        /// </summary>
        bool Move(ISelection selection, ref int targetIndex, ref bool outNeedToReload);
        bool Disable(ISelection selection);
        bool Duplicate(ISelection selection);

        // undo/redo
        bool CanUndo();
        bool CanRedo();
        ISelection DoUndo();
        ISelection DoRedo();
        void SaveStepSelectionBeforeCommand(ISelection selection);
        void SaveStepSelectionAfterCommand(ISelection selection);
        void SaveStepSelectionForFinalCommand(ISelection selection);
        void SMU_SnapShotCommand(ISelection selection);
        void SMU_DeleteLastCommand();
        void SMU_DeleteLastCommandIfNotNeeded();
        void SMU_CreateSnapshotDisabler(bool allowSnapshotOnNextCommand);
        void SMU_DeleteSnapshotDisabler();
        void SMU_SetWasCommandModified(bool value);
        bool SMU_WasCommandModified();

        // paste
        bool CanPasteSteps();
        bool PasteSteps(short index, ref bool outNeedToReload);

        // breakpoints
        bool ToggleBreakpoint(short index);
        bool GetBreakpoint(short index);

        // collapsing
        void ToggleCollapse(short index, bool saveState);
        void ToggleAllCollapsableStepsBetweenIfAndEndIf(short index);
        void CollapseStep(short index);
        void ExpandStep(short index);
        void CollapseSubSteps(short index);
        void ExpandSubSteps(short index);
        void CollapseAllSteps();
        void ExpandAllSteps();
        bool IsCollaspedCommentStep(short index);
        short[] GetCommentStepsInCollapsedBlock(short startIndex);
        bool IsCollaspedDisabledStep(short index);
        short[] GetDisabledStepsInCollapsedBlock(short startIndex);

        bool IsANewScript();
    }
}
