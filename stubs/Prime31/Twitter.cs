// Stand-in for Prime31's Twitter plug-in (TwitterAndroid, TwitterManager): the login dialog signs in a local user, kept by the device (SignedIn.txt in the data folder) until logout; posts are logged and answered with success; offline, login and posts fail.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Prime31
{
    public static class TwitterAndroid
    {
        public const string LocalUserName = "local_player";
        const string OfflineError = "The Internet connection appears to be offline.";

        static string SessionPath => Path.Combine(Player.PersistentDataPath, "SignedIn.txt");

        /// <summary>
        /// Ignores the keys and callback scheme; the real init configures the Twitter client with
        /// them.
        /// </summary>
        public static void init(string consumerKey, string consumerSecret, string callbackUrlScheme) => Debug.Log("Twitter: initialised");

        public static bool isLoggedIn() => File.Exists(SessionPath);

        /// <summary>
        /// useExternalBrowserForAuthentication is ignored; no browser or Twitter page is opened.
        /// </summary>
        public static void showLoginDialog(bool useExternalBrowserForAuthentication = false)
        {
            Debug.Log("Twitter: login dialog shown");
            Later.Run(0.5f, () =>
            {
                if (Player.Offline) { Debug.Log("Twitter: login failed: " + OfflineError); TwitterManager.LoginFailed(OfflineError); return; }
                Directory.CreateDirectory(Player.PersistentDataPath);
                File.WriteAllText(SessionPath, LocalUserName);
                Debug.Log("Twitter: logged in as " + LocalUserName);
                TwitterManager.LoginSucceeded(LocalUserName);
            });
        }

        public static void logout()
        {
            if (isLoggedIn()) File.Delete(SessionPath);
            Debug.Log("Twitter: logged out");
        }

        /// <summary>
        /// Nothing is sent to Twitter; the success answer carries only the text.
        /// </summary>
        public static void postStatusUpdate(string status, byte[] image)
        {
            if (Player.Offline)
            {
                Later.Run(0.5f, () => TwitterManager.RequestDidFail(OfflineError));
                return;
            }
            Debug.Log($"Twitter: status posted: \"{status}\" with a {image.Length}-byte image");
            Later.Run(0.5f, () => TwitterManager.RequestDidFinish(new Dictionary<string, object> { { "text", status } }));
        }
    }

    public static class TwitterManager
    {
        public static event Action<string> loginSucceededEvent;
        public static event Action<string> loginFailedEvent;
        public static event Action<object> requestDidFinishEvent;
        public static event Action<string> requestDidFailEvent;

        internal static void LoginSucceeded(string userName) => loginSucceededEvent?.Invoke(userName);
        internal static void LoginFailed(string error) => loginFailedEvent?.Invoke(error);
        internal static void RequestDidFinish(object response) => requestDidFinishEvent?.Invoke(response);
        internal static void RequestDidFail(string error) => requestDidFailEvent?.Invoke(error);
    }
}
