// Stand-in for UnityEngine.Object.Instantiate (headless): deep copy of an object tree, references inside it re-pointed.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class Cloner
    {
        internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original is GameObject g ? g : original is Component c ? c.gameObject : null;
            if (source == null)
            {
                var copy = (Object)CopyValue(original, new Dictionary<object, object>(ReferenceEqualityComparer.Instance), true);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component from, Component to)>();
            bool wasLoading = Player.loading;
            Player.loading = true;
            GameObject clone;
            try
            {
                clone = CloneTree(source, null, map, pairs);
                foreach (var (from, to) in pairs)
                    foreach (var f in SceneLoader.CopiedFields(from.GetType()))
                        f.SetValue(to, CopyValue(f.GetValue(from), map, false));
                clone.transform.position = position ?? source.transform.position;
                clone.transform.rotation = rotation ?? source.transform.rotation;
                clone.transform.localScale = source.transform.localScale;
            }
            finally { Player.loading = wasLoading; }
            Player.Refresh(clone);
            return (Object)map[original];
        }

        static GameObject CloneTree(GameObject source, Transform parent, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(parent == null ? source.name + "(Clone)" : source.name)
            {
                tag = source.tag, layer = source.layer, isBlank = source.isBlank
            };
            go.SetActive(source.activeSelf);
            map[source] = go;
            map[source.transform] = go.transform;
            if (parent != null)
            {
                go.transform.SetParent(parent, false);
                go.transform.localPosition = source.transform.localPosition;
                go.transform.localRotation = source.transform.localRotation;
                go.transform.localScale = source.transform.localScale;
            }
            foreach (Component c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                Component copy = go.AddSilently(c.GetType(), false);
                if (c is Behaviour b) ((Behaviour)copy).enabled = b.enabled;
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (Transform child in source.transform.children) CloneTree(child.gameObject, go.transform, map, pairs);
            return go;
        }

        /// <summary>Copies a field value: objects of the tree become their copies, arrays, lists and [Serializable] classes are copied.</summary>
        static object CopyValue(object v, Dictionary<object, object> map, bool copyObject)
        {
            if (v == null || v is string || v.GetType().IsValueType || v is Delegate) return v;
            if (map.TryGetValue(v, out object mapped)) return mapped;
            if (v is Object && !copyObject) return v;
            Type t = v.GetType();
            if (v is Array a)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), a.Length);
                map[v] = copy;
                for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), map, false), i);
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(t);
                map[v] = copy;
                foreach (object item in (IList)v) copy.Add(CopyValue(item, map, false));
                return copy;
            }
            if (!copyObject && (!t.IsDefined(typeof(SerializableAttribute), false) || t.Assembly == typeof(object).Assembly)) return v;
            // No constructor or field initializer runs for the copy; Unity constructs a
            // serializable class before filling its fields.
            object obj = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
            map[v] = obj;
            // Every instance field is copied, private and delegate fields too; Unity copies only
            // serialized fields, so in Unity such fields keep the values their constructor gives.
            for (Type bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
                foreach (var f in bt.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
                    f.SetValue(obj, CopyValue(f.GetValue(v), map, false));
            if (obj is Object o) o.destroyed = false;
            return obj;
        }
    }
}
