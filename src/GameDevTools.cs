/*
 * Static debug actions that change saved progress, coins, lives, the level list and live gameplay
 * state. Progress is kept in PlayerPrefs keys such as "Beat Level <levelID>" and "Has KenMode
 * Completion for Level<levelID>", written next to scores from Game.SetScore. Most level actions
 * write that state first, then call Game.ForceRebuildLevelList so the level list shows it. After
 * that they run CheckUnlocks, ConsecutiveLoginCheck(false) and sometimes ShowBonusPopup on
 * Game.Instance. GameDevToolsGUI turns every public parameterless method here into a button.
 */
using System;
using System.IO;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

using NativeToolbox;

public class GameDevTools
{
	/// <summary>
	/// Clears all PlayerPrefs, sets coins to 0, rebuilds the level list only in play mode, then
	/// deletes each file directly inside persistentDataPath; GetFiles does not recurse, so
	/// subfolders and their files remain.
	/// </summary>
	public static void ResetAll()
	{
		PlayerPrefs.DeleteAll();
		ResetCoins();

		if (Application.isPlaying)
		{
			Game.ForceRebuildLevelList();
		}

		DirectoryInfo dataDir = new DirectoryInfo(Application.persistentDataPath);
		FileInfo[] fileInfo = dataDir.GetFiles();
		foreach (FileInfo info in fileInfo)
		{
			info.Delete();
		}

	}

	public static void ExploreAudioFiles()
	{
		Debug.Log("NativeToolbox.MediaKit.ExploreAudioFiles");
		NativeToolbox.MediaKit.ExploreAudioFiles();
	}

	public static void ShowDialogWithoutButtons()
	{
		// The two dialog tools differ only in the last flag, false here and true in
		// ShowDialogWithButtons.
		Game.Instance.ShowSimpleDialog("This window has no buttons and cannot be closed manually. Queuing another dialog should dismiss it.", -100, true, false);
	}

	public static void ShowDialogWithButtons()
	{
		Game.Instance.ShowSimpleDialog("Showing this dialog should have automatically dismissed any buttonless dialogs that were already displaying.", -100, true, true);
	}

	public static void CloseDialog()
	{
		Game.Instance.CloseConfirmationDialog();
	}

	public static void ScanSingleNewMedia()
	{
		Debug.Log("NativeToolbox.MediaKit.ScanSingleNewMedia");
		NativeToolbox.MediaKit.ScanSingleNewMedia();
	}

	public static void ResetLastTweet()
	{
		// Stores the literal text "null" instead of deleting the key.
		PlayerPrefs.SetString("HasTweetReward", "null");
	}

	public static void ForceStressCondition()
	{
		GamePlay.SC = 1;
	}

	public static void ResetStressCondition()
	{
		GamePlay.SC = 10;
	}

	public static void ForceEventsCollected()
	{
		GamePlay.Instance.ForceEventsCollected();
	}

	public static void ForceUnexpectedReward()
	{
		GamePlay.Instance.ForceUnexpectedReward();
	}

	public static void ActivateHyperBlast()
	{
		GamePlay.PerformUR(GamePlay.UnexpectedReward.HyperBlast);
	}

	public static void ActivateLazer()
	{
		GamePlay.PerformUR(GamePlay.UnexpectedReward.LaserNeedle);
	}
	
	public static void ActivateMonsterBullet()
	{
		GamePlay.PerformUR(GamePlay.UnexpectedReward.MonsterBullet);
	}

	public static void ClearAllButLastLevelOfRound1()
	{
		// Levels are taken in list order, and the loop stops one short, so the last level of the
		// group is left as it was; e.g. 7 group levels means the first 6 are completed, and an
		// empty group does nothing. IndexOf converts each level back to its list index, because
		// SetScore and ForceUnlockLevel take indices, not levelIDs.
		Level[] toBeCompleted = Game.Levels.Where(s => s.groupID == 0).ToArray();
		for (int i = 0; i < toBeCompleted.Length - 1; i++)
		{
			// A full score equals the level's TotalEventCount, and the KenMode flag is reset to
			// "false".
			Game.SetScore(Game.Levels.IndexOf(toBeCompleted[i]), toBeCompleted[i].TotalEventCount);
			PlayerPrefs.SetString("Beat Level " + toBeCompleted[i].levelID, "true");
			PlayerPrefs.SetString("Has KenMode Completion for Level" + toBeCompleted[i].levelID, "false");
			Game.ForceUnlockLevel(Game.Levels.IndexOf(toBeCompleted[i]));
		}
		Game.ForceRebuildLevelList();
	}

