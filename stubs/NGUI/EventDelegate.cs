// Stand-in for NGUI's EventDelegate (headless): a callback, or a method the scene names on a target, kept in a list and run when the list is executed.
using System.Collections.Generic;
using UnityEngine;

public class EventDelegate
{
    public delegate void Callback();

    readonly Callback mCallback;
    // Set by the scene: the method sent by name to the target object (as SendMessage, so private methods are reached).
    GameObject mTarget;
    string mMethodName;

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
            else if (d.mTarget != null) d.mTarget.SendMessage(d.mMethodName);
        }
    }
}
