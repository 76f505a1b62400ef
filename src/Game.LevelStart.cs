/*
 * Takes the player from the level list and the store into gameplay: it downloads the voice-over
 * bundle, sets store button labels, gates levels on earlier wins, checks level and song bundles
 * before a start, runs the loading screen and shows rewarded video ads. Progress and ownership are
 * PlayerPrefs strings holding "true" or "false", read by DidBeatLevel, UnlockExtreme and
 * UpdateStorePurchaseButtons. StartLevel is the entry point. When the bundles are present it hands
 * off to TryBeginLevel and then DoStartLevel; otherwise it refuses, downloads or prompts.
 * DoStartLevel guards itself with changingLevels, so a second start while one is running does
 * nothing. The rewarded-video handlers are subscribed on each showing, and the first one to fire
 * removes all four.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ChartboostSDK;
using Prime31;
using UnityEngine;

public partial class Game : MonoBehaviour
{
    /// <summary>
    /// Shows the download popup, then waits for a scene whose name contains STORE. It downloads
    /// each missing bundle in turn, polling DownloadManager's static flags until each finishes.
    /// Afterwards it decides success from the files on disk, not from the callback results.
    /// </summary>
    public IEnumerator DoDownloadVoiceOvers()
    {
        yield return new WaitForSeconds(1f);
        // Each name plus the extension below forms both the remote file name passed to
        // DownloadFile and the local file name checked under persistentDataPath.
        string[] bundleNames = new string[] { "VoiceOver_ShadyHype" };
        UILabel status = downloadPopup.transform.FindChild("Status").GetComponent<UILabel>();
        UIProgressBar pBar = downloadPopup.transform.FindChild("Progress").GetComponent<UIProgressBar>();
        string extension = ".voice_android";
        pBar.value = 0f;
        pBar.gameObject.SetActive(true);
        status.text = "Preparing to download...";
        downloadPopup.SetActive(true);
        // Waits frame by frame. The popup was already activated above, so it stays on screen until
        // a scene with "STORE" in its upper-cased name becomes current.
        while (!SceneController.CurrentSceneName.ToUpper().Contains("STORE"))
        {
            yield return new WaitForEndOfFrame();
        }
        yield return new WaitForSeconds(1f);
        int i = 1;
        // Counts bundles that have finished, whether they succeeded or failed, and serves as the
        // whole-number part of the overall progress below.
        float currentProgress = 0f;
        foreach (string bundle in bundleNames)
        {
            // Only presence is checked. A bundle file already on disk is skipped with no size or
            // content check.
            if (!File.Exists(Application.persistentDataPath + "/" + bundle + extension))
            {
                // The download coroutine is started rather than yielded. The loop below waits on
                // DownloadManager.isDownloading instead. The callback increments currentProgress
                // on both outcomes, so the bar moves past a failed bundle too.
                StartCoroutine(DownloadManager.Instance.DownloadFile(MAIN_BUCKET_URL, bundle + extension, (bool success) =>
                {
                    if (!success)
                    {
                        status.text = "Download failed. Try again later.";
                        pBar.value = 0f;
                        currentProgress++;
                    }
                    else
                    {
                        status.text = "Download Complete.";
                        pBar.value = 1f;
                        currentProgress++;
                    }
                }));
                while (DownloadManager.isDownloading)
                {
                    // Overall fraction across all bundles. With one bundle, nothing finished yet
                    // and downloadProgress at 0.4, the bar shows (0 + 0.4) / 1 = 0.4.
                    pBar.value = (currentProgress + DownloadManager.downloadProgress) / bundleNames.Length;
                    status.text = "Downloading Data...";
                    yield return new WaitForEndOfFrame();
                }
                Debug.Log("Download Voice Bundle Finished");
            }
            i++;
        }
        downloadPopup.SetActive(false);
        // Checking the disk again means a bundle fetched in an earlier session still counts, even
        // if nothing was downloaded in this run.
        bool haveAllVoices = true;
        foreach (string bundle in bundleNames)
        {
            if (!File.Exists(Application.persistentDataPath + "/" + bundle + extension))
            {
                haveAllVoices = false;
            }
        }
        if (haveAllVoices)
        {
            // OwnVoiceOver decides whether ToggleVoiceOver sends the player to the store, and
            // HasVoiceOver is the on/off state it switches. Clips are loaded before the option and
            // store displays are refreshed.
            HasVoiceOver = true;
            OwnVoiceOver = true;
            ShadyHypeController.LoadClips();
            Instance.UpdateGenericOptionScreenDisplays();
            Instance.UpdateStorePurchaseButtons();
            ShowSimpleDialog("Shady Hype has been enabled! Enjoy!");
        }
        else
        {
            ShowSimpleDialog("Download failed on one or more required files. Please try downloading again.");
        }
    }

    /// <summary>
    /// Marks the groupID 2 round as owned and force-unlocks every level in that group. It counts
    /// beaten levels across all groups for analytics. The "Purchased &lt;war name&gt;" key lets the
    /// purchase event be logged once, so a repeat call only re-unlocks and rebuilds the level list.
    /// </summary>
    public static void UnlockExtreme()
    {
        PlayerPrefs.SetString("Round 3 Owned", "true");
        int levelsBeaten = 0;
        for (int levelIndex = 0; levelIndex < Levels.Count; levelIndex++)
        {
            if (Levels[levelIndex].groupID == 2)
            {
                ForceUnlockLevel(levelIndex);
            }
            if (DidBeatLevel(levelIndex))
            {
                levelsBeaten++;
            }
        }
        if (PlayerPrefs.GetString("Purchased " + GetWarName(2), "false") == "false")
        {
            PlayerPrefs.SetString("Purchased " + GetWarName(2), "true");
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            // "n0" gives a whole number with group separators, e.g. 1234 becomes "1,234" under an
            // English culture.
            parameters.Add("Levels Beaten At Time of Purchase", levelsBeaten.ToString("n0"));
            FlurryAnalytics.logEvent("Purchased " + GetWarName(2) + " Android", parameters, false);
        }
        ForceRebuildLevelList();
    }

    /// <summary>
    /// Unity's Destroy takes effect at the end of the frame. The old children therefore still exist
    /// while PopulateLevelDisplay adds the new ones in this same frame.
    /// </summary>
    public static void ForceRebuildLevelList()
    {
        foreach (Transform child in Instance.levelContainer)
        {
            Destroy(child.gameObject);
        }
        Instance.PopulateLevelDisplay();
        Instance.RefreshPowerupDisplays();
    }

    /// <summary>
    /// Stored in the sortable ("s") form, which DateTime.Parse reads under any culture, with no kind
    /// marker. When nothing is stored, the offer is available: the earliest date is returned.
    /// </summary>
    public static DateTime StoreCoin50_NextAvailableDate_UTC_ServerTime
    {
        get
        {
            // The literal string "null" is the marker for a key that was never written, and it
            // leads to the MinValue return below.
            string storedDate = PlayerPrefs.GetString("StoreCoin50_NextAvailableDate_UTC_ServerTime", "null");
            if (storedDate != "null")
            {
                // The parsed value has Kind Unspecified. DateTime comparison ignores Kind, so the
                // check against UtcNow in UpdateStorePurchaseButtons treats it as UTC.
                return DateTime.Parse(storedDate);
            }
            return DateTime.MinValue;
        }
        set
        {
            // The "s" format drops fractional seconds, so a stored date comes back truncated to
            // the whole second.
            PlayerPrefs.SetString("StoreCoin50_NextAvailableDate_UTC_ServerTime", value.ToString("s"));
        }
    }

    /// <summary>
    /// Does nothing unless the current scene name contains STORE. Otherwise it labels each store
    /// button OWNED or with a price, using PlayerPrefs flags and the ownership properties. The coin
    /// video buttons read OWNED while on cooldown and GO NOW otherwise.
    /// </summary>
    public void UpdateStorePurchaseButtons()
    {
        if (!SceneController.CurrentSceneName.ToUpper().Contains("STORE"))
        {
            return;
        }
        StoreController.Instance.UpdateShadyHypeButtonState();
        // bool.Parse accepts only "true" or "false" (case-insensitive, surrounding whitespace
        // allowed). Any other stored string throws a FormatException.
        bool coins10OnCooldown = bool.Parse(PlayerPrefs.GetString("StoreCoinReward isOnCoolDown: 10", "false"));
        store_CoinsVideoAdButton_10.GetComponentInChildren<UILabel>().text = coins10OnCooldown ? "OWNED" : "GO NOW";
        bool coins20OnCooldown = bool.Parse(PlayerPrefs.GetString("StoreCoinReward isOnCoolDown: 20", "false"));
        store_CoinsVideoAdButton_20.GetComponentInChildren<UILabel>().text = coins20OnCooldown ? "OWNED" : "GO NOW";
        bool coins30OnCooldown = bool.Parse(PlayerPrefs.GetString("StoreCoinReward isOnCoolDown: 30", "false"));
        store_CoinsVideoAdButton_30.GetComponentInChildren<UILabel>().text = coins30OnCooldown ? "OWNED" : "GO NOW";
        bool coins40OnCooldown = bool.Parse(PlayerPrefs.GetString("StoreCoinReward isOnCoolDown: 40", "false"));
        store_CoinsVideoAdButton_40.GetComponentInChildren<UILabel>().text = coins40OnCooldown ? "OWNED" : "GO NOW";
        // The 50-coin offer uses a stored date instead of a flag. It stays on cooldown until
        // UtcNow reaches that date. With nothing stored the date is MinValue, so the button reads
        // GO NOW.
        bool coins50OnCooldown = !(DateTime.UtcNow >= StoreCoin50_NextAvailableDate_UTC_ServerTime);
        store_CoinsVideoAdButton_50.GetComponentInChildren<UILabel>().text = coins50OnCooldown ? "OWNED" : "GO NOW";
        // With the full game unlocked every purchase reads OWNED. The invincibility and RapGod
        // buttons are null-checked in both branches because they can be unassigned.
        if (FULLGAMEUNLOCKED)
        {
            store_removeAdsButton.GetComponentInChildren<UILabel>().text = "OWNED";
            store_allCharactersUnlockButton.GetComponentInChildren<UILabel>().text = "OWNED";
            store_fullGameUnlockButton.GetComponentInChildren<UILabel>().text = "OWNED";
            store_ThreeLivesForeverUnlockButton.GetComponentInChildren<UILabel>().text = "OWNED";
            store_RoboShooterUnlockButton.GetComponentInChildren<UILabel>().text = "OWNED";
            if (store_InvincibilityUnlockButton != null)
            {
                store_InvincibilityUnlockButton.GetComponentInChildren<UILabel>().text = "OWNED";
            }
            if (store_RapGodUnlockButton != null)
            {
                store_RapGodUnlockButton.GetComponentInChildren<UILabel>().text = "OWNED";
            }
            store_SuperPowerPackUnlockButton.GetComponentInChildren<UILabel>().text = "OWNED";
            store_DoubleUpUnlockButton.GetComponentInChildren<UILabel>().text = "OWNED";
        }
        else
        {
            // Counts characters that are not owned, skipping any whose display name contains "KEN"
            // in any case. A count of zero makes the all-characters button read OWNED even without
            // that purchase.
            int lockedCharacters = 0;
            for (int characterIndex = 0; characterIndex < CharacterLibrary.CharacterList.Count; characterIndex++)
            {
                if (!CharacterOwned(characterIndex) && !CharacterLibrary.CharacterList[characterIndex].displayName.ToUpper().Contains("KEN"))
                {
                    lockedCharacters++;
                }
            }
            store_removeAdsButton.GetComponentInChildren<UILabel>().text = ADS_DISABLED ? "OWNED" : "$1.99";
            store_fullGameUnlockButton.GetComponentInChildren<UILabel>().text = "$9.99";
            store_allCharactersUnlockButton.GetComponentInChildren<UILabel>().text = ALL_CHARACTERS_UNLOCKED || lockedCharacters == 0 ? "OWNED" : "$0.99";
            store_ThreeLivesForeverUnlockButton.GetComponentInChildren<UILabel>().text = THREELIVESFOREVER || FULLGAMEUNLOCKED ? "OWNED" : "$0.99";
            store_RoboShooterUnlockButton.GetComponentInChildren<UILabel>().text = HasRoboShooter ? "OWNED" : "$0.99";
            if (store_InvincibilityUnlockButton != null)
            {
                store_InvincibilityUnlockButton.GetComponentInChildren<UILabel>().text = HasInvincibility ? "OWNED" : "$1.99";
            }
            // Index of the first groupID 3 level. Levels.First throws when no such level exists,
            // so it is only evaluated when enableRG is true; otherwise a fixed constant is used.
            // The RapGod label then also needs the level six places after this start index to be
            // owned.
            int rapGodStartIndex = enableRG ? Levels.IndexOf(Levels.First((Level s) => s.groupID == 3)) : 8675309;
            if (store_RapGodUnlockButton != null)
            {
                store_RapGodUnlockButton.GetComponentInChildren<UILabel>().text = HasRapGodIAP || (PlayerPrefs.GetString("Round 4 Owned", "false") == "true" && LevelOwned(rapGodStartIndex + 6)) ? "OWNED" : "$4.99";
            }
            store_DoubleUpUnlockButton.GetComponentInChildren<UILabel>().text = HasDoubleTroubleIAP ? "OWNED" : "$0.99";
            store_SuperPowerPackUnlockButton.GetComponentInChildren<UILabel>().text = HasSuperPowerPack ? "OWNED" : "$0.99";
            // Applied after the label above, so owning Round 4 with round 3 almost completed
            // forces OWNED even when a price was just chosen.
            if (PlayerPrefs.GetString("Round 4 Owned", "false") == "true" && IsRoundAlmostCompleted(3) && store_RapGodUnlockButton != null)
            {
                store_RapGodUnlockButton.GetComponentInChildren<UILabel>().text = "OWNED";
            }
        }
    }

    /// <summary>
    /// Starts the download coroutine, then closes the confirmation dialog in the same frame.
    /// </summary>
    private void ConfirmDownloadLevelFiles()
    {
        StartCoroutine(DoConfirmDownloadLevelFiles());
        CloseConfirmationDialog();
    }

    /// <summary>
    /// When CorrectLevelIndex maps SelectedLevel to itself, the level starts at once, unless it is
    /// a groupID 3 level other than that group's first. Every other level needs the previous index
    /// beaten or the full game unlocked. Example: with groupID 3 starting at 30, level 31 mapping
    /// to itself falls through and needs level 30 beaten.
    /// </summary>
    private void TryBeginLevel()
    {
        int rapGodStartIndex = enableRG ? Levels.IndexOf(Levels.First((Level s) => s.groupID == 3)) : 8675309;
        if (CorrectLevelIndex(SelectedLevel) == SelectedLevel)
        {
            if (Levels[CorrectLevelIndex(SelectedLevel)].groupID != 3 || SelectedLevel == rapGodStartIndex)
            {
                StartCoroutine(DoStartLevel());
                return;
            }
        }
        Debug.Log("Checking if you beat previous battle?");
        if (DidBeatLevel(SelectedLevel - 1) || FULLGAMEUNLOCKED)
        {
            StartCoroutine(DoStartLevel());
        }
        else
        {
            // The message names the previous level's battleNumber. The dialog's action is
            // CloseConfirmationDialog, so dismissing it only closes it.
            ShowConfirmationDialog("You must win Battle " + Levels[SelectedLevel - 1].battleNumber + " to begin this battle.", "CloseConfirmationDialog", gameObject, null, UIButtonMessage.ArgumentType.None, false);
        }
    }

    /// <summary>
    /// Checks the floors of three consecutive levels starting at the corrected index, so index + 2
    /// must exist in Levels. A floor counts as present when its file exists or its name is FLAT in
    /// any case. Example: floor "Brick Wall" looks for "BrickWall.floor_android" under
    /// persistentDataPath.
    /// </summary>
    public static bool HasThisLevelsFloors()
    {
        string extension = ".floor_android";
        int levelIndex = CorrectLevelIndex(SelectedLevel);
        bool hasFirstFloor = File.Exists(Path.Combine(Application.persistentDataPath, Levels[levelIndex].floor.Replace(" ", string.Empty) + extension)) || Levels[levelIndex].floor.ToUpper() == "FLAT";
        bool hasSecondFloor = File.Exists(Path.Combine(Application.persistentDataPath, Levels[levelIndex + 1].floor.Replace(" ", string.Empty) + extension)) || Levels[levelIndex + 1].floor.ToUpper() == "FLAT";
        bool hasThirdFloor = File.Exists(Path.Combine(Application.persistentDataPath, Levels[levelIndex + 2].floor.Replace(" ", string.Empty) + extension)) || Levels[levelIndex + 2].floor.ToUpper() == "FLAT";
        if (hasFirstFloor && hasSecondFloor && hasThirdFloor)
        {
            return true;
        }
        return false;
    }

    public void StartLevel()
    {
        // Frees unreferenced assets and forces a collection before any bundle checks or level
        // loading begin.
        Resources.UnloadUnusedAssets();
        GC.Collect();
        string levelExtension = ".levelBundle_android";
        string audioExtension = ".audioBundle_android";
        // Levels whose song matches level 0's song pass this test without either bundle being
        // checked.
        if ((BundleManager.Instance.BundleOK(Levels[SelectedLevel].LevelName, levelExtension) && BundleManager.Instance.BundleOK(SongLibrary.Instance.GetFilename(Levels[SelectedLevel].SongID), audioExtension)) || Levels[SelectedLevel].SongID == Levels[0].SongID)
        {
            // groupID 0 levels skip the floor check. Any other group needs all three floors before
            // TryBeginLevel runs.
            if (Levels[SelectedLevel].groupID == 0)
            {
                TryBeginLevel();
            }
            else if (HasThisLevelsFloors())
            {
                Debug.Log("Has the floors at start level. FloorName: " + Levels[SelectedLevel].floor);
                TryBeginLevel();
            }
            else
            {
                Debug.Log("Doesnt has the floors at start level");
                ShowDownloadPrompt();
            }
        }
        else if (Levels[CorrectLevelIndex(SelectedLevel)].groupID == 3 && !DidBeatLevel(CorrectLevelIndex(SelectedLevel) - 1) && Levels[CorrectLevelIndex(SelectedLevel) - 1].groupID == Levels[CorrectLevelIndex(SelectedLevel)].groupID)
        {
            ShowConfirmationDialog("You must win previous battle to play this battle.", "CloseConfirmationDialog", gameObject, null, UIButtonMessage.ArgumentType.None, false);
        }
        else if (Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork && InternetVerifier.Instance.isNetVerified())
        {
            ConfirmDownloadLevelFiles();
        }
        else if (Application.internetReachability != NetworkReachability.NotReachable && InternetVerifier.Instance.isNetVerified())
        {
            ShowDownloadPrompt();
        }
        else
        {
            ShowSimpleDialog("You must have an internet connection to download and play " + SongLibrary.Instance.GetSongName(Levels[CorrectLevelIndex(SelectedLevel)].SongID));
        }
    }

    /// <summary>
    /// Hides the level-end panel either way. If the next level's bundles are missing, it shows a
    /// dialog whose action returns to Level Select. Otherwise it advances SelectedLevel, clears
    /// checkpoint state and calls StartLevel, which runs the full bundle, floor and gating checks
    /// for the new index. Requires SelectedLevel + 1 to be a valid index.
    /// </summary>
    public void StartNextLevel()
    {
        Instance.CloseConfirmationDialog();
        string levelExtension = ".levelBundle_android";
        string audioExtension = ".audioBundle_android";
        bool nextLevelReady = BundleManager.Instance.BundleOK(Levels[SelectedLevel + 1].LevelName, levelExtension) && BundleManager.Instance.BundleOK(SongLibrary.Instance.GetFilename(Levels[SelectedLevel + 1].SongID), audioExtension);
        if (!nextLevelReady)
        {
            gp.HideLevelEndPanel();
            ShowConfirmationDialog("The next level has not been downloaded yet. You will be returned to the menu where you can download the next level.", "ReturnToMenu_FromStartNextLevel", gameObject, null, UIButtonMessage.ArgumentType.None, false);
        }
        else
        {
            gp.HideLevelEndPanel();
            SelectedLevel++;
            // Checkpoint state is cleared here and cleared again in DoStartLevel.
            GamePlay.startAtCheckpoint = -1;
            GamePlay.Instance.ownCheckPoints.Clear();
            Resources.UnloadUnusedAssets();
            GC.Collect();
            StartLevel();
        }
    }

    private void ReturnToMenu_FromStartNextLevel()
    {
        CloseConfirmationDialog();
        sc.ChangeSceneByName("Level Select");
    }

    public void ShowChartboostAd()
    {
        Chartboost.showInterstitial(CBLocation.Default);
    }

    public void ShowChartboostVideoAd()
    {
        ShowChartboostVideoAdWithPopup(0);
    }

    /// <summary>
    /// Returns false for a null or empty list. The index is clamped, so -1 reads level 0 and any
    /// index past the end reads the last level. The key uses the level's levelID, not its position
    /// in the list.
    /// </summary>
    public static bool DidBeatLevel(int index)
    {
        if (Levels == null || Levels.Count == 0)
        {
            return false;
        }
        return bool.Parse(PlayerPrefs.GetString("Beat Level " + Levels[Mathf.Clamp(index, 0, Levels.Count - 1)].levelID, "false"));
    }

    public static bool DidUnlockedBonus()
    {
        return true;
    }

    /// <summary>
    /// With 0, it shows an offer dialog whose confirm action calls this method again with integer
    /// argument 1. With 1, it plays the video. Nothing happens unless a rewarded video is cached at
    /// "After3Plays" (or the game runs in the editor) and CanShowVideoAd is true.
    /// </summary>
    public void ShowChartboostVideoAdWithPopup(int showPopup)
    {
        if (Chartboost.hasRewardedVideo(CBLocation.locationFromName("After3Plays")) || Application.isEditor)
        {
            if (CanShowVideoAd)
            {
                if (showPopup == 0)
                {
                    if (FULLGAMEUNLOCKED || ADS_DISABLED)
                    {
                        // Players with the full game or ads disabled get the extra options note.
                        // The explanation flag is set here, so the one-time notice below is
                        // skipped on the follow-up call.
                        ShowConfirmationDialog("Bonus coin reward from Slim Shady! Watch a short video and earn 10 coins!\n\n(You can disable these video ads in options.)", string.Empty, "ShowChartboostVideoAdWithPopup", gameObject, 1, UIButtonMessage.ArgumentType.Integer, true, -100, true, true);
                        HasSeenAfterPurchaseVideoExplanation = true;
                    }
                    else
                    {
                        ShowConfirmationDialog("Bonus coin reward from Slim Shady! Watch a short video and earn 10 coins!", string.Empty, "ShowChartboostVideoAdWithPopup", gameObject, 1, UIButtonMessage.ArgumentType.Integer, true, -100, true, true);
                    }
                    return;
                }
                // The one-time notice's action is ShowChartboostVideoAd, which re-enters this
                // method with 0 and shows the offer dialog.
                if (FULLGAMEUNLOCKED || ADS_DISABLED)
                {
                    if (!HasSeenAfterPurchaseVideoExplanation)
                    {
                        HasSeenAfterPurchaseVideoExplanation = true;
                        ShowConfirmationDialog("You can now disable this video ad in the Options menu or watch the videos to earn more coins.", "ShowChartboostVideoAd", gameObject, null, UIButtonMessage.ArgumentType.None, false);
                        return;
                    }
                }
                CloseConfirmationDialog();
                // All three handlers are declared as null first. A lambda cannot refer to itself
                // in its own initializer, and each handler must unsubscribe all of them.
                Action<CBLocation, int> handleRewardVideoCompleted = null;
                Action<CBLocation, CBImpressionError> handleRewardVideoFailed = null;
                Action<CBLocation> handleRewardClose = null;
                handleRewardVideoCompleted = (CBLocation location, int rewardAmount) =>
                {
                    if (!SceneController.CurrentSceneName.ToUpper().Contains("GAMEPLAY"))
                    {
                        AudioManager.Instance.UnMuteMusic();
                    }
                    Chartboost.didCompleteRewardedVideo -= handleRewardVideoCompleted;
                    Chartboost.didFailToLoadRewardedVideo -= handleRewardVideoFailed;
                    Chartboost.didDismissRewardedVideo -= handleRewardClose;
                    Chartboost.didCloseRewardedVideo -= handleRewardClose;
                    // The coin count shown and added comes from Chartboost's rewardAmount, not
                    // from the 10 quoted in the offer text.
                    ShowConfirmationDialog(string.Format("Thanks for watching. You now have {0} more coins!", rewardAmount), string.Empty, "CloseConfirmationDialog", gameObject, null, UIButtonMessage.ArgumentType.None, false, -100, true, true);
                    AudioManager.Instance.PlaySound(AudioManager.Sounds.Coin);
                    Coins += rewardAmount;
                    Dictionary<string, string> parameters = new Dictionary<string, string>();
                    parameters.Add("Reward Video Event Name", "After3Plays");
                    parameters.Add("Internet Availablility at Failure", Application.internetReachability.ToString());
                    parameters.Add("Device Type", SystemInfo.deviceType.ToString());
                    FlurryAnalytics.logEvent("Chartboost Ad Reward Given", parameters, false);
                };
                handleRewardVideoFailed = (CBLocation location, CBImpressionError error) =>
                {
                    if (!SceneController.CurrentSceneName.ToUpper().Contains("GAMEPLAY"))
                    {
                        AudioManager.Instance.UnMuteMusic();
                    }
                    Chartboost.didFailToLoadRewardedVideo -= handleRewardVideoFailed;
                    Chartboost.didCompleteRewardedVideo -= handleRewardVideoCompleted;
                    Chartboost.didDismissRewardedVideo -= handleRewardClose;
                    Chartboost.didCloseRewardedVideo -= handleRewardClose;
                    Dictionary<string, string> parameters = new Dictionary<string, string>();
                    parameters.Add("Reward Video Event Name", "After3Plays");
                    parameters.Add("Internet Availablility at Failure", Application.internetReachability.ToString());
                    parameters.Add("Device Type", SystemInfo.deviceType.ToString());
                    FlurryAnalytics.logEvent("Chartboost Ad Failed", parameters, false);
                    Debug.LogError("Chartboost Error: " + error.ToString());
                };
                // One handler serves both the dismiss and close events. Whichever of the four
                // handlers fires first removes them all, so only one outcome is handled per
                // showing.
                handleRewardClose = (CBLocation location) =>
                {
                    if (!SceneController.CurrentSceneName.ToUpper().Contains("GAMEPLAY"))
                    {
                        AudioManager.Instance.UnMuteMusic();
                    }
                    Chartboost.didFailToLoadRewardedVideo -= handleRewardVideoFailed;
                    Chartboost.didCompleteRewardedVideo -= handleRewardVideoCompleted;
                    Chartboost.didDismissRewardedVideo -= handleRewardClose;
                    Chartboost.didCloseRewardedVideo -= handleRewardClose;
                    Dictionary<string, string> parameters = new Dictionary<string, string>();
                    parameters.Add("Reward Video Event Name", "After3Plays");
                    parameters.Add("Internet Availablility at Failure", Application.internetReachability.ToString());
                    parameters.Add("Device Type", SystemInfo.deviceType.ToString());
                    FlurryAnalytics.logEvent("Chartboost Ad Closed/Dismiss", parameters, false);
                };
                // Handlers are attached before showRewardedVideo, so events raised during or after
                // the call reach them. Music is muted here, and each handler unmutes it unless the
                // current scene is gameplay.
                Chartboost.didDismissRewardedVideo += handleRewardClose;
                Chartboost.didCloseRewardedVideo += handleRewardClose;
                Chartboost.didFailToLoadRewardedVideo += handleRewardVideoFailed;
                Chartboost.didCompleteRewardedVideo += handleRewardVideoCompleted;
                AudioManager.Instance.MuteMusic();
                Chartboost.showRewardedVideo(CBLocation.locationFromName("After3Plays"));
            }
            else
            {
                Debug.Log("Not showing chartboost video because CanShowVideoAd == false");
            }
        }
        else
        {
            // Reached when no rewarded video is cached outside the editor. It only logs analytics
            // and a debug line and shows no dialog.
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("Reward Video Event Name", "After3Plays");
            parameters.Add("Internet Availablility at Failure", Application.internetReachability.ToString());
            parameters.Add("Device Type", SystemInfo.deviceType.ToString());
            FlurryAnalytics.logEvent("Chartboost Ad Failed (Not Cached)", parameters, false);
            Debug.Log("Chartboost did not have a rewardedVideo cached.");
        }
    }

    /// <summary>
    /// Refuses to run while changingLevels is set and clears it only at the very end. It resets
    /// checkpoint and life state, shows the Loading scene with a timed bar, loads gameplay,
    /// switches to the Gameplay scene, then may show the tutorial and logs the song played.
    /// </summary>
    private IEnumerator DoStartLevel()
    {
        if (changingLevels)
        {
            Debug.Log("Cannot start a level while waiting for it to finish changing.");
            yield break;
        }
        changingLevels = true;
        loadingBar.value = 0f;
        SetLoadingScreenCoinRewardText();
        if (sc == null)
        {
            sc = GetComponent<SceneController>();
        }
        loadingRoundLabel.text = GetWarName();
        string part = string.Empty;
        // Only groups 0 and 1 get a part suffix, chosen from the offset from the corrected index.
        // Example: corrected index 6 with SelectedLevel 7 gives " (Part 2)".
        if (Levels[SelectedLevel].groupID <= 1)
        {
            if (SelectedLevel == CorrectLevelIndex(SelectedLevel))
            {
                part = " (Part 1)";
            }
            else if (SelectedLevel == CorrectLevelIndex(SelectedLevel) + 1)
            {
                part = " (Part 2)";
            }
            else if (SelectedLevel == CorrectLevelIndex(SelectedLevel) + 2)
            {
                part = " (Part 3)";
            }
        }
        GamePlay.Instance.checkPoints.Clear();
        GamePlay.Instance.checkpointList.Clear();
        GamePlay.Instance.currCheckpoint = null;
        GamePlay.Instance.ownCheckPoints.Clear();
        GamePlay.livesPurchased = 0;
        GamePlay.livesAtCheckpoint = 1;
        GamePlay.startAtCheckpoint = -1;
        loadingArtistAndSongName.text = SongLibrary.Instance.GetSongAndArtistName(Levels[SelectedLevel].SongID).ToUpper() + part;
        sc.ChangeSceneByName("Loading");
        ShadyHypeController.Instance.PlaySound("SHPlay", 0f);
        Chartboost.cacheRewardedVideo(CBLocation.locationFromName("After3Plays"));
        // Destroys the AdMob banner when the player owns the round purchase that matches the
        // level's groupID, from 0 for Round 1 through 3 for RapGod.
        if ((HasRound1IAP && Levels[CorrectLevelIndex(SelectedLevel)].groupID == 0) || (HasRound2IAP && Levels[CorrectLevelIndex(SelectedLevel)].groupID == 1) || (HasRound3IAP && Levels[CorrectLevelIndex(SelectedLevel)].groupID == 2) || (HasRapGodIAP && Levels[CorrectLevelIndex(SelectedLevel)].groupID == 3))
        {
            AdMobAndroid.destroyBanner();
        }
        yield return new WaitForSeconds(1f);
        float t = 0f;
        float duration = 3f;
        // A timed 3-second fill not tied to any load progress. At t = 1.5 the bar reads 0.5. The
        // last frame can leave t just short of 3, so the bar is set to 1 afterwards.
        while (t < duration)
        {
            loadingBar.value = Mathf.Lerp(0f, 1f, t / duration);
            t += Time.deltaTime;
            yield return null;
        }
        loadingBar.value = 1f;
        yield return new WaitForSeconds(1f);
        if (gp == null)
        {
            gp = GetComponent<GamePlay>();
        }
        // Subscribers are told the starting index before the music clip is cleared and gp.Load
        // runs.
        if (LevelStarted != null)
        {
            LevelStarted(SelectedLevel);
        }
        GamePlay.MusicPlayer.clip = null;
        GamePlay.loadedMusicClip = null;
        Debug.Log("Starting level...");
        gp.Load();
        Debug.Log("Starting level...");
        sc.ChangeSceneByName("Gameplay");
        yield return new WaitForSeconds(0.5f);
        if (ShouldShowTutorial())
        {
            ShowTutorialVideo();
        }
        // Both branches build the same "song - R<group+1> L<part>" string and differ only in event
        // name. Example: groupID 1 at corrected index + 2 gives "<song> - R2 L3". An index outside
        // the three parts gives "L?".
        if (IsInvincible)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            string levelIndex = "L?";
            if (CorrectLevelIndex(SelectedLevel) == SelectedLevel)
            {
                levelIndex = "L1";
            }
            else if (CorrectLevelIndex(SelectedLevel) + 1 == SelectedLevel)
            {
                levelIndex = "L2";
            }
            else if (CorrectLevelIndex(SelectedLevel) + 2 == SelectedLevel)
            {
                levelIndex = "L3";
            }
            parameters.Add("Song Details", string.Format("{0} - {1} {2}", SongLibrary.Instance.GetSongName(Levels[SelectedLevel].SongID), "R" + (Levels[SelectedLevel].groupID + 1).ToString(), levelIndex));
            FlurryAnalytics.logEvent("Song Played (KEN MODE)", parameters, false);
        }
        else
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            string levelIndex = "L?";
            if (CorrectLevelIndex(SelectedLevel) == SelectedLevel)
            {
                levelIndex = "L1";
            }
            else if (CorrectLevelIndex(SelectedLevel) + 1 == SelectedLevel)
            {
                levelIndex = "L2";
            }
            else if (CorrectLevelIndex(SelectedLevel) + 2 == SelectedLevel)
            {
                levelIndex = "L3";
            }
            parameters.Add("Song Details", string.Format("{0} - {1} {2}", SongLibrary.Instance.GetSongName(Levels[SelectedLevel].SongID), "R" + (Levels[SelectedLevel].groupID + 1).ToString(), levelIndex));
            FlurryAnalytics.logEvent("Song Played", parameters, false);
        }
        changingLevels = false;
    }

    /// <summary>
    /// Uses the first-win reward until the "Level Coin Reward Given-&lt;levelID&gt;" key reads
    /// other than "false", and the replay reward after that. A reward of zero hides the label.
    /// </summary>
    private void SetLoadingScreenCoinRewardText()
    {
        int coinReward = 0;
        if (PlayerPrefs.GetString("Level Coin Reward Given-" + Levels[SelectedLevel].levelID, "false") == "false")
        {
            coinReward = Levels[SelectedLevel].firstWinCoinReward;
        }
        else
        {
            coinReward = Levels[SelectedLevel].replayWinCoinReward;
        }
        string bonusMultiplier = string.Empty;
        // groupID 3 picks the multiplier from battleNumber: 4 to 6 give x2, 7 to 9 give x3, others
        // none. Other groups use the position within the three parts, so a Part 1 level has no
        // multiplier.
        if (Levels[SelectedLevel].groupID == 3)
        {
            if (Levels[SelectedLevel].battleNumber == "4" || Levels[SelectedLevel].battleNumber == "5" || Levels[SelectedLevel].battleNumber == "6")
            {
                bonusMultiplier = "x2 ";
            }
            else if (Levels[SelectedLevel].battleNumber == "7" || Levels[SelectedLevel].battleNumber == "8" || Levels[SelectedLevel].battleNumber == "9")
            {
                bonusMultiplier = "x3 ";
            }
        }
        else if (CorrectLevelIndex(SelectedLevel) + 1 == SelectedLevel)
        {
            bonusMultiplier = "x2 ";
        }
        else if (CorrectLevelIndex(SelectedLevel) + 2 == SelectedLevel)
        {
            bonusMultiplier = "x3 ";
        }
        if (coinReward > 0)
        {
            loadingMessageLabel.gameObject.SetActive(true);
            // Example: battle "5", reward 100, multiplier "x2 " gives "Win Battle 5 and earn 100
            // coins plus x2 bonus coins!".
            loadingMessageLabel.text = string.Format("Win Battle {0} and earn {1} coins plus {2}bonus coins!", Levels[SelectedLevel].battleNumber, coinReward.ToString("n0"), bonusMultiplier);
        }
        else
        {
            loadingMessageLabel.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Enabling goes through a confirmation dialog whose action is EnableExplicitLyrics. Disabling
    /// takes effect at once. Both paths log the current scene name.
    /// </summary>
    public void ToggleExplicitLyrics()
    {
        if (!EXPLICIT_MODE)
        {
            ShowConfirmationDialog("Are you sure you want to enable Explicit Lyrics? This content is not suitable for children.", "EnableExplicitLyrics", gameObject, null, UIButtonMessage.ArgumentType.None, true);
        }
        else
        {
            EXPLICIT_MODE = false;
            UpdateGenericOptionScreenDisplays();
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("Screen When Disabled", SceneController.CurrentSceneName);
            FlurryAnalytics.logEvent("Explicit Lyrics Disabled (Android)", parameters, false);
        }
    }

    private void EnableExplicitLyrics()
    {
        EXPLICIT_MODE = true;
        CloseConfirmationDialog();
        UpdateGenericOptionScreenDisplays();
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters.Add("Screen When Enabled", SceneController.CurrentSceneName);
        FlurryAnalytics.logEvent("Explicit Lyrics Enabled (Android)", parameters, false);
    }

    private void ToStore()
    {
        CloseConfirmationDialog();
        sc.ChangeSceneByName("Store");
    }

    public void ToggleRoboShooter()
    {
        IsRoboShooterEnabled = !IsRoboShooterEnabled;
        UpdateRoboShooterOptionsButton();
    }

    /// <summary>
    /// The label names the action, not the state: DISABLE while enabled. The entry is hidden unless
    /// RoboShooter is owned. The parent UIGrid is flagged to reposition and enabled so the list
    /// re-lays out around a shown or hidden entry.
    /// </summary>
    private void UpdateRoboShooterOptionsButton()
    {
        options_RoboShooterButtonLabel.text = IsRoboShooterEnabled ? "DISABLE" : "ENABLE";
        options_RoboShooterOptionsEntry.SetActive(HasRoboShooter);
        options_RoboShooterOptionsEntry.transform.parent.gameObject.GetComponent<UIGrid>().repositionNow = true;
        options_RoboShooterOptionsEntry.transform.parent.gameObject.GetComponent<UIGrid>().enabled = true;
    }

    /// <summary>
    /// Without ownership it offers to open the store. Otherwise it asks to disable or enable
    /// depending on HasVoiceOver. Each confirm action is a method invoked by name on this game
    /// object.
    /// </summary>
    public void ToggleVoiceOver()
    {
        if (!OwnVoiceOver)
        {
            ShowConfirmationDialog("You must get this FREE Eminem game dialog from the Shop page.  Go to Shop page now?", "ToStore", gameObject, null, UIButtonMessage.ArgumentType.None, true);
        }
        else if (HasVoiceOver)
        {
            ShowConfirmationDialog("Disable Eminem's dialog during the game?", "DisableVoiceOver", gameObject, null, UIButtonMessage.ArgumentType.None, true);
        }
        else
        {
            ShowConfirmationDialog("Enable Eminem's dialog during the game?", "EnableVoiceOver", gameObject, null, UIButtonMessage.ArgumentType.None, true);
        }
    }

    public void EnableVoiceOverOption()
    {
        StoreController.Instance.EnableVoiceOverOption(voiceOverOption);
    }
}
