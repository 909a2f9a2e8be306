
namespace WindowsUI.Scripting
{
    //--------------------------------------------------------------------
    public enum ScriptNodeCommand
        // match to FMScriptNodeCommand
        : int
    {
        kNewScript, // the forced options can only appear in response to canExecuteCommand. they never actually exist beyond return values
        kNewFolder,
        kNewSeparator,
        kImport,
        kCopy,
        kPaste,
        kDelete,
        kDuplicate,
        kShiftDuplicate,
        kRename,
        kPrint,
        kRun,
        kShiftRun,
        kSave,
        kSaveAll,
        kRevert,
        kIncludeInMenu,
        kGrantFullAccess,
        kEnableSiriVisibility,
        // for multi selections
        kForceIncludeInMenu,
        /// <summary>
        /// kForceIncludeInMenu is 19 and this member is 20. The underlying type is fixed as int,
        /// and the order must stay aligned with the enum named above.
        /// </summary>
        kForceExcludeFromMenu
    };

    //--------------------------------------------------------------------
    public enum ScriptType
    {
        /// <summary>
        /// kScript is 0 and therefore the default value.
        /// </summary>
        kScript,
        kLayoutButton,
        kCallStackObject,
        kCustomMenuItem
    };
}
