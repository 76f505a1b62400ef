/*
 * Runs the upgrade shop, the character picker, the rate prompt and the loading of remote switches
 * and the level catalog for the Game component. RefreshPowerupDisplays rebuilds the upgrade screen
 * from upgradeScreenSelectionIndex and the ownership flags. It rewires one shared UIButtonMessage
 * so the same button either unlocks the shown item or continues to Level Select. Character changes
 * run in a coroutine guarded by changingCharacter. That coroutine switches the character, offers a
 * purchase or offers coins. Downloads use WWW with a three-second realtime timeout, and
 * LoadLevelsLibrary parses the stored or bundled catalog into _levels before the level display is
 * built.
 */
using UnityEngine;
using System;
using System.IO;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;

using NativeToolboxLib;
using JsonFx.Json;
using DG.Tweening;
using Prime31;

//CS0162
#pragma warning disable 0162

public partial class Game : MonoBehaviour {
	/// <summary>
	/// Redraws the whole upgrade screen and the in-menu powerup icons. Index 0 shows the fast
	/// bullet, 1 shows the shield, and any other value shows the extra-life page, where only 2 or 3
	/// highlight a slot. ChangeUpgradePreview clamps the index to 0..3 before calling this.
	/// </summary>
	private void RefreshPowerupDisplays() {
		if(upgradeScreenSelectionIndex == 0) { //Bullet
			fastBulletSelectionBox.SetActive(true);
			shieldSelectionBox.SetActive(false);
			extraLife1SelectionBox.SetActive(false);
			extraLife2SelectionBox.SetActive(false);
			// The cost text is display only. Both powerups show 50 here, and extra lives show 10.
			powerUpCost.text = "50";

			Sprite bullet = fastBulletPreviewTexture;
			upgradeSelectionPreview.sprite2D = bullet;
			// The preview is resized to the sprite's own pixel rect, so a 128x96 sprite yields a
			// 128x96 widget.
			upgradeSelectionPreview.SetDimensions((int)bullet.rect.width, (int)bullet.rect.height);

			upgradeSelection_TitleLabel.text = "Blazing Bullet";
			upgradeSelection_TagLabel.text = "Go Berserk";
			upgradeSelection_DescriptionLabel.text = "Fire double barrel shots at twice the speed! Get an extra edge against fast drones and drone clusters. Works for every character!";

			// When the item is owned, the unlock button is rewired to change scene to Level Select
			// and its cost child is hidden. Otherwise it calls the matching unlock method and
			// shows the cost. Each branch sets every button field it relies on, because the same
			// button object is reused across all pages.
			if(HasFastBullet) {
				upgradeSelection_OWNEDLabel.text = "OWNED";
				upgradeSelectionPreviewLock.SetActive(false);

				UIButtonMessage button = upgradeScreenUnlockButton.GetComponent<UIButtonMessage>();
				button.functionName = "ChangeSceneByName";
				button.target = gameObject;
				// The String argument type is needed so that stringParam is the value sent to
				// ChangeSceneByName. The unlock branches switch it back to None.
				button.argumentToSend = UIButtonMessage.ArgumentType.String;
				button.stringParam = "Level Select";

				UILabel label = upgradeScreenUnlockButton.GetComponent<UILabel>();
				label.text = "CONTINUE";

				upgradeScreenUnlockButton.transform.FindChild("Cost").gameObject.SetActive(false);
			}
			else {
				upgradeSelection_OWNEDLabel.text = string.Empty;
				upgradeSelectionPreviewLock.SetActive(true);

				UIButtonMessage button = upgradeScreenUnlockButton.GetComponent<UIButtonMessage>();
				button.functionName = "UnlockFastBullet";
				button.target = gameObject;
				button.argumentToSend = UIButtonMessage.ArgumentType.None;

				UILabel label = upgradeScreenUnlockButton.GetComponent<UILabel>();
				label.text = "UNLOCK";
				upgradeScreenUnlockButton.transform.FindChild("Cost").gameObject.SetActive(true);
			}
		}
		else if(upgradeScreenSelectionIndex == 1) { //Shield
			fastBulletSelectionBox.SetActive(false);
			shieldSelectionBox.SetActive(true);
			extraLife1SelectionBox.SetActive(false);
			extraLife2SelectionBox.SetActive(false);
			powerUpCost.text = "50";

			upgradeSelectionPreview.sprite2D = shieldPreviewTexture;
			upgradeSelectionPreview.SetDimensions((int)shieldPreviewTexture.rect.width, (int)shieldPreviewTexture.rect.height);

			upgradeSelection_TitleLabel.text = "Shady Shield";
			upgradeSelection_TagLabel.text = "I Am Phenomenal";
			upgradeSelection_DescriptionLabel.text = "Protects you from enemy fire and bombs! Makes it easier to catch lyrics. Works for every character. Shake device to turn ON/OFF or set to tap in options.";

			if(HasShield) {
				upgradeSelection_OWNEDLabel.text = "OWNED";
				upgradeSelectionPreviewLock.SetActive(false);

				UIButtonMessage button = upgradeScreenUnlockButton.GetComponent<UIButtonMessage>();
				button.functionName = "ChangeSceneByName";
				button.target = gameObject;
				button.argumentToSend = UIButtonMessage.ArgumentType.String;
				button.stringParam = "Level Select";

				UILabel label = upgradeScreenUnlockButton.GetComponent<UILabel>();
				label.text = "CONTINUE";

				upgradeScreenUnlockButton.transform.FindChild("Cost").gameObject.SetActive(false);
			}
			else {
				upgradeSelection_OWNEDLabel.text = string.Empty;
				upgradeSelectionPreviewLock.SetActive(true);

				UIButtonMessage button = upgradeScreenUnlockButton.GetComponent<UIButtonMessage>();
				button.functionName = "UnlockShield";
				button.target = gameObject;
				button.argumentToSend = UIButtonMessage.ArgumentType.None;

				UILabel label = upgradeScreenUnlockButton.GetComponent<UILabel>();
				label.text = "UNLOCK";
				upgradeScreenUnlockButton.transform.FindChild("Cost").gameObject.SetActive(true);
			}
		}
		else {
			fastBulletSelectionBox.SetActive(false);
			shieldSelectionBox.SetActive(false);
			// Only one of the two extra-life boxes is highlighted. At index 2 the first box is
			// shown and the second is hidden; at index 3 it is the reverse.
			extraLife1SelectionBox.SetActive(upgradeScreenSelectionIndex == 2);
			extraLife2SelectionBox.SetActive(upgradeScreenSelectionIndex == 3);
			powerUpCost.text = "10";

			upgradeSelectionPreview.sprite2D = extraLifePreviewTexture;
			upgradeSelectionPreview.SetDimensions((int)extraLifePreviewTexture.rect.width, (int)extraLifePreviewTexture.rect.height);

			// The song name comes from the selected level's SongID, so the description names the
			// level currently chosen on the level screen.
			string songName = SongLibrary.Instance.GetSongName(Levels[SelectedLevel].SongID);

			upgradeSelection_TitleLabel.text = "Extra Life";
			upgradeSelection_TagLabel.text = "I'm Back";
			upgradeSelection_DescriptionLabel.text = string.Format("Get an extra life for {0} in {1}. Get up to 2 Extra Lives for each song. They work for all characters!"
								, songName, GetWarName());

			// Ownership is checked against the slot being viewed. Owning only the first extra life
			// still shows UNLOCK when index 3 is selected.
			if((HasExtraLife1 && upgradeScreenSelectionIndex == 2)
				|| (HasExtraLife2 && upgradeScreenSelectionIndex == 3)) {

				upgradeSelection_OWNEDLabel.text = "OWNED";
				upgradeSelectionPreviewLock.SetActive(false);

				UIButtonMessage button = upgradeScreenUnlockButton.GetComponent<UIButtonMessage>();
				button.functionName = "ChangeSceneByName";
				button.target = gameObject;
				button.argumentToSend = UIButtonMessage.ArgumentType.String;
				button.stringParam = "Level Select";

				UILabel label = upgradeScreenUnlockButton.GetComponent<UILabel>();
				label.text = "CONTINUE";

				upgradeScreenUnlockButton.transform.FindChild("Cost").gameObject.SetActive(false);
			}
			else {
				upgradeSelection_OWNEDLabel.text = string.Empty;
				upgradeSelectionPreviewLock.SetActive(true);

				UIButtonMessage button = upgradeScreenUnlockButton.GetComponent<UIButtonMessage>();
				// An extra life can be bought only for a level that is owned, or once the bonus is
				// unlocked. Otherwise the button opens the dialog telling the player to unlock the
				// song first.
				if(LevelOwned(SelectedLevel) || DidUnlockedBonus()) {
					button.functionName = "BuyExtraLife";
					button.argumentToSend = UIButtonMessage.ArgumentType.None;
				}
				else {
					button.functionName = "ShowSongUnlock";
					button.argumentToSend = UIButtonMessage.ArgumentType.None;
				}

				button.target = gameObject;

				UILabel label = upgradeScreenUnlockButton.GetComponent<UILabel>();
				label.text = "UNLOCK";
				upgradeScreenUnlockButton.transform.FindChild("Cost").gameObject.SetActive(true);
			}
		}

		// The loader reports through a callback with an object that is either a string error or
		// CharacterAnimationData. The type is tested at runtime, and the first frame of the
		// fast-bullet animation is used for both menu icons.
		CharacterLoader.GetLoadedCharacter((result) => {
			if(result.GetType() == typeof(string)) {
				Debug.LogError("Error Getting Loaded Character for Fast Bullet Display on Menu: " + (string)result);
			}

			if(result.GetType() == typeof(CharacterAnimationData)) {
				CharacterAnimationData data = (CharacterAnimationData)result;

				fastBulletDisplay_Menu.sprite2D = data.fastBullet.frames[0];
				fastBulletDisplay_Menu.transform.FindChild("Powerup 2").GetComponent<UI2DSprite>().sprite2D = data.fastBullet.frames[0];
			}
		});

		// Locked powerups stay visible but are drawn at 30% opacity, with their lock overlay
		// switched on.
		if(HasFastBullet) {
			fastBulletLock.SetActive(false);
			fastBulletDisplay_Menu.alpha = 1;
		}
		else {
			fastBulletLock.SetActive(true);
			fastBulletDisplay_Menu.alpha = 0.3f;
		}

		if(HasShield) {
			shieldLock.SetActive(false);
			shieldDisplay_Menu.alpha = 1;
		}
		else {
			shieldLock.SetActive(true);
			shieldDisplay_Menu.alpha = 0.3f;
		}

		// Every extra-life icon shows the selected character's headshot. The one exception is when
		// both HasInvincibility and IsInvincible are true, in which case the headshot of list
		// entry 7 is used.
		foreach(UI2DSprite display in extraLifeMenuDisplays)
			display.sprite2D = (HasInvincibility && IsInvincible ? CharacterLibrary.CharacterList[7].headshot 
																 : CharacterLibrary.CharacterList[SelectedCharacter].headshot);

		// The first extra-life icon is always drawn white. Icons 1 and 2 go gray while the
		// matching extra life is not owned.
		extraLifeMenuDisplays[0].color = Color.white;

		if(HasExtraLife1) { //Upgrade 1
			extraLife1Lock.SetActive(false);
			extraLifeMenuDisplays[1].color = Color.white;
		}
		else {
			extraLife1Lock.SetActive(true);
			extraLifeMenuDisplays[1].color = Color.gray;
		}

		if(HasExtraLife2) { //Upgrade 2
			extraLife2Lock.SetActive(false);
			extraLifeMenuDisplays[2].color = Color.white;
		}
		else {
			extraLife2Lock.SetActive(true);
			extraLifeMenuDisplays[2].color = Color.gray;
		}
	}

