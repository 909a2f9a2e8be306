/*
 * Abstract view-model bases for an upload dialog: one for an item that may be uploaded, one for a
 * node in a tree of host folders. Derived classes supply the item and folder specifics through
 * abstract members, while these bases keep shared UI state and raise PropertyChanged by property
 * name.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Media;

namespace WindowsUI.UploadtoServer {

    public abstract class IUploadingItem : INotifyPropertyChanged {

        public abstract string AppName { get; }
        public abstract bool ShouldUpload { get; set; }
        public abstract string Message { get; }
        public abstract string ValidationMessage { get; }
        public abstract bool HasError { get; }
        public abstract bool CanUpload { get; }
        public abstract bool HasWarning { get; }
        public abstract bool CanOpen { get; }
        public abstract bool OpenInClient { get; set; }

        /// <summary>
        /// These auto-properties raise no notifications themselves, so a binding sees new values
        /// only after NotifyPropertyChanged is called with their names.
        /// </summary>
        public double Progress { get; set; }
        public bool IsUploading { get; set; }
        public bool IsFinished { get; set; }
        public int StatusTabIndex { get; set; }

        /// <summary>
        /// Derived from HasError, so a binding updates it only when TextColor itself is notified.
        /// </summary>
        public Brush TextColor {
            get {
                return HasError ?
                    System.Windows.SystemColors.GrayTextBrush :
                    System.Windows.SystemColors.ControlTextBrush;
            }
        }

        /// <summary>
        /// True only when uploading is possible and the item has neither started nor finished; for
        /// example, CanUpload true with IsUploading true gives false.
        /// </summary>
        public bool CanToggleUpload => CanUpload && !IsUploading && !IsFinished;

        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(string propName) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
    }

    public abstract class IHostFolder : INotifyPropertyChanged {

        public string Name { get; }
        public string DisplayPath { get; set; }
        public ObservableCollection<IHostFolder> Children { get; }

        /// <summary>
        /// Parent is a plain field that is not set here, while Children starts empty.
        /// </summary>
        public IHostFolder Parent;

        public IHostFolder() {
            Children = new ObservableCollection<IHostFolder>();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(string propName) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        private bool isSelected;
        public bool IsSelected {
            get { return isSelected; }
            set {
                // Only a real change notifies, so setting the same value again raises no event.
                if(value != isSelected){
                    isSelected = value;
                    NotifyPropertyChanged("IsSelected");
                }
            }
        }

        private bool isExpanded;
        public bool IsExpanded {
            get { return isExpanded; }
            set
            {
                if(value != isExpanded)
                {
                    isExpanded = value;
                    NotifyPropertyChanged("IsExpanded");
                }
            }
        }

        public abstract void Rename(string newName);
        public abstract void RevertName();

        public abstract string DisplayName { get; set; }
        public abstract bool Pending { get; }
        public abstract bool SupportSubfolder { get; }

    }

}
