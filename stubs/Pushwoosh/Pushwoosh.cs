// Stand-in for the Pushwoosh push-notification plug-in: registration answers with a device token.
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
}