	/// <summary>
	/// Decides whether to open the rate dialog. Any earlier Rate or Don't Rate choice stops it for
	/// good, because HasRated is checked first.
	/// </summary>
	public void ShowRateDialog() {
		if(HasRated)
			return;

		// Each beaten level counts as one medal. The level list is walked in full each time.
		int medalCount = 0;
		for(int i = 0; i < Levels.Count; i++) {
			if(DidBeatLevel(i))
				medalCount++;
		}

		// No prompt appears until at least 7 levels have been beaten.
		bool hasEarnedEnoughMedals = medalCount >= 7;
		if(!hasEarnedEnoughMedals)
			return;

		// More than 2 new medals are needed, so at least 3. For example, after asking at 7 medals,
		// 9 is not enough (9-7=2) but 10 is.
		bool hasEnoughNewMedals = medalCount - LastAskToRateMedal > 2;
		// A value of -1 means the dialog has never been shown. The first eligible call therefore
		// shows it without the day or new-medal checks.
		if(LastDayAskToRate != -1) {
			// The day test compares only the day of the year, and equal means it was already shown
			// today.
			bool hasSeenDialogToday = DateTime.Now.DayOfYear - LastDayAskToRate == 0;
			if(hasSeenDialogToday || !hasEnoughNewMedals) 
				return;
		}
		
		rateDialog.SetActive(true);

		// The day and medal count are stored when the dialog opens, not when it closes. This
		// resets the spacing rules whatever button the player picks.
		LastDayAskToRate = DateTime.Now.DayOfYear;
		LastAskToRateMedal = medalCount;
	}
	public void CloseRateDialog() {
		AudioManager.Instance.PlaySound(AudioManager.Sounds.ButtonClick);
		rateDialog.SetActive(false);
	}
	/// <summary>
	/// Unlike DontRate and RateGame, this leaves HasRated unset, so ShowRateDialog can open again
	/// after the day and medal conditions are met.
	/// </summary>
	public void RateLater() {
		AudioManager.Instance.PlaySound(AudioManager.Sounds.ButtonClick);

		var dict = new Dictionary<string, string>();
			dict.Add("Result", "Will Rate Later");
		FlurryAnalytics.logEvent("Rate Game Dialog", dict);

		CloseRateDialog();
	}
	public void DontRate() {
		HasRated = true;
		AudioManager.Instance.PlaySound(AudioManager.Sounds.ButtonClick);

		var dict = new Dictionary<string, string>();
			dict.Add("Result", "Did not Rate");
		FlurryAnalytics.logEvent("Rate Game Dialog", dict);

		CloseRateDialog();
	}
	/// <summary>
	/// HasRated is set right after the store review page is requested, so the prompt is never
	/// offered again whatever happens on that page.
	/// </summary>
	public void RateGame() {
		EtceteraAndroid.openReviewPageInPlayStore(false);
		HasRated = true;

			var dict = new Dictionary<string, string>();
				dict.Add("Result", "Rated the Game");
			FlurryAnalytics.logEvent("Rate Game Dialog", dict);

		CloseRateDialog();
	}

