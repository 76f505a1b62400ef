// Stand-in for Prime31's Facebook plug-in (FacebookAndroid, FacebookManager, Facebook, HTTPVerb): the login dialog opens a session for a local user; graph requests are logged and answered; the scores posted (me/scores) are kept in the data folder (Scores.json) and app/scores answers them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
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

        static string ScoresPath => Path.Combine(Player.PersistentDataPath, "Scores.json");

        // "me" answers the local user {id, name}; "me/scores" keeps the posted score (per level, the game's parameter) and
        // "app/scores" answers the kept score of that level as [{user: {id, name}, score}] (the local user has no friends); other posts answer true.
        public void graphRequest(string graphPath, HTTPVerb httpMethod, Dictionary<string, object> parameters, Action<string, object> completionHandler)
        {
            parameters = parameters ?? new Dictionary<string, object>();
            Debug.Log($"Facebook: {httpMethod} {graphPath} {{{string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value))}}}");
            Later.Run(0f, () =>
            {
                if (!FacebookAndroid.isSessionValid()) { completionHandler("not logged in", null); return; }
                var scores = File.Exists(ScoresPath) ? JsonConvert.DeserializeObject<Dictionary<string, long>>(File.ReadAllText(ScoresPath)) : new Dictionary<string, long>();
                string level = parameters.TryGetValue("level", out object l) ? Convert.ToString(l) : "";
                if (graphPath == "me/scores" && httpMethod == HTTPVerb.POST)
                {
                    scores[level] = Convert.ToInt64(parameters["score"]);
                    Directory.CreateDirectory(Player.PersistentDataPath);
                    File.WriteAllText(ScoresPath, JsonConvert.SerializeObject(scores));
                }
                object result = graphPath == "me" ? new Dictionary<string, object> { { "id", LocalUserId }, { "name", LocalUserName } }
                    : graphPath == "app/scores" ? scores.Where(s => s.Key == level).Select(s => (object)new Dictionary<string, object>
                        { { "user", new Dictionary<string, object> { { "id", LocalUserId }, { "name", LocalUserName } } }, { "score", s.Value } }).ToList()
                    : (object)true;
                completionHandler(null, result);
            });
        }
    }
}
