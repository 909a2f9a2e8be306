using System.Windows.Media;

namespace WindowsUI.Scripting
{
    /// <summary>
    /// A step is identified by the verbType from GetID together with the plug-in and external IDs.
    /// Those two can be changed after creation through their setters.
    /// </summary>
    public interface IScriptStep
    {
        string GetName();
        verbType GetID();

        string GetDescription();
        string GetCategory();

        int GetIndent();

        int GetPlugInID();
        int GetExternalID();

        void SetPlugInID(int pluginID);
        void SetExternalID(int extID);

        bool HasParameters();
        bool HasProblemParameters();
        IScriptStepParameter[] GetVisibleParameters();

        // excludes comments, but includes all other optional parameters, including ones not visible under the current scripting state
        // the optional parameters that are returned are not 'isVisible' sensitive, just isOptional sensitive, and thus can cause
        // compatibility-insensitive changes
        IScriptStepParameter[] GetOptionalParameters();

        // true if the item is incompatible with the script referenced by the view passed in to CanExecuteCommand
        bool IsEnabled();
        /// <summary>
        /// This overload takes no compatibility argument. The one below takes it from the caller
        /// and is the one parameters use.
        /// </summary>
        Color GetColor(bool forCompatOnly);

        // this version is used by parameters
        Color GetColor(CompatibilityType compatibility, bool forCompatOnly);

        // true if the step is obsolete
        bool IsObsolete();
        bool IsHidden();

        // collapse state
        int GetCollapsedLines();

        bool IsCollapsableStep();

        // returns true if this step is in a collapsible block, comments return false here
        bool IsInBlock();
        bool IsCollapsed();

        void SetCollapsed(bool isCollapsed);

        // collapsable disabled step suppport
        bool IsCollapsableDisabledStep();

        // compatibility state
        bool IsCompatible();

        void InvalidateParameters();

        bool StartEditing();
    };

    public enum ScriptStepItemType
    {
        ScriptStep,
        Folder,
    }
}
