/*
 * Shows favorites as a WPF tree of hosts and their child items and forwards user actions to an
 * IManageFavoritesManagedModel. Window_Loaded builds a single FavoriteTreeViewModel and binds it
 * as the DataContext. Button, menu, keyboard and double-click handlers then call the model and
 * either reload tree levels or reselect a node locally. The mUpdateEnabled flag mutes model-driven
 * reloads while a host is expanding. Letter keys jump through visible nodes by a depth-first
 * search that wraps around, and drag-and-drop reorders items within one host while
 * TreeViewDragFeedbackSeparator draws the insertion line.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace WindowsUI
{
	/// <summary>
	/// Interaction logic for ManageFavorites.xaml
	/// </summary>
	public partial class ManageFavoritesWPFUI : FMWindow
	{
		private const int IDD_MANAGE_FAVORITES = 0x22B1;
        /// <summary>
        /// Cleared for the whole of TreeViewItem_Expanded, so any NotifyDataChanged call that
        /// arrives during that time is ignored instead of forcing a full reload mid-expansion.
        /// </summary>
        bool mUpdateEnabled;

		IManageFavoritesManagedModel mModel;
		/// <summary>
		/// Gets exactly one element, in Window_Loaded; ReloadTree iterates it and it becomes the
		/// window's DataContext.
		/// </summary>
		ObservableCollection<FavoriteTreeViewModel> mFavoriteTree;

        /// <summary>
        /// Press position in tvFavorites coordinates; MouseMove and DragOver compare against it
        /// using a 10 pixel threshold.
        /// </summary>
        Point mLastMouseDown;
        /// <summary>
        /// Set when a drag starts; mOverItem is filled by TreeViewItem_Drop and read in MouseMove
        /// after DoDragDrop returns.
        /// </summary>
        FavoriteViewModel mDraggedItem; // for move
        FavoriteViewModel mOverItem;

        /// <summary>
        /// Created lazily in DragOver and added to the tree's adorner layer; null means no
        /// separator is currently on the layer.
        /// </summary>
        TreeViewDragFeedbackSeparator visualFeedBackOnDrag = null;

		/// <summary>
		/// The tree collection starts empty and is only filled once the window has loaded.
		/// </summary>
		public ManageFavoritesWPFUI(IManageFavoritesManagedModel model) : base(IDD_MANAGE_FAVORITES, true, true, true, model)
		{
			InitializeComponent();
			mUpdateEnabled = true;

			mModel = model;
			
			mFavoriteTree = new ObservableCollection<FavoriteTreeViewModel>();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			FavoriteTreeViewModel ftree = new FavoriteTreeViewModel(mModel);
			mFavoriteTree.Add(ftree);
			// select the first favorite
			foreach (var c in ftree.FavoriteRoot.Children)
			{
				c.IsSelected = true;
				break;
			}
			this.DataContext = mFavoriteTree;

			System.Windows.Input.Keyboard.Focus(tvFavorites);
		}

		private void Window_Closed(object sender, EventArgs e)
		{
			mModel.CloseWindow();
		}

		/// <summary>
		/// Without force, a level reloads only when its child count disagrees with the model, e.g.
		/// the root has 5 children and GetCountOfFavorites returns 6, so LoadChildren runs; each
		/// host is compared separately by its HostKey. With force, every level reloads.
		/// </summary>
		public void ReloadTree(bool force = false)
		{
			foreach (FavoriteTreeViewModel tree in mFavoriteTree)
			{
				if (force || tree.FavoriteRoot.Children.Count != mModel.GetCountOfFavorites())
				{
					tree.FavoriteRoot.LoadChildren();
				}
				
				foreach (FavoriteViewModel host in tree.FavoriteCollection)
				{
					if (force || host.Children.Count != mModel.GetCountOfChildren(host.Favorite.HostKey))
					{
						host.LoadChildren();
					}
				}
			}
		}

		private void btnAdd_Click(object sender, RoutedEventArgs e)
		{
			mModel.OnAddFavorite();

			System.Windows.Input.Keyboard.Focus(tvFavorites);
		}

		/// <summary>
		/// Also reached from the Delete key with null event args. After the model confirms the
		/// deletion, the node is removed locally rather than reloading the tree, and selection
		/// moves to the sibling now at the same index, else the last sibling, else the parent.
		/// Deleting index 2 of 3 leaves 2 children, and 2 is not below 2, so index 1 is chosen;
		/// deleting an only child gives -1 and the parent is selected.
		/// </summary>
		private void btnDelete_Click(object sender, RoutedEventArgs e)
		{
			FavoriteViewModel item = tvFavorites.SelectedItem as FavoriteViewModel;

			if (item != null)
			{
				FavoriteItem fav = item.Favorite;
				if (mModel.OnDeleteFavorite(fav.HostKey, fav.ItemKey))
				{
					FavoriteViewModel parent = item.Parent;

					int index = parent.Children.IndexOf(item);
					parent.Children.Remove(item);

					int next_sel_index = index < parent.Children.Count ? index : parent.Children.Count - 1;

					FavoriteViewModel parentToSelect = null;

					if (next_sel_index >= 0)
					{
						parentToSelect = parent.Children[next_sel_index];
					}
					else
					{
						parentToSelect = parent;
					}
					parentToSelect.IsSelected = true;
					// Keeps the model's selection in step with the newly selected node, using the
					// same clear-then-set pair as TreeView_SelectedItemChanged.
					mModel.ClearSelection();
					mModel.SetSelection(parentToSelect.Favorite.HostKey, parentToSelect.Favorite.ItemKey);
				}
			}
			System.Windows.Input.Keyboard.Focus(tvFavorites);
		}

		/// <summary>
		/// Opens the button's own context menu below the button on an ordinary left click.
		/// </summary>
		private void btnTool_Click(object sender, RoutedEventArgs e)
		{
			Button tmp = sender as Button;
			
			if (tmp.ContextMenu != null)
			{
				tmp.ContextMenu.PlacementTarget = tmp;
				tmp.ContextMenu.Placement = PlacementMode.Bottom;
                tmp.ContextMenu.IsOpen = true;
			}
		}

		private void OnMenuItemEditHostClicked(object sender, RoutedEventArgs e)
		{
			FavoriteViewModel item = tvFavorites.SelectedItem as FavoriteViewModel;

			if (item != null)
			{
				FavoriteItem fav = item.Favorite;
				
				mModel.OnEditHost(fav.HostKey);
			}
			System.Windows.Input.Keyboard.Focus(tvFavorites);
		}

		private void OnMenuItemRefreshExpandedHostsClicked(object sender, RoutedEventArgs e)
		{
			mModel.OnRefreshHosts();
			System.Windows.Input.Keyboard.Focus(tvFavorites);
		}

		/// <summary>
		/// Only containers generated directly by tvFavorites resolve to an index here; any other
		/// container yields -1 and no host is expanded in the model.
		/// </summary>
		private void TreeViewItem_Expanded(object sender, RoutedEventArgs e)
		{
			mUpdateEnabled = false;
			TreeViewItem item = e.OriginalSource as TreeViewItem;

			if (item != null)
			{
				int index = tvFavorites.ItemContainerGenerator.IndexFromContainer(item);

				if (index != -1)
				{
					FavoriteViewModel parent = tvFavorites.Items[index] as FavoriteViewModel;

					if (parent != null)
					{
						FavoriteItem fav = parent.Favorite;

						// A wait cursor covers both the model call and the reload; setting null
						// afterwards returns to the inherited cursor.
						this.Cursor = Cursors.Wait;

						mModel.OnExpandHost(fav.HostKey);
						parent.LoadChildren();

						this.Cursor = null;
					}
				}
			}
			mUpdateEnabled = true;
		}

		/// <summary>
		/// Called from outside the window; it forces a full reload unless a host expansion is in
		/// progress.
		/// </summary>
		public void NotifyDataChanged()
		{
			if (mUpdateEnabled)
			{
				this.ReloadTree(true);
			}
		}

		private void tbSearch_TextChanged(object sender, TextChangedEventArgs e)
		{
			String searchString = tbSearch.Text;
			// Every edit passes the text to the model by ref and then forces a full reload so the
			// tree shows the filtered result.
			mModel.SetSearchString(ref searchString);

			this.ReloadTree(true);
		}

		private void TreeView_SelectedItemChanged(object sender, RoutedEventArgs e)
		{
			if (tvFavorites.SelectedItem != null)
			{
				FavoriteViewModel item = (FavoriteViewModel)tvFavorites.SelectedItem;

				if (item != null)
				{
					FavoriteItem fav = item.Favorite;
					
					// only a host (not a child item) can be edited, and only if the model allows it
					menuItemEditHost.IsEnabled = (fav.ItemKey <= 0 && mModel.FavoritesHostCanBeEdited(fav.HostKey));

                    // check if the delete button should be enabled

                    bool deleteBtnEnabled = false;
                    // An ItemKey of 0 or less marks a host node; hosts and child items use
                    // separate model permissions, and the minus image is dimmed to half opacity
                    // when deletion is not allowed.
                    if (fav.ItemKey <= 0)
                    {
                        deleteBtnEnabled = mModel.FavoritesHostCanBeDeleted(fav.HostKey);
                    }
                    else
                    {
                        deleteBtnEnabled = mModel.HostChildrenCanBeDeleted(fav.HostKey);
                    }

                    btnDelete.IsEnabled = deleteBtnEnabled;
                    imgMinusButton.Opacity = deleteBtnEnabled ? 1.0 : 0.5;

					mModel.ClearSelection();
					mModel.SetSelection(fav.HostKey, fav.ItemKey);
				}
			}
		}

		private void TreeViewItem_Selected(object sender, RoutedEventArgs e)
		{
			TreeViewItem item = sender as TreeViewItem;

			if (item != null)
			{
				// Marking the event handled stops it bubbling up to ancestor TreeViewItems, so
				// only the selected node is scrolled into view.
				item.BringIntoView();
				e.Handled = true;
			}
		}

		/// <summary>
		/// Searches forward in display order for the next node whose name starts with key. It scans
		/// the node's expanded children depth-first, then the following siblings. With loopAround
		/// it climbs upward, and once lastItem, the bottom visible node, has been passed it jumps
		/// to the root so the search wraps to the top. Meeting current again returns null, which
		/// ends a full cycle without a match.
		/// </summary>
		private FavoriteViewModel FindMatchedNextItem(FavoriteViewModel current, int key, bool searchMyChildren, bool loopAround, FavoriteViewModel lastItem)
		{
			bool lastItemSkipped = (current == lastItem);
			// Starting with parent equal to current makes the first pass search current's own
			// children and then its later siblings.
			FavoriteViewModel parent = current; // themself is also its parent
			FavoriteViewModel nextMatchItem = null;

			while (nextMatchItem == null && parent != null)
			{
				if (searchMyChildren && parent.Children.Count > 0 && parent.IsExpanded)
				{
					Collection<FavoriteViewModel> children = parent.Children;

					for (int i = 0; i < children.Count && nextMatchItem == null; i++)
					{
						if (children[i] == current)
							return null;
						if (children[i] == lastItem)
							lastItemSkipped = true;

						// key is a virtual-key code; for letters it equals the upper-case
						// character, e.g. pressing A gives 65, which is 'A'. Comparing both cases
						// of the first character therefore lets "apple" and "Apple" both match.
						char low = children[i].Name.ToLower()[0];
						char up = children[i].Name.ToUpper()[0];

						if (low == key || up == key)
						{
							nextMatchItem = children[i];
						}
						else if (children[i].IsExpanded)
						{
							// The nested search has loopAround false, so it stays inside that
							// expanded subtree.
							nextMatchItem = FindMatchedNextItem(children[i], key, true, false, lastItem);
						}
					}
				}

				if (nextMatchItem == null && parent.Parent != null)
				{
					Collection<FavoriteViewModel> friends = parent.Parent.Children;

					int current_idx = friends.IndexOf(parent) + 1;

					for (int i = current_idx; i < friends.Count && nextMatchItem == null; i++)
					{
						if (friends[i] == current)
							return null;
						if (friends[i] == lastItem)
							lastItemSkipped = true;

						char low = friends[i].Name.ToLower()[0];
						char up = friends[i].Name.ToUpper()[0];

						if (low == key || up == key)
						{
							nextMatchItem = friends[i];
						}
						else if (friends[i].IsExpanded)
						{
							nextMatchItem = FindMatchedNextItem(friends[i], key, true, false, lastItem);
						}
					}
				}

				// When nothing was found, the search climbs. Once the bottom node has been passed
				// it jumps to the root and searches its children from the start; otherwise it goes
				// up one level and, with searchMyChildren false, only scans that ancestor's later
				// siblings.
				if (nextMatchItem == null)
				{
					if (loopAround == false)
						break;

					if (lastItemSkipped)
					{
						while (parent.Parent != null)
						{
							parent = parent.Parent;
						}
					}
					else
					{
						parent = parent.Parent;
					}

					nextMatchItem = FindMatchedNextItem(parent, key, lastItemSkipped, false, lastItem);

					// Stops once the root itself has been searched without a match.
					if (nextMatchItem == null && parent.Parent == null)
						break;
				}
			}

			return nextMatchItem;
		}

		/// <summary>
		/// Finds the bottom visible node by starting from the last top-level item and following the
		/// last child of each expanded node. It passes that node as lastItem, selects any match and
		/// returns true so the key press is marked handled.
		/// </summary>
		private bool TreeViewTypeAheadSimulator(KeyEventArgs e)
		{
			int keyCode = KeyInterop.VirtualKeyFromKey(e.Key);
			FavoriteViewModel currentSel = tvFavorites.SelectedItem as FavoriteViewModel;

			if (currentSel == null)
				return false;

			FavoriteViewModel lastItemInTree = (tvFavorites.Items.Count > 0) ? tvFavorites.Items[tvFavorites.Items.Count - 1] as FavoriteViewModel : null;

			while (lastItemInTree != null && lastItemInTree.IsExpanded)
			{
				if (lastItemInTree.Children.Count <= 0)
					break;
				
				lastItemInTree = lastItemInTree.Children[lastItemInTree.Children.Count - 1];
			}

			// currentSel.IsSelected decides whether the current node's own children are searched
			// first.
			FavoriteViewModel nextMatchItem = FindMatchedNextItem(currentSel, keyCode, currentSel.IsSelected, true, lastItemInTree);

			if (nextMatchItem != null)
			{
				nextMatchItem.IsSelected = true;
				return true;
			}
			return false;
		}

		private void tvFavorites_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			// The delete handler does not read its event args, so passing null is enough here.
			if (e.Key == Key.Delete)
			{
				this.btnDelete_Click(sender, null);
				return;
			}
			// Keys that select no match stay unhandled, so the TreeView processes them normally.
			e.Handled = TreeViewTypeAheadSimulator(e);
		}

		private void TreeViewItem_MouseDoubleClicked(object sender, RoutedEventArgs e)
		{
			TreeViewItem treeItem = sender as TreeViewItem;
			FavoriteViewModel fvm = (treeItem != null) ? treeItem.Header as FavoriteViewModel : null;
			
			if (fvm != null)
			{
				FavoriteItem fav = fvm.Favorite;

				// Host nodes (ItemKey 0) are not opened and the event is left unhandled for them.
				if (fav.ItemKey != 0)
				{
					mModel.OnOpenFavorite(fav.HostKey, fav.ItemKey);
					e.Handled = true;
				}
			}
        }

        private void TreeViewItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The press position that the drag threshold below is measured from.
            mLastMouseDown = e.GetPosition(tvFavorites);
        }

        /// <summary>
        /// Only child items (ItemKey &gt; 0) can be dragged. DoDragDrop blocks until the drop ends,
        /// and TreeViewItem_Drop runs in between to set mOverItem. The conditions after it repeat
        /// CheckDropTarget, then the model performs the move and the source parent reloads its
        /// children to show the new order.
        /// </summary>
        private void TreeViewItem_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            try
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    // Get the current mouse position
                    Point mousePos = e.GetPosition(tvFavorites);

                    // If the mouse moves more than 10 pixels, register a drag
                    if (Math.Abs(mousePos.X - mLastMouseDown.X) > 10 ||
                        Math.Abs(mousePos.Y - mLastMouseDown.Y) > 10)
                    {
                        //get item to be drag
                        
                        mDraggedItem = (FavoriteViewModel)tvFavorites.SelectedItem;

                        if (mDraggedItem != null
                            && mDraggedItem.Favorite.ItemKey > 0)
                        {
                            DragDropEffects finalDropEffect = DragDrop.DoDragDrop(tvFavorites, tvFavorites.SelectedValue, DragDropEffects.Move);
                            if (finalDropEffect == DragDropEffects.Move
                                && mOverItem != null
                                && mDraggedItem.Favorite.ItemKey != mOverItem.Favorite.ItemKey
                                && mDraggedItem.Favorite.HostKey == mOverItem.Favorite.HostKey
                                && mDraggedItem.Favorite.ItemKey > 0
                                && mOverItem.Favorite.ItemKey > 0)
                            {
                                // Move the favorite
                                mModel.MoveFavorite(mDraggedItem.Favorite.HostKey, mDraggedItem.Favorite.ItemKey, mOverItem.Favorite.HostKey, mOverItem.Favorite.ItemKey);
                                FavoriteViewModel fvParent = mDraggedItem.Parent;
                                // Reloading from the parent picks up the order the model now
                                // holds, rather than moving nodes locally.
                                fvParent.LoadChildren();

                                mOverItem = null;
                                mDraggedItem = null;
                                RemoveTreeViewDragFeedbackSeparator();
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Sets the allowed effect through CheckDropTarget, auto-scrolls near the tree's edges and
        /// positions the insertion separator over the target node.
        /// </summary>
        private void TreeViewItem_DragOver(object sender, System.Windows.DragEventArgs e)
        {
            try
            {
                Point mousePos = e.GetPosition(tvFavorites);
                // If the mouse moves more than 10 pixels, register a drag
                if (Math.Abs(mousePos.X - mLastMouseDown.X) > 10 ||
                    Math.Abs(mousePos.Y - mLastMouseDown.Y) > 10)
                {
                    TreeViewItem targetItem = GetNearestContainer(e.OriginalSource as UIElement);
                    FavoriteViewModel overItem = targetItem != null ? targetItem.Header as FavoriteViewModel : null;

                    if (CheckDropTarget(mDraggedItem, overItem))
                    {
                        e.Effects = DragDropEffects.Move;
                    }
                    else
                    {
                        e.Effects = DragDropEffects.None;
                    }

                    FrameworkElement scrollingSurface = tvFavorites;
                    if (scrollingSurface != null)
                    {
                        ScrollViewer scrollViewer = FMUtils.FindVisualChild<ScrollViewer>(scrollingSurface);
                        if (scrollViewer != null)
                        {
                            // Within 60 pixels of either edge, each DragOver event scrolls 20
                            // pixels; in a 300 pixel tall tree a pointer at y = 250 is past 240
                            // and scrolls down.
                            double dragDistance = 60;
                            double mouseVerticalPos = e.GetPosition(scrollingSurface).Y;
                            double offset = 20;
                            if (mouseVerticalPos < dragDistance) // Top of visible list?  
                            {
                                //Scroll up   
                                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - offset);
                            }
                            else if (mouseVerticalPos > scrollingSurface.ActualHeight - dragDistance) //Bottom of visible list?  
                            {
                                //Scroll down  
                                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + offset);
                            }
                        }
                    }
                    if (e.Effects == DragDropEffects.Move && targetItem != null)
                    {
                        // Place the separator above or below the target item
                        AdornerLayer layer = AdornerLayer.GetAdornerLayer(tvFavorites);
                        Point currentPoint = e.GetPosition(tvFavorites);
                        Rect bounds = new Rect();
                        Point bp = new Point();
                        
                        // X is zeroed so the line starts at the tree's left edge; only Y follows
                        // the target.
                        currentPoint.X = 0;
                        bounds = VisualTreeHelper.GetDescendantBounds(targetItem);
                        bp = e.GetPosition(targetItem);
                        FavoriteViewModel targetFavVM = targetItem.Header as FavoriteViewModel;
                        int targetIndex = targetFavVM.Parent.Children.IndexOf(targetFavVM);
                        int draggedItemIdx = mDraggedItem.Parent.Children.IndexOf(mDraggedItem);
                        bp = targetItem.TranslatePoint(new Point(0, 0), tvFavorites);
                        // The line sits on the target's top edge when dragging upward and on its
                        // bottom edge when the target lies below; e.g. dragged index 1 onto target
                        // index 3 draws it under the target.
                        if (targetIndex > draggedItemIdx)
                        {
                            bp.Y += bounds.Height;   
                        }
                        currentPoint.Y = bp.Y;

                        if (visualFeedBackOnDrag == null)
                        {
                            visualFeedBackOnDrag = new TreeViewDragFeedbackSeparator(tvFavorites);
                            layer.Add(visualFeedBackOnDrag);
                        }
                        visualFeedBackOnDrag.currentPoint = currentPoint;
                        
                        // Update makes the layer redraw the adorner at the new currentPoint.
                        layer.Update();
                    }
                }

                e.Handled = true;
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Only records the target and reports Move; the actual move runs in TreeViewItem_MouseMove
        /// once DoDragDrop returns.
        /// </summary>
        private void TreeViewItem_Drop(object sender, DragEventArgs e)
        {
            try
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                TreeViewItem targetItem = GetNearestContainer(e.OriginalSource as UIElement);
                FavoriteViewModel overItem = targetItem != null ? targetItem.Header as FavoriteViewModel : null;
                if (overItem != null && mDraggedItem != null)
                {
                    mOverItem = overItem;
                    e.Effects = DragDropEffects.Move;
                }
            }
            catch (Exception)
            {

            }
        }

        private void TreeViewItem_DragLeave(object sender, DragEventArgs e)
        {
            RemoveTreeViewDragFeedbackSeparator();
        }

        private void RemoveTreeViewDragFeedbackSeparator()
        {
            try
            {
                if (visualFeedBackOnDrag != null)
                {
                    AdornerLayer.GetAdornerLayer(tvFavorites).Remove(visualFeedBackOnDrag);
                    visualFeedBackOnDrag = null;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// True only for two different child items of the same host: host 3 item 5 onto host 3 item
        /// 7 passes, while host 4 item 7 or a host node (ItemKey 0 or less) fails.
        /// </summary>
        private bool CheckDropTarget(FavoriteViewModel sourceItem, FavoriteViewModel targetItem)
        {
            bool _isEqual = false;

            if (sourceItem.Favorite.ItemKey != targetItem.Favorite.ItemKey
                && sourceItem.Favorite.HostKey == targetItem.Favorite.HostKey
                && sourceItem.Favorite.ItemKey > 0
                && targetItem.Favorite.ItemKey > 0)
            {
                _isEqual = true;
            }

            return _isEqual;
        }

        /// <summary>
        /// Walks up the visual tree from the hit element to the first TreeViewItem; returns null if
        /// none is found.
        /// </summary>
        private TreeViewItem GetNearestContainer(UIElement element)
        {
            TreeViewItem container = element as TreeViewItem;
            while ((container == null) && (element != null))
            {
                element = VisualTreeHelper.GetParent(element) as UIElement;
                container = element as TreeViewItem;
            }
            return container;
        }
	}
	/// <summary>
	/// Draws a 1.5 pixel horizontal line in the window text colour at currentPoint.Y across the
	/// tree. Because it is not hit-test visible, drag events still reach the tree items underneath.
	/// </summary>
	public class TreeViewDragFeedbackSeparator : Adorner
	    {
	        public TreeViewDragFeedbackSeparator(UIElement element)
	            : base(element)
	        {
	            IsHitTestVisible = false;
	        }
	
	        /// <summary>
	        /// Position in tvFavorites coordinates, set by DragOver before the layer is updated.
	        /// </summary>
	        public Point currentPoint { get; set; }
	
	        protected override void OnRender(DrawingContext drawingContext)
	        {
	            base.OnRender(drawingContext);
	            TreeView tv = AdornedElement as TreeView;
	            ScrollViewer scrollViewer = FMUtils.FindVisualChild<ScrollViewer>(tv);
	            // With X at 0 the line spans the whole width; a 300 pixel wide tree with a visible
	            // 17 pixel scrollbar ends the line at 283.
	            double nailX = currentPoint.X + tv.ActualWidth;
	            if (scrollViewer != null && scrollViewer.ComputedVerticalScrollBarVisibility == Visibility.Visible)
	            {
	                ScrollBar scrollBar = FMUtils.FindVisualChild<ScrollBar>(tv);
	                if (scrollBar != null) nailX -= scrollBar.Width;
	            }
	            Point nailPoint = new Point(nailX, currentPoint.Y);
	            Pen pen = new Pen(SystemColors.WindowTextBrush, 1.5);
	            drawingContext.DrawLine(pen, currentPoint, nailPoint);
	        } 
	    }
}
