/*
 * Moves a pooled bullet and hands it back to EnemyController's pool. StartBullet turns the
 * bullet's local up axis toward a target and sets its Rigidbody velocity. LateUpdate returns the
 * bullet once it leaves the viewport or has flown for three seconds, not counting paused time, and
 * the pause handler parks and restores its velocity. Enemy bullets raise EnemyBulletHitPlayer when
 * they hit the character and go back to the pool when they hit shields or lasers.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(BoxCollider))]
[RequireComponent(typeof(UI2DSprite))]
public class BulletController : MonoBehaviour {

	[SerializeField] private float timeStarted; 
	[SerializeField] private bool bulletStarted;
	private float standardSpeed = 5.0f;

    private bool useTrailEffect;

    public static event System.Action<GameObject> EnemyBulletHitPlayer;

	// Use this for initialization
	void Start()
	{
		gameObject.SetActive(false);
		Game.gamePauseChanged += HandlegamePauseChanged;
	}

	void OnDestroy()
	{
		Game.gamePauseChanged -= HandlegamePauseChanged;
	}

	Vector3 prePauseVelocity = Vector3.zero;

	void HandlegamePauseChanged (bool isPaused)
	{
		if (isPaused) {
			prePauseVelocity = rigidbody.velocity;
			rigidbody.velocity = Vector3.zero;
		} else {
			rigidbody.velocity = prePauseVelocity;
			prePauseVelocity = Vector3.zero;
		}
	}

	void OnEnable () {

		rigidbody.velocity = Vector3.zero;
		transform.rotation = Quaternion.identity;

	}

	/// <summary>
	/// Speed is bulletSpeed times standardSpeed, so 2 gives 10 units per second. The trail target
	/// is static, so only the latest bullet started with a trail is followed, and starting any
	/// bullet without one clears it.
	/// </summary>
	public void StartBullet(float bulletSpeed, Vector3 targetPosition, bool hasTrailEffect = false) 
	{
		SetRotationToTarget(targetPosition);
		rigidbody.velocity = transform.TransformDirection(Vector3.up) * (bulletSpeed * standardSpeed);
		transform.localScale = Vector3.one;
		bulletStarted = true;
		timeStarted = Time.time;

        if (hasTrailEffect)
        {
            SmokeTrailController.target = transform;
        }
        else
        {
            SmokeTrailController.target = null;
        }

	}

    public static GameObject trailEffect = null;

	/// <summary>
	/// VerticalAngle(up) is 0, so rot_z is the target's clockwise angle from +Y. It is negated
	/// because Euler z turns counterclockwise: diff (1,1) gives 45 and a rotation of -45, which
	/// points the up axis at the target.
	/// </summary>
	void SetRotationToTarget(Vector3 targetPosition)
	{
		Vector3 diff = targetPosition - transform.position;

		// get the angle
		float rot_z = Mathf.DeltaAngle(VerticalAngle(Vector3.up), VerticalAngle(diff));
		
		// rotation
		Quaternion rotation = Quaternion.Euler(0f, 0f, -rot_z);
		
		// rotate the object 
		transform.rotation = rotation;

	}

	void LateUpdate()
	{

		if(bulletStarted && !InScreenBounds())
		{
			bulletStarted = false;
			OnLeftScreenBounds();
		}

		if(Game.Paused)
		{
			// Each paused frame's time is added to timeStarted, so pauses don't count toward the
			// three-second life. A bullet started at t=0 and paused for 2 s returns at about t=5.
			timeStarted += Time.deltaTime;
		}

		if(Time.time - timeStarted > 3.0f)
		{
			bulletStarted = false;
			OnLeftScreenBounds();
		}

	}

	bool InScreenBounds()
	{
		Vector2 pos = Camera.main.WorldToViewportPoint(transform.position);
		
		if (pos.x < 0.0f || pos.x > 1.0f || pos.y < 0.0f || pos.y > 1.0f)
		{
			return false;
		}
		
		return true;
	}

	public float VerticalAngle(Vector3 direction) 
	{		
	    return Mathf.Atan2(direction.x, direction.y) * Mathf.Rad2Deg;	
	}
	
	public Vector3 PlayerPosition()
	{
		if(GamePlay.characterObject != null)
		{
			Vector3 position = GamePlay.cachedCharacter.position;

			//find the screen point of the bullet
			Vector3 screenPt = Camera.main.WorldToScreenPoint(position);     

			//offset the screen point slightly upward
			screenPt.y += GamePlay.characterSprite.height * 0.5f;
			
			//convert the screen point to an world point for our target
			return Camera.main.ScreenToWorldPoint(screenPt);
		}
		
		return Vector3.zero;
	}

	void OnLeftScreenBounds()
	{
		EnemyController.Instance.ReturnBulletToPool(gameObject);
	}
	
	void OnTriggerEnter(Collider other)
	{
		if(gameObject.tag == "EnemyBullet" && other.gameObject.tag == "Character")
		{
			bulletStarted = false;
            if(EnemyBulletHitPlayer != null)
            {
                EnemyBulletHitPlayer( gameObject );
            }
			
        }else if(gameObject.tag == "EnemyBullet" && (other.gameObject.tag == "Shield" || other.gameObject.tag == "Laser"))
		{
			bulletStarted = false;
			EnemyController.Instance.ReturnBulletToPool(gameObject);
		}
	}
}
