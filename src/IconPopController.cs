using System.Collections;
using UnityEngine;

/// <summary>
/// Pops a bonus icon from the level's icon atlas over the character when a song event that
/// carries one is collected: it fades in, holds for the given time and fades out.
/// </summary>
public class IconPopController : MonoBehaviour
{
	static IconPopController instance;

	public static IconPopController Instance {
		get {
			if (instance == null) {
				instance = FindObjectOfType(typeof(IconPopController)) as IconPopController;
			}
			return instance;
		}
	}

	[SerializeField]
	UITexture icon;

	void Start()
	{
		icon.alpha = 0f;
	}

	public void StartDisplay(string iconName, float displayTime)
	{
		AtlasReader.Icon iconData = GamePlay.Instance.GetIconData(iconName);
		if (iconData == null) {
			Debug.LogError("IconPop: no icon named " + iconName + " in the level's atlas.");
			return;
		}
		icon.mainTexture = GamePlay.Instance.GetIconAtlas();
		icon.uvRect = iconData.UVRect;
		// A new pop replaces one still showing.
		StopAllCoroutines();
		StartCoroutine(Display(displayTime));
	}

	IEnumerator Display(float displayTime)
	{
		if (GamePlay.characterObject != null) {
			transform.position = GamePlay.cachedCharacter.position + Vector3.up * 0.5f;
		}
		TweenAlpha.Begin(icon.gameObject, 0.25f, 1f);
		yield return new WaitForSeconds(0.25f + displayTime);
		TweenAlpha.Begin(icon.gameObject, 0.25f, 0f);
	}
}
