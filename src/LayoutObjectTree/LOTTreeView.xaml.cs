using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WindowsUI.LayoutObjectTree
{
  /// <summary>
  /// TreeView representation of a layout object tree model.
  /// </summary>
  public partial class LOTTreeView : TreeView, IDisposable
  {
    #region Fields

    /// <summary>
    /// Top margin of the first top level item.
    /// </summary>
    private const Double TopOfFirstElementMargin = 3;

    /// <summary>
    /// Number of created items between short delays while building the tree.
    /// </summary>
    private const Int32 DelayInterval = 2;

    /// <summary>
    /// Distance from the tree edge in which a drag scrolls the tree.
    /// </summary>
    private const Double VerticalScrollRegion = 15;

    /// <summary>
    /// Distance from the tree edge in which a drag scrolls the tree fast.
    /// </summary>
    private const Double VerticalScrollRegionFast = 7;

    /// <summary>
    /// Slow scroll step during a drag.
    /// </summary>
    private const Double VerticalAmountToScrollSlow = 10;

    /// <summary>
    /// Fast scroll step during a drag.
    /// </summary>
    private const Double VerticalAmountToScrollFast = 40;

    private CancellationTokenSource cancelRebuildTree;

    private ILayoutObjectTreeModel mModel;

    private Dictionary<UInt64, LOTTreeViewItem> mItemDictionary;

    private UInt32 TotalItemsCreated;

    private Boolean isActive;

    private Boolean disposedValue;

    private SemaphoreSlim rebuildSemaphore = new SemaphoreSlim(1, 1);

    private Object cancelLock = new Object();

    #endregion Fields

    #region Construction

    /// <summary>
    /// Constructor.
    /// </summary>
    public LOTTreeView()
    {
      this.InitializeComponent();
      this.SelectedItemsList = new ObservableCollection<LOTTreeViewItem>();
      this.SelectedItems = new ReadOnlyObservableCollection<LOTTreeViewItem>(
          this.SelectedItemsList);
      this.mItemDictionary = new Dictionary<UInt64, LOTTreeViewItem>();
    }
    
    #endregion

    #region Creating and Populating Tree

    /// <summary>
    /// Object model that holds the logical representation of the tree.
    /// </summary>
    public ILayoutObjectTreeModel Model
    {
      get => this.mModel;
      set
      {
        this.mModel = value;
        // Clearing the model cancels any rebuild in progress. The rebuild also checks for a null
        // model before it walks the tree.
        if (this.mModel == null)
        {
          this.RequestCancelRebuild();
        }
      }
    }

    /// <summary>
    /// Asynchronously rebuild the tree from the database.
    /// </summary>
    public void RebuildTreeAsync()
    {
      this.Dispatcher.BeginInvoke(
          new Action(async () => await this.RebuildTree()),
          System.Windows.Threading.DispatcherPriority.Background);
    }

    /// <summary>
    /// Rebuild the tree from the database.
    /// </summary>
    async private Task RebuildTree()
    {
      try
      {
        CancellationToken cancelToken;
        // Cancels the previous rebuild's token before waiting on the semaphore. The older rebuild
        // then throws at its next throttle point and releases the lock, so this one does not wait
        // for a whole stale build to finish.
        cancelToken = await this.CancelAndAcquireLock();
        await this.UpdateTreeItems(cancelToken);
        await this.UpdateTreeSelection();
      }
      catch (OperationCanceledException)
      {
        return;
      }
      finally
      {
        // This runs on every path, including cancellation. If CancelAndAcquireLock throws before
        // WaitAsync completes, the release still runs without a matching wait, so the order of
        // steps in CancelAndAcquireLock matters.
        this.rebuildSemaphore.Release();
      }
    }

    /// <summary>
    /// Cancel any ongoing rebuild requests and acquire a lock for this
    /// rebuild.
    /// </summary>
    /// <returns>Cancellation token for this rebuild.</returns>
    async private Task<CancellationToken> CancelAndAcquireLock()
    {
      CancellationToken cancelToken;
      lock (this.cancelLock)
      {
        if (this.cancelRebuildTree != null)
        {
          this.cancelRebuildTree.Cancel();
        }
        this.cancelRebuildTree = new CancellationTokenSource();
        cancelToken = this.cancelRebuildTree.Token;
      }
      await this.rebuildSemaphore.WaitAsync();
      // A newer rebuild may have replaced this token while this one waited on the semaphore.
      // Throwing here skips a build whose result would be discarded anyway.
      cancelToken.ThrowIfCancellationRequested();
      return cancelToken;
    }

    /// <summary>
    /// Create tree item objects from the LayoutObjectTree.
    /// </summary>
    /// <param name="cancelToken">Cancellation request token.</param>
    async private Task UpdateTreeItems(CancellationToken cancelToken)
    {
      this.ClearAllItems();
      if (this.mModel == null)
      {
        return;
      }

      UInt64 rootKey = this.mModel.GetRootKey();
      for (Int32 relIndex = 0;
           relIndex < this.mModel.NumberOfChildrenOfObject(rootKey);
           relIndex++)
      {
        UInt64 childKey = this.mModel.ChildOfParentAt(rootKey, relIndex);
        LOTTreeViewItem addedItem = await this.AddItemToTree(
            childKey, this.Items, true, cancelToken);
        if (relIndex == 0)
        {
          // Only the first top-level item gets this top margin. GetFirstOrLastItem uses the same
          // constant to detect drops above it.
          addedItem.Margin = new Thickness(0, LOTTreeView.TopOfFirstElementMargin, 0, 0);
        }
        await ThrottleAndThrowIfCancelRebuildRequested(cancelToken);
      }
    }

    /// <summary>
    /// Clear the dictionary of layout objects and clear the top level tree
    /// items collection.
    /// </summary>
    private void ClearAllItems()
    {
      // Runs under cancelLock so that AddItemToTree cannot insert an item while the items and the
      // dictionary are being emptied.
      lock (this.cancelLock)
      {
        // Deselect before detaching so that removal notifications still refer to items the tree
        // holds.
        this.ClearTreeSelection();
        foreach (LOTTreeViewItem item in this.mItemDictionary.Values)
        {
          item.MouseLeftButtonUp -= this.NewItem_MouseLeftButtonUp;
          item.DragEnter -= this.NewItem_ValidateDrag;
          item.DragOver -= this.NewItem_ValidateDrag;
          item.MouseMove -= this.NewItem_MouseMove;
          item.DragLeave -= this.NewItem_DragLeave;
          item.Drop -= this.NewItem_Drop;
          item.LayoutObjectVisibilityButtonClicked -= this.NewItem_LayoutObjectVisibilityButtonClicked;
          item.ContextMenuOpening -= this.NewItem_ContextMenuOpening;
          item.HideOthers -= this.NewItem_HideOthers;
          item.HideOverlapping -= this.NewItem_HideOverlapping;
          item.HideOverlappingAndUnderlapping -= this.NewItem_HideOverlappingAndUnderlapping;
          item.Expanded -= this.NewItem_Expanded;
          item.Collapsed -= this.NewItem_Collapsed;
        }
        this.mItemDictionary.Clear();
        this.Items.Clear();
      }
    }

    /// <summary>
    /// Add a tree item root for a layout object, and, if applicable, recurse
    /// and add the children of the item.
    /// </summary>
    /// <param name="key">Key of layout object to add.</param>
    /// <param name="items">Items collection of the tree view or item that contains the subtree root.</param>
    /// <param name="isParentExpanded">Divergence from the expansion preference is only allowed at top level-- recursed items' expansion is determined by isParentExpanded.</param>
    /// <param name="cancelToken">Cancellation request token.</param>
    async private Task<LOTTreeViewItem> AddItemToTree(UInt64 key, ItemCollection items, Boolean isParentExpanded, CancellationToken cancelToken)
    {
      LOTTreeViewItem newItem = new LOTTreeViewItem(this.mModel, key);
      newItem.MouseLeftButtonUp += this.NewItem_MouseLeftButtonUp;
      newItem.DragEnter += this.NewItem_ValidateDrag;
      newItem.DragOver += this.NewItem_ValidateDrag;
      newItem.MouseMove += this.NewItem_MouseMove;
      newItem.DragLeave += this.NewItem_DragLeave;
      newItem.Drop += this.NewItem_Drop;
      newItem.LayoutObjectVisibilityButtonClicked += this.NewItem_LayoutObjectVisibilityButtonClicked;
      newItem.ContextMenuOpening += this.NewItem_ContextMenuOpening;
      newItem.HideOthers += this.NewItem_HideOthers;
      newItem.HideOverlapping += this.NewItem_HideOverlapping;
      newItem.HideOverlappingAndUnderlapping += this.NewItem_HideOverlappingAndUnderlapping;
      newItem.Expanded += this.NewItem_Expanded;
      newItem.Collapsed += this.NewItem_Collapsed;
      lock (this.cancelLock)
      {
        // The item is attached and indexed only while its token is still the newest, uncancelled
        // one. A superseded rebuild can keep creating items without them reaching the visible tree
        // or the dictionary. Handlers are attached before this check either way.
        if (this.IsLastRefresh(cancelToken))
        {
          items.Add(newItem);
          this.mItemDictionary[key] = newItem;
        }
      }
      // Children are built when the parent is expanded or when this item is expanded. A collapsed
      // item under a collapsed parent gets no children until it is expanded later.
      if (isParentExpanded || newItem.IsExpanded)
      {
        await this.AddChildItemsToTree(newItem, cancelToken);
      }
      return newItem;
    }

    /// <summary>
    /// Recurse and add the children of the current tree item.
    /// </summary>
    /// <param name="item">Tree item to work from.</param>
    /// <param name="cancelToken">Cancellation request token.</param>
    async private Task AddChildItemsToTree(LOTTreeViewItem item, CancellationToken cancelToken)
    {
      // Clears any existing children first so that a refresh never duplicates items.
      item.Items.Clear();
      for (Int32 relIndex = 0;
           relIndex < this.mModel.NumberOfChildrenOfObject(item.LayoutObjectKey);
           relIndex++)
      {
        UInt64 childKey = this.mModel.ChildOfParentAt(item.LayoutObjectKey, relIndex);
        await this.AddItemToTree(childKey, item.Items, item.IsExpanded, cancelToken);
        await this.ThrottleAndThrowIfCancelRebuildRequested(cancelToken);
      }
    }

    /// <summary>
    /// Create the children of a node if the children object logic signals
    /// the node is dirty.
    /// </summary>
    /// <param name="item">Item to adjust.</param>
    private async Task AddGrandchildItemsToTreeIfNeeded(LOTTreeViewItem item)
    {
      foreach (LOTTreeViewItem child in item.Items)
      {
        if (child.IsChildItemsRefreshNeeded)
        {
          // Uses the current source's token rather than a captured one. The token is only used for
          // throttling and cancellation here, and IsLastRefresh accepts it only while it is the
          // newest. This dereferences cancelRebuildTree, which is assigned by the first rebuild.
          await this.AddChildItemsToTree(child, this.cancelRebuildTree.Token);
        }
      }
    }

    /// <summary>
    /// Asynchronously create the children of a node if the children object
    /// logic signals the node is dirty.
    /// </summary>
    /// <param name="item">Item to adjust.</param>
    private void AddGrandchildItemsToTreeAsync(LOTTreeViewItem item)
    {
      // Expansions made by ShowItem already fill in grandchildren inline, so queueing a second
      // pass here would only duplicate the work.
      if (this.IsProgrammaticallyExpanding)
      {
        return;
      }

      this.Dispatcher.BeginInvoke(
          new Action(async () =>
          {
            try
            {
              // Shares the rebuild semaphore, so child creation never interleaves with a full
              // rebuild or a selection pass.
              await this.rebuildSemaphore.WaitAsync();
              await this.AddGrandchildItemsToTreeIfNeeded(item);
            }
            catch (OperationCanceledException)
            {
              return;
            }
            finally
            {
              this.rebuildSemaphore.Release();
            }
          }),
          System.Windows.Threading.DispatcherPriority.Background);
    }

    /// <summary>
    /// Commit the name of the single selected item if it is being renamed.
    /// </summary>
    public void CommitRenameIfPending()
    {
      if (this.SelectedItemsList.Count == 1)
      {
        this.SelectedItemsList[0].CommitLayoutObjectName();
      }
    }

    /// <summary>
    /// Cancel any ongoing rebuild.
    /// </summary>
    private void RequestCancelRebuild()
    {
      lock (this.cancelLock)
      {
        if (this.cancelRebuildTree != null)
        {
          this.cancelRebuildTree.Cancel();
        }
      }
    }

    /// <summary>
    /// True iff the token belongs to the latest rebuild and is not cancelled.
    /// </summary>
    /// <param name="cancelToken">Cancellation request token.</param>
    private Boolean IsLastRefresh(CancellationToken cancelToken)
    {
      // This compares with the current source's token, so a token from an older
      // CancellationTokenSource fails even if it was never cancelled. The caller holds cancelLock,
      // so cancelRebuildTree cannot be swapped mid-check.
      return !cancelToken.IsCancellationRequested
          && cancelToken == this.cancelRebuildTree.Token;
    }

    /// <summary>
    /// Yield briefly every few created items and stop if the rebuild was
    /// cancelled.
    /// </summary>
    /// <param name="cancelToken">Cancellation request token.</param>
    async private Task ThrottleAndThrowIfCancelRebuildRequested(CancellationToken cancelToken)
    {
      // With DelayInterval 2, every second created item awaits a 1 ms delay. For example, items 2,
      // 4 and 6 yield to the dispatcher, which keeps input responsive during large rebuilds. The
      // counter is never reset, so the parity carries across rebuilds.
      this.TotalItemsCreated++;
      if (this.TotalItemsCreated % LOTTreeView.DelayInterval == 0)
      {
        await Task.Delay(1);
      }
      // The cancellation check runs after the optional delay, so a cancel that arrives during the
      // yield is seen immediately.
      cancelToken.ThrowIfCancellationRequested();
    }

    #endregion

    #region Keeping Tree Synchronized

    /// <summary>
    /// Gets the count of the items displayed in tree.
    /// </summary>
    public Int32 Count
    {
      get
      {
        return this.mItemDictionary.Count;
      }
    }

    /// <summary>
    /// Set the tree item corresponding to the specified key to selected.
    /// </summary>
    async private Task UpdateTreeSelection()
    {
      if (this.mModel == null)
      {
        return;
      }
      UInt64[] selectedKeys = this.mModel.GetSelectedObjects();
      await this.SelectItems(selectedKeys);
    }

    /// <summary>
    /// Asynchronously set the tree selection to the items corresponding to
    /// the provided layout object keys.
    /// </summary>
    /// <param name="keys">Layout object keys to search for in the tree and select.</param>
    public void SetSelection(UInt64[] keys)
    {
      this.Dispatcher.BeginInvoke(
          new Action(async () =>
          {
            if (this.mModel == null)
            {
              return;
            }
            try
            {
              await this.rebuildSemaphore.WaitAsync();
              await this.SelectItems(keys);
            }
            catch (OperationCanceledException)
            {
              return;
            }
            finally
            {
              this.rebuildSemaphore.Release();
            }
          })
      );
    }

    /// <summary>
    /// Refresh the data for the items corresponding to the specified
    /// layout object keys.
    /// </summary>
    public void RefreshItems(UInt64[] keys)
    {
      foreach (UInt64 key in keys)
      {
        if (this.mItemDictionary.TryGetValue(key, out LOTTreeViewItem result))
        {
          result.RefreshLayoutObjectData();
        }
      }
    }

    /// <summary>
    /// Refresh the visibility indicator for the specified layout objects.
    /// </summary>
    /// <param name="keys">Keys to refresh.</param>
    public void RefreshVisibility(UInt64[] keys)
    {
      foreach (UInt64 key in keys)
      {
        if (mItemDictionary.TryGetValue(key, out LOTTreeViewItem result))
        {
          result.RefreshVisibility();
        }
      }
    }

    /// <summary>
    /// Helper method to apply a proposed model selection change to the
    /// layout object tree model.
    /// </summary>
    /// <param name="proposedSelection">The selection list of tree view items.</param>
    private void UpdateModelSelection(List<LOTTreeViewItem> proposedSelection)
    {
      if (this.mModel == null)
      {
        return;
      }
      this.CommitRenameIfPending();
      UInt64[] itemKeys = new UInt64[proposedSelection.Count];
      for (Int32 i = 0; i < proposedSelection.Count; i++)
      {
        itemKeys[i] = proposedSelection[i].LayoutObjectKey;
      }
      this.mModel.SelectObjects(itemKeys);
    }

    /// <summary>
    /// Layout object keys of selected objects.
    /// </summary>
    /// <returns>Selection key array.</returns>
    private UInt64[] GetSelectedKeys()
    {
      UInt64[] selectedKeys = new UInt64[this.SelectedItems.Count];
      for (Int32 i = 0; i < selectedKeys.Length; i++)
      {
        selectedKeys[i] = this.SelectedItems[i].LayoutObjectKey;
      }
      return selectedKeys;
    }

    /// <summary>
    /// Layout object keys of objects selected, but if nothing is selected,
    /// assumes the hovered item is the context target.
    /// </summary>
    private UInt64[] GetContextKeys(LOTTreeViewItem item)
    {
      if (item == null)
      {
        throw new ArgumentNullException("item");
      }
      // Selected keys take precedence over the hovered item, so a menu opened on an unselected
      // item still acts on the selection whenever one exists.
      UInt64[] keys = GetSelectedKeys();
      if (keys.Length < 1)
      {
        return new UInt64[] { item.LayoutObjectKey };
      }
      return keys;
    }

    /// <summary>
    /// Selection event handler for when an item in the Layout Object Tree is
    /// right clicked on. Tell the model to refresh the menu on the item and
    /// update the model when selection changes.
    /// </summary>
    /// <remarks>
    /// ContextMenuOpening events bubble on a TreeView, so each canvas layout
    /// object tree item receives it's own ContextMenuOpening event that's
    /// bubbled up from its children. Only handle the event for the item that
    /// triggered this event handler.
    /// </remarks>
    /// <param name="sender">LOTView</param>
    /// <param name="e">Context menu event information.</param>
    private void NewItem_ContextMenuOpening(object sender, ContextMenuEventArgs e)
    {
      // Marking the event handled when the layout cannot be modified suppresses the menu entirely.
      if (!this.mModel.CanModifyLayout())
      {
        e.Handled = true;
        return;
      }
      LOTTreeViewItem newItem = (LOTTreeViewItem)sender;
      LOTTreeViewItem parentItem =
          LOTUtilities.GetVisualParent<LOTTreeViewItem>(e.Source as DependencyObject);
      // The bubbled event is handled here only for the innermost item under the cursor. Ancestors
      // leave it unhandled so each level does not repeat the selection.
      if (!object.ReferenceEquals(newItem, parentItem))
      {
        e.Handled = false;
        return;
      }
      // Right-clicking an unselected item selects it alone. Right-clicking inside the selection
      // keeps it and acts on all selected items.
      if (!this.SelectedItemsList.Contains(newItem))
      {
        this.CommitSelectionItem(newItem, false);
      }
      else if (
          newItem.SelectionVisualState ==
          LOTTreeViewItem.SelectionState.Editing)
      {
        newItem.CommitLayoutObjectName();
      }
      newItem.RefreshContextMenu();
    }

    private void NewItem_HideOthers(object sender, EventArgs e)
    {
      LOTTreeViewItem newItem = (LOTTreeViewItem)sender;
      this.mModel.HideOtherObjects(this.GetContextKeys(newItem));
      this.LayoutObjectVisibilityChanged?.Invoke(newItem, e);
    }

    private void NewItem_HideOverlapping(object sender, EventArgs e)
    {
      LOTTreeViewItem newItem = (LOTTreeViewItem)sender;
      this.mModel.HideOverlappingObjects(this.GetContextKeys(newItem));
      this.LayoutObjectVisibilityChanged?.Invoke(newItem, e);
    }

    private void NewItem_HideOverlappingAndUnderlapping(
        object sender, EventArgs e)
    {
      LOTTreeViewItem newItem = (LOTTreeViewItem)sender;
      this.mModel.HideOverlappingAndUnderlappingObjects(
          this.GetContextKeys(newItem));
      this.LayoutObjectVisibilityChanged?.Invoke(newItem, e);
    }

    #endregion Keeping Tree Synchronized

    #region Expanding/Collapsing

    private Boolean isExpandingTopLevelItems = false;

    /// <summary>
    /// Ctrl + click expands/collapses all top level items.
    /// </summary>
    private void NewItem_Expanded(object sender, RoutedEventArgs e)
    {
      this.CommitRenameIfPending();
      if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
      {
        this.SetExpansionOnTopLevelItems(true);
      }

      // Expansion marks children as needing their own children, which are built in the background
      // so the click returns right away.
      this.AddGrandchildItemsToTreeAsync((LOTTreeViewItem)sender);
      // Marked handled so the routed event does not bubble and repeat this work on every ancestor
      // item.
      e.Handled = true;
    }

    /// <summary>
    /// Ctrl + click expands/collapses all top level items.
    /// </summary>
    private void NewItem_Collapsed(Object sender, RoutedEventArgs e)
    {
      this.CommitRenameIfPending();
      if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
      {
        this.SetExpansionOnTopLevelItems(false);
      }
      e.Handled = true;
    }

    #endregion Expanding/Collapsing

    #region Selecting

    /// <summary>
    /// Collection of all selected items. Eliminates the need for a view model
    /// on LOTTreeViewItem, keep the data in one place.
    /// </summary>
    public ReadOnlyObservableCollection<LOTTreeViewItem> SelectedItems { get; private set; }

    /// <summary>
    /// Changed event for SelectedItems.
    /// </summary>
    public event NotifyCollectionChangedEventHandler SelectedItemsChanged;
    
    /// <summary>
    /// Backing data member for SelectedItems.
    /// </summary>
    private ObservableCollection<LOTTreeViewItem> SelectedItemsList
    {
      get;
      set;
    }

    /// <summary>
    /// Item to estimate the consecutive selection beginning point.
    /// </summary>
    private LOTTreeViewItem ConsecutiveSelectItem
    {
      get;
      set;
    }

    /// <summary>
    /// Update the model selection based on the user intent of the mouse
    /// or keyboard event.
    /// </summary>
    /// <param name="item">Item that was clicked/selected.</param>
    /// <param name="isControlClick">True iff control key is held.</param>
    /// <param name="isShiftClick">True iff shift key is held.</param>
    private void HandleSelectionChange(LOTTreeViewItem item, Boolean isControlClick, Boolean isShiftClick)
    {
      // The single & operators below evaluate both sides, but both are plain Booleans, so the
      // result matches &&.
      Boolean isAlreadySelected = this.SelectedItemsList.Contains(item);
      Boolean isUniqueSelection = isAlreadySelected &&
          this.SelectedItemsList.Count == 1;
      List<LOTTreeViewItem> proposedSelection;
      if (isShiftClick)
      {
        proposedSelection = this.SelectRange(item, isControlClick);
      }
      else if (!isAlreadySelected & isControlClick)
      {
        proposedSelection = new List<LOTTreeViewItem>(this.SelectedItems);
        proposedSelection.Add(item);
      }
      else if (isAlreadySelected & isControlClick)
      {
        proposedSelection = new List<LOTTreeViewItem>(this.SelectedItems);
        proposedSelection.Remove(item);
      }
      else if (!isUniqueSelection)
      {
        proposedSelection = new List<LOTTreeViewItem>();
        proposedSelection.Add(item);
      }
      else
      {
        // Plain-clicking the only selected item leaves the model untouched, so no selection
        // round-trip happens.
        return;
      }
      this.UpdateModelSelection(proposedSelection);
    }

    /// <summary>
    /// Update the model selection to the item corresponding to the provided
    /// layout object key.
    /// </summary>
    /// <param name="key">Key of selected item.</param>
    /// <param name="isShiftKey">True iff shift key is held.</param>
    private void CommitSelectionKey(UInt64 key, Boolean isShiftKey)
    {
      this.mItemDictionary.TryGetValue(key, out LOTTreeViewItem result);
      this.CommitSelectionItem(result, isShiftKey);
    }

    /// <summary>
    /// Update the model selection to the specified item.
    /// </summary>
    /// <param name="item">Item to commit to model.</param>
    /// <param name="isShiftKey">True iff shift key is held.</param>
    private void CommitSelectionItem(LOTTreeViewItem item, Boolean isShiftKey)
    {
      this.HandleSelectionChange(item, false, isShiftKey);
    }

    /// <summary>
    /// Update the model selection to clear all selected items.
    /// </summary>
    private void CommitEmptySelection()
    {
      this.NavigationSelectItem = null;
      this.UpdateModelSelection(new List<LOTTreeViewItem>());
    }

    /// <summary>
    /// Complete the proposed selection by estimating the range of the shift-click.
    /// </summary>
    /// <remarks>Performance could be improved by using unordered map for estimating intersection.</remarks>
    /// <remarks>For simplicity, object insertion effects are ignored (objects only exist on canvas layer, or do not exist).</remarks>
    /// <param name="item">Item that was clicked.</param>
    /// <param name="isControlClick">True iff the control key is pressed during this selection.</param>
    private List<LOTTreeViewItem> SelectRange(LOTTreeViewItem item, Boolean isControlClick)
    {
      // Rule: If shift-clicking the same object, revert to single-select.
      if (object.ReferenceEquals(item, this.ConsecutiveSelectItem))
      {
        return new List<LOTTreeViewItem>(new LOTTreeViewItem[] { item });
      }
      // This starts from the current selection. Non-control shift-clicks then prune items before
      // the anchor and after a target that comes earlier, so the result approximates the visible
      // range between the anchor and the target.
      List<LOTTreeViewItem> proposedSelection = new List<LOTTreeViewItem>(this.SelectedItems);
      if (proposedSelection.Count == 0 || this.ConsecutiveSelectItem == null)
      {
        proposedSelection.Add(item);
        return proposedSelection;
      }

      Boolean hasPassedTarget = false;
      Boolean hasPassedFirst = false;
      // Rule: If clicked object is earlier than anchor:
      //       - do not remove the item being clicked
      //       - do not remove the anchor
      //       - underlying selection is preserved and added-to
      foreach (LOTTreeViewItem listItem in this.ListVisibleItemsInDepthFirstTraversal())
      {
        // Items are visited in visible depth-first order. The flags record which of the target and
        // the anchor has been passed, and that decides whether each item lies between them.
        if (object.ReferenceEquals(listItem, item))
        {
          proposedSelection.Add(listItem);
          hasPassedTarget = true;
        }
        else if (object.ReferenceEquals(listItem, this.ConsecutiveSelectItem))
        {
          // The anchor itself is neither added nor removed. It remains selected only if it was
          // selected already.
          hasPassedFirst = true;
        }
        else if (!hasPassedTarget & hasPassedFirst)
        {
          proposedSelection.Add(listItem);
        }
        else if (!hasPassedTarget && !hasPassedFirst && !isControlClick)
        {
          proposedSelection.Remove(listItem);
        }
        else if (hasPassedTarget && !hasPassedFirst)
        {
          proposedSelection.Add(listItem);
        }
        // target-first == false: target & first; reverse selection if not ctrl-selected
        else if (hasPassedTarget & hasPassedFirst && !isControlClick)
        {
          proposedSelection.Remove(listItem);
        }
        else if (hasPassedTarget & hasPassedFirst)
        {
          // Only reached with control held once both ends are passed. Nothing after the range
          // changes, so the walk stops.
          break;
        }
      }
      // Keyboard navigation continues from the clicked item, but the anchor stays put for the next
      // shift-click.
      this.NavigationSelectItem = item;
      return proposedSelection;
    }

    /// <returns>
    /// List of visible items in the LayoutObjectTree in traversal order.
    /// Assumes no cycles.
    /// </returns>
    private IList<LOTTreeViewItem> ListVisibleItemsInDepthFirstTraversal()
    {
      List<LOTTreeViewItem> result = new List<LOTTreeViewItem>();
      this.ListVisibleItemsInDepthFirstTraversal(result, this.Items);
      return result;
    }

    private void ListVisibleItemsInDepthFirstTraversal(
        List<LOTTreeViewItem> result, ItemCollection items)
    {
      foreach (LOTTreeViewItem item in items)
      {
        result.Add(item);
        if (item.IsExpanded)
        {
          this.ListVisibleItemsInDepthFirstTraversal(result, item.Items);
        }
      }
    }

    /// <summary>
    /// Selection event handler for when an item (anywhere in the tree) is
    /// selected. Tell the model to refresh the menu on the item and update the
    /// model when the selection changes.
    /// </summary>
    private void NewItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      LOTTreeViewItem item = (LOTTreeViewItem)sender;
      item.CommitLayoutObjectName();

      Boolean isControlClick = Keyboard.IsKeyDown(Key.LeftCtrl)
          || Keyboard.IsKeyDown(Key.RightCtrl);
      Boolean isShiftClick = Keyboard.IsKeyDown(Key.LeftShift)
          || Keyboard.IsKeyDown(Key.RightShift);
      this.HandleSelectionChange(item, isControlClick, isShiftClick);
      e.Handled = true;
    }
    
    /// <summary>
    /// Selection event handler for when a tree background is clicked.
    /// Deselect all nodes.
    /// </summary>
    private void TreeView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      this.CommitEmptySelection();

      // Needed when letting go after successful drag and drop
      LOTTreeViewItem.DraggedItem = null;

      this.Focus();
      e.Handled = true;
    }

    /// <summary>
    /// Last item selected with keyboard or explicitly setting NavigationSelectItem.
    /// </summary>
    private LOTTreeViewItem NavigationSelectItem { get; set; }

    /// <summary>
    /// Select the search box in MainWindow.
    /// </summary>
    public event EventHandler SelectSearchBox;

    /// <summary>
    /// Handles user key events that may indicate selection requests.
    /// </summary>
    protected override void OnKeyDown(KeyEventArgs e)
    {
      Boolean isControlClick = Keyboard.IsKeyDown(Key.LeftCtrl)
          || Keyboard.IsKeyDown(Key.RightCtrl);
      Boolean isShiftClick = Keyboard.IsKeyDown(Key.LeftShift)
          || Keyboard.IsKeyDown(Key.RightShift);
      // For ctrl-key shortcuts, let AppCommands handle them.
      if (!isControlClick)
      {
        switch (e.Key)
        {
          default:
            break;
          case Key.Up:
            this.SelectPreviousExpandedItem(isShiftClick);
            e.Handled = true;
            break;
          case Key.Down:
            this.SelectNextExpandedItem(isShiftClick);
            e.Handled = true;
            break;
          case Key.Left:
          case Key.Subtract:
            this.SetExpansionOnSelection(false);
            e.Handled = true;
            break;
          case Key.Right:
          case Key.Add:
            this.SetExpansionOnSelection(true);
            e.Handled = true;
            break;
          case Key.Multiply:
            this.ExpandSelection();
            e.Handled = true;
            break;
        }
      }
      if (!e.Handled)
      {
        base.OnKeyDown(e);
      }
    }

    /// <summary>
    /// Move the selection to the first item, as long as there's at least one item.
    /// </summary>
    public void SelectFirstItem()
    {
      if (this.Items.Count > 0)
      {
        LOTTreeViewItem firstItem = (LOTTreeViewItem)this.Items[0];
        firstItem.Focus();
        this.CommitSelectionItem(firstItem, false);
      }
    }

    /// <summary>
    /// Move the selection to the next item in DFS. If there is no current
    /// selection, select the first object.
    /// </summary>
    private void SelectNextExpandedItem(Boolean isShiftKey)
    {
      // The navigation cursor may point at an item removed by a rebuild. The dictionary check
      // falls back to the first item in that case.
      if (SelectedItemsList.Count == 0 || this.NavigationSelectItem == null
          || !this.mItemDictionary.ContainsValue(this.NavigationSelectItem))
      {
        this.SelectFirstItem();
      }
      else
      {
        this.SelectNextExpandedItem(this.NavigationSelectItem.LayoutObjectKey, isShiftKey);
      }
    }

    /// <summary>
    /// If an object with layoutObjectKey has an expanded child, move the
    /// selection to that child. Otherwise, select its next sibling.
    /// Failures in this method are treated as programming errors and
    /// cause an exception.
    /// </summary>
    private void SelectNextExpandedItem(UInt64 key, Boolean isShiftKey)
    {
      Int32 numChildren = this.mModel.NumberOfChildrenOfObject(key);
      Boolean isExpanded = this.mModel.GetObjectExpansionPref(key);
      // This uses the model's expansion preference rather than the item's IsExpanded, so it
      // follows the same state the rebuild used.
      if (numChildren > 0 & isExpanded)
      {
        UInt64 childKey = this.mModel.ChildOfParentAt(key, 0);
        this.CommitSelectionKey(childKey, isShiftKey);
        return;
      }
      this.SelectNextSibling(key, isShiftKey);
    }

    /// <summary>
    /// Move the selection to the next sibling item.
    /// </summary>
    /// <remarks>
    /// Exit early when finding a node, so exception is thrown iff unable to
    /// find selection item key in the entire tree structure.
    /// </remarks>
    private void SelectNextSibling(UInt64 key, Boolean isShiftKey)
    {
      UInt64 rootKey = this.mModel.GetRootKey();
      // Reaching the root means the key was the last visible item, so the selection stays where it
      // is.
      if (key == rootKey)
      {
        return;
      }
      UInt64 parentKey = this.mModel.GetParent(key);
      Int32 numSiblings = this.mModel.NumberOfChildrenOfObject(parentKey);
      Boolean hasPassedTarget = false;
      for (Int32 i = 0; i < numSiblings; i++)
      {
        UInt64 childKey = this.mModel.ChildOfParentAt(parentKey, i);
        if (childKey == key)
        {
          hasPassedTarget = true;
        }
        else if (hasPassedTarget)
        {
          this.CommitSelectionKey(childKey, isShiftKey);
          return;
        }
      }
      // With no later sibling, the search climbs to the parent's next sibling. This is the next
      // depth-first item after a finished subtree.
      this.SelectNextSibling(parentKey, isShiftKey);
    }

    /// <summary>
    /// Select the last visible item.
    /// </summary>
    private void SelectLastExpandedItem()
    {
      this.SelectLastExpandedItem(this.Items);
    }

    private void SelectLastExpandedItem(ItemCollection items)
    {
      if (items.Count < 1)
      {
        return;
      }
      LOTTreeViewItem lastItem = (LOTTreeViewItem)items[items.Count - 1];
      if (!lastItem.HasItems || !lastItem.IsExpanded)
      {
        this.CommitSelectionItem(lastItem, false);
        return;
      }
      this.SelectLastExpandedItem(lastItem.Items);
    }

    /// <summary>
    /// Move the selection to the previous item. If there is no current
    /// selection, select the last item.
    /// </summary>
    private void SelectPreviousExpandedItem(Boolean isShiftKey)
    {
      Boolean isTopItem = false;
      if (this.Items.Count < 1)
      {
        isTopItem = true;
      }
      else if (SelectedItemsList.Count == 0 || this.NavigationSelectItem == null
          || !this.mItemDictionary.ContainsValue(this.NavigationSelectItem))
      {
        this.SelectLastExpandedItem();
      }
      else if (
          this.NavigationSelectItem.LayoutObjectKey ==
          ((LOTTreeViewItem)this.Items[0]).LayoutObjectKey)
      {
        // Pressing Up on the first top-level item clears the selection and hands focus to the
        // search box through SelectSearchBox.
        this.CommitEmptySelection();
        isTopItem = true;
      }
      else
      {
        this.SelectPreviousExpandedItem(this.NavigationSelectItem.LayoutObjectKey, isShiftKey);
      }

      if (isTopItem)
      {
        this.SelectSearchBox?.Invoke(this, new EventArgs());
      }
    }

    /// <summary>
    /// If key has an older cousin, select the youngest, deepest descendant.
    /// If key doesn't have an older cousin, select key's parent.
    /// Failures in this method are treated as programming errors and
    /// cause an exception.
    /// </summary>
    /// <remarks>
    /// Exit early when finding a node, so exception is thrown iff unable to
    /// find selection item key in the entire tree structure.
    /// </remarks>
    private void SelectPreviousExpandedItem(UInt64 key, Boolean isShiftKey)
    {
      UInt64 rootKey = this.mModel.GetRootKey();
      if (key == rootKey)
      {
        throw new InvalidOperationException(
            "Cannot expand previous item of " + "root key: " +
                key.ToString(CultureInfo.InvariantCulture));
      }
      UInt64 parentKey = this.mModel.GetParent(key);
      Int32 numSiblings = this.mModel.NumberOfChildrenOfObject(parentKey);
      Boolean hasPassedTarget = false;
      // Siblings are scanned from last to first, so the first sibling met after the key is the one
      // immediately before it.
      for (Int32 i = numSiblings - 1; i >= 0; i--)
      {
        UInt64 childKey = this.mModel.ChildOfParentAt(parentKey, i);
        if (childKey == key)
        {
          hasPassedTarget = true;
        }
        else if (hasPassedTarget)
        {
          this.SelectLastDescendant(childKey, isShiftKey);
          return;
        }
      }
      // With no earlier sibling the parent comes next. For a top-level key this commits the root
      // key, which has no dictionary entry, so CommitSelectionKey passes null on.
      this.CommitSelectionKey(parentKey, isShiftKey);
    }

    /// <summary>
    /// Select the youngest, deepest descendant of an item with layoutObjectKey.
    /// Failures in this method are treated as programming errors and
    /// cause an exception.
    /// </summary>
    private void SelectLastDescendant(UInt64 key, Boolean isShiftKey)
    {
      Int32 numChildren = this.mModel.NumberOfChildrenOfObject(key);
      Boolean isExpanded = this.mModel.GetObjectExpansionPref(key);
      // The walk stops at a collapsed or childless item, which is the last visible row of that
      // subtree.
      if (numChildren < 1 || !isExpanded)
      {
        this.CommitSelectionKey(key, isShiftKey);
        return;
      }
      UInt64 childKey = this.mModel.ChildOfParentAt(key, numChildren - 1);
      this.SelectLastDescendant(childKey, isShiftKey);
    }

    /// <summary>
    /// Set the expanded state of all selected item subtrees.
    /// </summary>
    /// <param name="expanded">Indicate expanded vs. collapsed.</param>
    private void SetExpansionOnSelection(Boolean expanded)
    {
      foreach (LOTTreeViewItem item in this.SelectedItemsList)
      {
        this.mModel.SetObjectExpansionPref(
            item.LayoutObjectKey, expanded);
        // The model preference is saved before IsExpanded changes, so the raised Expanded handler
        // and later rebuilds read the new state.
        item.IsExpanded = expanded;
      }
    }

    /// <summary>
    /// Expand all child items of the selected items.
    /// </summary>
    private void ExpandSelection()
    {
      foreach (LOTTreeViewItem item in this.SelectedItemsList)
      {
        this.ExpandSubtree(item);
      }
    }

    /// <summary>
    /// Set the expanded state of all top level items.
    /// </summary>
    /// <param name="expanded">True when expanding, false when collapsing.</param>
    private void SetExpansionOnTopLevelItems(Boolean expanded)
    {
      // Setting IsExpanded raises Expanded or Collapsed again while Ctrl is still held. The guard
      // stops that re-entry from recursing.
      if (this.isExpandingTopLevelItems)
      {
        return;
      }
      this.isExpandingTopLevelItems = true;
      foreach (LOTTreeViewItem item in this.Items)
      {
        item.IsExpanded = expanded;
      }
      this.isExpandingTopLevelItems = false;
    }

    /// <summary>
    /// Underlying method to select tree view items based on the corresponding
    /// layout object keys.
    /// </summary>
    /// <param name="keys">Layout object keys.</param>
    async private Task SelectItems(UInt64[] keys)
    {
      // Select none if keyless.
      if (keys.Length < 1)
      {
        this.ClearTreeSelection();
        return;
      }

      // Get the selected TreeViewItems from the keys.
      List<LOTTreeViewItem> newSelectedItems =
          new List<LOTTreeViewItem>(keys.Length);
      foreach (UInt64 key in keys)
      {
        // A null result means the model was detached mid-selection. The whole selection is
        // abandoned through the same cancellation path the callers already catch.
        Boolean? inTree = this.mModel?.IsObjectInTree(key);
        if (inTree == null)
        {
          // Raised as a cancellation so that callers end the selection quietly in their catch
          // blocks.
          throw new OperationCanceledException(
              "Cancelling selection: model disconnected while selecting items.");
        }
        if (!inTree.Value)
        {
          continue;
        }
        LOTTreeViewItem itemToShow = 
            await this.ShowItem(key);
        newSelectedItems.Add(itemToShow);
      }

      // Consecutively select from the first selection sent by the LOTView.
      if (newSelectedItems.Count == 1)
      {
        this.ConsecutiveSelectItem = newSelectedItems[0];
        this.NavigationSelectItem = newSelectedItems[0];
      }

      // Parse hashtable of layout objects into tree: if the items aren't
      // deselected first, then whatever algorithm adds them back might traverse
      // the tree and reselect old items.
      HashSet<UInt64> oldSelectedKeys = new HashSet<UInt64>();
      foreach (LOTTreeViewItem item in this.SelectedItemsList)
      {
        oldSelectedKeys.Add(item.LayoutObjectKey);
      }
      // The old selection is cleared only after every ShowItem await has finished, so a
      // cancellation partway through leaves the prior selection intact.
      this.ClearTreeSelection();

      // Bring selected item into view unless all items are in view, or unless
      // there are multiple selected items (avoid oscillation and view banding).
      Boolean allSelectedVisible = false;
      LOTTreeViewItem itemToScroll = null;
      foreach (LOTTreeViewItem treeViewItem in newSelectedItems)
      {
        this.AddItemToSelection(treeViewItem);
        // Items that were already selected never trigger scrolling. This keeps the view still when
        // the selection is only extended.
        if (oldSelectedKeys.Contains(treeViewItem.LayoutObjectKey))
        {
          continue;
        }
        // Any newly selected item that is already fully visible suppresses scrolling altogether.
        // Otherwise the last new off-screen item is scrolled to.
        if (treeViewItem.IsHeaderFullyDisplayed())
        {
          allSelectedVisible = true;
        }
        else
        {
          itemToScroll = treeViewItem;
        }
      }
      if (!allSelectedVisible && itemToScroll != null)
      {
        itemToScroll.BringIntoView();
      }
    }

    /// <summary>
    /// True iff tree has focus or any of its descendants through logical possession of focus or through focus scope.
    /// </summary>
    private Boolean IsActive
    {
      get
      {
        return this.isActive;
      }
      set
      {
        if (value == this.isActive)
        {
          return;
        }
        LOTTreeViewItem.SelectionState proposedState;
        if (value)
        {
          proposedState = LOTTreeViewItem.SelectionState.ActiveSelection;
        }
        else
        {
          // Apply before setting inactive to trigger rename commit.
          this.CommitRenameIfPending();
          proposedState = LOTTreeViewItem.SelectionState.InactiveSelection;
        }
        foreach (LOTTreeViewItem item in this.SelectedItemsList)
        {
          item.SelectionVisualState = proposedState;
        }
        this.isActive = value;
      }
    }

    /// <summary>
    /// Add an item to the selected items list.
    /// </summary>
    /// <param name="item">Item to add.</param>
    private void AddItemToSelection(LOTTreeViewItem item)
    {
      this.SelectedItemsList.Add(item);
      // The tree's active state follows the added item's IsSelectionActive. Setting it can restyle
      // every already-selected item and commit a pending rename.
      this.IsActive = item.IsSelectionActive;
      if (this.IsActive)
      {
        item.SelectionVisualState = LOTTreeViewItem.SelectionState.ActiveSelection;
      }
      else
      {
        item.SelectionVisualState = LOTTreeViewItem.SelectionState.InactiveSelection;
      }
      this.SelectedItemsChanged?.Invoke(this,
          new NotifyCollectionChangedEventArgs(
              NotifyCollectionChangedAction.Add, item));
    }

    /// <summary>
    /// Remove an item from the selected items list.
    /// </summary>
    /// <param name="item">Item to remove.</param>
    private void RemoveItemFromSelection(LOTTreeViewItem item)
    {
      this.SelectedItemsList.Remove(item);
      item.SelectionVisualState = LOTTreeViewItem.SelectionState.Default;
      this.SelectedItemsChanged?.Invoke(this,
          new NotifyCollectionChangedEventArgs(
              NotifyCollectionChangedAction.Remove, item));
    }

    /// <summary>
    /// Known state set during selecting items or clicking expand.
    /// Expand/Collapse deliberately override items that used to be
    /// expanded if they are children of the item that is explicitly
    /// expanded/collapsed by the user.
    /// </summary>
    private Boolean IsProgrammaticallyExpanding { get; set; }

    /// <summary>
    /// Get a reference to the item, given a layout object key.
    /// Construct items as necessary in a breadth-first manner to boost
    /// performance in the scenario that a user selects multiple items
    /// with direct supersets and disjoint subsets of items between the
    /// children at each depth level.
    /// </summary>
    /// <param name="key">Key to find in the tree.</param>
    async private Task<LOTTreeViewItem> ShowItem(UInt64 key)
    {
      try
      {
        // The finally block resets the flag even when a cancellation exception escapes, so later
        // user expansions still queue child creation.
        this.IsProgrammaticallyExpanding = true;
        return await this.CreateAndExpandAncestors(key);
      }
      finally
      {
        this.IsProgrammaticallyExpanding = false;
      }
    }

    /// <summary>
    /// Recurse upwards to top level, lazily create item objects for the
    /// subtree in an extremely negligible number of iterations compared
    /// to looping downwards. Once at the top, expand items downwards to
    /// reveal the target key.
    /// </summary>
    /// <param name="key">Key of item to create and expand ancestors for.</param>
    /// <returns>The TreeViewItem that represents a particular LayoutObject.</returns>
    async private Task<LOTTreeViewItem> CreateAndExpandAncestors(UInt64 key)
    {
      UInt64 rootKey = this.mModel.GetRootKey();
      UInt64 parentKey = this.mModel.GetParent(key);
      // Top-level items are never created lazily. Only the rebuild adds them, so a missing one
      // means the tree is stale.
      if (parentKey == rootKey)
      {
        // ShowItem is called by SelectItems, which handles top-level
        // deselection before it called calls ShowItem and, if a top level
        // item key is not found in the mItemDictionary, the selection should
        // end at this point, deliberately avoiding any cascade of the following
        // selections in the array.
        if (!this.mItemDictionary.TryGetValue(key, out LOTTreeViewItem topLevelItem))
        {
          throw new OperationCanceledException(
              "Cancelling selection: top-level item not found.");
        }
        return topLevelItem;
      }
      // Recursion reaches the top-level ancestor first, then expands and fills each level on the
      // way back down to the target key.
      LOTTreeViewItem parentItem = await this.CreateAndExpandAncestors(parentKey);
      parentItem.IsExpanded = true;
      // Setting IsExpanded raises Expanded, but that handler skips work while
      // IsProgrammaticallyExpanding is set. The children must therefore be filled in here
      // directly.
      await this.AddGrandchildItemsToTreeIfNeeded(parentItem);
      if (!this.mItemDictionary.TryGetValue(key, out LOTTreeViewItem childItem))
      {
        throw new OperationCanceledException(
            "Cancelling selection: all ancestors created and expanded, but item still not found.");
      }
      return childItem;
    }

    /// <summary>
    /// Deselect all tree view items.
    /// </summary>
    private void ClearTreeSelection()
    {
      // Iterates backwards because each call removes the element at the current index.
      for (Int32 i = this.SelectedItemsList.Count - 1; i >= 0; --i)
      {
        this.RemoveItemFromSelection(this.SelectedItemsList[i]);
      }
    }

    /// <summary>
    /// Selected item(s) are active when the user is operating with the
    /// LOTTreeView. Change the styling to indicate active selection.
    /// </summary>
    /// <remarks>
    /// Note that the selection aspect of IsSelectionActive is used for
    /// LOTTreeViewItems, which guarantees the container is selected.
    /// </remarks>
    /// <param name="sender">LOTTreeView</param>
    /// <param name="e">See e.Handled</param>
    private void TreeView_GotFocus(object sender, RoutedEventArgs e)
    {
      if (this.mModel == null)
      {
        return;
      }
      this.IsActive = true;
      e.Handled = true;
    }
    
    /// <summary>
    /// Selected item(s) are inactive when the user is not operating with the
    /// LOTTreeView. Change the styling to indicate inactive selection.
    /// </summary>
    /// <remarks>
    /// Note that the selection aspect of IsSelectionActive is used for
    /// LOTTreeViewItems, which guarantees the container is selected.
    /// </remarks>
    /// <param name="sender">LOTTreeView</param>
    /// <param name="e">See e.Handled</param>
    private void TreeView_LostFocus(object sender, RoutedEventArgs e)
    {
      if (this.mModel == null)
      {
        return;
      }
      // LostFocus bubbles up from items. The tree only turns inactive once keyboard focus has left
      // it and all of its descendants.
      if (!this.IsKeyboardFocusWithin)
      {
        this.IsActive = false;
        e.Handled = true;
      }
    }

    #endregion Selecting

    #region Drag and Drop

    /// <summary>
    /// Called when an item is hovered over with a drag. This assumes that all
    /// items in the tree take up equal space and uses the "Heading" grid, since
    /// that is the only visible part of a LOTTreeViewItem container.
    /// </summary>
    /// <param name="sender">The tree item that was hovered over.</param>
    /// <param name="e">Information about the hover event.</param>
    private void NewItem_ValidateDrag(object sender, DragEventArgs e)
    {
      LOTTreeViewItem newItem = (LOTTreeViewItem)sender;
      this.PrepareDrop(newItem, false, e);
    }

    /// <summary>
    /// Actual drag.
    /// </summary>
    private void NewItem_MouseMove(object sender, MouseEventArgs e)
    {
      LOTTreeViewItem newItem = (LOTTreeViewItem)sender;
      if (e.LeftButton == MouseButtonState.Pressed &&
          LOTTreeViewItem.DraggedItem != null)
      {
        // The position is taken relative to the hovered item so that its adorner can show the
        // insertion edge.
        Point hoverPoint = e.GetPosition(newItem);
        newItem.UpdateAdorner(hoverPoint);
      }
    }

    /// <summary>
    /// Called when an item is hovered over has a drag leave it.
    /// </summary>
    /// <param name="sender">The tree item being left.</param>
    /// <param name="e">Information about the hover event.</param>
    private void NewItem_DragLeave(object sender, DragEventArgs e)
    {
      LOTTreeViewItem newItem = (LOTTreeViewItem)sender;
      e.Handled = newItem.RemoveAdorner();
    }

    /// <summary>
    /// When an item is dropped, get its proper drop index and remove the
    /// drop adorner by calling RemoveAdorner.
    /// </summary>
    /// <param name="sender">Tree item the drag was dropped on.</param>
    /// <param name="e">Data being dragged.</param>
    private void NewItem_Drop(object sender, DragEventArgs e)
    {
      LOTTreeViewItem newItem = (LOTTreeViewItem)sender;
      this.PrepareDrop(newItem, true, e);
    }
    
    /// <summary>
    /// Called when an empty area in the tree is hovered over with a drag.
    /// This is needed to check for empty space below the last tree item.
    /// </summary>
    /// <param name="sender">Object the mouse is going over.</param>
    /// <param name="e">Information about the hover event.</param>
    private void TreeView_ValidateDrag(object sender, DragEventArgs e)
    {
      LOTTreeViewItem edgeItem = this.GetFirstOrLastItem(e);
      if (edgeItem == null)
      {
        e.Effects = DragDropEffects.None;
        e.Handled = true;
        return;
      }
      this.PrepareDrop(edgeItem, false, e);
    }

    /// <summary>
    /// Remove the drop adorner when a dragged value is taken out of the tree.
    /// </summary>
    /// <param name="sender">Tree that is being dragged out of.</param>
    /// <param name="e">Information about the drag event.</param>
    private void TreeView_DragLeave(object sender, DragEventArgs e)
    {
      this.EndDrag();
    }

    /// <summary>
    /// Drop to an area on the tree that has no item or needs other significant
    /// calculations. Needed to validate and perform drag onto an area with no
    /// tree items.
    /// </summary>
    /// <param name="sender">Tree that was the target of the drop.</param>
    /// <param name="e">Information about the drag event.</param>
    private void TreeView_Drop(object sender, DragEventArgs e)
    {
      this.EndDrag();
      LOTTreeViewItem edgeItem = this.GetFirstOrLastItem(e);
      if (edgeItem == null)
      {
        e.Effects = DragDropEffects.None;
        e.Handled = true;
        return;
      }
      this.PrepareDrop(edgeItem, true, e);
    }

    /// <summary>
    /// Called when the tree item the dragged item is moved over is known.
    /// Also called when an item is dropped to validate whether it can be
    /// dragged and dropped there.
    /// </summary>
    /// <param name="dropTargetItem">Tree item that was dragged over.</param>
    /// <param name="execute">True iff drop item is ready to execute.</param>
    /// <param name="e">Information about the drag event.</param>
    private void PrepareDrop(LOTTreeViewItem dropTargetItem, Boolean execute, DragEventArgs e)
    {
      // The drop point is taken relative to the target item. IsInBottomHalf uses it to insert
      // after the target rather than before it.
      Point dropPoint = e.GetPosition(dropTargetItem);

      // Exits if no item is being dragged or if the item being dragged is
      // not the correct type (allow for a cancel drop).
      UInt64 draggedKey;
      try
      {
        draggedKey = this.GetDraggedKey(e);
      }
      catch (NotSupportedException)
      {
        return;
      }

      // If there's just one item dragged, ensure that only it is selected.
      UInt64[] draggedKeys = this.GetSelectedKeys();
      Boolean beingDragged = false;
      foreach (UInt64 c in draggedKeys)
      {
        if (c == draggedKey)
        {
          beingDragged = true;
          break;
        }
      }
      // Dragging a selected item moves the whole selection. Dragging an unselected item moves that
      // item alone and makes it the selection.
      if (beingDragged)
      {
        // Do nothing to the selection.
      }
      else
      {
        if (this.mItemDictionary.TryGetValue(draggedKey, out LOTTreeViewItem draggedItem))
        {
          this.UpdateModelSelection(new List<LOTTreeViewItem>() { draggedItem });
        }
        draggedKeys = new UInt64[] { draggedKey };
      }

      // Can't do anything without a drop target.
      UInt64 parentKey = this.mModel.GetParent(dropTargetItem.LayoutObjectKey);

      // Get the insertion index.
      Int32 totalSiblings =
          this.mModel.NumberOfChildrenOfObject(parentKey);
      Int32 currentRelativeInsertIndex = 0;
      // The loop keeps the last matching index. Keys are presumably unique among siblings, so it
      // finds the target's position.
      for (Int32 i = 0; i < totalSiblings; i++)
      {
        if (this.mModel.ChildOfParentAt(parentKey, i)
            == dropTargetItem.LayoutObjectKey)
        {
          currentRelativeInsertIndex = i;
        }
      }
      if (dropTargetItem.IsInBottomHalf(dropPoint))
      {
        ++currentRelativeInsertIndex;
      }
      Int32 relativeInsertIndex = currentRelativeInsertIndex;
      UInt64 originalParentKey = this.mModel.GetParent(draggedKey);

      // Delegate implementation of semantics to model.
      if (this.mModel.ValidateDrop(draggedKeys, parentKey,
          relativeInsertIndex))
      {
        if (execute)
        {
          this.mModel.ReorderObjects(
              draggedKeys, parentKey, relativeInsertIndex);
          dropTargetItem.RemoveAdorner();
          LOTTreeViewItem.DraggedItem = null;
        }
        else
        {
          dropTargetItem.UpdateAdorner(dropPoint);
        }
        e.Handled = true;
      }
      // If the drop wasn't allowed by the usual parent-child rules, check if
      // it should be allowed under special rules for groups and containers.
      else if (e.Source == this)
      {
        e.Effects = DragDropEffects.None;
        e.Handled = true;
      }
      else if (
          this.mModel.IsGroupObject(parentKey) &&
          !this.mModel.IsLockedObject(parentKey))
      {
        // In the scenario where the groups and containers have the same
        // parent, the sub-group accepts the item, so this works out in
        // the short term. If other logic is introduced, move this block
        // below the one following.
        Boolean isHandled = false;
        if (this.mModel.ShouldSubLevelGroupAcceptObject(parentKey, draggedKey))
        {
          if (execute)
          {
            if (this.mModel.AddObjectIntoGroup(
                parentKey, relativeInsertIndex))
            {
              dropTargetItem.RemoveAdorner();
              LOTTreeViewItem.DraggedItem = null;
              isHandled = true;
            }
          }
          else
          {
            dropTargetItem.UpdateAdorner(dropPoint);
            isHandled = true;
          }
        }
        else if (
            !this.mModel.IsLockedObject(draggedKey) &&
            this.mModel.ShouldContainerAcceptObjectFromDiffGroup(parentKey, draggedKey))
        {
          if (execute)
          {
            if (this.mModel.RemoveObjectFromGroupAndAddIntoContainer(
                originalParentKey, parentKey, relativeInsertIndex))
            {
              dropTargetItem.RemoveAdorner();
              LOTTreeViewItem.DraggedItem = null;
              isHandled = true;
            }
          }
          else
          {
            dropTargetItem.UpdateAdorner(dropPoint);
            isHandled = true;
          }
        }
        if (isHandled)
        {
          e.Handled = true;
        }
        else
        {
          // Leaving the event unhandled lets it bubble to the parent item or the tree, which
          // retries the drop at a higher level.
          e.Handled = false;
        }
      }
      else if (
          !this.mModel.IsLockedObject(draggedKey) &&
          this.mModel.IsContainerObject(parentKey))
      {
        Boolean isHandled = false;
        if (this.mModel.ShouldContainerAcceptObjectFromDiffGroup(parentKey, draggedKey))
        {
          if (execute)
          {
            if (this.mModel.RemoveObjectFromGroupAndAddIntoContainer(
                originalParentKey, parentKey, relativeInsertIndex))
            {
              dropTargetItem.RemoveAdorner();
              LOTTreeViewItem.DraggedItem = null;
              isHandled = true;
            }
          }
          else
          {
            dropTargetItem.UpdateAdorner(dropPoint);
            isHandled = true;
          }
        }
        if (isHandled)
        {
          e.Handled = true;
        }
        else
        {
          e.Handled = false;
        }
      }
      else
      {
        e.Handled = false;
      }
    }

    /// <summary>
    /// Cancel existing adorners and clear the selected Dragged Item.
    /// </summary>
    private void EndDrag()
    {
      this.RemoveAdorners();
      LOTTreeViewItem.DraggedItem = null;
    }

    /// <summary>
    /// Remove adorners that signify an insert has been made during a drag.
    /// This removes the line that shows the insertion.
    /// </summary>
    private void RemoveAdorners()
    {
      if (this.Items.Count < 1)
      {
        return;
      }
      // Remove any remaning adorners.
      ((LOTTreeViewItem)this.Items[0]).RemoveAdorner();
      // Only the first item and the chain of last visible descendants are cleared. Those are the
      // rows that TreeView_ValidateDrag can adorn through GetFirstOrLastItem.
      for (LOTTreeViewItem child = (LOTTreeViewItem)this.Items[this.Items.Count - 1];
          child != null; child = (LOTTreeViewItem)child.Items[child.Items.Count - 1])
      {
        child.RemoveAdorner();
        if (!child.HasItems || !child.IsExpanded)
        {
          break;
        }
      }
    }

    /// <summary>
    /// Get the first or last item in the tree based on the position of the
    /// drag on the tree control.
    /// </summary>
    /// <param name="e">Information about the drag event.</param>
    private LOTTreeViewItem GetFirstOrLastItem(DragEventArgs e)
    {
      if (this.Items.Count < 1)
      {
        return null;
      }
      Point treeViewMouseLoc = e.GetPosition(this);
      // Points within the first item's top margin and the border count as a drop before the first
      // item.
      if (treeViewMouseLoc.Y <= LOTTreeView.TopOfFirstElementMargin
          + this.BorderThickness.Top)
      {
        return (LOTTreeViewItem)this.Items[0];
      }

      // GetFirst/LastVisualChild(item) will not work in determining the
      // Y position, so an irregular strategy must be used.
      LOTTreeViewItem lastChild =
          (LOTTreeViewItem)this.Items[this.Items.Count - 1];
      Point lastItemMouseLoc = e.GetPosition(lastChild);
      // A point above the bottom of the last top-level item lies over a real item, whose own
      // handlers deal with it.
      if (lastItemMouseLoc.Y < lastChild.ActualHeight)
      {
        return null;
      }
      UInt64 draggedKey;
      try
      {
        draggedKey = this.GetDraggedKey(e);
      }
      catch (NotSupportedException)
      {
        return null;
      }
      if (!this.mItemDictionary.TryGetValue(draggedKey,
          out LOTTreeViewItem draggedItem))
      {
        return null;
      }
      // Goes down the last visible chain to the row that shares the dragged item's parent, so a
      // drop below the tree reorders within the dragged item's own level.
      while (lastChild != null)
      {
        if (Object.ReferenceEquals(lastChild.Parent, draggedItem.Parent))
        {
          return lastChild;
        }
        if (lastChild.HasItems && lastChild.IsExpanded)
        {
          lastChild =
              (LOTTreeViewItem)lastChild.Items[lastChild.Items.Count - 1];
          continue;
        }
        break;
      }
      return null;
    }

    /// <summary>
    /// Returns the LayoutObjectKey of the LOTTreeViewItem being dragged.
    /// </summary>
    /// <param name="e">Information about the drag event.</param>
    /// <exception cref="NotSupportedException">Is the source not acceptable for the destination</exception>
    private UInt64 GetDraggedKey(DragEventArgs e)
    {
      // The drag payload must carry both a Type and a UInt64 key. Setting Effects to None before
      // throwing shows the no-drop cursor.
      Boolean isDataTypePresent =
          e.Data.GetDataPresent(typeof(Type));
      Boolean isDataLayoutObjectKeyPresent =
          e.Data.GetDataPresent(typeof(UInt64));
      if (!isDataTypePresent || !isDataLayoutObjectKeyPresent)
      {
        e.Effects = DragDropEffects.None;
        e.Handled = false;
        throw new NotSupportedException(
            "Only LOTTreeViewItem objects may be " +
                "dragged onto the LOTTreeView or LOTTreeViewItems.");
      }
      Type draggedType = e.Data.GetData(typeof(Type)) as Type;
      if (draggedType == null || draggedType != typeof(LOTTreeViewItem))
      {
        e.Effects = DragDropEffects.None;
        e.Handled = false;
        throw new NotSupportedException(
            "Only LOTTreeViewItem objects may be " +
            "dragged onto the LOTTreeView or LOTTreeViewItems.");
      }
      return (UInt64)e.Data.GetData(typeof(UInt64));
    }

    /// <summary>
    /// Scroll the tree view during the dragover.
    /// </summary>
    /// <param name="sender">The LOTTreeView object</param>
    /// <param name="e">Drag event information</param>
    private void TreeView_PreviewDragOver(object sender, DragEventArgs e)
    {
      Point hoverPoint = e.GetPosition(this);
      // Assumes the template contains a ScrollViewer; a template without one makes sv null.
      ScrollViewer sv = LOTUtilities.GetVisualChild<ScrollViewer>(this);
      // Within 15 units of the top edge the tree scrolls 10 per drag-over. Within 7 units it
      // scrolls 40, and the bottom edge mirrors this.
      if ((hoverPoint.Y) < LOTTreeView.VerticalScrollRegion)
      {
        if (hoverPoint.Y < LOTTreeView.VerticalScrollRegionFast)
        {
          sv.ScrollToVerticalOffset(
              sv.VerticalOffset - LOTTreeView.VerticalAmountToScrollFast);
        }
        else
        {
          sv.ScrollToVerticalOffset(
              sv.VerticalOffset - LOTTreeView.VerticalAmountToScrollSlow);
        }
      }
      else if (
          (hoverPoint.Y) > (this.ActualHeight - LOTTreeView.VerticalScrollRegion))
      {
        if (hoverPoint.Y > (this.ActualHeight - LOTTreeView.VerticalScrollRegionFast))
        {
          sv.ScrollToVerticalOffset(
              sv.VerticalOffset + LOTTreeView.VerticalAmountToScrollFast);
        }
        else
        {
          sv.ScrollToVerticalOffset(
              sv.VerticalOffset + LOTTreeView.VerticalAmountToScrollSlow);
        }
      }
    }

    #endregion Drag and Drop

    #region Visibility

    /// <summary>
    /// Event signaled when a layout object is hidden or revealed.
    /// </summary>
    public event EventHandler LayoutObjectVisibilityChanged;

    /// <summary>
    /// When the visibility button is clicked for an item in the tree, toggle
    /// visibility on that item's layout object record.
    /// </summary>
    /// <param name="sender">Item that had a button clicked.</param>
    /// <param name="e">Unused.</param>
    private void NewItem_LayoutObjectVisibilityButtonClicked(
        object sender, EventArgs e)
    {
      LOTTreeViewItem newItem = (LOTTreeViewItem)sender;
      Boolean isVisible = !newItem.IsLayoutObjectVisible;
      // Toggling an item inside the selection applies the same new value to every selected object,
      // based on the clicked item's current state.
      if (this.SelectedItemsList.Contains(newItem))
      {
        this.mModel.SetObjectVisibility(this.GetSelectedKeys(), isVisible);
      }
      else
      {
        this.mModel.SetObjectVisibility(new UInt64[] { newItem.LayoutObjectKey }, isVisible);
      }

      this.LayoutObjectVisibilityChanged?.Invoke(
          sender, e);
    }

    #endregion Visibility

    #region IDisposable Support

    /// <summary>
    /// Release the rebuild lock; redundant calls are ignored.
    /// </summary>
    protected virtual void Dispose(Boolean disposing)
    {
      if (!this.disposedValue)
      {
        if (disposing)
        {
          // Only the semaphore is released. Handlers on the items stay attached until
          // ClearAllItems runs.
          this.rebuildSemaphore.Dispose();
        }
        this.disposedValue = true;
      }
    }

    /// <summary>
    /// Implement IDisposable with this.Dispose(true).
    /// </summary>
    public void Dispose()
    {
      this.Dispose(true);
    }
    #endregion IDisposable Support
  }
}
