/*
 * Handles the gameplay outcomes that change lives, score and rewards, plus the reset and reload of
 * a level run. Every damaging hit uses the same life rule: invincibility keeps lives, the life
 * extender removes one, otherwise two are removed, clamped to 0..1000. Unexpected rewards pass
 * through shared static state: a draw sets UR and selectedReward, SetupRewardButton shows the
 * matching button, and PerformUnexpectedReward dispatches to the Activate methods before clearing
 * the choice. ResetGameplayValues restores counters either from a stored checkpoint or from level
 * defaults, and Reload waits for tweens and coroutines to stop before loading again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.Core;
using JsonFx.Json;

using UnityEngine;

public partial class GamePlay : MonoBehaviour {
	
	void HandleEnemyBulletHitPlayer(GameObject bulletObj) {
		if (!GameInProgress) {
			return;
		}
		
		// The bullet goes back to the pool before any life change, so it is recycled even when
		// this hit ends the game.
		EnemyController.Instance.ReturnBulletToPool(bulletObj);
		// Example: 4 lives without the extender drops to 2; with the extender it drops to 3; at 1
		// life without it the clamp stops at 0.
		lives = Game.IsInvincible ? lives : Game.HasLifeExtender ? Mathf.Clamp(lives - 1, 0, 1000) : Mathf.Clamp(lives - 2, 0, 1000);
		
		if (lives <= 0) {
			// The effect is placed one unit lower in z than the character so it draws in front of
			// it.
			EnemyController.Instance.ActivatePlayerDeathPrefab(new Vector3(cachedCharacter.position.x, cachedCharacter.position.y, cachedCharacter.position.z - 1));
			if (characterObject != null) {
				NGUITools.PlaySound(characterAnim.animData.deathSound);
			}
			Game.SetLevelFails();
			Game.SetCharacterDeaths(Game.SelectedCharacter, Game.CharacterDeaths(Game.SelectedCharacter) + 1);
			
			if (PlayerDiedFromBullet != null) {
				PlayerDiedFromBullet();
			}
			// diedFromBullet is only set when end-game effects are not already pending.
			if (!waitingForEndGameEffects) {
				diedFromBullet = true;
			}
			GameOver();
		}else{
			// A hit that leaves lives above zero still spawns the same effect, so each bullet hit
			// is shown.
			EnemyController.Instance.ActivatePlayerDeathPrefab(new Vector3(cachedCharacter.position.x, cachedCharacter.position.y, cachedCharacter.position.z - 1));
		}
		UpdateLifeDisplay();
	}
	
	public void HandleHitFloor(Vector3 position) {
		// The floor effect and life loss happen before the GameInProgress check, so a floor hit
		// still costs lives after play has stopped.
		StartHitFloorEffect (position);
		lives = Game.IsInvincible ? lives : Game.HasLifeExtender ? Mathf.Clamp(lives - 1, 0, 1000) : Mathf.Clamp(lives - 2, 0, 1000);
		
		if (lives <= 0) {
			shieldActive = false;
			// When play has already stopped, a fatal hit returns here and skips the game-over
			// effect and display updates below.
			if (!GameInProgress) {
				return;
			}
			if (characterObject != null) {
				NGUITools.PlaySound(characterAnim.animData.deathSound);
			}
			Game.SetLevelFails();
			Game.SetCharacterDeaths(Game.SelectedCharacter, Game.CharacterDeaths(Game.SelectedCharacter) + 1);
			
			GameOver();
		}
		// Runs on every floor hit that gets this far, fatal or not.
		GameOverEffectController.Instance.GameOverEffect(position);
		UpdateLifeDisplay();
		UpdateProgressBar();
	}
	
	void HandleEnteredKillzone() {
		lives = Game.IsInvincible ? lives : Game.HasLifeExtender ? Mathf.Clamp(lives - 1, 0, 1000) : Mathf.Clamp(lives - 2, 0, 1000);
		// The display is refreshed before the death check, so it still shows the new count when
		// the early return below is taken.
		UpdateLifeDisplay();
		if (lives <= 0) {
			shieldActive = false;
			if (!GameInProgress) {
				return;
			}
			Debug.Log("KILLED BY NUKE ZONE");
			if (characterObject != null) {
				NGUITools.PlaySound(characterAnim.animData.deathSound);
			}
			Game.SetLevelFails();
			Game.SetCharacterDeaths(Game.SelectedCharacter, Game.CharacterDeaths(Game.SelectedCharacter) + 1);
			GameOver();
		}
	}
	
	/// <summary>
	/// Clears the static draw state; with firstDraw true, the next UnexpectedRewardDraw gets RN 0.
	/// </summary>
	public static void ResetUR() {
		firstDraw = true;
		RN = 0;
		UR = 0;
		selectedReward = UnexpectedReward.None;
	}
	
	
	void HandleDestroyed(Vector3 position) {
		if ( !GameInProgress) {
			return;
		}

		// The effect is spawned rotated -90 degrees on x and destroyed after 3 seconds, so it
		// needs no pooling.
		GameObject destroyEvent = Instantiate(DestroyEventPrefab, position, Quaternion.Euler(-90, 0, 0)) as GameObject;
		Destroy(destroyEvent, 3f);
		EnemyController.Instance.PlaySound(EnemyController.Sounds.BuzzSawDestroysEvent);
		lives = Game.IsInvincible ? lives : Game.HasLifeExtender ? Mathf.Clamp(lives - 1, 0, 1000) : Mathf.Clamp(lives - 2, 0, 1000);
		
		// Unlike the other damage paths, no death sound or event is played here before GameOver.
		if (lives <= 0) {
			Game.SetLevelFails();
			Game.SetCharacterDeaths(Game.SelectedCharacter, Game.CharacterDeaths(Game.SelectedCharacter) + 1);
			GameOver();
		}
		UpdateLifeDisplay();
	}
	
	public void HandleCollected(Vector3 position) {
		if ( !GameInProgress) {
			return;
		}
		
		CollectEventEffect(position);
		UpdateProgressBar();
		if (characterObject != null) {
			characterAnim.PlayCollectSound();
		}
		ecLastAd ++;
		actionCounter ++;
		CurrentScore ++;
		// EC counts collections toward unexpected rewards only once the tutorial videos are no
		// longer shown; the score and action counters grow either way.
		if (!Game.Instance.StillShowingTutorialVideos()) {
			EC ++;
		}
		UpdateCheckpointMarkers();
	}
	
	
	public void FadeInText() {
		TweenAlpha.Begin(BattleLabel.gameObject, 0.3f, 1);
		TweenAlpha.Begin(SongLabel.gameObject, 0.3f, 1);
	}
	
	public void FadeOutText() {
		// Fading to 0.1 rather than 0 keeps the labels faintly visible.
		TweenAlpha.Begin(BattleLabel.gameObject, 0.3f, .1f);
		TweenAlpha.Begin(SongLabel.gameObject, 0.3f, .1f);
	}
	
	
	public void ShootPlayerBullet() {
		// Needs bullets left, shooting allowed and a running game; one trigger uses one bullet no
		// matter how many projectiles it spawns.
		if (BulletCount < 1 || !canShoot || GamePlay.GameInProgress == false)
			return;
		
		actionCounter++;
		// largeShot records whether this shot uses a large bullet before the count is decremented
		// and the static canShootLarge flag is cleared below.
		bool largeShot = largeBullets > 0;
		int bulletSize = largeShot ? largeBulletsize : normalBulletSize;
		// Projectile speed: 0.5, raised to 0.7 with the fast bullet.
		float bulletSpeed = 0.5f;
		if (Game.HasFastBullet) {
			bulletSpeed = 0.7f;
		}
		
		BulletCount--;
		if (largeShot) {
			largeBullets--;
			
			// Once the last large bullet is used, the static flag is cleared so the HUD glimmer
			// goes off.
			if (largeBullets <= 0) {
				GamePlay.canShootLarge = false;
			}
		}
		int laneCount = 1;
		float[] positions = null;
		
		// Lane x offsets from the character: large with fast bullet gives 7 lanes, large alone 5,
		// a normal shot 1.
		if (largeShot && Game.HasFastBullet) {
			laneCount = 7;
			positions = new float[]{ -8f, -6f, -3f, 0f, 3f, 6f, 8f };
		} else if (largeShot && !Game.HasFastBullet) {
			laneCount = 5;
			positions = new float[]{ -6f, -3f, 0f, 3f, 6f };
		} else {
			laneCount = 1;
			positions = new float[1]{ 0 };
		}
		
		// With the fast bullet each lane fires a pair, offset -1 and +1 in x, the second sprite
		// flipped; a large fast shot can therefore launch 14 projectiles for one counted bullet.
		for (int b = 0; b < laneCount; b++) {
			GameObject bullet = EnemyController.Instance.GetAvailableBullet(false);
			// A null from the pool skips that projectile without retrying.
			if (bullet != null) {
				bullet.name = "PlayerBullet";
				bullet.tag = "PlayerBullet";
				bullet.layer = LayerMask.NameToLayer("PlayerBullet");
				BulletController bulletController = bullet.GetComponent<BulletController>();
				Vector3 playerPos = bulletController.PlayerPosition();
				bullet.transform.position = playerPos;
				bullet.GetComponent<UI2DSprite>().flip = UIBasicSprite.Flip.Nothing;
				float xStart = Game.HasFastBullet ? cachedCharacter.position.x + positions[b] - 1f : cachedCharacter.position.x + positions[b];
				// The target point is 10 units above the character at the lane's x.
				bulletController.StartBullet(bulletSpeed, new Vector3(xStart, cachedCharacter.position.y + 10, cachedCharacter.position.z), false);
				
				if (characterObject != null) {
					// Each projectile plays the shoot sound with a random pitch between 0.8 and
					// 1.2.
					NGUITools.PlaySound(characterAnim.animData.shootSound, 1f, UnityEngine.Random.Range(0.8f, 1.2f));
				}
			}
			if (Game.HasFastBullet) {
				GameObject bullet2 = EnemyController.Instance.GetAvailableBullet(false);
				if (bullet2 != null) {
					bullet2.name = "PlayerBullet";
					bullet2.tag = "PlayerBullet";
					bullet2.layer = LayerMask.NameToLayer("PlayerBullet");
					BulletController bulletController = bullet2.GetComponent<BulletController>();
					Vector3 playerPos = bulletController.PlayerPosition();
					bullet2.transform.position = playerPos;
					bullet2.GetComponent<UI2DSprite>().flip = UIBasicSprite.Flip.Horizontally;
					bulletController.StartBullet(bulletSpeed, new Vector3(cachedCharacter.position.x + positions[b] + 1f, cachedCharacter.position.y + 10, cachedCharacter.position.z), false);
					
					if (characterObject != null) {
						NGUITools.PlaySound(characterAnim.animData.shootSound, 1f, UnityEngine.Random.Range(0.8f, 1.2f));
					}
				}
			}
		}
		
		UpdateBulletHudGlimmer();
	}
	
	void UpdateBulletHudGlimmer() {
		// The glimmer shows only while shooting is allowed and large bullets remain.
		bulletHudGlimmerObject.SetActive(canShoot && canShootLarge && largeBullets > 0);
	}
	
	[ContextMenu("Activate Lazer")]
	public void ActivateLazer (bool setupButton = true) {
		// When a floor is present the laser is swapped for a hyper blast, which then always runs
		// its own button setup.
		if (Instance.currentFloor != null) {
			ActivateHyperBlast ();
			return;
		}
		if (setupButton) {
			SetupRewardButton();
		}
		int index = -1;
		// Range(0, 3) yields 0, 1 or 2; the loop redraws until it differs from the last pick, so
		// the same laser layout never comes twice in a row.
		do {
			index = UnityEngine.Random.Range(0, 3);
		} while (index == lastRandomLazerIndex);
		lastRandomLazerIndex = index;
		if (index == 0) {
			Debug.Log ("<color=#FFFF00>LASER:</color> Left Side");
			leftLazerObj.SetActive(true);
		} else if (index == 1) {
			Debug.Log ("<color=#FFFF00>LASER:</color> Right Side");
			rightLazerObj.SetActive(true);
		} else {
			Debug.Log ("<color=#FFFF00>LASER:</color> Both Sides");
			leftLazerSmall.SetActive(true);
			rightLazerSmall.SetActive(true);
		}
		coinHeadsUp.SendMessage("ShowReward", "Shady Screens", SendMessageOptions.DontRequireReceiver);
		Debug.Log("[Unexpected Reward] Used reward: Laser");
	}
	
	[ContextMenu("Activate HyperBlast")]
	public void ActivateHyperBlast(bool setupButton = true) {
		if (setupButton) {
			SetupRewardButton();
		}
		// A count of 0 refills the charges; -1 marks a spent sequence and is not refilled until
		// the count is reset.
		if (hyperBlasts == 0 && hyperBlasts != -1) {
			hyperBlasts = HYPER_BLASTS;
		}
		hyperBlastObject.SetActive(true);
		coinHeadsUp.SendMessage("ShowReward", "Hyper Zapper", SendMessageOptions.DontRequireReceiver);
		// While charges remain, the reward button is re-armed one second later. If HYPER_BLASTS
		// were 3, the first activation sets 3, re-arms at 2, 1 and then 0 (stored as -1), for four
		// blasts in all.
		if(hyperBlasts > 0){
			Invoke("ReActivateHyperBlast", 1f);
		}
	}
	
	private void ReActivateHyperBlast() {
		UR = 1;
		hyperBlasts--;
		// Reaching zero becomes -1 so the next ActivateHyperBlast neither refills nor schedules
		// another re-arm.
		if(hyperBlasts <=0){
			hyperBlasts = -1;
		}
		selectedReward = UnexpectedReward.HyperBlast;
		SetupRewardButton();
	}
	
	[ContextMenu("Activate MonsterBullets")]
	public void ActivateMonsterBullets(bool setupButton = true) {
		if (setupButton) {
			SetupRewardButton();
		}
		canShootLarge = true;
		largeBullets = MONSTER_BULLETS;
		UpdateBulletHudGlimmer();
		coinHeadsUp.SendMessage("ShowReward", "Berzerk Bullets", SendMessageOptions.DontRequireReceiver);
		Debug.Log("[Unexpected Reward] Used reward: largeBullets");
	}
	
	[ContextMenu("Activate TowerCoins")]
	public void ActivateTowerCoins() {
		
		if (droppableCoinPrefab != null) {
			AudioManager.Instance.PlaySound(AudioManager.Sounds.UnexpectedReward);
			GameObject coin = Instantiate(coinTowerPrefab, GetCoinDropPosition(), Quaternion.identity) as GameObject;
			coin.transform.parent = eventPoolParent;
			coin.transform.localScale = Vector3.one;
			coin.SendMessage ("Falling", 10, SendMessageOptions.DontRequireReceiver);
			coinHeadsUp.SendMessage("ShowReward", "Coin Tower", SendMessageOptions.DontRequireReceiver);
		} else {
			Debug.LogError("Droppable Coin Prefab was not assigned in the inspector.", gameObject);
		}
		
		Debug.Log("[Unexpected Reward] Used reward: CoinTower");
	}
	
	/// <summary>
	/// Only records the choice and sets UR to 1; nothing is shown until SetupRewardButton or
	/// PerformUnexpectedReward runs.
	/// </summary>
	public static void PerformUR(UnexpectedReward r) {
		selectedReward = r;
		UR = 1;
	}
	
	public void PerformUnexpectedReward() {
		if (!enabled || Game.Paused || !gameObject.activeInHierarchy) {
			return;
		}
		if (selectedReward == UnexpectedReward.LaserNeedle) {
			// While any laser object is still active, a new laser press is ignored and the button
			// stays visible.
			if (leftLazerObj.activeInHierarchy || rightLazerObj.activeInHierarchy || leftLazerSmall.activeInHierarchy || rightLazerSmall.activeInHierarchy) {
				return;
			}
		}
		Instance.rewardButton.SetActive(false);
		// The same floor rule as ActivateLazer, applied before dispatch.
		if (Instance.currentFloor != null && selectedReward == UnexpectedReward.LaserNeedle) {
			selectedReward = UnexpectedReward.HyperBlast;
		}
		// The handlers get false so they do not show the button again; only the hyper blast re-arm
		// brings it back.
		switch (selectedReward) {
		case UnexpectedReward.HyperBlast:
			Instance.ActivateHyperBlast(false);
			break;
		case UnexpectedReward.LaserNeedle:
			Instance.ActivateLazer(false);
			break;
		case UnexpectedReward.MonsterBullet:
			Instance.ActivateMonsterBullets(false);
			break;
		}
		AudioManager.Instance.PlaySound (AudioManager.Sounds.UnexpectedReward);
		selectedReward = UnexpectedReward.None;
		// UR 2 is set after use, unlike the 0 and 1 set by the draw.
		UR = 2;
	}
	
	[ContextMenu("Force Unexpeted Reward")]
	public void ForceUnexpectedReward () {
		// Sets UR and picks a reward but does not show the button.
		UR = 1;
		SetUnexpectedReward ();
	}
	
	[ContextMenu("Force Events Collected")]
	public void ForceEventsCollected () {
		EC = GamePlay.EN;
	}
	
	[ContextMenu("Force Unexpected Reward Draw")]
	public void UnexpectedRewardDraw() {
		// The first draw always yields RN 0; later draws pick 0..4.
		RN = firstDraw ? 0 : UnityEngine.Random.Range(0, 5);
		
		// A reward is granted only with the super power pack and RN 0: always on the first draw,
		// one chance in five after.
		UR = Game.HasSuperPowerPack && RN == 0 ? 1 : 0;
		Debug.Log("[Unexpected Reward] RN: " + RN + " / EC: " + EC + " / UR: " + UR + " / Fails: " + Game.LevelFails() + " / needHelp: " + needHelp + " / firstDraw " + firstDraw);
		
		if (firstDraw) {
			firstDraw = false;
		}
	}
	
	[ContextMenu("Test UR")]
	public void TestUR () {
		int c0 = 0;
		int c1 = 0;
		int c2 = 0;
		int rnd = 0;
		// Tallies the no-repeat random rule over 10 draws to show how it spreads across
		// the three outcomes.
		for(int i = 0; i < 10; i ++) {
			do {
				rnd = UnityEngine.Random.Range(0, 3);
			} while (rnd == lastRnd);
			lastRnd = rnd;
			if (rnd == 0) {
				c0 ++;
			} else if (rnd == 1) {
				c1 ++;
			} else if (rnd == 2) {
				c2 ++;
			}
        }
		Debug.Log ("<color=#FFFF00>c0: " + c0 + " / c1: " + c1 + " / c2: " + c2 + "</color>");
	}
	
	void SetUnexpectedReward() {
		do {
			// Picks one of the enum's underlying values 0, 1 or 2, redrawing until it differs from
			// the previous pick.
			selectedReward = (UnexpectedReward)UnityEngine.Random.Range(0, 3);
		}while(selectedReward == lastSelectedReward);
		
		// Stored before CheckRewardRules, so the no-repeat rule tracks the raw pick even if the
		// rules replace it.
		lastSelectedReward = selectedReward;
		CheckRewardRules();
		Debug.Log("<color=#FFFF00>[Unexpected Reward] selectedReward: " + selectedReward + " / lvl: " + Game.Levels[Game.SelectedLevel].groupID + " / UR: " + UR + "</color>");
	}
	
	void CheckRewardRules() {
		if (!enabled || !gameObject.activeInHierarchy) {
			return;
		}
		if (selectedReward == UnexpectedReward.MonsterBullet) {
			// Monster bullets are rejected when the level hides the bullet display or no bullets
			// remain, and are redrawn from 0..2 until the pick changes.
			if (Game.Levels[Game.SelectedLevel].showBulletDisplay == false || Instance.BulletCount < 1) {
				while (selectedReward == UnexpectedReward.MonsterBullet) {
					selectedReward = (UnexpectedReward)UnityEngine.Random.Range(0, 3);
				}
			}
		}
		// This comes after the redraw, so a redraw that lands on LaserNeedle is still turned into
		// HyperBlast when a floor is present.
		if (currentFloor != null && selectedReward == UnexpectedReward.LaserNeedle) {
			selectedReward = UnexpectedReward.HyperBlast;
		}
	}
	
	void SetupRewardButton() {
		if (!enabled || !gameObject.activeInHierarchy) {
			return;
		}
		CheckRewardRules();
		// The button and every icon are hidden first so exactly one icon is shown for the current
		// reward.
		rewardButton.SetActive(false);
        for(int i= 0, j= Instance.rewardIcons.Length; i < j; ++i)
        {
            Instance.rewardIcons[i].SetActive(false);
        }
		switch (selectedReward) {
		case UnexpectedReward.HyperBlast:
			Instance.rewardIcons[0].SetActive(true);
			// The sound plays only at the start of a hyper blast sequence (count 0 or full);
			// mid-sequence re-arms stay silent.
			if (hyperBlasts == 0 || hyperBlasts == HYPER_BLASTS) {
				AudioManager.Instance.PlaySound (AudioManager.Sounds.UnexpectedReward);
			}
			break;
		case UnexpectedReward.LaserNeedle:
			Instance.rewardIcons[1].SetActive(true);
			break;
		case UnexpectedReward.MonsterBullet:
			Instance.rewardIcons[2].SetActive(true);
			CharacterAnimationData characterData = characterAnim.animData;
			// The monster bullet icon borrows the first frame of the character's fast bullet
			// animation.
			Instance.rewardIcons[2].GetComponent<UI2DSprite>().sprite2D = characterData.fastBullet.frames [0];
			break;
		}
		rewardButton.SetActive(true);
		if (!Game.HasSeenCurrentRewardTutorial) {
			// The first time a reward is offered, the game is frozen with timeScale 0 and the
			// music paused while the tutorial dialog shows.
			Game.Paused = true;
			MusicPlayer.Pause();
			Time.timeScale = 0;
			Game.Instance.ShowUnexpectedRewardTutorialDialog();
		}
		// While the button is visible EC is pinned to 50 and UR cleared.
		if (rewardButton.activeInHierarchy && EC != 50) {
			EC = 50;
			UR = 0;
		}
		if (selectedReward != UnexpectedReward.HyperBlast) {
			AudioManager.Instance.PlaySound(AudioManager.Sounds.UnexpectedReward);
		}
		UpdateBulletHudGlimmer();
	}
	
	void ResetGameplayValues () {
		Debug.Log ("<color=#ccffcc>Resetting Gameplay Values...</color>");
		rewardButton.SetActive(false);
		UpdateBulletHudGlimmer();
		didJustRestart = false;
		
		countDownLabel.text = string.Empty;
		
		HidePauseMenu ();
		
		largeBullets = 0;
		hyperBlasts = 0;
		actionCounter = 0;	
		canDropEvents = false;
		// Kept before clearing so the previous count survives a restart.
		lastKilledCount = enemyKilledCount; // store this in case of a restart
		currentSongEventIndex = 0;
		CurrentScore = 0;
		enemyKilledCount = 0;
		coinsCollected = 0;
		shieldLabel.text = Game.SHAKE ? "SHAKE" : "TAP";
		CurrentMultiplier = 0;
		MusicPlayer.Stop ();
		MusicPlayer.time = 0;
		shieldActive = false;
		
		if (startAtCheckpoint > -1) {
			// Checkpoints are keyed by the index as a string.
			currCheckpoint = checkPoints[startAtCheckpoint.ToString()];
			if (livesPurchased > 0) {
				// Purchased lives are folded into the checkpoint and zeroed so they are added only
				// once.
				currCheckpoint.lives += livesPurchased;
				livesPurchased = 0;
			}
			CurrentScore = currCheckpoint.score;
			Debug.LogError("SETTING BULLET COUNT TO : " + currCheckpoint.bullets);
			if (justPurchasedDoubleUpOnGameplayScreen)
			{
				justPurchasedDoubleUpOnGameplayScreen = false;
				// Doubling is capped at twice the level's bullet count, and the shield at 60.
				currCheckpoint.bullets = (int)Mathf.Clamp(currCheckpoint.bullets * 2, 0, (Game.Levels[Game.SelectedLevel].bulletCount * 2));
				currCheckpoint.shield = Mathf.Clamp((currCheckpoint.shield * 2), 0f, 60f);
			}
			BulletCount = currCheckpoint.bullets;
			currentCheckpointIndex = currCheckpoint.index;
			Debug.Log ("Checkpoint " + currCheckpoint + " / CurrentScore " + CurrentScore);
			// A checkpoint restart always begins with at least one life.
			lives = 	Mathf.Clamp(currCheckpoint.lives, 1, 1000);
			shieldTime = Mathf.Clamp (currCheckpoint.shield, 0, 60);
		} else {
			int livesEarned = Convert.ToUInt16(Game.HasExtraLife1) + Convert.ToUInt16(Game.HasExtraLife2);
			// Each extra life upgrade adds two, matching the two-life cost of a hit without the
			// extender: with both upgrades, lives = 2 + 4 = 6.
			lives = 2 + (livesEarned + livesEarned);
			livesAtCheckpoint = lives;
			int bulletCount = Game.Levels[Game.SelectedLevel].bulletCount;
			BulletCount = Game.HasDoubleTroubleIAP ? (bulletCount * 2) : bulletCount;
			shieldTime = Game.HasDoubleTroubleIAP ? 60f : 30f;
			livesPurchased = 0;
		}
		
		
		ScoreLabel.text = CurrentScore.ToString("n0");
		UpdateCheckpointMarkers();
		UpdateLifeDisplay();
		currentEventIndex = 0;
		
		// The bullet HUD is set in a callback; a string result signals a load error, a
		// CharacterAnimationData result selects fast or normal bullet icons.
		CharacterLoader.GetLoadedCharacter (result => {
			if (result.GetType() == typeof(string)) {
				Debug.LogError ("GetLoadedCharacter Error: " + result);
			} 
			if (result.GetType() == typeof(CharacterAnimationData)) {
				CharacterAnimationData data = (CharacterAnimationData)result;
				
				if (Game.HasFastBullet) {
					BulletLabel.transform.FindChild("Sprite - Bullet Icon").gameObject.SetActive (false);
					BulletLabel.transform.FindChild("FastBullet").gameObject.SetActive(true);
					BulletLabel.transform.FindChild("FastBullet/Bullet").GetComponent<UI2DSprite>().sprite2D = data.fastBullet.frames[0];
					BulletLabel.transform.FindChild("FastBullet/Bullet2").GetComponent<UI2DSprite>().sprite2D = data.fastBullet.frames[0];
				} else {
					BulletLabel.transform.FindChild("FastBullet").gameObject.SetActive(false);
					BulletLabel.transform.FindChild("Sprite - Bullet Icon").gameObject.SetActive (true);
					BulletLabel.transform.FindChild ("Sprite - Bullet Icon").GetComponent<UI2DSprite> ().sprite2D = data.bullet.frames [0];
				}
			}
		});
		UpdateProgressBar();
		if (currentBackground != null) {
			Transform winnerEffect = currentBackground.transform.FindChild("Winner Effect");
			if (winnerEffect != null) {
				// The winner effect fades out over 0.5 seconds and is deactivated when the tween
				// finishes.
				TweenAlpha.Begin(winnerEffect.gameObject, 0.5f, 0f).AddOnFinished(() => {
					winnerEffect.gameObject.SetActive(false);
				});
			}
		}
		if (currentFloor != null) {
			Transform floorAnim = currentFloor.transform.FindChild("Anim");
			if (floorAnim != null) {
				floorAnim.gameObject.SetActive(false);
			}
		}
	}
	
	public void Load() {
		StartCoroutine(DoLoad(false));
	}
	
	public void Reload() {
		
		StartCoroutine(DoReload());
	}
	
	IEnumerator DoReload() {		
		MusicPlayer.Stop ();
		Game.Paused = false;
		didJustRestart = true;
		
		// Tweens are killed and the 1.5 second wait runs before the named coroutines are stopped
		// and the level is loaded again.
		DOTween.KillAll();
		yield return new WaitForSeconds(1.5f);
		
		StopCoroutine("SetTime");
		StopCoroutine("WaitForEndTime");
		StopCoroutine("PlaySongAndEvents");
		StopCoroutine("ManageActionEvents");
		StopCoroutine("DoLoad");
		
		
		StartCoroutine(DoLoad(true));
	}
	
	public Vector3 GetCharacterCenterPosition () {
		// Without a character the result is Vector3.zero.
		if(characterObject == null) {
			return Vector3.zero;
		}
		// Casts straight down from the top edge of the view at world x 0 and uses the first 2D
		// collider hit.
		RaycastHit2D hit = Physics2D.Raycast(new Vector3(0, Camera.main.ViewportToWorldPoint(new Vector3(0, 1, 0)).y, 0), Vector3.down);
		if (hit) {
			Vector3 camWorldPoint = Camera.main.WorldToScreenPoint(hit.point);
			// The hit point is raised by 42 screen pixels, then converted back to a world y.
			camWorldPoint.y += 42;
			return new Vector3(hit.point.x, Camera.main.ScreenToWorldPoint(camWorldPoint).y, 0);
		}
		// Fallback when nothing is hit: a point 250 units below the character in its local space.
		return cachedCharacter.TransformPoint(new Vector3(0, -250, 0));
	}
}
