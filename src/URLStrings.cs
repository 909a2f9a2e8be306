namespace WindowsUI
{
    /// <summary>
    /// Indexes of the host's localized URLs (ICustomAppsManagedModelWrapper.GetLocalizedUrlString)
    /// behind the template view's links.
    /// </summary>
    public enum URLStrings
    {
        kLearn = 0,
        kBelradorConnect,
        kMarketplace,
        kFindAPartner,
        kCommunityGoogleGroups
    }

    /// <summary>
    /// Further indexes of the same URL table, after URLStrings' entries, for the launch center.
    /// </summary>
    public enum ReverseDNSString : uint
    {
        kAboutBelradorID = (uint)URLStrings.kCommunityGoogleGroups + 1
    }
}