	public static void ClearAllButLastLevelOfRound2()
	{
		Level[] toBeCompleted = Game.Levels.Where(s => s.groupID == 1).ToArray();
		for (int i = 0; i < toBeCompleted.Length - 1; i++)
		{
			Game.SetScore(Game.Levels.IndexOf(toBeCompleted[i]), toBeCompleted[i].TotalEventCount);
			PlayerPrefs.SetString("Beat Level " + toBeCompleted[i].levelID, "true");
			PlayerPrefs.SetString("Has KenMode Completion for Level" + toBeCompleted[i].levelID, "false");
			Game.ForceUnlockLevel(Game.Levels.IndexOf(toBeCompleted[i]));
		}
		Game.ForceRebuildLevelList();
	}

	public static void ClearAllButLastLevelOfRound3()
	{
		Level[] toBeCompleted = Game.Levels.Where(s => s.groupID == 2).ToArray();
		for (int i = 0; i < toBeCompleted.Length - 1; i++)
		{
			Game.SetScore(Game.Levels.IndexOf(toBeCompleted[i]), toBeCompleted[i].TotalEventCount);
			PlayerPrefs.SetString("Beat Level " + toBeCompleted[i].levelID, "true");
			PlayerPrefs.SetString("Has KenMode Completion for Level" + toBeCompleted[i].levelID, "false");
			Game.ForceUnlockLevel(Game.Levels.IndexOf(toBeCompleted[i]));
		}
		Game.ForceRebuildLevelList();
	}

	//--------------------------------------------------
	// Create duplicates of songs and add to hip hop
    //--------------------------------------------------
    public static void AddNewSongsToRapStar()
    {
        // Clones the last three levels of group 2 and inserts the copies right after them with
        // levelID raised by 92; e.g. if lastIndex is 50, copies of 48, 49 and 50 become entries 51
        // to 53. At least three entries must lie at or before lastIndex, and with no group 2 level
        // lastIndex is -1 and the list indexer throws.
        int lastIndex = Game.Levels.FindLastIndex(s => s.groupID == 2);

        Level firstCopy = (Level)Game.Levels[lastIndex - 2].Clone();
        firstCopy.levelID += 92;

        Level secondCopy = (Level)Game.Levels[lastIndex - 1].Clone();
        secondCopy.levelID += 92;

        Level thirdCopy = (Level)Game.Levels[lastIndex].Clone();
        thirdCopy.levelID += 92;

        List<Level> copiedList = new List<Level>() {firstCopy, secondCopy, thirdCopy};

        Game.Levels.InsertRange(lastIndex + 1, copiedList);

        Game.ForceRebuildLevelList();
    }

    public static void FakeBuyRapStarIAP()
    {
        Game.Instance.PrePurchase("SWIII");
    }



    public static void AddCoins(int amount)
    {
        Game.Coins += amount;
    }

    public static void CompleteAllRapBabySongs()
    {
    	// Only sets the beat flags; scores are not written and the level list is not rebuilt.
    	List<Level> toBeCompleted = Game.Levels.Where(s => s.groupID==0).ToList();
    	for (int i = 0; i < toBeCompleted.Count; i ++)
    	{
    		PlayerPrefs.SetString("Beat Level " + toBeCompleted[i].levelID.ToString(), "true");
    	}
    }

	public static void ResetCoins()
	{
		Game.Coins = 0;
	}

	public static void ChangeMusicPitch()
	{
		GamePlay.MusicPlayer.pitch = 3.0f;
	}

