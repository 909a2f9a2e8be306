namespace WindowsUI
{
    /// <summary>
    /// the WPF controls that represent colors will all be nested in Border controls.  they need a tag to store data that
    /// tracks what the underlying color is.  this class is that tag, used to track the version of the
    /// color represented in the border.
    /// </summary>
    public class ColorElementTag
    {
        /// <summary>
        /// The explicit values 0, 1 and 2 keep each type's number fixed, even if the members are
        /// reordered.
        /// </summary>
        public enum ColorType
        {
            ColorTypeSwatch = 0,
            ColorTypeTheme = 1,
            ColorTypeStandard = 2
        };
        
        /// <summary>
        /// Row and column are zero-based palette positions. Custom and recent colors pass zero for
        /// both, so a zero position alone can't show which kind of color it is.
        /// </summary>
        public ColorElementTag(int row, int col, ColorType type, int colorARGB)
        {   
            mRow = row;
            mCol = col;
            mColorType = type;
            mARGB = colorARGB;
        }

        public ColorType GetElmtType()
        {
            return mColorType;
        }

        /// <summary>
        /// This returns the stored value as is, alpha included, even though the backend ignores
        /// alpha.
        /// </summary>
        public int GetColorAsARGB()
        {
            return mARGB;
        }

        public int GetRow()
        {
            return mRow;
        }

        public int GetCol()
        {
            return mCol;
        }

        private int mRow;   // for palette color selection, this is the 0 based row within the palette in which the color is selected.  for 
                            // custom or recent colors, this is set to zero.  this is used to compute which color was selected within a given
                            // user enumerator.  
        private int mCol;   // for palette color selection, this is the 0 based col  with the palette in which the color is selected.  for 
                            // custom or recent colors, this is set to zero.  this is used to compute which color was selected within a given
                            // user enumerator.  
        ColorType mColorType;   // the type of the element (swatch info, or background/text info)
        /// <summary>
        /// The value is packed into a signed int, so a color with alpha 0x80 or above reads as
        /// negative.
        /// </summary>
        private int mARGB;  // the ARGB value the element represents.  note that argb has alpha channel info, but as a practical matter, the backend code does not use alpha
    }

}
