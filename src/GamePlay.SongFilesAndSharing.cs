/*
 * Loads a level's song data from asset bundles, turns its event script into song events and action
 * events, and handles the end-of-round jobs: saving and submitting scores, sharing a medal
 * screenshot and fading out the music. LoadLevelBundleFiles fills levelBundleFiles and
 * atlasBundleFiles, and LoadSongEvents searches levelBundleFiles for the script, so the bundle
 * load has to finish first. The parsed action events feed ActionEventList, which UpdateProgressBar
 * scans for its start and end times. Everything is keyed off Game.SelectedLevel, and the shared
 * MusicPlayer is used by the progress bar, the clip loader and the end-time fade.
 */
using UnityEngine;
using System;
using System.Linq;

using System.Collections;
using System.Collections.Generic;
using JsonFx.Json;
using Prime31;
using DG.Tweening;

public partial class GamePlay : MonoBehaviour {
    public enum UnexpectedReward {
        LaserNeedle,
        HyperBlast,
        MonsterBullet,
        None
    };
	
	/// <summary>
	/// Plain holder for the run state at a checkpoint; ToString formats every field for log output.
	/// </summary>
	public class CheckPoint {
		public int index;
		public int score;
		public int lives;
		public int bullets;
		public float shield;

		public CheckPoint()
		{

		}

		public override string ToString ()
		{
			return string.Format("Checkpoint index:{0}, score:{1}, lives:{2}, bullets:{3}, shield:{4}",index,score,lives,bullets,shield);
		}
	}
	
	/// <summary>
	/// The getter always reads the stored preference under key "EC" and returns 50 if none was ever
	/// saved; the setter writes both the mEC field and that preference.
	/// </summary>
	public static int EC
	{
		get{
			return PlayerPrefs.GetInt("EC",50);
		}
		set{
			mEC = value;
			PlayerPrefs.SetInt("EC",mEC);
		}
	}
	
	/// <summary>
	/// True once the fail count for the selected level is greater than SC, as long as the level has
	/// not been beaten.
	/// </summary>
	public static bool needHelp
		{get{return (Game.LevelFails() > SC && !Game.DidBeatLevel(Game.SelectedLevel));}}
	public int actionCounter
	{
		get
		{
			return mAction;
		}
		set
		{
			mAction = value;
		}
	}
	
	/// <summary>
	/// Lazily resolves the AudioSource on Instance's GameObject, adding one if none exists, and
	/// caches it in mPlayer. Unity's null check on a destroyed component also triggers the lookup
	/// again. Instance must already be set before the first access.
	/// </summary>
	public static AudioSource MusicPlayer
	{
		get
		{
			if(mPlayer == null){
				mPlayer = Instance.gameObject.GetComponent<AudioSource>();
				if(mPlayer == null){
					mPlayer = Instance.gameObject.AddComponent<AudioSource>();
				}
			}
			return mPlayer;
		}
	}
	
	/// <summary>
	/// Creates the shield from its prefab on first access, as a child of cachedCharacter, but only
	/// when a character exists; without one it returns whatever shieldObj holds, possibly null.
	/// SetParent with false keeps the prefab's local values, which are then overwritten with unit
	/// scale and shieldPosition.
	/// </summary>
	private GameObject shieldObject
	{
		get{
			if(characterObject != null && shieldObj == null){
				shieldObj = Instantiate(shieldPrefab) as GameObject;
				shieldObj.transform.SetParent(cachedCharacter,false);
				shieldObj.transform.localScale = Vector3.one;
				shieldObj.transform.localPosition = shieldPosition;
			}
			return shieldObj;
		}
	}
	
	/// <summary>
	/// Same lazy creation as shieldObject, but the blast sits at the character's local origin.
	/// </summary>
	private GameObject hyperBlastObject
	{
		get{
			if(characterObject != null && hyperBlastObj == null){
				hyperBlastObj = Instantiate(hyperBlastPrefab) as GameObject;
				hyperBlastObj.transform.SetParent(cachedCharacter,false);
				hyperBlastObj.transform.localScale = Vector3.one;
				hyperBlastObj.transform.localPosition = Vector3.zero;
			}
			return hyperBlastObj;
		}
	}
	
