// Stand-in for UnityEngine.Debug (headless): messages go to Player.Log.
using System;

namespace UnityEngine
{
    public static class Debug
    {
#if STUBS_DEBUG_BUILD
        public static bool isDebugBuild { get { return true; } }
#else
        public static bool isDebugBuild { get { return false; } }
#endif

        public static void Log(object message) { Write(message); }
        public static void Log(object message, Object context) { Write(message); }
        public static void LogWarning(object message) { Write("Warning: " + message); }
        public static void LogWarning(object message, Object context) { LogWarning(message); }
        public static void LogError(object message) { Write("Error: " + message); }
        public static void LogError(object message, Object context) { LogError(message); }

        /// <summary>Logs an exception like Unity: "Type: message" and its stack down to the first frame outside the runtime.</summary>
        public static void LogException(Exception e)
        {
            var text = new System.Text.StringBuilder(e.GetType().Name + ": " + e.Message);
            foreach (string line in (e.StackTrace ?? "").Split('\n'))
            {
                if (line.Trim().Length == 0) continue;
                text.Append('\n').Append(line.TrimEnd());
                if (!line.TrimStart().StartsWith("at System.")) break;
            }
            Write(text);
        }

        static void Write(object message)
        {
            Player.Log.WriteLine(message);
            Player.Log.Flush();
        }
    }
}