	public static void UnlockFullGame()
	{
		// Only the save flags for rounds 2 and 3 are written here.
		Game.ADS_DISABLED = true;
        Game.FULLGAMEUNLOCKED = true;
         

        // update save, but not the HAS flag, so resetting full version doesn't reset HAS IAP for hiphop		
		PlayerPrefs.SetString("Round 2 Owned", "true");
		PlayerPrefs.SetString("Round 3 Owned", "true");
        
        
		// Unity's Destroy takes effect at the end of the frame, so the children can be removed
		// while the transform is being enumerated; the level list is then rebuilt into the emptied
		// container.
		foreach (Transform child in Game.Instance.levelContainer)
		{
			UnityEngine.Object.Destroy(child.gameObject);
		}
		CharacterLibrary.RefreshSelectionObjects();
		Game.ForceRebuildLevelList();
	}

	public static void EnlargePlayerCollider()
	{
		if (GamePlay.characterObject != null)
		{
			BoxCollider c = GamePlay.characterObject.GetComponent<BoxCollider>();
			// Only the X size changes (9999 here, 100 in ResetPlayerCollider); Y and Z keep their
			// current values.
			c.size = new Vector3(9999, c.size.y, c.size.z);
		}
	}
	
	public static void ResetPlayerCollider()
	{
		if (GamePlay.characterObject != null)
		{
			BoxCollider c = GamePlay.characterObject.GetComponent<BoxCollider>();
			c.size = new Vector3(100, c.size.y, c.size.z);
		}
	}

	/// <summary>
	/// Game speed follows the music pitch: 3.0 fast, 0.3 slow, 1.0 normal, and nothing changes
	/// unless a game is in progress.
	/// </summary>
	public static void SpeedUpGame()
	{
		if (GamePlay.GameInProgress)
		{
			GamePlay.MusicPlayer.pitch = 3.0f;
		}
	}
	
	public static void SlowDownGame()
	{
		if (GamePlay.GameInProgress)
		{
			GamePlay.MusicPlayer.pitch = 0.3f;
		}
	}
	
	public static void ResetGameSpeed()
	{
		if (GamePlay.GameInProgress)
		{
			GamePlay.MusicPlayer.pitch = 1.0f;
		}
	}

	public static void DropCoin()
	{
		if (GamePlay.Instance != null)
		{
			GamePlay.Instance.DropCoin(5);
		}
	}

	public static void AddLives()
	{
		GamePlay.lives += 1000;
	}

	public static void ResetLives()
	{
		GamePlay.lives = 6;
	}

	public static void AddBullets()
	{
		GamePlay.Instance.BulletCount += 9999;
	}

	public static void BeatGame()
	{
		if (GamePlay.Instance != null)
		{
			// The enlarged collider stays until ResetPlayerCollider is called.
			EnlargePlayerCollider();
			GamePlay.Instance.BeatGame();
		}

		if (Game.Instance != null)
		{
			Game.Instance.ConsecutiveLoginCheck(false);
		}
	}

	public static void BeatGameWithOneLife()
	{
		if (GamePlay.Instance != null)
		{
			EnlargePlayerCollider();
			GamePlay.Instance.BeatGameWithOneLife();
		}

		if (Game.Instance != null)
		{
			Game.Instance.ConsecutiveLoginCheck(false);
		}
	}
	
	public static void BeatLevel()
	{
		// Does nothing outside play mode, since it reads the selected level and writes scores.
		if (!Application.isPlaying)
		{
			return;
		}

		if (GamePlay.Instance != null)
		{
			Game.SetScore(Game.SelectedLevel, Game.Levels[Game.SelectedLevel].TotalEventCount);
			PlayerPrefs.SetString("Beat Level " + Game.Levels[Game.SelectedLevel].levelID, "true");
			PlayerPrefs.SetString("Has KenMode Completion for Level" + Game.Levels[Game.SelectedLevel].levelID, "false");
			Game.ForceRebuildLevelList();
			// The key suffix is the selected index minus CorrectLevelIndex of it; e.g. if
			// SelectedLevel is 7 and CorrectLevelIndex returns 6, the key becomes "Score for
			// Levels of 1".
			int correctedLevelIndex = Game.SelectedLevel - Game.CorrectLevelIndex(Game.SelectedLevel);
			PlayerPrefs.SetInt("Score for Levels of " + correctedLevelIndex.ToString(), 50);
		}

		if (Game.Instance != null)
		{
			Game.Instance.CheckUnlocks();
			Game.Instance.ConsecutiveLoginCheck(false);
			Game.Instance.ShowBonusPopup();
		}
	}

