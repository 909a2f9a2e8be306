/*
 * Wraps a host-side script object for a WPF step list, keeping the current step selection and the
 * step wrappers built by the last render. Editing commands such as insert, delete, duplicate and
 * paste go to the host object, and the selection is then moved to the step indices that result.
 * Most edits also record the selection before and after the change through the host, so that undo
 * and redo can return the selection they saved, which then replaces the local one. Render rebuilds
 * the list box and the wrapper list in the same order, and GetCurrentScriptStep reads that list,
 * so it reflects only the last render. Most of the remaining members pass straight through to the
 * host object.
 */
using ScriptingHost = WindowsUI.Scripting;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using WindowsUI.Common;

namespace WindowsUI.Scripting
{
    public class Script
    {
        /// <summary>
        /// Host script object that owns the steps, undo history and collapse state. Every step
        /// query and edit goes through it.
        /// </summary>
        private ScriptingHost.IScript mScript;
        /// <summary>
        /// Wrappers built by the last Render, in list order. When Render skips steps, a position in
        /// this list can differ from the host's step index.
        /// </summary>
        private List<ScriptStep> mSteps = new List<ScriptStep>();
        /// <summary>
        /// Selected step indices. Callers treat the first item as the primary step and the last
        /// item as the end of the block. Undo, redo and the Selection setter can replace this
        /// object entirely.
        /// </summary>
        private ScriptingHost.Selection mSelection = new ScriptingHost.Selection();
        /// <summary>
        /// Optional owner view. Render and StepChanged skip it while it is null.
        /// </summary>
        private Fabric mFabric;

        public Script(ScriptingHost.IScript script)
        {
            mScript = script;
        }

        public void SetFabric(Fabric fabric)
        {
            mFabric = fabric;
        }

        public Fabric GetFabric()
        {
            return mFabric;
        }

        public void AbortEditing()
        {
            mScript.AbortEditing();
        }

        public ScriptType Type
        {
            get
            {
                return mScript.GetScriptType();
            }
        }

        /// <summary>
        /// Any previous multi-step selection is discarded, leaving exactly one index selected.
        /// </summary>
        public void SetSelectedIndex(short index)
        {
            mSelection.Clear();
            mSelection.Add(index);
        }

        /// <summary>
        /// Rebuilds the list box from scratch on every call. It clears both the items and mSteps,
        /// creates one FabricItem and one ScriptStep per host step, and restores the scroll
        /// position afterwards if asked. It then marks each realized row as loaded and recolors it.
        /// </summary>
        public void Render(ListBox fabric, double maxWidth, bool isReadOnly, bool isHighContrast,
                           bool scrollSelectionIntoView, bool hideLineNumbers, bool showHiddenSteps, bool includeDebugAuthenticate = true)
        {
            short index = 0;
            double width = maxWidth;

            // The offset is read before the items are cleared, so the view can be put back where
            // it was once the rows are rebuilt.
            double scrollOffset = 0;
            ScrollViewer scrollViewer = Helper.FindVisualChild<ScrollViewer>(fabric);

            if (scrollSelectionIntoView && scrollViewer != null)
            {
                scrollOffset = scrollViewer.VerticalOffset;
            }

            fabric.Items.Clear();
            mSteps.Clear();

            short lastIndex = mSelection.GetLastIndex();

            foreach (IScriptStep step in mScript.GetScriptSteps(showHiddenSteps, includeDebugAuthenticate))
            {
                // Steps with ID 0 are dropped when line numbers are hidden. Because index is not
                // advanced for them, every later row gets a position one lower than its host
                // index.
                if (hideLineNumbers && step.GetID() == 0)
                    continue;

                ScriptStep scriptStep = new ScriptStep(step, this, index);
                mSteps.Add(scriptStep);

                FabricItem item = new FabricItem();
                if (hideLineNumbers)
                    item.LineNumberVisibility = System.Windows.Visibility.Collapsed;

                // Index is the position in the rendered list. ScriptStep and FabricItem receive
                // the same value.
                item.Index = index;
                ++index;

                item.IsReadonly = isReadOnly;
                item.IsHighContrast = isHighContrast;
                item.Width = width;
                item.Step = scriptStep;

                // A row is marked loaded up front only when the caller wants the scroll position
                // restored, that position is not at the top, something is selected and the script
                // is accessible.
                if (Selection.GetCount() > 0 && mScript.HasAccess())
                {
                    if (scrollSelectionIntoView && scrollOffset > 0)
                        item.IsLoaded = true;
                }

                fabric.Items.Add(item);
            }

            if (scrollSelectionIntoView && scrollViewer != null)
            {
                // Layout must be updated first so the viewer knows the height of the new rows
                // before it is asked to scroll.
                scrollViewer.UpdateLayout();
                scrollViewer.ScrollToVerticalOffset(scrollOffset);
            }

            // Forces container generation so ContainerFromIndex can return rows. Rows that were
            // still not generated come back null and are skipped.
            fabric.UpdateLayout();

            for (int rowIndex = 0; rowIndex < fabric.Items.Count; ++rowIndex)
            {
                ListBoxItem item = fabric.ItemContainerGenerator.ContainerFromIndex(rowIndex) as ListBoxItem;
                if (item != null)
                {
                    FabricItem fabricItem = item.Content as FabricItem;

                    if (!fabricItem.IsLoaded)
                    {
                        fabricItem.IsLoaded = true;
                    }

                    if (mFabric != null)
                        mFabric.SetBackgroundColor(fabricItem);
                }
            }
        }