	/// <summary>
	/// Start time is the value of the first SetTime action event, or 0 with none; end time is the
	/// first EndTime value, or the clip length, and it is kept in endSeconds. Example: SetTime 10,
	/// EndTime 70, clip at 40 gives (40-10)/(70-10) = 0.5.
	/// </summary>
	void UpdateProgressBar ()
	{
		float clipLength = MusicPlayer.clip != null ? MusicPlayer.clip.length : 0f;
		float startSeconds = (ActionEventList != null && ActionEventList.Count > 0 && ActionEventList.FirstOrDefault(a => a.type == ActionEvent.EventType.SetTime) != null) ? Convert.ToSingle(ActionEventList.FirstOrDefault(a => a.type == ActionEvent.EventType.SetTime).value) : 0f;
		endSeconds = (ActionEventList != null && ActionEventList.Count > 0 && ActionEventList.FirstOrDefault(a => a.type == ActionEvent.EventType.EndTime) != null) ? Convert.ToSingle(ActionEventList.FirstOrDefault(a => a.type == ActionEvent.EventType.EndTime).value) : clipLength;
		
		// While stopped, the bar sits at the start time unless a checkpoint start overrides it
		// below.
		currentTime = MusicPlayer.isPlaying ? MusicPlayer.time : startSeconds;
		
		float progress = MusicPlayer.clip != null ? Mathf.Clamp((currentTime - startSeconds)/(endSeconds - startSeconds),0f,1f) : 0f;
		
		// Before playback resumes from a checkpoint, the bar shows that checkpoint's syncTime
		// instead; startAtCheckpoint must be a valid index into checkpointList.
		if(startAtCheckpoint > -1 && !MusicPlayer.isPlaying){
			currentTime = checkpointList[startAtCheckpoint].syncTime;
			progress = Mathf.Clamp((currentTime - startSeconds)/(endSeconds - startSeconds),0f,1f);
		}
		
		// Rounds to whole percent, so 0.456 becomes 46 and shows as 0.46.
		progressSlider.value = Mathf.Clamp(Mathf.RoundToInt(progress * 100)/100f,0f,1f);
	}
	
	/// <summary>
	/// Returns null when there is no character object, otherwise fetches and caches its animation
	/// controller once.
	/// </summary>
	public static CharacterAnimationController characterAnim
	{
		get
		{
			if(characterObject == null){
				return null;
			}
			if(charAnim == null){
				charAnim = characterObject.GetComponent<CharacterAnimationController>();
			}
			return charAnim;
		}
		private set
		{ charAnim = value;}
	}
	public static UI2DSprite characterSprite
	{
		get
		{
			if(charSprite == null){
				charSprite = characterObject.GetComponent<UI2DSprite>();
			}
			return charSprite;
		}
	}
	
	/// <summary>
	/// Forwards to the current Instance's currentLives and logs every assignment.
	/// </summary>
	public static int lives
	{
		get
		{
			return Instance.currentLives;
		}
		set
		{
			Instance.currentLives = value;
			Debug.Log("CurrentLives set to : " + value);
		}
	}
	
	#region LeaderBoards
	
	/// <summary>
	/// Saves the score locally only when it beats the stored best, so a tie keeps the old value.
	/// Server submission needs a valid Facebook session and user data with a user ID; otherwise the
	/// first failing condition is logged and nothing is sent.
	/// </summary>
	void RegisterScore()
	{
		if(CurrentScore > Game.Score(Game.SelectedLevel)){
			
			Game.SetScore(Game.SelectedLevel,CurrentScore);
		}
		
		if(FacebookAndroid.isSessionValid() && FBController.me != null && !string.IsNullOrEmpty(FBController.me.userID)){
			//Leaderboards
			Leaderboard_Medals.Instance.SubmitMedals();
			// The score goes in under the level's levelID, and friend scores for that same ID are
			// requested right after.
			Leaderboard.Instance.SubmitScore(CurrentScore, Game.Levels[Game.SelectedLevel].levelID);
			Leaderboard.Instance.GetFriendScores(Game.Levels[Game.SelectedLevel].levelID);
		}
		else{
			bool isSessionValid = FacebookAndroid.isSessionValid();
			if(!isSessionValid)
				Debug.LogWarning("Did not submit score to server because we are not logged in to FACEBOOK");
			else if(FBController.me == null)
				Debug.LogError("Did not submit score to server because FACEBOOK User Data is null");
			else if(string.IsNullOrEmpty(FBController.me.userID))
				Debug.Log("Did not submit score to server because we are not logged in to FACEBOOK");
		}
	}
	
	#endregion
	
