using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Documents;
using WindowsUI.CustomFunctions;

namespace WindowsUI.ManageLayouts
{
	/// <summary>
	/// Interaction logic for ManageLayouts.xaml
	/// </summary>
	public partial class ManageLayouts : FMWindow, INotifyPropertyChanged
	{
		private const int IDD_MANAGE_LAYOUTS = 5031;

		// Item kinds passed to the model when creating new entries
		private const int kNewItemLayout = 1;
		private const int kNewItemFolder = 2;
		private const int kNewItemSeparator = 3;

		public ObservableCollection<GroupItem> Groups { get; set; }		// Combo entries for folders
		public ObservableCollection<LayoutItem> Items { get; set; }		// List of layouts

		/// <summary>
		/// Collection view of the list of the layouts. Used to provide filtering on the search string.
		/// </summary>
		private ICollectionView _ItemsView { get; set; }

		private IManageLayoutsManagedModel mManageLayoutsModel;
		private bool mShuttingDown;

		private bool mIgnoreSelectionChanged;
		private bool mDoubleClickOnCheckBox;
		private bool mShowAllFolders;

		private bool? _isInMenu;             // Is true/false/no-value when the selection is menu/not-menu/mixed
		public bool? IsInMenu
		{
			get { return _isInMenu; }
			set { _isInMenu = value; OnPropertyChanged("IsInMenu"); }
		}

		private ILayoutNode mDropParentNode;    // Used during Drag&Drop only - node of the Folder (or None) being dropped into
		private int mDropChildIndex = -1;       // Used during Drag&Drop only - position in Folder (or None) being dropped into

		private System.Windows.Point mDragStartPoint;
		private bool mMouseDown;
		private bool mAllowDrag;

		private ListViewInsertionAdorner insertionAdorner;      // For the drop indicator

		/// <summary>
		/// Helper object used to delay a call to Search until typing on the search box is finished
		/// </summary>
		private DelayInvoker SearchInvoker { get; set; }

		public ManageLayouts(IManageLayoutsManagedModel model) : base(IDD_MANAGE_LAYOUTS, false, true, true, model)
		{
			mManageLayoutsModel = model;

			Groups = new ObservableCollection<GroupItem>();
			Items = new ObservableCollection<LayoutItem>();

			Title = mManageLayoutsModel.GetTitle();

			InitializeComponent();

			// Set Filter routine
			_ItemsView = CollectionViewSource.GetDefaultView(Items);
			_ItemsView.Filter = new Predicate<object>(LayoutItemFilter);

			// Clean window
			imgKillSearchFind.Visibility = Visibility.Hidden;       // remove element; focus gets lost when moved

			// Check for High Contrast mode
			if (SystemParameters.HighContrast)
			{
				borderRight.ClearValue(Border.BackgroundProperty);
			}
			else
			{
				borderRight.Background = Brushes.White;
			}

			SearchInvoker = new DelayInvoker(Search, this);
			// The search waits for typing to stop only when there are more than 100 items; smaller
			// lists filter right away.
			SearchInvoker.DelayPredicate = () => Items.Count > 100;
		}

		/// <summary>
		/// Used during initialization
		/// </summary>
		private void ManageLayouts_Loaded(object sender, EventArgs e)
		{
			Update(UpdateOptions.All);

			LayoutList.ScrollIntoView(LayoutList.SelectedItem);
			LayoutList.Focus();

			// Resize columns back to previous size
			GridView grid = (GridView)LayoutList.View;
			if (grid.Columns.Count > 0)
			{
				foreach (GridViewColumn column in grid.Columns)
				{
					// A width of NaN means auto size. Such columns take a stored width only when
					// the stored width is not 0.
					if(!column.Width.Equals(Double.NaN))        // Get the column width if it exists
					{
						column.Width = mManageLayoutsModel.ReadColumnWidth(column.Header.ToString(), (int)column.Width); 
					}
					else                                        // Get a default size if the column doesn't have one
					{
						double defaultWidth = mManageLayoutsModel.ReadColumnWidth(column.Header.ToString(), 0);
						if (defaultWidth != 0)
						{
							column.Width = defaultWidth;
						}
					}
				}
			}
		}

		/// <summary>
		/// Shows the Move icon for Drag&Drop
		/// </summary>
		private void ManageLayouts_GiveFeedback(object sender, GiveFeedbackEventArgs e)
		{
			if (e.Effects == DragDropEffects.None && insertionAdorner != null)
			{
				insertionAdorner.ClearFeedback();
			}
		}

		/// <summary>
		/// Handles escape key press during Drag&Drop
		/// </summary>
		private void ManageLayouts_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
		{
			if (e.EscapePressed)
			{
				e.Action = DragAction.Cancel;
			}
		}

		/// <summary>
		/// Non-event. This is used by the items view to check if an item is visible (based just on folders, not on the Search filter)
		/// </summary>
		private bool LayoutItemFilter(object item)
		{
			LayoutItem layoutItem = item as LayoutItem;

			// Return based on if the item should be visible
			return layoutItem.ShouldBeVisible;
		}

