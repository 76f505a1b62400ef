/*
 * Builds and refreshes the level selection list under levelContainer. PopulateLevelDisplay
 * instantiates one header object per group and one entry object per block of three levels, giving
 * each a name with a numeric prefix (such as "6. Name" or "99. GROUP HEADER");
 * DoRefreshLevelDisplays and CheckUnlocks later parse that prefix back into a level index or group
 * number. RefreshLevelDisplays starts a coroutine, guarded by refreshingLevelDisplays, that
 * restyles every child, wires the button messages, shows each entry as owned or locked and records
 * objectToCenterOn for CenterList. Both the populate and refresh paths set the "Round N Owned"
 * PlayerPrefs flags once the earlier rounds are complete. The remaining methods build the purchase
 * and video dialogs, the option toggle labels, the badge colors and the coin labels from the same
 * Levels data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ChartboostSDK;
using UnityEngine;
using UnityEngine.SceneManagement;

public partial class Game : MonoBehaviour {
	/// <summary>
	/// Each badge checks one level at an offset from the corrected selected index: bronze is +0,
	/// silver +1 and gold +2. A beaten level turns its badge white, including the TweenColor target
	/// and the UIButton default color, so that later tweens or hover states settle on white rather
	/// than on the old color. An unbeaten level greys the badge and disables its collider so it
	/// cannot be clicked.
	/// </summary>
	private void RefreshBadgeDisplayObject() {
		if (DidBeatLevel(CorrectLevelIndex(SelectedLevel))) {
			Badge_Bronze.color = Color.white;
			if (Badge_Bronze.GetComponent<TweenColor>() != null) Badge_Bronze.GetComponent<TweenColor>().to = Color.white;
			if (Badge_Bronze.GetComponent<UIButton>() != null) Badge_Bronze.GetComponent<UIButton>().defaultColor = Color.white;
			Badge_Bronze.GetComponent<BoxCollider>().enabled = true;
		}
		else {
			Badge_Bronze.color = new Color(0.30f, 0.30f, 0.30f, 1.00f);
			Badge_Bronze.GetComponent<BoxCollider>().enabled = false;
		}
		if (DidBeatLevel(CorrectLevelIndex(SelectedLevel) + 1)) {
			Badge_Silver.color = Color.white;
			if (Badge_Silver.GetComponent<TweenColor>() != null) Badge_Silver.GetComponent<TweenColor>().to = Color.white;
			if (Badge_Silver.GetComponent<UIButton>() != null) Badge_Silver.GetComponent<UIButton>().defaultColor = Color.white;
			Badge_Silver.GetComponent<BoxCollider>().enabled = true;
		}
		else {
			Badge_Silver.color = new Color(0.30f, 0.30f, 0.30f, 1.00f);
			Badge_Silver.GetComponent<BoxCollider>().enabled = false;
		}
		if (DidBeatLevel(CorrectLevelIndex(SelectedLevel) + 2)) {
			Badge_Gold.color = Color.white;
			if (Badge_Gold.GetComponent<TweenColor>() != null) Badge_Gold.GetComponent<TweenColor>().to = Color.white;
			if (Badge_Gold.GetComponent<UIButton>() != null) Badge_Gold.GetComponent<UIButton>().defaultColor = Color.white;
			Badge_Gold.GetComponent<BoxCollider>().enabled = true;
		}
		else {
			Badge_Gold.color = new Color(0.30f, 0.30f, 0.30f, 1.00f);
			Badge_Gold.GetComponent<BoxCollider>().enabled = false;
		}

		// Powerup displays are refreshed on every badge refresh, so callers only need this one
		// call.
		RefreshPowerupDisplays();
	}

	/// <summary>
	/// Static, so it can be called without a reference. It uses the first Game that
	/// FindObjectOfType returns and does nothing if there is none or if coinLabels is null.
	/// </summary>
	public static void UpdateCoinLabels() {
		var instance = UnityEngine.Object.FindObjectOfType(typeof(Game)) as Game;
		if (instance != null && instance.coinLabels != null) {
			foreach(var c in instance.coinLabels) {
				// The "n0" format adds group separators and drops decimals; for example, 12345
				// prints as "12,345" under an en-US culture.
				c.text = Coins.ToString("n0");
			}
		}
	}

	public string GetBalanceText() {
		// The singular form is used only when Coins is exactly 1: 1 gives "You have 1 coin." and 0
		// gives "You have 0 coins.". The two leading newlines separate it from the dialog text it
		// is appended to.
		return string.Format("\n\nYou have {0} coin{1}",Coins.ToString("n0"),Coins == 1 ? "." : "s." );
	}

	public void OpenBuyLevelScreen(int index) {
		// An index past the last level returns without showing a dialog.
		if (index > (_levels.Count - 1)) return;

		// A dialog appears only when the index is already equal to its corrected form; otherwise
		// the call does nothing.
		if (index == CorrectLevelIndex(index))
		{
			// This is the prerequisite level. For group 3 it is one before the corrected selected
			// level, and for other groups it is two before. For example, a corrected selected
			// index of 6 outside group 3 requires level 4 to be beaten.
			int lastIdx = Levels[CorrectLevelIndex(index)].groupID == 3 ? (CorrectLevelIndex(SelectedLevel) - 1) : (CorrectLevelIndex(SelectedLevel) - 2);
			// The level can be bought if its prerequisite is beaten, if the full game is unlocked,
			// or if it is a bonus level and bonus levels are unlocked.
			if (DidBeatLevel(lastIdx) || FULLGAMEUNLOCKED || (Levels[CorrectLevelIndex(index)].isBonusRoundLevel && DidUnlockedBonus())) {
				// For group 3, the title gets " - " plus the level display name appended.
				string rapGodPart = Levels[SelectedLevel].groupID == 3 ? string.Format(" - {0}", Levels[SelectedLevel].LevelDisplayName) : string.Empty;
					// A level with a cost of zero or less gets a plain download prompt. Confirming
					// sends BuyLevel with the corrected index as an integer.
					if (_levels[CorrectLevelIndex(index)].Cost <= 0) {
					string content = "Download and Play "+SongLibrary.Instance.GetSongName(Levels[index].SongID) + rapGodPart + "?";
					ShowConfirmationDialog(content, "BuyLevel", gameObject, CorrectLevelIndex(index), UIButtonMessage.ArgumentType.Integer, true);
				}
					else if (Coins >= _levels[CorrectLevelIndex(index)].Cost) {
					string content = "Unlock and download "+SongLibrary.Instance.GetSongName(Levels[index].SongID) + rapGodPart + "\nfor " + Levels[index].Cost.ToString() + " coins?";
					// The Android bundle suffixes that BundleManager checks for the selected level
					// and its song.
					var lvlBundleEnd = ".levelBundle_android";
					var audioBundleEnd = ".audioBundle_android";
					// When the floors and both bundles are reported as ready, the wording changes
					// from "Unlock and download" to "Unlock and Play".
					if(HasThisLevelsFloors() && BundleManager.Instance.BundleOK(Levels[SelectedLevel].LevelName,lvlBundleEnd) && BundleManager.Instance.BundleOK(SongLibrary.Instance.GetFilename(Levels[SelectedLevel].SongID),audioBundleEnd)) {
						content = "Unlock and Play " + SongLibrary.Instance.GetSongName(Levels[index].SongID) + (string.IsNullOrEmpty(rapGodPart) ? " " : rapGodPart)  + "\nfor "+Levels[index].Cost.ToString()+" coins?";
					}
					// The coin balance is added only to the paid prompt.
					content += GetBalanceText();
					ShowConfirmationDialog(content, "BuyLevel", gameObject, CorrectLevelIndex(index), UIButtonMessage.ArgumentType.Integer, true);
				}
				else {
					// When coins fall short, confirming sends BuyCoins with no argument instead of
					// buying.
					string content = "You don't have enough coins\nto unlock "+SongLibrary.Instance.GetSongName(Levels[index].SongID) + rapGodPart + ".\nCost: " + Levels[index].Cost.ToString() + " coins\n\nGet coins now?";
					ShowConfirmationDialog(content, "BuyCoins", gameObject, null, UIButtonMessage.ArgumentType.None, true);
				}
			}
			// user hasnt beaten the prior level yet and has to win it before playing this one.
			else {
				Debug.Log("Game.Levels[CorrectLevelIndex(SelectedLevel)].groupID " + Levels[CorrectLevelIndex(SelectedLevel)].groupID);
				// lastIdx is passed through CorrectLevelIndex again to pick the song named in the
				// message.
				string content = "You must win Battle 2 of " + SongLibrary.Instance.GetSongName(Levels[CorrectLevelIndex(lastIdx)].SongID) + "\nbefore you can unlock this song.";
				if(Levels[CorrectLevelIndex(SelectedLevel)].groupID == 3) {
					content = "You must win the prior battle to play this battle.";
				}
				ShowConfirmationDialog(content, "CloseConfirmationDialog", gameObject, null, UIButtonMessage.ArgumentType.None, false);
			}
		}
	}

	public void UpdateGenericOptionScreenDisplays() {
		// Each toggle is wired by method name through UIButtonMessage, so the named methods must
		// exist on this Game object. Each label shows the action a press performs: "DISABLE" while
		// the feature is on and "ENABLE" while it is off.
		videoAdToggleButton.target = gameObject;
		videoAdToggleButton.argumentToSend = UIButtonMessage.ArgumentType.None;
		videoAdToggleButton.functionName = "ToggleVideoAds";
		if (CanShowVideoAd) {
			videoAdToggleButton.gameObject.GetComponent<UILabel>().text = "DISABLE";
		}
		else {
			videoAdToggleButton.gameObject.GetComponent<UILabel>().text = "ENABLE";
		}


		explicitLyricToggleButton.target = gameObject;
		explicitLyricToggleButton.argumentToSend = UIButtonMessage.ArgumentType.None;
		explicitLyricToggleButton.functionName = "ToggleExplicitLyrics";
		if (EXPLICIT_MODE) {
			explicitLyricToggleButton.gameObject.GetComponent<UILabel>().text = "DISABLE";
		}
		else {
			explicitLyricToggleButton.gameObject.GetComponent<UILabel>().text = "ENABLE";
		}

		shakeToggleButton.target = gameObject;
		shakeToggleButton.argumentToSend = UIButtonMessage.ArgumentType.None;
		shakeToggleButton.functionName = "ToggleShake";
		if (SHAKE) {
			shakeToggleButton.gameObject.GetComponent<UILabel>().text = "DISABLE";
		}
		else {
			shakeToggleButton.gameObject.GetComponent<UILabel>().text = "ENABLE";
		}

		// Only the voice-over label is set here; its button's target and function are not assigned
		// in this method.
		if(HasVoiceOver) {
			voiceOverToggleButton.gameObject.GetComponent<UILabel>().text = "DISABLE";
		}
		else {
			voiceOverToggleButton.gameObject.GetComponent<UILabel>().text = "ENABLE";
		}

		UpdateRoboShooterOptionsButton();
	}

	/// <summary>
	/// Must run before RefreshLevelDisplays, because the refresh walks the children created here;
	/// it calls the refresh itself at the end.
	/// </summary>
	public void PopulateLevelDisplay() {
		Debug.Log("POPULATING LEVEL LIST");
		bool round1Completed = IsRoundCompleted(0);
		bool round2Completed = IsRoundCompleted(1);
		bool round3Completed = IsRoundCompleted(2);

		// Unlocks cascade: the flag for round N+1 is set only when every earlier round is
		// complete. This path only ever writes "true".
		if (round1Completed) {
			Debug.Log("Round 1 complete, UNLOCKING ROUND 2");
			PlayerPrefs.SetString("Round 2 Owned", "true");
		}
		if (round1Completed && round2Completed) {
			Debug.Log("Round 1 AND 2 complete, UNLOCKING ROUND 3");
			PlayerPrefs.SetString("Round 3 Owned", "true");
		}
		if (round1Completed && round2Completed && round3Completed) {
			Debug.Log("Round 1, 2 AND 3 complete, UNLOCKING ROUND 4");
			PlayerPrefs.SetString("Round 4 Owned", "true");
		}

		Resources.UnloadUnusedAssets();

		// Marks the group IDs whose header already exists. The size 999 leaves room for group 99;
		// a groupID of 999 or more would throw IndexOutOfRangeException.
		bool[] sectors = new bool[999];

		// The loop steps by 3 because each list entry stands for three consecutive levels starting
		// at i. A header is emitted on the first block of each new group, and group 3 gets one
		// only when enableRG is set.
		for (int i = 0; i < _levels.Count; i += 3) {
			Level l = _levels[i];
			if (!sectors[l.groupID]) {
				if (l.groupID != 3 || enableRG) {
					GameObject groupHeader = Instantiate(levelObject, levelContainer.position, Quaternion.identity) as GameObject;
					groupHeader.name = l.groupID + ". GROUP HEADER";
					groupHeader.transform.parent = levelContainer;
					groupHeader.transform.localScale = Vector3.one;
					sectors[l.groupID] = true;
				}
			}

			// The key is one-based, so group 2 reads "Round 3 Owned". It defaults to "false", and
			// bool.Parse throws on any stored string that is not a boolean.
			bool owned = bool.Parse(PlayerPrefs.GetString("Round " + (l.groupID + 1) + " Owned", "false"))  || FULLGAMEUNLOCKED == true;
			// An entry is created for group 0 always, for group 1 with HasRound2IAP, for an owned
			// group (group 3 also needs enableRG), and for any bonus level.
			if (l.groupID == 0 || (l.groupID == 1 && HasRound2IAP) || ((owned && (l.groupID != 3 || enableRG)) || (l.isBonusRoundLevel))) {
				GameObject levelEntry = Instantiate(levelObject, levelContainer.position, Quaternion.identity) as GameObject;
				// The number before the first '.' is the level index that DoRefreshLevelDisplays
				// and CheckUnlocks parse back out.
				levelEntry.name = i.ToString() + ". " + l.LevelName;
				levelEntry.transform.parent = levelContainer;
				levelEntry.transform.localScale = Vector3.one;
			}
		}

		// BONUS ROUNDS
		bool anyBonusLevels = Levels.Any(s => s.isBonusRoundLevel);
		// Adds the group 99 header after the loop, but only if bonus levels exist and the loop has
		// not already created one.
		if (anyBonusLevels && !sectors[99]) {
			GameObject groupHeader = Instantiate(levelObject, levelContainer.position, Quaternion.identity) as GameObject;
			groupHeader.name = 99 + ". GROUP HEADER";
			groupHeader.transform.parent = levelContainer;
			groupHeader.transform.localScale = Vector3.one;
			sectors[99] = true;
		}

		var grid = levelContainer.GetComponent<UIGrid>();
		if (grid != null) {
			grid.Reposition();
		}

		RefreshLevelDisplays();
	}

	/// <summary>
	/// The title uses the display name when one is set and the song name otherwise, trimmed by
	/// LimitTextLength to 22 characters and uppercased.
	/// </summary>
	private void LevelObjectDisplayAsOwned(GameObject lvlObj, int index) {
		lvlObj.transform.FindChild("RoundName").gameObject.SetActive(false);
		lvlObj.transform.FindChild("SongName").gameObject.SetActive(true);

		var songNameLabel = lvlObj.transform.FindChild("SongName").GetComponent<UILabel>();
		songNameLabel.text = LimitTextLength(
			string.IsNullOrEmpty(Levels[CorrectLevelIndex(index)].LevelDisplayName) ?
			SongLibrary.Instance.GetSongName(Levels[index].SongID) :
			Levels[CorrectLevelIndex(index)].LevelDisplayName
			, 22, string.Empty).ToUpper();
		// hides the lock
		GameObject lockSymbol = lvlObj.transform.FindChild("Lock").gameObject;

		var progBar = lvlObj.transform.FindChild("SongName/ProgressBar").GetComponent<UIProgressBar>();
		int score1 = Score(index);
		int score2 = Score(index + 1);
		int score3 = Score(index + 2);
		// Progress is the summed score over the summed event counts of the three levels. For
		// example, scores 10, 20 and 0 over counts of 50 each give 30/150 = 0.2. Levels index+1
		// and index+2 must exist.
		int currentScore = score1 + score2 + score3;
		int totalScore = Levels[index].TotalEventCount + Levels[index + 1].TotalEventCount + Levels[index + 2].TotalEventCount;
		// This is float division, so zero total events yields NaN or infinity rather than an
		// exception.
		progBar.value = (float)currentScore / (float)totalScore;
		progBar.gameObject.SetActive(true);

		lvlObj.transform.FindChild("Highlight").gameObject.SetActive(false);

		lockSymbol.SetActive(false);
	}

	private void LevelObjectDisplayAsLocked(GameObject lvlObj, int index) {
		lvlObj.transform.FindChild("RoundName").gameObject.SetActive(false);
		lvlObj.transform.FindChild("SongName").gameObject.SetActive(true);
		var songNameLabel = lvlObj.transform.FindChild("SongName").GetComponent<UILabel>();
		songNameLabel.text = LimitTextLength(
			string.IsNullOrEmpty(Levels[CorrectLevelIndex(index)].LevelDisplayName) ?
			SongLibrary.Instance.GetSongName(Levels[index].SongID) :
			Levels[CorrectLevelIndex(index)].LevelDisplayName
			, 22, string.Empty).ToUpper();

		// Uses the same prerequisite rule as OpenBuyLevelScreen: one level back for group 3 and
		// two levels back otherwise.
		bool DidBeatLastLevel = Levels[CorrectLevelIndex(index)].groupID == 3 ? DidBeatLevel(CorrectLevelIndex(index) - 1) : DidBeatLevel(CorrectLevelIndex(index) - 2);
		var progBar = lvlObj.transform.FindChild("SongName/ProgressBar").GetComponent<UIProgressBar>();

		if (DidBeatLastLevel || (Levels[CorrectLevelIndex(index)].isBonusRoundLevel && DidUnlockedBonus())) {
			GameObject lockSymbol = lvlObj.transform.FindChild("Lock").gameObject;
			lockSymbol.SetActive(false);

			int score1 = Score(index);
			int score2 = Score(index + 1);
			int score3 = Score(index + 2);
			int currentScore = score1 + score2 + score3;
			
			int totalScore = Levels[index].TotalEventCount + Levels[index + 1].TotalEventCount + Levels[index + 2].TotalEventCount; ;
			progBar.value = (float)currentScore / (float)totalScore;

			// The highlight marks an entry that is unlocked but has a zero score in all three
			// levels. CheckUnlocks uses this highlight to pick which entries to offer a video for.
			lvlObj.transform.FindChild("Highlight").gameObject.SetActive(Score(CorrectLevelIndex(index)) <= 0 && Score(CorrectLevelIndex(index) + 1) <= 0 && Score(CorrectLevelIndex(index) + 2) <= 0);

		}
		else {
			// A still-locked entry shows the lock, has an empty bar and has no highlight.
			GameObject lockSymbol = lvlObj.transform.FindChild("Lock").gameObject;
			lockSymbol.SetActive(true);
			progBar.value = 0f;
			lvlObj.transform.FindChild("Highlight").gameObject.SetActive(false);
		}
	}

	public void CheckUnlocks() {
		// try and temp unlock a level that they want to play by viewing a short video
		if (CanShowVideoAd) {
			// Returns early unless a rewarded video is available at the "After3Plays" location.
			if (!Chartboost.hasRewardedVideo(CBLocation.locationFromName("After3Plays"))) return;
			foreach (Transform levelEntry in levelContainer) {
				if (levelEntry.gameObject.name.Contains("HEADER")) {
					continue;
				}
				else {
					// Only highlighted entries are considered, so CheckUnlocks depends on a
					// finished refresh having set those highlights.
					if(levelEntry.FindChild("Highlight").gameObject.activeInHierarchy) {
						int i = int.Parse(levelEntry.gameObject.name.Remove(levelEntry.gameObject.name.IndexOf('.')));
						// Each level is offered a video once. The "UnlockVideo{i}" flag is set
						// before the dialog, so it is not offered again even if the user declines.
						if (Levels[i].Cost > Coins && PlayerPrefs.GetInt("UnlockVideo" + i, 0) == 0) {
							PlayerPrefs.SetInt("UnlockVideo" + i, 1);
							// For example, a cost of 100 with 40 coins gives 60. Because Cost >
							// Coins here, the result is always positive.
							int coinsNeeded = Mathf.Abs(Coins - Levels[i].Cost);
							string rapGodPart = Levels[i].groupID == 3 ? string.Format(" - {0}", Levels[i].LevelDisplayName) : string.Empty;
							// Players with the full game or with ads disabled get an extra note
							// about the options toggle, and the explanation is marked as seen.
							if (FULLGAMEUNLOCKED || ADS_DISABLED) {
								ShowConfirmationDialog("You need " + coinsNeeded + " more coins to unlock " + SongLibrary.Instance.GetSongName(Levels[i].SongID) + rapGodPart + ". Watch a short video now to earn 10 coins!\n\n(You can disable these video ads in options.)", "ShowChartboostVideoAdWithPopup", gameObject, 1, UIButtonMessage.ArgumentType.Integer, true);
								HasSeenAfterPurchaseVideoExplanation = true;
							}
							else {
								ShowConfirmationDialog("You need " + coinsNeeded + " more coins to unlock " + SongLibrary.Instance.GetSongName(Levels[i].SongID) + rapGodPart + ". Watch a short video now to earn 10 coins!", "ShowChartboostVideoAdWithPopup", gameObject, 1, UIButtonMessage.ArgumentType.Integer, true);
							}
						}
					}
				}
			}
		}
	}

	public void RefreshLevelDisplays(bool refreshedByClicking = false) {
		// Returns at once; the actual work happens in the coroutine after a delay.
		StartCoroutine(DoRefreshLevelDisplays(refreshedByClicking));
	}

	/// <summary>
	/// The most basic fail safe way of displaying a level.
	/// </summary>
	private IEnumerator DoRefreshLevelDisplays(bool refreshedByClicking = false) {

		// While a refresh is running, any further call skips the whole body, and nothing reruns it
		// afterwards.
		if (!refreshingLevelDisplays) {
			refreshingLevelDisplays = true;
			yield return new WaitForSeconds(0.25f);
			// This is the same unlock cascade as in PopulateLevelDisplay, so flags earned since
			// population are applied before entries are styled.
			bool round1Completed = IsRoundCompleted(0);
			bool round2Completed = IsRoundCompleted(1);
			bool round3Completed = IsRoundCompleted(2);

			if (round1Completed) {
				Debug.Log("Round 1 complete, UNLOCKING ROUND 2");
				PlayerPrefs.SetString("Round 2 Owned", "true");
			}
			if (round1Completed && round2Completed) {
				Debug.Log("Round 1 AND 2 complete, UNLOCKING ROUND 3");
				PlayerPrefs.SetString("Round 3 Owned", "true");
			}
			if (round1Completed && round2Completed && round3Completed) {
				Debug.Log("Round 1, 2 AND 3 complete, UNLOCKING ROUND 4");
				PlayerPrefs.SetString("Round 4 Owned", "true");
			}

			// index counts up by 3 for each entry and is separate from the levelIndex parsed from
			// the entry name. It is compared with Levels.Count to stop the pass.
			int index = 0;
			var levelContainerScrollView = levelContainer.transform.parent.transform.GetComponent<UIScrollView>();
			int groupSector = 0;
			foreach (Transform levelEntry in levelContainer) {
				if (levelEntry.gameObject.name.Contains("HEADER")) {
					// The group number comes from the header name prefix; for example, "99. GROUP
					// HEADER" gives 99.
					groupSector = Convert.ToInt32(levelEntry.gameObject.name.Remove(levelEntry.gameObject.name.IndexOf('.')));
					// enable and disable the group header stuff
					levelEntry.transform.FindChild("RoundName").gameObject.SetActive(true);
					levelEntry.transform.FindChild("SongName").gameObject.SetActive(false);
					UIButtonMessage btnMsg = levelEntry.GetComponent<UIButtonMessage>();

					// Group 99 is never shown as complete. Other groups read a one-based "Showed
					// Completion Display for Round" flag.
					var isComplete = (groupSector == 99) ? false : bool.Parse(PlayerPrefs.GetString("Showed Completion Display for Round " + (groupSector + 1), "false"));
					btnMsg.enabled = true;
					btnMsg.target = gameObject;
					if (isComplete) {
						Debug.Log("THIS IS A COMPLETE ROUND: " + groupSector);
						btnMsg.functionName = "ShowTotalVictory";
						btnMsg.argumentToSend = UIButtonMessage.ArgumentType.Integer;
						btnMsg.intParam = groupSector;
					}
					else {
						// For group 3 without HasRapGodIAP, the header calls PrePurchase with
						// "SWIV"; in every other case it shows the group's popup text.
						var shouldPromoteSales = groupSector == 3 ? !HasRapGodIAP : false;
						btnMsg.functionName = "ShowSimpleDialog";
						btnMsg.argumentToSend = UIButtonMessage.ArgumentType.String;
						btnMsg.target = gameObject;
						if (groupSector != 3) {
							btnMsg.stringParam = GetRoundHeaderPopupText(groupSector);
						}
						else {
							btnMsg.functionName = "PrePurchase";
							if (shouldPromoteSales && groupSector == 3) {
								btnMsg.stringParam = "SWIV";
							}
							else {
								btnMsg.functionName = "ShowSimpleDialog";
								btnMsg.stringParam = GetRoundHeaderPopupText(groupSector);
							}
						}
					}

					// Headers hide the children used only by level entries and show the flag only
					// for a complete round.
					levelEntry.transform.FindChild("Lock").gameObject.SetActive(false);
					levelEntry.transform.FindChild("Flag").gameObject.SetActive(isComplete);
					levelEntry.transform.FindChild("SongName/ProgressBar").gameObject.SetActive(false);
					levelEntry.FindChild("Extreme").gameObject
						.SetActive(false);
					levelEntry.FindChild("SelectionBox").gameObject
						.SetActive(false);

					var roundNameLabel = levelEntry.transform.FindChild("RoundName").GetComponent<UILabel>();
					roundNameLabel.text = GetWarName(groupSector).ToUpper();
				}
				else {
					if (index == 0 || index % 3 == 0) {
						if (index < Levels.Count) {
							int levelIndex = int.Parse(levelEntry.gameObject.name.Remove(levelEntry.gameObject.name.IndexOf('.')));
							int round = Levels[levelIndex].groupID;

							var roundOwned = (round == 0 && HasRound1IAP) || (round == 1 && HasRound2IAP) || FULLGAMEUNLOCKED || (bool.Parse(PlayerPrefs.GetString("Round " + (round + 1) + " Owned", "false")) == true);
							// Entries in an unowned round other than 0 or 99 are skipped, but
							// index still advances by 3 to keep its count in step.
							if (round != 0 && round != 99 && !roundOwned) {
								index += 3;
								continue;
							}
							// These purchase checks use CorrectLevelIndex of the running counter,
							// not the parsed levelIndex.
							bool round1AndIAPPurchased = HasRound1IAP && Levels[CorrectLevelIndex(index)].groupID == 0;
							bool round2AndIAPPurchased = HasRound2IAP && Levels[CorrectLevelIndex(index)].groupID == 1;
							bool round3AndIAPPurchased = HasRound3IAP && Levels[CorrectLevelIndex(index)].groupID == 2;

							Debug.Log("Round 1 and IAP?: " + round1AndIAPPurchased);
							Debug.Log("Round 3 and IAP?: " + round3AndIAPPurchased);


							if (LevelOwned(levelIndex) || round1AndIAPPurchased || round2AndIAPPurchased || round3AndIAPPurchased || (round == 99 && DidUnlockedBonus())) {
								LevelObjectDisplayAsOwned(levelEntry.gameObject, levelIndex);
							}
							else {
								LevelObjectDisplayAsLocked(levelEntry.gameObject, levelIndex);
							}

							if (levelContainerScrollView != null) {
								levelEntry.GetComponent<UIDragScrollView>().scrollView = levelContainerScrollView;
							}

							// The entry for the selected level gets the selection box and becomes
							// objectToCenterOn. If no entry matches, objectToCenterOn keeps its
							// previous value.
							if (CorrectLevelIndex(SelectedLevel) == levelIndex) {
								levelEntry.FindChild("SelectionBox").gameObject
									.SetActive(true);
								objectToCenterOn = levelEntry.gameObject;
							}
							else {
								levelEntry.FindChild("SelectionBox").gameObject
									.SetActive(false);
							}

							levelEntry.FindChild("Extreme").gameObject.SetActive(Levels[levelIndex].isExtreme);

							// Clicking an entry sends its parsed level index to
							// ChangeLevelWithBias.
							UIButtonMessage btnMsg = levelEntry.GetComponent<UIButtonMessage>();
							btnMsg.functionName = "ChangeLevelWithBias";
							btnMsg.argumentToSend = UIButtonMessage.ArgumentType.Integer;
							btnMsg.intParam = levelIndex;
							btnMsg.target = gameObject;
						}
						else {
							Debug.Log("ERROR: INDEX FOR GAME.LEVELS GOT TOO HIGH SOMEHOW...?? INDEX = " + index + "  GAME.LEVELS COUNT = " + Levels.Count);
							break;
						}
					}
					index += 3;
				}
			}

			UpdateLevelDisplayCenterfold();

			UIGrid grid = levelContainer.GetComponent<UIGrid>();
			grid.enabled = true;
			grid.Reposition();

			// When the refresh came from a click, the scroll position is left as it is.
			if (!refreshedByClicking) {
				CenterList(objectToCenterOn);
			}

			// The guard is cleared only here. An exception earlier in the pass leaves it set, and
			// every later refresh then skips its body.
			refreshingLevelDisplays = false;
		}
		
	}

	/// <summary>
	/// Groups 1 to 3 append their unlock requirement only while neither the purchase nor the owned
	/// flag is present. Any group ID outside 0 to 3, including 99, gets the bonus text.
	/// </summary>
	public static string GetRoundHeaderPopupText(int groupID) {
		string content = string.Empty;
		if (groupID == 0) {
			content = GetWarName(0) + "\n\nCatch blazing fast lyrics and beats while battling enemy drones waging war on your life. Win Battles 1 and 2 in each song to access the next song. Take on the Battle 3 challenges to build elite Shady Warrior skills and claim Total Victory!";
		} else if (groupID == 1) {
			content = GetWarName(1) + "\n\nYou gotta spit faster and battle better to be a Shady Wars " + GetWarName(1) + ". Play against more lyrics and more intense enemies on crazy stage floors!";

			if (!HasRound2IAP && !bool.Parse(PlayerPrefs.GetString("Round 2 Owned", "false"))) {
				content += string.Format("\n\nWin all {0} battles to unlock {1}.",GetWarName(0),GetWarName(1));
			}
		} else if (groupID == 2) {
			content = GetWarName(2) + " - For Elite Warriors Only!\n\nPlay the full songs non-stop!  Every lyric of every rap!  Get 3 full length battles for every song including one impossible suicide battle.\nSaddle up and see how far you can ride before you take a blood bath!";

			if (!HasRound3IAP && !bool.Parse(PlayerPrefs.GetString("Round 3 Owned", "false"))) {
				content += string.Format("\n\nWin all {0} and {1} battles to unlock {2}.",GetWarName(0),GetWarName(1),GetWarName(2));
			}

		} else if (groupID == 3) {
			content = "Rap God - For Rap Immortality!\n\nPlay 9 ripping battles from the epic song Rap God!\nWhy be a king when you can be a God?";

			if (!HasRapGodIAP && !bool.Parse(PlayerPrefs.GetString("Round 4 Owned", "false"))) {
				content += string.Format("\n\nWin all {0}, {1}, and {2} battles to unlock {3}.",GetWarName(0),GetWarName(1),GetWarName(2),GetWarName(3));
			}
		}
		else {
			content = GetWarName(99) + " - Check Often For New Releases!\n\nDive into full length bonus battles that play every lyric and bad ass enemies just like the extreme battles in " + GetWarName(2) + "!";
		}

		return content;
	}

	/// <summary>
	/// Scrolls the level list so that the target is centered.
	/// </summary>
	private void CenterList(GameObject target) {
		// A null target leaves the list where it is.
		if (target != null) {
			UIGrid grid = levelContainer.GetComponent<UIGrid>();
			grid.enabled = true;
			grid.Reposition();
			UIScrollView sv = levelContainer.parent.gameObject.GetComponent<UIScrollView>();
			UIPanel panel = sv.gameObject.GetComponent<UIPanel>();

			// Calculate the offset in local space between the center of the panel and the object
			Vector3 offset = -panel.cachedTransform.InverseTransformPoint(target.transform.position);

			// On an axis the scroll view cannot move along, the panel keeps its current position.
			if (!sv.canMoveHorizontally) offset.x = panel.cachedTransform.localPosition.x;
			if (!sv.canMoveVertically) offset.y = panel.cachedTransform.localPosition.y;

			// Springs the panel to the offset with strength 50. When it finishes,
			// RestrictWithinBounds pulls the panel back so that centering an edge entry does not
			// leave empty space showing.
			SpringPanel.Begin(panel.cachedGameObject, offset, 50).onFinished += delegate {
				sv.RestrictWithinBounds(true);
			};
		}
	}
}