	void LoadSpriteAtlas()
	{
		// iconList is null after a load that never finished; the old atlas image is kept aside so
		// the new load's handler can destroy it.
		if(iconList != null)
			iconList.Clear ();
		iconList = null;
		Texture2D oldAtlasImage = atlasImage;
		atlasImage = null;
		string levelAtlasFilename = Game.Levels[Game.SelectedLevel].AtlasFilename;
		
		// Declared as null first so the lambda can refer to itself and unsubscribe after its first
		// call, which keeps one load from being handled twice. The old image is destroyed only if
		// the loader returned a different texture.
		Action<List<AtlasReader.Icon>,Texture2D> atlasLoaded = null;
		atlasLoaded = (_iconList,_atlasImage) => {
			AtlasReader.AtlasLoaded -= atlasLoaded;
			iconList = _iconList;
			if(oldAtlasImage != null && oldAtlasImage != _atlasImage)
				Destroy(oldAtlasImage);
			atlasImage = _atlasImage;
		};
		
		AtlasReader.AtlasLoaded += atlasLoaded;
		AtlasReader.LoadAtlas(levelAtlasFilename);
	}
	
	/// <summary>
	/// Finds the script named eventScriptFilename plus ".sng" in levelBundleFiles, parses its JSON,
	/// and passes the song events and action events to callbackMethod. The callback is skipped when
	/// the "Events" key is missing.
	/// </summary>
	public IEnumerator LoadSongEvents (Action<List<SongEvent>,List<ActionEvent>> callbackMethod)
	{
		string filename = Game.Levels[Game.SelectedLevel].eventScriptFilename + ".sng";
		
		UnityEngine.Object ob = levelBundleFiles.FirstOrDefault(s => s.name == filename);
		
		//If we couldn't find the correct .eventScriptFilename from within the level bundle, assume we are using the old version with SongEventScript.
		if(ob == null){
			ob = levelBundleFiles.FirstOrDefault(s => s.name == "SongEventScript");
			_ScriptIssueReporter.AddIssue("Song Event Script could not be found in bundle.");
		}
		
		//If we still can't find the song event script then ABORT!
		if(ob == null){
			// With no script at all, the game is torn down: gameplay flags are cleared, music is
			// stopped and emptied, the Level Select scene is requested and an error dialog is
			// shown.
			yield return new WaitForSeconds(3f);
			
			GameInProgress = false;
			
			SceneController sc = GameObject.FindObjectOfType<SceneController>();
			sc.ChangeSceneByName("Level Select");
			
			canDropEvents = false;
			
			MusicPlayer.Stop();
			MusicPlayer.clip = null;
			ResetGameplayValues();
			GameOver ();
			
			startingGameplay = false;
			
			Game.Instance.ShowSimpleDialog("Something went wrong while trying to load the level. Please contact support if this problem persists.");
			
			// Stops every coroutine running on this component, not just this one.
			StopAllCoroutines();
			
			yield break;
		}
		
		TextAsset ta = ob as TextAsset;
		string json = ta.ToString();

		// Expects a top-level object whose "Events" entry is an array of objects, each read as a
		// string-keyed dictionary.
		var eventDict = JsonReader.Deserialize<Dictionary<string, object>>(json);
		
		if (eventDict.ContainsKey ("Events")) {
			var eventList = eventDict["Events"] as Dictionary<string, object>[];
			
			List<SongEvent> loadedEventList = new List<SongEvent>();
			List<ActionEvent> loadedActionList = new List<ActionEvent>();
			
			foreach(var eventObj in eventList)
			{
				var eventTypeAsString=(string) eventObj["eventType"];
				// Entries whose eventType reads "action" in any letter case become ActionEvents;
				// every other entry is parsed as a SongEvent.
				if(eventTypeAsString.ToUpper() == "ACTION"){
					ActionEvent.EventType eventType = ActionEvent.EventType.None;
					string value = string.Empty;
					float syncTime = 0f;
				
					if(eventObj.ContainsKey("syncTime")){
						var syncTimeType = eventObj["syncTime"].GetType ();
						if(syncTimeType == typeof(string)){
							_ScriptIssueReporter.AddIssue("Action Event has a STRING for a syncTime at time: " + eventObj["syncTime"] + "  This should be a number (no quotes) in the script.");
						}
						// A numeric string is still parsed here; it is only recorded as an issue.
						syncTime = Convert.ToSingle (eventObj ["syncTime"]);
					}
					if(eventObj.ContainsKey("value")){
						// The value has the form "KEYWORD|argument", and keywords are matched by
						// uppercase Contains in the order below, so the first match wins. A
						// keyword that needs an argument but has fewer than two non-empty pieces
						// drops the whole event; for example "DropCoin|" splits to one piece and
						// is skipped.
						string val = (string)eventObj ["value"];
						if(val.ToUpper().Contains("CHANGEDIFFICULTY")) {
							string[] valparts = val.Split(new char[]{'|'},StringSplitOptions.RemoveEmptyEntries);
							eventType = ActionEvent.EventType.ChangeDifficulty;
							
							if(valparts.Length < 2)
								continue;
							
							value = valparts[1];
						}
						else if(val.ToUpper().Contains("SETCHECKPOINT")){
							eventType = ActionEvent.EventType.SetCheckpoint;
							// SetCheckpoint takes no argument, so its own syncTime becomes the
							// value, which keeps it non-empty for the add check below.
							value = syncTime.ToString();
						}
						else if(val.ToUpper().Contains("SETTIME")){
							eventType = ActionEvent.EventType.SetTime;
							string[] valparts = val.Split(new char[]{'|'},StringSplitOptions.RemoveEmptyEntries);
							
							if(valparts.Length < 2)
								continue;
							
							string rawValue= valparts[1];
							// A "a,b" argument selects b in explicit mode and a otherwise; for
							// example "SetTime|5,8" yields "8" or "5".
							if(rawValue.Contains(",")){
								string[] newVals = rawValue.Split(new char[]{','},StringSplitOptions.RemoveEmptyEntries);
								if(Game.EXPLICIT_MODE){
									value = newVals[1];
								}else{
									value = newVals[0];
								}
							}else{
								value = valparts[1];
							}
						}
						else if(val.ToUpper().Contains("ENDTIME")){
							eventType = ActionEvent.EventType.EndTime;
							string[] valparts = val.Split(new char[]{'|'},StringSplitOptions.RemoveEmptyEntries);
							
							if(valparts.Length < 2)
								continue;
							
							value = valparts[1];
						}
						else if(val.ToUpper().Contains("DROPCOIN")) {
							string[] valparts = val.Split(new char[]{'|'},StringSplitOptions.RemoveEmptyEntries);
							eventType = ActionEvent.EventType.DropCoin;
							
							if(valparts.Length < 2)
								continue;
							
							value = valparts[1];
						}
						else if(val.ToUpper().Contains("BACKGROUNDANIMATION")) {
							string[] valparts = val.Split(new char[]{'|'},StringSplitOptions.RemoveEmptyEntries);
							eventType = ActionEvent.EventType.BackgroundAnimation;
							
							if(valparts.Length < 2)
								continue;
							
							value = valparts[1];
						}
						else if(val.ToUpper().Contains("FLOORANIMATION")) {
							string[] valparts = val.Split(new char[]{'|'},StringSplitOptions.RemoveEmptyEntries);
							eventType = ActionEvent.EventType.FloorAnimation;
							
							if(valparts.Length < 2)
								continue;
							
							value = valparts[1];
						}
						else{
							// Unrecognised actions stay None and are reported, so the add check
							// below discards them.
							eventType = ActionEvent.EventType.None;
							Debug.LogError("Found action event in song file, but could not recognize it: " + val);
							_ScriptIssueReporter.AddIssue("Found action event in song file, but could not recognize it: " + val);
						}
					}
					// An action is kept only with a known type and a non-empty value, so an entry
					// without a "value" key is also dropped.
					if(eventType != ActionEvent.EventType.None && !string.IsNullOrEmpty(value)){
						loadedActionList.Add(new ActionEvent(value,syncTime,eventType));
					}
				}
				else{
					SongEvent.EventType eventType = SongEvent.EventType.Lyric;
					string value = string.Empty;
					// Song events default to a sync time of 3 seconds when syncTime is absent,
					// while action events default to 0.
					float syncTime = 3f;
					string iconPop = string.Empty;
					float iconPopTime = 0f;
					
					float rotateDegrees = 0;
					float rotateSpeedMultiplier = 0;
					
					Color color = Color.white;
					
					//Icon Parameters
					bool shimmer = false;
					float pulse = 1f;
					float oversize = 1f;
					float tilt = 0f;
					float flickerOn = 0f;
					float flickerOff = 0f;
					
					//Pong Parameters
					int column = -1;
					
					//Assign values into new Song Event
					if(eventObj.ContainsKey ("eventType")) {
						// The text must match a SongEvent.EventType name exactly, because
						// Enum.Parse is called here without ignoring case.
						eventType = (SongEvent.EventType)Enum.Parse(typeof(SongEvent.EventType), (string)eventObj ["eventType"]);
					}
					
					if(eventObj.ContainsKey ("value")) {
						string unSplitValue = (string)eventObj ["value"];
						
						// Piped values carry two variants: the second piece is used in explicit
						// mode and the first otherwise, so "Hello|Hi" gives "Hi" or "Hello".
						if(unSplitValue.Contains("|")){
							string[] splitValue = unSplitValue.Split(new char[]{'|'},StringSplitOptions.RemoveEmptyEntries);
							if(Game.EXPLICIT_MODE){
								value = splitValue[1];
							}else{
								value = splitValue[0];
							}
						}
						else{
							value = unSplitValue;
						}
					}
					
					if(eventObj.ContainsKey("syncTime")){
						var syncTimeType = eventObj["syncTime"].GetType ();
						if(syncTimeType == typeof(string)){
							_ScriptIssueReporter.AddIssue("Lyric/Icon Event has a STRING for a syncTime at time: " + eventObj["syncTime"] + "  This should be a number (no quotes) in the script.");
						}
						syncTime = Convert.ToSingle (eventObj ["syncTime"]);
					}
					
					if(eventObj.ContainsKey("pong_column"))
						column = (int)eventObj["pong_column"];
					
					// Read after "pong_column", so "column" wins when an entry has both keys.
					if(eventObj.ContainsKey("column"))
						column = (int)eventObj["column"];
					
					if(eventObj.ContainsKey("Color")) {
						string colorString = (string)eventObj["Color"];
						// Expects "R,G,B,A" in the 0–255 range, with spaces removed first; for
						// example "255, 128, 0, 255" becomes (1, 0.502, 0, 1). Fewer than four
						// parts falls back to white.
						string[] colorParts = colorString.Replace(" ",string.Empty).Split(new char[]{','},StringSplitOptions.RemoveEmptyEntries);
						
						//Default to White if we don't have a legit color
						if(colorParts.Length < 4){
							color = Color.white;
						}
						else{
							//Convert from strings to floats and create a Color objects
							float red = Convert.ToSingle(colorParts[0])/255f;
							float green = Convert.ToSingle(colorParts[1])/255f;
							float blue = Convert.ToSingle(colorParts[2])/255f;
							
							float alpha = Convert.ToSingle(colorParts[3])/255f;
							
							color = new Color(red,green,blue,alpha);
						}
					}
					
					if(eventObj.ContainsKey("IconPop")) {
						iconPop = (string)eventObj["IconPop"];
					}
					
					if(eventObj.ContainsKey("IconPopTime")) {
						iconPopTime = Convert.ToSingle(eventObj["IconPopTime"]);
					}
					
					//Icon Parameters
					if(eventObj.ContainsKey("Rotate")) {
						rotateDegrees = Convert.ToSingle(eventObj["Rotate"]);
					}
					
					if(eventObj.ContainsKey("RotateSpeed")) {
						rotateSpeedMultiplier = Convert.ToSingle(eventObj["RotateSpeed"]);
					}
					
					if(eventObj.ContainsKey("Shimmer")) {
						// Must be a JSON boolean, since the object is cast directly.
						shimmer = (bool)eventObj["Shimmer"];
					}
					
					if(eventObj.ContainsKey("Pulse")) {
						pulse = Convert.ToSingle(eventObj["Pulse"]);
					}
					
					if(eventObj.ContainsKey("Oversize")) {
						oversize = Convert.ToSingle(eventObj["Oversize"]);
					}
					
					if(eventObj.ContainsKey("Tilt")) {
						tilt = Convert.ToSingle(eventObj["Tilt"]);
					}
					
					if(eventObj.ContainsKey("FlickerOn")) {
						flickerOn = Convert.ToSingle(eventObj["FlickerOn"]);
					}
					
					if(eventObj.ContainsKey("FlickerOff")) {
						flickerOff = Convert.ToSingle(eventObj["FlickerOff"]);
					}
					//End Icon Parameters
					
					loadedEventList.Add(new SongEvent(eventType, value, syncTime, column, color, iconPop, iconPopTime, rotateDegrees, rotateSpeedMultiplier, shimmer, pulse, oversize, tilt, flickerOn, flickerOff));
				}
			}
			
			//Invoke callback method with song events
			if(callbackMethod != null)
				callbackMethod.Invoke(loadedEventList,loadedActionList);
		}
		else{
			// Only the issue is recorded here; the caller's callback never runs, so no events are
			// delivered.
			_ScriptIssueReporter.AddIssue("\"Events\" data could not be found in the song event script.");
		}
		
		yield return null;
	}
	
