using System.Collections.Generic;
using System.ComponentModel;

namespace WindowsUI.ManageLayouts
{
	/// <summary>
	/// Kinds of node that ILayoutNode.GetType() returns; ManageLayouts compares them with ints.
	/// </summary>
	public enum NodeType
	{
		kNodeTypeLayout = 0,
		kNodeTypeFolder = 1
	}

	/// <summary>
	/// One entry of the folder filter combo in Manage Layouts. A null Node stands for an entry that
	/// is no folder (All Folders, the blank separator row, "No Folders").
	/// </summary>
	public class GroupItem
	{
		public GroupItem(ILayoutNode node, string name, bool enabled)
		{
			Node = node;
			GroupName = name;
			IsEnabled = enabled;
		}

		public ILayoutNode Node { get; private set; }
		public string GroupName { get; private set; }
		public bool IsEnabled { get; private set; }
	}

	/// <summary>
	/// One row of the Manage Layouts list: a layout, a folder or a separator, flattened from the
	/// model's tree. Rows of a collapsed folder stay in the list and are hidden by the list's filter
	/// through ShouldBeVisible.
	/// </summary>
	public class LayoutItem : INotifyPropertyChanged
	{
		/// <summary>
		/// Width of one level of indentation, the include-in-menu check box and the folder glyph.
		/// </summary>
		private const double kIndentWidth = 16;
		private const double kCheckboxRight = 26;

		private bool mIsInMenu;
		private bool mIsSelected;
		private bool mExpanded;
		private bool mShouldBeVisible;

		public LayoutItem(ILayoutNode node, LayoutItem parent, bool inMenu, int nodeType, int scriptTotal, string layoutName, string assocTable, string menuSet, int indentLevel, bool selected, bool expanded, bool initVisible)
		{
			Node = node;
			Parent = parent;
			mIsInMenu = inMenu;
			Type = nodeType;
			ScriptTriggerCount = scriptTotal;
			LayoutName = layoutName;
			AssociatedTable = assocTable;
			MenuSet = menuSet;
			IndentationLevel = indentLevel;
			mIsSelected = selected;
			mExpanded = expanded;
			mShouldBeVisible = initVisible;
			Children = new List<LayoutItem>();
		}

		public ILayoutNode Node { get; private set; }
		public LayoutItem Parent { get; private set; }
		public List<LayoutItem> Children { get; private set; }
		public int Type { get; private set; }
		public int ScriptTriggerCount { get; private set; }
		public string LayoutName { get; private set; }
		public string AssociatedTable { get; private set; }
		public string MenuSet { get; private set; }
		public int IndentationLevel { get; private set; }

		public bool IsFolder
		{
			get { return Type == (int)NodeType.kNodeTypeFolder; }
		}

		/// <summary>
		/// The glyph before the name: a triangle for folders, nothing for the other rows.
		/// </summary>
		public string ExpanderGlyph
		{
			get { return IsFolder ? (mExpanded ? "\u25BE" : "\u25B8") : ""; }
		}

		public double IndentWidth
		{
			get { return IndentationLevel * kIndentWidth; }
		}

		/// <summary>
		/// X of the name in the list: check box, indentation, then the folder glyph.
		/// </summary>
		public double TextMarginLeft
		{
			get { return kCheckboxRight + IndentWidth + kIndentWidth; }
		}

		public string ScriptTriggerText
		{
			get { return ScriptTriggerCount > 0 ? "(" + ScriptTriggerCount + ")" : ""; }
		}

		public bool IsOverCheckbox(double x)
		{
			return x <= kCheckboxRight;
		}

		public bool IsInMenu
		{
			get { return mIsInMenu; }
			set { mIsInMenu = value; OnPropertyChanged("IsInMenu"); }
		}

		public bool IsSelected
		{
			get { return mIsSelected; }
			set { mIsSelected = value; OnPropertyChanged("IsSelected"); }
		}

		/// <summary>
		/// Expanding or collapsing a folder shows or hides all rows below it; a row stays hidden
		/// while any folder above it is collapsed.
		/// </summary>
		public bool Expanded
		{
			get { return mExpanded; }
			set
			{
				mExpanded = value;
				UpdateChildrenVisibility();
				OnPropertyChanged("Expanded");
				OnPropertyChanged("ExpanderGlyph");
			}
		}

		public bool ShouldBeVisible
		{
			get { return mShouldBeVisible; }
		}

		private void UpdateChildrenVisibility()
		{
			foreach (LayoutItem child in Children)
			{
				child.mShouldBeVisible = mExpanded && mShouldBeVisible;
				child.UpdateChildrenVisibility();
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		private void OnPropertyChanged(string name)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}
	}
}
