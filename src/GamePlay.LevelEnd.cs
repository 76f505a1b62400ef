using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Prime31;

public partial class GamePlay : MonoBehaviour
{
	public void ShowLevelEndPanel(bool droppedLastEvent = false)
	{
		Debug.Log("ShowEndPanel");
		if (!showingEndScreen) {
			showingEndScreen = true;
		} else {
			return;
		}
		
		if (ShowingLevelEndPanel != null) {
			ShowingLevelEndPanel();
		}
		
		
		gameOverPowerUpButton.gameObject.SetActive(false);

		LevelEndPanel.alpha = 0;
		
		if (MusicPlayer.isPlaying) {
		MusicPlayer.DOKill();
			MusicPlayer.DOFade(0, 2f).OnComplete(MusicPlayer.Stop);
		}
		
		var allowedMisses = 1 + (Game.HasExtraLife1 ? 1 : 0) + (Game.HasExtraLife2 ? 1 : 0);
		if (Game.HasLifeExtender) {
			allowedMisses = allowedMisses * 2 - 1;
		} else {
			allowedMisses = allowedMisses - 1;
		}
		var total = Game.Levels[Game.SelectedLevel].TotalEventCount - allowedMisses;
		Debug.Log("<color=Yellow>CurrentScore " + CurrentScore + " allowedMisses " + allowedMisses + " / total" + total + " / characterAnim.dead " + characterAnim.dead + "</color>");
		if (CurrentScore >= total || droppedLastEvent || (Game.IsInvincible && !Game.SetInvincibleOnReplay)) {
			ResetFailCounter(Game.Levels[Game.SelectedLevel].levelID);
			if (droppedLastEvent && CurrentScore < total && Game.IsInvincible == false) {
				CurrentScore = total;
			}

			if (Game.shouldRecieveDailyWinReward) {
				Debug.Log("Giving daily win reward");
				Game.shouldRecieveDailyWinReward = false;
				var baseAmount = 5;
				var maxBonus = 100;
				var bonus = Mathf.Clamp(Game.ConsecutiveDaysLoggedIn + 4, baseAmount, maxBonus);
				Game.Instance.ShowConfirmationDialog("You just earned "+bonus.ToString("n0")+" coins for winning any battle "+(Game.ConsecutiveDaysLoggedIn+1)+" days in a row!", "CloseConfirmationWithSound", gameObject, null, UIButtonMessage.ArgumentType.None, false);
				Game.Coins += bonus;
			}

			PlayerPrefs.SetString("StoreCoinReward mustPlayLevelFirst?", "false");
			
			
			var isNewCompletion = PlayerPrefs.GetString("Beat Level "+Game.Levels[Game.SelectedLevel].levelID, "false") == "false";
			
			var upgradeToLegit = false;
			if (Game.IsInvincible && PlayerPrefs.GetString("Has Legit Completion for Level"+Game.Levels[Game.SelectedLevel].levelID, "false") == "false") {
				PlayerPrefs.SetString("Has KenMode Completion for Level"+Game.Levels[Game.SelectedLevel].levelID, "true");
			} else {
				if (PlayerPrefs.GetString("Has KenMode Completion for Level"+Game.Levels[Game.SelectedLevel].levelID, "false") == "true") {
					isNewCompletion = true;
					upgradeToLegit = true;
				}
				PlayerPrefs.SetString("Has Legit Completion for Level"+Game.Levels[Game.SelectedLevel].levelID, "true");
				PlayerPrefs.SetString("Has KenMode Completion for Level"+Game.Levels[Game.SelectedLevel].levelID, "false");
			}
			
			PlayerPrefs.SetString("Beat Level "+Game.Levels[Game.SelectedLevel].levelID, "true");
			Game.SetCharacterWins(Game.SelectedCharacter, Game.CharacterWins(Game.SelectedCharacter) + 1);
			
			
			
			
			var battlePos = 0;
			
			
			if (Game.SelectedLevel == Game.CorrectLevelIndex(Game.SelectedLevel)) {
				battlePos = 0;
			} else if (Game.SelectedLevel == Game.CorrectLevelIndex(Game.SelectedLevel) + 1) {
				battlePos = 1;
			} else if (Game.SelectedLevel == Game.CorrectLevelIndex(Game.SelectedLevel) + 2) {
				battlePos = 2;
			}
			
			LevelEndPanelLabel.text = "YOU WON!";
			CollectedCoinsLabel.gameObject.SetActive(false);
			
			
			gameOverSubtextLabel.text = Game.Levels[Game.SelectedLevel].WinConditionText;
			
			
			if (CurrentScore >= 50) {
				Debug.Log("Setting .... Score for Levels of "+battlePos + " = "+PlayerPrefs.GetInt("Score for Levels of "+battlePos, 0));
				PlayerPrefs.SetInt("Score for Levels of "+battlePos, CurrentScore);
			}
			
			var isRoundCompleted = Game.IsRoundCompleted(Game.Levels[Game.CorrectLevelIndex(Game.SelectedLevel)].groupID);
			if (PlayerPrefs.GetString("Level Coin Reward Given-"+Game.Levels[Game.SelectedLevel].levelID, "false") == "false") {
				PlayerPrefs.SetString("Level Coin Reward Given-"+Game.Levels[Game.SelectedLevel].levelID, "true");
				
				Debug.Log("<color=Green>ABOUT TO RUN CHECK FOR SHOWING TOTAL VICTORY</color>");
				TryShowMedalScreen(0, isNewCompletion && Game.IsRoundCompleted(Game.Levels[Game.CorrectLevelIndex(Game.SelectedLevel)].groupID));
				
				var winCoins = Game.Levels[Game.SelectedLevel].firstWinCoinReward;
				var allCoins = coinsCollected + winCoins;
				
				LevelEndPanelLabel.text = "YOU WON "+winCoins.ToString("n0")+" VICTORY COINS!";
				
				CollectedCoinsLabel.gameObject.SetActive(coinsCollected > 0);
				if (coinsCollected > 0) {
					CollectedCoinsLabel.text = string.Format("Plus You collected {0} coin{1}", coinsCollected, (coinsCollected > 1 ? "s" : string.Empty)).ToUpper();
				}
				Game.Coins += allCoins;
				coinsCollected = winCoins = allCoins = 0;
			} else {
				
				var winCoins = Game.Levels[Game.SelectedLevel].replayWinCoinReward;
				var allCoins = coinsCollected + winCoins;
				
				LevelEndPanelLabel.text = "YOU WON "+winCoins.ToString("n0")+" VICTORY COINS!";
				CollectedCoinsLabel.gameObject.SetActive(coinsCollected > 0);
				
				if (upgradeToLegit) {
					TryShowMedalScreen(0, isNewCompletion && Game.IsRoundCompleted(Game.Levels[Game.CorrectLevelIndex(Game.SelectedLevel)].groupID));
				}
				
				if (coinsCollected > 0) {
					CollectedCoinsLabel.text = string.Format("Plus You collected {0} coin{1}", coinsCollected, (coinsCollected > 1 ? "s" : string.Empty)).ToUpper();
				}
				Game.Coins += allCoins;
				coinsCollected = winCoins = allCoins = 0;
			}
			
			if ((Game.Levels[Game.SelectedLevel].groupID == 3 && battlePos == 2) || (Game.Levels[Game.SelectedLevel].groupID != 3 && battlePos == 1)) {
				if (Game.SelectedLevel+3 < Game.Levels.Count && !Game.LevelOwned(Game.CorrectLevelIndex(Game.SelectedLevel) + 3)) {
					showUnlockedSongPopup = true;
				}
			}
			if (isRoundCompleted) {
				showUnlockedSongPopup = true;
			}
			

			if (Game.CanDoNextLevel()) {
				if (battlePos == 0 && Game.SelectedLevel == 0) {
					gameOverSubtextLabel.text = "Now Play Battle 2 And Earn x2 Coins".ToUpper();
				}
				var b = gameOver_ButtonConfiguration3.transform.FindChild("Button - Next");
				var msg = b.GetComponent<UIButtonMessage>();
				b.gameObject.SetActive(true);
				msg.functionName = "StartNextLevel";
				msg.argumentToSend = UIButtonMessage.ArgumentType.None;
				msg.target = gameObject;
			} else {
				var b = gameOver_ButtonConfiguration3.transform.FindChild("Button - Next");
				var msg = b.GetComponent<UIButtonMessage>();
				b.gameObject.SetActive(true);
				msg.functionName = "ReturnToMenu_WithSongSelected";
				// handle the weird situation where they go to round .5 instead of round 1
				msg.intParam = !Game.enableRG && Game.Levels[Game.CorrectLevelIndex(Game.SelectedLevel + 1)].groupID == 3 ? Game.SelectedLevel : Game.CorrectLevelIndex(Game.SelectedLevel + 1);
				msg.argumentToSend = UIButtonMessage.ArgumentType.Integer;
				msg.target = gameObject;
			}
			
			gameOver_ButtonConfiguration1.SetActive(false);
			gameOver_ButtonConfiguration2.SetActive(false);
			gameOver_ButtonConfiguration3.SetActive(true);
			
			
			ToggleBackgroundAnimation("true");
			
		} else {
			var customParams = new Dictionary<string, string>();
			customParams.Add("Song Details", string.Format("{0} - {1} {2}", SongLibrary.Instance.GetSongName(Game.Levels[Game.SelectedLevel].SongID), "R"+(Game.Levels[Game.SelectedLevel].groupID+1), (Game.CorrectLevelIndex(Game.SelectedLevel) == Game.SelectedLevel ? "L1" :( Game.CorrectLevelIndex(Game.SelectedLevel) + 1 == Game.SelectedLevel) ? "L2" : (Game.CorrectLevelIndex(Game.SelectedLevel) + 2 == Game.SelectedLevel) ? "L3" : "L?")));
			FlurryAnalytics.logEvent("Level Failed", customParams, false);
			
			var configuration = 1;
			if (CurrentScore > 0) {
				if ((currentCheckpointIndex > -1 && ownCheckPoints.Count == 0) || ownCheckPoints.Count > 0) {
					var b = gameOver_ButtonConfiguration2.transform.FindChild("Button - Checkpoint");
					var msg = b.GetComponent<UIButtonMessage>();
					msg.functionName = "RestartFromCheckpoint";
					msg.argumentToSend = UIButtonMessage.ArgumentType.Integer;
					msg.intParam = currentCheckpointIndex;
					msg.target = gameObject;
					configuration = 2;
				} else {
					configuration = 1;
				}
			} else {
				configuration = 1;
			}
			
			
			medalEarnedPanel.SetActive(false);
			
			MusicPlayer.DOKill();
			MusicPlayer.DOFade(0, .5f);
			LevelEndPanelLabel.text = "GAME OVER";
			
			gameOverPowerUpSprite.gameObject.SetActive(false);
			

			CollectedCoinsLabel.gameObject.SetActive(coinsCollected > 0);
			if (coinsCollected > 0) {
				CollectedCoinsLabel.text = string.Format("You collected {0} coin{1}", coinsCollected, (coinsCollected > 1 ? "s" : string.Empty)).ToUpper();
				Game.canPlayCoinSound = false;
				Game.Coins += coinsCollected;
				coinsCollected = 0;
				Game.canPlayCoinSound = true;
			}
			
			var battlePos = 0;
			
			
			if (Game.SelectedLevel == 0 || Game.SelectedLevel % 3 == 0) {
				battlePos = 0;
			} else if (Game.SelectedLevel == Game.SelectedLevel - Game.SelectedLevel % 3 + 1) {
				battlePos = 1;
			} else if (Game.SelectedLevel == Game.SelectedLevel - Game.SelectedLevel % 3 + 2) {
				battlePos = 2;
			}
			
			
			if (CurrentScore >= 50) {
				PlayerPrefs.SetInt("Score for Levels of "+battlePos, CurrentScore);
			}
			
			IncrementFailCounter(Game.Levels[Game.SelectedLevel].levelID);
			
			ShowEndMessage();
			
			if (configuration == 1) {
				gameOver_ButtonConfiguration1.SetActive(true);
				gameOver_ButtonConfiguration2.SetActive(false);
				gameOver_ButtonConfiguration3.SetActive(false);
				
				if (Game.DidBeatLevel(Game.SelectedLevel) && Game.CanDoNextLevel()) {
					var b = gameOver_ButtonConfiguration1.transform.FindChild("Button - Next");
					var msg = b.GetComponent<UIButtonMessage>();
					b.gameObject.SetActive(true);
					msg.functionName = "StartNextLevel";
					msg.argumentToSend = UIButtonMessage.ArgumentType.None;
					msg.target = gameObject;
				} else {
					var b = gameOver_ButtonConfiguration1.transform.FindChild("Button - Next");
					b.gameObject.SetActive(false);
				}
				
			} else if (configuration == 2) {
				gameOver_ButtonConfiguration1.SetActive(false);
				gameOver_ButtonConfiguration2.SetActive(true);
				gameOver_ButtonConfiguration3.SetActive(false);
				
				if (Game.DidBeatLevel(Game.SelectedLevel) && Game.CanDoNextLevel()) {
					var b = gameOver_ButtonConfiguration2.transform.FindChild("Button - Next");
					var msg = b.GetComponent<UIButtonMessage>();
					b.gameObject.SetActive(true);
					msg.functionName = "StartNextLevel";
					msg.argumentToSend = UIButtonMessage.ArgumentType.None;
					msg.target = gameObject;
				} else {
					var b = gameOver_ButtonConfiguration2.transform.FindChild("Button - Next");
					b.gameObject.SetActive(false);
				}
			} else {
				gameOver_ButtonConfiguration1.SetActive(false);
				gameOver_ButtonConfiguration2.SetActive(false);
				gameOver_ButtonConfiguration3.SetActive(true);
				
				if (Game.DidBeatLevel(Game.SelectedLevel) && Game.CanDoNextLevel()) {
					var b = gameOver_ButtonConfiguration3.transform.FindChild("Button - Next");
					var msg = b.GetComponent<UIButtonMessage>();
					b.gameObject.SetActive(true);
					msg.functionName = "StartNextLevel";
					msg.argumentToSend = UIButtonMessage.ArgumentType.None;
					msg.target = gameObject;
				} else {
					var b = gameOver_ButtonConfiguration3.transform.FindChild("Button - Next");
					b.gameObject.SetActive(false);
				}
			}
			
			if (SceneController.CurrentSceneName.ToUpper().Contains("GAMEPLAY")) {
				ShowBreakMessage();
			}
		}
		
		if (SceneController.CurrentSceneName.ToUpper().Contains("GAMEPLAY")) {
			// lazer clean up all attacks
			EnemyController.Instance.ReturnAllEventsToPools();
			LevelEndPanel.gameObject.SetActive(true);
			LevelEndBackground.gameObject.SetActive(true);
			TweenAlpha.Begin(LevelEndPanel.gameObject, .3f, 1);
			TweenAlpha.Begin(LevelEndBackground.gameObject, .3f, 0.5f).onFinished.Clear();
		}
		StartCoroutine(TryShowChartboostAd());
		Game.Instance.ShowBonusPopup();
	}
	