	/// <summary>
	/// This is the target of the extra-life button when the selected level's song is not owned. It
	/// reuses the shared confirmation dialog and closes it via CloseConfirmationDialog.
	/// </summary>
	public void ShowSongUnlock() {
		string songTitle = SongLibrary.Instance.GetSongName(Levels[SelectedLevel].SongID);
		string warName = GetWarName();
		ShowConfirmationDialog(string.Format("You must unlock {0} in {1} before you can get its extra lives.", songTitle, warName), 
								"CloseConfirmationDialog", gameObject);
	}

	public void ChangeUpgradePreview(int index) {
		// The stored index is clamped to 0..3, so 5 becomes 3. The voice line below still tests
		// the raw index, so 3 and out-of-range values play nothing.
		upgradeScreenSelectionIndex = Mathf.Clamp(index, 0, 3);

		if(index == 0)
			ShadyHypeController.Instance.PlaySound("SHBlazingBullet");
		else if(index == 1)
			ShadyHypeController.Instance.PlaySound("SHShield");
		else if(index == 2)
			ShadyHypeController.Instance.PlaySound("SHExtraLives");

		RefreshPowerupDisplays();
	}
	/// <summary>
	/// The coroutine wrapper is needed because changing to a non-default character waits on an
	/// integrity check.
	/// </summary>
	public void ChangeCharacter(int index) {
		StartCoroutine(DoChangeCharacter(index));
	}
	IEnumerator DoChangeCharacter(int index) {
		// The changingCharacter flag drops any call made while another change is in progress. It
		// must be cleared on every exit path, including the early break after a failed check.
		if(!changingCharacter) {
			changingCharacter = true;
			// Index 0 is treated as always owned and skips the integrity check. Other owned
			// characters proceed only if IntegrityCheck_Characters sets
			// canProceedChangingCharacters to true.
			if(CharacterOwned(index) || index == 0) { //You own it, OR it's the first character! ;D
				if(index != 0) {
					canProceedChangingCharacters = false;
					yield return StartCoroutine(IntegrityCheck_Characters(index));
				}
				else {
					canProceedChangingCharacters = true;
				}

				if(!canProceedChangingCharacters) {
					changingCharacter = false;
					yield break;
				}

				// Display names are compared rather than indices, so the analytics event is logged
				// only when the visible name actually changes.
				string previousCharacterName = CharacterLibrary.CharacterList[SelectedCharacter].displayName;
				string newCharacterName = CharacterLibrary.CharacterList[index].displayName;

				SelectedCharacter = index;

				if(previousCharacterName != newCharacterName) {
					var characterChangeParams = new Dictionary<string, string>();
					characterChangeParams.Add("Was using", previousCharacterName);
					characterChangeParams.Add("Switched to", newCharacterName);
					FlurryAnalytics.logEvent("User Switched Characters Android", characterChangeParams);
				}

				CharacterLibrary.RefreshSelectionObjects();			

				CharacterLoader.GetLoadedCharacter((result) => {
					if(result.GetType() == typeof(string)) {
						Debug.LogError("GetLoadedCharacter Error: " + (string)result);
					}

					if(result.GetType() == typeof(CharacterAnimationData)) {
						CharacterAnimationData data = (CharacterAnimationData)result;
						// The character already loaded is compared with the newly selected one,
						// and a load starts only on a mismatch. This avoids reloading when the
						// same character is picked again.
						if(data.CharacterName != CharacterLibrary.CharacterList[SelectedCharacter].displayName) {
							CharacterLoader loader = FindObjectOfType<CharacterLoader>();
							Debug.Log("Loading Character - " + CharacterLibrary.CharacterList[index].displayName);
							StartCoroutine(loader.LoadCharacter(CharacterLibrary.CharacterList[index].displayName, null));
						}
					}
				});

				// The internal handler runs first. External subscribers to
				// SelectedCharacterChanged are then told, if there are any.
				CharacterSelectionChanged(index);
				if(SelectedCharacterChanged != null)
					SelectedCharacterChanged(index);
			}
			else if(Coins >= CharacterLibrary.CharacterList[index].cost) { //you have enough coins to buy it
				string message = "Unlock " + CharacterLibrary.CharacterList[index].displayName + " for " + CharacterLibrary.CharacterList[index].cost + " coins?" + GetBalanceText();
		
				ShowConfirmationDialog(message, "BuyCharacter", gameObject, index, UIButtonMessage.ArgumentType.Integer, true);
			}
			else {
				string message = "You don't have enough coins to unlock " + CharacterLibrary.CharacterList[index].displayName + ".\nCost: " + CharacterLibrary.CharacterList[index].cost + " coins" + GetBalanceText() + "\n\nGet coins now?";
				ShowConfirmationDialog(message, "BuyCoins", gameObject, index, UIButtonMessage.ArgumentType.Integer, true);
			}
			changingCharacter = false;
		}
	}
	public void Begin() {
		AudioManager.Instance.PlaySound(AudioManager.Sounds.ButtonClick);

		// A missing FirstTime key reads as 0. The key is set to 1 before the dialog opens, so the
		// explicit-lyrics question is asked only once even if the player declines.
		int firstTime = PlayerPrefs.GetInt("FirstTime",0);
		if(firstTime == 0) {
			PlayerPrefs.SetInt("FirstTime", 1);
			string message = "In Options you can switch between CLEAN and EXPLICIT LYRICS.  Would you like to switch to EXPLICIT LYRICS now?";
			GoToLevelSelectPageAfterExplicitPopup = true;	

			ShowConfirmationDialog(message, "SetExplicitAndContinue", gameObject, null, UIButtonMessage.ArgumentType.None, true);
		}
		else {
			sc.ChangeSceneByName("Level Select");
		}
	}
	/// <summary>
	/// This runs when the player accepts the first-run explicit-lyrics prompt. It enables explicit
	/// lyrics, goes to Level Select and records the scene active at the time.
	/// </summary>
	void SetExplicitAndContinue() {
		Debug.Log("FirstTime");
		GoToLevelSelectPageAfterExplicitPopup = false;
		EnableExplicitLyrics();
		sc.ChangeSceneByName("Level Select");

		var dict = new Dictionary<string, string>();
			dict.Add("Screen When Enabled", SceneController.CurrentSceneName);
		FlurryAnalytics.logEvent("Explicit Lyrics Enabled On First Start (Android)", dict);
	}
	public void GoToLevelSelectFromCharacterScreen() {
		sc.ChangeSceneByName("Level Select");
		ShadyHypeController.Instance.PlaySound("Character");
	}
	public void UpdateCharacterSelectButton() {
		// Counts every character not owned. The Unlock All button appears only when at least two
		// remain and neither global unlock flag is set.
		int numberUpgradesRemaining = 0;
		for(int i = 0; i < CharacterLibrary.CharacterList.Count; i++) {
			if(!CharacterOwned(i))
				numberUpgradesRemaining++;
		}
		characterUnlockAll.SetActive(numberUpgradesRemaining > 1 && !ALL_CHARACTERS_UNLOCKED && !FULLGAMEUNLOCKED);

		// The button has three states. PLAY goes to Level Select when the viewed character is both
		// selected and owned. CHANGE selects an owned character. For an unowned character the
		// label is blank and the cost is shown, with the button still calling ChangeCharacter,
		// which then offers a purchase or coins.
		if(characterScreenIndex == SelectedCharacter && CharacterOwned(characterScreenIndex)) { //if the current character is the selected character, and you own that character, then the buttons should just go to Level Select mode "Play"
			characterSelectButton.GetComponent<UILabel>().text = "PLAY";

			UIButtonMessage button = characterSelectButton.GetComponent<UIButtonMessage>();
			button.functionName = "GoToLevelSelectFromCharacterScreen";
			button.target = gameObject;
			button.argumentToSend = UIButtonMessage.ArgumentType.None;

			characterSelectButton.transform.FindChild("Cost").gameObject.SetActive(false);
		}
		else if(CharacterOwned(characterScreenIndex)) { //someone did switch the mode, and it is actually owned!
			characterSelectButton.GetComponent<UILabel>().text = "CHANGE";

			UIButtonMessage button = characterSelectButton.GetComponent<UIButtonMessage>();
			button.functionName = "ChangeCharacter";
			button.target = gameObject;
			button.argumentToSend = UIButtonMessage.ArgumentType.Integer;
			button.intParam = characterScreenIndex;	
			
			characterSelectButton.transform.FindChild("Cost").gameObject.SetActive(false);
		}
		else { //It's not owned, so you need to see the cost and buy the character now, or get more coins
			characterSelectButton.GetComponent<UILabel>().text = string.Empty;

			UIButtonMessage button = characterSelectButton.GetComponent<UIButtonMessage>();
			button.functionName = "ChangeCharacter";
			button.target = gameObject;
			button.argumentToSend = UIButtonMessage.ArgumentType.Integer;
			button.intParam = characterScreenIndex;
			
			Transform cost = characterSelectButton.transform.FindChild("Cost");
			// The cost uses the "n0" format, so 15000 displays with group separators and no
			// decimals (15,000 in an English culture).
			cost.GetComponent<UILabel>().text = CharacterLibrary.CharacterList[characterScreenIndex].cost.ToString("n0");
			cost.gameObject.SetActive(true);

			// The separate buy button inside the cost panel is hidden, so buying goes through the
			// main button's ChangeCharacter path.
			UIButtonMessage b = cost.FindChild("Button - BuyCharacter").GetComponent<UIButtonMessage>();
			b.gameObject.SetActive(false);
		}
	}
	public static void ForceUnlockLevel(int index) {
		// Marks a level as owned by writing "true" to the PlayerPrefs key "LevelOwned-" plus the
		// level's levelID. The index is passed through CorrectLevelIndex first, so the key follows
		// levelID rather than list position.
		PlayerPrefs.SetString("LevelOwned-" + Levels[CorrectLevelIndex(index)].levelID, "true");
	}

