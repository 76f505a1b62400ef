// Stand-in for Prime31's Etcetera plug-in (EtceteraAndroid, EtceteraAndroidManager, AndroidNotificationConfiguration): local notifications kept by the device (Notifications.json in the data folder) with their due time on the wall clock, and logged; review page logged.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace Prime31
{
    public class AndroidNotificationConfiguration
    {
        public long secondsFromNow;
        public string title, subtitle, tickerText, extraData, groupKey;
        [JsonProperty] internal DateTime dueAt; // wall-clock time (UTC) when it shows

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
        static string FilePath => Path.Combine(Player.PersistentDataPath, "Notifications.json");

        // The notifications scheduled and not yet shown, in order; they outlive the run, as on a device.
        public static IReadOnlyList<AndroidNotificationConfiguration> ScheduledNotifications => Load();

        static List<AndroidNotificationConfiguration> Load() =>
            File.Exists(FilePath) ? JsonConvert.DeserializeObject<List<AndroidNotificationConfiguration>>(File.ReadAllText(FilePath)) : new List<AndroidNotificationConfiguration>();

        static void Save(List<AndroidNotificationConfiguration> scheduled)
        {
            Directory.CreateDirectory(Player.PersistentDataPath);
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(scheduled, Formatting.Indented));
        }

        public static void scheduleNotification(AndroidNotificationConfiguration notification)
        {
            notification.dueAt = DateTime.UtcNow.AddSeconds(notification.secondsFromNow);
            var scheduled = Load();
            scheduled.Add(notification);
            Save(scheduled);
            Debug.Log($"Etcetera: notification scheduled in {notification.secondsFromNow} s: \"{notification.title}\" / \"{notification.subtitle}\" ({notification.extraData})");
        }

        // Notifications whose time has come count as opened by the player: each raises notificationReceivedEvent with its extraData.
        public static void checkForNotifications()
        {
            var scheduled = Load();
            var due = scheduled.FindAll(n => n.dueAt <= DateTime.UtcNow);
            scheduled.RemoveAll(due.Contains);
            Save(scheduled);
            foreach (var notification in due)
            {
                Debug.Log("Etcetera: notification received: " + notification.extraData);
                EtceteraAndroidManager.NotificationReceived(notification.extraData);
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