	//Loads the Audio clip for the selected round from its audio bundle and assigns it to the music player.
	IEnumerator AssignMusicClip ()
	{
		string extension = ".audioBundle_android";
		string songName = SongLibrary.Instance.GetFilename(Game.Levels[Game.SelectedLevel].SongID);
		
		// Waits for the bundle coroutine. On success it clears its own reference to the previous
		// clip and asks Unity to unload unused assets, then takes the first AudioClip in the
		// bundle.
		yield return StartCoroutine(BundleManager.Instance.GetBundleFiles(songName,extension,(files) => {
			if(files != null && files.Length > 0) {
				loadedMusicClip = null;
				Resources.UnloadUnusedAssets();
				GC.Collect();
				
				loadedMusicClip = files.First(s => s.GetType() == typeof(AudioClip)) as AudioClip;
				MusicPlayer.clip = loadedMusicClip;
			}
			else{
				Debug.LogError("There was a problem loading the audio clip for this song: " + songName);
				_ScriptIssueReporter.AddIssue("There was a problem loading the audio clip for this song: " + songName);
			}
		}));
	}
	//Fyi I have to use IEnumerator methods because Bundling is asynchronous (WWW requires that I do this process)
	IEnumerator LoadLevelBundleFiles () {
		//First get the level data
		string extension = ".levelBundle_android";
		yield return StartCoroutine(BundleManager.Instance.GetBundleFiles(Game.Levels[Game.SelectedLevel].LevelName,extension,(files) => {
			if(files != null && files.Length > 0) {
				// Old files are released only once a non-empty replacement arrives; an empty
				// result leaves the previous array in place and records an issue.
				if(levelBundleFiles != null && levelBundleFiles.Length > 0){
					for(int i = 0; i < levelBundleFiles.Length; i++){
						levelBundleFiles[i] = null;
					}
					levelBundleFiles = null;
					
					Resources.UnloadUnusedAssets();
					GC.Collect();
				}
				levelBundleFiles = files;
			}
			else{
				Debug.LogError ("Bundle returned an empty array.");
				_ScriptIssueReporter.AddIssue("Level Bundle was empty");
			}
		}));
		
		//Then get the atlas data right afterwards;
		string extensionAtlas = ".atlasBundle_android";
		// The atlas bundle is requested only after the level bundle request has completed, and its
		// old files are released the same way.
		yield return StartCoroutine(BundleManager.Instance.GetBundleFiles(Game.Levels[Game.SelectedLevel].AtlasFilename,extensionAtlas,(files) => {
			if(files != null && files.Length > 0) {
				if(atlasBundleFiles != null && atlasBundleFiles.Length > 0){
					for(int i = 0; i < atlasBundleFiles.Length; i++){
						atlasBundleFiles[i] = null;
					}
					atlasBundleFiles = null;
					
					Resources.UnloadUnusedAssets();
					GC.Collect();
				}
				atlasBundleFiles = files;
			}
			else{
				Debug.LogError ("Bundle returned an empty array.");
				_ScriptIssueReporter.AddIssue("Atlas Bundle was empty");
			}
		}));
		yield return new WaitForEndOfFrame();
	}
	
