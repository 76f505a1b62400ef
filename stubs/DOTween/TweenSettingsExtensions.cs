// Stand-in for DG.Tweening.TweenSettingsExtensions (headless): the chained settings the game uses.
namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        /// <summary>The end value becomes start + end (read when the tween starts).</summary>
        public static T SetRelative<T>(this T t, bool isRelative = true) where T : Tween { t.isRelative = isRelative; return t; }

        /// <summary>loops = -1 loops forever.</summary>
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t.loops = loops == 0 ? 1 : loops; t.loopType = loopType; return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }

        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }

        /// <summary>The duration given becomes a speed in units (or degrees) per second.</summary>
        public static T SetSpeedBased<T>(this T t, bool isSpeedBased = true) where T : Tween { t.isSpeedBased = isSpeedBased; return t; }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
    }
}
