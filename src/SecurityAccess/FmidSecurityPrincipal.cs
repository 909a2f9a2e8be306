namespace WindowsUI.SecurityAccess
{
    using System;

    /// <summary>
    /// Represents a user or a group stored in the FMiD server.
    /// </summary>
    public class FmidSecurityPrincipal
    {
        /// <summary>
        /// Initializes a new instance of the FmidSecurityPrincipal class.
        /// </summary>
        /// <param name="guid">A guid which uniquely identifies the user or group in the FMiD server.</param>
        /// <param name="name">The display name of the user or group in the FMiD server.</param>
        /// <param name="isExternal">Whether this principal is managed by an external identity provider or by MiraLor.</param>
        /// <param name="securityAccessModel">The security access managed model.</param>
        public FmidSecurityPrincipal(string guid, string name, bool isExternal, ISecurityAccessManagedModel securityAccessModel)
        {
            // The model is checked first, so a null model is reported even when the other
            // arguments are also invalid.
            this.Model = securityAccessModel ?? throw new ArgumentNullException("securityAccessModel", "The model cannot be null.");

            if (string.IsNullOrWhiteSpace(guid))
            {
                throw new ArgumentNullException("idAndNamePair", "Cannot create an FMID security principal with an identifier that only contains whitespace.");
            }

            // Unlike the identifier, a name made only of whitespace passes this check; only null
            // or empty is rejected.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name", "Cannot create an FMID security principal with a name that only contains whitespace.");
            }

            this.Identifier = guid;
            this.Name = name;
            this.IsExternalIdp = isExternal;
        }

        /// <summary>
        /// Gets the display name of the user or group in the FMiD server.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the guid which uniquely identifies the user or group in the FMiD server.
        /// </summary>
        public string Identifier { get; private set; }

        /// <summary>
        /// Gets whether this principal is managed by an external identity provider or the MiraLor Account and Privilege Database.
        /// </summary>
        public bool IsExternalIdp { get; private set; }

        /// <summary>
        /// Gets the security access managed model.
        /// </summary>
        protected ISecurityAccessManagedModel Model { get; set; }

        /// <summary>
        /// Indicates whether this instance of FmidSecurityPrincipal and a specified object are equal.
        /// </summary>
        /// <param name="obj">object to compare with this instance.</param>
        /// <returns>true if obj is an instance of FmidSecurityPrincipal and equals the value of this instance;
        /// otherwise, false.</returns>
        public override bool Equals(object obj)
        {
            // Equality is by identifier alone, so a user and a group with the same identifier
            // compare equal, whatever their name or provider type. The tree's ContainerFromItem
            // lookups depend on this.
            if (obj is FmidSecurityPrincipal other)
            {
                return this.Identifier == other.Identifier;
            }

            return false;
        }

        /// <summary>
        /// Returns the hash code for this instance.
        /// </summary>
        /// <returns>A 32-bit signed integer hash code.</returns>
        public override int GetHashCode()
        {
            // Identifier is never null after construction, so this cannot throw on a constructed
            // instance.
            return this.Identifier.GetHashCode();
        }
    }
}
