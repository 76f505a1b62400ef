// Stand-in for the Unity player (headless): the scene's objects, the life cycle and the frame loop the host drives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public static class Player
    {
        public const float FrameTime = 1f / 60f;

        public static string DataPath = Path.Combine(AppContext.BaseDirectory, "Data");
        public static string PersistentDataPath = Path.GetFullPath("rundata");
        /// <summary>Base URL of the server stand-in every http(s) request is mapped to; null = none.</summary>
        public static string ServerUrl;
        public static bool Offline;
        public static TextWriter Log = Console.Out;
        /// <summary>Raised once a frame after LateUpdate (tweens advance here).</summary>
        public static event Action Tick;
        /// <summary>True once Application.Quit (or Quit) ran; the host stops.</summary>
        public static bool HasQuit { get; private set; }

        static List<GameObject> objects = new List<GameObject>();
        static List<(Object obj, float at)> destroyQueue = new List<(Object, float)>();
        static readonly Dictionary<(Type, string, Type), MethodInfo> messages = new Dictionary<(Type, string, Type), MethodInfo>();
        internal static bool loading;

        public static void LoadScene(string sceneJsonPath) { SceneLoader.Load(sceneJsonPath); }

        /// <summary>One frame of 1/60 s: input, Start, Update, coroutines and Invoke, LateUpdate, physics, audio, Tick, end of frame, destroys.</summary>
        public static void Frame()
        {
            Time.Advance(FrameTime);
            Input.NextFrame();
            for (int pass = 0; pass < 10; pass++)
            {
                bool any = false;
                foreach (MonoBehaviour mb in LiveBehaviours())
                    if (!mb.started && mb.live) { any = true; mb.started = true; CallMessage(mb, "Start"); }
                if (!any) break;
            }
            foreach (MonoBehaviour mb in LiveBehaviours()) if (mb.started && mb.live) CallMessage(mb, "Update");
            Scheduler.RunFrame();
            foreach (MonoBehaviour mb in LiveBehaviours()) if (mb.started && mb.live) CallMessage(mb, "LateUpdate");
            Physics.Step();
            AudioSource.Step(FrameTime);
            try { Tick?.Invoke(); } catch (Exception e) { Debug.LogException(e); }
            Scheduler.RunEndOfFrame();
            foreach (var d in destroyQueue.ToArray())
                if (d.at <= Time.time) { destroyQueue.Remove(d); DestroyNow(d.obj); }
        }

        /// <summary>Runs frames until that much unscaled time has passed (or the game quit).</summary>
        public static void RunFor(float seconds)
        {
            for (int n = (int)Math.Ceiling(seconds / FrameTime - 1e-3); n > 0 && !HasQuit; n--) Frame();
        }

        /// <summary>Sends OnApplicationQuit to every active behaviour and marks the player as stopped.</summary>
        public static void Quit()
        {
            if (HasQuit) return;
            HasQuit = true;
            foreach (MonoBehaviour mb in LiveBehaviours()) CallMessage(mb, "OnApplicationQuit");
        }

        /// <summary>Sends OnApplicationPause(paused) to every active behaviour (the app going to or coming from the background).</summary>
        public static void Pause(bool paused)
        {
            foreach (MonoBehaviour mb in LiveBehaviours())
            {
                MethodInfo m = FindMessage(mb.GetType(), "OnApplicationPause", paused);
                if (m != null) Call(mb, m, m.GetParameters().Length == 1 ? new object[] { paused } : null);
            }
        }

        /// <summary>Clears the whole world: objects (destroyed without callbacks), coroutines, time, input, PlayerPrefs cache.</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects)
            {
                go.destroyed = true;
                foreach (Component c in go.components) c.destroyed = true;
            }
            objects = new List<GameObject>();
            destroyQueue = new List<(Object, float)>();
            Scheduler.Reset();
            Time.Reset();
            Input.Reset();
            PlayerPrefs.Reset();
            Random.Reset();
            HasQuit = false;
        }

        internal static void Register(GameObject go) { go.inScene = true; objects.Add(go); }
        internal static GameObject[] SceneObjects() { return objects.ToArray(); }

        static List<MonoBehaviour> LiveBehaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (GameObject go in objects)
                foreach (Component c in go.components)
                    if (c is MonoBehaviour mb && mb.live && !mb.destroyed) list.Add(mb);
            return list;
        }

        /// <summary>Brings the life cycle of the object's tree up to date: Awake, OnEnable, OnDisable; coroutines stop on inactive objects.</summary>
        internal static void Refresh(GameObject go)
        {
            if (loading || !go.inScene || go.destroyed) return;
            bool active = go.activeInHierarchy;
            foreach (Component c in go.components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || mb.destroyed) continue;
                if (active && !mb.awoken) { mb.awoken = true; CallMessage(mb, "Awake"); }
                bool shouldLive = mb.enabled && go.activeInHierarchy && !mb.destroyed;
                if (shouldLive && !mb.live) { mb.live = true; CallMessage(mb, "OnEnable"); }
                else if (!shouldLive && mb.live) { mb.live = false; CallMessage(mb, "OnDisable"); }
                if (!go.activeInHierarchy) Scheduler.Stop(mb, r => true);
            }
            foreach (Transform child in go.transform.children.ToArray()) Refresh(child.gameObject);
        }

        internal static void QueueDestroy(Object obj, float at) { destroyQueue.Add((obj, at)); }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                foreach (Component c in go.components.ToArray()) if (c is Transform) c.destroyed = true; else DestroyNow(c);
                if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
                objects.Remove(go);
                go.destroyed = true;
                return;
            }
            if (obj is Transform) return;
            if (obj is MonoBehaviour mb)
            {
                if (mb.live) { mb.live = false; CallMessage(mb, "OnDisable"); }
                Scheduler.Stop(mb, r => true);
                if (mb.awoken) CallMessage(mb, "OnDestroy");
            }
            obj.destroyed = true;
            if (obj is Component comp) comp.gameObject.components.Remove(comp);
        }

        /// <summary>A blank placeholder object (active; a root unless a parent is given).</summary>
        internal static GameObject MakeBlank(string name, Transform parent)
        {
            var go = new GameObject(name, parent == null || parent.gameObject.inScene) { isBlank = true };
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }

        /// <summary>The method a message of that name reaches on the type: with one parameter taking the value, or none.</summary>
        internal static MethodInfo FindMessage(Type type, string name, object value)
        {
            var key = (type, name, value == null ? null : value.GetType());
            if (messages.TryGetValue(key, out MethodInfo found)) return found;
            MethodInfo none = null, one = null;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || m.IsGenericMethod) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 0 && none == null) none = m;
                    else if (ps.Length == 1 && one == null && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value))) one = m;
                }
            found = value != null ? one ?? none : none ?? one;
            messages[key] = found;
            return found;
        }

        static void CallMessage(MonoBehaviour mb, string name)
        {
            MethodInfo m = FindMessage(mb.GetType(), name, null);
            if (m != null && m.GetParameters().Length == 0) Call(mb, m, null);
        }

        /// <summary>Calls a game method like Unity does: an IEnumerator result starts a coroutine, an exception is logged.</summary>
        internal static void Call(MonoBehaviour mb, MethodInfo m, object[] args)
        {
            try
            {
                if (m.Invoke(mb, args) is IEnumerator routine) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }
    }
}