	private void FBShareMedalEarned()
	{
		Game.Instance.ShowSimpleDialog("Facebook Brag is currently in approval process but should be available soon.  In the mean time be sure to brag on Twitter!");
	}
	
	/// <summary>
	/// With a valid session, the share buttons are hidden so they are left out of the screenshot
	/// and are shown again afterwards. Without one, it only starts a login; no handler resumes the
	/// share, so the user has to trigger it again.
	/// </summary>
	private IEnumerator DoFBShareMedalEarned()
	{
		if(FacebookAndroid.isSessionValid()){
			medalEarnedSkipButton.SetActive(false);
			medalEarnedTweetButton.SetActive(false);
			
			Game.Instance.CloseShareDialog();
			
			yield return StartCoroutine(TakeScreenShot("myMedal.png", (imagePath,tex,bytes) => {
				Debug.Log("Screenshot taken and saved to: " + imagePath);
			}));
			
			medalEarnedSkipButton.SetActive(true);
			medalEarnedTweetButton.SetActive(true);
		}
		else{
			FacebookAndroid.login();
		}
	}
	
	/// <summary>
	/// Waits for the end of the frame because ReadPixels copies from the frame that was just
	/// rendered. The capture area is screenshotArea's widget bounds, mapped through the UI camera.
	/// The image is written as PNG under persistentDataPath, replacing any file of the same name,
	/// and the path, texture and bytes are passed to completionHandler.
	/// </summary>
	private IEnumerator TakeScreenShot(string filename, Action<string,Texture2D,byte[]> completionHandler)
	{
		yield return new WaitForEndOfFrame(); //Wait till end of frame for the Screenshot to work well
			
		Bounds imgBounds = NGUIMath.CalculateAbsoluteWidgetBounds(screenshotArea.transform);
		
		Vector3 tlPoint = UICamera.currentCamera.WorldToScreenPoint(imgBounds.min);
		Vector3 brPoint = UICamera.currentCamera.WorldToScreenPoint(imgBounds.max);
		
		// Size is max minus min in screen pixels; corners at (100,200) and (500,600) give a 400 by
		// 400 capture starting at (100,200).
		int w = (int)(brPoint.x - tlPoint.x);
		int h = (int)(brPoint.y - tlPoint.y);
		
		Rect rect = new Rect(tlPoint.x, tlPoint.y, w, h);
		
		// RGB24 has no alpha channel, so the saved PNG is opaque.
		Texture2D tex 			= new Texture2D((int)rect.width, (int)rect.height, TextureFormat.RGB24, false);
		tex.ReadPixels(new Rect((int)rect.x, (int)rect.y, (int)rect.width, (int)rect.height), 0, 0);
		
		tex.Apply();
		
		string path 			= System.IO.Path.Combine(Application.persistentDataPath, filename);
		byte[] bytes 			= tex.EncodeToPNG();
		
		System.IO.File.WriteAllBytes(path, bytes);
		
		if(completionHandler != null)
			completionHandler(path,tex,bytes);
		
		// The handlers use the bytes, so the texture is released once they return.
		Destroy(tex);
	}
	
	
	
