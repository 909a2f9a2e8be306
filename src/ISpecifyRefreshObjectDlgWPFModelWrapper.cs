/*
 * Adds two portal refresh queries, a bool and a string, to ICalcValidationWrapper.
 */
namespace WindowsUI
{
    public interface ISpecifyRefreshObjectDlgWPFModelWrapper : ICalcValidationWrapper
    {
    bool IsForPortalRefresh();
    string GetPortalRefreshPreamble();
    }
}
