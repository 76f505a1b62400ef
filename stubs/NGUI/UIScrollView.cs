// Stand-in for NGUI's UIScrollView, UIDragScrollView and SpringPanel (headless): a clipped panel whose content moves.
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
    public enum Movement { Horizontal, Vertical, Unrestricted }

    public Movement movement = Movement.Horizontal;

    public bool canMoveHorizontally => movement != Movement.Vertical;
    public bool canMoveVertically => movement != Movement.Horizontal;

    /// <summary>Moves the panel so its content fits its clip area (or covers it when larger); true if it moved.</summary>
    public bool RestrictWithinBounds(bool instant)
    {
        var panel = GetComponent<UIPanel>();
        if (panel == null) return false;
        Bounds content = NGUIMath.CalculateRelativeWidgetBounds(transform);
        Vector2 c = panel.clipCenter + panel.clipOffset, half = panel.clipSize / 2f;
        Vector2 d = new Vector2(
            canMoveHorizontally ? Constrain(content.min.x, content.max.x, c.x - half.x, c.x + half.x) : 0f,
            canMoveVertically ? Constrain(content.min.y, content.max.y, c.y - half.y, c.y + half.y) : 0f);
        if (d.x * d.x + d.y * d.y < 0.0001f) return false;
        Vector3 target = transform.localPosition + new Vector3(d.x, d.y, 0f);
        if (instant) SpringPanel.MovePanel(transform, panel, target);
        else SpringPanel.Begin(gameObject, target, 13f);
        return true;
    }

    /// <summary>How far to shift content [min,max] so that it sits inside view [vmin,vmax] (or fills it when larger).</summary>
    static float Constrain(float min, float max, float vmin, float vmax)
    {
        if (max - min <= vmax - vmin) return min < vmin ? vmin - min : max > vmax ? vmax - max : 0f;
        return min > vmin ? vmin - min : max < vmax ? vmax - max : 0f;
    }
}

/// <summary>Lets dragging its object scroll the given scroll view.</summary>
public class UIDragScrollView : MonoBehaviour
{
    public UIScrollView scrollView;
}

/// <summary>Springs a panel's local position to a target over frames, keeping its clipped view in place.</summary>
public class SpringPanel : MonoBehaviour
{
    public delegate void OnFinished();

    public Vector3 target;
    public float strength = 10f;
    public OnFinished onFinished;

    public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
    {
        var sp = go.GetComponent<SpringPanel>();
        if (sp == null) sp = go.AddComponent<SpringPanel>();
        sp.target = pos;
        sp.strength = strength;
        sp.onFinished = null;
        sp.enabled = true;
        return sp;
    }

    void Update()
    {
        Vector3 pos = transform.localPosition;
        Vector3 next = pos + (target - pos) * Mathf.Clamp(strength * Time.unscaledDeltaTime, 0f, 1f);
        bool done = (target - next).sqrMagnitude < 0.0001f;
        MovePanel(transform, GetComponent<UIPanel>(), done ? target : next);
        if (done) { enabled = false; onFinished?.Invoke(); }
    }

    /// <summary>Moves the panel's transform and shifts its clip offset back, as NGUI scrolling does.</summary>
    internal static void MovePanel(Transform t, UIPanel panel, Vector3 pos)
    {
        Vector3 delta = pos - t.localPosition;
        t.localPosition = pos;
        if (panel != null) panel.clipOffset = new Vector2(panel.clipOffset.x - delta.x, panel.clipOffset.y - delta.y);
    }
}
