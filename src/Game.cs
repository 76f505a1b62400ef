/*
 * Runs the game's startup and holds its shared state. Start wires the notification, ad, push and
 * analytics callbacks, closes any leftover dialogs, caches the character library and GamePlay
 * references, then launches the Init coroutine. Init waits, initializes the song library and runs
 * UpdateAndLoadLibraries. That coroutine only writes the downloaded library files when the update
 * coroutines have filled LoadedScriptsDictionary with matching, complete entries for both
 * libraries. Init then creates the ad banner and sets up billing, and holds the splash until at
 * least six seconds have passed before switching to the Title scene. Scene changes, app pause and
 * quit, the video-ad toggle and the store coin-video offer are also handled here, using the
 * serialized scene references declared below.
 */
using System;
using System.IO;
using UnityEngine;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Prime31;
using JsonFx.Json;
using ChartboostSDK;


public partial class Game : MonoBehaviour
{
	//CONSTANTS ////////////////////////////////////////////////////////////////////
	
	private const float TIME_BETWEEN_DIALOGS				= .333f;
	
	public const string LEVEL_CATALOG_FILENAME				= "Levels3.library";
	public const int 	WIN_LEVEL_REWARD					= 10;
	public const int	OWN_MUSIC_REWARD					= 10;
	public const int	TWEET_REWARD						= 2;
	public const int	FACEBOOK_LOGIN_REWARD				= 10;
	
	/// <summary>
	/// Cached by Instance on first access; Unity treats a destroyed Game as null, so a later access
	/// searches the scene again.
	/// </summary>
	private static Game			_instance;
	/// <summary>
	/// When true, the next time the app is paused it quits instead of staying in the background
	/// (see OnApplicationPause).
	/// </summary>
	private bool  shouldQuitFromTitleAfterAdvertisement;
	/// <summary>
	/// Set true when Chartboost displays a rewarded video and false when it is dismissed, through
	/// the handlers registered in Start.
	/// </summary>
	public static bool		REWARD_VIDEO_ACTIVE			= false;
	// SINGLETON PATTERN
	public static Game Instance { 						// SINGLETON PATTERN
		get {											// SINGLETON PATTERN
			// FindObjectOfType scans the loaded objects, so it only runs while the cache is empty;
			// if no Game exists it returns null and the next access searches again.
			if (_instance == null)						// SINGLETON PATTERN					
				_instance = FindObjectOfType(typeof(Game)) as Game; 	// SINGLETON PATTERN
			return _instance;							// SINGLETON PATTERN
		}												// SINGLETON PATTERN
	}													// SINGLETON PATTERN

	/// <summary>
	/// Static events, so subscribers stay attached across scene loads until they unsubscribe.
	/// </summary>
	public static event System.Action<int> SelectedLevelChanged;
	public static event System.Action<int> SelectedCharacterChanged;	
	public static event System.Action<int> LevelStarted;	
	public List<AudioFileInfo> tracksInLibrary = new List<AudioFileInfo>();
	/// <summary>
	/// Number appended to the test dialog text in Update; starts at 1 and goes up by one per L key
	/// press.
	/// </summary>
	private int dialogNumber = 1;
	
	/// <summary>
	/// Shared across the update coroutines and cleared at the start of UpdateAndLoadLibraries,
	/// which expects bytes, path, version and endOfFile entries under the SongLibrary- and
	/// LevelsLibrary- prefixes.
	/// </summary>
	public static System.Collections.Generic.Dictionary<string, object> LoadedScriptsDictionary = new Dictionary<string, object>();
	
	/// <summary>
	/// Reset to empty before each server date request and set from the Base64-decoded reply.
	/// </summary>
	private string latestServerDateString = string.Empty;
	
	[SerializeField]
	private UILabel options_RoboShooterButtonLabel;
	
	[SerializeField]
	private GameObject options_RoboShooterOptionsEntry;
	
	public static bool shouldRecieveDailyWinReward = false;
	
	public static string MAIN_BUCKET_URL = "https://media.example/SWBundles2/";
	
	public static bool GoToLevelSelectPageAfterExplicitPopup;
	
