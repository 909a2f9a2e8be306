namespace WindowsUI.SecurityAccess
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Interop;

    /// <summary>
    /// A subclass of the popover model which handles the creation of an appropriate popover for FMiD.
    /// </summary>
    public class FmidSelectorModel : BasicPopoverManagedModel
    {
        /// <summary>
        /// The window interop helper.
        /// </summary>
        private readonly WindowInteropHelper WindowInteropHelper;

        /// <summary>
        /// Initializes a new instance of the FmidSelector class.
        /// </summary>
        /// <param name="model">The security access managed model.</param>
        /// <param name="targetControl">Control to target the popover at.</param>
        /// <param name="parentWindow">The parent window for the popover control.</param>
        public FmidSelectorModel(ISecurityAccessManagedModel model, FrameworkElement targetControl, Window parentWindow)
            : base("FmidSelectorControl", FMPopover.GetAbsolutePlacement(targetControl, true), PopoverDirection.kPopoverArrowUp)
        {
            // The base constructor has already used targetControl to compute placement before
            // these checks run.
            if (targetControl == null)
            {
                throw new ArgumentNullException("targetControl");
            }

            if (parentWindow == null)
            {
                throw new ArgumentNullException("parentWindow");
            }

            this.SecurityAccessModel = model ?? throw new ArgumentNullException("model");
            // The target must be bound to the entry being edited; the selection is written back to
            // that entry.
            this.AccessControlEntry = targetControl.DataContext as AccessControlEntry ?? throw new System.InvalidOperationException("Target of FmidSelector does not have an AccessControlEntry set as its DataContext.");

            // Figure out who is selected now.
            this.PreviousSelection = this.CreateFmidSecurityPrincipal();

            // Get the Window handle of the source of the event.
            this.WindowInteropHelper = new WindowInteropHelper(parentWindow);
        }

        /// <summary>
        /// Gets the security access model for which this selector is targeting data.
        /// </summary>
        public ISecurityAccessManagedModel SecurityAccessModel { get; private set; }

        /// <summary>
        /// Gets the AccessControlEntry which this security selector targeting data.
        /// </summary>
        public AccessControlEntry AccessControlEntry { get; private set; }

        /// <summary>
        /// Gets the FmidSecurityPrincipal representing the current selection in this model's AccessControlEntry.
        /// </summary>
        public FmidSecurityPrincipal PreviousSelection { get; private set; }

        /// <summary>
        /// Creates an FmidSelectorContent and presents it in a popover.
        /// </summary>
        public void ShowFmidPopover()
        {
            if (this.SecurityAccessModel != null)
            {
                // The handle is used to parent the popover to the window given at construction.
                FMPopover fmidSelectorPopover = new FMPopover(this, typeof(FmidSelectorControl), this.WindowInteropHelper.Handle);
                fmidSelectorPopover.Show();
            }
        }

        /// <summary>
        /// Sets the FmidSelectorModel's AccessControlEntry to use the Account Luid and IDP type for the provided FmidSecurityPrincipal.
        /// </summary>
        /// <param name="fmidUser">The user selected by the user.</param>
        /// <param name="contentControl">The control whose popover is dismissed.</param>
        public void SelectFmidUser(FmidSecurityPrincipal fmidUser, FmidSelectorControl contentControl)
        {
            this.AccessControlEntry.SetAccountNameAndGroup(fmidUser.Identifier, false);
            this.DismissPopover(contentControl);
        }

        /// <summary>
        /// Sets the FmidSelectorModel's AccessControlEntry to use the Account Luid and IDP type for the provided FmidGroup.
        /// </summary>
        /// <param name="fmidGroup">The group selected by the user.</param>
        /// <param name="contentControl">The control whose popover is dismissed.</param>
        public void SelectFmidGroup(FmidGroup fmidGroup, FmidSelectorControl contentControl)
        {
            this.AccessControlEntry.SetAccountNameAndGroup(fmidGroup.Identifier, true);
            this.DismissPopover(contentControl);
        }

        /// <summary>
        /// Creates an FmidSecurityPrincipal based on the current AccessControlEntry.
        /// </summary>
        /// <returns>The FmidSecurityPrincipal based on the current AccessControlEntry.</returns>
        private FmidSecurityPrincipal CreateFmidSecurityPrincipal()
        {
            // Determine whether the current ACE is an FmidGroup or an FmidUser.
            string guid = this.SecurityAccessModel.GetFMIDAccountGuid(this.AccessControlEntry.Key);
            int authenticationType = this.SecurityAccessModel.GetFmidAuthenticationType(guid);
            bool isExternal = false;
            switch (authenticationType)
            {
                // Type 1 is treated as internal and type 2 as external; any other value yields
                // null.
                case 1:
                    isExternal = false;
                    break;
                case 2:
                    isExternal = true;
                    break;
                default:
                    return null;
            }

            if (this.AccessControlEntry.IsGroup)
            {
                return new FmidGroup(guid, this.AccessControlEntry.Name, isExternal, this.SecurityAccessModel);
            }
            else
            {
                return new FmidSecurityPrincipal(guid, this.AccessControlEntry.Name, isExternal, this.SecurityAccessModel);
            }
        }
    }
}
