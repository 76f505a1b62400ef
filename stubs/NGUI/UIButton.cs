// Stand-in for NGUI's UIButton (headless): a click runs its onClick list; defaultColor colours its widget.
using System.Collections.Generic;
using UnityEngine;

public class UIButton : MonoBehaviour
{
    public List<EventDelegate> onClick = new List<EventDelegate>();
    Color mDefault = Color.white;

    /// <summary>The colour of the button at rest; setting it recolours the widget on this object.</summary>
    public Color defaultColor
    {
        get => mDefault;
        set { mDefault = value; var w = GetComponent<UIWidget>(); if (w != null) w.color = value; }
    }

    /// <summary>What NGUI calls on a tap.</summary>
    public void OnClick() { if (enabled) EventDelegate.Execute(onClick); }
}