	/// <summary>
	/// Static so it outlives a scene; Start copies the instance's characters field into it only
	/// while it is still null, so the first Game to start decides its value.
	/// </summary>
	public static CharacterLibrary Characters;
	public static GamePlay gp;
	
	[SerializeField]
	private GameObject FBDIALOG;
	
	private bool showDots;
	public GameObject kenModeToggleButton;
	private bool confirmedCharacterDownload;
	private bool changingCharacter;
	private bool canProceedChangingCharacters;
	
	private void HandleSceneChanged()
	{
		// Runs on every SceneController.SceneChanged, which Start subscribes to. Names are
		// upper-cased and matched by substring, so more than one branch can fire for one scene: a
		// Level Select scene refreshes powerups here and also runs the last block.
		if(SceneController.CurrentSceneName.ToUpper().Contains("CHARACTER SELECT"))
		{
			CharacterSelectionChanged(SelectedCharacter);
		}
		
		if(SceneController.CurrentSceneName.ToUpper().Contains("LEVEL SELECT") || SceneController.CurrentSceneName.ToUpper().Contains("UPGRADE"))
		{
			RefreshPowerupDisplays();	
		}
		
		if(SceneController.CurrentSceneName.ToUpper().Contains("STORE"))
		{
			UpdateStorePurchaseButtons();
		}
		
		// This check runs after the powerup refresh above has already run for the same Level
		// Select scene.
		if(SceneController.CurrentSceneName.ToUpper().Contains("LEVEL SELECT"))
		{
			ShowBonusPopup();
			// objectToCenterOn is the selected song's entry, set by DoRefreshLevelDisplays.
			CenterList(objectToCenterOn);
			CheckUnlocks();
		}
	}
	
	void OnApplicationPause(bool paused)
	{
		// Unity passes false on resume; resuming on a Level Select scene reruns
		// ConsecutiveLoginCheck with true.
		if(!paused)
		{
			if(SceneController.CurrentSceneName.ToUpper().Contains("LEVEL SELECT") )		
			{
		   		ConsecutiveLoginCheck(true);
			}
		}
		else
		{
			if(shouldQuitFromTitleAfterAdvertisement)
			{
				
				Application.Quit();
			}
		}
	}
	
	void OnApplicationQuit()
	{
		// Prefs are saved before scheduling so values changed this session persist even if the
		// notification call fails.
		PlayerPrefs.Save();
		// The first argument is the delay in seconds: 86400 seconds, so the reminder fires one day
		// after quitting.
		AndroidNotificationConfiguration notif = new AndroidNotificationConfiguration(86400L, "Shady Wars - Come back", "Come back and resume your battles in Shady Wars!", "Come back and resume your battles in Shady Wars!");
		notif.extraData = "shady-wars-comeback";
		notif.groupKey = "shady-wars";
		EtceteraAndroid.scheduleNotification(notif);
	}
	
	//Init/Start Game //////////////////////////////////////////////////////////////
	
