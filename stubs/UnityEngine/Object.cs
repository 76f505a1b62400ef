// Stand-in for UnityEngine.Object (headless): names, destruction, copies, lookups.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string objectName = "";

        public virtual string name { get { return objectName; } set { objectName = value; } }

        public static implicit operator bool(Object o) { return !IsNull(o); }
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object other) { return ReferenceEquals(this, other) || other == null && destroyed; }
        public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }
        /// <summary>
        /// Uses the short type name, giving "Enemy (GameObject)"; Unity uses the full name, giving
        /// "Enemy (UnityEngine.GameObject)".
        /// </summary>
        public override string ToString() { return name + " (" + GetType().Name + ")"; }
        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

        /// <summary>Destroys at the end of the current frame (or after t seconds of game time).</summary>
        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (!IsNull(obj)) Player.QueueDestroy(obj, Time.time + t);
        }
        public static void DestroyImmediate(Object obj) { if (!IsNull(obj)) Player.DestroyNow(obj); }

        public static Object Instantiate(Object original) { return Cloner.Clone(original, null, null); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Cloner.Clone(original, position, rotation);
        }

        public static Object FindObjectOfType(Type type)
        {
            Object[] all = FindObjectsOfType(type);
            return all.Length > 0 ? all[0] : null;
        }
        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            foreach (GameObject go in Player.SceneObjects())
                if (go.activeInHierarchy)
                    foreach (Component c in go.components) if (type.IsInstanceOfType(c)) found.Add(c);
            return found.ToArray();
        }
    }
}
