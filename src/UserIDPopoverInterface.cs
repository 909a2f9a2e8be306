/*
 * Declares three parameterless commands and a UInt64 notification count.
 */
using System;

namespace WindowsUI
{
    public interface UserIDPopoverInterface
    {
    void SignOut();
    void OpenProfile();
    void OpenNotifications();
    UInt64 NotificationCount();
    }
}
