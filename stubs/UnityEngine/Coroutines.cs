// Stand-in for UnityEngine coroutines (YieldInstruction, Coroutine, WaitForSeconds, WaitForEndOfFrame, CustomYieldInstruction) and their scheduler.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    /// <summary>A yield that keeps the coroutine waiting while keepWaiting is true.</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { NextFrame, Seconds, EndOfFrame, Nested, Custom }
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string methodName;
        internal Wait wait;
        internal float resumeAt;
        internal CustomYieldInstruction custom;
        internal int lastStepFrame = -1;
        internal bool done;
        internal readonly List<Coroutine> waiters = new List<Coroutine>();
    }

    /// <summary>Runs coroutines and Invoke calls for the Player's frame loop.</summary>
    internal static class Scheduler
    {
        static List<Coroutine> running = new List<Coroutine>();
        static List<(MonoBehaviour owner, string method, float at)> invokes = new List<(MonoBehaviour, string, float)>();

        internal static void Reset() { running = new List<Coroutine>(); invokes.Clear(); }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner, routine = routine, methodName = methodName };
            running.Add(c);
            Step(c);
            return c;
        }

        internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            foreach (Coroutine c in running.ToArray())
                if (c.owner == (object)owner && match(c)) { c.done = true; running.Remove(c); }
        }

        static void Step(Coroutine c)
        {
            if (c.done) return;
            c.lastStepFrame = Time.frameCount;
            bool more;
            try { more = c.routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); more = false; }
            if (!more || c.done) { Finish(c); return; }
            object y = c.routine.Current;
            c.wait = Coroutine.Wait.NextFrame;
            if (y is WaitForSeconds w) { c.wait = Coroutine.Wait.Seconds; c.resumeAt = Time.time + w.seconds; }
            else if (y is WaitForEndOfFrame) c.wait = Coroutine.Wait.EndOfFrame;
            else if (y is CustomYieldInstruction cy) { c.wait = Coroutine.Wait.Custom; c.custom = cy; }
            else if (y is IEnumerator e) y = Start(c.owner, e, null);
            if (y is Coroutine nested && !nested.done) { c.wait = Coroutine.Wait.Nested; nested.waiters.Add(c); }
        }

        static void Finish(Coroutine c)
        {
            c.done = true;
            running.Remove(c);
            foreach (Coroutine w in c.waiters) if (!w.done) Step(w);
        }

        /// <summary>Resumes the coroutines whose wait is over (the frame's coroutine phase), then due Invoke calls.</summary>
        internal static void RunFrame()
        {
            foreach (Coroutine c in running.ToArray())
            {
                if (c.done || c.lastStepFrame == Time.frameCount) continue;
                bool ready;
                switch (c.wait)
                {
                    case Coroutine.Wait.NextFrame: ready = true; break;
                    case Coroutine.Wait.Seconds: ready = Time.time >= c.resumeAt; break;
                    case Coroutine.Wait.Custom:
                        try { ready = !c.custom.keepWaiting; }
                        catch (Exception e) { Debug.LogException(e); ready = true; }
                        break;
                    default: ready = false; break;
                }
                if (ready) Step(c);
            }
            foreach (var inv in invokes.ToArray())
            {
                if (Time.time < inv.at) continue;
                invokes.Remove(inv);
                if (inv.owner == null) continue;
                var m = Player.FindMessage(inv.owner.GetType(), inv.method, null);
                if (m != null) Player.Call(inv.owner, m, null);
                else Debug.LogError("Trying to Invoke method: " + inv.owner.GetType().Name + "." + inv.method + " couldn't be called.");
            }
        }

        internal static void RunEndOfFrame()
        {
            foreach (Coroutine c in running.FindAll(c => c.wait == Coroutine.Wait.EndOfFrame))
                if (!c.done) Step(c);
        }

        internal static void Invoke(MonoBehaviour owner, string method, float delay)
        {
            invokes.Add((owner, method, Time.time + delay));
        }
    }
}
