namespace WindowsUI {
    /// <summary>
    /// Zero is used to indicate the kind is unknown.
    /// </summary>
    public enum DynamicTemplateKind {
        /// <summary>
        /// Values are distinct bits, so kinds can be combined with bitwise OR and tested with AND;
        /// bit 1 (value 2) is not assigned.
        /// </summary>
        kDynamicTemplateKindUnknown        = 0,
        kDynamicTemplateKindNewSolution    = 1,
        kDynamicTemplateKindBasicTemplate  = 1 << 2,
        kDynamicTemplateKindStarterSolution = 1 << 3,
        kDynamicTemplateKindAddOnTemplate   = 1 << 4
    }
}
