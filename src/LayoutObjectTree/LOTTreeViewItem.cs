/*
 * Shows one layout object as a tree item whose name, type icon, expansion and visibility all come
 * from the model by the object's key. Renames, expansion changes and menu commands go back to that
 * model. A single SelectionVisualState drives the item's look: background, text color, header edit
 * mode and whether the visibility button shows. Drag state lives in static members shared by every
 * item: a press records the item, a long enough move starts the drag, and an insertion adorner
 * marks the drop side.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows.Automation;

namespace WindowsUI.LayoutObjectTree
{
	[DebuggerDisplay("HeaderText = {HeaderText}, LayoutObjectKey = {LayoutObjectKey}, LayoutObjectType = {LayoutObjectType}, SelectionVisualState = {SelectionVisualState}, IsLayoutObjectVisible = {IsLayoutObjectVisible}, IsExpanded = {IsExpanded}, Items.Count = {Items.Count}")]
	public partial class LOTTreeViewItem : TreeViewItem, INotifyPropertyChanged
	{
		private ILayoutObjectTreeModel mModel;
		private SelectionState mInteraction;

		private LOTTreeViewItem()
		{
			InitializeComponent();
		}

		public LOTTreeViewItem(ILayoutObjectTreeModel model, ulong layoutObjectKey)
		{
			InitializeComponent();
			// A method group is assigned here, not a value; CanRename reads mModel only when it is
			// called, so it still works although mModel is set on the lines below.
			headerTextBox.IsEditable = CanRename;

			mModel = model;
			LayoutObjectKey = layoutObjectKey;
			DataContext = LayoutObjectKey;

			// Data is loaded before the selection state is set because that setter reads
			// IsLayoutObjectVisible and the model to pick the text color and the visibility
			// button.
			RefreshLayoutObjectData();
			SelectionVisualState = SelectionState.Default;
		}

		public string HeaderText
		{
			get
			{
				return headerTextBox.Text;
			}
			set
			{
				headerTextBox.Text = value;
				AutomationProperties.SetName(this, value);
			}
		}

		public LayoutObjectType LayoutObjectType { get; private set; }

		public ulong LayoutObjectKey { get; private set; }

		public bool IsChildItemsRefreshNeeded
		{
			get
			{
				// Only counts are compared: 3 model children against 3 items gives false, and 2
				// against 3 gives true.
				return mModel.NumberOfChildrenOfObject(LayoutObjectKey) != Items.Count;
			}
		}

		public void RefreshLayoutObjectData()
		{
			// The header shows GetObjectDisplayName here, while editing loads GetObjectName, so
			// the two texts can differ.
			HeaderText = mModel.GetObjectDisplayName(LayoutObjectKey);
			LayoutObjectType = mModel.GetObjectType(LayoutObjectKey);
			RefreshVisibility();
			headerImage.Source = LOTUtilities.GetLayoutObjectTypeIcon(LayoutObjectType);
			// Changing IsExpanded raises Expanded or Collapsed, whose handlers write the same
			// preference back to the model.
			IsExpanded = mModel.GetObjectExpansionPref(LayoutObjectKey);
		}

		public void RefreshVisibility()
		{
			IsLayoutObjectVisible = mModel.GetObjectVisibility(LayoutObjectKey);
		}

		public void CommitLayoutObjectName()
		{
			if (SelectionVisualState == SelectionState.Editing)
			{
				// Leaving Editing first takes the header box out of edit mode and puts focus back
				// on the item before the model is asked to rename.
				SelectionVisualState = SelectionState.ActiveSelection;
				this.Focus();

			    // If the model rejects the name, all data is reloaded from the model, so the
			    // header drops the rejected text.
			    if (!mModel.ChangeObjectName(LayoutObjectKey, HeaderText))
				{
					RefreshLayoutObjectData();
				}
			}
		}

		private void lotTreeViewItem_Expanded(object sender, RoutedEventArgs e)
		{
			mModel.SetObjectExpansionPref(LayoutObjectKey, true);
		}

		private void lotTreeViewItem_Collapsed(object sender, RoutedEventArgs e)
		{
			mModel.SetObjectExpansionPref(LayoutObjectKey, false);
		}

		/// <summary>
		/// Starts true, so a first load that also finds the object visible skips the setter's work
		/// and leaves the colors to the SelectionVisualState setter.
		/// </summary>
		private bool isLayoutObjectVisible = true;
		public bool IsLayoutObjectVisible
		{
			get
			{
				return isLayoutObjectVisible;
			}
			private set
			{
				if (isLayoutObjectVisible != value)
				{
					//update appearance based on new visibility
					if (value || (SelectionVisualState == SelectionState.Editing))
					{
						headerTextBox.Foreground = SystemColors.ControlTextBrush; //visible
					}
					else
					{
						headerTextBox.Foreground = SystemColors.AppWorkspaceBrush; //NOT visible
					}

					// A hidden object dims its icon and visibility button to half opacity, while
					// the text color above keeps the normal brush during Editing.
					if (value)
					{
						headerImage.Opacity = 1.0;
						headerButton.Opacity = 1.0;
					}
					else
					{
						headerImage.Opacity = 0.5;
						headerButton.Opacity = 0.5;
					}

					isLayoutObjectVisible = value;
					if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("IsLayoutObjectVisible"));
				}
			}
		}

		public SelectionState SelectionVisualState
		{
			get
			{
				return mInteraction;
			}
			set
			{
				mInteraction = value;

				bool shouldShowVisibilityButton = false;
				// Default and ActiveSelection also pass false and true to UpdateClickTime. The
				// hover and inactive states leave it untouched, and Editing switches the box into
				// edit mode through EditHeaderTextBox.
				switch (value)
				{
					case SelectionState.Default:
						this.Background = SystemColors.WindowBrush;
						headerGrid.Background = SystemColors.WindowBrush;
						headerTextBox.IsEditing = false;
						headerTextBox.UpdateClickTime(false);
						break;
					case SelectionState.ActiveSelection:
						this.Background = SystemColors.GradientInactiveCaptionBrush;
						headerGrid.Background = SystemColors.GradientInactiveCaptionBrush;
						headerTextBox.IsEditing = false;
						headerTextBox.UpdateClickTime(true);
						break;
					case SelectionState.UnselectedHover:
					case SelectionState.InactiveSelection:
						this.Background = SystemColors.MenuBrush;
						headerGrid.Background = SystemColors.MenuBrush;
						headerTextBox.IsEditing = false;
						break;
					case SelectionState.Editing:
						this.Background = SystemColors.GradientInactiveCaptionBrush;
						headerGrid.Background = SystemColors.GradientInactiveCaptionBrush;
						EditHeaderTextBox();
						break;
				}

				//update looks of headerTextBox based on IsLayoutObjectVisible
				//the value of IsLayoutObjectVisible will not have been updated
				//if SelectionState has caused the header to display be in Editing state
				if (IsLayoutObjectVisible || (value == SelectionState.Editing))
				{
					headerTextBox.Foreground = SystemColors.ControlTextBrush; //visible
				}
				else
				{
					headerTextBox.Foreground = SystemColors.AppWorkspaceBrush; //NOT visible
				}

				//update display of headerButton
				bool isVisibilityChengeable = mModel.IsObjectVisibilityChangeable(LayoutObjectKey);
				// Example: an item in ActiveSelection whose object the model allows to be shown or
				// hidden gets the button; the same item in Default never does.
				shouldShowVisibilityButton = (value != SelectionState.Default) && isVisibilityChengeable;
				if (shouldShowVisibilityButton)
				{
					headerButton.Visibility = Visibility.Visible;
				}
				else
				{
					headerButton.Visibility = Visibility.Collapsed;
				}
			}
		}

		/// <summary>
		/// The header's mouse handlers move only between Default and UnselectedHover, so hovering
		/// leaves any selection state alone.
		/// </summary>
		public enum SelectionState
		{
			Default,
			UnselectedHover,
			ActiveSelection,
			InactiveSelection,
			Editing
		}

		public event PropertyChangedEventHandler PropertyChanged;

		#region MouseEvents

		private void headerGrid_MouseEnter(object sender, MouseEventArgs e)
		{
			if (SelectionVisualState == SelectionState.Default)
			{
				SelectionVisualState = SelectionState.UnselectedHover;
			}
		}

		private void headerGrid_MouseLeave(object sender, MouseEventArgs e)
		{
			if (SelectionVisualState == SelectionState.UnselectedHover)
			{
				SelectionVisualState = SelectionState.Default;
			}
		}

		//Do not forward key events to our child controls, particularly the TextBox
		protected override void OnKeyDown(KeyEventArgs e)
		{
			// base.OnKeyDown is not called, so TreeViewItem's own key handling is skipped for this
			// item. Leaving Handled false lets the key event keep routing up to ancestors.
			e.Handled = false;
		}

		#endregion

		#region Rename Support

		/// <summary>
		/// The object parameter is ignored; the answer depends only on the model and this item's
		/// key.
		/// </summary>
		public bool CanRename(object data)
		{
			return mModel.ObjectAllowsRenaming(LayoutObjectKey);
		}

		public void EditHeaderTextBox()
		{
			HeaderText = mModel.GetObjectName(LayoutObjectKey);
			headerTextBox.IsEditing = true;
		}
		
		/// <summary>
		/// Restores the model's name before committing, so the model gets back the unchanged name
		/// and the item leaves Editing.
		/// </summary>
		private void RevertHeaderTextBox()
		{
			HeaderText = mModel.GetObjectName(LayoutObjectKey);
			CommitLayoutObjectName();
		}

		#endregion

		private void headerTextBox_EditExecuted(object sender, EventArgs e)
		{
			if (SelectionVisualState != SelectionState.Editing)
			{
				// Guarded so that a repeated edit command doesn't reload the model's name over
				// text already being typed.
				SelectionVisualState = SelectionState.Editing;
			}
		}

		private void headerTextBox_SaveExecuted(object sender, EventArgs e)
		{
			CommitLayoutObjectName();
		}

		private void headerTextBox_RevertExecuted(object sender, EventArgs e)
		{
			RevertHeaderTextBox();
		}

		#region Dragging Support

		/// <summary>
		/// Static, so only one drag is tracked across all items; the recorded item stays until
		/// MouseLeftButtonUp clears it.
		/// </summary>
		public static LOTTreeViewItem DraggedItem { get; set; }
		private static Point FirstDragPoint { get; set; }
		private static FMInsertionAdorner InsertionAdorner { get; set; }

		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonDown(e);
			// A press on a header scrolled more than the drag distance out of view records
			// nothing, so no drag can start from it.
			if (IsHeaderMostlyDisplayed(SystemParameters.MinimumVerticalDragDistance))
			{
				//Store the click position, but don't do anything yet.
				//We need to wait until the user moves the mouse to see
				//if they are trying to drag the tree view item.
				FirstDragPoint = e.GetPosition(this);
				DraggedItem = this;
			}
		}

		private void lotTreeViewItem_MouseMove(object sender, MouseEventArgs e)
		{
			// Only drag while the left mouse button is held down.
			if (e.LeftButton == MouseButtonState.Pressed)
			{
				if (DraggedItem != null)
				{
					Point pt = e.GetPosition(this);
					// No drag starts while the header is being edited, but the move is still
					// marked handled.
					if (this.SelectionVisualState != SelectionState.Editing)
					{
						//Check if the mouse has moved a sufficient distance to begin a drag...
						//Note that DraggedItem will be different from the current item if another item has called this
						//method of a lower level in the hierarchy, in which case we need to suppress the drag for
						//the other items.
						if (DraggedItem != this || Math.Abs(FirstDragPoint.Y - pt.Y) >= SystemParameters.MinimumVerticalDragDistance)
						{
							//Start the drag
							DataObject obj = new DataObject();
							// The payload carries the item type under typeof(Type) and the object
							// key under typeof(ulong). It uses DraggedItem's key, which can belong
							// to a descendant that recorded the press.
							obj.SetData(typeof(Type), typeof(LOTTreeViewItem));
							obj.SetData(typeof(ulong), DraggedItem.LayoutObjectKey);
							// DoDragDrop blocks until the drag ends and offers only a move.
							DragDrop.DoDragDrop(this, obj, DragDropEffects.Move);
						}
					}
					e.Handled = true;
				}
			}
		}

		private void lotTreeViewItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			// Releasing the button drops any pending drag and clears the shared insertion line.
			DraggedItem = null;
			RemoveAdorner();
		}

		internal bool IsHeaderFullyDisplayed()
		{
			return IsHeaderMostlyDisplayed(0);
		}

		private bool IsHeaderMostlyDisplayed(double threshold)
		{
			if (!this.IsVisible)
			{
				return false;
			}

			ScrollViewer layoutObjectTree = LOTUtilities.GetVisualParent<ScrollViewer>(this);

			//get pos, convert it to treeview coordinates
			GeneralTransform layoutObjectTreeTransformation = this.TransformToAncestor(layoutObjectTree);
			// Only the header grid is measured, not the expanded children, so a tall expanded item
			// can still count as displayed.
			Rect headerBounds = layoutObjectTreeTransformation.TransformBounds(new Rect(0, 0, this.headerGrid.RenderSize.Width, this.headerGrid.RenderSize.Height));

			// Adding VerticalOffset turns viewport-relative positions into scrolled-content
			// positions, which match the viewport bounds below.
			double headerTopConvertedToLayoutObjectTreeCoords = headerBounds.Top + layoutObjectTree.VerticalOffset;
			double headerBottomConvertedToLayoutObjectTreeCoords = headerBounds.Bottom + layoutObjectTree.VerticalOffset;

			//scrollviewer's view port
			double viewPortTop = layoutObjectTree.VerticalOffset - threshold;
			// Worked example: VerticalOffset 100, ViewportHeight 200, Padding.Top 0 and threshold
			// 4 give a range of 96 to 304. A header whose top is 3 above the viewport sits at 97
			// and still counts.
			double viewPortBottom = layoutObjectTree.VerticalOffset + layoutObjectTree.ViewportHeight + layoutObjectTree.Padding.Top + threshold;

			return (viewPortTop <= headerTopConvertedToLayoutObjectTreeCoords) && (viewPortBottom >= headerBottomConvertedToLayoutObjectTreeCoords);
		}

		public bool IsInBottomHalf(Point mousePosition)
		{
			// ActualHeight covers the whole item, including expanded children. With ActualHeight
			// 40, a Y of 20 counts as the bottom half.
			return mousePosition.Y >= ActualHeight / 2.0;
		}

		public void UpdateAdorner(Point mousePosition)
		{
			bool shouldDropBelow = IsInBottomHalf(mousePosition);

			// If this is a different adorner than before, remove the old one and create the new one...
			if ((InsertionAdorner == null) || (shouldDropBelow != InsertionAdorner.IsInsertionLineOnBottom))
			{
				// The adorner is static and shared by all items. A new one is built only when none
				// exists or the mouse has crossed to the other half.
				RemoveAdorner();
				AdornerLayer layer = AdornerLayer.GetAdornerLayer(this);
				InsertionAdorner = new FMInsertionAdorner(this, shouldDropBelow);
				layer.Add(InsertionAdorner);
				layer.Update(this);
			}
		}

		/// <summary>
		/// Returns true only when an adorner was present and has been removed.
		/// </summary>
		public bool RemoveAdorner()
		{
			if (InsertionAdorner != null)
			{
				AdornerLayer layer = AdornerLayer.GetAdornerLayer(this);
				layer.Remove(InsertionAdorner);
				InsertionAdorner = null;
				return true;
			}

			return false;
		}

		#endregion

		public event EventHandler LayoutObjectVisibilityButtonClicked;

		private void headerButton_Click(object sender, RoutedEventArgs e)
		{
			//inform parent control
			if (LayoutObjectVisibilityButtonClicked != null) LayoutObjectVisibilityButtonClicked(this, new EventArgs());
			e.Handled = true;
		}

		#region ContextMenu Support

		public event EventHandler HideOthers;
		public event EventHandler HideOverlapping;
		public event EventHandler HideOverlappingAndUnderlapping;

		/// <summary>
		/// Reads the model afresh on every call, enabling Rename and showing or collapsing the
		/// formatting, script trigger and add-on entries.
		/// </summary>
		public void RefreshContextMenu()
		{
			contextMenuItemRename.IsEnabled = mModel.ObjectAllowsRenaming(LayoutObjectKey);

			//determine which for-menu items are visible and position then accordingly
			bool canExecuteConditionalFormatting = mModel.CanExecuteConditionalFormatting();
			bool canExecuteSetScriptTrigger = mModel.CanExecuteSetScriptTrigger();
			bool canExecuteCreateAddon = mModel.CanExecuteCreateAddon();

			// The formatting separator shows if either entry below it shows; the add-on separator
			// follows the single add-on entry.
			contextMenuFormattingSeparator.Visibility = LOTUtilities.ConvertBoolToVisibility(canExecuteConditionalFormatting || canExecuteSetScriptTrigger);
			contextMenuItemConditionalFormatting.Visibility = LOTUtilities.ConvertBoolToVisibility(canExecuteConditionalFormatting);
			contextMenuItemSetScriptTrigger.Visibility = LOTUtilities.ConvertBoolToVisibility(canExecuteSetScriptTrigger);

			contextMenuAddonSeparator.Visibility = LOTUtilities.ConvertBoolToVisibility(canExecuteCreateAddon);
			contextMenuItemCreateAddon.Visibility = LOTUtilities.ConvertBoolToVisibility(canExecuteCreateAddon);
		}

		private void contextMenuItemHideOthers_Click(object sender, RoutedEventArgs e)
		{
			// The hide entries raise events with this item as sender and leave the action to
			// subscribers. The formatting, script trigger and add-on entries call the model
			// directly.
			if (HideOthers != null) HideOthers(this, new EventArgs());
			e.Handled = true;
		}

		private void contextMenuItemHideOverlapping_Click(object sender, RoutedEventArgs e)
		{
			if (HideOverlapping != null) HideOverlapping(this, new EventArgs());
			e.Handled = true;
		}

		private void contextMenuItemHideOverlappingAndUnderlapping_Click(object sender, RoutedEventArgs e)
		{
			if (HideOverlappingAndUnderlapping != null) HideOverlappingAndUnderlapping(this, new EventArgs());
			e.Handled = true;
		}

		private void contextMenuItemRename_Click(object sender, RoutedEventArgs e)
		{
			// Rename reuses the Editing state, which loads the model's name into the header box.
			SelectionVisualState = SelectionState.Editing;
			e.Handled = true;
		}

		private void contextMenuItemConditionalFormatting_Click(object sender, RoutedEventArgs e)
		{
			mModel.ExecuteConditionalFormatting();
			e.Handled = true;
		}

		private void contextMenuItemSetScriptTrigger_Click(object sender, RoutedEventArgs e)
		{
			mModel.ExecuteSetScriptTrigger();
			e.Handled = true;
		}

		private void contextMenuItemCreateAddon_Click(object sender, RoutedEventArgs e)
		{
			mModel.ExecuteCreateAddon();
			e.Handled = true;
		}

		#endregion

	}
}