	/// <summary>
	/// Fetches Switches.json only when the network is reachable and verified. The store and
	/// voice-over options are always applied from the current flags afterwards, including when
	/// offline or when the fetch fails.
	/// </summary>
	IEnumerator CheckServerSwitches() {
		if(Application.internetReachability != NetworkReachability.NotReachable && InternetVerifier.Instance.isNetVerified()) {
			string downloadLevelsURL = MAIN_BUCKET_URL + "Switches.json";

			WWW query = new WWW(downloadLevelsURL);
			
			float startTime = Time.realtimeSinceStartup;
			float timeOut = 3f;
			bool failed = false;
			
			// The request is polled once per frame against realtime, so the 3-second limit still
			// holds when timeScale is 0. On timeout the response is ignored.
			while(!query.isDone) {
				if(Time.realtimeSinceStartup-startTime > timeOut) {
					failed = true;
					break;
				}
				yield return null;
			}

			if(!failed) {
				if(string.IsNullOrEmpty(query.error)) {
					Dictionary<string, object> switchesData = JsonReader.Deserialize<Dictionary<string, object>>(query.text);

					if(switchesData.ContainsKey("useiAds")) {
						// useiAds is overwritten in both directions. The other three switches can
						// only be turned on by the server and are never turned off here.
						useiAds = (bool)switchesData["useiAds"];
					}

					if(switchesData.ContainsKey("allowShadyHypeNew")) {
						if((bool)switchesData["allowShadyHypeNew"]) {
							allowShadyHype = true;
						}
					}

					if(switchesData.ContainsKey("enableRG")) {
						if((bool)switchesData["enableRG"]) {
							enableRG = true;
						}
					}

					if(switchesData.ContainsKey("enableKM")) {
						if((bool)switchesData["enableKM"]) {
							enableKM = true;
						}
					}
				}
				else {
					Debug.LogError("Download of Switches.json failed with error: " + query.error);
					//Conitnue as is
				}
			}
			query.Dispose();
		}
		// These store removals depend on the flag values after the download attempt, so a failed
		// fetch leaves them at whatever they held before.
		if(!enableRG)
			StoreController.Instance.DestroyRapGodStoreOption();

		if(!enableKM)
			StoreController.Instance.DestroyKenModeStoreOption();

		if(allowShadyHype) {
			Game.Instance.EnableVoiceOverOption();
		}
		else {
			Game.Instance.DisableVoiceOverOption();
		}
	}

