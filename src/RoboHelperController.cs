/*
 * Moves a helper that trails the player character and fires at enemies as they activate. While
 * enabled it listens to Enemy.DidActivate; each activation starts a coroutine that waits the given
 * delay, takes a bullet from EnemyController, places it at the helper, aims it at the enemy and
 * plays a shot sound. Update moves the helper only when the robo shooter is owned and enabled, a
 * character exists and the game is not paused.
 */
using UnityEngine;
using System.Collections;

public class RoboHelperController : MonoBehaviour
{
	float lastShotTime;

	[SerializeField]
	float smoothDelta = 6f;

	[SerializeField]
	Vector3 offsetPosition = Vector3.zero;

	Vector3 targetPosition = Vector3.zero;

	void OnEnable()
	{
		Enemy.DidActivate += ShootEnemy;
	}

	void OnDisable()
	{
		// Enemy.DidActivate is static, so without removing the handler a disabled helper would
		// keep receiving activations.
		Enemy.DidActivate -= ShootEnemy;
	}

	void ShootEnemy(GameObject enemyObj, float delay)
	{
		StartCoroutine (DoShoot (enemyObj, delay));
	}

	IEnumerator DoShoot(GameObject enemyObj, float delay)
	{
		lastShotTime = Time.time;

		if (delay > 0)
			yield return new WaitForSeconds (delay);

		Debug.Log ("ROBOSHOOTER: Enemy Activated! I'm taking it out!", enemyObj);

		Debug.Log ("Bang Bang!!");
		// Shoot
		var bullet = EnemyController.Instance.GetAvailableBullet (true);
		if (bullet != null) {
			bullet.name = "ROBO BULLET";
			bullet.tag = "RoboBullet";
			bullet.layer = LayerMask.NameToLayer ("PlayerBullet");

			BulletController bc = bullet.GetComponent<BulletController> ();

			bullet.transform.position = transform.position;
			bullet.GetComponent<UI2DSprite> ().flip = UIBasicSprite.Flip.Nothing;
			bullet.GetComponent<UI2DSprite>().SetDimensions(32,32);

			bc.StartBullet (2.0f, enemyObj.transform.position, true);
			AudioManager.Instance.PlaySound (AudioManager.Sounds.RoboShoot);
		}
		yield return null;
	}


	void Update () {
		if (!Game.HasRoboShooter || !Game.IsRoboShooterEnabled || GamePlay.characterObject == null || Game.Paused)
			return;

		// Follow the character
		Vector3 followOffset = offsetPosition;
		// Check to see if he's on right side of screen
		Vector3 screenPoint = Camera.main.WorldToViewportPoint(GamePlay.characterObject.transform.position);
		bool nearRightEdge = screenPoint.x > 0.90f;
		if (nearRightEdge)
		{
			followOffset.x = -Mathf.Abs (followOffset.x);
		}

		targetPosition = GamePlay.characterObject.transform.position + followOffset;

		// Position is the x position of the character + offset 
		transform.position = Vector3.Lerp (transform.position, targetPosition, smoothDelta * Time.deltaTime);

		// Clamp position so he doesnt go off screen
		Vector3 minWorld = Camera.main.ViewportToWorldPoint(new Vector3(0.05f,0,0));
		Vector3 maxWorld = Camera.main.ViewportToWorldPoint(new Vector3(0.95f,0,0));
		// Only x is clamped, to 5–95% of the viewport width; z is forced to 0.
		transform.position = new Vector3 (Mathf.Clamp (transform.position.x, minWorld.x, maxWorld.x), transform.position.y, 0f);
	}
}
