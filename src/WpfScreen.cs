using System.Collections.Generic;
using System.Windows;
using System.Windows.Interop;

namespace WindowsUI
{
    /// <summary>
    /// A display, in device pixels, over System.Windows.Forms.Screen.
    /// </summary>
    public class WpfScreen
    {
        private readonly System.Windows.Forms.Screen mScreen;

        private WpfScreen(System.Windows.Forms.Screen screen)
        {
            mScreen = screen;
        }

        public static IEnumerable<WpfScreen> AllScreens()
        {
            foreach (System.Windows.Forms.Screen screen in System.Windows.Forms.Screen.AllScreens)
                yield return new WpfScreen(screen);
        }

        /// <summary>
        /// The display that holds the largest part of the window.
        /// </summary>
        public static WpfScreen GetScreenFrom(Window window)
        {
            return new WpfScreen(System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(window).Handle));
        }

        /// <summary>
        /// The display that holds the point, given in device pixels.
        /// </summary>
        public static WpfScreen GetScreenFrom(Point point)
        {
            return new WpfScreen(System.Windows.Forms.Screen.FromPoint(new System.Drawing.Point((int)point.X, (int)point.Y)));
        }

        public Rect DeviceBounds
        {
            get { return ToRect(mScreen.Bounds); }
        }

        public Rect WorkingArea
        {
            get { return ToRect(mScreen.WorkingArea); }
        }

        public bool IsPrimary
        {
            get { return mScreen.Primary; }
        }

        public string DeviceName
        {
            get { return mScreen.DeviceName; }
        }

        private static Rect ToRect(System.Drawing.Rectangle rc)
        {
            return new Rect(rc.X, rc.Y, rc.Width, rc.Height);
        }
    }
}
