/*
 * Describes a bindable category of hosts. Its expanded state is not kept in a field but is read
 * and written through the server picker model under the category's orgID. Setting it raises
 * PropertyChanged.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;

namespace WindowsUI
{
    public class HostCategory : INotifyPropertyChanged
    {
        IServerPickerManagedModel mModel;

        public HostCategory(IServerPickerManagedModel serverPickerModel)
        {
            mModel = serverPickerModel;
        }

        #region properties
        public Uri HostImage { get; set; }
        public Visibility SignInNodeVisibility { get; set; }

        /// <summary>
        /// Reading this property changes state. While IsSearching is set, the getter reports
        /// expanded and ignores the stored value. It then clears IsSearching, so only the first
        /// read after a search is forced open. Otherwise the stored value for orgID is read, with 1
        /// passed as the second argument, and converted with Convert.ToBoolean.
        /// </summary>
        public bool Expanded
        {
            get 
            {
                bool InitialExpansion;

                if (IsSearching)
                    InitialExpansion = true;
                else
                    InitialExpansion = Convert.ToBoolean(mModel.ReadCategoryExpandedState(orgID, 1));
                IsSearching = false;
                return InitialExpansion; 
            }

            set
            {
                // Stored as an integer, so true writes 1 and false writes 0 for this orgID.
                int iExpanded = value ? 1 : 0;
                mModel.WriteCategoryExpandedState(orgID, iExpanded);
                OnPropertyChanged("Expanded");
            }
        }

        public string Name { get; set; }
        public bool IsSearching { get; set; }
        public bool IsFavoriteCategory { get; set; }
        public string orgID { get; set; }
        public ObservableCollection<HostRepresentation> HostEntries { get; set; }
        public string keyPath { get; set; }
        #endregion properties

        #region INotifyPropertyChangedImplementation
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Handlers run synchronously; if none are attached, nothing happens.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion INotifyPropertyChangedImplementation


    }
}
