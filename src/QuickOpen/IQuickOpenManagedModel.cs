/*
 * Declares a model that returns QuickOpenItem arrays for a filter string and holds open options
 * and a restricted-search flag.
 */
namespace WindowsUI.QuickOpen
{
    public interface IQuickOpenManagedModel
    {
        QuickOpenItem[] ItemsMatchingFilter(string filter);
        bool SetOpenOptions(int key, bool doOptionalCommand);
        bool IsRestrictedSearch();
        void SetRestrictedSearch(bool isRestricted);
    }
}
