using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace WindowsUI
{
    /// <summary>
    /// Gives a loaded window the native dialog frame: no icon in its title bar. noResizing also
    /// takes away the minimize and maximize buttons; minMenuUI leaves only Move and Close in the
    /// system menu.
    /// </summary>
    public static class WindowHelper
    {
        public static void InitWindow(Window window)
        {
            InitWindow(window, false, false);
        }

        public static void InitWindow(Window window, bool noResizing, bool minMenuUI)
        {
            IntPtr hwnd = new WindowInteropHelper(window).Handle;
            // The handle is zero until the native window exists; then the window is left as it is.
            if (hwnd == IntPtr.Zero)
                return;
            // The dialog frame, together with clearing both icons below, leaves the title bar
            // without an icon.
            SetWindowLong(hwnd, GWL_EXSTYLE, GetWindowLong(hwnd, GWL_EXSTYLE) | WS_EX_DLGMODALFRAME);
            SendMessage(hwnd, WM_SETICON, ICON_SMALL, IntPtr.Zero);
            SendMessage(hwnd, WM_SETICON, ICON_BIG, IntPtr.Zero);
            if (noResizing)
                SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~(WS_MINIMIZEBOX | WS_MAXIMIZEBOX));
            if (minMenuUI)
            {
                IntPtr menu = GetSystemMenu(hwnd, false);
                // Deleting by command rather than position, so removing one item does not shift
                // the others.
                foreach (int command in new[] { SC_SIZE, SC_MINIMIZE, SC_MAXIMIZE, SC_RESTORE })
                    DeleteMenu(menu, command, MF_BYCOMMAND);
            }
            // Frame style changes show only after SWP_FRAMECHANGED; the other flags keep position,
            // size and z-order as they were.
            SetWindowPos(hwnd, IntPtr.Zero, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE | SWP_NOZORDER | SWP_FRAMECHANGED);
        }

        internal const int GWL_STYLE = -16;
        private const int GWL_EXSTYLE = -20;
        private const int WS_EX_DLGMODALFRAME = 0x0001;
        internal const int WS_MAXIMIZEBOX = 0x10000;
        internal const int WS_MINIMIZEBOX = 0x20000;
        private const int WM_SETICON = 0x0080;
        private const int ICON_SMALL = 0;
        private const int ICON_BIG = 1;
        private const int SC_SIZE = 0xF000;
        private const int SC_MINIMIZE = 0xF020;
        private const int SC_MAXIMIZE = 0xF030;
        private const int SC_RESTORE = 0xF120;
        private const int MF_BYCOMMAND = 0;
        private const uint SWP_NOSIZE = 0x0001;
        private const uint SWP_NOMOVE = 0x0002;
        private const uint SWP_NOZORDER = 0x0004;
        private const uint SWP_FRAMECHANGED = 0x0020;

        [DllImport("user32.dll")]
        internal static extern int GetWindowLong(IntPtr hwnd, int index);

        [DllImport("user32.dll")]
        internal static extern int SetWindowLong(IntPtr hwnd, int index, int newStyle);

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hwnd, int msg, int wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern IntPtr GetSystemMenu(IntPtr hwnd, bool revert);

        [DllImport("user32.dll")]
        private static extern bool DeleteMenu(IntPtr menu, int position, int flags);

        [DllImport("user32.dll")]
        private static extern bool SetWindowPos(IntPtr hwnd, IntPtr hwndInsertAfter, int x, int y, int width, int height, uint flags);
    }
}
