/*
 * Creates HostCategory objects for the server picker and appends them to HostCategories. Each
 * category gets the same model that this object was built with.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using WindowsUI;

namespace WindowsUI
{
    
    public class Hosts
    {
        /// <summary>
        /// Nothing here creates this collection, so it must be assigned before AddCategory is
        /// called or the Add throws.
        /// </summary>
        public ObservableCollection<HostCategory> HostCategories;
        IServerPickerManagedModel model;

        public Hosts(IServerPickerManagedModel serverPickerModel)
        {
            model = serverPickerModel;
        }

        public HostCategory AddCategory(string categoryName, bool isFavoriteCategory, Visibility signInNodeVisibility,
                Uri hostImage, string orgID, bool isSearching, string key)
        {
            // Each category starts with an empty host list and is returned so the caller can fill
            // HostEntries.
            HostCategory newCategory = new HostCategory(model)
                {
                    IsSearching = isSearching,
                    orgID = orgID,
                    HostImage = hostImage,
                    SignInNodeVisibility = signInNodeVisibility,
                    IsFavoriteCategory = isFavoriteCategory,
                    Name = categoryName,
                    HostEntries = new ObservableCollection<HostRepresentation>(),
                    keyPath = key };
            this.HostCategories.Add(newCategory);

            return newCategory;
        }  
    }
}