        public ScriptingHost.Selection Selection
        {
            get
            {
                return mSelection;
            }
            set
            {
                mSelection = value;
            }
        }

        public short GetSelectedIndex()
        {
            // Reads the first selected index. Callers check that the selection is not empty before
            // calling this.
            return mSelection.GetItems()[0];
        }

        public short GetStepCount()
        {
            return mScript.GetStepCount();
        }

        public ScriptingHost.IScriptStep[] GetScriptSteps(bool showHideSteps)
        {
            return mScript.GetScriptSteps(showHideSteps, true);
        }

        public ScriptingHost.IScriptStep GetScriptStep(short index)
        {
            return mScript.GetScriptStep(index);
        }

        /// <summary>
        /// Returns null unless exactly one step is selected and Render has filled mSteps.
        /// </summary>
        public ScriptStep GetCurrentScriptStep()
        {
            if (mSelection.GetCount() != 1)
                return null;

            if (mSteps.Count == 0)
                return null;

            return mSteps[GetSelectedIndex()];
        }

        public short GetCollaspedSectionEndIndex(short startIndex)
        {
            return mScript.GetCollaspedSectionEndIndex(startIndex);
        }

        public short GetCollaspedSectionStartIndex(short endIndex)
        {
            return mScript.GetCollaspedSectionStartIndex(endIndex);
        }

        public void CalcScriptCollapseStatus()
        {
            mScript.CalcScriptCollapseStatus();
        }

        public void ToggleCollapse(short index, bool saveState)
        {
            mScript.ToggleCollapse(index, saveState);
        }

        public void ToggleAllCollapsableStepsBetweenIfAndEndIf(short index)
        {
            mScript.ToggleAllCollapsableStepsBetweenIfAndEndIf(index);
        }

        public void CollapseStep(short index)
        {
            mScript.CollapseStep(index);
        }

        public void ExpandStep(short index)
        {
            mScript.ExpandStep(index);
        }

        public void CollapseSubSteps(short index)
        {
            mScript.CollapseSubSteps(index);
        }

        public void ExpandSubSteps(short index)
        {
            mScript.ExpandSubSteps(index);
        }

        public void CollapseAllSteps()
        {
            mScript.CollapseAllSteps();
        }

        public void ExpandAllSteps()
        {
            mScript.ExpandAllSteps();
        }

        public bool IsCollaspedCommentStep(short index)
        {
            return mScript.IsCollaspedCommentStep(index);
        }

