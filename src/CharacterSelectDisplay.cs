/*
 * Highlights the selected character in a row of select-screen entries. Whenever
 * Game.SelectedCharacterChanged fires, the entry at the chosen index is shown at full size in
 * white, and every other entry is shrunk to 80% and tinted grey. It listens only while enabled,
 * subscribing in OnEnable and unsubscribing in OnDisable.
 */
using UnityEngine;
using System.Collections.Generic;

public class CharacterSelectDisplay : MonoBehaviour
{
    #region inspector
    [SerializeField]
    private List<GameObject> characterObjects = new List<GameObject>();
    #endregion

    void OnEnable()
    {
        Game.SelectedCharacterChanged += SelectedCharacterChanged;
    }

    void OnDisable()
    {
        Game.SelectedCharacterChanged -= SelectedCharacterChanged;
    }

    void SelectedCharacterChanged(int index)
    {
        // Entries are matched to CharacterLibrary.CharacterList by position, so that list needs at
        // least as many items as characterObjects. An index outside the range leaves every entry
        // grey.
        for (int i = 0; i < characterObjects.Count; i++)
        {
            if (index == i)
            {
                characterObjects[i].transform.localScale = new Vector3(1f, 1f, 1f);
                // Only direct children are recoloured. A child named "Label" also has its text
                // reset to the character's display name on every change.
                foreach (Transform child in characterObjects[i].transform)
                {
                    if (child.gameObject.name == "Label")
                    {
                        child.gameObject.GetComponent<UILabel>().text = CharacterLibrary.CharacterList[i].displayName;
                    }
                    UISprite s = child.GetComponent<UISprite>();
                    if (s != null) s.color = Color.white;
                    UILabel l = child.GetComponent<UILabel>();
                    if (l != null) l.color = Color.white;
                }
            }
            else
            {
                characterObjects[i].transform.localScale = new Vector3(0.8f, 0.8f, 1f);
                foreach (Transform child in characterObjects[i].transform)
                {
                    if (child.gameObject.name == "Label")
                    {
                        child.gameObject.GetComponent<UILabel>().text = CharacterLibrary.CharacterList[i].displayName;
                    }
                    UISprite s = child.GetComponent<UISprite>();
                    if (s != null) s.color = Color.gray;
                    UILabel l = child.GetComponent<UILabel>();
                    if (l != null) l.color = Color.gray;
                }
            }
        }
    }
}
