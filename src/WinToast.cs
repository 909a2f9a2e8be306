/*
 * Shows, schedules or clears Windows toast notifications described by a model and reports clicks
 * back to it. The constructor does all the work. If notifications are off, it reports
 * "NotificationNotAllowed" and stops; otherwise it builds a toast with a title, a body and up to
 * three buttons. With the action "Queue", it removes any earlier toast of the same name, shows or
 * schedules the new one tagged with that name, and registers a per-name activation handler that
 * reports the chosen button, or "NotificationSelected", to the model. Any other action only
 * removes toasts of that name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Toolkit.Uwp.Notifications;

namespace WindowsUI
{
    public class WinToast
    {
        private IWinToastWPFModelWrapper mWinToastModel;
        /// <summary>
        /// Group shared by every toast from this class; together with the tag set to the
        /// notification name it picks out one toast.
        /// </summary>
        private const string groupName = "fmp";
        /// <summary>
        /// Static, so it outlives each instance; it maps each notification name to its subscribed
        /// activation handler so that queuing the name again can unsubscribe the earlier one.
        /// </summary>
        private static readonly Dictionary<string, OnActivated> mActivationHandlers = new Dictionary<string, OnActivated>();
        public WinToast(IWinToastWPFModelWrapper model)
        {
            mWinToastModel = model;
            string conversationId;
            var delaySeconds = model.GetNotificationInfoDelay();
            var clickable = model.GetNotificationInfoAction();
            var name = model.GetNotificationInfoName();
            var title =  model.GetNotificationInfoTitle();
            var content =  model.GetNotificationInfoBody();
            var hasButton1 = model.HasNotificationInfoButtonLabel(0);
            var button1label = "";
            var button2label = "";
            var button3label = "";
            // Checked before any content is built; when disabled, the model gets the name with
            // "NotificationNotAllowed" and nothing is shown, scheduled or removed.
            if (VerifyDisable())
            {
                model.ActivateHandle(name, "NotificationNotAllowed");
                return;
            }

            // The conversationId argument carries the name so an activation can be matched back to
            // this notification.
            var toastContent = new ToastContentBuilder()
          .AddArgument("conversationId", name)
          .AddText(title)
          .AddText(content);

            // Slots 0 to 2 each add a button when the model has a label for that slot; a button
            // sends its label as its "action" argument, so two buttons with the same label report
            // the same action.
            if (hasButton1)
            {
                button1label = model.GetNotificationInfoButtonLabel(0);
                model.GetNotificationInfoButtonFgnd(0);
                var button1 = new Microsoft.Toolkit.Uwp.Notifications.ToastButton()
                                .SetContent(button1label)
                                .AddArgument("action", button1label);

                toastContent.AddButton(button1);
            }

            if (model.HasNotificationInfoButtonLabel(1))
            {
                button2label = model.GetNotificationInfoButtonLabel(1);
                model.GetNotificationInfoButtonFgnd(1);
                var button2 = new Microsoft.Toolkit.Uwp.Notifications.ToastButton()
                                .SetContent(button2label)
                                .AddArgument("action", button2label);
                toastContent.AddButton(button2);
            }

            if (model.HasNotificationInfoButtonLabel(2))
            {
                button3label = model.GetNotificationInfoButtonLabel(2);
                model.GetNotificationInfoButtonFgnd(2);
                var button3 = new Microsoft.Toolkit.Uwp.Notifications.ToastButton()
                                .SetContent(button3label)
                                .AddArgument("action", button3label);
                toastContent.AddButton(button3);
            }

            if (clickable == "Queue")
            {
                ClearPendingAndDeliveredNotification(name);
                // A delay of 0 shows the toast at once; any other value schedules it that many
                // seconds from now, e.g. 30 gives DateTime.Now plus 30 seconds.
                if (delaySeconds == 0)
                {
                    toastContent.Show(toast =>
                    {
                        toast.Tag = name;
                        toast.Group = groupName;
                    });
                }
                else
                {
                    toastContent.Schedule(DateTime.Now.AddSeconds(delaySeconds), toast =>
                    {
                        toast.Tag = name;
                        toast.Group = groupName; 
                    });
                }
                // Captured by the handler; each matching activation overwrites it with the
                // button's label or the default.
                var action = "NotificationSelected";
                // Each handler answers only for its own notification, and queuing the same name
                // again replaces the earlier handler, so one click is reported once.
                OnActivated handler = toastArgs =>
                {
                    ToastArguments args = ToastArguments.Parse(toastArgs.Argument);

                    // Activations without this notification's "conversationId" are ignored.
                    if (args.Contains("conversationId") && args["conversationId"] == name)
                    {
                        conversationId = args["conversationId"];

                        if (args.Contains("action"))
                        {
                            action = args["action"];
                        }
                        else
                        {
                            action = "NotificationSelected";
                        }

                        // The model is told first, then any copy still in the history or the
                        // schedule is removed.
                        model.ActivateHandle(conversationId, action);
                        ClearPendingAndDeliveredNotification(conversationId);
                    }
                };
                OnActivated earlier;
                // The stored delegate is the same instance that was subscribed, so -= removes
                // exactly that subscription.
                if (mActivationHandlers.TryGetValue(name, out earlier))
                {
                    ToastNotificationManagerCompat.OnActivated -= earlier;
                }
                mActivationHandlers[name] = handler;
                ToastNotificationManagerCompat.OnActivated += handler;
            }
            else
            {
                // Only withdraws an earlier toast of this name; any handler already registered for
                // the name stays subscribed.
                ClearPendingAndDeliveredNotification(name);
            }
        }

        /// <summary>
        /// True for each of the four Disabled settings; Enabled or any other value gives false.
        /// </summary>
        public bool VerifyDisable()
        {
            bool disable = false;
            // Reads the current system setting for this app on each call.
            var notify = ToastNotificationManagerCompat.CreateToastNotifier().Setting;
            switch (notify)
            {
                case Windows.UI.Notifications.NotificationSetting.Enabled:
                    break;
                case Windows.UI.Notifications.NotificationSetting.DisabledForApplication:
                    disable = true;
                    break;
                case Windows.UI.Notifications.NotificationSetting.DisabledForUser:
                    disable = true;
                    break;
                case Windows.UI.Notifications.NotificationSetting.DisabledByGroupPolicy:
                    disable = true;
                    break;
                case Windows.UI.Notifications.NotificationSetting.DisabledByManifest:
                    disable = true;
                    break;
                default:
                    break;
            }
            return disable;
        }

        /// <summary>
        /// Removes every delivered toast of the app from the history and every scheduled toast,
        /// whatever their name or group.
        /// </summary>
        public void ClearNotificaition()
        {
            ToastNotificationManagerCompat.History.Clear();
            var notifier = ToastNotificationManagerCompat.CreateToastNotifier();
            foreach (var scheduledToast in notifier.GetScheduledToastNotifications())
            {
                notifier.RemoveFromSchedule(scheduledToast);
            }

        }

        /// <summary>
        /// Removes the toast with this tag and the class group from both the delivered history and
        /// the schedule; if several scheduled toasts match, only the first one found is removed.
        /// </summary>
        public void ClearPendingAndDeliveredNotification(string name)
        {
            var notification = ToastNotificationManagerCompat.History.GetHistory().FirstOrDefault(i => i.Tag == name && i.Group == groupName);
            // Remove is called only when a matching delivered toast exists.
            if (notification != null)
            {
                ToastNotificationManagerCompat.History.Remove(name, groupName);
            }

            var notifier = ToastNotificationManagerCompat.CreateToastNotifier();
            var scheduledToast = notifier.GetScheduledToastNotifications().FirstOrDefault(i => i.Tag == name && i.Group == groupName);
            if (scheduledToast != null)
            {
                notifier.RemoveFromSchedule(scheduledToast);
            }
        }


    }
    
}
