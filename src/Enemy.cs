/*
 * Drives a pooled enemy through fade-in, activation, per-type behaviour and death. A spawner calls
 * StartEnemy with type data and sprite frames, which resets the fields, starts any movement tween
 * chain through InitStates and sets initialized once the fade-in tween ends. Update then steps a
 * three-state machine: Inactive raises DidActivate and enables collision after activateTime,
 * Active runs timed shots or a nuke drop by type, and Dying fades out and returns the object to
 * the pool. Hits come in through OnSubTriggerEnter, which lowers health, refreshes the armour
 * overlay and checks for death, while the pause event pauses and resumes the transform tweens.
 */
using UnityEngine;
using System;
using DG.Tweening;

[RequireComponent(typeof(Collider))]
[RequireComponent(typeof(UI2DSpriteAnimation))]
public class Enemy : MonoBehaviour {

	/// <summary>
	/// Raised once per spawn, shortly before the enemy turns Active; the float argument is 0.5 for
	/// nuke types and 0 for all others.
	/// </summary>
	public static event Action<GameObject,float> DidActivate;
	
	public EnemyType enemyType = EnemyType.BUZZSAW;
	public int health = 1;
	public int maxHealth = 1;
	public Vector2 size;
	public float movementSpeed;
	public bool allowMovement;
	
	// animation stuff
	public float activateTime;
	private UI2DSpriteAnimation spAnim;
	private UI2DSprite sp;
	public Sprite[] inactiveFrames;
	public Sprite[] activeFrames;
	
	// bullet stuff
	public float bulletSpeed;
	public float shotDelay;

	// nuke stuff
	public float falloutTime;
	public float explosionDelay;
	public Vector2 explosionSize;	
	
	// which block does this enemy belong to
	public int myEnemyBlock;
	/// <summary>
	/// StartEnemy sets Inactive, DoStateControl moves it to Active, and CheckForDeath sets Dying.
	/// </summary>
	public State state;
	
	// armor
	private GameObject myArmor;
	private UI2DSprite myArmorSprite;
	
	
	/// <summary>
	/// Gates DoStateControl: false during setup and until the fade-in tween ends, and cleared again
	/// once the Dying case runs.
	/// </summary>
	private bool initialized;
	/// <summary>
	/// Time.time when the fade-in ended; the activation waits in DoStateControl count from here.
	/// </summary>
	private float startEnemyTime;
	private Tweener tweenComponent;
	private float nextShootAtPlayerTime;
	/// <summary>
	/// Flips between spawnLocation and a point 0.01 above it so a buzzsaw that cannot move keeps a
	/// short tween loop running.
	/// </summary>
	private Vector3 lastVirtualWaypoint = Vector3.zero;
	private Vector3 spawnLocation = Vector3.zero;
	private bool droppingNuke;
	private bool activationRaised;
	/// <summary>
	/// Zero means no Move chain has started since StartEnemy, so TryMovement cannot start a second
	/// chain.
	/// </summary>
	private float lastMoveTime;
	
	private void OnEnable(){
		sp = GetComponent<UI2DSprite>();
		spAnim = GetComponent<UI2DSpriteAnimation>();
		// A child named "Armor" must exist, or the .gameObject access throws.
		myArmor = this.transform.FindChild("Armor").gameObject;
		myArmorSprite = myArmor.GetComponent<UI2DSprite>();
		Game.gamePauseChanged += HandlegamePauseChanged;
	}
	
	private void OnDisable(){
		// Clears frames and kills transform tweens so a pooled object keeps no sprites or running
		// moves while inactive.
		activeFrames = null;
		inactiveFrames = null;
		spAnim.frames = null;
		sp.sprite2D = null;
		transform.DOKill();
		Game.gamePauseChanged -= HandlegamePauseChanged;
	}
	
	private void OnDestroy(){
		activeFrames = null;
		inactiveFrames = null;
		spAnim.frames = null;
		sp.sprite2D = null;
		transform.DOKill();
		Game.gamePauseChanged -= HandlegamePauseChanged;
	}
	