		protected void LayoutList_OnPreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Space && LayoutList.SelectedItems.Count > 0)
			{
				// Do checkbox update, otherwise checkbox state will be out of sync
				ILayoutNode[] nodes = new ILayoutNode[LayoutList.SelectedItems.Count];
				for (int i = 0; i < LayoutList.SelectedItems.Count; i++)
				{
					nodes[i] = (LayoutList.SelectedItems[i] as LayoutItem).Node;
				}

				// Space toggles the menu flag for every selected item. A mixed (null) state
				// becomes true; otherwise the current checkbox value is inverted.
				mManageLayoutsModel.SetIncludeInMenu(nodes, (IncludeInMenu.IsChecked == null ? true : !(bool)IncludeInMenu.IsChecked));
				e.Handled = true;

				Update(UpdateOptions.List);
				Update(UpdateOptions.Menu);
			}
			else if (e.Key == Key.Up || e.Key == Key.Down)
			{
				if (LayoutList.SelectedIndex == -1)
				{
					if (e.Key == Key.Up)
					{
						LayoutList.SelectedIndex = LayoutList.Items.Count - 1;
						LayoutList.ScrollIntoView(LayoutList.SelectedItem);
						e.Handled = true;
					}
					else
					{
						LayoutList.SelectedIndex = 0;
						LayoutList.ScrollIntoView(LayoutList.SelectedItem);
						e.Handled = true;
					}
				}
				else if (LayoutList.SelectedIndex > -1 && LayoutList.SelectedIndex < LayoutList.Items.Count)
				{
					// Find the first selected item to determine minimum position
					int firstSelectedPosition = 0;
					int currentLastSelectedPosition = LayoutList.Items.Count - 1;
					// The first and last selected rows bound the block that Ctrl+Up or Ctrl+Down
					// moves as one unit.
					for(int i = 0; i <= currentLastSelectedPosition; i++)
					{
						if(((LayoutItem)LayoutList.Items[i]).IsSelected)
						{
							firstSelectedPosition = i;
							break;
						}
					}

					// Find the last selected item to determine maximum position
					for (int i = currentLastSelectedPosition; i >= 0; i--)
					{
						if (((LayoutItem)LayoutList.Items[i]).IsSelected)
						{
							currentLastSelectedPosition = i;
							break;
						}
					}

					if (e.Key == Key.Up)
					{
						// If either control key is chosen, we are changing the position rather than just moving the selection
						if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
						{
							// Do model move
							if (firstSelectedPosition == 0)
							{
								// With the block already at the top, a Ctrl+Up moves it to
								// position 0 of the root.
								mManageLayoutsModel.MoveSelectedItems(null, 0);
								Update(UpdateOptions.Menu);
								Update(UpdateOptions.List);
								for (int i = 0; i < LayoutList.SelectedItems.Count; i++)
								{
									LayoutItem selectedItem = LayoutList.SelectedItems[i] as LayoutItem;
									// Moved folders are collapsed after the move and the list is
									// rebuilt again, so their children are not shown between the
									// new neighbours.
									if (selectedItem.Node.GetType() == (int)NodeType.kNodeTypeFolder)
									{
										if (selectedItem.Children.Count > 0)
										{
											mManageLayoutsModel.Collapse(selectedItem.Node);
										}
									}
								}
								Update(UpdateOptions.List);
								LayoutList.ScrollIntoView(LayoutList.SelectedItem);
								e.Handled = true;
							}
							else
							{
								// Check for a folder expanded condition
								int upPosition = firstSelectedPosition - 1;
								LayoutItem upItem = LayoutList.Items[upPosition] as LayoutItem;
								LayoutItem firstItem = LayoutList.Items[firstSelectedPosition] as LayoutItem;

								int upItemIndentationLevel = upItem.IndentationLevel;
								int firstItemIndentationLevel = firstItem.IndentationLevel;

								// At the same level, an expanded folder above takes the block as
								// its first child; otherwise the block goes before the item above,
								// in that item's parent.
								if (upItemIndentationLevel == firstItemIndentationLevel)
								{
									if (upItem.Node.GetType() == (int)NodeType.kNodeTypeFolder && upItem.Expanded)
									{
										mManageLayoutsModel.MoveSelectedItems(upItem.Node, 0);
									}
									else
									{
										ILayoutNode newParentNode = (upItem.Parent == null ? null : upItem.Parent.Node);
										mManageLayoutsModel.MoveSelectedItems(newParentNode, GetRelativeChildIndex(newParentNode, Items.IndexOf(upItem)));
									}
								}
								else if(upItemIndentationLevel > firstItemIndentationLevel)
								{
									LayoutItem grandParent = upItem.Parent;
									// The item above is deeper, so the block walks up to the
									// ancestor at the block's own level and is appended as that
									// ancestor's last child.
									while(grandParent.IndentationLevel > firstItemIndentationLevel)
									{
										grandParent = grandParent.Parent;
									}
									ILayoutNode newParentNode = grandParent.Node;
									mManageLayoutsModel.MoveSelectedItems(newParentNode, grandParent.Children.Count);
								}
								else
								{
									ILayoutNode newParentNode = (upItem.Parent == null ? null : upItem.Parent.Node);
									mManageLayoutsModel.MoveSelectedItems(newParentNode, GetRelativeChildIndex(newParentNode, Items.IndexOf(upItem)));
								}

								// Update Model
								Update(UpdateOptions.Menu);
								Update(UpdateOptions.List);
								for (int i = 0; i < LayoutList.SelectedItems.Count; i++)
								{
									LayoutItem selectedItem = LayoutList.SelectedItems[i] as LayoutItem;
									if (selectedItem.Node.GetType() == (int)NodeType.kNodeTypeFolder)
									{
										if (selectedItem.Children.Count > 0)
										{
											mManageLayoutsModel.Collapse(selectedItem.Node);
										}
									}
								}
								Update(UpdateOptions.List);
								LayoutList.ScrollIntoView(LayoutList.SelectedItem);

								// Update UI
								e.Handled = true;
							}
							
						}
						else
						{
							// A plain arrow key moves a single selection to the row above or below
							// the whole selected block, clamped to the ends of the list.
							LayoutList.SelectedIndex = (firstSelectedPosition - 1 >= 0 ? firstSelectedPosition - 1 : 0);
							LayoutList.ScrollIntoView(LayoutList.SelectedItem);
							e.Handled = true;
						}
					}
					else
					{
						// If either control key is pressed, we are changing the position rather than just moving the selection
						if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
						{
							// Do model move
							if (currentLastSelectedPosition == LayoutList.Items.Count - 1)
							{
								LayoutItem lastItem = LayoutList.Items[currentLastSelectedPosition] as LayoutItem;

								LayoutItem lastItemParent = lastItem.Parent;
								// At the very bottom, Ctrl+Down lifts the block one level out of
								// its folder and places it after that folder; at root level it
								// stays just after the last item.
								ILayoutNode newParentNode = (lastItemParent == null ? null : lastItemParent.Parent == null ? null : lastItemParent.Parent.Node);
								int insertPosition = 0;
								if(lastItemParent == null)
								{
									insertPosition = Items.IndexOf(lastItem);
								}
								else
								{
									insertPosition = Items.IndexOf(lastItemParent);
								}
								mManageLayoutsModel.MoveSelectedItems(newParentNode, GetRelativeChildIndex(newParentNode, insertPosition) + 1);
								Update(UpdateOptions.Menu);
								Update(UpdateOptions.List);
								for (int i = 0; i < LayoutList.SelectedItems.Count; i++)
								{
									LayoutItem selectedItem = LayoutList.SelectedItems[i] as LayoutItem;
									if (selectedItem.Node.GetType() == (int)NodeType.kNodeTypeFolder)
									{
										if (selectedItem.Children.Count > 0)
										{
											mManageLayoutsModel.Collapse(selectedItem.Node);
										}
									}
								}
								Update(UpdateOptions.List);
								LayoutList.ScrollIntoView(LayoutList.SelectedItem);
								e.Handled = true;
							}
							else
							{
								// Check for a folder expanded condition
								int downPosition = currentLastSelectedPosition + 1;
								LayoutItem downItem = LayoutList.Items[downPosition] as LayoutItem;
								LayoutItem lastItem = LayoutList.Items[currentLastSelectedPosition] as LayoutItem;

								int downItemIndentationLevel = downItem.IndentationLevel;
								int lastItemIndentationLevel = lastItem.IndentationLevel;

								if (downItemIndentationLevel == lastItemIndentationLevel)
								{
									// At the same level, an expanded folder below takes the block
									// as its first child; otherwise the block goes after the item
									// below, in that item's parent.
									if (downItem.Node.GetType() == (int)NodeType.kNodeTypeFolder && downItem.Expanded)
									{
										mManageLayoutsModel.MoveSelectedItems(downItem.Node, 0);
									}
									else
									{
										ILayoutNode newParentNode = (downItem.Parent == null ? null : downItem.Parent.Node);
										mManageLayoutsModel.MoveSelectedItems(newParentNode, GetRelativeChildIndex(newParentNode, Items.IndexOf(downItem)) + 1);
									}
								}
								else if (downItemIndentationLevel < lastItemIndentationLevel)
								{
									// The next row is shallower, so the block leaves its folder
									// and goes right after that folder, in the folder's own
									// parent.
									LayoutItem lastParent = lastItem.Parent;
									ILayoutNode newParentNode = (lastParent.Parent == null ? null : lastParent.Parent.Node);
									mManageLayoutsModel.MoveSelectedItems(newParentNode, GetRelativeChildIndex(newParentNode, Items.IndexOf(lastParent)) + 1);
								}
								else
								{
									// Should be a child, but we need the array insertion point, not "ChildPosition"
									LayoutItem lastParent = lastItem.Parent;
									ILayoutNode newParentNode = ((lastParent == null) ? null : ((lastParent.Parent == null) ? null : lastParent.Parent.Node));
									mManageLayoutsModel.MoveSelectedItems(newParentNode, GetRelativeChildIndex(newParentNode, Items.IndexOf(lastItem)));
								}
								
								// Update Model
								Update(UpdateOptions.Menu);
								Update(UpdateOptions.List);
								for (int i = 0; i < LayoutList.SelectedItems.Count; i++)
								{
									LayoutItem selectedItem = LayoutList.SelectedItems[i] as LayoutItem;
									if (selectedItem.Node.GetType() == (int)NodeType.kNodeTypeFolder)
									{
										if (selectedItem.Children.Count > 0)
										{
											mManageLayoutsModel.Collapse(selectedItem.Node);
										}
									}
								}
								Update(UpdateOptions.List);
								LayoutList.ScrollIntoView(LayoutList.SelectedItem);

								// Update UI
								e.Handled = true;
							}
						}
						else
						{
							LayoutList.SelectedIndex = ((currentLastSelectedPosition + 1 <= LayoutList.Items.Count - 1) ? currentLastSelectedPosition + 1 : LayoutList.Items.Count - 1);
							LayoutList.ScrollIntoView(LayoutList.SelectedItem);
							e.Handled = true;
						}
					}
				}
			}
		}

		/// <summary>
		/// Handles Updates from the Model (such as the Manage Scripts window saving the layout)
		/// </summary>
		public void HandleUpdate(NotificationType notifyType)
		{
			switch (notifyType)
			{
				case NotificationType.kCatalogChangeNotification:      // Layout Changed
					UpdateAll();
					break;

				case NotificationType.kShuttingDownNotification:
					mShuttingDown = true;
					break;
			}
		}

		/// <summary>
		/// Ctrl-F event handler for searching
		/// </summary>
		private void TextSearch_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			TextFilter.Focus();
		}

		#region Popup

		/// <summary>
		/// Popup Can New event handler. This and the functions below implement the ContextMenu button popup
		/// </summary>
		private void NewItem_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}
		private void NewItem_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// Cache the row after the selection. This allows us to get the new item to appear in the
			// previous location even when we drop the Search field at the same time.
			int rowAfterSelection = -1;
			if (LayoutList.SelectedItems.Count > 0)
			{
				// This is the row just after the last selected item. The new layout is expected to
				// appear there, and the row is taken before the search is cleared changes what is
				// shown.
				rowAfterSelection = LayoutList.Items.IndexOf(LayoutList.SelectedItems[LayoutList.SelectedItems.Count - 1] as LayoutItem) + 1; // Get last selected item location
			}

			// A mixed menu state among the selected items defaults the new entry to being in the
			// menu.
			bool inMenu = (this.IsInMenu == null ? true : this.IsInMenu.Value);
			if (mManageLayoutsModel.NewItem(kNewItemLayout, inMenu))
			{
				// Select item
				if (rowAfterSelection == -1)
				{
					LayoutList.SelectedIndex = Items.Count - 1;
				}
				else if (rowAfterSelection < Items.Count)
				{
					LayoutList.SelectedIndex = rowAfterSelection;
				}

				Update(UpdateOptions.All);
			}

			KillSearchFind();

			LayoutList.ScrollIntoView(LayoutList.SelectedItem);
			LayoutList.Focus();
		}

		private void NewFolder_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}
		private void NewFolder_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			bool inMenu = (this.IsInMenu == null ? true : this.IsInMenu.Value);
			if (mManageLayoutsModel.NewItem(kNewItemFolder, inMenu))
			{
				Update(UpdateOptions.All);
			}

			KillSearchFind();

			LayoutList.ScrollIntoView(LayoutList.SelectedItem);
			LayoutList.Focus();
		}

		private void NewSeparator_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}
		private void NewSeparator_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			bool inMenu = (this.IsInMenu == null ? true : this.IsInMenu.Value);
			mManageLayoutsModel.NewItem(kNewItemSeparator, inMenu);
			Update(UpdateOptions.All);
			KillSearchFind();

			LayoutList.ScrollIntoView(LayoutList.SelectedItem);
			LayoutList.Focus();
		}
		#endregion

		#region Edit Button

		private void EditItem_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = LayoutList.SelectedItems.Count == 1;
		}
		private void EditItem_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			EditItem();
			LayoutList.Focus();
		}
		/// <summary>
		/// This is used both by the Edit button (in the EditItem_Execute event handler and the double-click event handler.
		/// </summary>
		private void EditItem()
		{
			LayoutItem item = LayoutList.SelectedItem as LayoutItem;
			if (item != null)
			{
				mManageLayoutsModel.EditItem(item.Node);
				Update(UpdateOptions.List);
				Update(UpdateOptions.GroupFilter);
			}
		}
		#endregion

		#region Helpers

		private void LayoutList_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			System.Windows.Point pointMouse = e.GetPosition(LayoutList);
			DependencyObject item = GetItemFromPoint(pointMouse);
			if (item is ListView)
			{
				// We just clicked on a spot in the view where there are no items, so we should reset and 
				// deselect any items that may be selected.
				LayoutList.Focus();
				IncludeInMenu.IsChecked = true;
				LayoutList.UnselectAll();
				e.Handled = true;
			}
		}

		#endregion

		#region List Events
		/// <summary>
		/// Menu Can Execute event handler. This and the functions below implement context menu entries
		/// </summary>
		private void DuplicateItems_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = LayoutList.SelectedItems.Count != 0;
		}
		private void DuplicateItems_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			LayoutItem layoutItem = null;
			ILayoutNode[] items = new ILayoutNode[LayoutList.SelectedItems.Count];
			for (int i = 0; i < LayoutList.SelectedItems.Count; i++)
			{
				layoutItem = LayoutList.SelectedItems[i] as LayoutItem;
				if (layoutItem.Node.GetType() == (int)NodeType.kNodeTypeFolder)
				{
					// Duplicating a folder asks for the combo to show All Folders on the next
					// update; the flag is reset once that update is done.
					mShowAllFolders = true;
				}
				items[i] = layoutItem.Node;
			}
			// Holding Shift passes false to the model; without Shift it passes true.
			mManageLayoutsModel.DuplicateItems(items, ((Keyboard.Modifiers & ModifierKeys.Shift) != ModifierKeys.Shift));
			Update(UpdateOptions.All);

			// Use only the last selected item
			LayoutList.ScrollIntoView(LayoutList.SelectedItem);
			LayoutList.Focus();
			mShowAllFolders = false;
		}

		private void DeleteItems_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = false;
			if (!mShuttingDown && LayoutList.SelectedItems.Count > 0)
			{
				// Ask the model if test delete
				if (LayoutList.SelectedItems.Count > 1)
				{
					e.CanExecute = true;
					return;
				}
				if (mManageLayoutsModel.GetMemberCount() > 1)
				{
					e.CanExecute = true;
					return;
				}
				LayoutItem layoutItem = LayoutList.SelectedItems[0] as LayoutItem;
				if (layoutItem != null)
				{
					if (layoutItem.Node.GetType() == (int)NodeType.kNodeTypeFolder)
					{
						e.CanExecute = true;
						return;
					}
				}
			}
		}
		private void DeleteItems_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			int firstSelectedItem = LayoutList.SelectedIndex;

			// Get selected items
			ILayoutNode[] nodes = new ILayoutNode[LayoutList.SelectedItems.Count];
			for (int i = 0; i < LayoutList.SelectedItems.Count; i++)
			{
				nodes[i] = ((LayoutItem)LayoutList.SelectedItems[i]).Node;
			}

			bool deleteSucceeded = mManageLayoutsModel.DeleteItems(nodes);
			if (deleteSucceeded)
			{
				KillSearchFind();
			}
			Update(UpdateOptions.All);
			LayoutList.Focus();

			int count = LayoutList.Items.Count;
			// The previous selected row is kept, clamped to the new last row. An empty list yields
			// -1, which means no selection.
			LayoutList.SelectedIndex = ((firstSelectedItem < count) ? firstSelectedItem : count - 1);
		}

		private void OpenItems_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			if (!mShuttingDown)
			{
				bool canOpen = false;
				foreach (LayoutItem layoutItem in LayoutList.SelectedItems)
				{
					if (layoutItem.Node.GetType() != (int)NodeType.kNodeTypeFolder)
					{
						canOpen = true;
						break;
					}
				}
				e.CanExecute = canOpen;
			}
		}
		private void OpenItems_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			ILayoutNode[] layouts = new ILayoutNode[LayoutList.SelectedItems.Count];
			for (int i = 0; i < LayoutList.SelectedItems.Count; i++)
			{
				layouts[i] = ((LayoutItem)LayoutList.SelectedItems[i]).Node;
			}

			mManageLayoutsModel.OpenItems(layouts);
		}

		private void CloseWindow_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			mManageLayoutsModel.CloseWindow();
		}

		/// <summary>
		/// Handles a change in the selection, including selection via drag&drop
		/// </summary>
		private void LayoutList_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (mIgnoreSelectionChanged)
			{
				e.Handled = true;
				return;
			}

			ILayoutNode[] items = new ILayoutNode[LayoutList.SelectedItems.Count];

			List<Tuple<int, ILayoutNode>> pairs = new List<Tuple<int, ILayoutNode>>();
			for (int i = 0; i < LayoutList.SelectedItems.Count; i++)
			{
				LayoutItem layoutItem = (LayoutItem)LayoutList.SelectedItems[i];
				pairs.Add(new Tuple<int, ILayoutNode>(Items.IndexOf(layoutItem), layoutItem.Node));
			}
			// Selected items are passed to the model in list order, not in the order they were
			// clicked, sorted by their position in Items.
			pairs.Sort((a, b) => a.Item1.CompareTo(b.Item1));
			for (int i = 0; i < pairs.Count; i++)
			{
				items[i] = pairs[i].Item2;
			}

			mManageLayoutsModel.SetSelection(items);
			Update(UpdateOptions.Menu);
		}
		#endregion

		#region Helper Functions
		private void CheckBox_Click(object sender, RoutedEventArgs e)
		{
			CheckBox checkBox = sender as CheckBox;
			if (checkBox == null)
			{
				return;
			}
			if (checkBox.IsChecked == null)
			{
				return;
			}

			DependencyObject s = (DependencyObject)e.OriginalSource;
			while (s != null && !(s is ListViewItem))
			{
				s = VisualTreeHelper.GetParent(s);
			}
			if (s == null)
			{
				return;
			}

			LayoutItem item = (LayoutItem)LayoutList.ItemContainerGenerator.ItemFromContainer(s);
			// The node is updated first; if it refuses, the checkbox is reverted so the screen
			// matches the model.
			if (!item.Node.IncludeInMenu((bool)checkBox.IsChecked))
			{
				// Failure occurs when trying to set status, revert UI checkbox
				checkBox.IsChecked = !(bool)checkBox.IsChecked;
				return;
			}

			// A click on a row that is part of a multi-selection applies the same value to every
			// selected item.
			if(item.IsSelected && LayoutList.SelectedItems.Count > 1)
			{
				ILayoutNode[] nodes = new ILayoutNode[LayoutList.SelectedItems.Count];
				for (int i = 0; i < LayoutList.SelectedItems.Count; i++)
				{
					nodes[i] = (LayoutList.SelectedItems[i] as LayoutItem).Node;
				}
				mManageLayoutsModel.SetIncludeInMenu(nodes, (bool)checkBox.IsChecked);
				Update(UpdateOptions.List);
			}

			Update(UpdateOptions.Menu);
		}

		/// <summary>
		/// If user clicked on the 'X' button to close the window, setting mShuttingDown stops all event processing which
		/// would otherwise call the managed model.
		/// </summary>
		private void ManageLayouts_Closed(object sender, EventArgs e)
		{
			// The column widths are saved and the model is told to close only when the window is
			// closed by the user. During a shutdown notification the model is not called.
			if (!mShuttingDown)
			{
				// Save the ListView Grid column sizing
				GridView grid = (GridView)LayoutList.View;
				if (grid.Columns.Count > 0)
				{
					foreach (GridViewColumn column in grid.Columns)
					{
						// Auto-sized columns (NaN) are not saved.
						if(!column.Width.Equals(Double.NaN))
						{
							mManageLayoutsModel.WriteColumnWidth(column.Header.ToString(), (int)column.Width); 
						}
					}
				}

				mManageLayoutsModel.CloseWindow();
			}
		}

		private void TextFilter_TextChanged(object sender, TextChangedEventArgs e)
		{
			SearchInvoker.ResetDelay();
		}
		void Search()
		{
			if (mShuttingDown)
			{
				return;
			}

			if (TextFilter.Text.Length > 0)
			{
				imgKillSearchFind.Visibility = Visibility.Visible;
			}
			else
			{
				imgKillSearchFind.Visibility = Visibility.Hidden;       // remove element; focus gets lost when moved
			}

			mManageLayoutsModel.SetSearchFilter(TextFilter.Text);
			Update(UpdateOptions.List);
		}

		private void GroupFilterCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Index 0 is All Folders. Other entries that have no node, such as the blank separator
			// row or "No Folders", are not real filters, and the code below skips over them.
			bool doUpdate = (GroupFilterCombo.SelectedIndex == 0);

			if (GroupFilterCombo.SelectedItem as GroupItem == null || (GroupFilterCombo.SelectedItem as GroupItem).Node == null)
			{
				mManageLayoutsModel.ClearGroupFilter();

				// Arrows usually will jump multiple lines in the Combo, so limit it here
				GroupItem groupItem = GroupFilterCombo.SelectedItem as GroupItem;
				// While an arrow key is held, the combo moves one more step past a non-folder
				// entry in the same direction.
				if (Keyboard.IsKeyDown(Key.Down) && GroupFilterCombo.SelectedIndex < GroupFilterCombo.Items.Count)
				{
					GroupFilterCombo.SelectedIndex = GroupFilterCombo.SelectedIndex + 1;
					if (groupItem.GroupName == Strings.GetLocalizedFMString(FMStringIDs.kMiscNoGroupsDefinedStrID))
					{
						// The handler is detached so that resetting to All Folders does not call
						// itself again.
						GroupFilterCombo.SelectionChanged -= GroupFilterCombo_SelectionChanged;
						GroupFilterCombo.SelectedIndex = 0;					// If "No Folders" level has arrow driven to it, jump to All Folders
						GroupFilterCombo.SelectionChanged += GroupFilterCombo_SelectionChanged;
					}
				}
				else if (Keyboard.IsKeyDown(Key.Up) && GroupFilterCombo.SelectedIndex > 0)
				{
					GroupFilterCombo.SelectedIndex = GroupFilterCombo.SelectedIndex - 1;
				}
				else
				{
					// A mouse pick of a non-folder entry falls back to All Folders.
					GroupFilterCombo.SelectedIndex = 0;
					doUpdate = true;
				}
			}
			else
			{
				mManageLayoutsModel.SetGroupFilter((GroupFilterCombo.SelectedItem as GroupItem).Node);
				doUpdate = true;
			}

			if (doUpdate)
			{
				Update(UpdateOptions.List);
			}
		}

		/// <summary>
		/// Called when the menu includeInMenu checkbox is changed by hand
		/// </summary>
		private void Menu_Click(object sender, RoutedEventArgs e)
		{
			LayoutList.Focus();

			ILayoutNode[] selectedNodes = new ILayoutNode[LayoutList.SelectedItems.Count];
			for (int i = 0; i < LayoutList.SelectedItems.Count; i++)
			{
				selectedNodes[i] = (LayoutList.SelectedItems[i] as LayoutItem).Node;
			}
			// The menu checkbox cycles only true and false when clicked here, so the cast assumes
			// no third state.
			mManageLayoutsModel.SetIncludeInMenu(selectedNodes, (bool)IncludeInMenu.IsChecked);
			Update(UpdateOptions.List);
			Update(UpdateOptions.Menu);
		}

		/// <summary>
		/// Folder expanded - user clicked on the folder icon, margin, or text (if unselected)
		/// </summary>
		private void ExpandedIcon_MouseUp(object sender, MouseButtonEventArgs e)
		{
			DependencyObject itemObject = (DependencyObject)e.OriginalSource;
			while (itemObject != null && !(itemObject is ListViewItem))
			{
				itemObject = VisualTreeHelper.GetParent(itemObject);
			}
			if (itemObject == null)
			{
				return;
			}

			LayoutItem item = (LayoutItem)LayoutList.ItemContainerGenerator.ItemFromContainer(itemObject);
			item.Expanded = !item.Expanded;
			if (item.Expanded)
			{
				mManageLayoutsModel.Expand(item.Node, true);
			}
			else
			{
				mManageLayoutsModel.Collapse(item.Node);
			}

			_ItemsView.Refresh();
		}

		/// <summary>
		/// The New menu button was clicked.
		/// </summary>
		void SplitButton_Click(object sender, RoutedEventArgs e)
		{
			New.ContextMenu.PlacementTarget = this.New;
			New.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
			New.ContextMenu.IsOpen = true;
			e.Handled = true;
		}
		#endregion

		#region Drag & Drop

		/// <summary>
		/// Source needs to be a LayoutItems list. Available for drop is the Folders and the Separator flags.
		/// </summary>
		/// <param name="dataObj"></param>
		/// <returns></returns>
		private bool IsDropAllowed(IDataObject dataObj)
		{
			string[] formats = dataObj.GetFormats();
			// Only data made by this window's own drag (one format named "LayoutItems") is
			// accepted; anything from outside is refused.
			if (formats.Length == 1 && formats[0] == "LayoutItems")
				return true;
			else
				return false;
		}

		/// <summary>
		/// Part of the drag & drop implementation. This gets the element at the point in the ListView.
		/// </summary>
		private DependencyObject GetItemFromPoint(System.Windows.Point point)
		{
			DependencyObject itemObject = LayoutList.InputHitTest(point) as DependencyObject;
			while (itemObject != null && !(itemObject is ListViewItem || itemObject is ListView || itemObject is GridViewColumnHeader || itemObject is System.Windows.Controls.Primitives.ScrollBar))
			{
				itemObject = VisualTreeHelper.GetParent(itemObject);
			}

			return itemObject;
		}

		/// <summary>
		/// Used in Drag&Drop to convert the 'masterly' list to the flattened list (such as in expanded folders)
		/// </summary>
		private int GetRelativeChildIndex(ILayoutNode DropParentNode, int DropChildIndex)
		{
			// Converts a position in the flattened Items list into an index among the direct
			// children of DropParentNode. For example, with root items A, folder F, F's child c,
			// and B at flat positions 0 to 3, flat index 3 under the root becomes 2, because c is
			// skipped.
			int RelativeDropChildIndex = DropChildIndex;

			// A negative index means "into the folder itself" and passes through unchanged for the
			// model to interpret.
			if (DropChildIndex < 0)     // Not under a particular node, so return itself
			{
				return DropChildIndex;
			}

			if (DropParentNode == null)
			{
				for (int i = 0; i < DropChildIndex; i++)
				{
					if (Items[i].Parent != null)				// Ignore child objects. We find them automatically using GetAllChildren()
					{
						RelativeDropChildIndex -= 1;
					}
				}
				// A move to the root forces the group combo back to All Folders on the next
				// update, so the moved items stay in view.
				mShowAllFolders = true;
			}
			else
			{
				for (int i = 0; i < Items.Count; i++)
				{
					if (Items[i].Node == DropParentNode)
					{
						// Makes the count relative to the parent's row. Rows between the parent
						// and DropChildIndex that are not direct children, such as grandchildren,
						// are then subtracted. The parent's own row is also subtracted, since its
						// Parent is never itself, so the result is a zero-based child index.
						RelativeDropChildIndex -= i;
						// Assumes DropChildIndex is at or after the parent's row; otherwise this
						// loop walks on past it.
						for (; i != DropChildIndex; i++)
						{
							if ((Items[i].Parent == null ? null : Items[i].Parent.Node) != DropParentNode)
							{
								RelativeDropChildIndex -= 1;
							}
						}
						break;
					}
				}
			}
			return RelativeDropChildIndex;
		}

		/// <summary>
		/// Drag and drop example had no code wrapper for this. Helper to record the position in the list where the object
		/// would be dropped.
		/// </summary>
		private void DesignateDropTarget(ILayoutNode node, int index)
		{
			if (node != null)
			{
				node.GetName();
			}
			mDropParentNode = node;
			mDropChildIndex = index;
		}

		/// <summary>
		/// I don't know that this is a good implementation, but the code offers
		/// to provide a level of autoscroll as the user is dragging an item off 
		/// the top or the bottom of the list. The only function that is currently
		/// using this is 'List_PreviewDragOver'. I'm not sure if this is a good
		/// actual place to use this routine - it seems a bit slow to respond,
		/// but it may be just fine this way, too.
		/// </summary>
		private void AutoScroll(double verticalPosition)
		{
			// Calculate scrolling definitions
			double stepSmall = 3;
			double scrollZone = 10;			// scroll zone will now be divided into two zones: first 50% small steps, second 50% large steps.

			// Get the scrollviewer (every Listview which shows scrollbars has a scrollviewer)
			ScrollViewer scrollViewer = FMUtils.FindVisualChild<ScrollViewer>(LayoutList);

			// Scrolls 3 pixels per event in the outer half of the 10-pixel edge zone and 1 pixel
			// in the inner half.
			double stepSingle = 1.0;

			if (verticalPosition < scrollZone)     // Are we within the scroll zone of the listview?
			{
				// Are we in the upper half of the scroll zone?
				if (verticalPosition < scrollZone / 2)
				{
					scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - stepSmall);
				}
				else
				{
					scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - stepSingle);
				}
			}
			else if (verticalPosition > LayoutList.ActualHeight - scrollZone)
			{
				// Are we in the lower half of the scroll zone?
				if (verticalPosition > LayoutList.ActualHeight - scrollZone / 2)
				{
					//  Scroll by many pixels at once
					scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + stepSmall);
				}
				else
				{
					//  Scroll by a single pixels
					scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + stepSingle);
				}
			}
		}

		/// <summary>
		/// Positioning support for the Line-tool during Drag&Drop. This returns 0 if they are both to the same
		/// location (or both NULL), a positive number if the first object is higher in the tree, and a negative number
		/// if the first is deeper in the tree. In all cases, the last object is the drop object which is stored in
		/// a linked list using the Parent attribute.
		/// </summary>
		private int IndentDelta(LayoutItem first, LayoutItem next)
		{
			if (next != null)
			{
				return first.IndentationLevel - next.IndentationLevel;
			}
			else
			{
				return first.IndentationLevel;
			}
		}

		/// <summary>
		/// Helper function for coordinate positioning during Drag&Drop. Updates the Line position and
		/// the Folder target search, allowing us to render the Line to another parent or child positions
		/// in the tree by setting the appropriate X coordinate.
		/// </summary>
		private void HandleHorizontalDropAdjustment(LayoutItem upItem, LayoutItem downItem, ref System.Windows.Point pointFeedback)
		{
			// Keeps the original pointer X; pointFeedback.X is overwritten below but the outdent
			// choice depends on where the mouse really is.
			double x = pointFeedback.X;

			LayoutItem upParent = upItem.Parent;

			// Set the rendered line to the new x-position, and the target drop folder accordingly
			ILayoutNode dropParentNode = null;
			if (upParent != null)
			{
				dropParentNode = upParent.Node;
			}
			// The default target is directly after upItem, in upItem's parent. The branches below
			// may replace it.
			DesignateDropTarget(dropParentNode, Items.IndexOf(upItem) + 1);
			int indentationLevelDelta = IndentDelta(upItem, downItem);
			if (indentationLevelDelta == 0)
			{
				// Up target is at the same level, so put the feedback line under it, indented to its level.
				if (downItem == null)
				{
					// Items are indented in steps of 16 pixels, so TextMarginLeft - 16 puts the
					// line at the start of that item's level.
					pointFeedback.X = upItem.TextMarginLeft - 16;
				}
				else
				{
					pointFeedback.X = downItem.TextMarginLeft - 16;
				}

			}
			else if (indentationLevelDelta < 0)
			{
				// DownItem is higher in the tree, so is indented further. We want to indent the
				// feedback line and the target folder accordingly.
				pointFeedback.X = downItem.TextMarginLeft - 16;
				// When the next row is deeper, upItem is an expanded folder, so the drop goes
				// inside it at its first child slot.
				DesignateDropTarget(upItem.Node, Items.IndexOf(upItem) + 1);
			}
			else
			{
				// The up item is lower in the tree, so is indented more. We want to indent the
				// feedback line and the target folder accordingly.

				// Temporarily render the line at the current level
				double originalIndentPosition = upItem.TextMarginLeft - 16;
				pointFeedback.X = originalIndentPosition;

				// Each 16-pixel step the pointer moves left of upItem's indent climbs one folder
				// level. The target moves when the pointer is within 8 pixels of that outdent (or
				// further left). For example, with a delta of 2 and an indent at 48, x < 40
				// selects level 32 and x < 24 selects level 16; the last matching step wins.
				for (int i = 0; i < indentationLevelDelta; i++)
				{
					double outdentPosition = originalIndentPosition - (i + 1) * 16;
					if (x < outdentPosition + 8)
					{
						pointFeedback.X = outdentPosition;
						int downPositionIndex = -1;
						// Only at the final outdent step, which reaches downItem's level, is the
						// insertion index taken from downItem; earlier steps pass -1.
						if (downItem != null && i == indentationLevelDelta - 1)       // if we are pointing at the dragitem, fix the index (it calls itself down 1).
						{
							downPositionIndex = Items.IndexOf(downItem);
						}
						if (upParent != null)
						{
							upParent = upParent.Parent;
						}
						if (upParent != null)
						{
							DesignateDropTarget(upParent.Node, downPositionIndex);
						}
						else
						{
							DesignateDropTarget(null, downPositionIndex);
						}
					}
				}
			}
		}

		/// <summary>
		/// Event handler for the Drag & Drop operation. This routine is called
		/// when a drop operation occurs.
		/// </summary>
		private void List_PreviewDrop(object sender, DragEventArgs e)
		{
			System.Windows.Point pointOrigDrop = e.GetPosition(LayoutList);
			DependencyObject itemObject = GetItemFromPoint(pointOrigDrop);
			if (itemObject != null)
			{
				if (itemObject is ListViewItem || itemObject is ListView)
				{
					// The target recorded during DragOver is used here. A drop on the header or a
					// scroll bar updates the view without moving anything.
					mManageLayoutsModel.MoveSelectedItems(mDropParentNode, GetRelativeChildIndex(mDropParentNode, mDropChildIndex));
				}

				Update(UpdateOptions.All);
				// Reset after Update, so the combo switch to All Folders requested by
				// GetRelativeChildIndex applies to this one refresh only.
				mShowAllFolders = false;
			}
		}
		private void List_Drop(object sender, DragEventArgs e)        // Only used for "MatchesFormat"
		{
			string[] formats = e.Data.GetFormats();

			if (formats.Length == 1 && formats[0] == "LayoutItems")
			{
				// Do nothing, we have snagged only the Folder and Separator types
			}
		}

		/// <summary>
		/// This code is called while we are dragging an item, and the user has 
		/// moved the item over the list. This routine renders the feedback
		/// line on the list so the user has a graphical idea of where the item
		/// will be inserted when s/he drops it.
		/// </summary>
		private void List_PreviewDragOver(object sender, DragEventArgs e)
		{
			// Do not allow drops if we don't have the adorner to support it
			if (insertionAdorner == null)
			{
				return;
			}

			// Auto scroll if we're close to the top or bottom of the list
			double bottomVerticalFreeSpaceInList = e.GetPosition(LayoutList).Y;
			AutoScroll(bottomVerticalFreeSpaceInList);

			// Get original location of the point in the list
			System.Windows.Point pointOrigHit = e.GetPosition(LayoutList);
			System.Windows.Point pointFeedback = pointOrigHit;
			DependencyObject dependencyObject = GetItemFromPoint(pointOrigHit);
			ListViewItem targetItem = null;
			if (dependencyObject != null && dependencyObject is ListViewItem)
			{
				targetItem = dependencyObject as ListViewItem;
			}
			else if (dependencyObject != null && dependencyObject is ListView && pointOrigHit.Y >= 1 && LayoutList.Items.Count > 0)
			{
				// If we found a null item and we are at least 1 pixel
				// inside the list, we are hovering over blank space, so
				// paste the item at the end of the list.
				targetItem = null;
				DesignateDropTarget(null, Items.Count);
			}

			if (targetItem != null)
			{
				int itemPosition = LayoutList.ItemContainerGenerator.IndexFromContainer(targetItem);
				System.Windows.Point pointFromItem = e.GetPosition(targetItem);
				LayoutItem item = targetItem.Content as LayoutItem;

				// Check if we're dropping onto the item, or the top half of the item
				double itemHeight = targetItem.ActualHeight;
				bool dropAboveTarget = false;
				bool dropBelowTarget = false;
				// Folders split into quarters: the top and bottom quarters insert above or below,
				// and the middle half drops into the folder. Other items split in halves.
				if (item.Node.GetType() == (int)NodeType.kNodeTypeFolder)
				{
					if (pointFromItem.Y < itemHeight / 4)
					{
						// Drag&Drop will be above the target item
						dropAboveTarget = true;
					}
					else if (pointFromItem.Y > itemHeight - (itemHeight / 4))
					{
						// Drag&Drop will be below the target item
						dropBelowTarget = true;
					}
					else
					{
						// During a drop inside a folder, we want to draw a box around the Folder
						DesignateDropTarget(item.Node, -1);
						insertionAdorner.DrawFolderFeedback(new Rect(
							pointOrigHit.X - pointFromItem.X,
							pointOrigHit.Y - pointFromItem.Y,
							targetItem.ActualWidth,
							targetItem.ActualHeight));
					}
				}
				else
				{
					if (pointFromItem.Y < itemHeight / 2)
					{
						// Drag&Drop will be above the target item
						dropAboveTarget = true;
					}
					else
					{
						// Drag&Drop will be below the target item
						dropBelowTarget = true;
					}
				}

				// Render the drag indicator
				if (dropAboveTarget)
				{
					// The standard is to make the line the same position as the target item (pointFeedback.Y = pointOrigHit.Y - pointFromItem.Y).
					// For things to work during level indentation, it sets the line to n-items above this target, and expects the
					// insertion point to drop the item after that object in the tree. That works when we are pointing at the bottom
					// of the item above us, and right-adjusted to the target indent so it draws at the target position - but it
					// doesn't reset the insertion point or destination folder. So, we need to set pointFeedback.Y when we are
					// doing a normal "above this item" and we want to do the "stacked adjustment" line drop.
					pointFeedback.Y = pointOrigHit.Y - pointFromItem.Y;      //<-- this line is the topmost part (above the target item)

					if (itemPosition > 0)
					{
						// Find the item before the target drop zone
						LayoutItem itemUp = (LayoutList.ItemContainerGenerator.ContainerFromIndex(itemPosition - 1) as ListViewItem).Content as LayoutItem;
						HandleHorizontalDropAdjustment(itemUp, item, ref pointFeedback);
					}
					else
					{
						// We weren't able to find a pseudo-item above us, so ours is the first entry in the list
						DesignateDropTarget(null, 0);
						// The line is placed at a fixed X of 15 for the first row at root level.
						pointFeedback.X = 15;
					}
					insertionAdorner.DrawFeedback(pointFeedback);
				}
				else if (dropBelowTarget)
				{
					// Like above, default on loading level value: pointFeedback.Y = (pointOrigHit.Y - pointFromItem.Y) + itemHeight;
					// If we decide to use a horizontal level adjustment, we must collide the ends so we can insert into the tree. This is
					// a little more complex, but conceptually re-uses the list in the opposite direction.
					pointFeedback.Y = (pointOrigHit.Y - pointFromItem.Y) + itemHeight;      // <-- this line is the bottommost part (below target item)

					LayoutItem downItem = null;
					// On the last row there is no item below, so downItem stays null and the
					// outdent logic uses upItem's level.
					if (itemPosition < LayoutList.Items.Count - 1)
					{
						downItem = (LayoutList.ItemContainerGenerator.ContainerFromIndex(itemPosition + 1) as ListViewItem).Content as LayoutItem;
					}
					HandleHorizontalDropAdjustment(item, downItem, ref pointFeedback);
					insertionAdorner.DrawFeedback(pointFeedback);
				}
			}
			else
			{
				// It seems this wouldn't be surpised (will likely be called many times), so we don't bother setting a point
				// to replace the "old" point value.
				insertionAdorner.ClearFeedback();
			}

			// DragOver events have a default cursor over the app - we're going to want to denote the legal and illegal state.
			if (!IsDropAllowed(e.Data))
			{
				e.Effects = DragDropEffects.None;
			}
		}
		private void List_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// Expression might not work, because of the attach to properties. The GridViewColumn.WidthProperty Double.NaN
			// removes the binding. This code tries to set manually.
			double widthExpression = LayoutList.ActualWidth - LayoutNameColumn.ActualWidth - AssociatedTableColumn.ActualWidth - 10;
			// The menu-set column fills the width left over after the other two columns, minus 10
			// pixels. It never goes below 0.
			MenuSetColumn.Width = Math.Max(0, widthExpression);
		}

		private void List_DragOver(object sender, DragEventArgs e)
		{
			if (!IsDropAllowed(e.Data) || insertionAdorner == null)
			{
				e.Effects = DragDropEffects.None;
				e.Handled = true;
			}
		}

		/// <summary>
		/// Called when a drag&drop operation enters the list. This checks if the
		/// item being dropped is something that the list wants to support. If not
		/// it marks it as a non-drop situation.
		/// </summary>
		private void List_PreviewDragEnter(object sender, DragEventArgs e)
		{
			if (!IsDropAllowed(e.Data))
			{
				e.Effects = DragDropEffects.None;
			}
		}
		private void List_DragEnter(object sender, DragEventArgs e)
		{
			if (!IsDropAllowed(e.Data) || insertionAdorner == null)
			{
				e.Effects = DragDropEffects.None;
				e.Handled = true;
			}
		}

		/// <summary>
		/// Called when a drag&drop operation leaves the scripts list. This routine turns off
		/// all drag&drop effects because the user may have dragged out of the 
		/// acceptible area in the list.
		/// </summary>
		private void List_PreviewDragLeave(object sender, DragEventArgs e)
		{
			if (!IsDropAllowed(e.Data))
			{
				e.Effects = DragDropEffects.None;
			}
		}

		private void ListItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			mMouseDown = true;
			mAllowDrag = true;
			mDragStartPoint = e.GetPosition(LayoutList);

			ListViewItem listItem = sender as ListViewItem;
			if (listItem != null)
			{
				// Clicks on the checkbox area return early so the checkbox gets them; a double
				// click is remembered so the following MouseDoubleClick does not open the editor.
				if ((listItem.Content as LayoutItem).IsOverCheckbox(mDragStartPoint.X))
				{
					if (e.ClickCount > 1)
					{
						mDoubleClickOnCheckBox = true;
					}
					return;
				}

				// A plain click on one of several selected rows is swallowed, so the selection
				// survives the start of a multi-item drag. The mouse-up handler then narrows the
				// selection if no drag happened.
				if (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl) && !Keyboard.IsKeyDown(Key.LeftShift) && !Keyboard.IsKeyDown(Key.RightShift) && listItem.IsSelected && LayoutList.SelectedItems.Count > 1)
				{
					e.Handled = true;
				}
			}
		}

		private void ListItem_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			mMouseDown = false;
			ListViewItem listItem = sender as ListViewItem;
			if (listItem != null)
			{
				if (listItem != null && LayoutList.SelectedItems.Count > 1 && !Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl) && !Keyboard.IsKeyDown(Key.LeftShift) && !Keyboard.IsKeyDown(Key.RightShift) && listItem.IsSelected)
				{
					// Clicking a checkbox inside a multi-selection keeps the whole selection, so
					// the change can apply to all selected items.
					if (!(listItem.Content as LayoutItem).IsOverCheckbox(e.GetPosition(LayoutList).X))
					{
						LayoutList.UnselectAll();
					}
					listItem.IsSelected = true;
				}
			}
		}

		private void ListItem_MouseMove(object sender, MouseEventArgs e)
		{
			// Get the current mouse position
			System.Windows.Point mousePos = e.GetPosition(LayoutList);
			System.Windows.Vector diff = mDragStartPoint - mousePos;

			// Dragging is disabled while a search text is active, because the filtered list does
			// not show positions in the tree. Only vertical movement past the system threshold
			// starts a drag.
			if (mAllowDrag && mMouseDown && e.LeftButton == MouseButtonState.Pressed && TextFilter.Text.Length == 0 && LayoutList.SelectedItems.Count > 0 &&
				(Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance))
			{
				// Create the adorner for the drop indicator
				insertionAdorner = new ListViewInsertionAdorner(LayoutList, Visibility.Visible);
				AdornerLayer layer = AdornerLayer.GetAdornerLayer(LayoutList);
				layer.Add(insertionAdorner);

				// If drag diff > minimum drag distance
				DataObject dataObject = new DataObject("LayoutItems", "mydata");

				// DoDragDrop blocks until the drop finishes, so the adorner cleanup below runs
				// after the drop handlers have used it.
				DragDrop.DoDragDrop(this, dataObject, DragDropEffects.Move);

				// Remove this drag insertion adorner from the view
				if(insertionAdorner != null)
				{
					AdornerLayer.GetAdornerLayer(LayoutList).Remove(insertionAdorner);
				}
				insertionAdorner = null;

				mMouseDown = false;
			}
		}

		private void ListItem_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			if (mDoubleClickOnCheckBox)
			{
				mDoubleClickOnCheckBox = false;
				return;
			}

			EditItem();
		}
		#endregion

		#region Update Framework
		/// <summary>
		/// Updates the UI - I added selection change handlers to the list view, so to prevent
		/// loops, this function disables them during updates.
		/// </summary>
		private enum UpdateOptions
		{
			All,
			GroupFilter,
			List,
			Menu,
		}
		private void Update(UpdateOptions updateOption)
		{
			// Detaches the selection handler while the list is rebuilt, so rebuilding the items
			// never pushes a half-built selection back into the model; it is reattached after the
			// switch, so every option path must return through here.
			LayoutList.SelectionChanged -= LayoutList_SelectionChanged;
			switch (updateOption)
			{
				case UpdateOptions.All:
					UpdateAll();
					break;

				case UpdateOptions.GroupFilter:
					UpdateGroupFilterCombo();
					break;

				case UpdateOptions.List:
					UpdateList();
					break;

				case UpdateOptions.Menu:
					UpdateMenu();
					break;
			}
			LayoutList.SelectionChanged -= LayoutList_SelectionChanged;
			LayoutList.SelectionChanged += LayoutList_SelectionChanged;
		}
		private void UpdateAll()
		{
			UpdateGroupFilterCombo();
			UpdateList();
			UpdateMenu();
		}

		/// <summary>
		/// Updates the Groups-based list
		/// </summary>
		private void UpdateGroupFilterCombo()
		{
			int prevIndex = GroupFilterCombo.SelectedIndex;      // Update tries to hold onto the same filter as in the past
			if (prevIndex == -1)
			{
				prevIndex = 0;
			}

			Groups.Clear();

			// The first two entries are always All Folders and a blank separator. Folder entries
			// therefore start at index 2, or at 3 when "No Folders" is shown.
			Groups.Add(new GroupItem(null, Strings.GetLocalizedFMString(FMStringIDs.kLabelAllFoldersStrID), true));
			Groups.Add(new GroupItem(null, "", false));

			ILayoutNode[] groups = mManageLayoutsModel.GetGroups();
			if (groups.Length == 0)
			{
				Groups.Add(new GroupItem(null, Strings.GetLocalizedFMString(FMStringIDs.kMiscNoGroupsDefinedStrID), false));
			}
			for (int i = 0; i < groups.Length; i++)
			{
				Groups.Add(new GroupItem(groups[i], groups[i].GetName(), true));
			}
			if (mShowAllFolders)
			{
				GroupFilterCombo.SelectedIndex = 0;
			}
			else
			{
				// The previous index is restored by position, so adding or removing folders can
				// shift which folder it points at.
				GroupFilterCombo.SelectedIndex = prevIndex;
			}
		}

		/// <summary>
		/// recurs as we traverse folders
		/// </summary>
		private void AddNodesToList(ILayoutNode[] nodes, LayoutItem parent, int level, bool recur = false)
		{
			if (nodes.Length == 0)
			{
				return;
			}

			// Clear the selection before processing
			if (recur == false)
			{
				// Only the outermost call sets and clears the guard, so nested calls for child
				// folders do not turn it off while siblings are still being added and selected.
				mIgnoreSelectionChanged = true;
			}

			foreach (ILayoutNode node in nodes)
			{
				bool inMenu = node.IsIncludedInMenu();
				int nodeType = node.GetType();
				int scriptTotal = (nodeType == (int)NodeType.kNodeTypeLayout ? mManageLayoutsModel.GetMemberScriptTriggerCount(node) : 0);
				string layoutName = node.GetName();
				string assocTable = (nodeType == (int)NodeType.kNodeTypeLayout ? mManageLayoutsModel.GetAssociatedTableName(node) : String.Empty);
				string menuSet = (nodeType == (int)NodeType.kNodeTypeLayout ? mManageLayoutsModel.GetMenuSetName(node) : String.Empty);
				int indentLevel = mManageLayoutsModel.GetLevel(node);
				bool selected = node.IsSelected();
				bool expanded = node.IsExpanded();
				// An item starts visible only when every ancestor is expanded and itself visible;
				// because parents are added before their children, the parent's ShouldBeVisible is
				// already final when a child reads it.
				bool initVisible = ((parent != null && (parent.Expanded == false || parent.ShouldBeVisible == false)) ? false : true);
				LayoutItem item = new LayoutItem(node, parent, inMenu, nodeType, scriptTotal, layoutName, assocTable, menuSet, indentLevel, selected, expanded, initVisible);

				// "Map" the view item with the parent item if there is one.
				// This allows us to update the item instead of recreating it.
				if (parent != null)
				{
					parent.Children.Add(item);
				}

				Items.Add(item);

				if (selected)
				{
					// Selecting items as they are added restores the model's selection into the
					// rebuilt list; the guard set above keeps these additions from reaching the
					// model.
					LayoutList.SelectedItems.Add(item);
				}

				// Add child only after the parent is added
				AddNodesToList(node.GetAllChildren(), item, (level + 1), true);
			}

			// Undo the work of clearing the selection
			if (recur == false)
			{
				mIgnoreSelectionChanged = false;
			}
		}

		/// <summary>
		/// Update the list of nodes being displayed
		/// </summary>
		private void UpdateList()
		{
			// Clear the Items Collection and Reload -  this does not reload the scripts
			mIgnoreSelectionChanged = true;
			Items.Clear();
			mIgnoreSelectionChanged = false;

			// Get the top-level node children (a "null root")
			ILayoutNode[] nodes = mManageLayoutsModel.GetRootChildren();
			AddNodesToList(nodes, null, 0);			// Add all children to the list of Items
		}

		private void KillSearchFind()
		{
			imgKillSearchFind.Visibility = Visibility.Hidden;
			TextFilter.Text = "";
		}

		private void imgKillSearchFind_MouseUp(object sender, MouseButtonEventArgs e)
		{
			KillSearchFind();
			UpdateList();
		}
		private void UpdateMenu()
		{
			// With nothing selected, IsInMenu keeps its last value.
			if (LayoutList.SelectedIndex == -1)      // No item was selected
			{
				return;
			}

			// Gives true or false when all selected items agree, and null (mixed) once one
			// differs.
			IsInMenu = null;

			foreach (LayoutItem item in LayoutList.SelectedItems)
			{
				if (item.IsInMenu)
				{
					if (IsInMenu == null)
					{
						// First assignment from a NULL value
						IsInMenu = true;
					}
					else if (IsInMenu == false)
					{
						// The last item was 'false' based on initial value or last test
						IsInMenu = null;
						return;
					}
				}
				else
				{
					if (IsInMenu == null)
					{
						// First assignment from a NULL value
						IsInMenu = false;
					}
					else if (IsInMenu == true)
					{
						IsInMenu = null;
						return;
					}
				}
			}
		}
		#endregion

		#region INotifyPropertyChanged Members

		/// <summary>
		/// Notify observers that the state has changed.
		/// </summary>
		/// <param name="name">Property that changed</param>
		public event PropertyChangedEventHandler PropertyChanged;
		protected void OnPropertyChanged(string name)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(name));
			}
		}
		#endregion
	}
}
