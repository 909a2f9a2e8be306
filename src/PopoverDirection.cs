/*
 * A Flags enum whose members repeat the PopoverConstants arrow direction values, 0 and 1 through
 * 8, so they combine with |.
 */
using System;

namespace WindowsUI
{
    // popover constants
    [Flags]
    public enum PopoverDirection
    {
        kPopoverArrowNone = 0,
        kPopoverArrowUp = (1<<0),
        kPopoverArrowDown = (1<<1),
        kPopoverArrowLeft = (1<<2),
        kPopoverArrowRight = (1<<3)        
    }
}
