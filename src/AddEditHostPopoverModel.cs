/*
 * Backs the add/edit host popover. It holds a title and a host record, and it passes default
 * values, OK and Cancel through to the delegate it was built with.
 */
using System.Windows;
using System.Windows.Controls;

namespace WindowsUI
{
    public class AddEditHostPopoverModel : BasicPopoverManagedModel
    {
        AddEditHostPopoverInterface mPopoverDelegate;
        string mPopoverTitle;
        public HostRepresentation mHostRep;

        /// <summary>
        /// The base gets an empty string, so the title shown by the popover comes from DialogTitle.
        /// </summary>
        public AddEditHostPopoverModel(AddEditHostPopoverInterface popoverDelegate, Rect ownerRect, PopoverDirection direction, string popoverTitle, ref HostRepresentation hostRep) : base ("", ownerRect, direction)
        {
            mPopoverDelegate = popoverDelegate;
            mPopoverTitle = popoverTitle;
            mHostRep = hostRep;
        }

        public void OnOk(string hostName, string hostAddress)
        {
            mPopoverDelegate.OnOK(hostName, hostAddress);
        }

        public void OnCancel()
        {
            mPopoverDelegate.OnCancel();
        }

        /// <summary>
        /// Closing the popover resets it on the delegate, so the delegate passed in must be a
        /// ServerPickerUI for this cast to work.
        /// </summary>
        public override void OnPopoverClosed()
        {
            (mPopoverDelegate as ServerPickerUI).ResetPopover();
        }

        public string DefaultHostAddress()
        {
            return mPopoverDelegate.DefaultHostAddress();
        }

        public string DefaultHostName()
        {
            return mPopoverDelegate.DefaultHostName();
        }

        public string DialogTitle()
        {
            return mPopoverTitle;
        }
    }
}
