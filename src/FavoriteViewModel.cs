/*
 * Builds a tree of favorite rows for a tree view from a model that lists entries one index at a
 * time. FavoriteTreeViewModel makes a root with zero keys, and each FavoriteViewModel constructor
 * calls LoadChildren, so the whole tree is built eagerly when the root is created. A later
 * LoadChildren call brings a node's existing rows in line with the model in place, updating,
 * adding and trimming rather than rebuilding. Expanding a node pushes expansion up through its
 * parents.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Collections.ObjectModel;

namespace WindowsUI
{
	public class FavoriteItem
	{
        public FavoriteItem(string name, long hostKey, long itemKey)
        {
            Name = name;
            HostKey = hostKey;
            ItemKey = itemKey;
        }

        public String Name { get; set; }
        public long HostKey { get; set; }
        public long ItemKey { get; set; }
	}

    //=================================================================================
    // A FavoriteViewModel is a wrapper around a FavoriteItem.
    // It has additional properties used by the treeview, but does not model a
    // single favorite. In particular, it has a boolean property that indicates
    // whether the item is selected/expanded
    //=================================================================================
    public class FavoriteViewModel : INotifyPropertyChanged
    {
        private IManageFavoritesManagedModel mDataModel;

        FavoriteItem mItem;
        FavoriteViewModel mParent;
        /// <summary>
        /// Assigned only in the constructor, so bindings to Children keep the same collection
        /// across reloads.
        /// </summary>
        ObservableCollection<FavoriteViewModel> mChildren;

        bool mExpanded;
        bool mSelected;

        // Constructor
        public FavoriteViewModel(IManageFavoritesManagedModel model, 
                                 FavoriteItem item,
                                 FavoriteViewModel parent)
        {
            mDataModel = model;
            mItem = item;
            mParent = parent;

            mChildren = new ObservableCollection<FavoriteViewModel>();
            // Runs before the caller can set IsExpanded or IsSelected, so a new node's children
            // already exist when its own state is applied.
            LoadChildren();
        }

        public FavoriteViewModel Parent
        {
            get { return mParent; }
            // Only the back reference changes; the node stays in its old parent's Children, while
            // IsExpanded propagation follows the new parent.
            set { mParent = value; }
        }

        public void LoadChildren()
        {
            String childName = "";
            int count, state = 0;
            long childHost = mItem.HostKey;
            long childItem = mItem.ItemKey;
            bool update = false;

            // Only a node whose ItemKey is zero or less queries the model; the root built with
            // keys 0,0 qualifies, and any node with a positive ItemKey keeps its children as they
            // are.
            if (mItem.ItemKey > 0)
                return;

            count = 0;
            int index = 0;
            // index is the entry passed to GetFavorite and advances for every entry; count is the
            // position in mChildren and advances only for named entries, which alone become rows.
            while (mDataModel.GetFavorite(index++, ref childName, 
                                          ref childHost, ref childItem, 
                                          ref state))
            {
                // GetFavorite returning false ends the loop. An entry with an empty name is
                // skipped without the reset below, so the next call receives whatever the model
                // left in childHost, childItem and state.
                if (childName.Length > 0)
                {
                    // Update or create childnode
                    if (count < mChildren.Count)
                    {
                        // State bits are reapplied only when a key or the name differs; a row
                        // whose keys and name match keeps its IsSelected and IsExpanded even if
                        // the model's state changed.
                        if (mChildren[count].Favorite.HostKey != childHost ||
                            mChildren[count].Favorite.ItemKey != childItem ||
                            mChildren[count].Favorite.Name != childName)
                        {
                            update = true;
                            mChildren[count].Favorite.HostKey = childHost;
                            mChildren[count].Favorite.ItemKey = childItem;
                            mChildren[count].Name = childName;
                            mChildren[count].IsSelected = ((state & 0x2) != 0x0);
                            // Bit 0x1 drives expansion and bit 0x2 selection; a true IsExpanded
                            // also expands this node and its ancestors.
                            mChildren[count].IsExpanded = ((state & 0x1) != 0x0);
                        }
                    }
                    else
                    {
                        FavoriteViewModel node = new FavoriteViewModel(mDataModel, 
                                                                       new FavoriteItem(childName, childHost, childItem), 
                                                                       this);
                        // With this node as parent, a true value also expands this node and every
                        // ancestor before the child is added.
                        node.IsExpanded = ((state & 0x1) != 0x0);
                        node.IsSelected = ((state & 0x2) != 0x0);
                        mChildren.Add(node);
                        update = true;
                    }

                    // Reset for next sibling
                    childHost = mItem.HostKey;
                    // The first call receives this node's own ItemKey; every call after a named
                    // entry starts from item 0.
                    childItem = 0;
                    state = 0;
                    count++;
                }
            }

            // Remove extra children
            // Remove from the back so no reordering is needed
            if (count < mChildren.Count)
            {
                // Every child at index count or beyond is dropped, leaving mChildren the same
                // length as the named entries the model returned.
                for (int i = mChildren.Count - 1; i >= count; i--)
                    mChildren.RemoveAt(i);
                // Example: three rows held and two named entries returned gives count 2, so index
                // 2 is removed and update is set.
                update = true;
            }

            // Raised once per reload and only after a change; the collection also raises its own
            // events for adds and removals.
            if (update)
                OnPropertyChanged("Children");
        }

        public ObservableCollection<FavoriteViewModel> Children
        {
            get { return mChildren; }
        }

        #region Public Properties

        public FavoriteItem Favorite
        {
            get { return mItem; }
        }

        public String Name
        {
            get{ return mItem.Name; }
            set
            {
                if (value != mItem.Name)
                {
                    mItem.Name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        public override String ToString()
        {
            return Name;
        }

        public bool IsExpanded
        {
            get{ return mExpanded; }
            set
            {
                // The upward walk below runs even when the value is unchanged, revisiting each
                // ancestor until the root's null parent stops it; setting false changes only this
                // node.
                if (value != mExpanded)
                {
                    mExpanded = value;
                    OnPropertyChanged("IsExpanded");
                }

                // Expanding a node expands all of its ancestors
                if (mExpanded && mParent != null)
                    mParent.IsExpanded = true;
            }
        }

        public bool IsSelected
        {
            get{ return mSelected; }
            set
            {
                // Selection does not propagate, and other selected nodes are not cleared here.
                if (value != mSelected)
                {
                    mSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        public String ToolTip
        {
            get
            {
                // The model is asked on every read; an empty result comes back as null rather than
                // an empty string.
                String tooltip = "";
                mDataModel.GetToolTip(mItem.HostKey, mItem.ItemKey, ref tooltip);
                if (tooltip.Length > 0)
                    return tooltip;
                return null;
            }
        }
        #endregion // Public Properties


        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    
    //=================================================================================
    // Wrapper for a tree of FavoriteItems
    //=================================================================================
    public class FavoriteTreeViewModel
    {
        private IManageFavoritesManagedModel mDataModel;

        //-----------------------------------------------------------
        // Constructor
        //-----------------------------------------------------------
        public FavoriteTreeViewModel(IManageFavoritesManagedModel model)
        {
            mDataModel = model;
            // ItemKey 0 lets LoadChildren query the model, so the full tree exists before this
            // constructor returns.
            FavoriteItem root = new FavoriteItem("", 0, 0);
            mRootView = new FavoriteViewModel(mDataModel, root, null);
        }

        //-----------------------------------------------------------
        // Return root
        //-----------------------------------------------------------
        public FavoriteViewModel FavoriteRoot
        {
            get{ return mRootView; }
        }

        //-----------------------------------------------------------
        // Return root's children
        //-----------------------------------------------------------
        public ObservableCollection<FavoriteViewModel> FavoriteCollection
        {
            // The root's own collection, so reloads of the root show up here directly.
            get{ return mRootView.Children; }
        }

        #region Data

        FavoriteViewModel mRootView;

        #endregion // Data
    }
}
