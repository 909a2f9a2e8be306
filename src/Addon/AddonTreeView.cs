using System;
using System.Windows;
using System.Windows.Controls;

namespace WindowsUI.Addon
{
	/// <summary>
	/// Tree of the installed add-ons: one bold group row per category, with the category's
	/// add-ons under it.
	/// </summary>
	public class AddonTreeView : TreeView
	{
		private AddonTreeViewItem mSelectedItem;

		public AddonTreeView()
		{
			SelectedItemChanged += AddonTreeView_SelectedItemChanged;
			GotKeyboardFocus += (sender, e) => RefreshSelectionState();
			LostKeyboardFocus += (sender, e) => RefreshSelectionState();
			ContextMenuOpening += AddonTreeView_ContextMenuOpening;
		}

		public IAddonSourceModel Model { get; set; }

		/// <summary>
		/// Raised after the rows were rebuilt from the model.
		/// </summary>
		public event EventHandler TreeRebuilt;

		public void RebuildTree()
		{
			mSelectedItem = null;
			Items.Clear();
			if (Model != null)
			{
				Model.GetAddonCategories(true, out string[] categories);
				foreach (string category in categories)
				{
					AddonTreeViewItem group = new AddonTreeViewItem(Model, new AddonInfo { mName = category, mCategory = category }, true);
					group.OwnerTV = this;
					foreach (AddonInfo addon in Model.GetAddonsOfCategory(true, category))
					{
						AddonTreeViewItem item = new AddonTreeViewItem(Model, addon, false);
						item.OwnerTV = this;
						group.Items.Add(item);
					}
					Items.Add(group);
				}
			}
			TreeRebuilt?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Commits a rename in progress on the selected row.
		/// </summary>
		public void CommitEditing()
		{
			mSelectedItem?.CommitAddonName();
		}

		private void AddonTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			AddonTreeViewItem previous = mSelectedItem;
			if (previous != null)
			{
				previous.CommitAddonName();
				previous.SelectionVisualState = AddonTreeViewItem.SelectionState.Default;
				// A committed rename rebuilds the tree, which then holds its own selection.
				if (mSelectedItem != previous)
				{
					return;
				}
			}
			mSelectedItem = e.NewValue as AddonTreeViewItem;
			RefreshSelectionState();
		}

		private void RefreshSelectionState()
		{
			if (mSelectedItem != null && mSelectedItem.SelectionVisualState != AddonTreeViewItem.SelectionState.Editing)
			{
				mSelectedItem.SelectionVisualState = IsKeyboardFocusWithin ? AddonTreeViewItem.SelectionState.ActiveSelection : AddonTreeViewItem.SelectionState.InactiveSelection;
			}
		}

		private void AddonTreeView_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			Common.Helper.FindVisualAncestor<AddonTreeViewItem>(e.OriginalSource as DependencyObject)?.RefreshContextMenu();
		}
	}
}
