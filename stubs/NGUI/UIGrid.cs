// Stand-in for NGUI's UIGrid and UITable (headless): they lay their active children out in cells or rows.
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
    public enum Arrangement { Horizontal, Vertical }

    public Arrangement arrangement;
    public float cellWidth = 200f, cellHeight = 200f;
    /// <summary>Cells per line before wrapping; 0 = one line.</summary>
    public int maxPerLine;
    /// <summary>Set to lay the children out on the next Update.</summary>
    public bool repositionNow;

    void Start() { Reposition(); }

    void Update() { if (repositionNow) { repositionNow = false; Reposition(); } }

    /// <summary>Places the active children in order: along the arrangement, wrapping every maxPerLine.</summary>
    public void Reposition()
    {
        int i = 0;
        foreach (Transform child in NGUITools.ActiveChildren(transform))
        {
            int along = maxPerLine > 0 ? i % maxPerLine : i, across = maxPerLine > 0 ? i / maxPerLine : 0;
            var p = child.localPosition;
            child.localPosition = arrangement == Arrangement.Horizontal
                ? new Vector3(along * cellWidth, -across * cellHeight, p.z)
                : new Vector3(across * cellWidth, -along * cellHeight, p.z);
            i++;
        }
    }
}

public class UITable : MonoBehaviour
{
    public Vector2 padding;
    /// <summary>Set to lay the children out on the next Update.</summary>
    public bool repositionNow;

    void Update() { if (repositionNow) { repositionNow = false; Reposition(); } }

    /// <summary>Stacks the active children downwards, each below the widgets of the one before.</summary>
    public void Reposition()
    {
        float y = 0f;
        foreach (Transform child in NGUITools.ActiveChildren(transform))
        {
            Bounds b = NGUIMath.CalculateRelativeWidgetBounds(child);
            var p = child.localPosition;
            child.localPosition = new Vector3(p.x, y - b.max.y - padding.y, p.z);
            y -= b.size.y + padding.y * 2f;
        }
    }
}
