/*
 * Keeps a UIPanel's clip offset from exceeding the screen width, checking in whichever single
 * Unity callback resizeEvent selects. Only x is capped and y is kept. For example, on a
 * 1080-pixel-wide screen an x offset of 1500 becomes 1080, while 900 is left unchanged.
 */
using UnityEngine;

[RequireComponent(typeof(UIPanel))]
public class UIPanelClipScreenWidth : MonoBehaviour
{
	private UIPanel myPanel = null;

	[System.Serializable]
	public enum ResizeOn { OnStart, OnEnable, OnUpdate, OnFixedUpdate, OnLateUpdate };

	[SerializeField]
	public ResizeOn resizeEvent = ResizeOn.OnUpdate;

	private void Awake()
	{
		myPanel = GetComponent<UIPanel>();
	}

	/// <summary>
	/// The OnEnable and OnStart choices check only at those moments, so a later change in screen
	/// width is not caught; the per-frame choices recheck every frame.
	/// </summary>
	private void OnEnable()
	{
        if( resizeEvent == ResizeOn.OnEnable && myPanel != null)
        {
			if (myPanel.clipOffset.x > Screen.width)
			{
				myPanel.clipOffset = new Vector2(Screen.width, myPanel.clipOffset.y);
			}
        }
	}

	private void Start()
	{
		if(resizeEvent == ResizeOn.OnStart && myPanel != null)
		{
			if (myPanel.clipOffset.x > Screen.width)
			{
				myPanel.clipOffset = new Vector2(Screen.width, myPanel.clipOffset.y);
			}
		}
	}

	private void Update()
	{
        if (resizeEvent == ResizeOn.OnUpdate && myPanel != null)
        {
			if (myPanel.clipOffset.x > Screen.width)
			{
				myPanel.clipOffset = new Vector2(Screen.width, myPanel.clipOffset.y);
			}
        }
	}

	private void FixedUpdate()
	{
        if (resizeEvent == ResizeOn.OnFixedUpdate && myPanel != null)
        {
			if (myPanel.clipOffset.x > Screen.width)
			{
				myPanel.clipOffset = new Vector2(Screen.width, myPanel.clipOffset.y);
			}
        }
	}

	private void LateUpdate()
	{
        if (resizeEvent == ResizeOn.OnLateUpdate && myPanel != null)
        {
			if (myPanel.clipOffset.x > Screen.width)
			{
				myPanel.clipOffset = new Vector2(Screen.width, myPanel.clipOffset.y);
			}
        }
	}
}
