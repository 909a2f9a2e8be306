/*
 * Declares a launch center model, extending IModelessBase, that creates or opens solutions,
 * queries and runs commands by unsigned ID, lists document windows, and hands out the registry
 * helper, solutions list and hosts view models.
 */
namespace WindowsUI
{
    public interface ISolutionLaunchCenterManagedModelWrapper: IModelessBase
    {
        bool NewDatabase();
        bool OpenFiles(string[] filesToOpen);
        bool NewStarterSolution();
        bool OpenBrowseFileDialog();
        bool DisplayConversionDialog();
        int GetDefaultsOverride();
        bool HideNewButton();
        void CloseDialog();
        bool IsFMCommandEnabled(uint cmdID);
        bool IsFMCommandVisible(uint cmdID);
        bool IsFMCommandChecked(uint cmdID);
        string FMCommandName(uint cmdID);
        /// <summary>
        /// When lParam is omitted, it defaults to a zero pointer.
        /// </summary>
        void ExecuteFMCommand(uint cmdID, System.IntPtr lParam = default);
        void GetListOfHiddenDocWindows(out string[] arrWnds, out bool[] arrWndEnabled);
        void GetListOfNonHiddenWindows(out string[] arrWnds, out System.IntPtr[] arrHandles);
        IRegistryHelperManagedModel GetRegistryHelper();
        IMySolutionsListViewModelManagedWrapper GetMySolutionsListViewModel();
        IHostsViewManagedModelWrapper GetHostsViewModel();
    }
}
