// Stand-in for UnityEngine.Time (headless): game time advanced by the Player's fixed frames.
namespace UnityEngine
{
    public static class Time
    {
        static double gameTime, realTime;

        public static float time { get { return (float)gameTime; } }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>Unscaled time since start, counted in frames so runs are repeatable.</summary>
        public static float realtimeSinceStartup { get { return (float)realTime; } }
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;

        internal static void Advance(float step)
        {
            frameCount++;
            unscaledDeltaTime = step;
            realTime += step;
            deltaTime = step * timeScale;
            gameTime += (double)step * timeScale;
        }

        internal static void Reset()
        {
            gameTime = realTime = 0;
            deltaTime = unscaledDeltaTime = 0f;
            frameCount = 0;
            timeScale = 1f;
        }
    }
}
