/*
 * Holds enumerations shared with the UI for item-selection modes, document window style flags,
 * mail calculation and setting slots, and container-management tabs.
 */
namespace FMEnums {
    public enum GLMBM_ItemsSelectionsSupported
    {
	    kGLMBM_NoItemsSelectable = 0,
	    kGLMBM_OneItemSelectableOnly = 1,
	    kGLMBM_MultipleItemsSelectable = 2
    };

    /// <summary>
    /// Each member is a single bit, so styles combine with bitwise OR. For example, resizable with
    /// a close button gives 0x200 | 0x10000 = 0x10200. The uint base lets the top bit 0x80000000
    /// fit.
    /// </summary>
    public enum DocWndAdvancedStyle : uint
    {
		kWndStyleKioskMode		 	= 0b1,
        kWndStyleDocumentMode       = 0b10,// Doc Window
        kWndStyleDialogMode			= 0b100,
        kWndStyleAlwaysOnTop		= 0x100,
        kWndStyleResizable			= 0x200,
        kWndStyleNoMenuBar			= 0x400,
        kWndStyleButtonClose		= 0x10000,
        kWndStyleButtonMin			= 0x20000,
        kWndStyleButtonMax			= 0x40000,
        kWndStyleZoomControl        = 0x80000,
        kStyleHasBeenSpecified      = 0x80000000
    };

    public enum MailCalculations
    {
        /// <summary>
        /// Members count up from 0, which makes kSMTPPassword equal to 11.
        /// </summary>
        kToCalculation = 0,
        kCCCalculation,
        kBCCCalculation,
        kSubjectCalculation,
        kMessageCalculation,
        kSMTPNameDescription,
        kSMTPEmailAddr,
        kSMTPReplyAddr,
        kSMTPServer,
        kSMTPPort,
        kSMTPUserName,
        kSMTPPassword
    };

    public enum MailSettings
    {
        /// <summary>
        /// Members count up from 0, which makes kOauthProvider equal to 8.
        /// </summary>
        kToCollectAcrossFS = 0,
        kCCCollectAcrossFS,
        kBCCCollectAcrossFS,

        kSendMultiple,
        kSendViaSMTP,
        kEncryptionType,

        kAuthenticationType,
        kSendViaOAuthAuthentication,
        kOauthProvider
    };

    public enum ManageContainersUI_Panels
    {
        /// <summary>
        /// -1 marks no tab, while the valid tabs run from 0.
        /// </summary>
        kInvalidTab = -1, 
        kBaseDirectoriesTab = 0, 
        kThumbnailSettingsTab = 1, 
        kTabOverflow = 2
    };
}