	void Start()
	{
		// Subscribing before checkForNotifications means a notification found by that check
		// already has NotifcationReceived attached.
		EtceteraAndroidManager.notificationReceivedEvent += NotifcationReceived;
		EtceteraAndroid.checkForNotifications();
		
		// When allowShadyHype is false, the voice-over option is hidden and forced off, and the
		// option labels are redrawn to match.
		if(!allowShadyHype)
		{
			DisableVoiceOverOption();
			HasVoiceOver = false;
			UpdateGenericOptionScreenDisplays();
		}
		
		// The flag is stored as the string "true"; any other value, including the empty default,
		// skips the warning.
		if(PlayerPrefs.GetString("Below Minimum Spec", string.Empty) == "true")
		{
			ShowSimpleDialog("This device is below min spec. You can still play the game but you may not be able to win some of the battles.");
		}
		
		// Init later calls sc.ChangeSceneByName, so sc has to be found here before the coroutine
		// starts.
		sc = FindObjectOfType(typeof(SceneController)) as SceneController;
		SceneController.SceneChanged += HandleSceneChanged;
		
		Chartboost.setShouldRequestInterstitialsInFirstSession(true);
		
		// Only caching for the After3Plays location is logged; other locations are ignored.
		Chartboost.didCacheRewardedVideo += delegate (CBLocation location)
	    {
	        if(location == CBLocation.locationFromName("After3Plays"))
			{
				Debug.Log("CHARTBOOST: Cached reward Video for: After3Plays location.");
			}
	    };
		
		Chartboost.didDisplayRewardedVideo += HandledidDisplayRewardedVideo;
		Chartboost.didDismissRewardedVideo += HandledidDismissRewardedVideo;
		
		SingletonBase<Pushwoosh>.Instance.OnRegisteredForPushNotifications += onRegisteredForPushNotifications;
		SingletonBase<Pushwoosh>.Instance.OnFailedToRegisteredForPushNotifications += onFailedToRegisteredForPushNotifications;
		SingletonBase<Pushwoosh>.Instance.OnPushNotificationsReceived += onPushNotificationsReceived;
		

		
		FlurryAnalytics.startSession("YOUR_FLURRY_API_KEY", true);
		
		// Hides the brag, Facebook, confirmation and share dialogs so none is visible when the
		// game starts.
		CloseTheFuckingBragWindow();
		CloseFBDialog();
		CloseConfirmationDialog();
		CloseShareDialog();
		
		if(Characters == null)
		{
			Characters = characters;
		}
		
		if(gp == null)
		{
			gp = FindObjectOfType(typeof(GamePlay)) as GamePlay;
		}
		
		// Init is a coroutine, so the option refresh on the next line runs right away, before the
		// libraries have loaded.
		StartCoroutine(Init());
		
		UpdateGenericOptionScreenDisplays();
	}
	
	private void HandledidDismissRewardedVideo (CBLocation obj)
	{
		REWARD_VIDEO_ACTIVE = false;
	}

	private void HandledidDisplayRewardedVideo (CBLocation obj)
	{
		REWARD_VIDEO_ACTIVE = true;
	}

	IEnumerator Init()
	{
		// The start time is taken before the 2-second wait and the library work, so both count
		// toward the minimum. If loading ends at 4.5 s, the loop below waits another 1.5 s; if it
		// takes 8 s, there is no extra wait.
		float startInitTime = Time.time;
		float minimumSplashTime = 6.0f; //Minimum Splash Screen Time in seconds.
		
		yield return new WaitForSeconds(2.0f);
		
		// The song library is initialized before UpdateAndLoadLibraries updates and loads it.
		SongLibrary.Instance.Init();
		yield return StartCoroutine(UpdateAndLoadLibraries());
		
		CreateAdBanner();
		Chartboost.cacheInterstitial(CBLocation.Quit);
		
		// These UI refreshes run only after the libraries have finished updating and loading.
		ChangeCharacter(SelectedCharacter);
		InitKenModeButton();
		UpdateCoinLabels();
		RefreshPowerupDisplays();
		
		GoogleIAB.init("YOUR_GOOGLE_PLAY_PUBLIC_KEY");
		
		// billingSupported is static and stays false until billingSupportedEvent sets it true.
		GoogleIABManager.billingSupportedEvent += delegate() {
			Debug.Log("IAB SUPPORTED: TRUE");
			billingSupported = true;
		};
		
		GoogleIABManager.billingNotSupportedEvent += delegate(string error) {
			Debug.LogError("IAB NOT SUPPORTED: " + error);
			billingSupported = false;
		};
		
		
		// Polls once per frame until the minimum splash time has passed.
		while(Time.time - startInitTime < minimumSplashTime)
		{
			yield return null;
		}
		
		sc.ChangeSceneByName("Title");
		
	}
	
	public static void CreateAdBanner()
	{
		// All three conditions must hold: ads not disabled, a reachable network and
		// InternetVerifier confirmation. Otherwise no banner is created and only a log line is
		// written.
		if(ADS_DISABLED == false && Application.internetReachability != NetworkReachability.NotReachable && InternetVerifier.Instance.isNetVerified())
		{
			Debug.Log("SHOWING AN AD");
			AdMobAndroid.createBanner("YOUR_ADMOB_BANNER_UNIT_ID", AdMobAndroidAd.smartBanner, AdMobAdPlacement.TopCenter);
		}
		else
		{
			Debug.Log("No internet or ads disabled. Not showing an ad.");
		}
	}
	