	/// <summary>
	/// Downloads the level catalog and stores its bytes, version, end-of-file flag and target path
	/// in LoadedScriptsDictionary for another part of the program to write. The download runs
	/// whenever the network is reachable and verified, whether or not Levels3.library already
	/// exists.
	/// </summary>
	IEnumerator UpdateLevelsLibrary() {
		bool needsToBeDownloaded = Application.internetReachability != NetworkReachability.NotReachable && 
									InternetVerifier.Instance.isNetVerified() && 
									!File.Exists(Application.persistentDataPath + "/Levels3.library") ? true : false;

		if(needsToBeDownloaded || Application.internetReachability != NetworkReachability.NotReachable && InternetVerifier.Instance.isNetVerified()) {
			
			string downloadJsonURL = MAIN_BUCKET_URL + LEVEL_CATALOG_FILENAME;
			WWW query = new WWW(downloadJsonURL);
			
			float startTime = Time.realtimeSinceStartup;
			float timeOut = 3f;
			bool failed = false;
			
			while(!query.isDone) {
				if(Time.realtimeSinceStartup-startTime > timeOut) {
					failed = true;
					break;
				}
				yield return null;
			}

			if(!failed) {
				if(string.IsNullOrEmpty(query.error)) {
					// A missing Version key is recorded as -1, and a missing EndOfFile key is
					// recorded as false.
					int version = -1;
					bool eof = false;

					Dictionary<string, object> data = JsonReader.Deserialize<Dictionary<string, object>>(query.text);
					if(data.ContainsKey("Version")) {
						version = Convert.ToInt32(data["Version"]);
					}

					if(data.ContainsKey("EndOfFile")) {
						eof = (bool)data["EndOfFile"];
					}


					byte[] bytes = query.bytes;
					// The path is only computed and recorded here. Nothing is written to disk in
					// this method.
					string path = GetDataPath(LEVEL_CATALOG_FILENAME, false, true);

					LoadedScriptsDictionary.Add("LevelsLibrary-version", version);
					LoadedScriptsDictionary.Add("LevelsLibrary-endOfFile", eof);
					LoadedScriptsDictionary.Add("LevelsLibrary-bytes", bytes);
					LoadedScriptsDictionary.Add("LevelsLibrary-path", path);				
				}
				else {
					// On an error response, placeholder values are recorded: null bytes, an empty
					// path and version -1. On a timeout, no LevelsLibrary keys are added at all.
					Debug.LogError("DOWNLOAD ERROR: " + query.error);

					LoadedScriptsDictionary.Add("LevelsLibrary-bytes", null);
					LoadedScriptsDictionary.Add("LevelsLibrary-endOfFile", false);
					LoadedScriptsDictionary.Add("LevelsLibrary-path", string.Empty);
					LoadedScriptsDictionary.Add("LevelsLibrary-version", -1);
					query.Dispose();
					yield break;
				}
				query.Dispose();
			}
			query.Dispose();		
		}
		else {
			Debug.LogWarning("Levels library either does not need to be updated, or there is no internet. <color=#FFFFFF>Skipping...</color>");
		}
	}

