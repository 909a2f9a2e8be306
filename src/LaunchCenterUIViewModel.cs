using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.ComponentModel;
using System.Windows.Media.Animation;
using Microsoft.Win32;
namespace WindowsUI
{
    /// <summary>
    /// A heading and description shared by a section of app templates.
    /// </summary>
    public class TemplateGroup
    {
        public TemplateGroup(string groupName, string groupDesc, bool showHelpLink)
        {
            Name = groupName;
            Description = groupDesc;
            // Stored as a Visibility so a view can bind it directly to the help link.
            this.showHelpLink = showHelpLink ?  Visibility.Visible : Visibility.Collapsed;
        }

        public string Name { get; private set; }

        public string Description { get; private set; }

        public Visibility showHelpLink { get; private set; }

        /// <summary>
        /// Two groups are equal when Name and Description match, whatever showHelpLink is. This
        /// lets groups built separately by each app be treated as one section.
        /// </summary>
        public override bool Equals(object obj)
        {
            TemplateGroup groupToCompare = obj as TemplateGroup;
            return groupToCompare != null && string.Equals(this.Name, groupToCompare.Name) && string.Equals(this.Description, groupToCompare.Description);
        }

        public override int GetHashCode()
        {
            // Uses the same two fields as Equals, so equal groups hash alike.
            return this.Name.GetHashCode() + this.Description.GetHashCode();
        }
    }
    public class CustomAppRepresentation
    {
        public DynamicTemplateKind appKind { get; set; } //kDynamicTemplateKindBasicTemplate, kDynamicTemplateKindStarterSolution kDynamicTemplateKindAppScript  kDynamicTemplateKindContentPackage kDynamicTemplateKindCustomSolution kDynamicTemplateKindNewSolution kDynamicTemplateKindNone
        public string displayName { get; set; } //app name--used for app title and app icon when there's no splash image
        public Uri largeThumbnailUri { get; set; } //path to image to show in app center thumbnail
        public Uri previewImageUri { get; set; } //preview image to be shown in app_preview window
        public string appDescription { get; set; }
        public string fileName { get; set; } //used when opening
        public string sourcePath { get; set; } //URL, or file path
        public string tablesInfo { get; set; }
        public string layoutsInfo { get; set; }
        public string scriptsInfo { get; set; }
        public uint actionType { get; set; }  //kDynamicTemplateWindowActionNone = 0, kDynamicTemplateWindowActionFilePicker, kDynamicTemplateWindowActionGroupingPane, kDynamicTemplateWindowActionCustomAppThemeGallery, kDynamicTemplateWindowActionStarterSolutionGallery
        public bool IsAddAppTile { get; set; }
        public string templateURL { get; set; }
        public string languageURL { get; set; } //JSON for LVS to generate a custom app
        public bool IsCustomBackground  //for custom app
        {
            get
            {
                // True only for a new-solution tile whose action opens the custom app theme
                // gallery.
                return appKind == DynamicTemplateKind.kDynamicTemplateKindNewSolution && actionType == (uint)DynamicTemplateWindowAction.kDynamicTemplateWindowActionCustomAppThemeGallery;
            }
            set
            {
                //not used here---IsCustomBackground just determines which thumbnail should be used for the template tile
            }
        }
        /// <summary>
        /// Each instance builds its own groups from localized strings. Equality by value is what
        /// makes tiles of the same kind share a section.
        /// </summary>
        private TemplateGroup starterGroup = new TemplateGroup(Strings.GetLocalizedFMString(FMStringIDs.kTemplateSectionHeaderStarterSolutions), 
                                                                        Strings.GetLocalizedFMString(FMStringIDs.kTemplateSectionDescriptionStarterSolutions), false);
        private TemplateGroup basicGroup = new TemplateGroup(Strings.GetLocalizedFMString(FMStringIDs.kTemplateSectionHeaderBasicTemplates),
                                                                        Strings.GetLocalizedFMString(FMStringIDs.kTemplateSectionDescriptionBasicTemplates), false);
        private TemplateGroup addOnGroup = new TemplateGroup(Strings.GetLocalizedFMString(FMStringIDs.kTemplateSectionHeaderAddOnTemplates),
                                                                        Strings.GetLocalizedFMString(FMStringIDs.kTemplateSectionDescriptionAddOnTemplates), false);
        public TemplateGroup category
        {
            get
            {
                // Starter solutions, basic templates and add-on templates have a section. Every
                // other kind returns null.
                switch (this.appKind)
                {
                    case DynamicTemplateKind.kDynamicTemplateKindStarterSolution:
                        return this.starterGroup;
                    case DynamicTemplateKind.kDynamicTemplateKindBasicTemplate:
                        return this.basicGroup;
                    case DynamicTemplateKind.kDynamicTemplateKindAddOnTemplate:
                        return this.addOnGroup;
                }
                return null;
            }
        }
        public string uuid { get; set; }
    }
}
