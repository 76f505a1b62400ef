// Stand-in for NGUI's NGUITools and NGUIMath (headless): child creation, UI sounds and widget bounds.
using System.Collections.Generic;
using UnityEngine;

public static class NGUITools
{
    static GameObject mSoundObject;

    /// <summary>A copy of the prefab under parent, with its local position, rotation and scale reset and the parent's layer.</summary>
    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        var go = (GameObject)Object.Instantiate(prefab);
        if (parent != null)
        {
            Transform t = go.transform;
            t.parent = parent.transform;
            t.localPosition = Vector3.zero;
            t.localRotation = Quaternion.identity;
            t.localScale = Vector3.one;
            go.layer = parent.layer;
        }
        return go;
    }

    /// <summary>Plays the clip once on an idle AudioSource of the shared "NGUI Sound" object (a new one when all are busy).</summary>
    public static void PlaySound(AudioClip clip, float volume = 1f, float pitch = 1f)
    {
        if (clip == null || volume <= 0.01f) return;
        if (mSoundObject == null) mSoundObject = new GameObject("NGUI Sound");
        AudioSource source = null;
        foreach (var s in mSoundObject.GetComponents<AudioSource>()) if (!s.isPlaying) { source = s; break; }
        if (source == null) source = mSoundObject.AddComponent<AudioSource>();
        source.clip = clip;
        source.volume = volume;
        source.pitch = pitch;
        source.Play();
    }

    /// <summary>The children of t that are active, in order.</summary>
    internal static List<Transform> ActiveChildren(Transform t)
    {
        var list = new List<Transform>();
        for (int i = 0; i < t.childCount; i++) { var c = t.GetChild(i); if (c.gameObject.activeSelf) list.Add(c); }
        return list;
    }
}

public static class NGUIMath
{
    /// <summary>World-space bounds of every active widget under t (t's position when there is none).</summary>
    public static Bounds CalculateAbsoluteWidgetBounds(Transform t) => WidgetBounds(t, null);

    /// <summary>Bounds of every active widget under t, in t's local space.</summary>
    internal static Bounds CalculateRelativeWidgetBounds(Transform t) => WidgetBounds(t, t);

    static Bounds WidgetBounds(Transform t, Transform space)
    {
        var points = new List<Vector3>();
        foreach (var w in t.GetComponentsInChildren<UIWidget>())
            if (w.enabled)
                foreach (var c in w.worldCorners) points.Add(space == null ? c : space.InverseTransformPoint(c));
        if (points.Count == 0) return new Bounds(space == null ? t.position : Vector3.zero, Vector3.zero);
        return Enclose(points.ToArray());
    }

    internal static Bounds Enclose(Vector3[] points)
    {
        Vector3 min = points[0], max = points[0];
        foreach (var p in points)
        {
            min = new Vector3(System.MathF.Min(min.x, p.x), System.MathF.Min(min.y, p.y), System.MathF.Min(min.z, p.z));
            max = new Vector3(System.MathF.Max(max.x, p.x), System.MathF.Max(max.y, p.y), System.MathF.Max(max.z, p.z));
        }
        return new Bounds((min + max) * 0.5f, max - min);
    }
}