	private void GotoRound2()
	{	
		Game.Instance.CloseConfirmationDialog();
		PlayerPrefs.SetString("Round 2 Owned", "true");
		Game.ForceUnlockLevel(Game.SelectedLevel + 1);
		Game.ForceRebuildLevelList();
		Game.Instance.ReturnToMenu_WithSongSelected(Game.CorrectLevelIndex(Game.SelectedLevel + 2));
	}
	
	IEnumerator DoGotoRound3()
	{
		HideLevelEndPanel();
		yield return new WaitForSeconds(.2f);
		Game.Instance.PrePurchase("SWIII");
	}
	
	private void GotoRound3()
	{
		Game.Instance.CloseConfirmationDialog();
		SceneController.Instance.previousScene = 1;
		SceneController.Instance.ChangeSceneByName("Store");
		StartCoroutine(DoGotoRound3());
	}

	public void ShowBreakMessage()
	{	
		if (TimeManager.ShouldUserTakeABreak()) {
			breakPopup.SetActive(true);
		}
	}

	public void TakeBreakNow()
	{
		AudioManager.Instance.PlaySound(AudioManager.Sounds.ButtonClick);

		TimeManager.StartTakingBreak();
		
		breakPopup.SetActive(false);
		activeBreakPopup.SetActive(true);

		TimeManager.userIsTakingABreak = true;


#if UNITY_ANDROID
            AndroidNotificationConfiguration localNotification = new AndroidNotificationConfiguration(1800, "Get 10 coins!", "Time to resume Shady Wars and get your 10 coins!", "Get 10 coins on Shady Wars!");
			
			localNotification.extraData = "shady-wars-10coins";
			localNotification.groupKey = "shady-wars";
			EtceteraAndroid.scheduleNotification(localNotification);
#endif


		StartCoroutine(DoTakeABreak());
	}

