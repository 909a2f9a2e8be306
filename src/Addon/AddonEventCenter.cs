/*
 * Keeps a list of add-on panes and passes named refresh requests on to them. Panes join through
 * RegisterObserver and leave through UnregisterObserver, and NotifyChanged walks the list in
 * registration order, calling the matching refresh method on each pane that isn't null.
 */
using System;
using System.Collections.Generic;

namespace WindowsUI.Addon
{
    class AddonEventCenter
    {
        private List<AddonPane> registeredAddonPanes;

        public AddonEventCenter()
        {
            registeredAddonPanes = new List<AddonPane>();
        }

        ~AddonEventCenter()
        {
            registeredAddonPanes.Clear();
        }

        public void RegisterObserver(AddonPane pane)
        {
            registeredAddonPanes.Add(pane);
        }

        public void UnregisterObserver(AddonPane pane)
        {
            registeredAddonPanes.Remove(pane);
        }

        /// <summary>
        /// Only RefreshUI and RefreshTileViewOnly trigger a call, and any other name is ignored. A
        /// pane must not register or unregister from inside its refresh, because changing a List
        /// during foreach throws.
        /// </summary>
        public void NotifyChanged(String name)
        {
            foreach (var pane in registeredAddonPanes)
            {
                if (pane != null)
                {
                    if (name == "RefreshUI")
                    {
                        pane.RefreshUIForAddonChanged();
                    }
                    else if (name == "RefreshTileViewOnly")
                    {
                        pane.RefreshUIForAddonChangedTileViewOnly();
                    }
                }
            }
        }
    }
}
