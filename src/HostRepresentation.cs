using System.ComponentModel;

namespace WindowsUI
{
    /// <summary>
    /// A host row of the server picker: a local, favourite or signed-in host under its category.
    /// The tree binds selected and Expanded both ways, so those two notify.
    /// </summary>
    public class HostRepresentation : INotifyPropertyChanged
    {
        public enum MenuTypeEnum { kNoMenu, kFavoriteHost, kLocalHost }

        private bool mSelected;
        private bool mExpanded;
        private string mHostName;
        private string mHostAddress;

        /// <summary>
        /// The picker's edit callback renames a shown row, so the name and address notify.
        /// </summary>
        public string HostName
        {
            get { return mHostName; }
            set
            {
                mHostName = value;
                OnPropertyChanged("HostName");
                OnPropertyChanged("DisplayName");
            }
        }

        public string HostAddress
        {
            get { return mHostAddress; }
            set
            {
                mHostAddress = value;
                OnPropertyChanged("HostAddress");
            }
        }

        /// <summary>
        /// The name shown for the host; the picker stores it as HostName.
        /// </summary>
        public string DisplayName
        {
            get { return HostName; }
        }

        public string fullKeyPath { get; set; }
        public string orgID { get; set; }
        public bool TemporarilyTrustHost { get; set; }
        public bool canBeDeleted { get; set; }
        public bool Favorite { get; set; }
        public MenuTypeEnum MenuType { get; set; }

        public bool selected
        {
            get { return mSelected; }
            set
            {
                mSelected = value;
                OnPropertyChanged("selected");
            }
        }

        public bool Expanded
        {
            get { return mExpanded; }
            set
            {
                mExpanded = value;
                OnPropertyChanged("Expanded");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
