// Stand-in for the Pushwoosh push-notification plug-in: registration answers with a device token; a push the device delivers (the host's `push`) reaches OnPushNotificationsReceived.
using System;
using UnityEngine;

public class Pushwoosh : SingletonBase<Pushwoosh>
{
    public const string Token = "local-push-token";

    public event Action<string> OnRegisteredForPushNotifications;
    public event Action<string> OnFailedToRegisteredForPushNotifications;
    public event Action<string> OnPushNotificationsReceived;

    void Start()
    {
        Debug.Log("Pushwoosh: registered for push notifications");
        OnRegisteredForPushNotifications?.Invoke(Token);
    }

    // The native side sends each arriving push's payload here by name, as UnitySendMessage does.
    void onPushNotificationsReceived(string payload)
    {
        Debug.Log("Pushwoosh: push received: " + payload);
        OnPushNotificationsReceived?.Invoke(payload);
    }
}