	public void SkipBreak()
	{
		AudioManager.Instance.PlaySound(AudioManager.Sounds.ButtonClick);

		TimeManager.ResetConsecutivePlayTimer();
		// reset the next time
		breakPopup.SetActive(false);
	}

	public void SkipBreakAndGoToShop()
	{
		AudioManager.Instance.PlaySound(AudioManager.Sounds.ButtonClick);

		TimeManager.ResetConsecutivePlayTimer();
		// reset the next time
		breakPopup.SetActive(false);
		SceneController sceneController = (SceneController)GameObject.FindObjectOfType(typeof(SceneController));
		sceneController.ChangeSceneByName("Store");
		HideLevelEndPanel();
	}

	IEnumerator DoTakeABreak()
	{
		var btnMsg = activeBreakPopup_Button.GetComponent<UIButtonMessage>();
		var btnLabel = activeBreakPopup_Button.GetComponentInChildren<UILabel>();

		btnMsg.argumentToSend = UIButtonMessage.ArgumentType.None;
		btnMsg.target = gameObject;
		btnMsg.functionName = "StopTakingBreak";
		btnLabel.text = "Cancel";

		
		while (TimeManager.userIsTakingABreak && TimeManager.GetTimeUntilBreakEnds() != "0:00") {
			activeBreakPopup_Title.text = "TAKING A BREAK";
			activeBreakPopup_Label.text = "You need to wait [ee2222]" + TimeManager.GetTimeUntilBreakEnds() + "[-] to get your 10 coins.";
			yield return new WaitForEndOfFrame();
		}
		
		TimeManager.ResumeFromBreak();

		if (TimeManager.DidUserCompleteBreak()) {
			AudioManager.Instance.PlaySound(AudioManager.Sounds.Cheer);

			btnMsg.argumentToSend = UIButtonMessage.ArgumentType.None;
			btnMsg.target = gameObject;
			btnMsg.functionName = "FinishBreak";
			btnLabel.text = "CONTINUE";
			activeBreakPopup_Title.text = "BREAK COMPLETE!";
			activeBreakPopup_Label.text = "You just earned 10 coins for taking a break!";
		} else {
			activeBreakPopup.SetActive(false);
		}
	}

