// Stand-in for NGUI's UI2DSpriteAnimation (headless): steps the UI2DSprite on its object through frames while enabled.
using UnityEngine;

public class UI2DSpriteAnimation : MonoBehaviour
{
    public int framesPerSecond = 30;
    public bool loop = true;
    public Sprite[] frames;

    int mIndex;
    float mUpdate;
    UI2DSprite mSprite;

    void OnEnable() { mIndex = 0; mUpdate = 0f; Show(); }

    void Update()
    {
        if (frames == null || frames.Length == 0 || framesPerSecond <= 0) return;
        mUpdate += Time.deltaTime;
        float step = 1f / framesPerSecond;
        while (mUpdate >= step)
        {
            mUpdate -= step;
            if (mIndex + 1 < frames.Length) mIndex++;
            else if (loop) mIndex = 0;
            else { enabled = false; break; }
        }
        Show();
    }

    void Show()
    {
        if (frames == null || frames.Length == 0) return;
        if (mIndex >= frames.Length) mIndex = 0;
        if (mSprite == null) mSprite = GetComponent<UI2DSprite>();
        if (mSprite != null) mSprite.sprite2D = frames[mIndex];
    }
}