	void Update()
	{
		if(Input.GetKeyDown(KeyCode.L))
		{
			// The OK action is CloseConfirmationDialog, so confirming just closes this dialog.
			ShowConfirmationDialog("Test Confirmation Dialog " + dialogNumber, "CloseConfirmationDialog", gameObject, null, UIButtonMessage.ArgumentType.None, true);
			dialogNumber++;
		}
		
		// Runs every frame, after the key check above.
		ManageDialogStack();
	}
	
	IEnumerator UpdateAndLoadLibraries()
	{
		// Cleared first so entries from an earlier run can't satisfy the key check below.
		LoadedScriptsDictionary.Clear();
		// Started but not awaited, so CheckServerSwitches runs alongside the library updates.
		StartCoroutine(CheckServerSwitches());
		// The song update is awaited before the levels update; each is expected to add its four
		// entries to LoadedScriptsDictionary.
		yield return StartCoroutine(SongLibrary.Instance.UpdateSongLibrary());
		yield return StartCoroutine(UpdateLevelsLibrary());
		
		// All eight keys must be present. If either update added none, nothing is written and the
		// keys that do exist are logged.
		if(LoadedScriptsDictionary.ContainsKey("SongLibrary-bytes")
			&& LoadedScriptsDictionary.ContainsKey("SongLibrary-path")
			&& LoadedScriptsDictionary.ContainsKey("SongLibrary-version")
			&& LoadedScriptsDictionary.ContainsKey("SongLibrary-endOfFile")
			&& LoadedScriptsDictionary.ContainsKey("LevelsLibrary-bytes")
			&& LoadedScriptsDictionary.ContainsKey("LevelsLibrary-path")
			&& LoadedScriptsDictionary.ContainsKey("LevelsLibrary-version")
			&& LoadedScriptsDictionary.ContainsKey("LevelsLibrary-endOfFile"))
		{	
			// Convert.ToInt32 accepts any numeric type stored for the version. The other entries
			// are cast directly, so they must be stored as exactly string, bool and byte[], or the
			// cast throws.
			int songLibVersion = Convert.ToInt32(LoadedScriptsDictionary["SongLibrary-version"]);
			string songLibPath = (string)LoadedScriptsDictionary["SongLibrary-path"];
			bool songLibEOF = (bool)LoadedScriptsDictionary["SongLibrary-endOfFile"];
			byte[] songLibBytes = (byte[])LoadedScriptsDictionary["SongLibrary-bytes"];
			
			int levelLibVersion = Convert.ToInt32(LoadedScriptsDictionary["LevelsLibrary-version"]);
			string levelLibPath = (string)LoadedScriptsDictionary["LevelsLibrary-path"];
			bool levelLibEOF = (bool)LoadedScriptsDictionary["LevelsLibrary-endOfFile"];
			byte[] levelLibBytes = (byte[])LoadedScriptsDictionary["LevelsLibrary-bytes"];
			
			bool canWrite = false;
			
			// Both files are written only as a pair. Versions 7 and 7 pass, while 7 and 6, or -1
			// and -1, fail. Each library also needs bytes, a non-empty path and endOfFile true.
			if(levelLibVersion == songLibVersion && levelLibVersion >= 0 && songLibVersion >= 0)
			{
				if((levelLibBytes != null && !string.IsNullOrEmpty(levelLibPath) && levelLibEOF == true)
					&& (songLibBytes != null && !string.IsNullOrEmpty(songLibPath) && songLibEOF == true))
				{
					canWrite = true;
				}
				else
				{
					Debug.LogError("There are invalid data parameters of some kind related to the SongLibrary and Levels Library");
				}
			}
			else
			{
				Debug.LogError(string.Format("Library Version Numbers do not match each other. {0} and {1}", levelLibVersion, songLibVersion));
			}
			
			if(canWrite)
			{
				// The song file is written before the levels file. An IO exception here ends the
				// coroutine before the second write and before the loads below.
				File.WriteAllBytes(songLibPath, songLibBytes);
				File.WriteAllBytes(levelLibPath, levelLibBytes);
			}
			else
			{
				Debug.LogError("Can't write to disk.");
			}
		}
		else
		{
			Debug.LogError("Some of the keys are missing from the dictionary...");
			foreach(KeyValuePair<string, object> keypair in LoadedScriptsDictionary)
			{
				Debug.Log("Key: " + keypair.Key);
			}
		}
		
		//LOAD LIBRARIES AFTER ATTEMPTING TO UPDATE THEM.
		yield return StartCoroutine(SongLibrary.Instance.LoadSongLibrary());
		// Loading runs whether or not the write happened, so the library files already on disk are
		// used when the update is rejected.
		yield return StartCoroutine(LoadLevelsLibrary());
	}
	
