// Stand-in for Unity's scene loading (headless): builds Scene.json's objects, fills unset references with scene objects or blanks.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    internal static class SceneLoader
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Assembly Stubs = typeof(Object).Assembly;
        static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        static readonly List<GameObject> roots = new List<GameObject>();

        internal static void Load(string path)
        {
            JObject scene = JObject.Parse(File.ReadAllText(path));
            var built = new List<(Component comp, JObject values)>();
            prefabs.Clear();
            roots.Clear();
            Player.loading = true;
            try
            {
                foreach (JObject o in Items(scene["roots"])) roots.Add(Build(o, null, true, built));
                foreach (JObject o in Items(scene["prefabs"])) { GameObject p = Build(o, null, false, built); prefabs[p.name] = p; }
                foreach (var (comp, values) in built)
                    foreach (JProperty p in values.Properties()) SetMember(comp, p.Name, p.Value);
                var queue = new Queue<object>(built.Select(b => (object)b.comp));
                while (queue.Count > 0) { object c = queue.Dequeue(); Fill(c, c.GetType(), queue, 0); }
            }
            finally { Player.loading = false; }
            foreach (GameObject go in Player.SceneObjects()) if (go.transform.parent == null) Player.Refresh(go);
        }

        static IEnumerable<JObject> Items(JToken t) { return t is JArray a ? a.OfType<JObject>() : Enumerable.Empty<JObject>(); }

        static GameObject Build(JObject o, Transform parent, bool inScene, List<(Component, JObject)> built)
        {
            var go = new GameObject((string)o["name"] ?? "GameObject", inScene)
            {
                tag = (string)o["tag"] ?? "Untagged", layer = (int?)o["layer"] ?? 0, isBlank = (bool?)o["blank"] ?? false
            };
            go.SetActive((bool?)o["active"] ?? true);
            if (parent != null) go.transform.SetParent(parent, false);
            if (o["position"] is JObject pos) go.transform.localPosition = (Vector3)Convert(pos, typeof(Vector3));
            if (o["scale"] is JObject sc) go.transform.localScale = (Vector3)Convert(sc, typeof(Vector3));
            foreach (JObject c in Items(o["components"]))
            {
                Type type = ResolveType((string)c["type"]);
                if (type == null) { Debug.LogWarning("Scene: unknown component type " + c["type"] + " on " + go.name); continue; }
                Component comp = go.AddSilently(type, true);
                if (comp is Behaviour b && c["enabled"] != null) b.enabled = (bool)c["enabled"];
                if (!(comp is Transform)) built.Add((comp, c["values"] as JObject ?? new JObject()));
            }
            foreach (JObject child in Items(o["children"])) Build(child, go.transform, inScene, built);
            return go;
        }

        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

        /// <summary>A component class by name: the game's assemblies first, then the stubs.</summary>
        static Type ResolveType(string name)
        {
            if (name == null) return null;
            if (types.TryGetValue(name, out Type found)) return found;
            try { Assembly.Load("Game"); } catch (Exception) { }
            string stubsName = Stubs.GetName().Name;
            var assemblies = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic && a != Stubs && a.GetReferencedAssemblies().Any(r => r.Name == stubsName))
                .Append(Stubs);
            foreach (Assembly a in assemblies)
            {
                Type[] all;
                try { all = a.GetTypes(); } catch (ReflectionTypeLoadException e) { all = e.Types.Where(t => t != null).ToArray(); }
                found = all.FirstOrDefault(t => (t.Name == name || t.FullName == name) && typeof(Component).IsAssignableFrom(t));
                if (found != null) break;
            }
            return types[name] = found;
        }

        static void SetMember(object target, string name, JToken value)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, Fields);
                if (f != null) { f.SetValue(target, Convert(value, f.FieldType)); return; }
                PropertyInfo p = t.GetProperty(name, Fields);
                if (p != null && p.CanWrite) { p.SetValue(target, Convert(value, p.PropertyType)); return; }
            }
            Debug.LogWarning("Scene: no field " + name + " on " + target.GetType().Name);
        }

        /// <summary>A Scene.json value as the given type (see CONTRACT.md "Scene.json").</summary>
        static object Convert(JToken v, Type t)
        {
            if (v == null || v.Type == JTokenType.Null) return t.IsValueType ? Activator.CreateInstance(t) : null;
            if (t == typeof(string)) return (string)v;
            if (t.IsEnum) return v.Type == JTokenType.String ? Enum.Parse(t, (string)v, true) : Enum.ToObject(t, (long)v);
            if (t.IsPrimitive || t == typeof(decimal)) return v.ToObject(t);
            if (typeof(Object).IsAssignableFrom(t)) return Reference((string)v, t);
            Type element = ElementType(t);
            if (element != null)
            {
                var items = ((JArray)v).Select(x => Convert(x, element)).ToList();
                if (t.IsArray) { Array a = Array.CreateInstance(element, items.Count); for (int i = 0; i < a.Length; i++) a.SetValue(items[i], i); return a; }
                var list = (IList)Activator.CreateInstance(t);
                foreach (object x in items) list.Add(x);
                return list;
            }
            if (v is JObject obj)
            {
                object instance = Activator.CreateInstance(t, true);
                foreach (JProperty p in obj.Properties()) SetMember(instance, p.Name, p.Value);
                return instance;
            }
            return v.ToObject(t);
        }

        static Type ElementType(Type t)
        {
            if (t.IsArray) return t.GetElementType();
            return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
        }

        /// <summary>"/Root/Child" is that scene object, "prefab:Name" a prefab; the field's type picks the object or its component.</summary>
        static object Reference(string path, Type t)
        {
            GameObject go = null;
            if (path != null && path.StartsWith("prefab:"))
            {
                string[] parts = path.Substring(7).Split(new[] { '/' }, 2);
                if (prefabs.TryGetValue(parts[0], out GameObject p)) go = parts.Length > 1 ? p.transform.Walk(parts[1], false)?.gameObject : p;
            }
            else if (path != null)
            {
                string[] parts = path.TrimStart('/').Split(new[] { '/' }, 2);
                GameObject root = roots.FirstOrDefault(r => r.name == parts[0]);
                go = root == null || parts.Length == 1 ? root : root.transform.Walk(parts[1], false)?.gameObject;
            }
            object found = go == null ? null : t == typeof(GameObject) ? go : typeof(Component).IsAssignableFrom(t) ? go.GetComponent(t) : null;
            if (found == null) Debug.LogWarning("Scene: no " + t.Name + " at " + path);
            return found;
        }

        /// <summary>The fields Unity serializes: public or [SerializeField], not static, readonly or [NonSerialized], of a type it can store.</summary>
        internal static IEnumerable<FieldInfo> SerializedFields(Type type) { return FieldsOf(type, false); }

        /// <summary>What Instantiate copies: the serialized fields, and every field of a stand-in (its state stands for Unity's native state).</summary>
        internal static IEnumerable<FieldInfo> CopiedFields(Type type) { return FieldsOf(type, true); }

        static IEnumerable<FieldInfo> FieldsOf(Type type, bool allOfStubs)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Fields))
                    if (!f.IsInitOnly && (allOfStubs && t.Assembly == Stubs
                        || (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute)) && Storable(f.FieldType)))
                        yield return f;
        }

        static bool Storable(Type t)
        {
            t = ElementType(t) ?? t;
            return t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || IsPlainSerializable(t);
        }

        /// <summary>Gives every unset serialized field its value: a scene object of a game type, a blank placeholder, "", empty or new.</summary>
        static void Fill(object target, Type type, Queue<object> queue, int depth)
        {
            if (depth > 7) return;
            foreach (FieldInfo f in SerializedFields(type))
            {
                Type t = f.FieldType;
                object v = f.GetValue(target);
                if (v == null)
                {
                    object p = Placeholder(t, f.Name, queue, depth);
                    if (p != null) f.SetValue(target, p);
                }
                else if (IsPlainSerializable(t))
                {
                    Fill(v, t, queue, depth + 1);
                    if (t.IsValueType) f.SetValue(target, v);
                }
                else if (ElementType(t) is Type e && e.IsClass && IsPlainSerializable(e))
                    foreach (object item in (IEnumerable)v) if (item != null) Fill(item, e, queue, depth + 1);
            }
        }

        /// <summary>A [Serializable] class or struct of the game (not a Unity object, a primitive or an engine value type).</summary>
        static bool IsPlainSerializable(Type t)
        {
            return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsPrimitive && !t.IsEnum && t != typeof(string) && !typeof(Object).IsAssignableFrom(t)
                && !typeof(Delegate).IsAssignableFrom(t) && t.Assembly != Stubs && t.Assembly != typeof(object).Assembly;
        }

        static object Placeholder(Type t, string field, Queue<object> queue, int depth)
        {
            if (t == typeof(string)) return "";
            if (ElementType(t) != null) return Convert(new JArray(), t);
            // A null reference to a game component gets the matching component of the first scene
            // object that has one, and otherwise a new blank object named after the field; Unity
            // instead leaves an unassigned object reference null, so a scene that loads here
            // without errors can still give a NullReferenceException in Unity.
            if (typeof(Component).IsAssignableFrom(t) && t.Assembly != Stubs)
            {
                GameObject owner = Player.SceneObjects().FirstOrDefault(g => g.components.Any(c => t.IsInstanceOfType(c)));
                if (owner != null) return owner.components.First(c => t.IsInstanceOfType(c));
            }
            if (t == typeof(GameObject)) return Player.MakeBlank("(blank) " + field, null);
            if (t == typeof(Transform)) return Player.MakeBlank("(blank) " + field, null).transform;
            if (typeof(Component).IsAssignableFrom(t))
            {
                if (t.IsAbstract) return null;
                Component c = Player.MakeBlank("(blank) " + field, null).AddSilently(t, true);
                if (t.Assembly != Stubs) queue.Enqueue(c);
                return c;
            }
            if (typeof(Object).IsAssignableFrom(t))
            {
                if (t.IsAbstract || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) return null;
                var asset = (Object)Activator.CreateInstance(t, true);
                asset.name = "(blank) " + field;
                return asset;
            }
            if (t.IsClass && IsPlainSerializable(t) && t.GetConstructor(Type.EmptyTypes) != null)
            {
                object instance = Activator.CreateInstance(t);
                Fill(instance, t, queue, depth + 1);
                return instance;
            }
            return null;
        }
    }
}
