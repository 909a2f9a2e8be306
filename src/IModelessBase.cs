using System;

namespace WindowsUI
{
    /// <summary>
    /// Provides base for interfaces in C# for all execute-modeless models.
    /// 
    /// Interfaces derived from models where the dialog lives at app scope, rather
    /// than document scope, also handle the behavior for being sheets-or-not-sheets.
    /// The sheet-or-not-sheet behavior makes it possible to coerce behavior in the
    /// presence of Force Sheet Behavior.
    /// </summary>
    public interface IModelessBase
    {
        /// <summary>
        /// hwndToFocus is optional; zero means no focus target is given.
        /// </summary>
        void ClosingWindow(IntPtr hwnd, IntPtr hwndToFocus = default(IntPtr));
        /// <summary>
        /// Called when the window becomes active.
        /// </summary>
        void WindowActivated();
    }
}
