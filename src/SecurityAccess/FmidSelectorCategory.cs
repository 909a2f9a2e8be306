namespace WindowsUI.SecurityAccess
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Represents a category of users or groups, for instance the MiraLor Users category.
    /// </summary>
    public class FmidSelectorCategory : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Stores the search filter query to be combined with the security access model to filter FMiD users and groups.
        /// </summary>
        private string searchFilterQuery;

        /// <summary>
        /// Whether or not the category is expanded, showing its members.
        /// </summary>
        private bool isExpanded;

        /// <summary>
        /// Initializes a new instance of the FmidSelectorCategory
        /// </summary>
        /// <param name="isGroup">Whether or not this is a group category or a user category.</param>
        /// <param name="isExternal">Whether or not this category displays external items (items that originate
        /// from an external authentication server) or internal items (items that originate from MiraLor).</param>
        /// <param name="headerText">The header text of the category, which is displayed in the FmidSelector.</param>
        /// <param name="model">The security access model.</param>
        public FmidSelectorCategory(bool isGroup, bool isExternal, string headerText, ISecurityAccessManagedModel model)
        {
            this.SecurityAccessModel = model ?? throw new ArgumentNullException("model");
            this.IsGroup = isGroup;
            this.IsExternalIdp = isExternal;
            this.HeaderText = headerText;
        }

        /// <summary>
        /// Gets whether or not this is a group category (as opposed to a user category).
        /// </summary>
        public bool IsGroup { get; private set; }

        /// <summary>
        /// Gets whether or not this category displays external items (items that originate
        /// from an external authentication server) or internal items (items that originate from MiraLor).
        /// </summary>
        public bool IsExternalIdp { get; private set; }

        /// <summary>
        /// Gets the header text of the category, which is displayed in the FmidSelector.
        /// </summary>
        public string HeaderText { get; private set; }

        /// <summary>
        /// Gets or sets the search filter query to use when retrieving FMiD users and groups.
        /// </summary>
        public string SearchFilterQuery
        {
            get
            {
                // Null and empty are treated alike, so the model always receives a non-null query.
                if (string.IsNullOrEmpty(this.searchFilterQuery))
                {
                    return string.Empty;
                }
                else
                {
                    return this.searchFilterQuery;
                }
            }

            set
            {
                // Clearing members forces the next Members read to query the model again with the
                // new filter. The notifications that follow make bindings re-read Members and
                // HasMembers.
                if (this.searchFilterQuery != value)
                {
                    this.searchFilterQuery = value;
                    this.members = null;
                    if (this.PropertyChanged != null)
                    {
                        this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("SearchFilterQuery"));
                        this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("IsExpanded"));
                        this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("Members"));
                        this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("HasMembers"));
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets whether or not this category is currently expanded, showing its members.
        /// </summary>
        public bool IsExpanded
        {
            get
            {
                return this.isExpanded;
            }

            set
            {
                if (this.isExpanded != value)
                {
                    this.isExpanded = value;
                    if (this.PropertyChanged != null)
                    {
                        this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("IsExpanded"));
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets an array containing the members of this category that pass the current search filter query.
        /// </summary>
        private FmidSecurityPrincipal[] members { get; set; }

        /// <summary>
        /// Gets a collection containing the members of this category that pass the current search filter query.
        /// </summary>
        public System.Collections.Generic.ICollection<FmidSecurityPrincipal> Members
        {
            get
            {
                // Members are fetched lazily and cached until the filter changes, so repeated
                // reads, such as HasMembers, do not query the model again.
                if (this.members == null)
                {
                    if (this.IsGroup)
                    {
                        FmidSecurityPrincipal[] results = this.SecurityAccessModel.GetFmidGroupsAndGuids(this.IsExternalIdp, this.SearchFilterQuery);
                        this.members = results;
                    }
                    else
                    {
                        this.members = this.SecurityAccessModel.GetFmidUsersAndGuids(this.IsExternalIdp, this.SearchFilterQuery);
                    }
                }

                return this.members;
            }
        }

        /// <summary>
        /// Gets whether or not the category has any members.
        /// </summary>
        public bool HasMembers
        {
            // Reading this triggers the lazy fetch when the cache is empty.
            get { return this.Members.Count > 0; }
        }

        /// <summary>
        /// Gets the security access model.
        /// </summary>
        private ISecurityAccessManagedModel SecurityAccessModel { get; set; }

        /// <summary>
        /// INotifyPropertyChanged implementation. Occurs when a property value changes.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}
