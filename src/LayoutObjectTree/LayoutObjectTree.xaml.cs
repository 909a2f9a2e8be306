/*
 * Shows the layout's objects in a tree view and sends every user action to the host's
 * ILayoutObjectTreeModel. The host attaches a model with SetModel and drops it with Disconnect.
 * Its Refresh and SetSelection calls pass straight to the tree view. Search, filter and Show All
 * first change the model and then rebuild the tree from it. The Show All button is refreshed from
 * the model's AreAllObjectsVisible after rebuilds and visibility changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WindowsUI.LayoutObjectTree
{
	/// <summary>
	/// The Objects tab of the objects pane: a search box, a type filter menu and a Show All button
	/// over the LOTTreeView that shows the layout's objects. Every action goes to the host's
	/// ILayoutObjectTreeModel.
	/// </summary>
	public partial class LayoutObjectTree : UserControl
	{
		private ILayoutObjectTreeModel mModel;
		/// <summary>
		/// True while SetModel writes the model's own criteria into the search box, so
		/// searchBox_TextChanged does not send them back to the model as a new search and rebuild
		/// the tree twice.
		/// </summary>
		private bool mUpdatingSearchBox;

		public LayoutObjectTree()
		{
			InitializeComponent();
			treeView.SelectSearchBox += (sender, e) => searchBox.Focus();
			// No model is set yet, so this leaves the Show All button disabled.
			RefreshShowAllButton();
		}

		public void SetModel(ILayoutObjectTreeModel model)
		{
			mModel = model;
			treeView.Model = model;
			mUpdatingSearchBox = true;
			searchBox.Text = model?.GetSearchCriteria() ?? "";
			mUpdatingSearchBox = false;
			RebuildTree();
		}

		public void Disconnect()
		{
			// Runs before the model is cleared, so a pending rename is committed while the tree
			// view still has the model.
			CommitEditing();
			mModel = null;
			treeView.Model = null;
			RefreshShowAllButton();
		}

		public void RebuildTree()
		{
			treeView.RebuildTreeAsync();
			RefreshShowAllButton();
		}

		public void RefreshItems(ulong[] keys)
		{
			treeView.RefreshItems(keys);
		}

		public void RefreshVisibility(ulong[] keys)
		{
			treeView.RefreshVisibility(keys);
			RefreshShowAllButton();
		}

		public void SetSelection(ulong[] keys)
		{
			treeView.SetSelection(keys);
		}

		public void CommitEditing()
		{
			treeView.CommitRenameIfPending();
		}

		private void RefreshShowAllButton()
		{
			// Enabled only with a model that reports some object hidden; with no model, or with
			// every object shown, it is disabled.
			showAllButton.IsEnabled = mModel != null && !mModel.AreAllObjectsVisible();
		}

		private void LayoutObjectTree_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (IsVisible)
			{
				mModel?.LayoutObjectTreeTabSelected();
			}
		}

		#region Search and filter

		private void searchBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (mModel == null || mUpdatingSearchBox)
			{
				return;
			}
			mModel.Search(searchBox.Text);
			RebuildTree();
		}

		private void searchBox_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			// Down arrow moves from the search box into the tree.
			if (e.Key == Key.Down)
			{
				treeView.Focus();
				treeView.SelectFirstItem();
				e.Handled = true;
			}
		}

		/// <summary>
		/// The filter menu is built from the model each time it opens, so the checks show the
		/// current filter. The entry of type kNoType stands for no filter.
		/// </summary>
		private void filterButton_Click(object sender, RoutedEventArgs e)
		{
			if (mModel == null)
			{
				return;
			}
			filterMenu.Items.Clear();
			foreach (FilterMenuItem item in mModel.GetFilterMenuItems())
			{
				LayoutObjectType type = item.Type;
				MenuItem menuItem = new MenuItem { Header = item.Title };
				// For example, the kNoType entry is checked when the filter is clear, and any
				// other entry only when its own type is set in the filter.
				menuItem.IsChecked = (type == LayoutObjectType.kNoType) ? mModel.IsFilterClear() : mModel.IsFilterSet(type);
				menuItem.Click += (s, args) =>
				{
					// Uses the type captured for this entry, so each item clears or sets the
					// filter for itself and then rebuilds the tree.
					if (type == LayoutObjectType.kNoType)
					{
						mModel.ClearFilter();
					}
					else
					{
						mModel.SetFilter(type);
					}
					RebuildTree();
				};
				filterMenu.Items.Add(menuItem);
			}
			filterMenu.PlacementTarget = filterButton;
			filterMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
			filterMenu.IsOpen = true;
		}

		#endregion

		#region Visibility

		private void showAllButton_Click(object sender, RoutedEventArgs e)
		{
			mModel?.ShowAll();
			RebuildTree();
		}

		private void treeView_LayoutObjectVisibilityChanged(object sender, EventArgs e)
		{
			RefreshShowAllButton();
		}

		#endregion

		#region Edit commands

		private void ModelCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// The Executed handlers below call mModel without a null check; they depend on this
			// returning false once Disconnect has cleared the model.
			e.CanExecute = mModel != null;
		}

		private void Copy_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			mModel.CommandCopy();
		}

		private void Cut_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			mModel.CommandCut();
		}

		private void Paste_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			mModel.CommandPaste();
		}

		private void Clear_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			mModel.CommandClear();
		}

		private void Undo_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			mModel.CommandUndo();
		}

		private void Redo_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			mModel.CommandRedo();
		}

		private void SelectAll_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			mModel.SelectAll();
		}

		#endregion
	}
}
