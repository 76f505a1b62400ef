/*
 * Runs the gameplay screen as a Unity component. It holds the scene references and tuning values
 * set in the Inspector, plus static state shared with other game code. Each frame it reads shake,
 * key and touch input, places the character on the floor and drains the shield timer. Start
 * subscribes handlers to static events from bullets, falling song events, coins and kill zones,
 * then disables the component, so per-frame work runs only between Init and Disable. While
 * unpaused with canDropEvents set, Update also refreshes the HUD and calls TryDropSongEvent and
 * TryRunActionEvent; LateUpdate writes score, bullet and shield values to labels when they change.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Linq;
using System.Collections.Generic;
using ChartboostSDK;

public partial class GamePlay: MonoBehaviour
{
	public const int EN = 10000;
	public const int CoinTowerProbability = 7;
	public const int LASER_TIME = 15;
	public const int LASER_EVENT = 10;
	public const int MONSTER_BULLETS = 5;
	public const int HYPER_ACTIONS = 5;
	public const int HYPER_ACTIONS2 = 20;
	public const int HYPER_BLASTS = 2;
	const int CHECKPOINTS_VALUE = 5;
	public static int enemyKilledCount;
	public static int lastKilledCount;
	/// <summary>
	/// A value of -1 means no song start is recorded, and LateUpdate does not show the finger tip
	/// dialog while it holds that value.
	/// </summary>
	float songStartTime = -1;
	/// <summary>
	/// Assigned in Awake, so it is only valid once this component has awoken; if several instances
	/// exist, the last one to wake is kept.
	/// </summary>
	public static GamePlay Instance { get; private set; }
	void Awake() { Instance = this; }
	#region Events
	public static event Action Started;
	public static event Action Ended;
	public static event Action PlayerDiedFromBullet;
	public static event Action ShowingLevelEndPanel;
	
	#endregion
	
	#region Cached Members
	static Transform mCachedChar;
	
	
	/// <summary>
	/// Lazily caches the transform of characterObject. The cache is refilled only when it is null,
	/// so it keeps the first transform it found until that transform is destroyed or cleared. It
	/// returns null while neither a cached transform nor a character is present.
	/// </summary>
	public static Transform cachedCharacter
	{
		get
		{
			if(mCachedChar == null && characterObject)
			{
				mCachedChar = characterObject.transform;
			}
			return mCachedChar;
		}
	}
	#endregion
	
	#region Inspector Members
	[SerializeField]
	GameObject bulletHudGlimmerObject;
	
	public CheckPoint currCheckpoint = null;
	
	int lastRandomLazerIndex = -1;
	/// <summary>
	/// Lazer Settings
	/// </summary>
	[SerializeField]
	Transform laserContainer;
	[SerializeField]
	GameObject leftLazerObj;				//THIS IS THE NAME OF THE LEFT LAZER OBJECT INSIDE THE LASER CONTAINER
	[SerializeField]
	GameObject rightLazerObj;				//THIS IS THE NAME OF THE RIGHT LAZER OBJECT INSIDE THE LASER CONTAINER
	[SerializeField]
	GameObject leftLazerSmall;				//THIS IS THE LEFT LAZER WITH ONLY ONE IMAGE
	[SerializeField]
	GameObject rightLazerSmall;			//THIS IS THE RIGHT LAZER WITH ONLY ONE IMAGE
	#endregion
	#region CheckPoints
	public List<int> ownCheckPoints = new List<int>();
	[SerializeField]
	public Dictionary<string, CheckPoint> checkPoints = new Dictionary<string, CheckPoint>();
	public float startFromCheckpointTime = -1;
	
	#endregion
	#region Ultimate Reward

	/// <summary>
	/// Checked by Update before it refreshes the HUD, reads shake input and drops or runs events;
	/// it is false from the start.
	/// </summary>
	private bool canDropEvents = false;
	/// <summary>
	/// This is the flag that signals Try Running.
	/// </summary>
	private bool tryRunning = false;
	private float endTimeTreshold = 15f;
	/// <summary>
	/// Holds the UR time.
	/// </summary>
	public static float urTime;

	float counter;
	
	static bool firstDraw = true;
	int lastRnd = -1;
	
	public static int livesPurchased;
	public static bool justPurchasedDoubleUpOnGameplayScreen;

	public static int CR = 0;
	
	#endregion
	
	#region Game Over
	[SerializeField]
	GameObject gameOver_ButtonConfiguration1;
	[SerializeField]
	GameObject gameOver_ButtonConfiguration2;
	[SerializeField]
	GameObject gameOver_ButtonConfiguration3;
	[SerializeField]
	GameObject breakPopup;
	[SerializeField]
	GameObject activeBreakPopup;
	[SerializeField]
	GameObject activeBreakPopup_Button;
	[SerializeField]
	UILabel activeBreakPopup_Label;
	[SerializeField]
	UILabel activeBreakPopup_Title;
	[SerializeField]
	UILabel medalScreenOverlayLabel;
	[SerializeField]
	UILabel medalScreenOverlayLabel_TotalVicory;
	[SerializeField]
	GameObject pauseMenu_ButtonConfiguration3;
	[SerializeField]
	GameObject pauseMenu_ButtonConfiguration4;
	
	#endregion
	#region Unexpected Reward
	float endSeconds;
	float currentTime;
	
	/// <summary>
	/// None means no reward is pending. GetTouchInput checks for the two-finger gesture that calls
	/// PerformUnexpectedReward only when a reward other than None is selected and the super power
	/// pack is owned.
	/// </summary>
	public static UnexpectedReward selectedReward = UnexpectedReward.None;
	UnexpectedReward lastSelectedReward = UnexpectedReward.None;
	
	public static bool UR_ENABLED = true;
	//is the player allowed to fire large bullets
	public static bool canShootLarge = false;
	public static int UR = -1;
	static int mEC = 1;
	public static int RN = -1;
	public static int SC = 5;
	public static int largeBullets = -1;
	public static int hyperBlasts = -1;
	int mAction = 0;
	
	#endregion
	
	#region Song Files
	public static UnityEngine.Object[] levelBundleFiles;
	public static UnityEngine.Object[] atlasBundleFiles;
	public static AudioClip loadedMusicClip;
	
	public static int ConsecutiveLevelPlayCount;
	public static int CurrentScore;
	public static int CurrentMultiplier;
	
	static AudioSource mPlayer;
	
	#endregion
	
	#region Bullets
	[SerializeField]
	GameObject roboShooterObject;
	[SerializeField]
	GameObject rewardButton;
	[SerializeField]
	GameObject[] rewardIcons;
	[SerializeField]
	ParticleSystem rewardIntroEffect;
	[SerializeField]
	ParticleSystem rewardNoteEffect;
	
	
	
	#endregion
	
	#region Gameplay Hud
	[SerializeField]
	UILabel BattleLabel;
	
	[SerializeField]
	int normalBulletSize = 128;
	[SerializeField]
	int largeBulletsize = 512;
	
	[SerializeField]
	AudioClip shieldSoundEffect;
	[SerializeField]
	GameObject bulletDisplay;
	[SerializeField]
	GameObject shadowPrefab;
	[SerializeField]
	GameObject shieldPrefab;
	[SerializeField]
	GameObject lazerPrefab;
	[SerializeField]
	GameObject hyperBlastPrefab;
	GameObject shieldObj;
	GameObject hyperBlastObj;
	[SerializeField]
	Vector3 shadowPosition = new Vector3();
	[SerializeField]
	Vector3 shieldPosition = new Vector3();
	[SerializeField]
	Vector3 lazerPosition = new Vector3();
	[SerializeField]
	UILabel shieldLabel;
	[SerializeField]
	UILabel shieldTimeRemaining;
	[SerializeField]
	Camera gamePlayCamera;
	#endregion
	#region InGameObjects
	[SerializeField]
	Transform backgroundParent;
	[SerializeField]
	Transform eventPoolParent;
	[SerializeField]
	GameObject backgroundPrefab;
	[SerializeField]
	GameObject backgroundAnimationPrefab;
	[SerializeField]
	GameObject floorPrefab;
	[SerializeField]
	GameObject currentBackground;
	[SerializeField]
	GameObject currentFloor;
	[SerializeField]
	GameObject[] checkpointMarkers;
	#endregion
	
	#region Events
	[SerializeField]
	GameObject eventPrefab;
	
	[SerializeField]
	SongEventController[] eventPool;
	[SerializeField]
	ParticleSystem[] hitFloorPool;
	#endregion
	
	#region Texture Atlas
	[SerializeField]
	List<AtlasReader.Icon> iconList;
	[SerializeField]
	Texture2D atlasImage;
	#endregion
	
	#region Events On The Stage
	public List<SongEvent> SongEventList;
	[SerializeField]
	List<ActionEvent> ActionEventList;
	int currentEventIndex = 0;
	#endregion
	
	#region Score HUD
	
	[SerializeField]
	UISlider progressSlider;
	[SerializeField]
	UILabel ScoreLabel;
	[SerializeField]
	UILabel SongLabel;
	#endregion
	
	[SerializeField]
	GameObject CollectEventPrefab;//The Event effect prefab
	[SerializeField]
	GameObject DestroyEventPrefab;//The event effect prefab
	[SerializeField]
	GameObject HitFloorEventPrefab;//the event effect prefab
	
	#region Inspector/Public Members
	public static GameObject characterObject;
	
	static CharacterAnimationController charAnim;
	static UI2DSprite charSprite;

	[SerializeField]
	float char_iPhoneOffsetY = 62;
	[SerializeField]
	float char_iPadOffsetY = 92;

	/// <summary>
	/// Screen-space pixels added above the floor hit point in UpdateCharacterPosition, so the
	/// character stands 22 pixels above the surface the raycast finds.
	/// </summary>
	float characterYOffset = 22;
	
	
	#endregion
	
	#region Private Members
	/// <summary>
	/// Tap tracking for GetTouchInput: the count drops to 0 after 0.5 seconds without an increase,
	/// and a last position of Vector3.zero means no earlier tap is recorded.
	/// </summary>
	int tapCount = 0;
	float lastTapCountIncrease = 0;
	Vector3 lastTapCountPosition = Vector3.zero;
	/// <summary>
	/// Gates character placement, shield drain and the label updates in LateUpdate.
	/// </summary>
	public static bool GameInProgress = false;
	
	[SerializeField]
	GameObject droppableCoinPrefab;
	[SerializeField]
	GameObject coinTowerPrefab;
	#endregion
	
	#region Intro/ Game Over UI Stuffs
	
	[SerializeField]
	public UILabel countDownLabel;
	[SerializeField]
	UILabel introTextLabel;
	[SerializeField]
	UILabel introBattleLabel;
	[SerializeField]
	UILabel gameOverSubtextLabel;
	[SerializeField]
	UI2DSprite gameOverPowerUpSprite;
	[SerializeField]
	GameObject gameOverPowerUpButton;
	[SerializeField]
	List<UISprite> difficultyBoxList = new List<UISprite>();
	public bool waitingForEndGameEffects;
	[SerializeField]
	GameObject pauseMenuPanel;
	[SerializeField]
	GameObject pauseButton;
	
	#endregion
	
	/// <summary>
	/// Puts the screen in its idle state. It hides the reward, bullet, shield and level-end UI,
	/// fixes the frame rate and attaches handlers to static events of other components. Last, it
	/// disables itself and the music source, so nothing runs per frame until Init.
	/// </summary>
	void Start()
	{
		// Requests the interstitial for this named location ahead of time, so it is loaded before
		// it is needed.
		Chartboost.cacheInterstitial(CBLocation.locationFromName("ForcedAfter5Plays"));
		
		countDownLabel.text = string.Empty;
		canShootLarge = false;
		
		rewardIntroEffect.enableEmission = false;
		
		UpdateBulletHudGlimmer();
		bulletDisplay.SetActive(false);
		ShieldSprite.gameObject.SetActive(false);
		
		rewardButton.SetActive(false);
		LevelEndPanel.alpha = 0;
		LevelEndPanel.gameObject.SetActive(false);
		LevelEndBackground.alpha = 0;
		LevelEndBackground.gameObject.SetActive(false);
		
		UnlockedSongPopup.alpha = 0;
		
		BuildCollectEventEffectPool();
		
		// The every-second-frame progress bar refresh in UpdateGameplayHUD is tied to frames, so
		// at this rate it runs about 30 times a second.
		Application.targetFrameRate = 60;
		
		
		SongEventController.Destroyed += new Action<Vector3>(HandleDestroyed);
		SongEventController.HitFloor += new Action<Vector3>(HandleHitFloor);
		DropCoinController.CoinCollected += new Action<int>(HandleCoinCollected);
		NukeKillZone.characterInsideKillZone += new Action(HandleEnteredKillzone);
		GameOverEffectController.gameOverEffectFinished += new Action(GameOverEffectFinished);
		BulletController.EnemyBulletHitPlayer += new Action<GameObject>(HandleEnemyBulletHitPlayer);
		Game.SelectedCharacterChanged += new Action<int>(HandleSelectedCharacterChanged);


		
		
		// Disabling stops Update and LateUpdate and triggers OnDisable, which hides the lasers;
		// Init turns updates back on.
		this.enabled = false;
		GamePlay.MusicPlayer.enabled = false;
	}
	
	/// <summary>
	/// Starts a play session: it re-enables per-frame updates and the music source, then refreshes
	/// the HUD once so the bullet and shield displays match the selected level before the first
	/// frame.
	/// </summary>
	public void Init()
	{
		this.enabled = true;
		GamePlay.MusicPlayer.enabled = true;

		UpdateGameplayHUD();
	}
	
	public void Disable()
	{
		this.enabled = false;
		GamePlay.MusicPlayer.enabled = false;
	}
	
	/// <summary>
	/// Hides every child of the laser container whenever the component becomes enabled, so no laser
	/// from an earlier session is visible; OnDisable does the same when it is turned off.
	/// </summary>
	void OnEnable()
	{
		foreach(Transform t in laserContainer)
		{
			t.gameObject.SetActive(false);
		}
	}
	
	void OnDisable()
	{
		foreach(Transform t in laserContainer)
		{
			t.gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Music pitch follows Time.timeScale, so freezing time (timeScale 0 during tutorials) also
	/// stalls the song. HUD, shake, drop and action steps need an unpaused game with drops allowed,
	/// and touch input needs only an unpaused game. Character placement and shield handling run on
	/// every frame.
	/// </summary>
	void Update () 
	{
		GamePlay.MusicPlayer.pitch = Time.timeScale;

		if(!Game.Paused && canDropEvents == true)
		{
			UpdateGameplayHUD();
			GetShakeInput();
			TryDropSongEvent();
			TryRunActionEvent();
		}
		if(!Game.Paused)
			GetTouchInput();
		UpdateCharacterPosition();
		UpdateCharacterShield();
	}

	void OnApplicationPause(bool paused)
	{
	}
	
	#region GamePlay Hud
	
	/// <summary>
	/// Keeps HUD visibility in line with the selected level's flags. The bullet display and
	/// canShoot follow showBulletDisplay. The shield sprite shows only when a shield is owned and
	/// the level shows it; otherwise shieldActive is forced off. SetActive is called only when the
	/// state actually differs.
	/// </summary>
	void UpdateGameplayHUD()
	{
		if(MusicPlayer.isPlaying)
		{
			// Runs only on even frame counts, which halves how often the progress bar is rebuilt.
			if(Time.frameCount % 2 == 0)
				UpdateProgressBar();
		}

		if(Game.Levels[Game.SelectedLevel].showBulletDisplay)
		{
			if(!bulletDisplay.activeInHierarchy)
				bulletDisplay.SetActive(true);
			canShoot = true;
		}
		else
		{
			if(bulletDisplay.activeInHierarchy)
				bulletDisplay.SetActive(false);
			canShoot = false;
		}
		
		
		if(!Game.HasShield || !Game.Levels[Game.SelectedLevel].showShieldDisplay)
		{
			shieldActive = false;
			if(ShieldSprite.gameObject.activeInHierarchy)
			{
				ShieldSprite.gameObject.SetActive(false);
			}
		}
		else
		{
			if(!ShieldSprite.gameObject.activeInHierarchy)
				ShieldSprite.gameObject.SetActive(true);
			// The tutorial flag is set before the coroutine starts, so the dialog is scheduled
			// once even though this method runs every frame.
			if(!Game.HasSeenShieldTutorial)
			{
				if(ShieldSprite.gameObject.activeInHierarchy)
				{
					Game.HasSeenShieldTutorial = true;
					StartCoroutine(CheckForShowingShieldTutorial());
				}
			}
		}
	}
	
	/// <summary>
	/// Waits two seconds of scaled time, then freezes play by setting the pause flag, pausing the
	/// music and setting timeScale to 0 before it opens the dialog. Play stays frozen until all
	/// three are restored.
	/// </summary>
	System.Collections.IEnumerator CheckForShowingShieldTutorial()
	{
		yield return new WaitForSeconds(2);
		Game.Paused = true;
		MusicPlayer.Pause();
		Time.timeScale = 0;
		
		Game.Instance.ShowShieldTutorialDialog();
	}

	/// <summary>
	/// Runs only while a shield is owned, the level shows it and music plays. The Space key forces
	/// a toggle regardless of the shake setting. An acceleration with squared magnitude above 1.7
	/// (about 1.3 g) counts as a shake. The shield turns off once its time is 0.01 seconds or less,
	/// and the shield object is switched only when its state differs from shieldActive.
	/// </summary>
	void GetShakeInput()
	{
		if(Game.HasShield && Game.Levels[Game.SelectedLevel].showShieldDisplay && MusicPlayer.isPlaying)
		{
			if(Input.GetKeyDown(KeyCode.Space))
			{
				ActivateShield(true, true);
			}
			else if(Input.acceleration.sqrMagnitude > 1.7)
			{
				ActivateShield(true, false);
			}
			
			if(shieldTime <= 0.01f)
			{
				shieldActive = false;
			}
			
			if(shieldObject.activeSelf != shieldActive)
			{
				shieldObject.SetActive(shieldActive);
				// The sound plays on both switching on and switching off.
				NGUITools.PlaySound(shieldSoundEffect);
			}
		}
	}
	
	/// <summary>
	/// Toggle path for a UI control: it passes fromShake as false, so it only toggles when
	/// Game.SHAKE is off.
	/// </summary>
	public void ToggleShield()
	{
		ActivateShield(false, false);
	}
	
	/// <summary>
	/// A toggle is accepted when the input kind matches Game.SHAKE (shake input with SHAKE on, or
	/// non-shake input with it off), or when force is set. Changes are throttled to one per second:
	/// for example, a toggle at time 10.0 blocks further toggles until time passes 11.0. Each
	/// accepted toggle adds one to actionCounter.
	/// </summary>
	void ActivateShield(bool fromShake = false, bool force = false)
	{
		if((fromShake && Game.SHAKE) || !fromShake && !Game.SHAKE || force)
		{
			if(Time.time - shieldActiveChangeTime > 1f)
			{
				actionCounter++;
				shieldActiveChangeTime = Time.time;
				
				shieldActive = !shieldActive;
			}
		}
	}
	
	/// <summary>
	/// Reads two gestures. Repeated taps in the lower half of the screen fire bullets, and a
	/// two-finger tap triggers the selected reward. tapCount is capped at 2 and reset after 0.5
	/// seconds without an increase. Only the touch with fingerId 0 is used for firing.
	/// </summary>
	void GetTouchInput()
	{
		if(Time.time - lastTapCountIncrease >= 0.5f)
		{
			tapCount = 0;
		}
		
		if(tapCount > 2)
		{
			tapCount = 2;
		}
		
		if(Game.HasSuperPowerPack && selectedReward != UnexpectedReward.None)
		{
			Touch firstTouch;
			Touch secondTouch;
			if(Input.touchCount == 2)
			{
				firstTouch = Input.GetTouch(0);
				secondTouch = Input.GetTouch(1);
				if(firstTouch.tapCount > 0 && secondTouch.tapCount > 0)
				{
					// Both touches must lie in the lower 60 percent of the viewport, since
					// viewport y runs from 0 at the bottom to 1 at the top.
					if(Camera.main.ScreenToViewportPoint(firstTouch.position).y < 0.6f)
					{
						if(Camera.main.ScreenToViewportPoint(secondTouch.position).y < 0.6f)
						{
							PerformUnexpectedReward();
						}
					}
				}
			}
		}
		
		if(Input.touchCount > 0)
		{
			for(int i = 0, j = Input.touches.Length; i < j; i ++)
			{
				Touch touch = Input.touches[i];
				if(touch.fingerId == 0)
				{
					if(touch.position.y > Screen.height / 2f)
					{
					}
					else
					{
						// This distance is measured in world units between the current touch and
						// the last recorded touch position; it gates the tap count below.
						float TouchDistance = Vector3.Distance(gamePlayCamera.ScreenToWorldPoint(touch.position), gamePlayCamera.ScreenToWorldPoint(lastTapCountPosition));
						if(touch.phase == TouchPhase.Ended)
						{
							// A touch that ends within 60 pixels of the left or right edge clears
							// the count, so lifting a finger at the edges cannot chain into a
							// shot.
							if(touch.position.x > Screen.width - 60f || touch.position.x < 60f)
							{
								tapCount = 0;
							}
						}
						
						if(touch.phase != TouchPhase.Ended)
						{
							// A tap counts when no earlier position is recorded, or when the touch
							// lands within 0.65 world units of it. A distance of exactly 0 is
							// excluded, so a finger held still does not keep adding taps.
							if(lastTapCountPosition == Vector3.zero || (TouchDistance < 0.65f && TouchDistance > 0f))
							{
								lastTapCountIncrease = Time.time;
								tapCount ++;
							}

							if(touch.phase == TouchPhase.Began || touch.phase == TouchPhase.Stationary || touch.phase == TouchPhase.Moved)
							{
								if(touch.phase == TouchPhase.Stationary || touch.phase == TouchPhase.Moved)
								{
									// Holding or dragging counts as at least one tap, so a
									// following tap can reach two.
									if(tapCount < 1)
									{
										tapCount = 1;
									}
								}
							}

							if(touch.phase == TouchPhase.Began)
							{
								// A new touch fires only once the count has reached two and the
								// touch is under 150 screen pixels from the last position. The
								// count then drops by one, so one more nearby tap fires again.
								// Example: taps at (100,80) then (130,90), if both within 0.65
								// world units, are 31.6 pixels apart, so the second tap fires.
								if(tapCount >= 2)	//shoot
								{
									Debug.Log("Touch Difference: " + Vector3.Distance(touch.position, lastTapCountPosition).ToString());
									if(Vector3.Distance(touch.position, lastTapCountPosition) < 150)
									{
										tapCount -= 1;
										ShootPlayerBullet();
									}
								}
							}
							// Stored after every non-ended phase, so the next touch is compared
							// with where the finger last was.
							lastTapCountPosition = touch.position;
						}
					}
				}
			}	// end of: for()
		}
	}
	
	/// <summary>
	/// World x position the character is placed at by UpdateCharacterPosition.
	/// </summary>
	[HideInInspector]
	public float xPos;
	
	/// <summary>
	/// Runs while unpaused, or while paused with countdown text showing, so the character stays
	/// placed during a countdown. With a floor, a ray cast down from the top edge of the view at
	/// xPos finds the surface, and the character stands characterYOffset screen pixels above the
	/// hit. With no hit or no floor, the character takes xPos and drops to local y -250. Local x is
	/// then clamped to plus or minus GamePlayNavigation.screenLimit.
	/// </summary>
	void UpdateCharacterPosition()
	{
		if(!Game.Paused || (Game.Paused && Instance.countDownLabel.text != string.Empty))
		{
			if(GameInProgress && characterObject != null )
			{
				if(currentFloor != null)
				{
					Vector3 wp = new Vector3(xPos, Camera.main.ViewportToWorldPoint(new Vector3(0, 1, 0)).y, 0);
					RaycastHit2D hit = Physics2D.Raycast(wp, Vector2.down);
					if(hit)
					{
						Vector3 screenPoint = Camera.main.WorldToScreenPoint(hit.point);
						screenPoint.y += characterYOffset;
						cachedCharacter.position = new Vector3(hit.point.x, Camera.main.ScreenToWorldPoint(screenPoint).y, 0);
					}
					else
					{
						cachedCharacter.position = new Vector3(xPos, cachedCharacter.position.y, 0);
						cachedCharacter.localPosition = new Vector3(cachedCharacter.localPosition.x, -250, 0);
					}
				}
				else
				{
					cachedCharacter.position = new Vector3(xPos, cachedCharacter.position.y, 0);
					cachedCharacter.localPosition = new Vector3(cachedCharacter.localPosition.x, -250, 0);
				}
			}
		}

		if(characterObject)
		{
			if(cachedCharacter.localPosition.x > GamePlayNavigation.screenLimit)
			{
				Vector3 lp = cachedCharacter.localPosition;
				lp.x = GamePlayNavigation.screenLimit;
				cachedCharacter.localPosition = lp;
			}
			else if(cachedCharacter.localPosition.x < -GamePlayNavigation.screenLimit)
			{
				Vector3 lp = cachedCharacter.localPosition;
				lp.x = -GamePlayNavigation.screenLimit;
				cachedCharacter.localPosition = lp;
			}
		}

	}
	
	/// <summary>
	/// While the shield is on, its time drains by frame time only when unpaused and in play. It is
	/// clamped to 0 to 60 with the double IAP, or 0 to 30 otherwise. The character's collider is
	/// disabled while the shield is on and enabled again once it turns off.
	/// </summary>
	void UpdateCharacterShield()
	{
		if(characterObject != null)
		{
			if(shieldActive)
			{
				if(!Game.Paused && GameInProgress)
				{
					shieldTime = Mathf.Clamp(shieldTime - Time.deltaTime, 0, Game.HasDoubleTroubleIAP ? 60f : 30f);
				}
				if(characterObject.collider.enabled)
				{
					characterObject.collider.enabled = false;
				}
			}
			else
			{
				if(!characterObject.collider.enabled)
				{
					characterObject.collider.enabled = true;
				}
			}
		}
	}
	
	/// <summary>
	/// Uses the same clamp as the per-frame drain, so 5 seconds left minus 8 gives 0, not -3.
	/// </summary>
	public void DecreaseShield(float amount)
	{
		shieldTime = Mathf.Clamp((shieldTime - amount), 0, Game.HasDoubleTroubleIAP ? 60f : 30f);
	}
	
	/// <summary>
	/// Score and bullet labels are rewritten only when the value differs from the last one written,
	/// so the text is rebuilt only on a change. The shield fill is the fraction of the maximum: 15
	/// of 30 gives 0.5. Remaining times from 0.1 up to 1 show as "1" rather than the "0" that n0
	/// formatting gives for a value such as 0.4.
	/// </summary>
	void LateUpdate()
	{
		if(!Game.Paused && GameInProgress)
		{
			if(characterObject != null)
			{
				if(CurrentScore != lastScore)
				{
					lastScore = CurrentScore;
					ScoreLabel.text = CurrentScore.ToString("n0");
				}
				
				if(BulletCount != lastBullets)
				{
					lastBullets = BulletCount;
					BulletLabel.text = BulletCount.ToString("n0");
				}
				
				if(shieldObject)
				{
					ShieldSprite.fillAmount = Game.HasDoubleTroubleIAP ? shieldTime / 60f : shieldTime / 30f;
					shieldTimeRemaining.text = shieldTime >= 0.1f && shieldTime < 1 
						? "1"
							: shieldTime.ToString("n0");
				}
			}
		}
		
		
		#region Show Finger Dialog
		// Shown after 2.7 seconds of song time have passed since songStartTime, only while music
		// is playing and a start time is recorded. It freezes play the same way as the shield
		// tutorial does.
		if(!Game.HasSeenFingerTip)
		{
			if(!Game.Paused && GamePlay.MusicPlayer != null)
			if(GamePlay.MusicPlayer.clip != null)
			if(GamePlay.MusicPlayer.isPlaying)
			if(GameInProgress && GamePlay.MusicPlayer.time > (songStartTime + 2.7f) && songStartTime != -1)
			{
				Game.Paused = true;
				MusicPlayer.Pause();
				Time.timeScale = 0;
				Game.Instance.ShowFingerDialog();
			}
		}
		#endregion
	}
	
	/// <summary>
	/// Adds the coin value, counts one action and plays one coin sound per unit. The heads-up shows
	/// "x" followed by the value with n0 digit grouping, such as x1,200.
	/// </summary>
	void HandleCoinCollected(int coinValue)
	{
		coinsCollected += coinValue;
		actionCounter ++;
		StartCoroutine(PlayCoinSounds(coinValue));
		if(coinHeadsUp != null)
		{
			Debug.Log("Show Coin HEads up with value of: " + coinValue);
			coinHeadsUp.SendMessage("Show", "x" + coinValue.ToString("n0"), SendMessageOptions.DontRequireReceiver);
		}
	}
	
	/// <summary>
	/// Plays one sound per unit, 0.15 seconds apart: a value of 4 plays sounds at 0, 0.15, 0.3 and
	/// 0.45 seconds.
	/// </summary>
	IEnumerator PlayCoinSounds(int amount)
	{
		int i = 0;
		while(i < amount)
		{
			AudioManager.Instance.PlaySound(AudioManager.Sounds.Coin);
			yield return new WaitForSeconds(0.15f);
			i++;
		}
	}
	
	/// <summary>
	/// Refreshes every life icon's headshot when the selected character changes. While
	/// invincibility is both owned and active, entry 7 of the character list is used instead of the
	/// selected character's headshot.
	/// </summary>
	void HandleSelectedCharacterChanged(int index)
	{
		if(CharacterLibrary.CharacterList[index].headshot != null)
		{
			lifeSprites.ForEach(delegate(UI2DSprite obj){
				obj.sprite2D = Game.HasInvincibility && Game.IsInvincible ? CharacterLibrary.CharacterList[7].headshot : CharacterLibrary.CharacterList[Game.SelectedCharacter].headshot;
			});
		}
		else
		{
			Debug.LogError("CharacterLibrary.CharacterList[" + index.ToString() + "].headshot == NULL");
		}
	}
	#endregion

	#region GamePlay Events / Cool Evenets
	[SerializeField]
	UnityEngine.GameObject coinHeadsUp;
	[SerializeField]
	List<UI2DSprite> lifeSprites = new List<UI2DSprite>();
	[SerializeField]
	UIWidget screenshotArea;
	#endregion
	
	#region LevelEndPanel
	[SerializeField]
	UIPanel LevelEndPanel;
	[SerializeField]
	UIPanel LevelEndBackground;
	[SerializeField]
	UILabel LevelEndPanelLabel;
	[SerializeField]
	UILabel CollectedCoinsLabel;
	[SerializeField]
	UILabel NextLevelLabel;
	
	[SerializeField]
	Texture forwardArrowTexture;
	[SerializeField]
	Texture restartArrowTexture;
	#endregion

	#region MedalScreen
	//this is the medal earned screen which holds the UI basically
	[SerializeField]
	GameObject medalEarnedPanel;
	
	[SerializeField]
	GameObject medalEarnedTweetButton;
	[SerializeField]
	GameObject medalEarnedInstaButton;
	[SerializeField]
	GameObject medalEarnedSkipButton;
	[SerializeField]
	GameObject medalBadgeAreaContainer;
	[SerializeField]
	GameObject medalCompletedContainer;
	
	[SerializeField]
	UIWidget medalEarnedTweetNote;
	
	//these will determine which background the medalscreen is
	[SerializeField]
	Color medalBackgroundColor_War1 = Color.white;
	[SerializeField]
	Color medalBackgroundColor_War2 = Color.white;
	[SerializeField]
	Color medalBackgroundColor_War3 = Color.white;
	
	[SerializeField]
	UILabel medalEarned_MedalNameLabel;
	[SerializeField]
	UILabel medalEarned_SongNameLabel;
	[SerializeField]
	UILabel medalEarnedTweetPhraseLabel;	//this is the phrase that would be tweeted
	[SerializeField]
	UILabel medalEarned_BattleNameLabel;
	[SerializeField]
	UILabel medalEarned_RoundNameLabel;
	
	[SerializeField]
	UITexture medalEarned_MedalTexture;
	[SerializeField]
	UITexture medalEarned_War1;
	[SerializeField]
	UITexture medalEarned_War2;
	[SerializeField]
	UITexture medalEarned_War3;
	
	[SerializeField]
	GameObject rapGodTotalVictoryBackgroundImage;
	
	[SerializeField]
	UILabel warCompleteLabel;
	[SerializeField]
	UI2DSpriteAnimation medalEarnedCharacterSprite;
	#endregion
	
	private int currentLives = 2;
	private static bool showUnlockedSongPopup = false;
	[SerializeField]
	UIPanel UnlockedSongPopup;
	[SerializeField]
	UILabel unlockedSongPopup_Label;
	[SerializeField]
	UITexture unlockSongPopup_Image;
	[SerializeField]
	UIButtonMessage unlockSongPopup_Button;
	
	public static float EventVerticalDropTime = 3f;	//the time of the event falling from top to bottom on the current screen

	/// <summary>
	/// Holds the life at Checkpoint data. This is a reset variable
	/// </summary>
	public static int livesAtCheckpoint = 2;
	/// <summary>
	/// Holds the Start at checkpoint index data.
	/// </summary>
	public static int startAtCheckpoint = -1;

	int ecLastAd; // To track the number of the game level played before showing the ad in the GameMenu.

	bool startingGameplay;	//resposible for setting a reasonable delay for the camera to set after restart or "any" gameplay
	bool showingMedalScreen;
	public bool showingCompletedScreen;
	bool showingEndScreen;
	
	public static string tweetTotalVictoryRoundName = string.Empty;
	
	/// <summary>The did just restart flag keeps track of whether this is a restart procedure's execution</summary> 
	bool didJustRestart;

	public int currentSongEventIndex;
	float firstEventTime;
	public bool diedFromBullet = false;
	float lastEventDroppedAtTime = 0.0f;
	int currentActionEvent = 0;
	int coinsCollected = 0;

	int currentCheckpoint;
	public int currentCheckpointIndex = -1;
	int highestCheckpointReached = -1;
	public List<ActionEvent> checkpointList = new List<ActionEvent>();
	
	int collectEffectIndex = 0;
	int hitfloorPoolIndex = 0;
	float lastPlayed = 0;
	
	/// <summary>
	/// Last values written to the score and bullet labels; LateUpdate compares against them to skip
	/// unchanged text.
	/// </summary>
	int lastScore = 0;
	int lastBullets = 0;
	
	
	#region Bullets stuff
	/// <summary>
	/// Set on each HUD update from the selected level's showBulletDisplay flag.
	/// </summary>
	bool canShoot;
	
	[SerializeField]
	List<GameObject> collectEventEffectPool = new List<GameObject>();

	#endregion
	
	#region Shield
	/// <summary>
	/// The shield active flag signals whether the player has activated the shield.
	/// </summary>
	public static bool shieldActive;
	/// <summary>holds the last changed time for the shield. This is used to throttle the 
	/// user's changes to the state of the shield.</summary>
	float shieldActiveChangeTime = 0;
	
	#region Shield UI
	[SerializeField]
	UI2DSprite ShieldSprite;

	[SerializeField]
	UILabel BulletLabel;
	public int BulletCount = 1000;
	/// <summary>
	/// Seconds of shield left; it starts at 30, the maximum without the double IAP, and drains only
	/// while the shield is on.
	/// </summary>
	float shieldTime = 30f;
	#endregion
	#endregion
	
	#region Stage Objects
	int[] touchCounts = new int[5];
	#endregion
	
	#region Screen
	float lastScreenH;
	float lastScreenW;
	private float mScreenX;
	#endregion
	
	#region Events
	int lastPathIndex = -1;
	int currentGroupId = -1;
	int[] checkPointsUsed = new int[100];
	List<float> dropCoinsUsed = new List<float>();
	#endregion
}
