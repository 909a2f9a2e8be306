using System.Collections.ObjectModel;
using System.Windows;
using WindowsUI.UploadtoServer;

namespace WindowsUI.UploadtoServer
{
    /// <summary>
    /// Builds view models for the root and its direct children only; each child view model builds
    /// its own subtree in its constructor, so the whole hierarchy is created up front.
    /// </summary>
    public class FolderTreeViewModel
    {
        private Collection<FolderViewModel> _firstGeneration;
        private FolderViewModel _rootFolder;

        public FolderTreeViewModel(Folder rootFolder)
        {
            _rootFolder = new FolderViewModel(rootFolder);
            _firstGeneration = new Collection<FolderViewModel>();
            // get the children
            foreach (Folder child in rootFolder.Children)
            {
                // The tree binds to these first-generation items; the root view model itself is
                // not shown as a node.
                _firstGeneration.Add(new FolderViewModel(child));
            }
        }

        // Because binding can't traverse my folder hierarchy,
        // we'll manually provide a collection of child viewmodels
        public Collection<FolderViewModel> FirstGeneration
        {
            get { return _firstGeneration; }
        }

    }
}
