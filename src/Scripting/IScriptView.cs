
namespace WindowsUI.Scripting
{
    /// <summary>
    /// kCompatibilityAll is 0 and therefore the default value, with the platform members following
    /// from 1.
    /// </summary>
    public enum CompatibilityType
    {
        kCompatibilityAll,              // primitive list all steps, used to show the wide set of available steps, moreover, this is the default display mode for the step tooltips
        kCompatibilityOSX,
        kCompatibilityWindows,
        kCompatibilityServer,
        kCompatibilityIOS,
        kCompatibilityCustomWebPublishing,
        kCompatibilityWebDirect
    };

    /// <summary>
    /// Also an INameValidator, so ValidateName can check a name before SetName applies it.
    /// </summary>
    public interface IScriptView : INameValidator
    {
        // window stuff
        void SetCompatibility(CompatibilityType type);
        CompatibilityType GetCompatibility();
        IScript GetScript();

        bool CanExecuteCommand(ScriptNodeCommand command);
        string GetCommandText(ScriptNodeCommand command);
        IError ExecuteCommand(ScriptNodeCommand command);

        // navigation
        void RevealInTree();

        // auto-suggest
        ISearchResult[] GetStepCompletionResults(string text, ref int defaultIndex); // find/replace filters the results list provided by SMU.

        // step list navigator
        ISearchResult[] GetListOfAvailableSteps();
        ISearchResult[] GetListOfSortedSteps(string text);
        ISearchResult[] GetListOfStepsByCategory(string text, string categoryName);

        // script view data
        string GetKey();

        // from INameValidator
        bool SetName(string name);

        // accessors
        void SetInTab(bool inTab);
        /// <summary>
        /// Overflow has both a getter and a setter, while tab state can only be set here.
        /// </summary>
        bool GetInOverflow();
        void SetInOverflow(bool inOverflow);
        void SetHighlightProblems(bool highlightProblems);
        bool GetHighlightProblems();
    }

    public interface INameValidator
    {
        bool ValidateName(string name, bool handleError);
    }
}
