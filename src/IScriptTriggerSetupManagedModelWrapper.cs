namespace WindowsUI
{
    /// <summary>
    /// We have this interface because our model,  ScriptTriggerSetupManagedModel,
    /// is in .net and we want to call it from C# so we can use WPF and WinForms files.
    /// </summary>
    public interface IScriptTriggerSetupManagedModelWrapper
    {
        /// <summary>
        /// Event indices are expected to be below this count.
        /// </summary>
        int GetNumberOfEvents();

        int GetSelectedEventIdx();

        bool SetSelectedEventIdx(int toThis);

        bool EventChecked(int eventIdx);

        /// <summary>
        /// showDialogOnTrue lets checking the box prompt for a script.
        /// </summary>
        bool SetEventChecked(int eventIdx, bool toThis, bool showDialogOnTrue);

        bool SelectEventScript(int eventIdx);

        bool EventScriptSelected(int eventIdx);

        bool EventEnabled(int eventIdx);

        string EventName(int eventIdx);

        string EventDesc(int eventIdx);

        string EventScriptName(int eventIdx);

        /// <summary>
        /// Check whether a mode exists before reading or setting it.
        /// </summary>
        bool EventHasBrowse(int eventIdx);

        bool EventBrowse(int eventIdx);

        bool SetEventBrowse(int eventIdx, bool toThis);

        bool EventHasFind(int eventIdx);

        bool EventFind(int eventIdx);

        bool SetEventFind(int eventIdx, bool toThis);

        bool EventHasPreview(int eventIdx);

        bool EventPreview(int eventIdx);

        bool SetEventPreview(int eventIdx, bool toThis);

        /// <summary>
        /// Result text for the event.
        /// </summary>
        string EventResult(int eventIdx);
    }
}
