namespace WindowsUI
{
    /// <summary>
    /// How a popover is being closed, passed to IPopoverManagedModel.WillClosePopover. Enter is 1,
    /// the confirming close that the models apply their settings on.
    /// </summary>
    public enum PopoverCloseCode
    {
        kCloseUseEnter = 1,
        kCloseUseEsc,
        kCloseUseMouse
    }
}