        public short[] GetCommentStepsInCollapsedBlock(short startIndex)
        {
            return mScript.GetCommentStepsInCollapsedBlock(startIndex);
        }

        public bool IsCollaspedDisabledStep(short index)
        {
            return mScript.IsCollaspedDisabledStep(index);
        }

        public short[] GetDisabledStepsInCollapsedBlock(short startIndex)
        {
            return mScript.GetDisabledStepsInCollapsedBlock(startIndex);
        }

        /// <summary>
        /// For layout-button and custom-menu-item scripts, the step at newIndex is replaced rather
        /// than inserted. On success, the old selection is saved, the new step alone is selected,
        /// and that selection is saved for undo.
        /// </summary>
        private bool InsertStepAtIndex(ScriptingHost.verbType stepID, int pluginID, int externalID, short newIndex)
        {
            bool success = false;
            bool bReloadStepList = false;
            if (mScript.GetScriptType() == ScriptType.kLayoutButton || mScript.GetScriptType() == ScriptType.kCustomMenuItem)
            {
                success = mScript.ReplaceStep(newIndex, stepID, pluginID, externalID);
            }
            else
            {
                success = mScript.InsertStep(newIndex, stepID, pluginID, externalID, ref bReloadStepList);
            }

            if (success)
            {
                mScript.SaveStepSelectionBeforeCommand(mSelection);

                SetSelectedIndex(newIndex);

                mScript.SaveStepSelectionAfterCommand(mSelection);
            }

            return success;
        }

        /// <summary>
        /// Uses the first selected index, so the new step pushes the selection down by one. With
        /// nothing selected, it inserts at the top.
        /// </summary>
        public bool AddStepAboveSelection(ScriptingHost.verbType stepID, int pluginID, int externalID)
        {
            short index = 0;

            if (mSelection.GetCount() > 0)
                index = GetSelectedIndex();

            return InsertStepAtIndex(stepID, pluginID, externalID, index);
        }

        /// <summary>
        /// Example: with {3,4} selected, the step goes at 5. With nothing selected and 7 steps, it
        /// goes at 7, which appends it. The two replace-only script types always use 0.
        /// </summary>
        public bool AddStep(ScriptingHost.verbType stepID, int pluginID, int externalID)
        {
            short index = 0;

            if (mScript.GetScriptType() == ScriptType.kLayoutButton || mScript.GetScriptType() == ScriptType.kCustomMenuItem)
            {
                index = 0;
            }
            else
            {
                if (mSelection.GetCount() > 0)
                    index = (short)(mSelection.GetItems()[mSelection.GetCount() - 1] + 1);
                else
                    index = mScript.GetStepCount();
            }

            return InsertStepAtIndex(stepID, pluginID, externalID, index);
        }

        /// <summary>
        /// Only the first selected step is replaced. No selection is saved for undo here.
        /// </summary>
        public bool ReplaceStep(ScriptingHost.verbType stepID, int pluginID, int externalID)
        {
            if (mSelection.GetCount() == 0)
                return false;

            return mScript.ReplaceStep(GetSelectedIndex(), stepID, pluginID, externalID);
        }

