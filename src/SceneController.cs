/*
 * Switches between screens that are child game objects of one Unity scene by fading a plane to
 * black, swapping which object is active, then fading back. ChangeScene records the previous and
 * current indices, logs the change for analytics, keeps a trail of visited menu screens for
 * PreviousScene, and picks music and refresh calls by matching substrings of the screen names. The
 * changingScene flag drops any ChangeScene or PreviousScene call made before the coroutine has
 * swapped the objects. Start hides every screen and then asks for the one whose name contains
 * "Splash".
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Prime31;
using System;
using System.Linq;
using UnityEngine.SocialPlatforms;


public class SceneController : MonoBehaviour
{
	#region Public Properties
	public static int CurrentScene
	{
		get
		{
			// Searches the scene on every read instead of using the cached Instance.
			SceneController sceneController = (SceneController)FindObjectOfType( typeof( SceneController ) );
			return sceneController.currentScene;
		}
	}

	public static string CurrentSceneName
	{
		get
		{
			SceneController sceneController = (SceneController)FindObjectOfType( typeof( SceneController ) );
			return sceneController.scenes[sceneController.currentScene].name;
		}
	}
	#endregion

	#region Singleton
	public static SceneController _instance;

	public static SceneController Instance
	{
		get
		{
			if( _instance == null )
			{
				_instance = FindObjectOfType( typeof( SceneController ) ) as SceneController;
			}
			if( _instance == null )
			{
				Debug.LogError( "Scene Controller instance could not be found in the scene." );
			}

			return _instance;
		}
	}
	#endregion

	/// <summary>
	/// Raised by SetScene after the swap, but not by SetSceneToGameplay.
	/// </summary>
	public static event System.Action SceneChanged;

	#region Private variables
	[SerializeField]
	private UIWidget cameraFadePlane;

	// An array of scene game objects to deactivate/activate. (These should be parented under SceneController). 
	[SerializeField]
	private List<GameObject> scenes = new List<GameObject>();
	/// <summary>
	/// Indices of visited menu screens, with the last entry normally the one on show; PreviousScene
	/// pops it.
	/// </summary>
	[SerializeField]
	private List<int> crumbTrail = new List<int>();

	// Camera that is always active, for drawing our menu
	[SerializeField]
	GameObject menuCamera;

	// Scene numbers
	private int currentScene;
	public int previousScene;

	private AudioManager audioManager;

	/// <summary>
	/// Set when a change is accepted and cleared once the objects are swapped, before the fade back
	/// in.
	/// </summary>
	private bool changingScene = false;

	#endregion

	void Start()
	{
		audioManager = ( AudioManager ) FindObjectOfType( typeof( AudioManager ) );
		// Color.black has alpha 1, so the screen starts covered and the first SetScene only fades
		// in.
		cameraFadePlane.color = Color.black;

		// Hack to ensure all Scene Game Objects are inactive by default.
		for( int i = 0; i < scenes.Count; i++ )
		{
			scenes[i].SetActive( false );
		}

		ChangeSceneByName( "Splash" );
	}

	// Change the scene. 
	public void ChangeScene( string sceneNumber )
	{
		// Convert.ToInt16 throws on text that is not a number or is outside the Int16 range.
		ChangeScene( Convert.ToInt16( sceneNumber ) );
	}

	public void ChangeSceneByName( string sceneName )
	{
		int sceneIndex = 0;
		for( int i = 0; i < scenes.Count; ++i )
		{
			// Case-insensitive substring match where the first hit wins; with no hit, sceneIndex
			// stays 0.
			if( scenes[ i ].name.ToUpper().Contains( sceneName.ToUpper() ) )
			{
				sceneIndex = i;
				break;
			}
		}
		// If the match is already current (including Splash at index 0 on startup, since
		// currentScene starts at 0), nothing happens.
		if( sceneIndex != currentScene ) ChangeScene( sceneIndex );
	}

	public void GoToStore( string purchaseID )
	{
		ChangeSceneByName( "Store" );
		// The purchase starts at once, while the store screen is still waiting on the fade, and
		// also when a change in progress made ChangeScene ignore the request.
		Game.PurchaseProduct( purchaseID );
	}

	public void ChangeScene( int sceneNumber )
	{
		if( changingScene )
		{
			return;
		}

		changingScene = true;

		Resources.UnloadUnusedAssets();
		System.GC.Collect();

		previousScene = currentScene;
		currentScene = sceneNumber;

		Dictionary<string, string> parameters = new Dictionary<string, string>();
		parameters.Add( "From Scene", scenes[previousScene].gameObject.name );
		parameters.Add( "To Scene", scenes[currentScene].gameObject.name );
		Prime31.FlurryAnalytics.logEvent( "Scene Changed", parameters, false );

		bool validToAdd = true;
		// Going to the screen already at the end of the trail adds nothing. For example, with the
		// trail [1, 3], another change to 3 leaves it as it is.
		if( crumbTrail.Count > 0 && currentScene == crumbTrail[crumbTrail.Count - 1] ) validToAdd = false;
		// Transient screens are kept out of the trail. This check is case-sensitive, unlike the
		// other name checks.
		if( validToAdd && !scenes[currentScene].name.Contains( "Purchase" ) && !scenes[currentScene].name.Contains( "Gameplay" ) && !scenes[currentScene].name.Contains( "Loading" ) && !scenes[currentScene].name.Contains( "Splash" ) ) crumbTrail.Add( sceneNumber );

		if( scenes[currentScene].name.ToUpper().Contains( "TITLE" ) )
		{
			if( audioManager != null )
			{
				DG.Tweening.DOTween.Kill( audioManager );
				audioManager.PlayMusic( AudioManager.Music.Intro );
			}

			Leaderboard_Medals.Instance.UpdateTitleDisplay();
			Game.Instance.UpdateHowToPlayButton_Title();
		}


		// Menu music plays when entering Level Select, or when leaving Gameplay for anything other
		// than Loading.
		if( scenes[currentScene].name.ToUpper().Contains( "LEVEL SELECT" ) || ( scenes[previousScene].name.ToUpper().Contains( "GAMEPLAY" ) && !scenes[currentScene].name.ToUpper().Contains( "LOADING" ) ) )
		{
			if( audioManager != null )
			{
				DG.Tweening.DOTween.Kill( audioManager );
				audioManager.PlayMusic( AudioManager.Music.Menu );
			}

			Game.ForceRebuildLevelList();
		}

		if( scenes[currentScene].name.ToUpper().Contains( "LOADING" ) )
		{
			if( audioManager != null )
			{
				audioManager.FadeOutMusic();
			}
		}

		if( scenes[currentScene].name.ToUpper().Contains( "GAMEPLAY" ) )
		{
			StartCoroutine( SetSceneToGameplay() );
		}
		else
		{
			// Only changes to screens that are not Gameplay go through SetScene and raise
			// SceneChanged.
			GamePlay.ResetUR();
			StartCoroutine( SetScene() );
		}
	}

	// Sets the scene to be visible. Called once previous scene has faded to black.
	IEnumerator SetScene()
	{
		yield return StartCoroutine( Fade( 1.0f ) );
		scenes[previousScene].SetActive( false );
		scenes[currentScene].SetActive( true );

		if( scenes[currentScene].name.ToUpper().Contains( "LEVEL SELECT" ) )
		{
			Game.Instance.ConsecutiveLoginCheck( false );
			GamePlay.Instance.Disable();
		}

		// Cleared before the fade in, so a new change can start while the screen is still fading
		// back.
		changingScene = false;

		if( SceneChanged != null )
		{
			SceneChanged();
		}

		yield return StartCoroutine( Fade( 0.0f ) );
	}

	IEnumerator SetSceneToGameplay()
	{
		yield return StartCoroutine( Fade( 1.0f ) );

		scenes[previousScene].SetActive( false );
		scenes[currentScene].SetActive( true );
		changingScene = false;

		GamePlay.Instance.Init();
	}

	/// <summary>
	/// Needs at least two trail entries; with fewer, indexing throws. Like ChangeScene, it is dropped
	/// during a fade; it does not log analytics or change music.
	/// </summary>
	public void PreviousScene()
	{
		if( changingScene )
		{
			return;
		}

		changingScene = true;

		previousScene = currentScene;
		// Because Gameplay is never added to the trail, going back from it skips a step. With the
		// trail [1, 3] and Gameplay on show, this goes to 1 and removes 3.
		currentScene = crumbTrail[crumbTrail.Count - 2];
		crumbTrail.RemoveAt( crumbTrail.Count - 1 );
		StartCoroutine( SetScene() );
	}

	public IEnumerator Fade( float alphaTarget )
	{
		// The tween runs for 0.5 s and the wait matches it, so a change takes about 1 s in total.
		TweenAlpha.Begin( cameraFadePlane.gameObject, 0.5f, alphaTarget );
		yield return new WaitForSeconds( 0.5f );
	}
}
