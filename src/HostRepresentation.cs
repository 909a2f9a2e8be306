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

        public string HostName { get; set; }
        public string HostAddress { get; set; }

        /// <summary>
        /// The name shown for the host; the picker stores it as HostName.
        /// </summary>
        public string DisplayName
        {
            get { return HostName; }
            set { HostName = value; }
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
