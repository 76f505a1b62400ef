// Stand-in for DG.Tweening.ShortcutExtensions (headless): the DOMove/DORotate/DOScale/DOFade/DOKill shortcuts the game calls.
using System;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform t, Vector3 endValue, float duration, bool snapping = false)
            => Tweens.V3(t, () => t.position, v => t.position = snapping ? Round(v) : v, endValue, duration);

        public static Tweener DOMoveX(this Transform t, float endValue, float duration)
            => Tweens.F(t, () => t.position.x, x => { var p = t.position; p.x = x; t.position = p; }, endValue, duration);

        public static Tweener DOMoveY(this Transform t, float endValue, float duration)
            => Tweens.F(t, () => t.position.y, y => { var p = t.position; p.y = y; t.position = p; }, endValue, duration);

        public static Tweener DOLocalMoveY(this Transform t, float endValue, float duration)
            => Tweens.F(t, () => t.localPosition.y, y => { var p = t.localPosition; p.y = y; t.localPosition = p; }, endValue, duration);

        /// <summary>Fast: to these world euler angles the short way round; LocalAxisAdd: turns by them around the local axes.</summary>
        public static Tweener DORotate(this Transform t, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            if (mode == RotateMode.Fast)
                return Tweens.Make(new Tweener(), t, () => t.rotation.eulerAngles, v => t.rotation = Quaternion.Euler(v), endValue, duration, Tweens.Lerp3, (a, b) => a + b, Vector3.Distance, Shortest);
            Quaternion start = default;
            return Tweens.V3(t, () => { start = t.rotation; return Vector3.zero; }, v => t.rotation = start * Quaternion.Euler(v), endValue, duration);
        }

        public static Tweener DOLocalRotate(this Transform t, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            if (mode == RotateMode.Fast)
                return Tweens.Make(new Tweener(), t, () => t.localEulerAngles, v => t.localEulerAngles = v, endValue, duration, Tweens.Lerp3, (a, b) => a + b, Vector3.Distance, Shortest);
            Quaternion start = default;
            return Tweens.V3(t, () => { start = t.localRotation; return Vector3.zero; }, v => t.localRotation = start * Quaternion.Euler(v), endValue, duration);
        }

        public static Tweener DOScale(this Transform t, float endValue, float duration)
            => Tweens.V3(t, () => t.localScale, v => t.localScale = v, Vector3.one * endValue, duration);

        public static Tweener DOScaleY(this Transform t, float endValue, float duration)
            => Tweens.F(t, () => t.localScale.y, y => { var s = t.localScale; s.y = y; t.localScale = s; }, endValue, duration);

        /// <summary>Shakes the local position by punch, swinging back and forth vibrato times and settling where it started.</summary>
        public static Tweener DOPunchPosition(this Transform t, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            var tw = new Tweener { target = t, duration = duration, ease = Ease.Linear };
            Vector3 from = default;
            tw.setup = () => { from = t.localPosition; return 0f; };
            tw.apply = f =>
            {
                // Unlike DOTween, which builds a punch from a series of waypoints and also takes a
                // snapping argument, this stub follows a sine of vibrato half-swings whose size
                // falls linearly to zero, with the backward swings scaled by elasticity; for
                // vibrato 10 at f 0.05 the sine is 1, so the offset is punch times 0.95.
                float s = MathF.Sin(f * vibrato * MathF.PI);
                t.localPosition = from + punch * ((s < 0 ? s * elasticity : s) * (1f - f));
            };
            return DOTween.Add(tw);
        }

        public static Tweener DOFade(this AudioSource a, float endValue, float duration)
            => Tweens.F(a, () => a.volume, v => a.volume = v, endValue, duration);

        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);
        public static int DOPause(this Component target) => DOTween.Pause(target);
        public static int DOPlay(this Component target) => DOTween.Play(target);

        static Vector3 Round(Vector3 v) => new Vector3(MathF.Round(v.x), MathF.Round(v.y), MathF.Round(v.z));

        static Vector3 Shortest(Vector3 from, Vector3 to)
            => from + new Vector3(Delta(from.x, to.x), Delta(from.y, to.y), Delta(from.z, to.z));

        static float Delta(float a, float b) { float d = ((b - a) % 360f + 540f) % 360f - 180f; return d == -180f ? 180f : d; }
    }

    /// <summary>Builds value tweeners: start read at startup, end made relative or adjusted there too.</summary>
    internal static class Tweens
    {
        internal static Vector3 Lerp3(Vector3 a, Vector3 b, float f) => a + (b - a) * f;

        internal static Tweener V3(object target, DOGetter<Vector3> get, DOSetter<Vector3> set, Vector3 end, float duration)
            => Make(new Tweener(), target, get, set, end, duration, Lerp3, (a, b) => a + b, Vector3.Distance);

        internal static Tweener F(object target, DOGetter<float> get, DOSetter<float> set, float end, float duration)
            => Make(new Tweener(), target, get, set, end, duration, (a, b, f) => a + (b - a) * f, (a, b) => a + b, (a, b) => MathF.Abs(b - a));

        internal static TW Make<TW, T>(TW tw, object target, DOGetter<T> get, DOSetter<T> set, T end, float duration,
            Func<T, T, float, T> lerp, Func<T, T, T> add, Func<T, T, float> distance, Func<T, T, T> adjustEnd = null) where TW : Tweener
        {
            T from = default, to = end;
            tw.target = target; tw.duration = duration;
            tw.setup = () =>
            {
                from = get();
                to = tw.isRelative ? add(from, end) : end;
                if (adjustEnd != null) to = adjustEnd(from, to);
                return distance(from, to);
            };
            tw.apply = f => set(lerp(from, to, f));
            return DOTween.Add(tw);
        }
    }
}
