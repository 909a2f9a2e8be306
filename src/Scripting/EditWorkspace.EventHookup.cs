/*
 * Connects the script workspace window's menus, buttons, search boxes, trees, rename box and
 * splitter to this class's handler methods once WPF initialization completes. OnInitialized lets
 * the base class finish, then calls HookUpLayoutEvents, which only subscribes handlers and holds
 * no state of its own.
 */
using System;
using System.CodeDom.Compiler;
using System.Runtime;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.Versioning;
using System.Windows.Threading;
using System.Windows.Interop;

using WindowsUI.Common;


namespace WindowsUI.Scripting
{
	public partial class EditWorkspace : FMWindow
	{
		/// <summary>
		/// Subscribing here ties handler setup to the window's one-time initialization, so each
		/// handler is attached once per window instance.
		/// </summary>
		protected override void OnInitialized(EventArgs e)
		{
			// The base call raises the Initialized event, so its listeners run before any of these
			// handlers are attached.
			base.OnInitialized(e);
			HookUpLayoutEvents();
		}

		/// <summary>
		/// Every subscription uses += and none is removed here. Calling this a second time would
		/// make each handler run twice per event.
		/// </summary>
		private void HookUpLayoutEvents()
		{
			mainMenu.GotFocus += mainMenu_GotFocus;
			mainMenuEdit.SubmenuOpened += mainMenuEdit_SubmenuOpened;
			mainMenuView.SubmenuOpened += mainMenuView_SubmenuOpened;
			menuMainCompatibilityAll.Click += menuCompatibilityAll_Click;
			menuMainCompatibilityMacintosh.Click += menuCompatibilityMacintosh_Click;
			menuMainCompatibilityWindows.Click += menuCompatibilityWindows_Click;
			menuMainCompatibilityServer.Click += menuCompatibilityServer_Click;
			menuMainCompatibilityIOS.Click += menuCompatibilityIOS_Click;
			menuMainCompatibilityCWP.Click += menuCompatibilityCWP_Click;
			menuMainCompatibilityWebDirect.Click += menuCompatibilityWebDirect_Click;
			menuMainPreferences.Click += menuPreferences_Click;
			mainMenuWindow.SubmenuOpened += mainMenuWindow_SubmenuOpened;

			buttonCompatibility.Click += buttonCompatibility_Click;
			comboCompatibility.DropDownClosed += comboCompatibility_DropDownClosed;
			buttonPromote.Click += buttonPromote_Click;
			buttonOK.Click += buttonOK_Click;
			// Save and OK share one handler, so both buttons act the same.
			buttonSave.Click += buttonOK_Click;
			buttonCancel.Click += buttonCancel_Click;
			// Click is used rather than Checked or Unchecked because Click is raised by user
			// interaction and not when IsChecked is set from code.
			checkboxRunWithFullAccess.Click += checkboxRunWithFullAccess_Click;

			manageScriptsGrid.MouseDown += manageScriptsGrid_MouseDown;
			manageScriptsGrid.PreviewKeyDown += manageScriptsGrid_PreviewKeyDown;

			// Preview events tunnel, so these handlers see focus, text and key input before the
			// TextBox processes it and can mark it handled.
			scriptsFind.PreviewGotKeyboardFocus += scriptsFind_PreviewGotKeyboardFocus;
			scriptsFind.TextChanged += scriptsFind_TextChanged;
			scriptsFind.KeyDown += scriptsFind_KeyDown;
			scriptsFind.PreviewTextInput += scriptsFind_PreviewTextInput;
			scriptsFind.PreviewMouseRightButtonUp += scriptsFind_PreviewMouseRightButtonUp;
			scriptsFind.GotKeyboardFocus += scriptsFind_GotKeyboardFocus;
			scriptsFind.LostKeyboardFocus += scriptsFind_LostKeyboardFocus;
			imgKillSearchFind.MouseUp += imgKillSearchFind_MouseUp;

			scriptsTree.PreviewGotKeyboardFocus += scriptsTree_PreviewGotKeyboardFocus;
			scriptsTree.SelectionChanged += scriptsTree_SelectionChanged;
			scriptsTree.MouseUp += scriptsTree_MouseUp;
			// Both the Preview (tunneling) and the plain (bubbling) drag events are subscribed.
			// For one drop, PreviewDrop runs before Drop, and the same order holds for enter and
			// over.
			scriptsTree.Drop += scriptsTree_Drop;
			scriptsTree.DragOver += scriptsTree_DragOver;
			scriptsTree.MouseDown += scriptsTree_MouseDown;
			scriptsTree.DragEnter += scriptsTree_DragEnter;
			scriptsTree.PreviewDragEnter += scriptsTree_PreviewDragEnter;
			scriptsTree.PreviewDragLeave += scriptsTree_PreviewDragLeave;
			scriptsTree.PreviewDragOver += scriptsTree_PreviewDragOver;
			scriptsTree.PreviewDrop += scriptsTree_PreviewDrop;
			scriptsTree.KeyUp += scriptsTree_KeyUp;
			scriptsTree.SizeChanged += scriptsTree_SizeChanged;
			// TreeView has no CLR ScrollChanged event. AddHandler catches the routed event as it
			// bubbles up from the ScrollViewer inside the tree's template.
			scriptsTree.AddHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler(scriptsTree_ScrollChanged));
			scriptsTree.PreviewKeyDown += scriptsTree_PreviewKeyDown;

			renameScript.PreviewKeyDown += renameScript_PreviewKeyDown;
			renameScript.PreviewMouseRightButtonUp += renameScript_PreviewMouseRightButtonUp;
			renameScript.PreviewKeyUp += renameScript_PreviewKeyUp;
			renameScript.TextChanged += renameScript_TextChanged;

			// DragCompleted fires once when the splitter is released, not on each movement.
			leftSplitter.DragCompleted += leftSplitter_DragCompleted;

			fabricGrid.MouseDown += fabricGrid_MouseDown;
			buttonSmallCompatibility.Click += buttonCompatibilitySmall_Click;

			libraryGrid.PreviewKeyDown += libraryGrid_PreviewKeyDown;
			libraryGrid.MouseDown += libraryGrid_MouseDown;
			addToFavorites.Click += addToFavorites_Click;
			sortLibrary.Click += sortLibrary_Click;
			imgKillLibraryFind.MouseUp += imgKillLibraryFind_MouseUp;

			libraryFind.TextChanged += libraryFind_TextChanged;
			libraryFind.PreviewGotKeyboardFocus += libraryFind_PreviewGotKeyboardFocus;
			libraryFind.KeyDown += libraryFind_KeyDown;
			libraryFind.PreviewMouseRightButtonUp += libraryFind_PreviewMouseRightButtonUp;
			libraryFind.PreviewKeyDown += libraryFind_PreviewKeyDown;
			libraryFind.GotKeyboardFocus += libraryFind_GotKeyboardFocus;
			libraryFind.LostKeyboardFocus += libraryFind_LostKeyboardFocus;

			libraryTree.SelectionChanged += libraryTree_SelectionChanged;
			libraryTree.PreviewKeyDown += libraryTree_PreviewKeyDown;
			libraryTree.KeyUp += libraryTree_KeyUp;
			// The tunneling PreviewMouseDown reaches this handler before tree items process the
			// press.
			libraryTree.PreviewMouseDown += libraryTree_PreviewMouseDown;
			libraryTree.PreviewGotKeyboardFocus += libraryTree_PreviewGotKeyboardFocus;

			externalHelp.Click += externalHelp_Click;
		}
	}
}