	public void StopTakingBreak()
	{
		AudioManager.Instance.PlaySound(AudioManager.Sounds.ButtonClick);
		Game.Instance.ShowConfirmationDialog("Resume play now?  You won't get your 10 bonus coins.", "DoCancelTakingBreak", gameObject, null, UIButtonMessage.ArgumentType.None, true);
	}

	public void DoCancelTakingBreak()
	{
		AudioManager.Instance.PlaySound(AudioManager.Sounds.ButtonClick);
		TimeManager.CancelBreak();
		Game.Instance.CloseConfirmationDialog();
		AudioManager.Instance.PlaySound(AudioManager.Sounds.Aww);
	}

	void FinishBreak()
	{
		AudioManager.Instance.PlaySound(AudioManager.Sounds.ButtonClick);
		activeBreakPopup.SetActive(false);

		if (TimeManager.DidUserCompleteBreak()) {
			Game.Coins += 10;
			AudioManager.Instance.PlaySound(AudioManager.Sounds.Coin);
			
			TimeManager.BreakRewardComplete();
		}
	}
	
	private int lastIAPGameOverPromotionIndex {
		get {
			return PlayerPrefs.GetInt("lastIAPGameOverPromotionIndex", 0);
		}
		set {
			PlayerPrefs.SetInt("lastIAPGameOverPromotionIndex", value);
		}
	}

