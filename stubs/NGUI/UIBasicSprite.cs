// Stand-in for NGUI's UIBasicSprite, UISprite, UI2DSprite and UITexture (headless): they keep what they show and how.
using UnityEngine;

public abstract class UIBasicSprite : UIWidget
{
    public enum Type { Simple, Filled }
    public enum Flip { Nothing, Horizontally }
    public enum FillDirection { Horizontal }

    public Type type;
    public Flip flip;
    public FillDirection fillDirection;
    /// <summary>How much of a Filled sprite shows, 0..1.</summary>
    public float fillAmount = 1f;
}

public class UISprite : UIBasicSprite { }

public class UI2DSprite : UIBasicSprite
{
    public Sprite sprite2D;
}

public class UITexture : UIBasicSprite
{
    public Texture mainTexture;
    public Rect uvRect = new Rect(0f, 0f, 1f, 1f);
}
