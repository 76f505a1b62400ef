// Stand-in for Prime31's Twitter plug-in (TwitterAndroid, TwitterManager): the login dialog signs in a local user; posts are logged and answered with success.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
    public static class TwitterAndroid
    {
        public const string LocalUserName = "local_player";
        static bool loggedIn;

        public static void init(string consumerKey, string consumerSecret, string callbackUrlScheme) => Debug.Log("Twitter: initialised");

        public static bool isLoggedIn() => loggedIn;

        public static void showLoginDialog(bool useExternalBrowserForAuthentication = false)
        {
            Debug.Log("Twitter: login dialog shown");
            Later.Run(0.5f, () =>
            {
                loggedIn = true;
                Debug.Log("Twitter: logged in as " + LocalUserName);
                TwitterManager.LoginSucceeded(LocalUserName);
            });
        }

        public static void logout()
        {
            loggedIn = false;
            Debug.Log("Twitter: logged out");
        }

        public static void postStatusUpdate(string status, byte[] image)
        {
            Debug.Log($"Twitter: status posted: \"{status}\" with a {image.Length}-byte image");
            Later.Run(0.5f, () => TwitterManager.RequestDidFinish(new Dictionary<string, object> { { "text", status } }));
        }
    }

    public static class TwitterManager
    {
        public static event Action<string> loginSucceededEvent;
        public static event Action<object> requestDidFinishEvent;
        public static event Action<string> requestDidFailEvent;

        internal static void LoginSucceeded(string userName) => loginSucceededEvent?.Invoke(userName);
        internal static void RequestDidFinish(object response) => requestDidFinishEvent?.Invoke(response);
    }
}
