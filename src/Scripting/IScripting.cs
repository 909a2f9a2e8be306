/*
 * Declares the scripting model contract and a separate preferences model. Both carry the same
 * color members keyed by ColorType, whose comments record whether an entry covers foreground only
 * or foreground and background. IScripting also handles favorites by verbType, categories,
 * windows, debugger and help launching, and closing of the workspace and windows.
 */
using System.Windows;
using System.Windows.Media;

namespace WindowsUI.Scripting
{
    public enum ColorType
    {
        kControlColor,              // includes foreground and background
        kCommentColor,              // includes foreground and background
        kDisabledColor,             // foreground
        kIncompatibleColor,         // foreground
        kFieldColor,                // foreground
        kRegularStepColor,          // foreground
        kProblemColor               // foreground
    };

    public interface IScriptingPreferencesManagedModel
    {
        void SaveColors();
        void ResetColorsToDefault();

        void SetColor(ColorType colorType, Color color);
        Color GetColor(ColorType colorType);
        Color PickColor(Color defaultColor);

        /// <summary>
        /// Takes a WPF Window object, not a raw handle, despite the HWND in its name.
        /// </summary>
        void SetHWNDForSubDialogs(Window thisWindow);

        /// <summary>
        /// The show-in-menu default is an int on both the getter and the setter, not a bool.
        /// </summary>
        int ShowScriptsInMenuByDefault();
        void SetShowScriptsInMenuByDefault(int showScriptsInMenu);
    };

    public interface IScripting
    {
        string GetDatabaseName();

        // These two used by ScriptStepCompletionExtender to determine important text paddings
        bool IsAdvanced();
        void AddFavorite(verbType stepID);
        void RemoveFavorite(verbType stepID);
        IScriptStep[] GetFavoriteSteps();
        string[] GetCategories(); // called by the calc
        string GetFavoritesCategory();
        IWindow[] GetWindows();

        bool OpenScriptingPreferencesDialog();

        void SaveColors();
        void ResetColorsToDefault();

        void SetColor(ColorType colorType, Color color);
        Color GetColor(ColorType colorType);

        Color PickColor(Color defaultColor);

        IScriptView GetNotificationContext();

        // debugger support
        void OpenScriptDebugger(bool alwaysOpen);

        bool ValidatePin(int pin);
        void OpenScriptingHelp(bool scriptWorkspaceHelp);

        // invoked by FMScriptStepHandler for plugin steps. ultimately these call into EditWorkspaceManagedModel::HandleHelpButtonClicked()
        void OpenHelpForScriptStep(int stepID, int pluginID, int externalStepID);

        void CloseWorkspace();
        /// <summary>
        /// CloseWindow returns a bool for each view, while CloseWorkspace returns nothing.
        /// </summary>
        bool CloseWindow(IScriptView view);

        void MinimizeAllWindows();
    };
}
