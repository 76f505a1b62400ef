using UnityEngine;

public class GameOverEffect : MonoBehaviour
{
	public static event System.Action characterDestroyed;  //Event for when the character is destroyed

	void LateUpdate()   //Fix the sprites pixel perfect
	{
		// Rounds scale to whole numbers each frame after animation, and z is always 1; a scale of
		// 0.4 becomes 0 and hides the sprite.
		transform.localScale = new Vector3(Mathf.RoundToInt(transform.localScale.x), Mathf.RoundToInt(transform.localScale.y), 1);
	}
	
	//If the character, a shield or a laser hits this, activate the explosion
	void OnTriggerEnter(Collider other)
	{
		if (other.gameObject.tag == "Character")
		{
			//Play the explosion effect
			EnemyController.Instance.ActivatePlayerDeathPrefab (other.gameObject.transform.position);
			// The explosion always plays, but the event fires only once lives reach zero.
			if(GamePlay.lives > 0)
				return;
			if (characterDestroyed != null)
				characterDestroyed();
		}
		else if (other.gameObject.tag == "Shield" || other.gameObject.tag == "Laser")
		{
			//Play the explosion effect
			EnemyController.Instance.ActivatePlayerDeathPrefab (other.gameObject.transform.position);
			if(GamePlay.lives > 0)
				return;
			if (characterDestroyed != null)
				characterDestroyed();
			// Reached only when no lives remain, since the check above returns first.
			GamePlay.shieldActive=false;
			other.gameObject.SetActive(false);
		}
	}
}
