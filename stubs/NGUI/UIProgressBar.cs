// Stand-in for NGUI's UIProgressBar and UISlider (headless): a value 0..1 that raises onChange when it changes.
using System.Collections.Generic;
using UnityEngine;

public class UIProgressBar : MonoBehaviour
{
    public UIWidget backgroundWidget;
    public List<EventDelegate> onChange = new List<EventDelegate>();
    [SerializeField] float mValue = 1f;

    public float value
    {
        get => mValue;
        set
        {
            float v = Mathf.Clamp(value, 0f, 1f);
            if (v == mValue) return;
            mValue = v;
            EventDelegate.Execute(onChange);
        }
    }
}

public class UISlider : UIProgressBar { }
