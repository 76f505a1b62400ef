/*
 * Loads a level and its assets, starts the music and the event drops, and handles restarts, the
 * end of play and drop-path placement for the GamePlay component. DoLoad is a coroutine guarded by
 * startingGameplay. A fresh load resets checkpoint state and rebuilds the background, floor and
 * character, while a reload keeps them and only restores the checkpoint score. The restart methods
 * set startAtCheckpoint and currentCheckpointIndex, then call RestartLevel, which logs analytics,
 * restores the score from checkPoints and calls Reload. DoGameplayFinished waits out falling
 * events and end effects before showing the end panel and registering the score.
 */
using DG.Tweening;
using JsonFx.Json;
using Prime31;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class GamePlay : MonoBehaviour
{
    #region DoLoad
	/// <summary>
	/// Runs as a coroutine over several frames. When _isReload is false it loads the bundle,
	/// events, music, background, floor and character; when true it skips all of that and only
	/// restores the start checkpoint's score. In both cases it then places the markers, seeks the
	/// music, starts playback and begins dropping events.
	/// </summary>
	private IEnumerator DoLoad(bool _isReload = false)
	{
		Debug.Log("Starting DoLoad");
        // Clears the large-bullet count and refreshes its HUD glow before any reward draw can
        // change it.
        largeBullets = 0;
        UpdateBulletHudGlimmer();

        selectedReward = UnexpectedReward.None;

        // The robo shooter shows only when it is both owned and switched on.
        roboShooterObject.SetActive(Game.HasRoboShooter && Game.IsRoboShooterEnabled);

        // A reward draw runs unless UR is 2. When UR is 1 the reward is then set, and HyperBlast
        // also refills hyperBlasts to HYPER_BLASTS.
        if (UR != 2)
            UnexpectedRewardDraw();

        if (UR == 1)
        {
            SetUnexpectedReward();
            if (selectedReward == UnexpectedReward.HyperBlast)
                hyperBlasts = HYPER_BLASTS;
        }
        // Reward rules are checked only when a reward was actually chosen.
        if(selectedReward != UnexpectedReward.None)
            CheckRewardRules();

        // startingGameplay blocks a second, overlapping load; it is set just below and cleared
        // once the load completes.
        if (!startingGameplay)
		{
            // Only starts from the beginning add to the consecutive play count; checkpoint starts
            // leave it alone.
            if (startAtCheckpoint < 0)
                ConsecutiveLevelPlayCount++;

            Debug.Log("Running DoLoad");

            startingGameplay = true;

			if (characterObject != null)
			{
				if (!characterObject.activeSelf)
				{
					characterObject.SetActive(true);
				}
			}
			
			diedFromBullet = false;
            waitingForEndGameEffects = false;
            pauseButton.SetActive(false);

			LevelEndPanel.alpha = 0f;
			LevelEndPanel.gameObject.SetActive(false);

			ResetGameplayValues();

			BattleLabel.alpha = 0f;
			BattleLabel.text = Game.GetWarName() + " - BATTLE " + Game.Levels[Game.SelectedLevel].battleNumber;

            // Fades the label from the zero alpha set above to fully visible over two seconds.
            TweenAlpha.Begin(BattleLabel.gameObject, 2f, 1f);

			if (!_isReload)
			{
				// The character's vertical offset comes from the aspect class: four by three uses the
				// iPad value, any other uses the iPhone value.
				characterYOffset = GameAspect.currentRatio == GameAspect.Ratio.fourByTree ? char_iPadOffsetY : char_iPhoneOffsetY; 

                // A fresh load drops all checkpoint progress; -1 means no checkpoint, as the
                // restart methods also assume.
                startAtCheckpoint = -1;
                highestCheckpointReached = -1;
                currentCheckpointIndex = -1;
                currentSongEventIndex = 0;
                currentActionEvent = 0;
                startFromCheckpointTime = 0;

				SongLabel.alpha = 0f;
				SongLabel.text = SongLibrary.Instance.GetSongAndArtistName(Game.Levels[Game.SelectedLevel].SongID).ToUpper();

                checkPointsUsed = new int[100];
                dropCoinsUsed.Clear();

                TweenAlpha.Begin(SongLabel.gameObject, 2f, 1f);

                // The hit-floor pool is filled only when it is missing or empty, so later loads
                // reuse it.
                if (hitFloorPool == null || hitFloorPool.Length < 1)
					PopulateHitFloorPool();

				// LOAD AND SET LEVEL BUNDLE BLOCKS
				yield return StartCoroutine(LoadLevelBundleFiles());

				// LOAD LEVEL EVENTS
				yield return StartCoroutine(LoadSongEvents((evs, avs) => {
					// The callback swaps in the newly loaded lists: the old ones are emptied and
					// released, unused assets are unloaded, and then the new song and action event
					// lists are stored.
					SongEventList.Clear();
					SongEventList = null;

					ActionEventList.Clear();
					ActionEventList = null;
					
					Resources.UnloadUnusedAssets();
					
					SongEventList = evs;
					ActionEventList = avs;
				}));
				
				// LOAD MUSIC CLIP
				yield return StartCoroutine(AssignMusicClip());
				
				// Blocks and paths are loaded only after the song events and music clip;
				// PopulateEventPools runs after the atlas is loaded.
				Game.Levels[Game.SelectedLevel].LoadLevelBlocks();
                Game.Levels[Game.SelectedLevel].LoadPaths();
                
				LoadSpriteAtlas();
                PopulateEventPools();
				
				// SETUP BACKGROUND
				yield return StartCoroutine(BackgroundLoader.Instance.DoLoadBackground(Game.Levels[Game.SelectedLevel].background, BackgroundLoader.Instance.FinishedLoadingBackground));
				
				// The previous background is destroyed before the new one is made, and unused
				// assets are unloaded so its textures can be freed.
				if (currentBackground != null)
				{
					Destroy(currentBackground);
					currentBackground = null;
					Resources.UnloadUnusedAssets();
				}

				GameObject newBackground = Instantiate(backgroundPrefab, new Vector3(0, 0, 30), Quaternion.identity) as GameObject;
				yield return new WaitForEndOfFrame();

				BackgroundData loadedBG = BackgroundLoader.LoadedBackground;
				
				if (loadedBG != null)
				{
                    // The background image is always sized to 1334 by 750.
                    UITexture bgTexture = newBackground.transform.FindChild("Texture").GetComponent<UITexture>();
					bgTexture.mainTexture = loadedBG.bgImage;
					bgTexture.SetDimensions(1334, 750);
					
					// Each animation object goes under the Winner Effect child. Because that child
					// is switched off after the character is created, these animations stay hidden
					// along with it.
					foreach (BackgroundAnimationObject bao in loadedBG.animationObjects)
					{
						GameObject newAnimObj = Instantiate(backgroundAnimationPrefab, new Vector3(0, 0, 20), Quaternion.identity) as GameObject;
						UI2DSpriteAnimation spAnim = newAnimObj.GetComponent<UI2DSpriteAnimation>();
						spAnim.frames = bao.frames;
						spAnim.framesPerSecond = bao.framesPerSecond;
						
						UI2DSprite sp2d = newAnimObj.GetComponent<UI2DSprite>();
						sp2d.SetDimensions((int)bao.size.x, (int)bao.size.y);
						
						newAnimObj.transform.parent = newBackground.transform.FindChild("Winner Effect");
						
						newAnimObj.transform.localScale = Vector3.one;
						newAnimObj.transform.localPosition = bao.position;
					}
				}
				
                newBackground.transform.parent = backgroundParent;
                newBackground.transform.localScale = Vector3.one;

				currentBackground = newBackground;
				
				// SETUP FLOOR
				if (currentFloor != null)
				{
					Destroy(currentFloor);
					currentFloor = null;
				}

				// ToUpper makes the comparison case-insensitive, so "flat" or "Flat" also means no
				// floor object is built.
				if (Game.Levels[Game.SelectedLevel].floor.ToUpper() != "FLAT")
				{
					yield return StartCoroutine(FloorLoader.Instance.DoLoadFloor(Game.Levels[Game.SelectedLevel].floor, FloorLoader.Instance.FinishedLoadingFloor));
					FloorData floorData = FloorLoader.LoadedFloor;
					
					// A floor is built only when it has an image, a sprite and at least two
					// collider points, the minimum an EdgeCollider2D edge needs.
					if (floorData != null && floorData.floorImage != null && floorData.floorSprite != null && floorData.colliderPoints.Length > 1)
					{
						GameObject newFloor = Instantiate(floorPrefab, Vector3.zero, Quaternion.identity) as GameObject;
						newFloor.transform.parent = currentBackground.transform;
						newFloor.transform.localPosition = new Vector3(0, -375, 30);
						newFloor.transform.localScale = Vector3.one;

						UI2DSprite sp = newFloor.GetComponent<UI2DSprite>();
						sp.depth = 10;
						sp.SetDimensions((int)floorData.size.x, (int)floorData.size.y);
						sp.sprite2D = floorData.floorSprite;
						
						EdgeCollider2D edge = newFloor.GetComponent<EdgeCollider2D>();
						edge.points = floorData.colliderPoints;

						currentFloor = newFloor;
					}
					else
					{
						Debug.LogError("Not creating the floor because some of the data is missing.");
					}
				}

				yield return new WaitForSeconds(0.1f);

				// SETUP NONPOOLED CHARACTER
				if (characterObject != null)
				{
					characterAnim = null;
					Destroy(characterObject);
				}

				// A new character is created on every full load; the old one was destroyed just
				// above.
				GameObject newCharacterObject = Instantiate(CharacterLibrary.Instance.characterPrefab, new Vector3(0f, 0, 0f), Quaternion.identity) as GameObject;
				newCharacterObject.name = "_CHARACTEROBJECT";
				newCharacterObject.transform.parent = eventPoolParent;
				newCharacterObject.transform.localScale = Vector3.one;
                characterObject = newCharacterObject;

                GameObject shadowObject = Instantiate(shadowPrefab) as GameObject;
                shadowObject.transform.SetParent(newCharacterObject.transform);
                shadowObject.transform.localScale = Vector3.one;
                shadowObject.transform.localPosition = shadowPosition;
                
                characterAnim.Init();
                xPos = 0;
                // xPos is reset to 0 before the character is placed at the position
                // GetCharacterCenterPosition returns.
                newCharacterObject.transform.position = GetCharacterCenterPosition();

                Transform winnerEffect = currentBackground.transform.FindChild("Winner Effect");
                if (winnerEffect != null)
                    winnerEffect.gameObject.SetActive(false);

                yield return StartCoroutine(SceneController.Instance.Fade(0f));
			}
			else
			{
				// On a reload the score comes back from the stored checkpoint, which is looked up
				// by its index as a string key.
				if (startAtCheckpoint > -1)
				{
					CheckPoint ch = checkPoints[startAtCheckpoint.ToString()];
					CurrentScore = ch.score;
				}
			}
			
			UpdateCheckpointMarkers();

			// With no song events the coroutine ends here, before the music starts or any events
			// drop.
			if (SongEventList.Count == 0)
				yield break;

			SetCheckpointMarkerPositions();
			Time.timeScale = 1;

			// checkpointList is rebuilt from the action events in list order, so entry i is the
			// i-th SetCheckpoint event and startAtCheckpoint indexes it directly.
			if (startAtCheckpoint > -1)
			{
				checkpointList.Clear();
				for (int i = 0; i < ActionEventList.Count; i++)
				{
					if (ActionEventList[i].type == ActionEvent.EventType.SetCheckpoint)
					{
						checkpointList.Add(ActionEventList[i]);
					}
				}

				// The clamp keeps the index no lower than the highest checkpoint reached and no
				// higher than the list count. For example, start 3, highest 1 and count 5 give 2;
				// with highest 4 the result is 4.
				currentCheckpointIndex = Mathf.Clamp(startAtCheckpoint - 1, highestCheckpointReached, checkpointList.Count);

				Debug.Log("Checkpoint Time = " + checkpointList[startAtCheckpoint].syncTime);
				Debug.Log("Drop Time = " + EventVerticalDropTime);
				Debug.Log("Restarting song at checkpoint with time of: " + (checkpointList[startAtCheckpoint].syncTime - (EventVerticalDropTime + 1f) - 2f));

				// The music restarts ahead of the checkpoint by the drop time plus three seconds.
				// For example, syncTime 40 and drop time 3 give 40 - 4 - 2 = 34.
				MusicPlayer.time = checkpointList[startAtCheckpoint].syncTime - (EventVerticalDropTime + 1f) - 2f;
                startFromCheckpointTime = MusicPlayer.time;
			}
			else
			{
				MusicPlayer.time = 0f;
                startFromCheckpointTime = 0;
                ActionEvent av = ActionEventList.FirstOrDefault(s => s.type == ActionEvent.EventType.SetTime);
				
				if (av == null || ActionEventList == null || ActionEventList.Count < 1)
				{
                    songStartTime = 0;
                }
                else
                {
                    songStartTime = 0;
				}

				MusicPlayer.time = songStartTime;
			}
			
			// DOKill stops any earlier tween on the player so it cannot fight the new fade. The
			// volume drops to zero once playback starts, then fades up to full over five seconds.
			MusicPlayer.DOKill();
			MusicPlayer.enabled = true;
			MusicPlayer.Play();
			MusicPlayer.volume = 0f;

            MusicPlayer.DOFade(1f, 5f);

            GameInProgress = true;
			Game.Paused = false;
			// The pause button, hidden at the start of the load, returns now that play is running.
			pauseButton.SetActive(true);

			ShowIntroText(Game.Levels[Game.SelectedLevel].introText);
			yield return new WaitForSeconds(1f);
            
            // One second after the intro text appears, the level-end background fades out over one
            // second, and HideLevelEndBackground then deactivates it.
            TweenAlpha.Begin(LevelEndBackground.gameObject, 1f, 0f).AddOnFinished(HideLevelEndBackground);

            if (Started != null)
				Started();
			
			firstEventTime = 0f;
			
			// firstEventTime is the start checkpoint's sync time, or 0 when starting from the
			// beginning; checkpointList is rebuilt here the same way as above.
			if (startAtCheckpoint > -1)
			{
				checkpointList.Clear();
				for (int i = 0; i < ActionEventList.Count; i++)
				{
					if (ActionEventList[i].type == ActionEvent.EventType.SetCheckpoint)
					{
						checkpointList.Add(ActionEventList[i]);
					}
				}

				firstEventTime = checkpointList[startAtCheckpoint].syncTime;
			}
			
			// REWARD BUTTON
			if (selectedReward != UnexpectedReward.None)
                SetupRewardButton();
			else
				rewardButton.SetActive(false);

			// START DROPPING
			StartDroppingSongEvents();

			// Cleared only after every step has run, so the next DoLoad can proceed.
			startingGameplay = false;
		}
		else
		{
			Debug.Log("Couldnt load because startingGameplay was set to true..");
		}
	}

	/// <summary>
	/// Finish callback for the level-end background fade; it deactivates the object once it is
	/// fully transparent.
	/// </summary>
	private void HideLevelEndBackground()
	{
		LevelEndBackground.gameObject.SetActive(false);
	}
    #endregion
        
    #region Restart
    /// <summary>
    /// An index of -1 or below means there is no checkpoint, so a dialog says so instead of
    /// restarting.
    /// </summary>
    public void RestartFromCheckpoint(int currentCheckpointIndexForRestart)
	{
		if (currentCheckpointIndexForRestart > -1)
		{
			DoRestartFromCheckpoint(currentCheckpointIndexForRestart);
		}
		else
		{
			Game.Instance.ShowConfirmationDialog("There are no checkpoints for this level.", "CloseConfirmationDialog", Game.Instance.gameObject, null, UIButtonMessage.ArgumentType.None, false);
		}
	}
	
	/// <summary>
	/// Restarts from the most recently saved own checkpoint, whose number is the key into
	/// checkPoints. With none saved it falls back to a full restart.
	/// </summary>
	public void RestartFromLastOwnCheckpoint()
	{
		if (ownCheckPoints.Count > 0)
		{
			CheckPoint aSelectedCP = checkPoints[ownCheckPoints.Last().ToString()];
			
			ResetUR();
			HighlightCheckpoint(aSelectedCP.index);
			startAtCheckpoint = aSelectedCP.index;
			currentCheckpointIndex = Mathf.Clamp(startAtCheckpoint - 1, highestCheckpointReached, checkpointList.Count);
			Game.Instance.CloseConfirmationDialog();
			RestartLevel(false);
		}
		else
		{
			DoFullRestart();
		}

		Game.Instance.CloseConfirmationDialog();
	}

	/// <summary>
	/// Records eventIndex as the start checkpoint and highlights it, clamps the current index the
	/// same way DoLoad does, closes the dialog and restarts with false.
	/// </summary>
	public void DoRestartFromCheckpoint(int eventIndex)
	{
		ResetUR();
		HighlightCheckpoint(eventIndex);
		startAtCheckpoint = eventIndex;
		currentCheckpointIndex = Mathf.Clamp(startAtCheckpoint - 1, highestCheckpointReached, checkpointList.Count);

		Game.Instance.CloseConfirmationDialog();
		RestartLevel(false);
	}
	
	public void DoFullRestartAfterConfirmation()
	{
		Game.Instance.CloseConfirmationDialog();
		DoFullRestart();
	}
	
	/// <summary>
	/// Wipes all checkpoint and drop-coin state so the next load starts from the beginning, may
	/// queue a tutorial video, then restarts with true.
	/// </summary>
	public void DoFullRestart()
	{
		ResetUR();

		// Zeroes every entry in place and keeps the array's length.
		for (int i = 0, j = checkPointsUsed.Length; i < j; i++)
			checkPointsUsed[i] = 0;

        selectedReward = UnexpectedReward.None;
        
		dropCoinsUsed.Clear();
		checkPoints.Clear();
		ownCheckPoints.Clear();
		startAtCheckpoint = -1;
		currentCheckpointIndex = -1;
		highestCheckpointReached = -1;
		currentEventIndex = 0;
		currentActionEvent = 0;
		canDropEvents = false;
        startFromCheckpointTime = 0;

		if (ShouldShowTutorial())
		{
			// CurrentScore is read at call time and passed by value, so later changes made during
			// the restart don't affect which video is chosen.
			StartCoroutine(ShowGameplayTutorialVideo(CurrentScore));
		}
		else
		{
			Debug.Log("Not showing video.. score already higher than 50 points for levels of this index.");
		}

		RestartLevel(true);
	}

    /// <summary>
    /// After a quarter second, picks at most one video from the level's position in its group. The
    /// second level with no kills gets the shooting video, the first level with a score under 5
    /// gets the movement video, and any other case gets none.
    /// </summary>
    internal IEnumerator ShowGameplayTutorialVideo(int scoreAtRestart)
	{
		yield return new WaitForSeconds(0.25f);

		// The offset from CorrectLevelIndex gives the position: 0 is the first level and 1 the
		// second.
		bool isLevel1 = (Game.SelectedLevel - Game.CorrectLevelIndex(Game.SelectedLevel)) == 0;
		bool isLevel2 = (Game.SelectedLevel - Game.CorrectLevelIndex(Game.SelectedLevel)) == 1;

		Debug.Log(("ShowGameplayTutorialVideo isLevel1 " + isLevel1 + " / isLevel2 " + isLevel2 + " / lastKilledCount " + lastKilledCount + " / scoreAtRestart " + scoreAtRestart));

		if (isLevel2 && lastKilledCount < 1)
		{
			string extension = ".mp4";
			string path = "TutorialVideo_Shooting" + extension;

			Debug.Log("playing Shooting Video");
			StartCoroutine(PlayStreamingVideo(path, FullScreenMovieControlMode.CancelOnInput));
		}
		else if (isLevel1 && scoreAtRestart < 5)
		{
			string extension = ".mp4";
			string path = "TutorialVideo_Movement" + extension;

			Debug.Log("Playing Movement Video");
			StartCoroutine(PlayStreamingVideo(path, FullScreenMovieControlMode.CancelOnInput));
		}
	}

	/// <summary>
	/// Returns false for the third level of a group or later, or when the score stored for this
	/// position is above 50. For example, SelectedLevel 7 with CorrectLevelIndex 6 gives count 1
	/// and reads the key "Score for Levels of 1".
	/// </summary>
	internal bool ShouldShowTutorial()
	{
		bool result = true;
		int count = 0;

		if (Game.CorrectLevelIndex(Game.SelectedLevel) == Game.SelectedLevel)
		{
			count = 0;
		}
		else if (Game.CorrectLevelIndex(Game.SelectedLevel) + 1 == Game.SelectedLevel)
		{
			count = 1;
		}
		else
		{
			count = 2;
		}

		if (PlayerPrefs.GetInt("Score for Levels of " + count.ToString(), 0) > 50 || count >= 2)
		{
			result = false;
		}

		return result;
	}

    /// <summary>
    /// Will pause the cur app to show copied streaming content.
    /// </summary>
    /// <param name="url">Url.</param>
    private IEnumerator PlayStreamingVideo(string url, FullScreenMovieControlMode mode) {
        // Start playing the video clip from given url
        Handheld.PlayFullScreenMovie(url, Color.black, mode, FullScreenMovieScalingMode.AspectFill);
        yield return new WaitForEndOfFrame();

        yield return new WaitForEndOfFrame();
    }

	/// <summary>
	/// Asks for confirmation only when the player has own checkpoints and the score is below the
	/// miss allowance; otherwise it restarts at once.
	/// </summary>
	void TryFullRestart()
	{
		Debug.Log("Try Full restart");

		// Allowed misses start at 1 plus one per extra life. With the life extender the total is
		// doubled minus one; without it, one is subtracted. Both extra lives give 3, which becomes
		// 5 with the extender or 2 without; no extras and no extender give 0.
		int allowedMisses = 1 + System.Convert.ToInt16(Game.HasExtraLife1) + System.Convert.ToInt16(Game.HasExtraLife2);
		allowedMisses = Game.HasLifeExtender ? ((int)(allowedMisses * 2.0f) - 1) : allowedMisses - 1;

		// For example, 100 events with 2 allowed misses give an allowance of 98.
		int missAllowance = Game.Levels[Game.SelectedLevel].TotalEventCount - allowedMisses;

		if (ownCheckPoints.Count > 0 && CurrentScore < missAllowance)
		{
			Game.Instance.ShowConfirmationDialog("Are you sure you want to restart from the beginning?", "DoFullRestartAfterConfirmation", gameObject, null, UIButtonMessage.ArgumentType.None, true);
		}
		else
		{
			DoFullRestart();
		}
	}

	/// <summary>
	/// Returns all events to their pools, resets gameplay values, logs a restart event and, for a
	/// checkpoint start, restores that checkpoint's score before calling Reload.
	/// </summary>
	public void RestartLevel(bool giveCoinsCollected)
	{
        showingEndScreen = false;

        ReturnAllEventsToPools();

        if (Game.SetInvincibleOnReplay)
        {
            Debug.LogWarning("CHANGING TO KEN CHARACTER DURING GAMEPLAY CUZ THE USER JUST BOUGHT IT ON GAMEOVER...");

            CharacterLoader._loadedCharacter = null;
            // The cached character is cleared and loaded again. The callback gets either a string
            // error or CharacterAnimationData.
            CharacterLoader.GetLoadedCharacter(delegate (object result)
            {
                if (result.GetType() == typeof(string))
                {
                    Debug.LogError("GetLoadedCharacter Error: " + result);
                }

                if (result.GetType() == typeof(CharacterAnimationData))
                {
                    CharacterAnimationData characterData = (CharacterAnimationData)result;

                    characterAnim.Init();

                    // With fast bullets, both FastBullet sprites show the first fast-bullet frame
                    // and the plain icon is hidden; otherwise the reverse, using the first normal
                    // bullet frame.
                    if (Game.HasFastBullet)
                    {
                        BulletLabel.transform.FindChild("Sprite - Bullet Icon").gameObject.SetActive(false);
                        BulletLabel.transform.FindChild("FastBullet").gameObject.SetActive(true);

                        BulletLabel.transform.FindChild("FastBullet/Bullet").GetComponent<UI2DSprite>().sprite2D = characterData.fastBullet.frames[0];
                        BulletLabel.transform.FindChild("FastBullet/Bullet2").GetComponent<UI2DSprite>().sprite2D = characterData.fastBullet.frames[0];
                    }
                    else
                    {
                        BulletLabel.transform.FindChild("FastBullet").gameObject.SetActive(false);
                        BulletLabel.transform.FindChild("Sprite - Bullet Icon").gameObject.SetActive(true);

                        BulletLabel.transform.FindChild("Sprite - Bullet Icon").GetComponent<UI2DSprite>().sprite2D = characterData.bullet.frames[0];
                    }

                    // The flag is cleared only after a successful load, so an error result leaves
                    // it set for the next restart.
                    Game.SetInvincibleOnReplay = false;
                }
            });
        }

		ResetGameplayValues();

        int prevCheckPointCount = 0;

		if (startAtCheckpoint > -1)
		{
            var Data = new Dictionary<string, string>();

            // The level tag comes from the offset to CorrectLevelIndex: 0 gives L1, 1 gives L2, 2
            // gives L3, and anything else stays L?.
            string levelAbbr = "L?";

            if (Game.CorrectLevelIndex(Game.SelectedLevel) == Game.SelectedLevel)
            {
                levelAbbr = "L1";
            }
            else if (Game.CorrectLevelIndex(Game.SelectedLevel) + 1 == Game.SelectedLevel)
            {
                levelAbbr = "L2";
            }
            else if (Game.CorrectLevelIndex(Game.SelectedLevel) + 2 == Game.SelectedLevel)
            {
                levelAbbr = "L3";
            }

            // For groupID 2 on the second level the detail reads as the song name followed by " -
            // R3 L2".
            Data.Add("Song Details", string.Format("{0} - {1} {2}", SongLibrary.Instance.GetSongName(Game.Levels[Game.SelectedLevel].SongID), "R" + (Game.Levels[Game.SelectedLevel].groupID + 1).ToString(), levelAbbr) );
            Data.Add("Checkpoint Index", startAtCheckpoint.ToString());

            // A per-level count of checkpoint restarts is kept in PlayerPrefs, incremented, logged
            // with the event and saved back.
            prevCheckPointCount = PlayerPrefs.GetInt("CheckPoint" + Game.SelectedLevel, 0);
            prevCheckPointCount++;
            Data.Add("Checkpoint Count", prevCheckPointCount.ToString());

            PlayerPrefs.SetInt("CheckPoint" + Game.SelectedLevel, prevCheckPointCount);

            Prime31.FlurryAnalytics.logEvent("Restart From Checkpoint", Data);

            // The score returns to the value stored with the start checkpoint, and the key must
            // exist in checkPoints.
            CheckPoint aSelectedCP = checkPoints[startAtCheckpoint.ToString()];
			CurrentScore = aSelectedCP.score;
		}
		else
		{
            var Data = new Dictionary<string, string>();

            string levelAbbr = "L?";

            if (Game.CorrectLevelIndex(Game.SelectedLevel) == Game.SelectedLevel)
            {
                levelAbbr = "L1";
            }
            else if (Game.CorrectLevelIndex(Game.SelectedLevel) + 1 == Game.SelectedLevel)
            {
                levelAbbr = "L2";
            }
            else if (Game.CorrectLevelIndex(Game.SelectedLevel) + 2 == Game.SelectedLevel)
            {
                levelAbbr = "L3";
            }

            Data.Add("Song Details", string.Format("{0} - {1} {2}", SongLibrary.Instance.GetSongName(Game.Levels[Game.SelectedLevel].SongID), "R" + (Game.Levels[Game.SelectedLevel].groupID + 1).ToString(), levelAbbr) );
            Data.Add("Round", (Game.Levels[Game.SelectedLevel].groupID + 1).ToString());

            Prime31.FlurryAnalytics.logEvent("Restart From Beginning", Data);
        }

		LevelEndPanel.gameObject.SetActive(false);

        Reload();
	}

    /// <summary>
    /// Ends play and clears the start checkpoint so that the next load begins from the start.
    /// </summary>
    void GameOver()
    {
        GameInProgress = false;
	    startAtCheckpoint = -1;
    }
    #endregion

    #region SpawnEvent
    /// <summary>
    /// Action events create no object. Any other type takes the next pooled controller, activates
    /// it if needed and starts it with all the display values.
    /// </summary>
    void StartEventPoolObject(SongEvent.EventType t, string val, float needleTime, Vector3[] path, Color color, string iconPop, float iconPopTime,
        bool shimmer, float rotateDegrees, float rotateSpeedMultiplier, float pulse, float oversize, float tilt, float flickerOn, float flickerOff)
    {
        if (t != SongEvent.EventType.Action)
		{
			SongEventController eventObj = GetAvailableEventObj();

			if (eventObj != null)
			{
				if (!eventObj.gameObject.activeInHierarchy)
				{
					eventObj.gameObject.SetActive(true);
				}
				
				eventObj.StartEvent(t, val, needleTime, path, color, iconPop, iconPopTime, shimmer, rotateDegrees, rotateSpeedMultiplier, pulse, oversize, tilt, flickerOn, flickerOff);
			}
		}
    }

	/// <summary>
	/// Hands out pool entries in rotation, wrapping the index to 0 after the last entry. For
	/// example, with 3 entries the order is 0, 1, 2, 0.
	/// </summary>
	private SongEventController GetAvailableEventObj()
	{
        if (currentEventIndex > eventPool.Length - 1)
		{
			currentEventIndex = 0;
		}
		
		SongEventController eventObj = eventPool[currentEventIndex];
		currentEventIndex++;
		
		return eventObj;
	}
    #endregion

    #region GetIcon
    /// <summary>
    /// Linear search that returns the first icon whose name matches, or null when none does.
    /// </summary>
    public AtlasReader.Icon GetIconData(string iconName)
	{
		foreach (AtlasReader.Icon i in iconList)
		{
			if (i.name == iconName)
				return i;
		}

		return null;
	}

	public Texture GetIconAtlas()
	{
		return atlasImage;
    }
    #endregion
    
    #region GamePlayManager
    
    /// <summary>
    /// Acts only while play is running. It marks the level beaten in PlayerPrefs, sets the score to
    /// the level's total event count, shows it with group separators and ends play.
    /// </summary>
    public void BeatGame()
	{
		if (GameInProgress)
		{
			PlayerPrefs.SetString("Beat Level " + Game.Levels[Game.SelectedLevel].levelID.ToString(), "true");
			CurrentScore = Game.Levels[Game.SelectedLevel].TotalEventCount;
			ScoreLabel.text = CurrentScore.ToString("n0");
			Debug.Log("BeatGame " + CurrentScore + " / GameInProgress " + GameInProgress);
			GameInProgress = false;
			pauseButton.SetActive(false);
		}
    }

    /// <summary>
    /// Like BeatGame, but the score is the total minus the allowed misses, counted as in
    /// TryFullRestart. For example, both extra lives and the extender give 6, so misses is 5.
    /// </summary>
    public void BeatGameWithOneLife()
    {
        if (GameInProgress)
		{
			lives = 5;

			int allowedMisses = 1 + System.Convert.ToInt16(Game.HasExtraLife1) + System.Convert.ToInt16(Game.HasExtraLife2);
			allowedMisses = Game.HasLifeExtender ? (int)(allowedMisses * 2.0f) : allowedMisses;
			int misses = allowedMisses - 1;

			PlayerPrefs.SetString("Beat Level: " + Game.Levels[Game.SelectedLevel].levelID.ToString(), "true");
			CurrentScore = Game.Levels[Game.SelectedLevel].TotalEventCount - misses;
			
			ScoreLabel.text = CurrentScore.ToString("n0");

            Debug.Log("BeatGame " + CurrentScore + " / GameInProgress " + GameInProgress);
            
            GameInProgress = false;
			pauseButton.SetActive(false);
		}
    }

    private void GameplayFinished(bool droppedLastEvent = false)
    {
        StartCoroutine(DoGameplayFinished(droppedLastEvent));
    }

    void GameOverEffectFinished()
    {
        waitingForEndGameEffects = false;
    }

    /// <summary>
    /// Hides the reward and pause buttons and frees memory, then waits out falling events and
    /// decides whether to wait for end effects. It shows the end panel unless a restart just
    /// happened, and registers the score in both cases.
    /// </summary>
    private IEnumerator DoGameplayFinished(bool droppedLastEvent = false)
    {
        rewardButton.SetActive(false);
        pauseButton.SetActive(false);

        tryRunning = false;
        urTime = 0;
        // Clears the reward timer state and stops the running counter before scoring.
        StopCoroutine("TryGiveUR");
        
        Resources.UnloadUnusedAssets();
		System.GC.Collect();
		
		// A living character gets the level's drop time plus half a second so events already
		// falling can land.
		if (characterObject != null && !characterAnim.dying && !characterAnim.dead)
		{
			yield return new WaitForSeconds(Game.Levels[Game.SelectedLevel].eventVerticalDropTime + 0.5f);
		}
		
		GameInProgress = false;

		int allowedMisses = 1 + System.Convert.ToInt16(Game.HasExtraLife1) + System.Convert.ToInt16(Game.HasExtraLife2);
		allowedMisses = Game.HasLifeExtender ? ((int)(allowedMisses * 2.0f) - 1) : allowedMisses - 1;

		// End effects are awaited only when the player didn't die from a bullet, the music is
		// still playing and the score is below the total minus the allowed misses.
		if (!diedFromBullet && MusicPlayer.isPlaying && (CurrentScore < (Game.Levels[Game.SelectedLevel].TotalEventCount - allowedMisses)))
        {
            waitingForEndGameEffects = true;
        }
        
        startAtCheckpoint = -1;
		
		// didJustRestart skips the panel and Ended once, then is cleared.
		if (!didJustRestart)
		{
			yield return new WaitForSeconds(Game.Levels[Game.SelectedLevel].eventVerticalDropTime);

            float startWaitingTime = Time.time;

            // Polls each frame until GameOverEffectFinished clears the flag, a bullet death is
            // set, or more than one second has passed.
            while (waitingForEndGameEffects && !diedFromBullet)
            {
                if ((Time.time - startWaitingTime) > 1f)
                    break;

                yield return new WaitForEndOfFrame();
            }

            ShowLevelEndPanel(droppedLastEvent);

            if (Ended != null)
				Ended();
		}
		else
		{
			didJustRestart = false;
        }

        RegisterScore();
        
        // ResetUR runs here only when UR is 2.
        if (UR == 2)
            ResetUR();
    }

    /// <summary>
    /// Returns true at the first character index that isn't owned, and false when all are owned or
    /// the list is empty.
    /// </summary>
    bool AnyCharacterCanBePurchased()
	{
		for (int i = 0; i < CharacterLibrary.CharacterList.Count; i++)
		{
			if (Game.CharacterOwned(i))
				continue;
			else
				return true;
		}

		return false;
    }
    #endregion

    #region PlatfromGenerator
    /// <summary>
    /// ndx is 1-based: dropPaths[ndx - 1] is used, and lastPathIndex stores the 0-based index so
    /// ChoosePath won't pick it next. Points are mapped from viewport to world space, then the
    /// whole path is shifted so its end lands on whatever the downward ray hits.
    /// </summary>
    private Vector3[] GetSpecificPath(int ndx)
	{
		List<Vector3[]> dropPaths = Game.Levels[Game.SelectedLevel].DropPaths;

        lastPathIndex = ndx - 1;

        Vector3[] thisPath = dropPaths[ndx-1];
		List<Vector3> newPathPoints = new List<Vector3>();
		
		foreach (Vector3 pos in thisPath)
		{
			newPathPoints.Add(gamePlayCamera.ViewportToWorldPoint(pos));
		}

		float monitorHeightWorld = gamePlayCamera.ViewportToWorldPoint(Vector3.one).y;
		// The ray starts at the top of the view at the end point's x and goes straight down.
		RaycastHit2D ray = Physics2D.Raycast(new Vector3(newPathPoints[newPathPoints.Count - 1].x, monitorHeightWorld, 0f), Vector3.down);

		if ((ray.collider != null) && (ray.collider.gameObject != null))
		{
			Debug.LogWarning("HIT " + ray.collider.gameObject.name, ray.collider.gameObject);
			
			float endPointY = newPathPoints[newPathPoints.Count - 1].y;
			// Shift every point by the gap between the path end and the floor hit, so the end
			// lands on the floor. For example, an end at y -4 and a hit at y -3 give diff 1, and
			// the end moves to -3.
			float diff = ray.point.y - endPointY;
			for (int i = 0; i < newPathPoints.Count; i++)
			{
				newPathPoints[i] = new Vector3(newPathPoints[i].x, newPathPoints[i].y + diff, 0);
			}
		}

		return newPathPoints.ToArray();
	}

	/// <summary>
	/// Picks a random path other than the last one unless only one exists, then maps and shifts it
	/// the same way GetSpecificPath does.
	/// </summary>
	private Vector3[] ChoosePath()
	{
		List<Vector3[]> dropPaths = Game.Levels[Game.SelectedLevel].DropPaths;

		int ndx;

		do
		{
			// Random.Range with int arguments excludes the upper bound, so ndx is a valid index.
			// With one path the loop exits on its first pass.
			ndx = UnityEngine.Random.Range(0, dropPaths.Count);
		} while (ndx == lastPathIndex && dropPaths.Count > 1);

		Vector3[] thisPath = dropPaths[ndx];
		lastPathIndex = ndx;
		
		List<Vector3> newPathPoints = new List<Vector3>();
		
		foreach (Vector3 pos in thisPath)
		{
			newPathPoints.Add(gamePlayCamera.ViewportToWorldPoint(pos));
		}

		float monitorHeightWorld = gamePlayCamera.ViewportToWorldPoint(Vector3.one).y;
		RaycastHit2D ray = Physics2D.Raycast(new Vector3(newPathPoints[newPathPoints.Count - 1].x, monitorHeightWorld, 0f), Vector3.down);

		if ((ray.collider != null) && (ray.collider.gameObject != null))
		{
			float endPointY = newPathPoints[newPathPoints.Count - 1].y;
			// When both heights are below zero this equals the hit minus the end. For example, an
			// end at -5 and a hit at -3 give 5 - 3 = 2, which moves the end to -3.
			float diff = Mathf.Abs(endPointY) - Mathf.Abs(ray.point.y);
			for (int i = 0; i < newPathPoints.Count; i++)
			{
				newPathPoints[i] = new Vector3(newPathPoints[i].x, newPathPoints[i].y + diff, 0);
			}
		}

		return newPathPoints.ToArray();
    }
	#endregion
}
