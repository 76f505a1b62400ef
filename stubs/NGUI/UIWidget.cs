// Stand-in for NGUI's UIRect and UIWidget (headless): a widget keeps its colour, alpha, size and depth.
using UnityEngine;

/// <summary>What TweenAlpha fades: a widget or a panel.</summary>
public abstract class UIRect : MonoBehaviour
{
    public abstract float alpha { get; set; }
}

public class UIWidget : UIRect
{
    public Color color = Color.white;
    public int depth;
    public int width = 100, height = 100;
    /// <summary>When set, SetDimensions also resizes the BoxCollider of this object.</summary>
    public bool autoResizeBoxCollider;

    public override float alpha { get => color.a; set => color.a = value; }

    public void SetDimensions(int w, int h)
    {
        width = w; height = h;
        if (!autoResizeBoxCollider) return;
        var box = GetComponent<BoxCollider>();
        if (box != null) box.size = new Vector3(w, h, box.size.z);
    }

    /// <summary>The widget's corners (centred on its transform) in world space.</summary>
    internal Vector3[] worldCorners
    {
        get
        {
            float x = width * 0.5f, y = height * 0.5f;
            return new[] { transform.TransformPoint(new Vector3(-x, -y, 0)), transform.TransformPoint(new Vector3(x, y, 0)),
                           transform.TransformPoint(new Vector3(-x, y, 0)), transform.TransformPoint(new Vector3(x, -y, 0)) };
        }
    }

    /// <summary>The widget's bounds in the local space of relativeParent.</summary>
    public Bounds CalculateBounds(Transform relativeParent)
    {
        var corners = worldCorners;
        for (int i = 0; i < corners.Length; i++) corners[i] = relativeParent.InverseTransformPoint(corners[i]);
        return NGUIMath.Enclose(corners);
    }
}