	/// <summary>
	/// Parses the catalog into Level objects. The downloaded copy in persistentDataPath is used if
	/// it exists; otherwise the copy packed inside the Android app is read through a jar URL.
	/// </summary>
	IEnumerator LoadLevelsLibrary( ) {
		// The credits text picks between two variants based on enableRG, so CheckServerSwitches
		// should finish before this runs.
		creditsLabel.text = enableRG ? SongLibrary.Instance.credits : SongLibrary.Instance.creditsAlt;
		// bonusCount is reset here because the loop below recounts bonus levels from scratch.
		bonusCount = 0;

		string LevelsLoadPath = File.Exists(Application.persistentDataPath + "/Levels3.library") ? "file://" + Application.persistentDataPath + "/Levels3.library" : "jar:file://" + Application.dataPath + "!/assets/Levels3.library";
		WWW query = new WWW(LevelsLoadPath);
		yield return query;
		if(string.IsNullOrEmpty(query.error)) {
			string levelListJson = query.text;

			Dictionary<string, object> levelLib = JsonReader.Deserialize<Dictionary<string, object>>(levelListJson);
			Dictionary<string, object>[] levelList = levelLib["Levels"] as Dictionary<string, object>[];
			
			List<Level> loadedLevels = new List<Level>();

			int index = 0;
			
			foreach(Dictionary<string, object> level in levelList) {
				Level newLevel = new Level();

				newLevel.levelID = (int)level["levelID"];
				// A duplicate levelID is only logged. The level is still added, so later lookups
				// by id may match either entry.
				if(loadedLevels.Any(s => s.levelID == newLevel.levelID))
					Debug.LogError("ERROR: LEVEL_ID WAS USED ON MORE THAN ONE LEVEL - " + newLevel.levelID);

				if(level.ContainsKey("LevelName"))
					newLevel.LevelName = (string)level["LevelName"];
				else
					newLevel.LevelName = "Unknown Level";

				if(level.ContainsKey("LevelDisplayName"))
					newLevel.LevelDisplayName = (string)level["LevelDisplayName"];
				else
					newLevel.LevelDisplayName = string.Empty;
				// Missing optional keys fall back to fixed defaults. Keys read without a
				// ContainsKey check, such as NameColor, Cost, DropOrder and the text fields, are
				// required: a missing one makes the dictionary indexer throw and ends this
				// coroutine.
				if(level.ContainsKey("medalAudioStock"))
					newLevel.medalAudioStock = (string)level["medalAudioStock"];
				else
					newLevel.medalAudioStock = "Medal_R1_L1";

				if(level.ContainsKey("medalAudioShadyHype"))
					newLevel.medalAudioShadyHype = (string)level["medalAudioShadyHype"];
				else
					newLevel.medalAudioShadyHype = "Medal_R1_L1";

				if(level.ContainsKey("medalName"))
					newLevel.medalName = (string)level["medalName"];
				else
					newLevel.medalName = "Buffalo Bill";

				if(level.ContainsKey("medalImageFilename"))
					newLevel.medalImageFilename = (string)level["medalImageFilename"];
				else
					newLevel.medalImageFilename = "Medal_Bronze";

				if(level.ContainsKey("isBonusRoundLevel"))
					newLevel.isBonusRoundLevel = (bool)level["isBonusRoundLevel"];
				else
					newLevel.isBonusRoundLevel = false;

				if(level.ContainsKey("battleNumber"))
					newLevel.battleNumber = (string)level["battleNumber"];
				else
					newLevel.battleNumber = string.Empty;

				if(level.ContainsKey("eventScriptFilename"))
					newLevel.eventScriptFilename = (string)level["eventScriptFilename"];
				else
					newLevel.eventScriptFilename = string.Empty;

				if(level.ContainsKey("groupID"))
					newLevel.groupID = (int)level["groupID"];
				else
					newLevel.groupID = 0;

				if(level.ContainsKey("SongID"))
					newLevel.SongID = (string)level["SongID"];
				else
					newLevel.SongID = string.Empty;

				if(level.ContainsKey("background"))
					newLevel.background = (string)level["background"];
				else
					newLevel.background = string.Empty;

				if(level.ContainsKey("bucketName"))
					newLevel.bucketName = (string)level["bucketName"];
				else
					newLevel.bucketName = "cdn.example/Bundles2";

				string centerfoldName = "Centerfold-" + newLevel.SongID;

				// groupID is zero-based but the panel name is one-based, so groupID 0 gives
				// "LevelPanel_Round1".
				newLevel.LevelButtonImageName = string.Format("LevelPanel_Round{0}", (newLevel.groupID + 1));

				if(newLevel.isBonusRoundLevel) {
					bonusCount++;

					// index counts every level, so lastBonusLevel is the list position of the
					// final bonus level. With bonus levels at positions 3 and 9, bonusCount ends
					// at 2 and lastBonusLevel at 9.
					lastBonusLevel = index;
				}
				index++;

				newLevel.CenterfoldImageName = centerfoldName;

				// NameColor is a comma-separated 0-255 triple scaled to 0-1 with full alpha, so
				// "255,128,0" gives (1, 0.502, 0, 1).
				string[] colors = ((string)level["NameColor"]).Split(',');
				newLevel.NameColor = new Color(Convert.ToSingle(colors[0])/255f, Convert.ToSingle(colors[1])/255f, Convert.ToSingle(colors[2])/255f, 1);

				newLevel.Cost = (int)level["Cost"];
				newLevel.TotalEventCount = (int)level["TotalEventCount"];

				if(level.ContainsKey("firstWinCoinReward"))
					newLevel.firstWinCoinReward = (int)level["firstWinCoinReward"];
				else
					newLevel.firstWinCoinReward = 10;

				if(level.ContainsKey("replayWinCoinReward"))
					newLevel.replayWinCoinReward = (int)level["replayWinCoinReward"];
				else
					newLevel.replayWinCoinReward = 5;

				if(level.ContainsKey("Checkpoints")) {
					newLevel.Checkpoints = (int[])level["Checkpoints"];
					// Checkpoints that are not positive are only logged, not removed.
					for(int i = 0; i < newLevel.Checkpoints.Length; i++) {
						if(newLevel.Checkpoints[i] <= 0)
							Debug.LogError("Checkpoints must ALWAYS be GREATER than ZERO ( > 0)");
					}
				}
				else
					newLevel.Checkpoints = null;

				if(level.ContainsKey("isExtreme"))
					newLevel.isExtreme = (bool)level["isExtreme"];
				else
					newLevel.isExtreme = false;

				newLevel.LevelBlocksFilename = (string)level["LevelBlocksFilename"];
				newLevel.DropTypeFilename = (string)level["DropTypeFilename"];

				if(level.ContainsKey("floor"))
					newLevel.floor = (string)level["floor"];
				else{
					newLevel.floor = "Flat";
					Debug.Log ("FLOOR NOT LOADED: " + newLevel.floor);
				}

				if(level.ContainsKey("ShieldPuzzle"))
					newLevel.ShieldPuzzle = (bool)level["ShieldPuzzle"];
				else
					newLevel.ShieldPuzzle = false;

				newLevel.AtlasFilename = (string)level["AtlasFilename"];
				newLevel.DropPaths = null;

				// DropOrder must exactly match a Level.DropType member name, or Enum.Parse throws.
				newLevel.DropOrder = (Level.DropType)Enum.Parse(typeof(Level.DropType), (string)level["DropOrder"]);

				newLevel.eventVerticalDropTime = Convert.ToSingle(level["eventVerticalDropTime"]);
				newLevel.bulletCount = (int)level["bulletCount"];

				newLevel.showBulletDisplay = (bool)level["showBulletDisplay"];
				newLevel.showShieldDisplay = (bool)level["showShieldDisplay"];

				newLevel.introText = (string)level["introText"];
				newLevel.GameOverSubtext = (string)level["GameOverSubtext"];
				newLevel.WinConditionText = (string)level["WinConditionText"];
				
				loadedLevels.Add(newLevel);
			}
			// _levels is replaced only after every entry has parsed. On a load error the previous
			// list stays in place.
			_levels = loadedLevels;
		}
		else {
			Debug.LogError("ERROR LOADING LEVELS: "+query.error);
		}
		query.Dispose();
		
		// The 2.5-second wait and the display refresh run even when loading failed, so the display
		// may be built from the previous level list.
		yield return new WaitForSeconds(2.5f);

		PopulateLevelDisplay();
		ChangeLevelWithBias(SelectedLevel);
	}