	public static void BeatLevelInKenMode()
	{
		if (!Application.isPlaying)
		{
			return;
		}

		if (GamePlay.Instance != null)
		{
			// A Ken Mode win stores score 0 and sets the KenMode flag to "true", and the list is
			// rebuilt only after the score key is written.
			Game.SetScore(Game.SelectedLevel, 0);
			PlayerPrefs.SetString("Beat Level " + Game.Levels[Game.SelectedLevel].levelID, "true");
			PlayerPrefs.SetString("Has KenMode Completion for Level" + Game.Levels[Game.SelectedLevel].levelID, "true");
			int correctedLevelIndex = Game.SelectedLevel - Game.CorrectLevelIndex(Game.SelectedLevel);
			PlayerPrefs.SetInt("Score for Levels of " + correctedLevelIndex.ToString(), 50);
			Game.ForceRebuildLevelList();
		}

		if (Game.Instance != null)
		{
			Game.Instance.CheckUnlocks();
			Game.Instance.ConsecutiveLoginCheck(false);
			Game.Instance.ShowBonusPopup();
		}
	}

	public static void BeatLevelWithOnlyOneLife()
	{
		if (!Application.isPlaying)
		{
			return;
		}

		if (GamePlay.Instance != null)
		{
			// Convert.ToInt16 turns each bool into 1 or 0; with both extra lives and the extender,
			// (1+1+1)*2 = 6 lives, 5 lost, so the score is TotalEventCount - 5, and with none it
			// is a full score.
			int livesGained = 1 + Convert.ToInt16(Game.HasExtraLife1) + Convert.ToInt16(Game.HasExtraLife2);
			livesGained = Game.HasLifeExtender ? (int)(livesGained * 2.0f) : livesGained;
			int livesLost = livesGained - 1;	
			
			Game.SetScore(Game.SelectedLevel, Game.Levels[Game.SelectedLevel].TotalEventCount - livesLost);
			PlayerPrefs.SetString("Beat Level " + Game.Levels[Game.SelectedLevel].levelID, "true");
			Game.ForceRebuildLevelList();
			int correctedLevelIndex = Game.SelectedLevel - Game.CorrectLevelIndex(Game.SelectedLevel);
			PlayerPrefs.SetInt("Score for Levels of " + correctedLevelIndex.ToString(), 50);
		}

		if (Game.Instance != null)
		{
			Game.Instance.CheckUnlocks();
			Game.Instance.ConsecutiveLoginCheck(false);
			Game.Instance.ShowBonusPopup();
		}
	}

	public static void BeatAllThreeLevels()
	{
		if (GamePlay.Instance != null)
		{
			// Completes three consecutive levels starting at CorrectLevelIndex(SelectedLevel);
			// correctedLevelIndex works out to i, so the keys written are "Score for Levels of 0",
			// "1" and "2".
			for (int i = 0; i < 3; i++)
			{
				Game.SetScore((Game.CorrectLevelIndex(Game.SelectedLevel) + i), Game.Levels[Game.CorrectLevelIndex(Game.SelectedLevel)+i].TotalEventCount);
				PlayerPrefs.SetString("Beat Level " + Game.Levels[Game.CorrectLevelIndex(Game.SelectedLevel)+i].levelID, "true");
				int correctedLevelIndex = (Game.CorrectLevelIndex(Game.SelectedLevel)+i) - Game.CorrectLevelIndex(Game.SelectedLevel);
				PlayerPrefs.SetInt("Score for Levels of " + correctedLevelIndex.ToString(), 50);
			}

			Game.ForceRebuildLevelList();
		}

		if (Game.Instance != null)
		{
			Game.Instance.CheckUnlocks();
			Game.Instance.ConsecutiveLoginCheck(false);
			Game.Instance.ShowBonusPopup();
		}
	}

