using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class Game : MonoBehaviour
{
	#region Dialogs

	/// <summary>
	/// An OK dialog with an optional cancel button that closes it. Like every dialog it goes
	/// through the queue, so it waits while another dialog is showing.
	/// </summary>
	public void ShowConfirmationDialog(string text, string functionName, GameObject target, object parameter = null, UIButtonMessage.ArgumentType argType = UIButtonMessage.ArgumentType.None, bool showCancelButton = true)
	{
		new CustomConfirmationDialog(text, string.Empty, functionName, target, parameter, argType, showCancelButton).Show();
	}

	/// <summary>
	/// Same order and defaults as the CustomConfirmationDialog constructor; the sub text holds a
	/// price or "OWNED".
	/// </summary>
	public void ShowConfirmationDialog(string text, string subText, string functionName, GameObject target, object parameter = null, UIButtonMessage.ArgumentType argType = UIButtonMessage.ArgumentType.None, bool showCancelButton = true, string cancelFunction = "CloseConfirmationDialog", GameObject cancelTarget = null, int yPos = 0, bool showOverlay = true, bool showOkButton = true)
	{
		new CustomConfirmationDialog(text, subText, functionName, target, parameter, argType, showCancelButton, cancelFunction, cancelTarget, yPos, showOverlay, showOkButton).Show();
	}

	public void ShowConfirmationDialog(string text, string subText, string functionName, GameObject target, object parameter, UIButtonMessage.ArgumentType argType, bool showCancelButton, int yPos, bool showOverlay = true, bool showOkButton = true)
	{
		ShowConfirmationDialog(text, subText, functionName, target, parameter, argType, showCancelButton, "CloseConfirmationDialog", null, yPos, showOverlay, showOkButton);
	}

	// Kept as separate overloads without optional parameters: buttons send "ShowSimpleDialog" by
	// name with one string.
	public void ShowSimpleDialog(string text)
	{
		ShowSimpleDialog(text, 0, true, true);
	}

	public void ShowSimpleDialog(string text, int yPos)
	{
		ShowSimpleDialog(text, yPos, true, true);
	}

	/// <summary>
	/// A message whose only button closes it. With showOkButton false it has no button at all and
	/// stays until the next dialog is queued.
	/// </summary>
	public void ShowSimpleDialog(string text, int yPos, bool showOverlay, bool showOkButton)
	{
		ShowConfirmationDialog(text, string.Empty, "CloseConfirmationDialog", gameObject, null, UIButtonMessage.ArgumentType.None, false, yPos, showOverlay, showOkButton);
	}

	/// <summary>
	/// The front of dialogStack is the dialog on screen while ConfirmationDialog is active. Closing
	/// with nothing on screen leaves the queue alone, so Start and the guards in other parts can
	/// call it at any time.
	/// </summary>
	public void CloseConfirmationDialog()
	{
		if(ConfirmationDialog.activeSelf)
		{
			if(dialogStack.Count > 0)
			{
				dialogStack.RemoveAt(0);
			}
			// Unscaled, like the check in ManageDialogStack, so the gap also runs out while
			// timeScale is 0.
			lastDialogClosedTime = Time.realtimeSinceStartup;
			// A "no" to Begin's first-run explicit-lyrics offer still moves on (the "yes" clears
			// the flag before it closes the dialog).
			if(GoToLevelSelectPageAfterExplicitPopup)
			{
				GoToLevelSelectPageAfterExplicitPopup = false;
				sc.ChangeSceneByName("Level Select");
			}
		}
		ConfirmationDialog.SetActive(false);
		ConfirmationDialogOverlay.SetActive(false);
	}

	private void CloseConfirmationWithSound()
	{
		CloseConfirmationDialog();
		AudioManager.Instance.PlaySound(AudioManager.Sounds.Coin);
	}

	/// <summary>
	/// A dialog without buttons cannot be closed by the player, so queuing another one dismisses
	/// it, whether it is showing or still waiting. Update's ManageDialogStack opens the queued one,
	/// so a CloseConfirmationDialog in the same frame leaves it queued.
	/// </summary>
	public void ShowQueuedDialog(CustomConfirmationDialog dialog)
	{
		if(ConfirmationDialog.activeSelf && dialogStack.Count > 0 && !dialogStack[0].showOkButton && !dialogStack[0].showCancelButton)
		{
			CloseConfirmationDialog();
		}
		dialogStack.RemoveAll(queued => !queued.showOkButton && !queued.showCancelButton);
		dialogStack.Add(dialog);
	}

	/// <summary>
	/// Opens the next queued dialog once none is showing and TIME_BETWEEN_DIALOGS has passed since
	/// the last one closed, so a tap on one dialog's button cannot land on the next.
	/// </summary>
	private void ManageDialogStack()
	{
		if(ConfirmationDialog.activeSelf || dialogStack.Count == 0)
		{
			return;
		}
		if(Time.realtimeSinceStartup - lastDialogClosedTime < TIME_BETWEEN_DIALOGS)
		{
			return;
		}
		CustomConfirmationDialog dialog = dialogStack[0];

		ConfirmationDialogLabel.text = dialog.text;
		ConfirmationDialogSubLabel.text = dialog.subText;

		confirmation_OKButton.target = dialog.target;
		confirmation_OKButton.functionName = dialog.functionName;
		confirmation_OKButton.argumentToSend = dialog.argType;
		if(dialog.argType == UIButtonMessage.ArgumentType.Integer)
		{
			confirmation_OKButton.intParam = (int)dialog.parameter;
		}
		else if(dialog.argType == UIButtonMessage.ArgumentType.String)
		{
			confirmation_OKButton.stringParam = (string)dialog.parameter;
		}
		confirmation_OKButton.gameObject.SetActive(dialog.showOkButton);

		confirmation_CancelButton.target = dialog.cancelTarget != null ? dialog.cancelTarget : gameObject;
		confirmation_CancelButton.functionName = dialog.cancelFunction;
		confirmation_CancelButton.argumentToSend = UIButtonMessage.ArgumentType.None;
		confirmation_CancelButton.gameObject.SetActive(dialog.showCancelButton);

		ConfirmationDialogOverlay.SetActive(dialog.showOverlay);
		Vector3 position = ConfirmationDialog.transform.localPosition;
		ConfirmationDialog.transform.localPosition = new Vector3(position.x, dialog.yPos, position.z);
		ConfirmationDialog.SetActive(true);
	}

	public void ShowWaitingDialog(string text)
	{
		// Activated first: inactive children are not searched for the label.
		WaitingDialog.SetActive(true);
		WaitingDialog.GetComponentInChildren<UILabel>().text = text;
	}

	public void HideWaitingDialog()
	{
		WaitingDialog.SetActive(false);
	}

	/// <summary>
	/// The tutorial popups open while the caller has frozen the game (Paused, music paused,
	/// timeScale 0). Each one stores its seen flag at once, so it never comes back.
	/// </summary>
	public void ShowFingerDialog()
	{
		HasSeenFingerTip = true;
		fingerDialog.SetActive(true);
	}

	public void ShowShieldTutorialDialog()
	{
		HasSeenShieldTutorial = true;
		shieldTutorialDialog.SetActive(true);
	}

	/// <summary>
	/// The seen flag is kept per reward type, so each reward gets its popup once.
	/// </summary>
	public void ShowUnexpectedRewardTutorialDialog()
	{
		HasSeenCurrentRewardTutorial = true;
		switch(GamePlay.selectedReward)
		{
			case GamePlay.UnexpectedReward.LaserNeedle:
				UR_tutorialLabel.text = "Shady Screens";
				break;
			case GamePlay.UnexpectedReward.HyperBlast:
				UR_tutorialLabel.text = "Hyper Zapper";
				break;
			case GamePlay.UnexpectedReward.MonsterBullet:
				UR_tutorialLabel.text = "Berzerk Bullets";
				break;
		}
		unexpectedRewardTutorialDialog.SetActive(true);
	}

	/// <summary>
	/// The close button of the three tutorial popups (wired in the scene). It undoes the freeze the
	/// way DropCoinController.FirstCoin does: normal time first, since the unpause countdown waits
	/// in scaled time.
	/// </summary>
	public void CloseTutorialDialog()
	{
		fingerDialog.SetActive(false);
		shieldTutorialDialog.SetActive(false);
		unexpectedRewardTutorialDialog.SetActive(false);
		Time.timeScale = 1;
		GamePlay.Instance.UnPause();
	}

	public void CloseShareDialog()
	{
		shareDialogPopup.SetActive(false);
	}

	/// <summary>
	/// Asks before downloading the selected level's files; OK goes to ConfirmDownloadLevelFiles.
	/// </summary>
	private void ShowDownloadPrompt()
	{
		string songName = SongLibrary.Instance.GetSongName(Levels[CorrectLevelIndex(SelectedLevel)].SongID);
		ShowConfirmationDialog("Download " + songName + " now?", "ConfirmDownloadLevelFiles", gameObject, null, UIButtonMessage.ArgumentType.None, true);
	}

	#endregion

	#region Levels and rounds

	/// <summary>
	/// Levels come in triples (Battles 1-3 of one song): the index of Battle 1 of the song that
	/// holds levelIndex, e.g. 7 gives 6. Not clamped; -1 and -2 give 0.
	/// </summary>
	public static int CorrectLevelIndex(int levelIndex)
	{
		return levelIndex - levelIndex % 3;
	}

	/// <summary>
	/// The round of the selected level.
	/// </summary>
	public static string GetWarName()
	{
		return GetWarName(Levels[SelectedLevel].groupID);
	}

	/// <summary>
	/// Mixed case; callers upper-case it. The group 2 name is part of the "Purchased ..." save key,
	/// so it must never change.
	/// </summary>
	public static string GetWarName(int groupID)
	{
		switch(groupID)
		{
			case 0:
				return "Rap Baby";
			case 1:
				return "Rap Pro";
			case 2:
				return "Rap Star";
			case 3:
				return "Rap God";
			default:
				return "Bonus Battles";
		}
	}

	public static string GetMedalName(int levelIndex, bool withMedalWord)
	{
		return Levels[levelIndex].medalName + (withMedalWord ? " Medal" : string.Empty);
	}

	/// <summary>
	/// Ownership is stored under the levelID of the song's first battle (BuyLevel,
	/// ForceUnlockLevel). An index outside Levels, such as the Rap God sentinel, is not owned.
	/// </summary>
	public static bool LevelOwned(int levelIndex)
	{
		if(levelIndex < 0 || levelIndex >= Levels.Count)
		{
			return false;
		}
		return bool.Parse(PlayerPrefs.GetString("LevelOwned-" + Levels[CorrectLevelIndex(levelIndex)].levelID, "false"));
	}

	/// <summary>
	/// Every level of the group beaten. A group with no levels is not completed, so an empty level
	/// list never unlocks the next round.
	/// </summary>
	public static bool IsRoundCompleted(int groupID)
	{
		return AreRoundBattlesBeaten(groupID, true);
	}

	/// <summary>
	/// Battles 1 and 2 of every song in the group beaten, the rule that opens each next song; only
	/// the Battle 3 challenges may be left.
	/// </summary>
	public static bool IsRoundAlmostCompleted(int groupID)
	{
		return AreRoundBattlesBeaten(groupID, false);
	}

	static bool AreRoundBattlesBeaten(int groupID, bool withBattle3)
	{
		bool anyLevel = false;
		for(int i = 0; i < Levels.Count; i++)
		{
			if(Levels[i].groupID != groupID || (!withBattle3 && i - CorrectLevelIndex(i) == 2))
			{
				continue;
			}
			anyLevel = true;
			if(!DidBeatLevel(i))
			{
				return false;
			}
		}
		return anyLevel;
	}

	/// <summary>
	/// True when the next battle of the same song exists, which StartNextLevel then starts.
	/// </summary>
	public static bool CanDoNextLevel()
	{
		return SelectedLevel + 1 < Levels.Count && SelectedLevel < CorrectLevelIndex(SelectedLevel) + 2;
	}

	/// <summary>
	/// Selects the level, tells the listeners and redraws the centerfold and badges.
	/// </summary>
	public void ChangeLevel(int index)
	{
		SelectedLevel = index;
		if(SelectedLevelChanged != null)
		{
			SelectedLevelChanged(SelectedLevel);
		}
		UpdateLevelDisplayCenterfold();
	}

	/// <summary>
	/// A song entry of the list sends its first battle. If that song is already selected the
	/// selected battle is kept, otherwise its first battle is selected. The list keeps its scroll
	/// position.
	/// </summary>
	public void ChangeLevelWithBias(int index)
	{
		if(CorrectLevelIndex(index) == CorrectLevelIndex(SelectedLevel))
		{
			index = SelectedLevel;
		}
		ChangeLevel(index);
		RefreshLevelDisplays(true);
	}

	/// <summary>
	/// Selects the level and scrolls the list to it.
	/// </summary>
	public void ChangeLevelAndCenter(int index)
	{
		ChangeLevel(index);
		RefreshLevelDisplays(false);
	}

	public static string LimitTextLength(string text, int maxLength, string suffix)
	{
		if(text == null || text.Length <= maxLength)
		{
			return text;
		}
		return text.Substring(0, maxLength) + suffix;
	}

	#endregion

	#region Characters and content

	/// <summary>
	/// The first character is always owned. The Ken characters come with Ken Mode; the others with
	/// their own purchase ("CharacterOwned-" key), All Characters or the full game.
	/// </summary>
	public static bool CharacterOwned(int characterIndex)
	{
		if(characterIndex == 0)
		{
			return true;
		}
		if(CharacterLibrary.CharacterList[characterIndex].displayName.ToUpper().Contains("KEN"))
		{
			return HasInvincibility || bool.Parse(PlayerPrefs.GetString("CharacterOwned-" + characterIndex, "false"));
		}
		return ALL_CHARACTERS_UNLOCKED || FULLGAMEUNLOCKED || bool.Parse(PlayerPrefs.GetString("CharacterOwned-" + characterIndex, "false"));
	}

	/// <summary>
	/// Fetches every character bundle not on the device, then completes the purchase of the one
	/// asked for if it is not owned yet. Callers yield on it, so it ends only when done.
	/// </summary>
	IEnumerator DoDownloadAllCharacters(int index)
	{
		string extension = ".character_android";
		CloseConfirmationDialog();
		if(Application.internetReachability == NetworkReachability.NotReachable || !InternetVerifier.Instance.isNetVerified())
		{
			ShowSimpleDialog("You must have an internet connection to download content.");
			yield break;
		}

		List<string> missingFiles = new List<string>();
		foreach(Character character in CharacterLibrary.CharacterList)
		{
			string bundleName = character.displayName.Replace(" ", string.Empty).Replace("'", string.Empty).Replace("\"", string.Empty);
			if(!BundleManager.Instance.BundleOK(bundleName, extension))
			{
				missingFiles.Add(bundleName + extension);
			}
		}
		yield return StartCoroutine(DoDownloadBundles(missingFiles));

		string wantedBundle = CharacterLibrary.CharacterList[index].displayName.Replace(" ", string.Empty).Replace("'", string.Empty).Replace("\"", string.Empty);
		if(!BundleManager.Instance.BundleOK(wantedBundle, extension))
		{
			ShowSimpleDialog("Download failed on one or more required files. Please try downloading again.");
		}
		else if(!CharacterOwned(index))
		{
			BuyCharacter(index);
		}
	}

	/// <summary>
	/// Downloads the files from the bucket into persistentDataPath one at a time, with the download
	/// popup showing progress as in DoDownloadFloors.
	/// </summary>
	IEnumerator DoDownloadBundles(List<string> fileNames)
	{
		if(fileNames.Count == 0)
		{
			yield break;
		}
		UILabel status = downloadPopup.transform.FindChild("Status").GetComponent<UILabel>();
		UIProgressBar pBar = downloadPopup.transform.FindChild("Progress").GetComponent<UIProgressBar>();
		pBar.value = 0f;
		status.text = "Preparing to download...";
		downloadPopup.SetActive(true);

		float currentProgress = 0f;
		foreach(string fileName in fileNames)
		{
			StartCoroutine(DownloadManager.Instance.DownloadFile(MAIN_BUCKET_URL, fileName, (bool success) =>
			{
				status.text = success ? "Download Complete." : "Download Failed. Try again later.";
				currentProgress += 1;
			}));
			while(DownloadManager.isDownloading)
			{
				pBar.value = (currentProgress + DownloadManager.downloadProgress) / fileNames.Count;
				status.text = "Downloading Data...";
				yield return new WaitForEndOfFrame();
			}
		}
		downloadPopup.SetActive(false);
	}

	/// <summary>
	/// Where a file lives, without a URL scheme. Catalogs and downloads are in persistentDataPath. A
	/// bundle that may ship inside the package (isBundle and canBePackaged) is read from the
	/// package's assets until a downloaded copy exists.
	/// </summary>
	public static string GetDataPath(string fileName, bool isBundle, bool canBePackaged)
	{
		string downloadedPath = Application.persistentDataPath + "/" + fileName;
		if(isBundle && canBePackaged && !File.Exists(downloadedPath))
		{
			return Application.dataPath + "!/assets/" + fileName;
		}
		return downloadedPath;
	}

	#endregion

	#region Others

	/// <summary>
	/// Counts consecutive days with a visit to Level Select, stored as a day number (days since
	/// the calendar's first day), so the same date a year later is another day. The first visit
	/// of a day arms the daily-win reward that ShowLevelEndPanel pays on the next win; a missed
	/// day starts the count again.
	/// </summary>
	public void ConsecutiveLoginCheck(bool resumed)
	{
		int today = (DateTime.Today - DateTime.MinValue).Days;
		if(LastDayLoggedIn == today)
		{
			return;
		}
		Debug.Log("New login day (resumed: " + resumed + ")");
		if(LastDayLoggedIn == today - 1)
		{
			ConsecutiveDaysLoggedIn++;
		}
		else
		{
			ConsecutiveDaysLoggedIn = 0;
		}
		LastDayLoggedIn = today;
		shouldRecieveDailyWinReward = true;
	}

	public void DisableVoiceOverOption()
	{
		StoreController.Instance.DisableVoiceOverOption(voiceOverOption);
	}

	/// <summary>
	/// Runs on every Coins assignment, also with no Game in the scene. canPlayCoinSound mutes it
	/// (GamePlay does while paying out a battle's coins).
	/// </summary>
	static void PlayCoinSound()
	{
		if(canPlayCoinSound && Instance != null && Instance.coinSound != null)
		{
			NGUITools.PlaySound(Instance.coinSound);
		}
	}

	/// <summary>
	/// The battle's tutorial rule lives in GamePlay: Battles 1 and 2 of a song until their score
	/// passes 50.
	/// </summary>
	private bool ShouldShowTutorial()
	{
		return gp.ShouldShowTutorial();
	}

	/// <summary>
	/// At the start of a battle there is no score yet, so GamePlay's player picks the movement video
	/// for Battle 1, and the shooting video for Battle 2 when the last run killed nothing.
	/// </summary>
	private void ShowTutorialVideo()
	{
		StartCoroutine(gp.ShowGameplayTutorialVideo(0));
	}

	/// <summary>
	/// True while GamePlay can still show a tutorial video, i.e. while the Battle 1 or Battle 2
	/// score is not above 50.
	/// </summary>
	public bool StillShowingTutorialVideos()
	{
		return PlayerPrefs.GetInt("Score for Levels of 0", 0) <= 50 || PlayerPrefs.GetInt("Score for Levels of 1", 0) <= 50;
	}

	public void ToggleShake()
	{
		SHAKE = !SHAKE;
		UpdateGenericOptionScreenDisplays();
	}

	private void EnableVoiceOver()
	{
		HasVoiceOver = true;
		CloseConfirmationDialog();
		UpdateGenericOptionScreenDisplays();
	}

	private void DisableVoiceOver()
	{
		HasVoiceOver = false;
		CloseConfirmationDialog();
		UpdateGenericOptionScreenDisplays();
	}

	#endregion
}