	IEnumerator DoConfirmDownloadLevelFiles() {
		// Fetches the selected level's level, audio and atlas bundles, then the round's floors. The
		// battle starts only if everything is there afterwards, so a failed download cannot loop
		// back into another one.
		string levelExtension = ".levelBundle_android";
		// These suffixes select the Android builds of the level, audio and atlas bundles.
		string audioExtension = ".audioBundle_android";
		string atlasExtension = ".atlasBundle_android";
		if(Application.internetReachability == NetworkReachability.NotReachable || !InternetVerifier.Instance.isNetVerified()) {
			ShowSimpleDialog("You must have an internet connection to download content.");
			yield break;
		}

		Level level = Levels[SelectedLevel];
		string audioName = SongLibrary.Instance.GetFilename(level.SongID);
		List<string> missingFiles = new List<string>();
		// Only bundles that fail BundleOK are queued, so an empty list means nothing needs
		// downloading before the floors.
		if(!BundleManager.Instance.BundleOK(level.LevelName, levelExtension))
			missingFiles.Add(level.LevelName + levelExtension);
		if(!BundleManager.Instance.BundleOK(audioName, audioExtension))
			missingFiles.Add(audioName + audioExtension);
		if(!BundleManager.Instance.BundleOK(level.AtlasFilename, atlasExtension))
			missingFiles.Add(level.AtlasFilename + atlasExtension);

		yield return StartCoroutine(DoDownloadBundles(missingFiles));
		yield return StartCoroutine(DoDownloadFloors());
		downloadPopup.SetActive(false);

		// The final check tests the level and audio bundles again. Floors are only required when
		// groupID is not 0.
		if(BundleManager.Instance.BundleOK(level.LevelName, levelExtension) && BundleManager.Instance.BundleOK(audioName, audioExtension) && (level.groupID == 0 || HasThisLevelsFloors())) {
			TryBeginLevel();
		}
		else {
			ShowSimpleDialog("Download failed on one or more required files. Please try downloading again.");
		}
	}
}