	void ShowEndMessage()
	{
		var battlePos = 0;
		
		if (Game.SelectedLevel == 0 || Game.SelectedLevel % 3 == 0) {
			battlePos = 0;
		} else if (Game.SelectedLevel == Game.SelectedLevel - Game.SelectedLevel % 3 + 1) {
			battlePos = 1;
		} else if (Game.SelectedLevel == Game.SelectedLevel - Game.SelectedLevel % 3 + 2) {
			battlePos = 2;
		}
		
		var userCouldBuyIAPProducts = (!Game.HasDoubleTroubleIAP || !Game.HasSuperPowerPack || !Game.HasInvincibility) && (!Game.FULLGAMEUNLOCKED || !Game.HasRapGodIAP) ;
		
			Debug.Log(GetLevelFailCounter(Game.Levels[Game.SelectedLevel].levelID)+" fails");
		if (Game.Levels[Game.SelectedLevel].ShieldPuzzle && !Game.HasShield) {
			var ts = gameOverPowerUpButton.GetComponent<TweenScale>();
			ts.enabled = true;
			gameOverSubtextLabel.text = "Must Get Shady Shield!";
			gameOverPowerUpButton.gameObject.SetActive(true);
			var msg = gameOverPowerUpButton.GetComponent<UIButtonMessage>();
			msg.functionName = "UnlockShield";
			
		} else {
			var promotionShown = false;
			if (Game.SelectedLevel > 1 && userCouldBuyIAPProducts && GetLevelFailCounter(Game.Levels[Game.SelectedLevel].levelID) >= 4) {
				var ts = gameOverPowerUpButton.GetComponent<TweenScale>();
				ts.enabled = false;
				
				if (lastIAPGameOverPromotionIndex == 0 && (Game.HasInvincibility || !Game.enableKM)) {
					lastIAPGameOverPromotionIndex++;
				}
				if (lastIAPGameOverPromotionIndex == 1 && Game.HasRoboShooter) {
					lastIAPGameOverPromotionIndex++;
				}
				if (lastIAPGameOverPromotionIndex == 2 && Game.HasSuperPowerPack) {
					lastIAPGameOverPromotionIndex++;
				}
				if (lastIAPGameOverPromotionIndex == 3 && Game.HasDoubleTroubleIAP) {
					lastIAPGameOverPromotionIndex++;
				}
				
				ResetFailCounter(Game.Levels[Game.SelectedLevel].levelID);
				if (lastIAPGameOverPromotionIndex <= 3) {
				ts.enabled = true;
					gameOverPowerUpButton.gameObject.SetActive(true);
					var msg = gameOverPowerUpButton.GetComponent<UIButtonMessage>();
					msg.functionName = "PrePurchase";
					msg.argumentToSend = UIButtonMessage.ArgumentType.String;
					
					if (lastIAPGameOverPromotionIndex == 0) {
						gameOverSubtextLabel.text = "Play In Ken Mode!";
						msg.stringParam = "SWGODMODE";
					} else if (lastIAPGameOverPromotionIndex == 1) {
						gameOverSubtextLabel.text = "Get Robo Shooter!";
						msg.stringParam = "SWRS";
					} else if (lastIAPGameOverPromotionIndex == 2) {
						gameOverSubtextLabel.text = "Add Super Power Pack!";
						msg.stringParam = "SWSPP";
					} else if (lastIAPGameOverPromotionIndex == 3) {
						gameOverSubtextLabel.text = "Double Your Power Ups!";
						msg.stringParam = "SWDOUBLE";
					}
					promotionShown = true;
				}
			}
		
			if (promotionShown) {
				lastIAPGameOverPromotionIndex++;
				if (lastIAPGameOverPromotionIndex > 3) {
					lastIAPGameOverPromotionIndex = 0;
				}
			} else if (PlayerPrefs.GetInt("Score for Levels of "+battlePos, 0) >= 50 || battlePos == 2) {
				gameOverSubtextLabel.text = string.Empty;
				var ts = gameOverPowerUpButton.GetComponent<TweenScale>();
				ts.enabled = false;
				
				Debug.Log("ShieldPuzzle "+ Game.Levels[Game.SelectedLevel].ShieldPuzzle +" / HasShield "+Game.HasShield);
				if (Game.CorrectLevelIndex(Game.SelectedLevel) == 0) {
					if (highestCheckpointReached < 0) {
						gameOverSubtextLabel.text =  string.Format("Earn {0} Coins To Unlock Next Song!", Game.Levels[Game.CorrectLevelIndex(Game.SelectedLevel) + 3].Cost.ToString("n0"));
					} else {
						gameOverSubtextLabel.text = "Resume From Checkpoint";
					}
				} else if (!Game.HasShield && Game.Coins >= 50 && Game.CorrectLevelIndex(Game.SelectedLevel) != Game.SelectedLevel) {
					gameOverSubtextLabel.text = "Get Shady Shield!";
					gameOverPowerUpButton.gameObject.SetActive(true);
					var msg = gameOverPowerUpButton.GetComponent<UIButtonMessage>();
					msg.functionName = "UnlockShield";
				} else if (!Game.HasFastBullet && Game.Coins >= 50 && Game.CorrectLevelIndex(Game.SelectedLevel) != Game.SelectedLevel) {
					gameOverSubtextLabel.text = "Get Blazing Bullet!";
					gameOverPowerUpButton.gameObject.SetActive(true);
					var msg = gameOverPowerUpButton.GetComponent<UIButtonMessage>();
					msg.functionName = "UnlockFastBullet";
				} else if ((!Game.HasExtraLife1 || !Game.HasExtraLife2) && Game.Coins >= 10) {
					gameOverSubtextLabel.text = "Get Extra Life!";
					gameOverPowerUpButton.gameObject.SetActive(true);
					var msg = gameOverPowerUpButton.GetComponent<UIButtonMessage>();
					msg.functionName = "BuyExtraLife";
				} else if (highestCheckpointReached > -1) {
					gameOverSubtextLabel.text = "Resume From Checkpoint";
				} else if (!Game.HasShield || !Game.HasExtraLife1 || !Game.HasExtraLife2 || !Game.HasFastBullet) {
					gameOverSubtextLabel.text = "Earn More Coins And Get Power Ups!";
				} else {
					gameOverSubtextLabel.text = "Try Again";
				}
				
			} else {
				gameOverSubtextLabel.text = Game.Levels[Game.SelectedLevel].GameOverSubtext;
			}
		}
	}

	public void HideLevelEndPanel()
	{
		showingEndScreen = false;
		LevelEndPanel.gameObject.SetActive(false);
		LevelEndBackground.gameObject.SetActive(false);
	}	
}