	private void HandlegamePauseChanged(bool isPaused)
	{
		if(isPaused){
			transform.DOPause();
		} else {
			
			// for some reason elements can make it into the pool faster than OnDisable is being fired.
			// check for null instance (i.e. item already made it into the pool) before accessing...
			if(transform != null){
				transform.DOPlay();
			}
		}
	}
	
	private void UpdateArmor(){
		if(myArmor != null){
			if(health > 1){
				// Shown on an armour refresh after a hit, not at spawn.
				if(health < maxHealth){
					EnemyController.Instance.HitAt(this.transform.position, 3.0f);
				}
				myArmor.SetActive(true);
				if(myArmorSprite != null){
					Color newColor = myArmorSprite.color;
					// Opacity follows remaining health, minus 0.2: at 3 of 3 it is 0.8, and at 2
					// of 3 about 0.47. At 1 health the armour is hidden.
					newColor.a = (float)health/maxHealth - 0.2f;
					myArmorSprite.color = newColor;
				}
			} else {
				myArmor.SetActive(false);
			}
		}
	}
	
	public void StartEnemy(Vector3 worldPosition, EnemyTypeData typeData, Sprite[] activeAnimFrames, Sprite[] inactiveAnimFrames, int blockIndex){
		
		// Cleared first so Update does nothing while the object is being reset.
		initialized = false;
		sp.color = Color.white;
		health = typeData.health;
		maxHealth = health;
		// Health equals maxHealth here, so the hit effect in UpdateArmor is skipped.
		UpdateArmor();
		TweenAlpha.Begin(this.gameObject, 1f, 1f).from = 0f;
		myEnemyBlock = blockIndex;
		this.transform.position = worldPosition;
		spawnLocation = worldPosition;
		sp.alpha = 0f;
		// Collision stays off until DoStateControl activates the enemy.
		this.collider.enabled = false;
		lastMoveTime = 0f;
		droppingNuke = false;
		activationRaised = false;
		
		enemyType = typeData.enemyType;
		allowMovement = typeData.allowMovement;
		movementSpeed = typeData.movementSpeed;
		size = typeData.size;
		activateTime = typeData.activateTime;
		falloutTime = typeData.falloutTime;
		explosionDelay = typeData.explosionDelay;
		explosionSize = typeData.explosionSize;
		
		
		bulletSpeed = typeData.bulletSpeed;
		shotDelay = typeData.shotDelay;
		
		// With the robo shooter, the first shot waits shotDelay plus activateTime: at t=10 with
		// shotDelay 2 and activateTime 1 it is due at 13. Otherwise 0 makes the first check after
		// activation fire at once.
		nextShootAtPlayerTime = Game.HasRoboShooter ? Time.time + shotDelay + activateTime : 0;
		Debug.Log("NEXT SHOT TIME SET TO: " + nextShootAtPlayerTime +" CURRENT TIME IS: " + Time.time);
		activeFrames = activeAnimFrames;
		inactiveFrames = inactiveAnimFrames;
		state = State.Inactive;
		InitStates();
	}
	
	private void Update(){
		DoStateControl();
	}
	
	private void InitStates(){
		
		// Kills tweens left from the object's previous use in the pool before new ones start.
		transform.DOKill();
		// Nuke types get their movement from Drop once they are Active, not here.
		if(enemyType != EnemyType.NUKE && enemyType != EnemyType.NUKEFAST){
			if(allowMovement || enemyType == EnemyType.BUZZSAW){
				TryMovement();
			}
		}
		sp.SetDimensions((int)size.x,(int)size.y);
		spAnim.frames = inactiveFrames;
		
		TweenAlpha t = TweenAlpha.Begin(gameObject, 0.5f, 1f);
		t.from = 0f;
		t.AddOnFinished(
			()=>{
				spAnim.frames = activeFrames;
				startEnemyTime = Time.time;
				initialized = true;			
			}
		);
	}
	