	public static string GetLastSongNameInRound(int groupID)
	{
		// Last returns the final level with this groupID and throws InvalidOperationException if
		// none matches. For levels in groups 1, 1, 2, 2 and groupID 1, the second level supplies
		// the SongID.
		Level lastLevelInRound = Levels.Last((Level s) => s.groupID == groupID);
		return SongLibrary.Instance.GetSongName(lastLevelInRound.SongID);
	}
	
	//IMPORTANT!!! Debug code to recieve notificaiton
    void NotifcationReceived( string n )
    {
    	Debug.Log("Got Notification " + n);
    }
	
	
	// (1)
	private void onRegisteredForPushNotifications(string token)
	{
		// The token is only logged; nothing here stores it.
		string message = "Received token: \n" + token; 
		
		Debug.Log(message);
	}
 
	// (2)
	private void onFailedToRegisteredForPushNotifications(string error)
	{	
		string message = "Error ocurred while registering to push notifications: \n" + error; 
		Debug.Log(message);		
	}
 
	// (3)
	private void onPushNotificationsReceived(string payload)
	{
		string message = "Received push notificaiton: \n" + payload;
		Debug.Log(message); 		
	}
	
	//Full Game Purchase ////////////////////////////////////////////////////////////
	
	
	public void ToggleVideoAds()
	{
		// Only players with FULLGAMEUNLOCKED or ADS_DISABLED can change this. Turning video ads
		// off asks for confirmation first, while turning them back on happens at once.
		if(FULLGAMEUNLOCKED || ADS_DISABLED)
		{
			if(CanShowVideoAd)
			{
				ShowConfirmationDialog("Are you sure you want to disable Video Ads that earn coins?", "DisableVideoAds", gameObject, null, UIButtonMessage.ArgumentType.None, true);
			}
			else
			{
				CanShowVideoAd = true;
				UpdateGenericOptionScreenDisplays();
			}
		}
		else
		{
			ShowSimpleDialog("You must purchase REMOVE ADS or ALL CONTENT to disable advertisements.");
		}
	}
	
	/// <summary>
	/// Called by name from the confirmation dialog set up in ToggleVideoAds, so renaming it breaks
	/// that dialog.
	/// </summary>
	private void DisableVideoAds()
	{
		CanShowVideoAd = false;
		UpdateGenericOptionScreenDisplays();
		CloseConfirmationDialog();
	}
	
	public static event System.Action PurchaseFailed;
	public static event System.Action PurchaseSuccess;
	
	public static event System.Action<string, string> PurchaseStarted;

	public static event System.Action PurchaseCanceled;

	public static event System.Action RestoreFailed;
	public static event System.Action RestoreSuccess;
	
