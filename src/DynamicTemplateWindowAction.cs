namespace WindowsUI
{
    /// <summary>
    /// What a template tile opens; CustomAppRepresentation.actionType holds it as a uint.
    /// </summary>
    public enum DynamicTemplateWindowAction : uint
    {
        kDynamicTemplateWindowActionNone = 0,
        kDynamicTemplateWindowActionFilePicker,
        kDynamicTemplateWindowActionGroupingPane,
        kDynamicTemplateWindowActionCustomAppThemeGallery,
        kDynamicTemplateWindowActionStarterSolutionGallery
    }
}
