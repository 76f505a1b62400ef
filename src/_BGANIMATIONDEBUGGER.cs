using UnityEngine;

/// <summary>
/// Debug overlay for the background animation sync: shows the last sync text it was given. Instance
/// is the scene's one; without a label it shows nothing.
/// </summary>
public class _BGANIMATIONDEBUGGER : MonoBehaviour
{
	static _BGANIMATIONDEBUGGER instance;

	public static _BGANIMATIONDEBUGGER Instance {
		get {
			if (instance == null) {
				instance = FindObjectOfType<_BGANIMATIONDEBUGGER>();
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
