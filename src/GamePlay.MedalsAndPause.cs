/*
 * Drives the end-of-level medal screens, the round-complete ("total victory") screen, unlock
 * popups and the pause and resume flow for the gameplay component. TryShowMedalScreen is the main
 * entry: it checks whether the selected level's whole group is beaten, may hand off to
 * ShowTotalVictory, and otherwise fills the medal panel and logs analytics. HideMedalEarnedScreen
 * closes that panel, may start the ShowUnlockedSongPopup coroutine and shows one-time tips.
 * Progress is kept in PlayerPrefs string flags holding "true" or "false", so each screen or event
 * is shown only once across sessions. Pause mutes the music and opens the pause menu; UnPause runs
 * a countdown coroutine before clearing Game.Paused.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using JsonFx.Json;
using NativeToolboxLib;

public partial class GamePlay : MonoBehaviour 
{	
	/// <summary>
	/// Shows the round-complete screen for a group and sets currentGroupId, the voice line and the
	/// continue button's parameter from groupId. Ken mode is decided only by levels in this group
	/// that are both beaten and flagged, and the loop stops at the first match.
	/// </summary>
	private void ShowTotalVictory(int groupId)
	{
		
		
		//if any beaten level of this group is flagged with a KenMode completion then we know that we are in KenMode
		bool isKenMode = false;
		for(int i = 0; i < Game.Levels.Count; i++){
			if(Game.Levels[i].groupID != groupId) continue;
			
			if(Game.DidBeatLevel(i)  && PlayerPrefs.GetString("Has KenMode Completion for Level" + Game.Levels[i].levelID, "false") == "true") {
				Debug.Log(string.Format("ShowTotalVictory {0}: DidBeatLevel = {1}  &  Has KenMode Completion = {2}",Game.Levels[i].LevelName, Game.DidBeatLevel(i).ToString(),  PlayerPrefs.GetString("Has KenMode Completion for Level" + Game.Levels[i].levelID, "false")));
				isKenMode = true;
				break;
			}
		}
		
		// Set before the panels are shown, so other code can tell the completed screen is up even
		// if groupId turns out to be unknown.
		showingCompletedScreen = true;
		
		LevelEndPanel.gameObject.SetActive(true);
		LevelEndBackground.gameObject.SetActive(true);
		
		TweenAlpha.Begin(LevelEndPanel.gameObject, 0.3f, 1);
		TweenAlpha.Begin(LevelEndBackground.gameObject, 0.3f, 0.5f).onFinished.Clear();
		TweenAlpha.Begin(medalEarnedPanel.gameObject, 0.1f, 1);
		
		// All three medal containers start hidden and only the ones needed are turned back on
		// below.
		medalEarnedPanel.SetActive(false);
		medalCompletedContainer.SetActive(false);
		medalBadgeAreaContainer.SetActive(false);
		
		bool dataSet = true;		
		rapGodTotalVictoryBackgroundImage.SetActive(false); // added for rap god
		
		// Groups 0 to 2 get bronze, silver and gold textures for their own round. Group 3 clears
		// all three textures and shows its background image instead. Any other id leaves dataSet
		// false, so the end panel and background stay visible but no medal content appears.
		if (groupId == 0)
		{        			
			warCompleteLabel.text = "Shady Wars - "+ Game.GetWarName(0);
			medalEarned_War1.mainTexture = Game.Instance.medal_Bronze_Round1;
			medalEarned_War2.mainTexture = Game.Instance.medal_Silver_Round1;
			medalEarned_War3.mainTexture = Game.Instance.medal_Gold_Round1;			
		}
		else if (groupId == 1)
		{        			
			warCompleteLabel.text = "Shady Wars - "+Game.GetWarName(1);
			medalEarned_War1.mainTexture = Game.Instance.medal_Bronze_Round2;
			medalEarned_War2.mainTexture = Game.Instance.medal_Silver_Round2;
			medalEarned_War3.mainTexture = Game.Instance.medal_Gold_Round2;
		}
		else if (groupId == 2)
		{        			
			warCompleteLabel.text = "Shady Wars - "+Game.GetWarName(2);
			medalEarned_War1.mainTexture = Game.Instance.medal_Bronze_Round3;
			medalEarned_War2.mainTexture = Game.Instance.medal_Silver_Round3;
			medalEarned_War3.mainTexture = Game.Instance.medal_Gold_Round3;
		}		
		else if (groupId == 3) //for rap god
		{        			
			warCompleteLabel.text = "Shady Wars - "+Game.GetWarName(3);
			medalEarned_War1.mainTexture = null;
			medalEarned_War2.mainTexture = null;
			medalEarned_War3.mainTexture = null;			
			rapGodTotalVictoryBackgroundImage.SetActive(true);
		}			
		else
			dataSet = false;
		
		
		
		// Everything from here on runs only when the group id was recognised.
		if (dataSet)
		{
			medalEarnedPanel.SetActive(true);
			medalCompletedContainer.SetActive(true);           
			
			if (isKenMode)
			{
				Debug.Log("SHOWING TOTAL VICTORY IN KEN MODE");
				// This key uses the 0-based groupID of the selected level, for example "...for
				// Round : 0" for the first group. The "Showed Completion Display" key uses groupID
				// + 1 instead.
				PlayerPrefs.SetString("HasSeen KenMode Round Completion for Round : " + Game.Levels[Game.SelectedLevel].groupID, "true");
				ShowMedalScreenOverlay("INVINCIBLE", true);
			}
			else
			{
				ShowMedalScreenOverlay(string.Empty);
			}
			
			currentGroupId = groupId;
			
			// The continue button carries the group id as its integer argument, so its handler
			// knows which round was finished.
			UIButtonMessage continueButton = medalCompletedContainer.GetComponentInChildren<UIButtonMessage>();
			continueButton.intParam = groupId;
			
			AudioManager.Instance.PlayMedalCompleteVoice(currentGroupId);
			
		}
	}
	
	/// <summary>
	/// The one-argument overload passes forceShowTotalVictory = false, so the round-complete screen
	/// is shown only if it has not been shown before.
	/// </summary>
	private void TryShowMedalScreen(int medalScreenCallerID = 0) {
		TryShowMedalScreen(medalScreenCallerID, false);
	}
	
	//Medal Screen Caller IDs: 0 = From Winning a Level / 1 = From from Tapping "View Medals" @ 100%
	private void TryShowMedalScreen(int medalScreenCallerID = 0, bool forceShowTotalVictory = false) {		
		
		// Caller 1 opens the medal screen from the menu, so it must turn on the level-end panel
		// and background itself. Caller 0 comes from a finished level and takes those panels as
		// already shown.
		if (medalScreenCallerID == 1)
		{
			showingMedalScreen = true;
			
			LevelEndPanel.gameObject.SetActive(true);
			LevelEndBackground.gameObject.SetActive(true);
			
			TweenAlpha.Begin(LevelEndPanel.gameObject, 0.3f, 1);
			TweenAlpha.Begin(LevelEndBackground.gameObject, 0.3f, 0.5f).onFinished.Clear();
		}
		
		TweenAlpha.Begin(medalEarnedPanel.gameObject, 0.1f, 1);	
		Leaderboard_Medals.Instance.UpdateTitleDisplay();
		
		// battlePos is the offset of the selected level from the index CorrectLevelIndex returns:
		// 0, 1 or 2. Any other offset leaves it at 0.
		int battlePos = 0;	
		
		if (Game.SelectedLevel == Game.CorrectLevelIndex(Game.SelectedLevel))
			battlePos = 0;
		else if (Game.SelectedLevel == (Game.CorrectLevelIndex(Game.SelectedLevel) + 1) )
			battlePos = 1;
		else if (Game.SelectedLevel == (Game.CorrectLevelIndex(Game.SelectedLevel) + 2))
			battlePos = 2;
		
		Debug.Log ("TryShowMedalScreen " + medalScreenCallerID);
		
		medalEarnedPanel.SetActive(false);
		medalCompletedContainer.SetActive(false);
		medalBadgeAreaContainer.SetActive(false);
		
		// didbeatgroup starts true and is cleared by the first unbeaten level in the selected
		// level's group. Caller 1 skips the scan, so for that caller it stays true.
		bool didbeatgroup = true;
		
		bool isKenMode = false;
		
		if (medalScreenCallerID != 1)
		{
			for(int i = 0; i < Game.Levels.Count; i++){
				if(Game.Levels[Game.SelectedLevel].groupID != Game.Levels[i].groupID) continue;
				if(!Game.DidBeatLevel(i)) {
					
					didbeatgroup = false;
					break;
				}
				else{
					// Once a beaten level in the group has the Ken mode flag, later levels are not
					// read again. The stored value goes through bool.Parse, so it is expected to
					// be "true" or "false".
					if(!isKenMode)
						isKenMode = bool.Parse(PlayerPrefs.GetString("Has KenMode Completion for Level" + Game.Levels[i].levelID, "false"));
				}
			}
		}
		
		// A bonus-round level never counts as finishing a group, so it can't trigger the
		// round-complete screen.
		if(Game.Levels[Game.SelectedLevel].isBonusRoundLevel) {
			didbeatgroup = false;        	
		}		
		
		// hadKenMode looks only at the selected level's own flag, while isKenMode looks across the
		// whole group. The overlay at the end uses either one.
		bool hadKenMode = bool.Parse(PlayerPrefs.GetString("Has KenMode Completion for Level" + Game.Levels[Game.SelectedLevel].levelID, "false"));
		
		// The round-complete path runs only for caller 0 with the whole group beaten. It ends in a
		// return, so the medal panel, the overlay choice and the rate dialog below are skipped.
		if (medalScreenCallerID == 0 && didbeatgroup)
		{			
			
			// This key is 1-based, for example group 0 gives "Showed Completion Display for Round
			// 1". Passing forceShowTotalVictory = true reopens the screen even after the flag is
			// set.
			if (forceShowTotalVictory || PlayerPrefs.GetString("Showed Completion Display for Round " + (Game.Levels[Game.SelectedLevel].groupID + 1), "false") == "false")
			{
				
				if (isKenMode)
				{
					Dictionary<string, string> FlurryParams = new Dictionary<string, string>();				
					string flurryLevel = "L?";
					// The level tag comes from the offset to CorrectLevelIndex's result: offset 0
					// gives "L1", 1 gives "L2", 2 gives "L3", and anything else keeps "L?". The
					// same mapping is used in every analytics block below.
					if(Game.CorrectLevelIndex(Game.SelectedLevel)==Game.SelectedLevel)
						flurryLevel = "L1";
					else if(Game.CorrectLevelIndex(Game.SelectedLevel)+1==Game.SelectedLevel)
						flurryLevel = "L2";
					else if(Game.CorrectLevelIndex(Game.SelectedLevel)+2==Game.SelectedLevel)
						flurryLevel = "L3";
					// For the second level of group 0 the value is formatted as "<song name> - R1
					// L2".
					FlurryParams.Add("Song Details", string.Format("{0} - {1} {2}", SongLibrary.Instance.GetSongName(Game.Levels[Game.SelectedLevel].SongID), "R"+(Game.Levels[Game.SelectedLevel].groupID + 1),flurryLevel));
					Prime31.FlurryAnalytics.logEvent("Round Completed (KEN MODE)(Android)", FlurryParams);
				}
				else
				{
					Dictionary<string, string> FlurryParams = new Dictionary<string, string>();				
					string flurryLevel = "L?";
					if(Game.CorrectLevelIndex(Game.SelectedLevel)==Game.SelectedLevel)
						flurryLevel = "L1";
					else if(Game.CorrectLevelIndex(Game.SelectedLevel)+1==Game.SelectedLevel)
						flurryLevel = "L2";
					else if(Game.CorrectLevelIndex(Game.SelectedLevel)+2==Game.SelectedLevel)
						flurryLevel = "L3";
					FlurryParams.Add("Song Details", string.Format("{0} - {1} {2}", SongLibrary.Instance.GetSongName(Game.Levels[Game.SelectedLevel].SongID), "R"+(Game.Levels[Game.SelectedLevel].groupID + 1),flurryLevel));
					Prime31.FlurryAnalytics.logEvent("Round Completed", FlurryParams);
				}
				
				// The flag is saved before deciding whether to show the screen. In Ken mode, once
				// the Ken mode round flag has been seen, this call marks the round but shows
				// nothing.
				PlayerPrefs.SetString("Showed Completion Display for Round " + (Game.Levels[Game.SelectedLevel].groupID + 1), "true");
				
				if(!isKenMode || (isKenMode && PlayerPrefs.GetString("HasSeen KenMode Round Completion for Round : " + Game.Levels[Game.SelectedLevel].groupID, "false") == "false"))
				{
					Debug.Log(string.Format("SHOWING TOTAL VICTORY FOR {0}", isKenMode ? "KEN MODE" : "NORMAL MODE"));
					ShowTotalVictory(Game.Levels[Game.SelectedLevel].groupID);
				}
				return;
			}
		}
		
		// The medal panel appears when this level index has no "Medal Earned" flag, or always for
		// caller 1. The key is the level index plus a suffix, for example "5 Medal Earned".
		if (PlayerPrefs.GetString(Game.SelectedLevel + " Medal Earned", "false") == "false" || medalScreenCallerID == 1)
		{
			// show both in case... but expect that the Skip button is the only option
			// in this case as the user could lose the Medal by clicking on Tweet, and then continueing
			// to the next round. This means we need to save flags showing that it has been issued.
			medalEarnedSkipButton.SetActive(true);
			medalEarnedTweetButton.SetActive(true);
			
			string medalTypeName = Game.Levels[Game.SelectedLevel].medalName;
			string battleNumber = "Battle " + Game.Levels[Game.SelectedLevel].battleNumber;
			Texture medalBadgeTexture = Game.Instance.GetBadgeTexture(Game.Levels[Game.SelectedLevel]);
			medalEarnedCharacterSprite.enabled = true;
			// With no loaded character object, the sprite frame is filled later by the loader's
			// callback. Until that callback runs, the sprite keeps whatever frames it already had.
			if (characterObject == null)
			{
				CharacterLoader.GetLoadedCharacter(delegate(object result)
				                                   {
					// A string result is the loader's error message and leaves the frame as it is.
					if (result.GetType() == typeof(CharacterAnimationData))
					{
						CharacterAnimationData characterData = (CharacterAnimationData)result;
						medalEarnedCharacterSprite.frames = new Sprite[]{characterData.medalScreenFrame};
					}
				}
				                                   );
			}
			else
			{
				// This path reuses the medal frame from characterAnim, which is already loaded.
				medalEarnedCharacterSprite.frames = new Sprite[]{characterAnim.medalScreenFrame};
			}
			
			// GetWarName is called with no argument here, while the round-complete screen passes
			// an explicit group id.
			medalEarned_RoundNameLabel.text = "Shady Wars - "+	Game.GetWarName();
			medalEarned_MedalNameLabel.text = medalTypeName + " Medal";
			medalEarned_SongNameLabel.text = SongLibrary.Instance.GetSongName(Game.Levels[Game.SelectedLevel].SongID);
			medalEarned_BattleNameLabel.text = battleNumber + " - Victory!";
			medalEarned_MedalTexture.mainTexture = medalBadgeTexture;
			medalEarnedTweetPhraseLabel.text = "Show 'em your medal!";
			
			medalEarnedPanel.SetActive(true);
			medalBadgeAreaContainer.SetActive(true);
			
			AudioManager.Instance.PlayMedalVoice();
		}
		else
		{
			// This branch runs only when the medal flag is already "true" and the caller is not 1.
			// It logs analytics and shows no panel.
			if (medalScreenCallerID == 0)	
			{
				if (PlayerPrefs.GetString(Game.SelectedLevel + " Medal Earned", "false") == "false") 
				{
					PlayerPrefs.SetString(Game.SelectedLevel + " Medal Earned" , "true");
					
					// Analytics events are logged only while the current scene name contains
					// "GAMEPLAY", ignoring case.
					if(SceneController.CurrentSceneName.ToUpper().Contains("GAMEPLAY"))
					{					
						if (Game.IsInvincible)
						{
							Dictionary<string, string> FlurryParams = new Dictionary<string, string>();				
							string flurryLevel = "L?";
							if(Game.CorrectLevelIndex(Game.SelectedLevel)==Game.SelectedLevel)
								flurryLevel = "L1";
							else if(Game.CorrectLevelIndex(Game.SelectedLevel)+1==Game.SelectedLevel)
								flurryLevel = "L2";
							else if(Game.CorrectLevelIndex(Game.SelectedLevel)+2==Game.SelectedLevel)
								flurryLevel = "L3";
							FlurryParams.Add("Song Details", string.Format("{0} - {1} {2}", SongLibrary.Instance.GetSongName(Game.Levels[Game.SelectedLevel].SongID), "R"+(Game.Levels[Game.SelectedLevel].groupID + 1),flurryLevel));
							Prime31.FlurryAnalytics.logEvent("Medal Earned (KEN MODE) on Android", FlurryParams);
						}
						else
						{
							Dictionary<string, string> FlurryParams = new Dictionary<string, string>();				
							string flurryLevel = "L?";
							if(Game.CorrectLevelIndex(Game.SelectedLevel)==Game.SelectedLevel)
								flurryLevel = "L1";
							else if(Game.CorrectLevelIndex(Game.SelectedLevel)+1==Game.SelectedLevel)
								flurryLevel = "L2";
							else if(Game.CorrectLevelIndex(Game.SelectedLevel)+2==Game.SelectedLevel)
								flurryLevel = "L3";
							FlurryParams.Add("Song Details", string.Format("{0} - {1} {2}", SongLibrary.Instance.GetSongName(Game.Levels[Game.SelectedLevel].SongID), "R"+(Game.Levels[Game.SelectedLevel].groupID + 1),flurryLevel));
							Prime31.FlurryAnalytics.logEvent("Medal Earned on Android", FlurryParams);
						}
					}
				}
				else
				{
					// In the gameplay scene a repeat win is logged as "Subsequent Win". Outside
					// it, a "Viewed Medal Earned" event is logged, with the Ken mode variant
					// chosen by this level's own flag.
					if(SceneController.CurrentSceneName.ToUpper().Contains("GAMEPLAY"))
					{
						Dictionary<string, string> FlurryParams = new Dictionary<string, string>();				
						string flurryLevel = "L?";
						if(Game.CorrectLevelIndex(Game.SelectedLevel)==Game.SelectedLevel)
							flurryLevel = "L1";
						else if(Game.CorrectLevelIndex(Game.SelectedLevel)+1==Game.SelectedLevel)
							flurryLevel = "L2";
						else if(Game.CorrectLevelIndex(Game.SelectedLevel)+2==Game.SelectedLevel)
							flurryLevel = "L3";
						FlurryParams.Add("Song Details", string.Format("{0} - {1} {2}", SongLibrary.Instance.GetSongName(Game.Levels[Game.SelectedLevel].SongID), "R"+(Game.Levels[Game.SelectedLevel].groupID + 1),flurryLevel));
						Prime31.FlurryAnalytics.logEvent("Subsequent Win on Android", FlurryParams);
					}
					else 
					{
						if(hadKenMode)
						{
							Dictionary<string, string> FlurryParams = new Dictionary<string, string>();				
							string flurryLevel = "L?";
							if(Game.CorrectLevelIndex(Game.SelectedLevel)==Game.SelectedLevel)
								flurryLevel = "L1";
							else if(Game.CorrectLevelIndex(Game.SelectedLevel)+1==Game.SelectedLevel)
								flurryLevel = "L2";
							else if(Game.CorrectLevelIndex(Game.SelectedLevel)+2==Game.SelectedLevel)
								flurryLevel = "L3";
							FlurryParams.Add("Song Details", string.Format("{0} - {1} {2}", SongLibrary.Instance.GetSongName(Game.Levels[Game.SelectedLevel].SongID), "R"+(Game.Levels[Game.SelectedLevel].groupID + 1),flurryLevel));
							Prime31.FlurryAnalytics.logEvent("Viewed Medal Earned (KEN MODE) on Android", FlurryParams);
						}
						else
						{
							Dictionary<string, string> FlurryParams = new Dictionary<string, string>();				
							string flurryLevel = "L?";
							if(Game.CorrectLevelIndex(Game.SelectedLevel)==Game.SelectedLevel)
								flurryLevel = "L1";
							else if(Game.CorrectLevelIndex(Game.SelectedLevel)+1==Game.SelectedLevel)
								flurryLevel = "L2";
							else if(Game.CorrectLevelIndex(Game.SelectedLevel)+2==Game.SelectedLevel)
								flurryLevel = "L3";
							FlurryParams.Add("Song Details", string.Format("{0} - {1} {2}", SongLibrary.Instance.GetSongName(Game.Levels[Game.SelectedLevel].SongID), "R"+(Game.Levels[Game.SelectedLevel].groupID + 1),flurryLevel));
							Prime31.FlurryAnalytics.logEvent("Viewed Medal Earned on Android", FlurryParams);
						}
					}
				}
			}
		}
		
		// The Ken mode overlay appears if this level was finished in Ken mode, or if any level in
		// a fully beaten group was. Otherwise the overlay labels are cleared.
		if (hadKenMode || (isKenMode && didbeatgroup))
			ShowMedalScreenOverlay("INVINCIBLE", true);
		else
			ShowMedalScreenOverlay(string.Empty);
		
		// The rate prompt runs on every path through this method except the round-complete return
		// above.
		Game.Instance.ShowRateDialog();
	}
	
	/// <summary>
	/// Sets both overlay labels: the medal screen label and the total-victory label. Hidden means
	/// both become empty. "INVINCIBLE", in any case, maps to "KEN MODE", and any other type is
	/// shown in upper case.
	/// </summary>
	private void ShowMedalScreenOverlay(string type = "", bool visible = false) {	
		Debug.Log("MEDAL SCREEN OVERLAY: visible = " + visible + "  and type is: " + type);
		if (visible) {
			if (type.ToUpper() == "INVINCIBLE") {
				medalScreenOverlayLabel.text = "KEN MODE";
				medalScreenOverlayLabel_TotalVicory.text = "KEN MODE";
			}
			else
			{
				medalScreenOverlayLabel.text = type.ToUpper();
				medalScreenOverlayLabel_TotalVicory.text = type.ToUpper();
			}
		} else {
			medalScreenOverlayLabel.text = string.Empty;
			medalScreenOverlayLabel_TotalVicory.text = string.Empty;
		}
	}
	
	/// <summary>
	/// The flag is cleared first, so a later HideMedalEarnedScreen won't start this coroutine
	/// again. If CorrectLevelIndex + 3 is past the end of the level list, no popup is shown at all.
	/// </summary>
	IEnumerator ShowUnlockedSongPopup() {
		showUnlockedSongPopup = false;
		// set to false to not show it again
		string songName;
		if (Game.CorrectLevelIndex(Game.SelectedLevel) + 3 < Game.Levels.Count)
		{
			// The level three past CorrectLevelIndex's result is offered as a new song only if its
			// score is 0 and it is in the same group. Otherwise the code checks whether a whole
			// new round was unlocked.
			if (Game.Score(Game.CorrectLevelIndex(Game.SelectedLevel) + 3) == 0 
			    && Game.Levels[Game.CorrectLevelIndex(Game.SelectedLevel)].groupID == Game.Levels[Game.CorrectLevelIndex(Game.SelectedLevel) + 3].groupID) 
			{
				
				
				string levelDisplayName = Game.Levels[Game.CorrectLevelIndex(Game.SelectedLevel) + 3].LevelDisplayName;
				// A non-empty display name is used as is; only the song-library name is converted
				// to upper case.
				songName = !string.IsNullOrEmpty(levelDisplayName) ? levelDisplayName : SongLibrary.Instance.GetSongName(Game.Levels[Game.CorrectLevelIndex(Game.SelectedLevel) + 3].SongID).ToUpper();
				int group = Game.Levels[Game.CorrectLevelIndex(Game.SelectedLevel)].groupID;
				
				UnityEngine.Debug.Log("songName " + songName + " / level " + Game.SelectedLevel +" / groupID " + group);
				
				
				
				unlockedSongPopup_Label.text = songName + "\n[ffff00]Ready To Play![-]";
				// The old texture is detached before UnloadUnusedAssets, so the panel no longer
				// holds it when unused assets are freed. The new image is then loaded from
				// Resources under "LevelPanels/".
				unlockSongPopup_Image.mainTexture = null;
				Resources.UnloadUnusedAssets();
				unlockSongPopup_Image.mainTexture = Resources.Load("LevelPanels/" + Game.Levels[Game.CorrectLevelIndex(Game.SelectedLevel) + 3].CenterfoldImageName, typeof(Texture)) as Texture;
				unlockSongPopup_Button.functionName = "ReturnToMenu_WithSongSelected";
				unlockSongPopup_Button.target = gameObject;
				unlockSongPopup_Button.argumentToSend = UIButtonMessage.ArgumentType.Integer;
				// The popup button calls ReturnToMenu_WithSongSelected on this object with the new
				// level's index.
				unlockSongPopup_Button.intParam = Game.CorrectLevelIndex(Game.SelectedLevel) + 3;
				
				// Timing: the popup fades in over 1.5 s, a cheer plays at 2 s, and the popup fades
				// out over 0.25 s starting at 5 s.
				TweenAlpha.Begin(UnlockedSongPopup.gameObject, 1.5f, 1);
				
				yield return new WaitForSeconds(2.0f);
				AudioManager.Instance.PlaySound (AudioManager.Sounds.Cheer);
				yield return new WaitForSeconds(3.0f);
				
				TweenAlpha.Begin(UnlockedSongPopup.gameObject, 0.25f, 0f);
			}else {
				bool[] completionStatusForAllRounds = new bool[100];
				
				for (int i = 0; i < 100; i++)
					completionStatusForAllRounds[i] = true;
				
				
				for(int i = 0, max = Game.Levels.Count; i < max; i++)
				{
					Level level = Game.Levels[i];
					bool hasextralife1 = bool.Parse(PlayerPrefs.GetString("HasExtraLife1 Level " + Game.Levels[Game.CorrectLevelIndex(i)].levelID.ToString(), "false")) ||  Game.FULLGAMEUNLOCKED;
					bool hasextralife2 = bool.Parse(PlayerPrefs.GetString("HasExtraLife2 Level " + Game.Levels[Game.CorrectLevelIndex(i)].levelID.ToString(), "false")) ||  Game.FULLGAMEUNLOCKED;
					
					// Allowed misses are 1 plus one per extra life. The life extender doubles that
					// count and subtracts 1; without it, 1 is subtracted. For example, both extra
					// lives give 3, which becomes 5 with the extender or 2 without.
					int allowedMisses = 1 + Convert.ToInt16(Game.HasExtraLife1) + Convert.ToInt16(Game.HasExtraLife2);
					allowedMisses = Game.HasLifeExtender ? (int)(allowedMisses * 2f) -1 : allowedMisses - 1;
					
					if(PlayerPrefs.GetString("Beat Level " + Game.Levels[Game.SelectedLevel].levelID.ToString(), "false") == "false" && completionStatusForAllRounds[level.groupID] == true) {
						completionStatusForAllRounds[level.groupID] = false;
					}
				}
				
				int curGroupID = Game.Levels[Game.CorrectLevelIndex(Game.SelectedLevel)].groupID;
				
				int nextLevelGroupID = Game.Levels[Game.SelectedLevel+1].groupID;
				
				int roundUnlocked = -1;
				
				Debug.Log("Beat Previous Rounds is TRUE");
				bool beatPreviousRounds = true;
				// beatPreviousRounds stays true only if every group id below the current one
				// reports as completed. For group 0 the loop body never runs.
				for(int i=0;i<Game.Levels[Game.CorrectLevelIndex(Game.SelectedLevel)].groupID;i++){
					if(!Game.IsRoundCompleted(i)){
						beatPreviousRounds = false;
					}
				}
				
				
				// A round is unlocked only when all earlier rounds and the current round are
				// completed; roundUnlocked is then the next group id.
				if(beatPreviousRounds && Game.IsRoundCompleted(Game.Levels[Game.CorrectLevelIndex(Game.SelectedLevel)].groupID)){
					roundUnlocked = Game.Levels[Game.CorrectLevelIndex(Game.SelectedLevel)].groupID + 1;
				}
				else
				{
					roundUnlocked = -1;
					Debug.Log(string.Format("Did Not Complete Previous or Current Round. NOT SHOWING NEW ROUND POPUP"));
				}
				
				
				
				
				// Each round notification is shown once. The key is 1-based: finishing group 0
				// uses "Seen Round 1 Notification".
				if(roundUnlocked > -1 && PlayerPrefs.GetString("Seen Round " + (curGroupID + 1) + " Notification", "false") == "false"){
					// The seen flag is written before the text is chosen, so it is also set when
					// the yield break below leaves without showing anything.
					PlayerPrefs.SetString("Seen Round " + (curGroupID + 1) + " Notification", "true");			
					string popupText = string.Empty;
					
					if (roundUnlocked == 1){
						popupText = "Congratulations!\n\nYou are now a " + Game.GetWarName(1) + "!\n\nYou’ve shown the Shady Warrior skills needed to take on even faster raps, more intense enemies, and the crazy stage floors of "+ Game.GetWarName(1) +".\n\nSlim Shady has rewarded you by unlocking the first song. Go be a " + Game.GetWarName(1) + "!";					
					}else if (roundUnlocked == 2){
						popupText = "Congratulations!\n\nYou’ve shown the Shady Warrior skills needed to become a "+ Game.GetWarName(2) +".\n\nSaddle up and see how far you can ride before you take a blood bath. Go be a " + Game.GetWarName(2) + " Now!";
					}else if (roundUnlocked == 3 && Game.enableRG){
						popupText = "Congratulations!\n\nYou’re now a true Rap Star! But why be a star when you can be a god? Rap God awaits!";
					}
					else {
						yield break;
					}				
					unlockedSongPopup_Label.text = Game.GetWarName(roundUnlocked) + "\n[ffff00]Ready To Play![-]";
					unlockSongPopup_Image.mainTexture = null;
					Resources.UnloadUnusedAssets();
					// The image is taken from the first level whose groupID is one past the
					// current group.
					unlockSongPopup_Image.mainTexture = Resources.Load("LevelPanels/" + Game.Levels.FirstOrDefault(s => s.groupID == curGroupID + 1).CenterfoldImageName, typeof(Texture)) as Texture;
					unlockSongPopup_Button.functionName = "ReturnToMenu_WithSongSelected";
					unlockSongPopup_Button.target = gameObject;
					unlockSongPopup_Button.argumentToSend = UIButtonMessage.ArgumentType.Integer;
					// The button's parameter is the list index of the first level in the unlocked
					// round. The confirmation dialog below is given the same index.
					unlockSongPopup_Button.intParam = Game.Levels.IndexOf(Game.Levels.First(s => s.groupID == roundUnlocked));
					
					if(!string.IsNullOrEmpty(popupText))
					{
						Game.Instance.ShowConfirmationDialog(popupText,"ReturnToMenu_WithSongSelected",this.gameObject,unlockSongPopup_Button.intParam,UIButtonMessage.ArgumentType.Integer,false);
					}
					
					yield return new WaitForSeconds(2.0f);
					AudioManager.Instance.PlaySound (AudioManager.Sounds.Cheer);
					yield return new WaitForSeconds(3.0f);
				}
			}
		}
	}
	
	
	/// <summary>
	/// Maps group ids 0 to 3 to the four round purchase flags. Any other id returns false.
	/// </summary>
	private bool DoesUserOwnIAPForRound(int groupID)
	{
		bool cs = Game.HasRound1IAP;
		bool mm = Game.HasRound2IAP;
		bool fd = Game.HasRound3IAP;
		bool rg = Game.HasRapGodIAP;
		
		bool result = groupID == 0 ? cs : groupID == 1 ? mm : groupID ==  2 ? fd : groupID == 3 ? rg : false;
		
		Debug.Log(groupID + " Owned? - " + result);
		
		return result;
	}
	
	/// <summary>
	/// Outside the gameplay scene, closing the medal panel also clears both screen flags and hides
	/// the whole level-end panel. Inside the gameplay scene, only the medal panel is hidden.
	/// </summary>
	private void HideMedalEarnedScreen() {
		if(! SceneController.CurrentSceneName.ToUpper().Contains("GAMEPLAY"))
		{
			showingMedalScreen = false;
			showingCompletedScreen = false;
			HideLevelEndPanel();
		}
		
		medalEarnedPanel.SetActive(false);
		
		if (showUnlockedSongPopup) {
			// The level list is rebuilt before the coroutine starts, so the unlock checks read the
			// rebuilt Game.Levels.
			Game.ForceRebuildLevelList();
			StartCoroutine(ShowUnlockedSongPopup());
		}
		// Each tip below shows once, guarded by an int PlayerPrefs key that goes from 0 to 1.
		// These tips are keyed to level index 1, to levelID 4 while level index 2 has no score,
		// and to levelID 49.
		if (PlayerPrefs.GetInt("FirstTime1", 0) == 0 && Game.SelectedLevel == 1)
		{
			PlayerPrefs.SetInt("FirstTime1", 1);
			string tip = "Play next battle for max coins or move on to next song!";		
			Game.Instance.ShowSimpleDialog(tip, -100);		
		}
		
		if (PlayerPrefs.GetInt("FirstTime2", 0) == 0 && Game.Levels[Game.SelectedLevel].levelID == 4 && Game.Score(2) == 0)
		{
			PlayerPrefs.SetInt("FirstTime2", 1);
			string tip = "Select next to play Battle 3 in Kings Never Die!  Get over 30 coins if you win, plus coins collected are x3 value!";		
			Game.Instance.ShowSimpleDialog(tip, -100);		
		}
		
		if (PlayerPrefs.GetInt("FirstTime3", 0) == 0 && Game.Levels[Game.SelectedLevel].levelID == 49)
		{
			PlayerPrefs.SetInt("FirstTime3", 1);
			string tip = Game.GetWarName(2) +" final battles are crazy hard and much easier if you Power Up! Be sure to brag your winning scores! Good Luck!";		
			Game.Instance.ShowSimpleDialog(tip, -100);		
		}
	}
	
	/// <summary>
	/// Clears showingEndScreen before leaving for the menu with the given level index selected,
	/// then closes any open confirmation dialog.
	/// </summary>
	private void ReturnWithSelected(int selected)
	{
		showingEndScreen = false;
		Game.Instance.ReturnToMenu_WithSongSelected(selected);
		Game.Instance.CloseConfirmationDialog();
	}
	
	/* Pausing */
	private void ShowPauseMenu() {
		// Fixes an issue when pausing and unpausing very quickly
		pauseButton.SetActive(false);
		
		//show proper restart buttons whether or not the user may checkpoint and has all needed coins for there to be a checkpoint available after next level start
		if(CurrentScore > 0)
		{
			
			
			// Same allowed-miss formula as in ShowUnlockedSongPopup. The last checkpoint is
			// TotalEventCount minus that count; for example, 100 events with 2 allowed misses
			// gives 98.
			int missesAllowed =  1 + Convert.ToInt16(Game.HasExtraLife1) + Convert.ToInt16(Game.HasExtraLife2);
			missesAllowed = Game.HasLifeExtender ? (int)(missesAllowed * 2f) -1 : missesAllowed - 1;
			
			int lastPossibleCheckPoint = Game.Levels[Game.SelectedLevel].TotalEventCount - missesAllowed;
			
			//checkpoint code
			if((currentCheckpointIndex > -1 &&  ownCheckPoints.Count == 0 && Game.Coins >=5) || (ownCheckPoints.Count > 0 && CurrentScore < lastPossibleCheckPoint))
			{
				
				
				Transform t = pauseMenu_ButtonConfiguration4.transform.FindChild("Button - Checkpoint");
				
				UIButtonMessage checkpointButtonMasterMessage = t.GetComponent<UIButtonMessage>();
				checkpointButtonMasterMessage.functionName = "RestartFromCheckpoint";
				checkpointButtonMasterMessage.argumentToSend = UIButtonMessage.ArgumentType.Integer;
				// The restart button passes currentCheckpointIndex to RestartFromCheckpoint on
				// this object.
				checkpointButtonMasterMessage.intParam = currentCheckpointIndex;
				checkpointButtonMasterMessage.target = gameObject;
				
				//showing proper configuration inside UIGameplayPausePanel
				pauseMenu_ButtonConfiguration3.SetActive(false);
				pauseMenu_ButtonConfiguration4.SetActive(true);
			}
			else
			{
				//showing proper configuration inside UIGameplayPausePanel
				pauseMenu_ButtonConfiguration3.SetActive(true);
				pauseMenu_ButtonConfiguration4.SetActive(false);
			}
		}
		else
		{
			//showing proper configuration inside UIGameplayPausePanel
			pauseMenu_ButtonConfiguration3.SetActive(true);
			pauseMenu_ButtonConfiguration4.SetActive(false);
		}
		
		
		pauseMenuPanel.SetActive(true);
	}
	
	/// <summary>
	/// Brings the pause button back and hides the menu; ShowPauseMenu had hidden the button.
	/// </summary>
	private void HidePauseMenu() {
		pauseButton.SetActive(true);
		pauseMenuPanel.SetActive(false);
	}
	
	// Intro Text
	private void ShowIntroText(string text) {
		// Reword it if needed
		if(text.Contains("\n") || text.StartsWith("\n", StringComparison.InvariantCultureIgnoreCase))
		{
			// Empty entries are dropped, so both "A\nB" and "\nA\nB" split into ["A","B"], and the
			// second entry becomes the text. The battle label is set only on this path.
			string[] introText = text.Split(new string[]{"\n"}, StringSplitOptions.RemoveEmptyEntries);
			
			introBattleLabel.text = string.Format("{0} - Battle {1}", Game.GetWarName(Game.Levels[Game.SelectedLevel].groupID), Game.Levels[Game.SelectedLevel].battleNumber);
			text = introText[1];			
		}
		
		// startAtCheckpoint is 0-based, so index 0 is shown as "Resuming From Checkpoint 1" and
		// the passed text is ignored.
		if (startAtCheckpoint > -1) {
			introTextLabel.text = "Resuming From Checkpoint " + (startAtCheckpoint+1);
		}
		else
		{		
			introTextLabel.text = text;
		}
		introTextLabel.text = introTextLabel.text.ToUpper();
		// The label is switched off and on again, and its alpha is reset to 1, because
		// HideIntroText's earlier fade leaves it at 0.
		introTextLabel.gameObject.SetActive(false);
		introTextLabel.gameObject.SetActive(true);
		introTextLabel.alpha = 1.0f;
		// The reward particles emit only while UR equals 1; HideIntroText turns them off.
		rewardIntroEffect.enableEmission = (UR == 1);
		StartCoroutine(HideIntroText());
	}
	
	/// <summary>
	/// Keeps the intro text for 2 seconds, then stops the particles and fades the label to 0 over 1
	/// second.
	/// </summary>
	private IEnumerator HideIntroText() {
		yield return new WaitForSeconds(2.0f);
		rewardIntroEffect.enableEmission = false;
		TweenAlpha.Begin(introTextLabel.gameObject, 1f, 0);
	}
	
	/// <summary>
	/// Does nothing unless a game is in progress. The music is paused and muted before the menu
	/// opens.
	/// </summary>
	public void Pause() {
		if(!GameInProgress) return;
		Game.Paused = true;
		MusicPlayer.Pause();
		MusicPlayer.volume = 0;
		ShowPauseMenu();
	}
	
	public void UnPause() {
		StartCoroutine(DoUnpause());
	}
	
	/// <summary>
	/// The pause button stays hidden during the countdown, so the game can't be paused again while
	/// resuming.
	/// </summary>
	private IEnumerator DoUnpause() {
		HidePauseMenu();
		pauseButton.SetActive(false);
		
		// The 3-2-1 countdown runs only once the intro text has faded below 0.1 alpha or is
		// inactive. Resuming while the intro is still visible starts play at once.
		if(introTextLabel.alpha < 0.1f || !introTextLabel.gameObject.activeSelf){
			countDownLabel.text = "3";
			yield return new WaitForSeconds(1f);
			
			countDownLabel.text = "2";
			yield return new WaitForSeconds(1f);
			
			countDownLabel.text = "1";
			yield return new WaitForSeconds(1f);
			
			countDownLabel.text = "[00ff00]GO![-]";
		}
		
		// The volume is set to 0 and any running tween on the player is killed before the 1-second
		// fade to full, so an earlier fade can't conflict with this one.
		MusicPlayer.Play();
		MusicPlayer.volume = 0;
		MusicPlayer.DOKill(false);
		MusicPlayer.DOFade(1f, 1f);
		
		// Game.Paused is cleared only after the countdown finishes and the music has restarted.
		Game.Paused = false;
		
		pauseButton.SetActive(true);
		
		// "GO!" stays on screen for half a second after play resumes, then the label is cleared.
		yield return new WaitForSeconds(0.5f);
		countDownLabel.text = string.Empty;
	}
}
