// Stand-in for NGUI's EventDelegate (headless): a callback kept in a list and run when the list is executed.
using System.Collections.Generic;

public class EventDelegate
{
    public delegate void Callback();

    readonly Callback mCallback;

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
        foreach (var d in list.ToArray()) d.mCallback?.Invoke();
    }
}
