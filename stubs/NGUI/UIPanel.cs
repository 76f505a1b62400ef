// Stand-in for NGUI's UIPanel and UIRoot (headless): a panel keeps its alpha and its clip region and offset.
using UnityEngine;

public class UIPanel : UIRect
{
    float mAlpha = 1f;
    public override float alpha { get => mAlpha; set => mAlpha = Mathf.Clamp(value, 0f, 1f); }

    /// <summary>Clip area centre and size in the panel's local space; the centre is moved by clipOffset.</summary>
    public Vector2 clipCenter, clipSize = new Vector2(300f, 400f);
    public Vector2 clipOffset;

    public Transform cachedTransform => transform;
    public GameObject cachedGameObject => gameObject;
}

/// <summary>The root of the widgets; nothing of it is used but its presence.</summary>
public class UIRoot : MonoBehaviour { }
