// Stand-in for UnityEngine.Application and NetworkReachability (headless Android player).
using System.IO;

namespace UnityEngine
{
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        public static string dataPath { get { return Player.DataPath; } }
        public static string persistentDataPath
        {
            get { Directory.CreateDirectory(Player.PersistentDataPath); return Player.PersistentDataPath; }
        }
        public static NetworkReachability internetReachability
        {
            // Never reports ReachableViaCarrierDataNetwork, which Unity can give on a device; here
            // it is only NotReachable or local network.
            get { return Player.Offline ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork; }
        }
        public static bool isPlaying { get { return true; } }
        public static bool isEditor { get { return false; } }
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>Sends OnApplicationQuit to the behaviours and stops the player (the host exits).</summary>
        public static void Quit() { Player.Quit(); }
    }
}
