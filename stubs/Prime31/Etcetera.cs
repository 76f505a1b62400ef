// Stand-in for Prime31's Etcetera plug-in (EtceteraAndroid, EtceteraAndroidManager, AndroidNotificationConfiguration): local notifications kept and logged, review page logged.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
    public class AndroidNotificationConfiguration
    {
        public long secondsFromNow;
        public string title, subtitle, tickerText, extraData, groupKey;
        internal float dueAt; // Time.realtimeSinceStartup when it would show

        public AndroidNotificationConfiguration(long secondsFromNow, string title, string subtitle, string tickerText)
        {
            this.secondsFromNow = secondsFromNow;
            this.title = title;
            this.subtitle = subtitle;
            this.tickerText = tickerText;
        }
    }

    public static class EtceteraAndroid
    {
        static readonly List<AndroidNotificationConfiguration> scheduled = new List<AndroidNotificationConfiguration>();

        // The notifications scheduled and not yet shown, in order.
        public static IReadOnlyList<AndroidNotificationConfiguration> ScheduledNotifications => scheduled;

        public static void scheduleNotification(AndroidNotificationConfiguration notification)
        {
            notification.dueAt = Time.realtimeSinceStartup + notification.secondsFromNow;
            scheduled.Add(notification);
            Debug.Log($"Etcetera: notification scheduled in {notification.secondsFromNow} s: \"{notification.title}\" / \"{notification.subtitle}\" ({notification.extraData})");
        }

        // Notifications whose time has come count as opened by the player: each raises notificationReceivedEvent with its extraData.
        public static void checkForNotifications()
        {
            foreach (var due in scheduled.FindAll(n => n.dueAt <= Time.realtimeSinceStartup))
            {
                scheduled.Remove(due);
                Debug.Log("Etcetera: notification received: " + due.extraData);
                EtceteraAndroidManager.NotificationReceived(due.extraData);
            }
        }

        public static void openReviewPageInPlayStore(bool openInBrowser)
        {
            Debug.Log("Etcetera: review page opened in the Play Store");
        }
    }

    public static class EtceteraAndroidManager
    {
        public static event Action<string> notificationReceivedEvent;

        internal static void NotificationReceived(string extraData) => notificationReceivedEvent?.Invoke(extraData);
    }
}
