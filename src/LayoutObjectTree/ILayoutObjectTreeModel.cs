/*
 * Declares an object type enum, a filter menu entry struct and the model behind a layout object
 * tree. Objects are identified by UInt64 keys. GetRootKey starts the walk,
 * NumberOfChildrenOfObject with ChildOfParentAt steps down, and GetParent steps up. Filtering,
 * search, visibility, clipboard commands, hiding and selection act on these keys. Drops are
 * checked with ValidateDrop and applied with ReorderObjects or the group and container calls.
 */
using System;
using System.Diagnostics.Eventing.Reader;

namespace WindowsUI.LayoutObjectTree
{
    /// <summary>
    /// Values are explicit and contiguous from 0 to 28, so each member's number matches its
    /// declared position.
    /// </summary>
    public enum LayoutObjectType
    {
    kNoType = 0,
    kFieldType = 1,
    kTextType = 2,
    kGraphicType = 3,
    kLineType = 4,
    kRectType = 5,
    kRRectType = 6,
    kOvalType = 7,
    kGroupType = 8,
    kPortalType = 9,
    kButtonType = 10,
    kTabType = 11,
    kTabPanelType = 12,
    kExternalType = 13,
    kPopoverButtonType = 14,
    kPopoverType = 15,
    kDotType = 16,
    kDotPanelType = 17,
    kSegmentedBarType = 18,
    kChartType = 19,
    kFieldEditBoxType = 20,
    kFieldDropDownListType = 21,
    kFieldPopUpMenuType = 22,
    kFieldCheckboxSetType = 23,
    kFieldRadioButtonSetType = 24,
    kFieldDropDownCalendarType = 25,
    kFieldSecureTextType = 26,
    kFieldContainerType = 27,
    kGroupedButtonType = 28
    }

    /// <summary>
    /// Pairs a LayoutObjectType with its title; GetFilterMenuItems returns an array of these.
    /// </summary>
    public struct FilterMenuItem
    {
    public LayoutObjectType Type;
    public String Title;
    }

    public interface ILayoutObjectTreeModel: IModelessBase
	{
	string GetObjectDisplayName(UInt64 key);
	string GetObjectName(UInt64 key);
	LayoutObjectType GetObjectType(UInt64 key);
	bool GetObjectExpansionPref(UInt64 key);
	void SetObjectExpansionPref(UInt64 key, bool value);
	bool ObjectAllowsRenaming(UInt64 key);
	bool ChangeObjectName(UInt64 key, string newName);

	bool CanExecuteConditionalFormatting();
	void ExecuteConditionalFormatting();
	bool CanExecuteSetScriptTrigger();
	void ExecuteSetScriptTrigger();
	bool CanExecuteCreateAddon();
	void ExecuteCreateAddon();
	/// <summary>
	/// The root key is where a tree walk begins.
	/// </summary>
	UInt64 GetRootKey();
	int NumberOfChildrenOfObject(UInt64 key);
	/// <summary>
	/// index is an int position under the given parent key.
	/// </summary>
	UInt64 ChildOfParentAt(UInt64 parentKey, int index);
	bool IsObjectInTree(UInt64 key);
	UInt64 GetParent(UInt64 key);

	void ClearFilter();
	bool IsFilterClear();
	/// <summary>
	/// The filter is set one LayoutObjectType at a time, tested with IsFilterSet and reset with
	/// ClearFilter.
	/// </summary>
	void SetFilter(LayoutObjectType type);
	bool IsFilterSet(LayoutObjectType type);
	FilterMenuItem[] GetFilterMenuItems();

	void Search(string filter);
	string GetSearchCriteria();

	bool GetObjectVisibility(UInt64 key);
	/// <summary>
	/// Visibility is read per key but set for an array of keys at once.
	/// </summary>
	void SetObjectVisibility(UInt64[] keys, bool value);
	bool IsObjectVisibilityChangeable(UInt64 key);
	bool AreAllObjectsVisible();
	void ShowAll();

	void CommandCopy();
	void CommandPaste();
	void CommandCut();
	void CommandClear();
	void CommandDuplicate();
	void CommandUndo();
	void CommandRedo();

	/// <summary>
	/// Each hide variant takes the keys to act around, as an array.
	/// </summary>
	void HideOtherObjects(UInt64[] keys);
	void HideOverlappingObjects(UInt64[] keys);
	void HideOverlappingAndUnderlappingObjects(UInt64[] keys);

	void SelectObjects(UInt64[] keys);
	void SelectAll();
	UInt64[]  GetSelectedObjects();

	/// <summary>
	/// Returns a possibly different key array from the keys passed in.
	/// </summary>
	UInt64[]  GetObjectsToDrag(UInt64[] keys);
	bool ShouldDragObjects(UInt64[] keys);
	/// <summary>
	/// Takes the dragged keys, a parent key and an int index; ReorderObjects takes the same three
	/// arguments.
	/// </summary>
	bool ValidateDrop(UInt64[] keys, UInt64 parent, int index);
	void ReorderObjects(UInt64[] keys, UInt64 parent, int index);
	bool CanModifyLayout();

	void CloseWindow();
	void LayoutObjectTreeTabSelected();

	bool IsGroupObject(UInt64 key);  
	bool IsLockedObject(UInt64 key);
	bool IsContainerObject(UInt64 key);
	/// <summary>
	/// These two bool queries test whether a group or container accepts a key.
	/// </summary>
	bool ShouldSubLevelGroupAcceptObject(UInt64 groupKey, UInt64 key);
	bool ShouldContainerAcceptObjectFromDiffGroup(UInt64 containerKey, UInt64 key);
	/// <summary>
	/// Takes a group key and an index, but no object key.
	/// </summary>
	bool AddObjectIntoGroup(UInt64 groupKey, int index);
	bool RemoveObjectFromGroupAndAddIntoContainer(UInt64 groupKey, UInt64 containerKey, int index);
	}
}