	public void WatchCoinVideoFromStore(int coinRewardAmount)
	{
		bool haveNetwork = Application.internetReachability != NetworkReachability.NotReachable && InternetVerifier.Instance.isNetVerified();
		CBLocation storeOfferLocation = CBLocation.locationFromName("Store Screen Offer");
		// A rewarded video is cached for the store location on every call, before any of the
		// checks below.
		Chartboost.cacheRewardedVideo(storeOfferLocation);
		
		// The 50-coin offer is gated by the server's date; other amounts use a per-amount cooldown
		// flag in PlayerPrefs.
		if(haveNetwork && coinRewardAmount == 50)
		{
			Debug.Log("trying 50");
			// The mustPlayLevelFirst flag reads "false" when clear; any other stored value means a
			// battle must be won first.
			if(PlayerPrefs.GetString("StoreCoinReward mustPlayLevelFirst?", "false") == "false")
			{
				WWWForm serverForm = new WWWForm();
				serverForm.AddField("getServerDate", "true");
				latestServerDateString = string.Empty;
				Debug.Log("Contacting server for server date/time");
				ServerController.Instance.CallFacebookServer(serverForm, (string result) => 
				{
					Debug.Log("GOT SERVER DATE/TIME: " + result);
					// The reply is Base64 text whose UTF-8 decoding must parse with
					// DateTime.Parse, or the callback throws.
					latestServerDateString = Encoding.UTF8.GetString(Convert.FromBase64String(result));
					
					DateTime curServerDate = DateTime.Parse(latestServerDateString);
					DateTime nextAvailableDate = StoreCoin50_NextAvailableDate_UTC_ServerTime;
					
					if(curServerDate >= nextAvailableDate || nextAvailableDate == DateTime.Now)
					{
						Debug.Log("Enough time has passed to do the 50 coin offer.");
						// The dialog's OK calls DoWatchCoinVideoFromStore by name, passing
						// coinRewardAmount as an integer argument.
						ShowConfirmationDialog(string.Format("Watch a short video to earn {0} coins?" , coinRewardAmount.ToString("n0")), "DoWatchCoinVideoFromStore", gameObject, coinRewardAmount, UIButtonMessage.ArgumentType.Integer, true);
					}
					else
					{
						// Current minus next is negative while waiting, and Mathf.Abs makes it
						// positive: a server date 1.6 days before the next available date gives
						// -1.6, which Convert.ToInt32 rounds to -2 and the dialog shows as 2.
						int NUMBER_OF_DAYS_LEFT = Convert.ToInt32((curServerDate - nextAvailableDate).TotalDays);
						ShowSimpleDialog(string.Format("You can complete this offer again in {0} days.", Mathf.Abs(NUMBER_OF_DAYS_LEFT).ToString("n0")));
					}
				}, false);
			}
			else if(PlayerPrefs.GetString("StoreCoinReward mustPlayLevelFirst?", "false") != "false")
			{
				ShowSimpleDialog("Win any battle, then come back and get these coins.");	
			}
			else
			{
				ShowSimpleDialog("You have already completed this offer.");	
			}
		}
		else if(!haveNetwork && coinRewardAmount == 50)
		{
			ShowSimpleDialog("You must have an active internet connection to use this feature. Please check your connection and try again.");
		}
		else
		{
		
			// The cooldown key includes the amount, for example "StoreCoinReward isOnCoolDown:
			// 20", so each button cools down on its own. Both flags must read "false" for the
			// video to be offered.
			if(PlayerPrefs.GetString("StoreCoinReward isOnCoolDown: " + coinRewardAmount, "false") == "false" && PlayerPrefs.GetString("StoreCoinReward mustPlayLevelFirst?", "false") == "false")
			{
				
				ShowConfirmationDialog(string.Format("Watch a short video to earn {0} coins?" , coinRewardAmount.ToString("n0")), "DoWatchCoinVideoFromStore", gameObject, coinRewardAmount, UIButtonMessage.ArgumentType.Integer, true);
				
			}
			else if(PlayerPrefs.GetString("StoreCoinReward mustPlayLevelFirst?", "false") != "false")
			{
				ShowSimpleDialog("Win any battle, then come back and get these coins.");	
			}
			else
			{
				ShowSimpleDialog("You have already completed this offer.");	
			}
		}
	}
	
	//Dialogs ////////////////////////////////////////////////////////////

	#region Dialogs

	public static event System.Action<bool> gamePauseChanged;
	private static bool _paused;

	private static float lastDialogClosedTime;

	/// <summary>
	/// Static, so the list is shared by every Game and survives scene loads.
	/// </summary>
	private static List<CustomConfirmationDialog> dialogStack = new List<CustomConfirmationDialog>();