	private void DoStateControl(){

		if(!initialized){
			return;
		}
		
		if(Game.Paused){
			return;
		}
	
		switch(state){
			case State.Inactive:
				
				// The 0.75s lead before activation gives DidActivate listeners a warning window;
				// this fires once, 0.25s before the switch to Active at 0.5s. A zero startEnemyTime
				// skips both waits and activates on the first initialized frame.
				if(!activationRaised && (startEnemyTime == 0 || Time.time - startEnemyTime > activateTime-0.75f)){
					activationRaised = true;
					if(DidActivate != null){
						DidActivate(gameObject, (enemyType == EnemyType.NUKE || enemyType == EnemyType.NUKEFAST) ? 0.5f : 0f);
					}
				}
				
				// With activateTime 2, the enemy turns Active once more than 1.5s have passed
				// since the fade-in ended.
				if(startEnemyTime == 0 || Time.time - startEnemyTime > activateTime-0.5f){
					state = State.Active;
					
					// Only buzzsaws get a solid collider; every other type keeps its collider
					// disabled and set as a trigger.
					if(enemyType == EnemyType.BUZZSAW){
						this.collider.enabled = true;
						this.collider.isTrigger = false;
					} else {
						this.collider.enabled = false;
						this.collider.isTrigger = true;
					}
				}
				break;
			case State.Active:				
				PerformActiveActions();
				break;
			case State.Dying:
				// Clearing initialized makes this case run once; the 2.5s fade then hands the
				// object back to the pool.
				initialized = false;
				this.collider.enabled = false;
				sp.color = Color.red;
				
				TweenAlpha t = TweenAlpha.Begin(gameObject, 2.5f, 0f);
				t.from = 1f;
				t.AddOnFinished(
					()=>{
						EnemyController.Instance.ReturnToEnemyPool(gameObject);
					}
				);				
				break;
		}
	}
	
	private void OnSubTriggerEnter(Collider other){
		// HyperBlast and RoboBullet kill outright, while PlayerBullet and Laser cost one health
		// each. Example: at 3 health a PlayerBullet leaves 2, the armour stays visible and the
		// bullet is pooled; at 2 health the next hit leaves 1, the armour hides, and the bullet is
		// not pooled here.
		if(other.gameObject.tag == "PlayerBullet" || other.gameObject.tag == "RoboBullet" || other.gameObject.tag == "HyperBlast" || other.gameObject.tag == "Laser"){
			if(other.gameObject.tag == "HyperBlast" || other.gameObject.tag == "RoboBullet"){
				health = 0;
				if(other.gameObject.tag == "RoboBullet"){
					EnemyController.Instance.ReturnBulletToPool(other.gameObject);
				}
			} else {
				TakeDamage();
			}
			UpdateArmor();
			// A bullet is only taken back here while the armour is still showing after the
			// refresh.
			if(myArmor != null && myArmor.activeInHierarchy){
				EnemyController.Instance.ReturnBulletToPool(other.gameObject);
			}
			CheckForDeath();
		}
	}
	
	
	
	
	
	
	
	
	public void TakeDamage(){
		health--;
	}
	
	public void CheckForDeath(){
		if(health <= 0){
			// Sets Dying, spawns the death effect and sound, then deactivates the object and
			// counts the kill.
			state = State.Dying;
			EnemyController.Instance.ActivateEnemyDeathPrefab(transform.position);
			EnemyController.Instance.PlaySound(EnemyController.Sounds.EnemyDeath);
			gameObject.SetActive(false);
			GamePlay.enemyKilledCount++;
		}
	}
	
	
	
	private void PerformActiveActions(){
		switch(enemyType){
			case EnemyType.SNIPER:
			case EnemyType.SNIPERSM:
			case EnemyType.SNIPERSTILL:
				CheckSniperActions();
				break;
			case EnemyType.NUKE:
			case EnemyType.NUKEFAST:
				CheckNukeActions();
				break;
			case EnemyType.BUZZSAW:
				CheckBuzzSawActions();
				break;
			default:
				break;
		}
	}
	
	private void CheckSniperActions(){
		
		if(Game.Paused){
			nextShootAtPlayerTime = Time.time + shotDelay + 4f; // some extra time to react after we unpause...
			return;
		}
		
		// Fires at most once per shotDelay seconds, measured from the time of the previous shot.
		if(Time.time > nextShootAtPlayerTime){
			nextShootAtPlayerTime = Time.time + shotDelay;
  			ShootAtPlayer();
		}	
	}
	