        /// <summary>
        /// The first and last flags are taken from the first selected index before deletion,
        /// because the step count changes afterwards. Those flags decide where the selection lands
        /// afterwards.
        /// </summary>
        public bool DeleteSelection(bool backwards = false, bool isCutOperation = false)
        {
            if (mSelection.GetCount() == 0)
                return false;

            bool isFirstItemSelected = GetSelectedIndex() == 0;
            bool isLastItemSelected = GetSelectedIndex() == mScript.GetStepCount() - 1;
            bool bReloadStepList = false;

            bool success = mScript.DeleteSteps(mSelection, isCutOperation, ref bReloadStepList);

            if (success)
            {
                short count = mScript.GetStepCount();

                if (isFirstItemSelected)
                {
                    if (count > 0)
                        SetSelectedIndex(0);
                }
                else if (isLastItemSelected)
                {
                    if (count > 0)
                        SetSelectedIndex((short)(count - 1));
                }
                else
                {
                    // In the middle case the same index is kept. After the block is removed, that
                    // index holds the step that followed it, unless backwards moves the selection
                    // to the step above.
                    short selectedIndex = GetSelectedIndex();

                    if (backwards)
                        SetSelectedIndex((short)(selectedIndex - 1));
                    else
                        SetSelectedIndex(selectedIndex);
                }

                if (bReloadStepList)
                    mScript.ReloadStepList();

                // Clamps the selection to the new end. Example: with 5 steps and {3,4} deleted,
                // the first index 3 is not the last (4), so 3 is kept. The count becomes 3, so the
                // selection is clamped to 2.
                if (GetSelectedIndex() > count - 1)
                    SetSelectedIndex((short)(count - 1));

                // When every step is gone, the clamp above has set the index to -1, so the
                // selection is emptied instead.
                if (count == 0)
                    mSelection.Clear();
                mScript.SaveStepSelectionAfterCommand(mSelection);
            }

            return success;
        }

        /// <summary>
        /// The copies land directly after the last selected step, and the selection moves onto
        /// them. Example: with {2,3} selected, index is 4 and length is 2, so {4,5} is selected.
        /// </summary>
        public bool DuplicateSelection()
        {
            bool success = false;

            if (mSelection.GetCount() == 0)
                return success;

            short index = (short)(mSelection.GetLastIndex() + 1);
            short length = mSelection.GetCount();

            success = mScript.Duplicate(mSelection);

            if (success)
            {
                mSelection.Clear();

                for (short i = index; i < index + length; ++i)
                {
                    mSelection.Add(i);
                }

                mScript.SaveStepSelectionAfterCommand(mSelection);
            }

            return success;
        }

        public void StepChanged(ScriptStep step)
        {
            if (mFabric != null)
                mFabric.Render(true);
        }

        public void SelectStep(ScriptStep step)
        {
            SetSelectedIndex(step.Index);
        }

        /// <summary>
        /// Help is opened for the first selected step only.
        /// </summary>
        public void OpenExternalHelp()
        {
            ScriptingHost.IScriptStep step = mScript.GetScriptStep(GetSelectedIndex());
            mScript.GetScriptingModel().OpenHelpForScriptStep((int)step.GetID(), step.GetPlugInID(), step.GetExternalID());
        }

        /// <summary>
        /// The cut flag is passed so the host can tell this deletion apart from a plain delete.
        /// </summary>
        public void CutSelection()
        {
            CopySelection();
            DeleteSelection(false, true);
        }

        public void CopySelection()
        {
            mScript.Copy(mSelection);
        }

        /// <summary>
        /// The host may change targetIndex, and the caller gets the adjusted value back.
        /// </summary>
        public bool MoveSelection(ref int targetIndex)
        {
            bool bShouldReapplyBackgroundColors = false;
            return mScript.Move(mSelection, ref targetIndex, ref bShouldReapplyBackgroundColors);
        }

        public bool DisableSelection()
        {
            return mScript.Disable(mSelection);
        }

        public string GetDisableStepsCommandText()
        {
            return mScript.GetDisableStepsCommandText(mSelection);
        }

        public string GetUndoCommandText(bool bReturnCantUndo)
        {
            return mScript.GetUndoCommandText(bReturnCantUndo);
        }

        public string GetRedoCommandText(bool bReturnCantRedo)
        {
            return mScript.GetRedoCommandText(bReturnCantRedo);
        }

        public bool HasAccess()
        {
            return mScript.HasAccess();
        }

        /// <summary>
        /// Toggles the breakpoint on the first selected step only.
        /// </summary>
        public bool ToggleBreakpointOnSelection()
        {
            if (mSelection.GetItems().Length == 0)
                return false;

            return mScript.ToggleBreakpoint(mSelection.GetItems()[0]);
        }