	[SerializeField] GameObject volumeDialog;
	[SerializeField] GameObject fingerDialog;
	[SerializeField] GameObject unexpectedRewardTutorialDialog;
	[SerializeField] GameObject shieldTutorialDialog;
	[SerializeField] GameObject ConfirmationDialog;
	[SerializeField] GameObject tutorialWindow;
	[SerializeField] GameObject WaitingDialog;
	[SerializeField] UILabel ConfirmationDialogLabel;
	[SerializeField] UILabel ConfirmationDialogSubLabel;
	[SerializeField] GameObject ConfirmationDialogOverlay;
	[SerializeField] GameObject rateDialog;
	[SerializeField] GameObject store_fullGameUnlockButton;
	[SerializeField] GameObject store_removeAdsButton;
	[SerializeField] GameObject store_extremeUnlockButton;
	[SerializeField] GameObject store_allCharactersUnlockButton;
	[SerializeField] GameObject store_shadyHypeUnlockButton;
	[SerializeField] GameObject store_ThreeLivesForeverUnlockButton;
	[SerializeField] GameObject store_LifeExtenderUnlockButton;
	[SerializeField] GameObject store_RoboShooterUnlockButton;
	[SerializeField] GameObject store_InvincibilityUnlockButton;
	[SerializeField] GameObject store_RapBabyUnlockButton;
	[SerializeField] GameObject store_RapProUnlockButton;
	[SerializeField] GameObject store_RapGodUnlockButton;
	[SerializeField] GameObject store_SuperPowerPackUnlockButton;
	[SerializeField] GameObject store_DoubleUpUnlockButton;
	[SerializeField] GameObject store_CoinsVideoAdButton_10;
	[SerializeField] GameObject store_CoinsVideoAdButton_20;
	[SerializeField] GameObject store_CoinsVideoAdButton_30;
	[SerializeField] GameObject store_CoinsVideoAdButton_40;
	[SerializeField] GameObject store_CoinsVideoAdButton_50;



	[SerializeField] GameObject title_HowToPlayAndShopButton;

	[SerializeField] UIButtonMessage confirmation_OKButton, confirmation_CancelButton;

	[SerializeField] AudioClip coinSound;
	[SerializeField] UILabel[] coinLabels;

	[SerializeField] GameObject[] helpScreens;
	[SerializeField] GameObject helpNextButton, helpPrevButton;
	int currentHelpScreen = 0;
	
	public static bool canPlayCoinSound = false;

	#endregion

	/// <summary>
	/// Set only by the billing events registered in Init; false until billingSupportedEvent fires.
	/// </summary>
	private static bool billingSupported;

	[SerializeField]
	private UILabel UR_tutorialLabel;

	[SerializeField]
	private Transform rewardButtonOriginalParent;

	[SerializeField]
	private Transform rewardButtonTransform;

	[SerializeField]
	private Transform rewardButtonPopupParent;

	// Score
	public UITexture Badge_Bronze;
	public UITexture Badge_Silver;
	public UITexture Badge_Gold;

	public Texture medal_Bronze_Round1;
	public Texture medal_Silver_Round1;
	public Texture medal_Gold_Round1;

	public Texture medal_Bronze_Round2;
	public Texture medal_Silver_Round2;
	public Texture medal_Gold_Round2;

	public Texture medal_Bronze_Round3;
	public Texture medal_Silver_Round3;
	public Texture medal_Gold_Round3;

	public Texture medal_Ken;
	bool refreshingLevelDisplays;
	#region Level_Select

	[SerializeField] private List<Level> _levels = new List<Level>();

	[SerializeField] GameObject levelOneSelector;
	[SerializeField] GameObject levelTwoSelector;
	[SerializeField] GameObject levelThreeSelector;

	[SerializeField] UILabel levelOneNumber;
	[SerializeField] UILabel levelTwoNumber;
	[SerializeField] UILabel levelThreeNumber;

	[SerializeField] UITexture levelDisplayImage;
	[SerializeField] UILabel levelScoreLabel;
	[SerializeField] UILabel songTitle;
	[SerializeField] UILabel roundLabel;

	[SerializeField] GameObject playButton;

