namespace WindowsUI
{
    /// <summary>
    /// The owner of a server picker popover; it is told when the popover has closed.
    /// </summary>
    public interface ServerPickerPopoverInterface
    {
        void ResetPopover();
    }
}
