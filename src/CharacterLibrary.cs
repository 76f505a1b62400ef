/*
 * Holds the inspector-set list of Character entries (names, bio, cost, purchase id and images) in
 * a scene singleton and updates the character selection UI from it. RefreshSelectionObjects pairs
 * each selection texture with the character at the same index. It shows that object's "Lock" child
 * only for characters that are not owned.
 */
using System;
using System.Collections.Generic;

using UnityEngine;


[Serializable]
public class Character
{
	public string displayName;
	public string bio;
    public string MedalEarnedPhrase;
	public int cost;
	public string inAppPurchaseProductIdentifier;
	public Texture selectionImage;

	public Sprite previewSprite;
	public Sprite headshot;
}

public class CharacterLibrary : MonoBehaviour
{
	static private CharacterLibrary instance;
	static public CharacterLibrary Instance {
		get {

			if (instance == null) {
				instance = (CharacterLibrary)FindObjectOfType (typeof(CharacterLibrary));
			}

			return instance;
		}
	}

	/// <summary>
	/// The folder character bundles are downloaded to and loaded from.
	/// </summary>
	static public string DataPath {
		get {
			return Application.persistentDataPath;
		}
	}

	static public List<Character> CharacterList {
		get {
			return Instance.characterList;
		}
	}

	[SerializeField] private UITexture[] characterSelectionObjects;
	[SerializeField] private UI2DSprite characterSelectionPreview;
	[SerializeField] private List<Character> characterList = new List<Character> ();

	static public void RefreshSelectionObjects ()
	{
		var selectionObjs = Game.Characters.characterSelectionObjects;
		if (selectionObjs != null) {
			// Indices pair selection objects with CharacterList entries. The list therefore needs
			// at least as many entries as there are selection objects, and each object needs a
			// child named "Lock".
			for (int i = 0; i < selectionObjs.Length; i++) {
                selectionObjs[i].mainTexture = CharacterList[i].selectionImage;

				if (Game.CharacterOwned (i)) {
					selectionObjs [i].transform.FindChild ("Lock").gameObject.SetActive (false);
				} else {
					selectionObjs [i].transform.FindChild ("Lock").gameObject.SetActive (true);
				}
			}
		}
	}

    public GameObject characterPrefab;
}
