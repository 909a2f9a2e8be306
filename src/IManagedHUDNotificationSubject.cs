using System;

namespace WindowsUI
{
    /// <summary>
    /// Provides an interface to managed code to monitor window changes on a native
    /// window.  The native code will, when it subscribes a new delegate, pass the arbitrary
    /// value it calls a handler.  For HUD windows, the observed object is the native HUD
    /// window and the handler is a reference to the context instantiated when the window was
    /// first launched.  Here's the declaration of the obersever context:
    /// 
    /// typedef struct WndChgHlprContext
    /// {
    ///		WindowTypeTag		whatever;
    ///		WndChgHlprContext*	m_incarnation;	// this is a backpointer and should match,
    ///												//	AFTER being filled in in LaunchHUD()
    ///
    ///	} WndChgHlprContext, *WndChgHlprContextPtr;
    ///
    /// The managed code can call the observer at the address of the first field using
    /// yet another language: mixed-mode.  Boy, what fun!
    /// 
    /// The members are modeless, since to check for readiness for closing is a modeless action.
    /// In case there is a blocking execution of a modal dialog on the stack, we can't be
    /// sure that these methods will ever respond.
    /// </summary>
    public interface IManagedHUDNotificationSubject
    {
        /// <summary>
        /// Lifecycle notices to the native window observer, sent in order: WillClose, then
        /// DidClose.
        /// </summary>
        void WillClose();
        void DidClose();
        bool CanClose();
        /// <summary>
        /// The pointer is native and opaque to managed code.
        /// </summary>
        IntPtr GetHandler();
    }
}
