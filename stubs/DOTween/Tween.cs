// Stand-in for DG.Tweening.Tween and DG.Tweening.Tweener (headless): timing, delay, loops, yoyo, easing, callbacks.
using System;

namespace DG.Tweening
{
    public abstract class Tween
    {
        internal object target;
        internal float duration, delay;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal bool isRelative, isSpeedBased, started, killed, paused;
        internal float elapsed;
        internal TweenCallback onComplete;

        /// <summary>Length of one loop, or of all loops (infinite loops give PositiveInfinity).</summary>
        public float Duration(bool includeLoops = true)
            => !includeLoops ? duration : loops < 0 ? float.PositiveInfinity : duration * loops;

        internal virtual void Startup() { }
        /// <summary>Puts the targets where they are at this position of one loop (0..duration).</summary>
        internal abstract void Goto(float position);

        /// <summary>Moves to this time since start over all loops; true when the last loop has ended.</summary>
        internal bool GotoElapsed(float time)
        {
            if (!started) { started = true; Startup(); }
            float full = Duration(true);
            bool done = time >= full;
            int loop; float pos;
            if (done) { loop = Math.Max(loops, 1) - 1; pos = duration; }
            else if (duration <= 0) { loop = 0; pos = 0; }
            else { loop = (int)(time / duration); pos = time - loop * duration; }
            if (loopType == LoopType.Yoyo && loop % 2 == 1) pos = duration - pos;
            Goto(pos);
            return done;
        }

        /// <summary>Advances by one frame's time (delay first); finishes with OnComplete when done.</summary>
        internal void Advance(float dt)
        {
            if (delay > 0) { delay -= dt; if (delay > 0) return; dt = -delay; delay = 0; }
            elapsed += dt;
            if (GotoElapsed(elapsed)) Finish();
        }

        /// <summary>Jumps to the end (finite loops) and finishes, as a kill with complete does.</summary>
        internal void Complete()
        {
            if (loops >= 0) GotoElapsed(Duration(true));
            Finish();
        }

        void Finish() { killed = true; onComplete?.Invoke(); }

        internal static float Evaluate(Ease ease, float t) => ease switch
        {
            Ease.Linear => t,
            Ease.InSine => 1f - MathF.Cos(t * MathF.PI / 2f),
            Ease.OutExpo => t >= 1f ? 1f : 1f - MathF.Pow(2f, -10f * t),
            _ => t * (2f - t),
        };
    }

    /// <summary>A tween of one value: reads its start at startup and writes the eased value every frame.</summary>
    public class Tweener : Tween
    {
        internal Func<float> setup;      // captures start/end; returns the distance (for speed-based tweens)
        internal Action<float> apply;    // writes the value at an eased factor 0..1

        internal override void Startup()
        {
            float distance = setup();
            if (isSpeedBased) duration = duration > 0 ? distance / duration : 0;
        }

        internal override void Goto(float position)
            => apply(Evaluate(ease, duration > 0 ? Math.Clamp(position / duration, 0f, 1f) : 1f));
    }
}
