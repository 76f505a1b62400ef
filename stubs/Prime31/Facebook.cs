// Stand-in for Prime31's Facebook plug-in (FacebookAndroid, FacebookManager, Facebook, HTTPVerb): the login dialog opens a session for a local user; graph requests are logged and answered with success.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Prime31
{
    public static class FacebookAndroid
    {
        static bool sessionValid;

        public static bool isSessionValid() => sessionValid;

        public static void login()
        {
            Debug.Log("Facebook: login dialog shown");
            Later.Run(0.5f, () =>
            {
                sessionValid = true;
                Debug.Log("Facebook: session opened for " + Facebook.LocalUserName);
                FacebookManager.SessionOpened();
            });
        }
    }

    public static class FacebookManager
    {
        public static event Action sessionOpenedEvent;

        internal static void SessionOpened() => sessionOpenedEvent?.Invoke();
    }

    public enum HTTPVerb { GET, POST }

    public class Facebook
    {
        public const string LocalUserId = "local_user";
        public const string LocalUserName = "Local Player";

        public static Facebook instance { get; } = new Facebook();

        // "me" answers the local user {id, name}; "app/scores" an empty list (the local user has no friends); posts answer true.
        public void graphRequest(string graphPath, HTTPVerb httpMethod, Dictionary<string, object> parameters, Action<string, object> completionHandler)
        {
            Debug.Log($"Facebook: {httpMethod} {graphPath} {{{string.Join(", ", (parameters ?? new Dictionary<string, object>()).Select(p => p.Key + "=" + p.Value))}}}");
            Later.Run(0f, () =>
            {
                if (!FacebookAndroid.isSessionValid()) { completionHandler("not logged in", null); return; }
                object result = graphPath == "me" ? new Dictionary<string, object> { { "id", LocalUserId }, { "name", LocalUserName } }
                    : graphPath == "app/scores" ? new List<object>()
                    : (object)true;
                completionHandler(null, result);
            });
        }
    }
}
