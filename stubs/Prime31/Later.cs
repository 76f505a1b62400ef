// Stand-in helper for the native side of the Prime31 (and Chartboost) plug-ins: answers arrive later, counted in frames of game time.
using System;
using UnityEngine;

namespace Prime31
{
    internal static class Later
    {
        // Runs answer on the frame loop's Tick once the given unscaled time has passed (0 = the next Tick).
        public static void Run(float seconds, Action answer)
        {
            float waited = 0f;
            Action tick = null;
            tick = () =>
            {
                waited += Time.unscaledDeltaTime;
                if (waited + 0.0001f < seconds) return;
                Player.Tick -= tick;
                answer();
            };
            Player.Tick += tick;
        }
    }
}
