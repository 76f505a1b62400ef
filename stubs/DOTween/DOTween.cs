// Stand-in for DG.Tweening.DOTween (headless): keeps the running tweens and advances them on Player.Tick.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        static readonly List<Tween> running = new List<Tween>();
        /// <summary>Starts the tween engine (headless there is nothing to set up but the frame hook; errors are always logged).</summary>
        public static void Init(bool recycleAllByDefault, bool useSafeMode, LogBehaviour logBehaviour) => Hook();

        /// <summary>Tweens any Vector3 through a getter and a setter.</summary>
        public static TweenerCore<Vector3, Vector3, VectorOptions> To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
            => Tweens.Make(new TweenerCore<Vector3, Vector3, VectorOptions>(), null, getter, setter, endValue, duration,
                Tweens.Lerp3, (a, b) => a + b, Vector3.Distance);

        public static Sequence Sequence() => Add(new Sequence());

        /// <summary>Kills the running tweens of this target (completing them first if asked); returns how many.</summary>
        public static int Kill(object targetOrId, bool complete = false) => KillWhere(t => Equals(t.target, targetOrId), complete);

        public static int KillAll() => KillWhere(t => true, false);

        public static int Pause(object targetOrId) => SetPaused(targetOrId, true);

        public static int Play(object targetOrId) => SetPaused(targetOrId, false);

        internal static T Add<T>(T t) where T : Tween { Hook(); running.Add(t); return t; }

        /// <summary>A tween put into a sequence is run by the sequence, not on its own.</summary>
        internal static void Adopt(Tween t) => running.Remove(t);

        static void Hook() { Player.Tick -= Update; Player.Tick += Update; }

        static int KillWhere(Predicate<Tween> match, bool complete)
        {
            int n = 0;
            foreach (var t in running.ToArray())
            {
                if (t.killed || !match(t)) continue;
                n++;
                if (complete) t.Complete(); else t.killed = true;
            }
            running.RemoveAll(t => t.killed);
            return n;
        }

        static int SetPaused(object target, bool paused)
        {
            int n = 0;
            foreach (var t in running)
                if (!t.killed && Equals(t.target, target) && t.paused != paused) { t.paused = paused; n++; }
            return n;
        }

        static void Update()
        {
            foreach (var t in running.ToArray())
            {
                if (t.killed || t.paused) continue;
                if (t.target is UnityEngine.Object o && o == null) { t.killed = true; continue; }
                try { t.Advance(Time.deltaTime); }
                catch (Exception e) { t.killed = true; Debug.LogWarning("DOTween: a tween failed and was killed: " + e.Message); }
            }
            running.RemoveAll(t => t.killed);
        }
    }
}
