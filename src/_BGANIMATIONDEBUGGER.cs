using UnityEngine;

/// <summary>
/// Debug overlay for the background animation sync: shows the last sync text it was given. It is
/// found in the scene or created, so Instance is never null; without a label it shows nothing.
/// </summary>
public class _BGANIMATIONDEBUGGER : MonoBehaviour
{
	static _BGANIMATIONDEBUGGER instance;

	public static _BGANIMATIONDEBUGGER Instance {
		get {
			if (instance == null) {
				instance = FindObjectOfType<_BGANIMATIONDEBUGGER>();
				if (instance == null) {
					instance = new GameObject("_BGANIMATIONDEBUGGER").AddComponent<_BGANIMATIONDEBUGGER>();
				}
			}
			return instance;
		}
	}

	[SerializeField]
	UILabel label;

	public void SetExtraText(string text)
	{
		if (label != null) {
			label.text = text;
		}
	}
}
