using UnityEngine;

/// <summary>
/// Moves the character: while a finger is on the screen during a battle, GamePlay.xPos follows its
/// world x. GamePlay stands the character at xPos on the floor and keeps its local x within
/// ±screenLimit.
/// </summary>
public class GamePlayNavigation : MonoBehaviour
{
	// In the stage's local pixels: half of the 720-pixel stage less a 60-pixel margin for the character.
	public static float screenLimit = 300f;

	void Update()
	{
		if (!GamePlay.GameInProgress || Game.Paused || Input.touchCount == 0) {
			return;
		}
		GamePlay.Instance.xPos = Camera.main.ScreenToWorldPoint(Input.GetTouch(0).position).x;
	}
}
