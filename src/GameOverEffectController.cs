using System;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Plays the shock wave where a song event hit the floor: the GameOverEffect object grows from the
/// hit point and, on its way, blows up the character (or its shield) once no lives are left.
/// Started and finished are announced through the static events.
/// </summary>
public class GameOverEffectController : MonoBehaviour
{
	public static event Action gameOverEffectStarted;
	public static event Action gameOverEffectFinished;

	static GameOverEffectController instance;

	public static GameOverEffectController Instance {
		get {
			if (instance == null) {
				instance = FindObjectOfType(typeof(GameOverEffectController)) as GameOverEffectController;
			}
			return instance;
		}
	}

	// The wave: GameOverEffect, a trigger collider and the tag "GameOverEffect".
	[SerializeField]
	GameObject effectPrefab;
	[SerializeField]
	Transform effectParent;
	[SerializeField]
	float effectScale = 20f;
	[SerializeField]
	float effectTime = 1f;

	GameObject effect;

	void OnEnable()
	{
		Game.gamePauseChanged += HandlegamePauseChanged;
	}

	void OnDisable()
	{
		Game.gamePauseChanged -= HandlegamePauseChanged;
	}

	void HandlegamePauseChanged(bool isPaused)
	{
		if (effect == null) {
			return;
		}
		if (isPaused) {
			effect.transform.DOPause();
		} else {
			effect.transform.DOPlay();
		}
	}

	public void GameOverEffect(Vector3 position)
	{
		if (effect == null) {
			effect = Instantiate(effectPrefab) as GameObject;
			effect.transform.parent = effectParent;
		}
		// A new hit restarts the wave from its own point.
		effect.transform.DOKill();
		effect.transform.position = position;
		effect.transform.localScale = Vector3.zero;
		effect.SetActive(true);

		if (gameOverEffectStarted != null) {
			gameOverEffectStarted();
		}

		effect.transform.DOScale(effectScale, effectTime).SetEase(Ease.Linear).OnComplete(Finished);
	}

	void Finished()
	{
		effect.SetActive(false);
		if (gameOverEffectFinished != null) {
			gameOverEffectFinished();
		}
	}
}