        /// <summary>
        /// Before the first undo in a chain, when there is nothing to redo yet, the current
        /// selection is saved so a later redo can restore it. The selection the host returns
        /// replaces mSelection. If the host returns no Selection, nothing changes and the method
        /// returns false.
        /// </summary>
        public bool DoUndo()
        {
            bool success = false;

            if (mScript.CanUndo())
            {
                if (!mScript.CanRedo())
                {
                    mScript.SaveStepSelectionForFinalCommand(mSelection);
                }

                ScriptingHost.Selection selection = mScript.DoUndo() as ScriptingHost.Selection;
                if (selection != null)
                {
                    mSelection = selection;
                    if (mScript.GetStepCount() == 0)
                        mSelection.Clear();
                    success = true;
                }
            }

            return success;
        }

        /// <summary>
        /// Mirrors DoUndo: the returned selection replaces the local one and is emptied if no steps
        /// remain.
        /// </summary>
        public bool DoRedo()
        {
            bool success = false;

            if (mScript.CanRedo())
            {
                ScriptingHost.Selection selection = mScript.DoRedo() as ScriptingHost.Selection;
                if (selection != null)
                {
                    mSelection = selection;
                    if (mScript.GetStepCount() == 0)
                        mSelection.Clear();
                    success = true;
                }
            }

            return success;
        }

        /// <summary>
        /// The SMU_ members pass the snapshot and undo-command bookkeeping to the host, adding only
        /// the current selection where one is needed.
        /// </summary>
        public void SMU_TakeSnapShot()
        {
            mScript.SMU_SnapShotCommand(mSelection);
        }

        public void SMU_DeleteLastCommand()
        {
            mScript.SMU_DeleteLastCommand();
        }

        public void SMU_DeleteLastCommandIfNotNeeded()
        {
            mScript.SMU_DeleteLastCommandIfNotNeeded();
        }

        public void SMU_SetWasCommandModified(bool value)
        {
            mScript.SMU_SetWasCommandModified(value);
        }

        public bool SMU_WasCommandModified()
        {
            return mScript.SMU_WasCommandModified();
        }

        public void SMU_CreateSnapshotDisabler(bool allowSnapshotOnNextCommand)
        {
            mScript.SMU_CreateSnapshotDisabler(allowSnapshotOnNextCommand);
        }

        public void SMU_DeleteSnapshotDisabler()
        {
            mScript.SMU_DeleteSnapshotDisabler();
        }

        public void SaveStepSelectionBeforeCommand(ScriptingHost.ISelection selection)
        {
            mScript.SaveStepSelectionBeforeCommand(selection);
        }

        public void SaveStepSelectionAfterCommand(ScriptingHost.ISelection selection)
        {
            mScript.SaveStepSelectionAfterCommand(selection);
        }

        public void SaveStepSelectionForFinalCommand(ScriptingHost.ISelection selection)
        {
            mScript.SaveStepSelectionForFinalCommand(selection);
        }

        /// <summary>
        /// Pastes after the last selected step, or after the final step when nothing is selected.
        /// Only the pasted steps are selected afterwards. Example: with 10 steps and no selection,
        /// index is 9. Pasting 3 steps gives 13, so 10 to 12 are selected.
        /// </summary>
        public bool PasteSteps()
        {
            short oldStepCount = mScript.GetStepCount();

            short index = (short)(oldStepCount - 1);

            if (mSelection.GetCount() > 0)
                index = mSelection.GetItems()[mSelection.GetCount() - 1];

            bool reloadStepList = false;
            bool success = mScript.PasteSteps(index, ref reloadStepList);
            if (success)
            {
                short newStepCount = mScript.GetStepCount();

                // This runs after the paste but before the selection is changed, so it still
                // records the selection from before the paste.
                mScript.SaveStepSelectionBeforeCommand(mSelection);

                mSelection.Clear();

                // The number of new steps is taken from the change in step count. With {2,4}
                // selected and 2 steps pasted, {5,6} is selected.
                for (short i = (short)(index + 1); i <= index + (newStepCount - oldStepCount); ++i)
                {
                    mSelection.Add(i);
                }

                mScript.SaveStepSelectionAfterCommand(mSelection);
            }

            return success;
        }
    }
}
