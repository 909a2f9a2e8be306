using System;

namespace WindowsUI
{
    /// <summary>
    /// The bits of ICustomAppsManagedModelWrapper.GetVisibleDynamicTemplateKinds(), one per
    /// DynamicTemplateKind and with the same values.
    /// </summary>
    [Flags]
    public enum ModelKind
    {
        kNewSolution = (int)DynamicTemplateKind.kDynamicTemplateKindNewSolution,
        kBasic = (int)DynamicTemplateKind.kDynamicTemplateKindBasicTemplate,
        kPresetSolution = (int)DynamicTemplateKind.kDynamicTemplateKindStarterSolution,
        kAddOnTemplate = (int)DynamicTemplateKind.kDynamicTemplateKindAddOnTemplate
    }
}
