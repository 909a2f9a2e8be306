namespace WindowsUI
{
    /// <summary>
    /// Where a button's glyph is drawn relative to its label.
    /// </summary>
    public enum GlyphPosition : int
    {
        /// <summary>
        /// Zero is the unset value; the other members are backed by explicit ints so they stay
        /// stable across the native boundary, and renumbering them would change what the native
        /// side reads.
        /// </summary>
        kUnknown = 0,
        kNoGlyph = 1,
        kGlyphOnly = 2,
        kGlyphOnTop = 3,
        kGlyphOnBottom = 4,
        kGlyphOnLeft = 5,
        kGlyphOnRight = 6,
    }
}
