/*
 * Wraps a Folder hierarchy in a tree of view models for WPF binding. The public constructor builds
 * the root, and the private constructor recursively wraps every child folder, linking each wrapper
 * to its parent. Name edits write through to the Folder and raise PropertyChanged. ActualName and
 * IsWritable pass through to the Folder without notification.
 */
using System.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;

namespace WindowsUI.UploadtoServer
{
    public class FolderViewModel : INotifyPropertyChanged
    {
        // Properties
        private ObservableCollection<FolderViewModel> _children;
        private FolderViewModel _parent;
        private Folder _Folder;
        private bool _isExpanded;
        private bool _isSelected;
        public bool editable { get; set; }

        // Constructors
        public FolderViewModel(Folder Folder) : this(Folder, null)
        {
            // Child wrappers are built through the private constructor and skip this line, but
            // they also hold false because that is the default for bool.
            editable = false;
        }

        // Private, because we don't want the UI to instantiate children directly;
        // it must go through the public constructor which ensures the entire
        // hierarchy is rooted at a parent.
        private FolderViewModel(Folder Folder, FolderViewModel parent)
        {
            _Folder = Folder;
            _parent = parent;

            // The whole subtree is wrapped here at construction, so the cost grows with the total
            // number of descendant folders. The collection is a copy, and adding to it does not
            // add to the Folder's children.
            _children = new ObservableCollection<FolderViewModel>(
                (from child in _Folder.Children
                 select new FolderViewModel(child, this)).ToList<FolderViewModel>());
        }

        // Public Properties
        public ObservableCollection<FolderViewModel> Children
        {
            get { return _children; }
        }

        public string Name
        {
            get { return _Folder.Name; }
            set
            {
                if (value != _Folder.Name)
                {
                    _Folder.Name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        public string ActualName
        {
            get { return _Folder.FullDestinationName; }
            set
            {
                // Unlike Name, this setter raises no PropertyChanged, so bound views are not told
                // of the new value.
                _Folder.FullDestinationName = value;
            }
        }
        public bool IsWritable
        {
            get { return _Folder.Writable; }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            // The upward walk runs even when the value is unchanged, and only for true, so
            // collapsing a node leaves its ancestors expanded. For example, setting a grandchild
            // to true sets its parent and then the root to true, and each raises IsExpanded only
            // if it was false.
            set
            {
                if (value != _isExpanded)
                {
                    _isExpanded = value;
                    OnPropertyChanged("IsExpanded");
                }

                // Expand all the way up to the root.
                if (_isExpanded && _parent != null)
                    _parent.IsExpanded = true;
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (value != _isSelected)
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        public FolderViewModel Parent
        {
            get { return _parent; }
            // Reassigning Parent does not move this wrapper between Children collections. It only
            // changes which node the IsExpanded walk climbs to.
            set { _parent = value; }
        }

        // INotifyPropertyChange Members
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
