/*
 * Declares account types and catalog ids. AccountType values are explicit and out of numeric
 * order, not a sequence.
 */
namespace WindowsUI.SecurityAccess
{
    public enum AccountType
    {
        LocalFile = 0,
        ExternalServer = 1,

        MiraLorID = 42,
        AppleConnect = 50,
        Amazon = 18,
        Google = 26,
        Azure = 34,
    };

    public enum CatalogID
    {
        UserAccountCatalog = 0,
        PrivilegeSetCatalog = 1
    };
}
