// Stand-in for NGUI's UITweener, TweenAlpha, TweenColor and TweenScale (headless): from -> to over duration while enabled, then onFinished.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
    public float duration = 1f;
    public float delay;
    /// <summary>Runs on unscaled time (true, as in NGUI) or on game time.</summary>
    public bool ignoreTimeScale = true;
    public List<EventDelegate> onFinished = new List<EventDelegate>();

    float mFactor, mWait;

    public void AddOnFinished(EventDelegate.Callback del) => EventDelegate.Add(onFinished, del);

    /// <summary>Writes the value at factor 0..1 (from -> to) to the target.</summary>
    protected abstract void OnUpdate(float factor);

    /// <summary>Gets or adds the tweener of this type on go and runs it from the start, without the callbacks of an earlier run; a zero duration lands at once.</summary>
    protected static T Begin<T>(GameObject go, float duration) where T : UITweener
    {
        var tw = go.GetComponent<T>();
        if (tw == null) tw = go.AddComponent<T>();
        tw.onFinished.Clear();
        tw.duration = duration;
        tw.mFactor = 0f;
        tw.mWait = tw.delay;
        tw.enabled = true;
        return tw;
    }

    /// <summary>Lands at once when the duration is zero (after the caller set the values).</summary>
    protected void FinishIfInstant() { if (duration <= 0f) { OnUpdate(1f); Finish(); } }

    void Update()
    {
        float dt = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
        if (mWait > 0f) { mWait -= dt; if (mWait > 0f) return; dt = -mWait; mWait = 0f; }
        mFactor = duration > 0f ? Mathf.Clamp(mFactor + dt / duration, 0f, 1f) : 1f;
        OnUpdate(mFactor);
        if (mFactor >= 1f) Finish();
    }

    void Finish() { enabled = false; EventDelegate.Execute(onFinished); }
}

/// <summary>Fades the widget or panel on its object.</summary>
public class TweenAlpha : UITweener
{
    public float from = 1f, to = 1f;

    protected override void OnUpdate(float f) { var r = GetComponent<UIRect>(); if (r != null) r.alpha = Mathf.Lerp(from, to, f); }

    public static TweenAlpha Begin(GameObject go, float duration, float alpha)
    {
        var tw = Begin<TweenAlpha>(go, duration);
        var r = go.GetComponent<UIRect>();
        tw.from = r != null ? r.alpha : 1f;
        tw.to = alpha;
        tw.FinishIfInstant();
        return tw;
    }
}

/// <summary>Colours the widget on its object.</summary>
public class TweenColor : UITweener
{
    public Color from = Color.white, to = Color.white;

    protected override void OnUpdate(float f) { var w = GetComponent<UIWidget>(); if (w != null) w.color = new Color(Mathf.Lerp(from.r, to.r, f), Mathf.Lerp(from.g, to.g, f), Mathf.Lerp(from.b, to.b, f), Mathf.Lerp(from.a, to.a, f)); }

    public static TweenColor Begin(GameObject go, float duration, Color color)
    {
        var tw = Begin<TweenColor>(go, duration);
        var w = go.GetComponent<UIWidget>();
        tw.from = w != null ? w.color : Color.white;
        tw.to = color;
        tw.FinishIfInstant();
        return tw;
    }
}

/// <summary>Scales its object's transform.</summary>
public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one, to = Vector3.one;

    protected override void OnUpdate(float f) => transform.localScale = from + (to - from) * f;

    public static TweenScale Begin(GameObject go, float duration, Vector3 scale)
    {
        var tw = Begin<TweenScale>(go, duration);
        tw.from = go.transform.localScale;
        tw.to = scale;
        tw.FinishIfInstant();
        return tw;
    }
}
