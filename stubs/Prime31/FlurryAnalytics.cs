// Stand-in for Prime31's FlurryAnalytics plug-in: sessions and events are logged.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Prime31
{
    /// <summary>
    /// Logs only; the real plug-in opens a Flurry session.
    /// </summary>
    public static class FlurryAnalytics
    {
        public static void startSession(string apiKey, bool enableCrashReporting) => Debug.Log("Flurry: session started");

        public static void logEvent(string eventName, Dictionary<string, string> parameters, bool isTimed = false)
        {
            Debug.Log("Flurry event: " + eventName + " {" + string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value)) + "}");
        }
    }
}
