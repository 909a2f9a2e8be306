namespace WindowsUI.SecurityAccess
{
    using System.Linq;

    /// <summary>
    /// Represents a group defined in the FMiD server. FmidGroup is similar to FmidSecurityPrincipal but contains a
    /// description and a boolean representing whether or not it can be expanded.
    /// </summary>
    public class FmidGroup : FmidSecurityPrincipal, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Whether or not the group is currently expanded.
        /// </summary>
        private bool isExpanded;

        /// <summary>
        /// Initializes a new instance of the FmidGroup class.
        /// </summary>
        /// <param name="groupID">A guid which identifies the group in FMiD.</param>
        /// <param name="groupName">The name of the group.</param>
        /// <param name="isExternal">Whether or not this group is external (comes from an external authentication server).</param>
        /// <param name="securityAccessModel">The security access managed model.</param>
        public FmidGroup(string groupID, string groupName, bool isExternal, ISecurityAccessManagedModel securityAccessModel)
            : base(groupID, groupName, isExternal, securityAccessModel)
        {}

        /// <summary>
        /// Gets the description for this group as provided by FMiD.
        /// </summary>
        public string GroupDescription
        {
            get
            {
                // Without an identifier there is nothing to look up, so the model is never
                // queried.
                if (string.IsNullOrWhiteSpace(this.Identifier))
                {
                    return null;
                }

                return this.Model?.GetFmidDescriptionForGroup(this.Identifier);
            }
        }

        /// <summary>
        /// Gets whether or not this group can be expanded. MiraLor groups can be expanded; external FMiD
        /// groups cannot be expanded.
        /// </summary>
        public bool CanExpand
        {
            // Only groups that are not from an external identity provider can be expanded.
            get { return !this.IsExternalIdp; }
        }

        /// <summary>
        /// Gets or sets whether or not this group is currently expanded, showing the users included in it.
        /// </summary>
        public bool IsExpanded
        {
            get
            {
                return this.isExpanded;
            }

            set
            {
                // Notifies only on an actual change, so toggling from the expander button redraws
                // the description exactly once.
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
        /// INotifyPropertyChanged implementation. Occurs when a property value changes.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}
