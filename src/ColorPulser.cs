using DG.Tweening;
using UnityEngine;

public class ColorPulser : MonoBehaviour
{
    #region private

    /// <summary>
    /// Pushes currentColor onto the UITexture every LateUpdate while canTween is true.
    /// </summary>
    Color currentColor = Color.white;
    Color stopColor = Color.white;
    Color FROM;
    Color TO;
    float TIME;
    UITexture tex;
    bool canTween;
    #endregion

    void Start()
    {
        tex = gameObject.GetComponent<UITexture>();
    }

    public void StartPulse(Color from, Color to, float t)
    {
        canTween = true;
        transform.DOKill();
        FROM = from;
        TO = to;
        TIME = t;
        stopColor = from;
    }

    public void StopPulse()
    {
        transform.DOKill();
        // The colour is restored to the pulse's starting colour and written here, since with
        // canTween false LateUpdate no longer writes it to the texture.
        currentColor = stopColor;
        canTween = false;
        if (tex != null)
        {
            tex.color = currentColor;
        }
    }

    void ReversePulse()
    {
        StartPulse(TO, FROM, TIME);
    }

    void OnColorUpdated(Color color)
    {
        currentColor = color;
    }

    void LateUpdate()
    {
        if (tex != null && canTween)
        {
            tex.color = currentColor;
        }
    }
}
