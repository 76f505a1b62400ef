// Stand-in for NGUI's EventDelegate (headless): a callback, or a method the scene names on a target, kept in a list and run when the list is executed.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public class EventDelegate
{
    public delegate void Callback();

    readonly Callback mCallback;
    // Set by the scene: the method sent by name to the target object (as SendMessage, so private methods are reached).
    GameObject mTarget;
    string mMethodName;
    // Set by the scene: the method's arguments, each read from a field or property of a scene object's components.
    Parameter[] mParameters;

    public class Parameter
    {
        public GameObject obj;
        public string field;

        public object value
        {
            get
            {
                const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                foreach (Component c in obj.GetComponents<Component>())
                {
                    if (c.GetType().GetField(this.field, all) is FieldInfo f) return f.GetValue(c);
                    if (c.GetType().GetProperty(this.field, all) is PropertyInfo p) return p.GetValue(c);
                }
                return null;
            }
        }
    }

    EventDelegate() { }

    public EventDelegate(Callback call) { mCallback = call; }

    public static EventDelegate Add(List<EventDelegate> list, Callback callback)
    {
        var d = new EventDelegate(callback);
        list.Add(d);
        return d;
    }

    /// <summary>Runs every callback of the list (the list may change meanwhile).</summary>
    public static void Execute(List<EventDelegate> list)
    {
        if (list == null) return;
        foreach (var d in list.ToArray())
        {
            if (d.mCallback != null) d.mCallback();
            else if (d.mTarget != null && d.mParameters != null) d.Invoke();
            else if (d.mTarget != null) d.mTarget.SendMessage(d.mMethodName);
        }
    }

    /// <summary>Calls the named method of the target's scripts with the parameters' current values, as a message is called.</summary>
    void Invoke()
    {
        object[] args = mParameters.Select(p => p.value).ToArray();
        foreach (MonoBehaviour mb in mTarget.GetComponents<MonoBehaviour>())
        {
            MethodInfo m = mb.GetType().GetMethod(mMethodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (m != null && m.GetParameters().Length == args.Length) { Player.Call(mb, m, args); return; }
        }
    }
}
