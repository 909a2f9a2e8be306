namespace WindowsUI
{
    /// <summary>
    /// The arrow state of a popover, kept as a window resource: the popover sets ArrowDirection
    /// (PopoverDirection bits) when it places itself and reads it back on a size change, and
    /// ArrowHeadOffset (the distance of the arrow head along its edge).
    /// </summary>
    public class PopoverArrowConverter
    {
        public int ArrowDirection { get; set; }

        public double ArrowHeadOffset { get; set; }
    }
}
