/*
 * A popover for the signed-in user: the model forwards sign-out, profile and notification requests
 * to a delegate, and the control turns button clicks into calls on that model. The notification
 * badge is hidden when the delegate reports zero notifications.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace WindowsUI
{
    public class UserIDPopoverModel : BasicPopoverManagedModel
    {
        private UserIDPopoverInterface mPopoverDelegate;

        /// <summary>
        /// Anchors the popover to ownerRect with its arrow pointing up.
        /// </summary>
        public UserIDPopoverModel(UserIDPopoverInterface popoverDelegate, Rect ownerRect)
            : base("", ownerRect, PopoverDirection.kPopoverArrowUp)
        {
            mPopoverDelegate = popoverDelegate;
        }
        public void SignOut()
        {
            mPopoverDelegate.SignOut();
        }

        public void OpenProfile()
        {
            mPopoverDelegate.OpenProfile();
        }

        public void OpenNotifications()
        {
            mPopoverDelegate.OpenNotifications();
        }

        public UInt64 NotificationCount()
        {
            return mPopoverDelegate.NotificationCount();
        }
    }

    /// <summary>
    /// Interaction logic for UserIDPopover.xaml
    /// </summary>
    public partial class UserIDPopover : UserControl
    {
        private UserIDPopoverModel mModel;

        public UserIDPopover(IPopoverManagedModel model)
        {
            // The model must be a UserIDPopoverModel, since the "as" cast yields null otherwise
            // and the count check below would throw.
            mModel = model as UserIDPopoverModel;
            // Must run before NotificationBadge is used, because it creates the named XAML
            // elements.
            InitializeComponent();
            if (mModel.NotificationCount() == 0)
            {
                NotificationBadge.Visibility = Visibility.Hidden;
            }
        }

        public void NotificationClick(object sender, RoutedEventArgs e)
        {
            mModel.OpenNotifications();
        }

        public void SignOutClick(object sender, RoutedEventArgs e)
        {
            mModel.SignOut();
        }

        public void EditProfileClick(object sender, RoutedEventArgs e)
        {
            mModel.OpenProfile();
        }
    }
}
