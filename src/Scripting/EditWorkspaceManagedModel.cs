using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace WindowsUI.Scripting
{
    public enum WorkspaceType
    {
        kMain,
        kSecondaryWindow,
        kModal,
        kButtonModal
    };

    /// <summary>
    /// Mixes notifications with two direct requests. Values are implicit, so kMinimize is 9 and
    /// kBringToFront 10, and inserting a member shifts both.
    /// </summary>
    public enum WorkspaceCommand
    {
        kCatalogChangeNotification,         // the library has changed (items may have been deleted/renamed etc)
        kUpdateColorsNotification,               // general colors changed
        kPromoteNotification,               // item promoted to library
        kClosingWorkspaceNotification,       // workspace is closing
        kFavoritesUpdatedNotification,      // favorites have been updated
        kScriptListUpdatedNotification,     // the script list has changed
        kScriptNewlyDirtyNotification,      // a script that was previously not dirty is now dirty
        kScriptRevertedNotification,        // a script was clean, or reverted to clean
        kUpdateMainWorkspaceNotification,        // the main edit script has changed
        kMinimize,                          // minimize
        kBringToFront                       // brings main workspace forward regardless of where it is
    };

    /// <summary>
    /// kDialog keeps its slot while deprecated. Removing it would move kScript from 4 to 3 and
    /// shift every later member with it.
    /// </summary>
    public enum ParameterType
    {
        kOnOff,
        kPopup,
        kCalc,
        kDialog,    // deprecated
        kScript,
        kVariable,
        kText,
        kComment,           // FMS13: variable comments are meant as comments on the associated step
        kLabel,             // FMS18: new for 17 for script steps with no expression associated with them
        kSeparator,		// visual separator here
        kPlus               // extra space here
    };

    public enum ParameterDialogType
    {
        kDialogFieldPicker, // FMS18 -- fieldpicker
        kDialogFilePicker,
        kDialogCalculation,
        kDialogScriptPicker,
        kStepSpecificDialog
    };

    public enum ScriptItemType
    {
        Script,
        Folder,
        Separator
    }

    //--------------------------------------------------------------------
    public interface IEditWorkspaceManagedModel : IModelessBase
    {
        IScripting GetScriptingModel();

        // script views
        IScriptView[] GetStoredScriptViews();
        IScriptView[] GetScriptViews();
        void SetSelectedScriptView(IScriptView selectedScriptView);
        bool IsSelectedScriptView(IScriptView selectedScriptView);
        void SetPreviewScriptView(IScriptView previewScriptView);
        bool IsPreviewScriptView(IScriptView previewScriptView);
        IScriptView CreateScriptView(IScriptNode node, bool inTab, bool highlightProblems);
        void CreateSecondaryWindow(IScriptView view);

        bool HasGlobalAccess();
        /// <summary>
        /// keepView defaults to null, so a call without it names no view to keep.
        /// </summary>
        bool CanCloseAllScripts(IScriptView keepView = null);
        void CloseScriptView(IScriptView view);
        bool CloseWorkspace();
        IScriptView GetScriptView(IScriptNode node);

        // script nodes
        IScriptNode[] GetScriptNodes(string text, bool openFolders);
        IScriptNode[] GetProblemScriptNodes();
        IScriptNode[] GetNewItemsNodes();
        void SelectScriptNodes(ISelectedNodes nodes);

        bool CanExecuteCommand(ScriptNodeCommand command);
        string GetCommandText(ScriptNodeCommand command);
        IError ExecuteCommand(ScriptNodeCommand command);
        bool MoveSelectedScriptNodes(IScriptNode parent, int targetIndex);

        /// <summary>
        /// moveToTab defaults to false, and that default is compiled into each call site.
        /// </summary>
        bool IsInWindow(IScriptView view, bool moveToTab = false);
        string GetTitle(IScriptView view = null);
        bool CanInteract();

        // problem steps
        bool GetProblemStepIndexesForScript(IScriptView scriptView, ref short[] intoHere);
        /// <summary>
        /// GetProblemStepIndexesForScript above takes its array by ref, so the implementation may
        /// hand back a different array than the one passed in. The indexes are short, capping them
        /// at 32767.
        /// </summary>
        void ComputeStepIndexesForScript(IScriptView scriptView);
        void UpdateScriptViews(IScriptView[] scriptviews);
    }

    //--------------------------------------------------------------------
    public interface IWindow
    {
        string GetName();
        bool IsActive();
        void Activate();
    }

    /// <summary>
    /// Values are implicit from vNone at 0 through vExternalPlugInScriptStep at 186, and the number
    /// in each trailing comment must stay equal to the real value. Obsolete and DoNotReuse members
    /// keep their slots so no later value moves. Removing one would renumber every step after it.
    /// </summary>
    public enum verbType {
        vNone,						//		0			
        vExecScript,				//		1			Perform Script
        vGotoNextRec,				//		2			Go to Record
        vGotoPrevRec,				//		3			Go to Record
        vGotoNextFld,				//		4			Go to Field
        vGotoPrevFld,				//		5			Go to Field
        vGotoLayout,				//		6			Go to Layout
        vNewRec,					//		7			New Record/Request
        vDupRec,					//		8			Duplicate Record/Request
        vDelRec,					//		9			Delete Record/Request
        vDelAllRecs,				//		10			Delete All Records
        vPasteIndex,				//		11			Paste Field Contents
        vInsertLast,				//		12			Insert Field Contents (Legacy)
        vInsertDate,				//		13			Insert Current Date
        vInsertTime,				//		14			Insert Current Time
        vReplaceFld,				//		15			Replace Field Contents
        vGotoRecord,				//		16			Go to Record
        vGotoFld,					//		17			Go to Field
        vSpellSel,					//		18			Spell Check Selection
        vSpellRec,					//		19			Spell Check Record
        vSpellFound,				//		20			Spell Check Found Set
        vUnsort,					//		21			Set Selection To Last
        vFind,						//		22			Constrain/Set Found Set
        vFindAll,					//		23			Constrain/Set Found Set
        vRefind,					//		24			Constrain/Set Found Set
        vOmit,						//		25			Omit Record
        vOmitMult,					//		26			Omit Multiple Records
        vFindOmit,					//		27			Omit Only
        vExecFind,					//		28			Perform Find/Replace
        vTogStatus,					//		29			Show/Hide Tool Bar
        vTogListView,				//		30			(Obsolete) Toggle List View
        vAdjustWindow,				//		31			Adjust Window
        vHelp,						//		32			Open/Close Help
        vOpen,						//		33			Open File
        vClose,						//		34			Close File
        vImport,					//		35			Import Records
        vExport,					//		36			Export Records
        vSaveAs,					//		37			Save a Copy As
        vDefineFld,					//		38			Manage Database
        vSort,						//		39			Constrain/Set Found Set
        vRelookupFld,				//		40			Relookup? Field Contents
        vPreview,					//		41			Preview Mode
        vPageSetup,					//		42			Page Setup
        vPrint,						//		43			Print
        vQuit,						//		44			Quit Application
        vUndoRedo,					//		45			**undo**/**redo**
        vCut,						//		46			Cut
        vCopy,						//		47			Copy
        vPaste,						//		48			Paste
        vClear,						//		49			Clear
        vSelectAll,					//		50			Select All
        vRevert,					//		51			Revert/Cancel Find  
        vFindOrRefind,				//		52			(obsolete) remapped to vFind selectBehavior=inherit
        vSortByColumn,				//		53			sort step with showDialog=false
        vShowQuickFind,				//		54			runs FMDialog::showQuickFind in moreless show interface
        vBrowse,					//		55			Switch to Browse Mode
        vImportPict,				//		56			(Obsolete)
        vSendAEvent,				//		57			Send External AppleScript (Obsolete)
        vReserialize,				//		58			Reserializes matching fields
        vImportMovie,				//		59			(Obsolete)
        vInsertName,				//		60			Insert Field Contents (Translated)
        vPasteLiteral,				//		61			Insert Field Contents
        vPauseResume,				//		62			Pause/Resume
        vSendMail,					//		63			Send Mail
        vDDEExecute,				//		64			Send External MiraLor Event
        vDial,						//		65			Dial Phone (Obsolete)
        vSpeak,						//		66			Send External MiraLor Event (Obsolete)
        vSendAppleScript,			//		67			Send external AppleScript or Send External MiraLor Event
        vIf,						//		68
        vElse,						//		69
        vEndIf,						//		70
        vLoop,						//		71
        vExitLoopIf,				//		72
        vEndLoop,					//		73			
        vGoToRelatedRecord,			//		74
        vExitRecord,				//		75
        vSetField,					//		76
        vPasteResult,				//		77			Paste results of "evaluate from tables" by index at runtime
        vObsoleteDoNotReuse2,		//		78			this slot was Installed OnFileOpen. It can be reused now. Fix OpenScriptMaker.cpp
        vFreezeWindow,				//		79			FREEZE WINDOW	
        vRefreshWindow,				//		80			REFRESH WINDOW	
        vScrollWindow,				//		81			GO TO FIELD		
        vNewFile,					//		82			NEW DATABASE
        vChangePassword,			//		83			CHANGE PASSWORD
        vSetMultiUser,				//		84			ENABLE MULTI-USER
        vSetDisableUserAbort,		//		85			DISABLE USER ABORT	
        vSetErrorCapture,			//		86			SET ERROR LOGGING
        vShowCustomDialog,			//		87
        vOpenScriptMaker,			//		88
        vComment,					//		89
        vHaltScript,				//		90			ACE Verb a.k.a. "ExitApplication"
        vReplace,					//		91
        vTogTextRuler,				//		92
        vBeep,						//		93			BEEP
        vSetUseSystemFormats,		//		94			SET USE SYSTEM FORMATS
        vRecover,					//		95			(Has Special Script Step)
        vObsoleteDoNotReuse3,		//		96			previously mapped to FMScriptVerb::kVerb_FMI_TestModifierPerOS
        vZoomLevel,					//		97
        vCopyAllRecs,				//		98			(OBSOLETE - remapped to FMScriptVerb::kVerb_Duplicate with selectBehavior==inherit by FMScriptStepHandler::MaybeResetScriptStep())
        vGotoPortalRow,				//		99
        vDefineRelationships,		//		100
        vCopyRec,					//		101
        vFlushCache,				//		102
        vExitScript,				//		103
        vDeletePortalRow,			//		104
        vOpenAppPrefs,				//		105
        vCorrectWord,				//		106
        vSpellOptions,				//		107
        vSelectDict,				//		108
        vEditDict,					//		109			(OBSOLETE - remapped to FMScriptVerb::kVerb_Noop_DoesNothing)
        vObsoleteDoNotReuse1,		//		110			(OBSOLETE - remapped to FMScriptVerb::kVerb_Noop_DoesNothing)
        vOpenURL,					//		111			(This is new for FMS 6)
        vOpenDefineValueLists,		//		112			(This is new for FMS 6)
        vOpenSharing,				//		113			(This is new for FMS 6)
        vOpenDocPrefs,				//		114			(This is new for FMS 6)
        vAllowToolbars,				//		115			(This is new for FMS 6)
        vSetNextSerialValue,		//		116			(This is new for FMS 6)
        vExecuteSQL,				//		117			(This is new for FMS 6)
        vOpenHosts,					//		118			(This is new for FMS 6)
        vMoveResizeWindow,			//		119			(This is new for FMS 6)
        vArrangeWindows,			//		120			(This is new for FMS 6)
        vCloseWindow,				//		121			(This is new for FMS 6)
        vCreateNewWindow,			//		122			(This is new for FMS 6)
        vSelectWindow,				//		123			(This is new for FMS 6)
        vSetWindowTitle,			//		124			(This is new for FMS 6)
        vElseIf,					//		125			(This is new for FMS 6)
        vExecuteConstrainFind,		//		126			(This is new for FMS 6)
        vExecuteExtendFind,			//		127			(This is new for FMS 6)
        vPerformFindReplace,		//		128			(This is new for FMS 6)
        vOpenFindReplace,			//		129			(This is new for FMS 6)
        vSetSelection,				//		130			(This is new for FMS 6)
        vInsertFile,				//		131			(This is new for FMS 6)
        vExportFieldContents,		//		132			(This is new for FMS 6)
        vOpenRecord,				//		133			(This is new for FMS 6)
        vAddAccount,				//		134			(This is new for FMS 6)
        vDeleteAccount,				//		135			(This is new for FMS 6)
        vResetAccount,				//		136			(This is new for FMS 6)
        vEnableAccount,				//		137			(This is new for FMS 6)
        vReLogin,					//		138			(This is new for FMS 6)
        vConvertFile,				//		139			(This is new for FMS 6)
        vOpenDefineDataSources,		//		140			(This is new for FMS 6)
        vSetVariable,				//		141			(This is new for FMS 7)
        vInstallMenuSet,			//		142			(This is new for FMS 7)
        vSaveAsExcel,				//		143			(This is new for FMS 7)
        vSaveAsPDF,					//		144			(This is new for FMS 7)
        vGoToObject,				//		145			(This is new for FMS 7)
        vSetWebViewer,				//		146			(This is new for FMS 7)
        vSetFieldByName,			//		147			(This is new for FMS 7)
        vInstallOnTimerScript,		//		148			(This is new for FMS 7)
        vOpenManageSavedFinds,		//		149			(This is new for FMS 8 - Oberon - has special script step)
        vQuickFind,					//		150			(This is new for FMS 8 - Oberon)
        vOpenManageLayouts,			//		151			(This is new for FMS 8 - Oberon - has special script step)
        vSaveAsReferenceFile,		//		152			(This is new for FMS 9 - Jaguar)
        vAbout,						//		153			(This is new for FMS 9 - Jaguar)
        vSortRecordsByField,		//		154			(This is new for FMS 10 - Puma - has special script step)
        vFindMatchingRecords,		//		155			(This is new for FMS 10 - Puma)
        vOpenManageContainers,		//		156			(This is new for FMS 10 - Puma - has special script step)
        vInstallFile,				//		157			(This is new for FMS 10 - Puma)
        vInsertPDF,					//		158			(This is new for FMS 10 - Puma)
        vInsertAudioVideo,			//		159			(This is new for FMS 10 - Puma)
        vInsertFromURL,				//		160			(This is new for FMS 10 - Puma)
        vInsertFromDevice,			//		161			(This is new for FMS 10 - Puma)
        vOpenCloud,					//		162			(This is new for FMS 10 - Puma)
        vCloudSignOut,				//		163			(This is new for FMS 10 - Puma)
        vPerformScriptOnHost,		//		164			(This is new for FMS 10 - Puma)
        vOpenManageThemes,			//		165			(This is new for FMS 10 - Puma)
        vTogMenubar,				//		166			(This is new for FMS 10 - Puma)
        vRefreshObject,				//		167			(This is new for FMS 10 - Puma)
        vSetLayoutObjectAnimation,	//		168			(This is new for FMS 10 - Puma)
        vClosePopover,				//		169			(This is new for FMS 10 - Puma)
        vCloudUpload,				//		170			(This is new for FMS 10 - Puma)
        vCloudManage,				//		171			(This is new for FMS 10 - Puma)
        vServerUpload,				//		172			(This is new for FMS 15 - denali)
        vObsoleteDoNotReuse4,		//		173			(this slot was FieldControlAction. It can be reused now))
        vTogTouchKeyboard,			//		174			(This is new for FMI - FMI - has special script step)
        vPerformWebScript,			//		175			(This is new for FMI - MiraLor 15)
        vSetAllowedOrientations,	//		176			(This is new for FMI - MiraLor 16)
        vAVPlayerPlay,				//		177			(This is new for FMI - FMI - has special script step)
        vAVPlayerSetPlaybackState,	//		178			(This is new for FMI - FMI - has special script step)
        vAVPlayerSetOptions,		//		179			(This is new for FMI - FMI - has special script step)
        vRefreshPortal,				//		180			(This is new for FMS 17 - Nagoya)
        vGetDirectory,				//		181			(This is new for FMS 17 - Nagoya)
        vTruncateTable,				//		182			(This is new for FMS 18 - Cheetah)
        vOpenWelcomeUI,				//		183			mobile app, "iOS: go to welcome UI"
        vOpenStarterSolutions,		//		184			runs FTI, mobile/pro "open starter solutions page"
        vInstallMonitorRegion,		//		185			iOS "Notify With Sound"; installs a MiraLor plugin as long as Script Triggers are active
        /// <summary>
        /// The value 186 is the first one for external plug-in steps. Nothing is named from 187 to
        /// 206, so casting an int in that range gives an unnamed value for which Enum.IsDefined
        /// returns false.
        /// </summary>
        vExternalPlugInScriptStep,  //		186 and beyond	(this is the first place that the executable knows about any "external" plugIn steps).

        /// <summary>
        /// This value is pinned explicitly, so members added above it do not move it.
        /// </summary>
        vRevertTransaction = 207,

        /// <summary>
        /// This is an alias sharing 207 with vRevertTransaction. For that value ToString may return
        /// either name, and a switch cannot list both as separate cases.
        /// </summary>
        vMaxSteps = vRevertTransaction
    };
}
