using System;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace WindowsUI.Scripting
{
    public class Images
    {
        private static Image mTriangleImage;

        /// <summary>
        /// The name is ignored; every call returns a new 16 by 16 triangle image sharing a cached source.
        /// </summary>
        public static System.Windows.Controls.Image GetImage(string name)
        {
            // The image is built lazily on the first call and its source shared afterwards; a WPF element
            // can have only one visual parent at a time, so each call returns a new element.
            if (mTriangleImage == null)
            {
                mTriangleImage = new Image();
                mTriangleImage.Width = 16;
                mTriangleImage.Height = 16;
                mTriangleImage.Source = new BitmapImage(
                    new Uri("/WindowsUI;component/Scripting/Icons/TriangleRightWin.png", UriKind.Relative));
            }
            return new Image { Width = mTriangleImage.Width, Height = mTriangleImage.Height, Source = mTriangleImage.Source };
        }
    }
}
