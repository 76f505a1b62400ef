// Stand-in for UnityEngine.GameObject (headless): active flags, tag, layer, components, messages.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool isBlank;
        internal bool inScene;
        bool selfActive = true;

        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }

        public GameObject(string name) : this(name, true) { }
        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            var t = new Transform();
            t.gameObject = this;
            components.Add(t);
            if (inScene) Player.Register(this);
        }

        public Transform transform { get { return (Transform)components[0]; } }
        public GameObject gameObject { get { return this; } }
        public Collider collider { get { return GetComponent<Collider>(); } }
        public bool activeSelf { get { return selfActive; } }
        public bool activeInHierarchy
        {
            get { return selfActive && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (selfActive == value) return;
            selfActive = value;
            Player.Refresh(this);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        internal Component AddComponent(Type type)
        {
            Component c = AddSilently(type, true);
            Player.Refresh(this);
            return c;
        }
        /// <summary>Adds a component (and those its [RequireComponent] names, when asked) without life cycle calls.</summary>
        internal Component AddSilently(Type type, bool withRequired)
        {
            if (type == typeof(Transform)) return transform;
            if (withRequired)
                foreach (RequireComponent attr in type.GetCustomAttributes(typeof(RequireComponent), true))
                    foreach (Type req in attr.types)
                        if (!req.IsAbstract && !components.Exists(x => req.IsInstanceOfType(x) && !x.destroyed)) AddSilently(req, true);
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        internal Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            // On an object flagged isBlank, a lookup that finds nothing adds a new component of
            // the requested concrete type and returns it. It goes through AddComponent, so
            // required components are added and Player.Refresh runs. Unity's GetComponent never
            // adds a component and returns null instead.
            return isBlank && typeof(Component).IsAssignableFrom(type) && !type.IsAbstract ? AddComponent(type) : null;
        }
        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (Component c in components) if (c is T t && !c.destroyed) list.Add(t);
            return list.ToArray();
        }
        public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T)); }
        internal Component GetComponentInChildren(Type type)
        {
            Component found = FindInTree(this, type);
            // On a blank object, a miss in the tree falls back to GetComponent, which adds the
            // component to this object. Unity's GetComponentInChildren returns null instead.
            return found == null && isBlank ? GetComponent(type) : found;
        }
        static Component FindInTree(GameObject go, Type type)
        {
            if (!go.activeInHierarchy) return null;
            foreach (Component c in go.components) if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            foreach (Transform child in go.transform.children)
            {
                Component c = FindInTree(child.gameObject, type);
                if (c != null) return c;
            }
            return null;
        }
        /// <summary>
        /// Internal here, while Unity's GameObject.GetComponentsInChildren is public.
        /// </summary>
        internal T[] GetComponentsInChildren<T>()
        {
            var list = new List<T>();
            CollectInTree(this, list);
            return list.ToArray();
        }
        static void CollectInTree<T>(GameObject go, List<T> list)
        {
            if (!go.activeInHierarchy) return;
            foreach (Component c in go.components) if (c is T t && !c.destroyed) list.Add(t);
            foreach (Transform child in go.transform.children) CollectInTree(child.gameObject, list);
        }

        public void SendMessage(string methodName) { Send(methodName, null, SendMessageOptions.RequireReceiver, false); }
        public void SendMessage(string methodName, object value) { Send(methodName, value, SendMessageOptions.RequireReceiver, false); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { Send(methodName, value, options, false); }
        public void SendMessageUpwards(string methodName, object value, SendMessageOptions options) { Send(methodName, value, options, true); }

        void Send(string methodName, object value, SendMessageOptions options, bool upwards)
        {
            bool received = false;
            for (Transform t = transform; t != null; t = upwards ? t.parent : null)
                received |= t.gameObject.Deliver(methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        /// <summary>Calls the named method (with the value, or none) on every MonoBehaviour of this active object.</summary>
        internal bool Deliver(string methodName, object value)
        {
            if (!activeInHierarchy) return false;
            bool received = false;
            foreach (Component c in components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || c.destroyed) continue;
                MethodInfo m = Player.FindMessage(c.GetType(), methodName, value);
                if (m == null) continue;
                received = true;
                object[] args = m.GetParameters().Length == 1 ? new[] { value } : null;
                Player.Call(mb, m, args);
            }
            return received;
        }

        /// <summary>Finds an active scene object by name, or by path "/Root/Child" or "Root/Child".</summary>
        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
                foreach (GameObject go in Player.SceneObjects())
                    if (go.transform.parent == null && go.name == parts[0] && go.activeInHierarchy)
                    {
                        Transform t = parts.Length > 1 ? go.transform.Walk(parts[1], false) : go.transform;
                        if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                    }
                return null;
            }
            foreach (GameObject go in Player.SceneObjects())
                if (go.name == name && go.activeInHierarchy) return go;
            return null;
        }
    }
}
