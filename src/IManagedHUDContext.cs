using System;

namespace WindowsUI
{
    /// <summary>
    /// This interface is the base for all managed HUD dialog contexts.  Currently we 
    /// support operation on Windows 7 or later, where this means that the
    /// every modeless dialog that uses the services of MLocHlpHlpr has a
    /// managed HUD context, which conforms to this interface.
    /// </summary>
    public interface IManagedHUDContext : IManagedNativeResources
    {
        /// <summary>
        /// Close the HUD; the HUD says it closed and that makes the context call CanClose, but we don't shut down A HUD that refuses to close
        /// CommonWindowsHUDContext implements the native "Close" method in the managed world.
        /// </summary>
        void Close();

        /// <summary>
        /// The context must ask the otherobserver(s) if the window can close; the method name was inherited from the MLocHlpHlpr.mm object library.
        /// This seems not to be used.
        /// </summary>
        /// <returns>True if no one was observing.  OK to close and we just went through window closing.</returns>
        bool CanClose();

        /// <summary>
        /// Call this method when the window lifetime observers all request window closing, but the YesNoCancelBox in AppContext returns cancel.
        /// When you re-enter YesNoCancelBox (mix-n-match with two subsequent calls) you don't want YesNoCancelBox to be part of a loop.
        /// Therefore, set the flag that says that we don't want to do that before you re-enter YesNoCancelBox.
        /// </summary>
        void PreventCloseWindow();

        /// <summary>
        /// Call this method when you are ready for the window to close.  We use this method to show
        /// a YesNoCancelBox, and then decide what to do about closing the window.  If the user hits okay
        /// in a YesNoCancelBox, we set the m_avoidYesNoCancelAskingOverAndOver flag in AppContext and
        /// after that this method has no effect.
        /// </summary>
        void AllowCloseWindow();

        /// <summary>
        /// Returns true if the document window for the HUD
        /// is active.  Return false if the document window isn't active or there isn't any window at all.
        /// </summary>
        bool IsDocWindowActive();
    }
}
