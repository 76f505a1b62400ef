// Stand-in for UnityEngine.Resources and AsyncOperation (headless): the game ships no Resources art, so loads give blank assets.
using System;

namespace UnityEngine
{
    /// <summary>An operation that has already finished.</summary>
    public class AsyncOperation : CustomYieldInstruction
    {
        public bool isDone { get { return true; } }
        public override bool keepWaiting { get { return false; } }
    }

    public static class Resources
    {
        /// <summary>A blank asset of the asked type, named by the last part of the path.</summary>
        public static Object Load(string path, Type systemTypeInstance)
        {
            var asset = (Object)Activator.CreateInstance(systemTypeInstance, true);
            asset.name = path.Substring(path.LastIndexOf('/') + 1);
            return asset;
        }

        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
    }
}