	private void CheckNukeActions(){
		if(!droppingNuke){
			droppingNuke = true;
			Drop();
		} else {
			// Waits until a character exists, since the ground check compares against its
			// position.
			if(GamePlay.characterObject == null){ return; }
			// The nuke counts as landed once it falls below the character's height; it spawns
			// fallout there and goes straight back to the pool.
			if(transform.position.y < GamePlay.cachedCharacter.position.y){
				Debug.Log("NUKE HIT THE GROUND");
				EnemyController.Instance.ActivateNUKEFallout(transform.position);
				EnemyController.Instance.ReturnToEnemyPool(this.gameObject);
			}
		}
	}
	
	private void CheckBuzzSawActions(){
	}
	
	private void ShootAtPlayer(){
		if(GamePlay.GameInProgress && !Game.Paused){
			GameObject bulletObject = EnemyController.Instance.GetAvailableBullet(true);
			if(bulletObject != null){
				EnemyController.Instance.PlaySound(EnemyController.Sounds.EnemyShoot);
				bulletObject.transform.position = transform.position;
				bulletObject.name = "EnemyBullet";
				bulletObject.layer = LayerMask.NameToLayer("PlayerBullet");
				bulletObject.tag = "EnemyBullet";
				BulletController controller = bulletObject.GetComponent<BulletController>();
				controller.StartBullet(bulletSpeed, controller.PlayerPosition(), false);
			}
		}
	}
	
	
	
	private void TryMovement(){
		if(lastMoveTime == 0f){
			Move();
		}
	}
	
	private void Move(){
		if(allowMovement){
			lastMoveTime = Time.time;
			Vector3 waypoint = EnemyController.Instance.GetNextWayPoint(myEnemyBlock);
			// (-1,-1,-1) means no waypoint is available, which ends the chain.
			if(waypoint == new Vector3(-1f,-1f,-1f)){
				return;
			}
			
			// movementSpeed is the tween's duration in seconds here, and OnComplete(Move) chains
			// on to the next waypoint.
			transform.DOMove(waypoint, movementSpeed).SetEase(Ease.Linear).
				OnComplete(Move);
		} else if(enemyType == EnemyType.BUZZSAW) {
			if(lastVirtualWaypoint == spawnLocation){
				lastVirtualWaypoint = new Vector3(spawnLocation.x, spawnLocation.y+0.01f, 0f);
			} else {
				lastVirtualWaypoint = new Vector3(spawnLocation.x, spawnLocation.y, 0f);
			}
			transform.DOMove(lastVirtualWaypoint, 0.5f).SetEase(Ease.Linear).
				OnComplete(Move);
		}
	}
	
	
	
	private void Drop(){
		if(enemyType != EnemyType.NUKE && enemyType != EnemyType.NUKEFAST){ return; }
		// The target keeps the spawn's viewport x but uses viewport y 0, the bottom edge of the
		// main camera's view.
		Vector3 spawnViewportPos = Camera.main.WorldToViewportPoint(spawnLocation);
		Vector3 dropPosition = Camera.main.ViewportToWorldPoint(new Vector3(spawnViewportPos.x, 0f, 0f));
		Debug.Log("Drop "+enemyType);
		if(enemyType == EnemyType.NUKEFAST){
			// SetSpeedBased turns 0.8 and 0.3 into units per second, so NUKEFAST falls faster than
			// NUKE.
			transform.DOMove(dropPosition, 0.8f).SetEase(Ease.Linear).SetSpeedBased().
				OnComplete(Move);
		} else {
			transform.DOMove(dropPosition, 0.3f).SetEase(Ease.Linear).SetSpeedBased().
				OnComplete(Move);
		}
	}
	
	
	public enum State{
		Inactive,
		Active,
		Dying
	}
	
	public enum EnemyType{
		SNIPER,
		SNIPERSTILL,
		SNIPERSM,
		BUZZSAW,
		NUKE,
		NUKEFAST
	}
}