	public static void UnBeatLevel()
	{
		if (GamePlay.Instance != null)
		{
			// Clears the score and beat flag but leaves the KenMode flag unchanged.
			Game.SetScore(Game.SelectedLevel, 0);
			PlayerPrefs.SetString("Beat Level " + Game.Levels[Game.SelectedLevel].levelID, "false");
			Game.ForceRebuildLevelList();
		}

		if (Game.Instance != null)
		{
			Game.Instance.CheckUnlocks();
			Game.Instance.ConsecutiveLoginCheck(false);
			Game.Instance.ShowBonusPopup();
		}
	}

	public static void BeatAllLevels()
	{		
		// Runs first, so the full game is unlocked and the list is rebuilt even when no GamePlay
		// instance exists.
		UnlockFullGame();

		if (GamePlay.Instance != null)
		{
			for (int i = 0; i < Game.Levels.Count; i++)
			{
				Game.SetScore(i, Game.Levels[i].TotalEventCount);
				PlayerPrefs.SetString("Beat Level " + Game.Levels[i].levelID, "true");
				Game.ForceUnlockLevel(i);
			}
			PlayerPrefs.SetString("Showed Completion Display for Round " + 1, "true");
			PlayerPrefs.SetString("Showed Completion Display for Round " + 2, "true");
			PlayerPrefs.SetString("Showed Completion Display for Round " + 3, "true");
			Game.ForceRebuildLevelList();
		}

		if (Game.Instance != null)
		{
			Game.Instance.CheckUnlocks();
			Game.Instance.ConsecutiveLoginCheck(false);
		}
	}

	public static void UnlockLevel()
	{
		if (GamePlay.Instance != null)
		{
			Game.ForceUnlockLevel(Game.SelectedLevel);
			Game.ForceRebuildLevelList();
		}

		if (Game.Instance != null)
		{
			Game.Instance.CheckUnlocks();
			Game.Instance.ConsecutiveLoginCheck(false);
		}
	}

	public static void UnlockPhenomenal()
	{
		if (GamePlay.Instance != null)
		{
			// Completes and unlocks list indices 0 to 20, then unlocks index 22; Levels needs more
			// than 22 entries.
			for (int i = 0; i < 21; i++)
			{
				Game.SetScore(i, Game.Levels[i].TotalEventCount);
				PlayerPrefs.SetString("Beat Level " + Game.Levels[i].levelID, "true");
				Game.ForceUnlockLevel(i);
			}
			Game.ForceUnlockLevel(22);
			Game.ForceRebuildLevelList();
		}
		
		if (Game.Instance != null)
		{
			Game.Instance.ConsecutiveLoginCheck(false);
		}
	}

	public static void UnlockPhenomenalRound2()
	{
		if (GamePlay.Instance != null)
		{
			// Same pattern for indices 0 to 44, then unlocks index 46.
			for (int i = 0; i < 45; i++)
			{
				Game.SetScore(i, Game.Levels[i].TotalEventCount);
				PlayerPrefs.SetString("Beat Level " + Game.Levels[i].levelID, "true");
				Game.ForceUnlockLevel(i);
			}
			Game.ForceUnlockLevel(46);
			Game.ForceRebuildLevelList();
		}
		
		if (Game.Instance != null)
		{
			Game.Instance.ConsecutiveLoginCheck(false);
		}
	}
		
	public static void UnlockExtreme()
	{
		// Always applied, but the level displays are refreshed only while a GamePlay instance
		// exists.
		Game.UnlockExtreme();
		if (GamePlay.Instance != null)
		{
			Game.Instance.RefreshLevelDisplays(false);
		}
	}

	public static void EnableVoiceOver()
	{
		Game.HasVoiceOver = true;
	}

	public static void DisableVoiceOver()
	{
		Game.HasVoiceOver = false;
	}
}
