/*
 * Bits 0 to 3 mark arrow directions, giving combinations Vertical 3, Horizontal 12 and Any 15. The
 * start, central and end points are 256, 512 and 1024, above those bits, so a point ORs with a
 * direction; for example, Up with the central point is 513.
 */
namespace WindowsUI
{
    // popover constants
    public static class PopoverConstants
    {
    public const int kPopoverArrowNone = 0;
    public const int kPopoverArrowUp = (1<<0);
    public const int kPopoverArrowDown = (1<<1);
    public const int kPopoverArrowLeft = (1<<2);
    public const int kPopoverArrowRight = (1<<3);

    public const int kPopoverArrowVertical = (kPopoverArrowUp | kPopoverArrowDown);
    public const int kPopoverArrowHorizontal = (kPopoverArrowLeft | kPopoverArrowRight);
    public const int kPopoverArrowAny = (kPopoverArrowVertical | kPopoverArrowHorizontal);

    public const int kPopoverArrowStartPoint = (1 << 8);
    public const int kPopoverArrowCentralPoint = (2 << 8);
    public const int kPopoverArrowEndPoint = (4 << 8);
        
    }
}