	[SerializeField] GameObject levelCostDisplay;
	[SerializeField] GameObject badgeDisplayObject;
	[SerializeField] GameObject centerfoldLock;

	#endregion
	
	#region Battle Screen

	[SerializeField] UILabel loadingMessageLabel;
	[SerializeField] UILabel loadingArtistAndSongName;
	[SerializeField] UILabel loadingRoundLabel;
	
	[SerializeField] UIProgressBar loadingBar;


 	#endregion

	#region Options

	[SerializeField] UIButtonMessage videoAdToggleButton;
	[SerializeField] UIButtonMessage explicitLyricToggleButton;
	[SerializeField] UIButtonMessage shakeToggleButton;
	[SerializeField] UIButtonMessage voiceOverToggleButton;
	[SerializeField] GameObject voiceOverOption;
	[SerializeField] GameObject OLDSHADYHYPESTOREOPTION;
	

	#endregion
	
	#region Character_Select

	int characterScreenIndex = 0;

	[SerializeField] List<GameObject> characterSelectionBoxes = new List<GameObject>();

	[SerializeField] GameObject characterSelectButton;
	[SerializeField] GameObject characterPreviewLock;
	[SerializeField] GameObject characterUnlockAll;

	[SerializeField] UI2DSprite[] characterPreviewImage;
	[SerializeField] UILabel characterNameLabel, characterBioLabel;

	[SerializeField] UITexture fastBulletDisplay, shieldDisplay, extraLifeDisplay;
	[SerializeField] UI2DSprite fastBulletDisplay_Menu, shieldDisplay_Menu;
	[SerializeField] UI2DSprite[] extraLifeMenuDisplays;

	#endregion

	#region Upgrade
	int upgradeScreenSelectionIndex = 1;

	[SerializeField] UILabel powerUpCost;

	[SerializeField] GameObject shieldSelectionBox;
	[SerializeField] GameObject fastBulletSelectionBox;

	[SerializeField] GameObject upgradeSelectionPreviewLock;
	[SerializeField] GameObject extraLife1SelectionBox;
	[SerializeField] GameObject extraLife2SelectionBox;
	[SerializeField] GameObject shieldLock;
	[SerializeField] GameObject fastBulletLock;
	[SerializeField] GameObject extraLife1Lock;
	[SerializeField] GameObject extraLife2Lock;
	[SerializeField] UI2DSprite upgradeSelectionPreview;

	[SerializeField] Sprite shieldPreviewTexture, fastBulletPreviewTexture, extraLifePreviewTexture;

	[SerializeField] UILabel upgradeSelection_TitleLabel, upgradeSelection_OWNEDLabel, upgradeSelection_DescriptionLabel, upgradeSelection_TagLabel;

	[SerializeField] GameObject upgradeScreenUnlockButton;
	#endregion

	#region Share
	[SerializeField] GameObject downloadPopup;
	[SerializeField] GameObject shareDialogPopup;
	#endregion
	
  	#region Brag Window ----------------
	[SerializeField] UIPanel theFuckingBragWindow;
	[SerializeField] UILabel theFuckingBragWindow_Label;
	[SerializeField] UIButtonMessage bragWindowOK_Button, bragWindowCANCEL_Button;
  	#endregion -------------------------
	
	#region Extra_Stuff //HUD, Credits, etc.

	[SerializeField] UILabel creditsLabel;
	#endregion


	#region Prefabs
	/// <summary>
	/// Assigned in Start; it stays null until then, and Init relies on it to switch to the Title
	/// scene.
	/// </summary>
	SceneController sc;
  	[SerializeField] GameObject levelObject;

  	[SerializeField] public Transform levelContainer;
	#endregion

	bool changingLevels = false;

	string cbAppID = "YOUR_CHARTBOOST_APP_ID";
	string cbSignature = "YOUR_CHARTBOOST_APP_SIGNATURE";
	
	private int bonusCount = 0;
	public int lastBonusLevel = -1;
	
	/// <summary>
	/// Stays null until assigned, and HandleSceneChanged passes it to CenterList as it is.
	/// </summary>
	GameObject objectToCenterOn;

}
