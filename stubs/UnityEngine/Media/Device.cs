// Stand-in for UnityEngine.SystemInfo, Handheld (with its movie enums) and StackTraceUtility (headless).
namespace UnityEngine
{
    public enum DeviceType { Handheld = 1 }

    public static class SystemInfo
    {
        public static DeviceType deviceType { get { return DeviceType.Handheld; } }
    }

    public enum FullScreenMovieControlMode { CancelOnInput = 2 }
    public enum FullScreenMovieScalingMode { AspectFill = 2 }

    public static class Handheld
    {
        /// <summary>Headless: the movie is logged and has ended when this returns.</summary>
        public static void PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode, FullScreenMovieScalingMode scalingMode)
        {
            Debug.Log("Handheld.PlayFullScreenMovie: " + path + " (" + controlMode + ", " + scalingMode + ") ended");
        }
    }

    public static class StackTraceUtility
    {
        public static string ExtractStackTrace() { return new System.Diagnostics.StackTrace(1, true).ToString(); }
    }
}