	/// <summary>
	/// Logs and starts the tweet flow; it is also the re-entry point once a Twitter login succeeds.
	/// </summary>
	private void TweetMedalEarned()
	{
		Debug.Log("GamePlay.Instance.showingCompletedScreen " + GamePlay.Instance.showingCompletedScreen);
		
		StartCoroutine(DoTweetMedalEarned());
	}
	
	/// <summary>
	/// When logged in, it hides the share buttons, takes the screenshot and posts it with the tweet
	/// text from inside the screenshot handler. The buttons come back when the screenshot coroutine
	/// returns, which is before the post reports back through TwitterManager events.
	/// </summary>
	private IEnumerator DoTweetMedalEarned()
	{
		if(TwitterAndroid.isLoggedIn()){
			
			medalEarnedSkipButton.SetActive(false);
			medalEarnedTweetButton.SetActive(false);
			// The Instagram button is hidden with the others and shown again, as it was, after the
			// screenshot.
			bool instaButtonShown = medalEarnedInstaButton.activeSelf;
			medalEarnedInstaButton.SetActive(false);
			
			Game.Instance.CloseShareDialog(); 
			 
			
			yield return StartCoroutine(TakeScreenShot("myMedal.png", (imagePath,tex,bytes) => {
				Debug.Log("Screenshot taken and saved to: " + imagePath);
				Game.Instance.ShowSimpleDialog("\nPosting Status Update To Twitter.",-100,true,false);
				string songName = SongLibrary.Instance.GetSongName(Game.Levels[Game.SelectedLevel].SongID);
				
				
				
				//Default Tweet Text.
				string tweetText = "I just earned a " + Game.GetMedalName(Game.SelectedLevel,true) + " playing " + songName +" on #ShadyWars";
				
				// While the total victory panel is showing, the round name is taken from its title
				// label with the fixed prefix removed, and the tweet text is replaced.
				if(medalCompletedContainer.gameObject.activeSelf){
					Transform titleText = medalCompletedContainer.transform.Find("Container/Title");
					tweetTotalVictoryRoundName = titleText.GetComponent<UILabel>().text.Replace("Shady Wars - ",string.Empty);
					
					Debug.Log("Changing tweet text because we are tweeting a total victory");
					
					//Total Victory Tweet Text
					tweetText = string.Format("I just earned Total Victory for {0} on #ShadyWars",tweetTotalVictoryRoundName);
				}
				
				
				// Both handlers are declared before either is assigned so that each one can
				// unsubscribe the other.
				Action<object> didFinish = null; 
				Action<string> didFail = null;
				didFinish = (obj) => {
					// The coin reward is given only while HasTweetRewardForToday is false, and
					// that flag is set at the same time, so repeat tweets add nothing.
					if(!Game.HasTweetRewardForToday){
						Debug.Log("GIVING COINS FOR TWEETING");
						Game.HasTweetRewardForToday = true;
						Game.Coins += 2;
					}
					
					// Both handlers are removed on success and on failure.
					TwitterManager.requestDidFinishEvent -= didFinish;
					TwitterManager.requestDidFailEvent -= didFail;
					
					Debug.Log("Twitter request finished");
					
					AudioManager.Instance.PlaySound(AudioManager.Sounds.Twitter);
					Game.Instance.ShowSimpleDialog("\nTweet Completed!",-100,true,true);
				};
				didFail = (error) => {
					TwitterManager.requestDidFinishEvent -= didFinish;
					TwitterManager.requestDidFailEvent -= didFail;
					
					Debug.Log("Twitter request failed: " + error);
					Game.Instance.ShowSimpleDialog("\nTwitter request failed: " + error,-100,true,true);
				};
				// Subscribed before posting so that an early completion or failure is still
				// caught.
				TwitterManager.requestDidFailEvent += didFail;
				TwitterManager.requestDidFinishEvent += didFinish;
				
				
				Debug.Log("Posting Status Update to Twitter.");
				tweetText = tweetText + " http://game.example/ShadyWars";
				TwitterAndroid.postStatusUpdate(tweetText,bytes);
				
				Dictionary<string,string> eventArgs = new Dictionary<string,string>();
				eventArgs.Add("TweetText",tweetText);
				eventArgs.Add("SongID",Game.Levels[Game.SelectedLevel].SongID);
				eventArgs.Add("Song Name",SongLibrary.Instance.GetSongName(Game.Levels[Game.SelectedLevel].SongID));
				eventArgs.Add("LevelIndex",Game.CorrectLevelIndex(Game.SelectedLevel).ToString());
				// Reported one-based with "n0" formatting, so groupID 1234 shows as "1,235" under
				// comma grouping.
				eventArgs.Add("Round ID",(Game.Levels[Game.SelectedLevel].groupID +1).ToString("n0"));
				
				FlurryAnalytics.logEvent("Shared Tweet",eventArgs);
			}));
			
			medalEarnedSkipButton.SetActive(true);
			medalEarnedTweetButton.SetActive(true);
			medalEarnedInstaButton.SetActive(instaButtonShown);
		}
		else{
			Action<string> loginSuccess = null;
			Action<string> loginFailed = null;
			// After a successful login, both handlers are removed and the whole tweet flow is
			// started again, now taking the logged-in branch.
			loginSuccess = (username) => {
				TwitterManager.loginSucceededEvent -= loginSuccess;
				TwitterManager.loginFailedEvent -= loginFailed;
				Debug.Log("LOGGED IN TO TWITTER AS : " + username);
				
				TweetMedalEarned();
			};
			
			// A failed or cancelled login removes both handlers, so a later share starts only one
			// tweet.
			loginFailed = (error) => {
				TwitterManager.loginSucceededEvent -= loginSuccess;
				TwitterManager.loginFailedEvent -= loginFailed;
			};
			
			TwitterManager.loginSucceededEvent += loginSuccess;
			TwitterManager.loginFailedEvent += loginFailed;
			
			TwitterAndroid.showLoginDialog();
		}
	}
	
	/// <summary>
	/// Polls once per frame until the clip stops or reaches the given time. It then kills any
	/// running tweens on the player so only one fade is active, fades the volume to 0 over 2
	/// seconds and stops playback, which leaves the volume at 0.
	/// </summary>
	IEnumerator WaitForEndTime (float time)
	{
		Debug.Log("<color=#00FF00>WaitForEndTime</color>");
		while(MusicPlayer.isPlaying && MusicPlayer.time < time)
		{
			Debug.Log ("Waiting for Clip Time to reach end time | <color=#FFFF00>" + MusicPlayer.time + " - " + time + "</color>");
			yield return new WaitForEndOfFrame();
		}
		
		Debug.Log("<color=#FF0000>WaitForEndTime</color>");
		MusicPlayer.DOKill();
		MusicPlayer.DOFade(0f,2f).OnComplete(() => { MusicPlayer.Stop (); });
	}
}
