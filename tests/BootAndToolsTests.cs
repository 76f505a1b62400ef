/*
 * Tests that drive the game in one process through GameRun and check boot, screen changes,
 * downloads, pause and quit, notifications and the developer tools. Each test builds a GameRun,
 * which wipes its data folder and PlayerPrefs and runs the optional seed before the host starts.
 * It then boots with a ten-second wait and sends host command lines with Do, which returns only
 * what the game logged during those lines. Assertions read scene names, PlayerPrefs, files in
 * DataDir and private fields, which the static import of GameRun lets tests read with an
 * unqualified Field call.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Prime31;
using UnityEngine;
using Xunit;
using static GameRun;

/// <summary>Jobs 1.2-1.5 (switches, screens, downloads, pause/quit), 13 (notifications) and 15 (developer tools).</summary>
public class BootAndToolsTests
{
    // A click on a dev panel button (the panel must be open).
    static string Tool(GameRun run, string name) => run.Do($"send \"Dev Screen/Tools/{name}/(blank) child 0\" OnClick");

    /// <summary>
    /// Returns null when the dialog object is not in the scene, because Find returns null and the
    /// ?. stops there; the L-key test relies on this to see that no dialog is left.
    /// </summary>
    static string DialogText() => GameObject.Find("Dialogs/Confirmation Dialog/Dialog Text")?.GetComponent<UILabel>().text;

    // The texts of the dialogs showing and queued.
    static string[] Dialogs() => Field<System.Collections.IEnumerable>(Game.Instance, "dialogStack").Cast<Game.CustomConfirmationDialog>().Select(d => d.text).ToArray();

    // Empties the dialog queue (Level Select queues its own offers) and closes the dialog showing.
    static void DropDialogs(GameRun run)
    {
        // The same static queue that Dialogs reads as an IEnumerable is cleared here through
        // IList, before the close, so that closing the current dialog has no queued offer behind
        // it.
        Field<System.Collections.IList>(Game.Instance, "dialogStack").Clear();
        run.Do("send Game CloseConfirmationDialog");
    }

    /// <summary>
    /// The name of the AudioManager's current clip, or null when no clip is set; tests only check
    /// that it contains a word such as intro or menu.
    /// </summary>
    static string MusicClip() => GameObject.Find("AudioManager").GetComponent<AudioSource>().clip?.name;

    // Level 0 (the shipped song) from Level Select into a running battle.
    static void StartFirstBattle(GameRun run)
    {
        // Index 0 selects the first entry of Game.Levels, and the 8-second wait gives the scene
        // change and battle start time to finish before GameInProgress is checked.
        run.Do("send Game ChangeSceneByName Level Select", "wait 2", "send Game ChangeLevel 0", "send Game StartLevel", "wait 8");
        Assert.True(GamePlay.GameInProgress);
    }

    [Fact]
    public void OfflineBootPrefersTheSavedCatalogsOverTheShippedOnes()
    {
        // A pair saved by an earlier update that holds only the first song.
        using var run = new GameRun("boot-saved", offline: true, seed: () =>
        {
            // The shipped catalogs sit under Data/assets next to the test binaries; the seed runs
            // before Host.Start, so these copies are already in the data folder when the game
            // boots.
            string shipped = Path.Combine(AppContext.BaseDirectory, "Data", "assets");
            Directory.CreateDirectory(Player.PersistentDataPath);
            File.Copy(Path.Combine(shipped, "SongLibrary3.json"), Path.Combine(Player.PersistentDataPath, "SongLibrary3.json"));
            // Trimming the Levels array to its first three entries leaves a saved catalog with
            // three levels, so the expected IDs 1, 2 and 3 prove it was loaded instead of the
            // shipped catalog, which offline gives nine levels.
            var levels = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(Path.Combine(shipped, "Levels3.library")));
            var list = (Newtonsoft.Json.Linq.JArray)levels["Levels"];
            while (list.Count > 3) list.RemoveAt(3);
            File.WriteAllText(Path.Combine(Player.PersistentDataPath, "Levels3.library"), levels.ToString());
        });
        run.Boot();
        Assert.Equal(new[] { 1, 2, 3 }, Game.Levels.Select(l => l.levelID));
    }

    [Fact]
    public void TheBelowMinSpecDialogQueuedAtStartShows()
    {
        // Set before the host starts, so the flag is already present when the game starts.
        using var run = new GameRun("min-spec", seed: () => PlayerPrefs.SetString("Below Minimum Spec", "true"));
        run.Do("wait 1");
        Assert.StartsWith("This device is below min spec.", DialogText());
    }

    [Fact]
    public void RemoteSwitchesTurnFeaturesOnButNeverOff()
    {
        // The server says: no iAds, voice-overs on, Rap God and Ken Mode off.
        using var run = new GameRun("switches", seed: () => { PlayerPrefs.SetString("Allow RapGod", "True"); PlayerPrefs.SetString("Use iAds", "True"); });
        // Boot returns everything logged while booting, so the store message can be checked as
        // absent.
        string log = run.Boot();
        Assert.Equal("True", PlayerPrefs.GetString("VoiceOversActivatedOnServer"));
        Assert.Equal("False", PlayerPrefs.GetString("Use iAds"));
        // A switch already on stays on, so the Rap God store item is kept and its credits are shown.
        Assert.Equal("True", PlayerPrefs.GetString("Allow RapGod"));
        Assert.DoesNotContain("Destroying Rap God from the store.", log);
        // The credits label is a private field of Game, read through reflection.
        Assert.Equal("Updated. Music: Test Artist, Second Artist", Field<UILabel>(Game.Instance, "creditsLabel").text);
        Assert.False(Game.enableKM);
    }

    [Fact]
    public void ScreenChangesFadeKeepABackTrailAndSwitchMusic()
    {
        using var run = new GameRun("screens");
        // At two seconds the game is still on Splash; Boot then waits ten more seconds to reach
        // Title.
        Assert.Contains("screen: Splash", run.Do("wait 2", "screen"));
        run.Boot();
        Assert.Equal("Title", SceneController.CurrentSceneName);
        Assert.Contains("intro", MusicClip());
        // A change asked for during the fade is dropped.
        run.Do("send Game ChangeSceneByName Level Select", "wait 0.2", "send Game ChangeSceneByName Store", "wait 1.5");
        Assert.Equal("Level Select", SceneController.CurrentSceneName);
        Assert.Contains("menu", MusicClip());
        run.Do("send Game ChangeSceneByName Character Select", "wait 1.5");
        Assert.Equal("Character Select", SceneController.CurrentSceneName);
        // Back follows the trail: Title, Level Select, Character Select; a second Back during the fade is dropped.
        Assert.Contains("screen: Level Select\n", run.Do("send Game PreviousScene", "wait 0.2", "send Game PreviousScene", "wait 1.5", "screen"));
        // One more Back, after the fade, reaches the start of the trail.
        run.Do("send Game PreviousScene", "wait 1.5");
        Assert.Equal("Title", SceneController.CurrentSceneName);
    }

    [Fact]
    public void PanelsAndPopupsStayHiddenUntilTheCodeShowsThem()
    {
        using var run = new GameRun("panels");
        run.Boot();
        // Each field name is passed as the assert message, so a failure names the object that was
        // left active.
        foreach (string field in new[] { "rateDialog", "volumeDialog", "downloadPopup", "FBDIALOG" })
            Assert.False(Field<GameObject>(Game.Instance, field).activeSelf, field);
        // This field holds a UIPanel and not a GameObject, so its gameObject is checked.
        Assert.False(Field<UIPanel>(Game.Instance, "theFuckingBragWindow").gameObject.activeSelf);
        foreach (string field in new[] { "medalEarnedPanel", "medalCompletedContainer", "breakPopup", "activeBreakPopup", "pauseMenuPanel", "gameOver_ButtonConfiguration3" })
            Assert.False(Field<GameObject>(GamePlay.Instance, field).activeSelf, field);
    }

    [Fact]
    public void RoundTwoSongDownloadsItsBundlesAndFloorThenStarts()
    {
        using var run = new GameRun("download");
        run.Boot();
        // Level index 6 is the battle whose files are Level07, song03, Atlas02 and the round's
        // Floor02, which the assertions below expect to exist.
        run.Do("send Game ChangeSceneByName Level Select", "wait 2", "send Game ChangeLevel 6", "send Game StartLevel", "wait 8");
        GameObject popup = Field<GameObject>(Game.Instance, "downloadPopup");
        foreach (string file in new[] { "Level07.levelBundle_android", "song03.audioBundle_android", "Atlas02.atlasBundle_android", "Floor02.floor_android" })
            Assert.True(File.Exists(Path.Combine(run.DataDir, file)), file);
        // Only the selected battle's bundles and its round's floors are fetched.
        Assert.False(File.Exists(Path.Combine(run.DataDir, "Level08.levelBundle_android")));
        Assert.False(popup.activeSelf);
        // The popup is hidden once done, but its Status label keeps the last text it showed.
        Assert.Equal("Download Complete.", popup.transform.FindChild("Status").GetComponent<UILabel>().text);
        Assert.Equal("Gameplay", SceneController.CurrentSceneName);
        Assert.NotNull(Field<GameObject>(GamePlay.Instance, "currentFloor"));
    }

    [Fact]
    public void ARoundWhoseFloorIsMissingAsksBeforeFetchingIt()
    {
        // The battle's bundles are on the device already; its floor is not.
        using var run = new GameRun("download-floor", seed: () =>
        {
            Directory.CreateDirectory(Player.PersistentDataPath);
            // Copies three bundles from the local copy of the content server into the data folder
            // before boot, leaving out the floor so only it is missing.
            foreach (string file in new[] { "Level07.levelBundle_android", "song03.audioBundle_android", "Atlas02.atlasBundle_android" })
                File.Copy(Path.Combine(AppContext.BaseDirectory, "www", "media.example", "SWBundles2", file), Path.Combine(Player.PersistentDataPath, file));
        });
        run.Boot();
        run.Do("send Game ChangeSceneByName Level Select", "wait 2");
        // Clears the offers that Level Select queues, so the next dialog shown is the download
        // question.
        DropDialogs(run);
        run.Do("send Game ChangeLevel 6", "send Game StartLevel", "wait 1");
        Assert.Equal("Download Round Two now?", DialogText());
        Assert.False(File.Exists(Path.Combine(run.DataDir, "Floor02.floor_android")));
        // Clicking OK starts the floor fetch; 8 seconds covers the download and the start of the
        // battle.
        run.Do("send Dialog OK OnClick", "wait 8");
        Assert.True(File.Exists(Path.Combine(run.DataDir, "Floor02.floor_android")));
        Assert.Equal("Gameplay", SceneController.CurrentSceneName);
    }

    [Fact]
    public void ContentDownloadNeedsTheNetworkAndReportsFailedFiles()
    {
        // The offline run is disposed, which quits and stops the host, before the second run
        // starts its own host.
        using (var offline = new GameRun("download-offline", offline: true))
        {
            offline.Boot();
            offline.Do("send Game ChangeSceneByName Level Select", "wait 2", "send Game ChangeLevel 6", "send Game StartLevel", "wait 0.1");
            // Dialogs reads both the dialog showing and the ones queued, so the message is found
            // even if another dialog is in front.
            Assert.Contains("You must have an internet connection to download and play Round Two", Dialogs());
        }
        // MAIN_BUCKET_URL is static, so it is restored in finally, or later tests would keep
        // pointing at the empty bucket.
        string bucket = Game.MAIN_BUCKET_URL;
        try
        {
            using var run = new GameRun("download-missing");
            run.Boot();
            // A bucket without the files: every download fails, the battle does not start.
            Game.MAIN_BUCKET_URL = "https://media.example/Nothing/";
            run.Do("send Game ChangeSceneByName Level Select", "wait 2", "send Game ChangeLevel 6", "send Game StartLevel", "wait 3");
            Assert.Contains("Download failed on one or more required files. Please try downloading again.", Dialogs());
            Assert.Equal("Download Failed. Try again later.", Field<GameObject>(Game.Instance, "downloadPopup").transform.FindChild("Status").GetComponent<UILabel>().text);
            Assert.Equal("Level Select", SceneController.CurrentSceneName);
            // After the failed downloads no bundle file is left in the data folder.
            Assert.False(File.Exists(Path.Combine(run.DataDir, "Level07.levelBundle_android")));
        }
        finally { Game.MAIN_BUCKET_URL = bucket; }
    }

    [Fact]
    public void ResumeOnLevelSelectChecksTheLoginDayAndQuitSchedulesAReminder()
    {
        using var run = new GameRun("pause");
        run.Boot();
        // A day number counted from DateTime.MinValue, so yesterday's value is exactly one less
        // than today's.
        int yesterday = (DateTime.Today.AddDays(-1) - DateTime.MinValue).Days;
        // On Title a resume checks nothing.
        PlayerPrefs.SetInt("LastLoginDay", yesterday);
        // A pause and resume while on Title must leave LastLoginDay at yesterday.
        Player.Pause(true);
        Player.Pause(false);
        Assert.Equal(yesterday, PlayerPrefs.GetInt("LastLoginDay"));
        run.Do("send Game ChangeSceneByName Level Select", "wait 2");
        PlayerPrefs.SetInt("LastLoginDay", yesterday);
        // With the last login yesterday and a streak of 2, a resume on Level Select must set
        // LastLoginDay to today and raise the streak to 3.
        PlayerPrefs.SetInt("ConsecutiveLoginDays", 2);
        Player.Pause(true);
        Player.Pause(false);
        Assert.Equal((DateTime.Today - DateTime.MinValue).Days, PlayerPrefs.GetInt("LastLoginDay"));
        Assert.Equal(3, PlayerPrefs.GetInt("ConsecutiveLoginDays"));
        // Quitting schedules the come-back reminder for a day later.
        run.Do("quit");
        var reminder = EtceteraAndroid.ScheduledNotifications.Last();
        // 86400 seconds is 24 hours.
        Assert.Equal((86400L, "Shady Wars - Come back", "shady-wars-comeback"), (reminder.secondsFromNow, reminder.title, reminder.extraData));
    }

    [Fact]
    public void TheStoreCoinOfferSchedulesALocalReminder()
    {
        using var run = new GameRun("reminders");
        run.Boot();
        // Counting first and then taking Single of the rest asserts that the two commands added
        // exactly one notification.
        int before = EtceteraAndroid.ScheduledNotifications.Count;
        // Only the 50-coin offer has a reminder to register; another name schedules nothing.
        run.Do("send Game DoRegisterForNotifications StoreCoin10", "send Game DoRegisterForNotifications StoreCoin50");
        var added = EtceteraAndroid.ScheduledNotifications.Skip(before).Single();
        // 1800 seconds is 30 minutes.
        Assert.Equal((1800L, "Get 50 FREE coins now!", "shady-wars-fifty-coins"), (added.secondsFromNow, added.subtitle, added.extraData));
    }

    [Fact]
    public void PushRegistersAndArrivesAndADueNotificationIsReceivedAtTheNextStart()
    {
        using var run = new GameRun("push");
        // The 10-second wait lets the game register for push and log its token before the push
        // command delivers the payload.
        string log = run.Do("wait 10", "push {\"title\":\"New songs\"}");
        Assert.Contains("Received token: \nlocal-push-token", log);
        Assert.Contains("Received push notificaiton: \n{\"title\":\"New songs\"}", log);
        // Due at once, but seen only when the game next starts (as when the player opens it from the notification);
        // the come-back reminder that quitting schedules is a day away.
        EtceteraAndroid.scheduleNotification(new AndroidNotificationConfiguration(0, "Shady Wars", "Come back", "Come back") { extraData = "due-reminder" });
        // Restart quits, which schedules the day-away reminder, then boots again on the same data
        // folder; only the notification already due is reported.
        log = run.Restart();
        Assert.Contains("Got Notification due-reminder", log);
        Assert.DoesNotContain("Got Notification shady-wars-comeback", log);
    }

    [Fact]
    public void DevPanelHasAButtonPerToolAndPausesABattle()
    {
        using var run = new GameRun("devpanel");
        run.Boot();
        // Before ShowDevTools only the button exists; the panel is built when it is shown.
        Assert.True(GameObject.Find("Dev Button") != null && GameObject.Find("Dev Screen") == null);
        run.Do("send GameDevToolsGUI ShowDevTools");
        Transform tools = GameObject.Find("Dev Screen/Tools").transform;
        var names = Enumerable.Range(0, tools.childCount).Select(i => tools.GetChild(i).name).ToList();
        // AddCoins(int) takes an argument the click cannot give, so it has no button.
        var expected = new[] { "ResetAll", "ExploreAudioFiles", "ShowDialogWithoutButtons", "ShowDialogWithButtons", "CloseDialog", "ScanSingleNewMedia", "ResetLastTweet", "ForceStressCondition", "ResetStressCondition", "ForceEventsCollected", "ForceUnexpectedReward", "ActivateHyperBlast", "ActivateLazer", "ActivateMonsterBullet", "ClearAllButLastLevelOfRound1", "ClearAllButLastLevelOfRound2", "ClearAllButLastLevelOfRound3", "AddNewSongsToRapStar", "FakeBuyRapStarIAP", "CompleteAllRapBabySongs", "ResetCoins", "ChangeMusicPitch", "UnlockFullGame", "EnlargePlayerCollider", "ResetPlayerCollider", "SpeedUpGame", "SlowDownGame", "ResetGameSpeed", "DropCoin", "AddLives", "ResetLives", "AddBullets", "BeatGame", "BeatGameWithOneLife", "BeatLevel", "BeatLevelInKenMode", "BeatLevelWithOnlyOneLife", "BeatAllThreeLevels", "UnBeatLevel", "BeatAllLevels", "UnlockLevel", "UnlockPhenomenal", "UnlockPhenomenalRound2", "UnlockExtreme", "EnableVoiceOver", "DisableVoiceOver" };
        // Both lists are sorted, so the button order does not matter, only that each tool has
        // exactly one button.
        Assert.Equal(expected.OrderBy(n => n), names.OrderBy(n => n));
        // The button label is the method name with spaces put between its words.
        Assert.Equal("Beat Level In Ken Mode", GameObject.Find("Dev Screen/Tools/BeatLevelInKenMode/(blank) child 0").GetComponent<UILabel>().text);
        run.Do("send GameDevToolsGUI HideDevTools");

        StartFirstBattle(run);
        run.Do("send GameDevToolsGUI ShowDevTools");
        // Opening the panel during a battle pauses it; hiding it and waiting 4 seconds resumes
        // play.
        Assert.True(Game.Paused);
        run.Do("send GameDevToolsGUI HideDevTools", "wait 4");
        Assert.False(Game.Paused);
    }

    [Fact]
    public void DevToolsChangeTheSaveAndTheBattle()
    {
        // Seeding 300 coins makes ResetCoins' result of 0 a visible change.
        using var run = new GameRun("devtools", seed: () => PlayerPrefs.SetInt("Coins", 300));
        run.Boot();
        StartFirstBattle(run);
        run.Do("send GameDevToolsGUI ShowDevTools");
        Tool(run, "ResetCoins");
        Assert.Equal(0, Game.Coins);
        Tool(run, "BeatLevel");
        Assert.Equal("true", PlayerPrefs.GetString("Beat Level 1"));
        Tool(run, "UnlockFullGame");
        Assert.True(Game.FULLGAMEUNLOCKED);
        Assert.Equal("true", PlayerPrefs.GetString("Round 2 Owned"));
        // Beats the first 21 levels and owns the song at index 21, so it needs at least 22 levels.
        Assert.DoesNotContain("Exception", Tool(run, "UnlockPhenomenal"));
        // Range(0, 21) covers level indices 0 to 20, the 21 beaten levels, and index 21 is the
        // owned song.
        Assert.True(Enumerable.Range(0, 21).All(Game.DidBeatLevel) && Game.LevelOwned(21));
        Tool(run, "BeatGame");
        run.Do("send GameDevToolsGUI HideDevTools", "wait 5");
        Assert.False(GamePlay.GameInProgress);
        // ResetAll wipes the save and the downloaded files.
        File.WriteAllText(Path.Combine(run.DataDir, "Floor02.floor_android"), "x");
        run.Do("send GameDevToolsGUI ShowDevTools");
        Tool(run, "ResetAll");
        // The empty default tells a deleted key apart from one that still holds a value.
        Assert.Equal("", PlayerPrefs.GetString("Beat Level 1", ""));
        Assert.False(File.Exists(Path.Combine(run.DataDir, "Floor02.floor_android")));
    }

    [Fact]
    public void ContextMenuToolsGiveRewardsInABattle()
    {
        using var run = new GameRun("contextmenu");
        run.Boot();
        StartFirstBattle(run);
        Assert.Equal(GamePlay.UnexpectedReward.None, GamePlay.selectedReward);
        // TestUR logs the three counts the pattern below matches; ForceUnexpectedReward then picks
        // a reward, which must no longer be None.
        string log = run.Do("send Game TestUR", "send Game ForceUnexpectedReward", "wait 0.1");
        Assert.Matches(@"c0: \d+ / c1: \d+ / c2: \d+", log);
        Assert.NotEqual(GamePlay.UnexpectedReward.None, GamePlay.selectedReward);
        run.Do("send Game ForceEventsCollected");
        // ForceEventsCollected makes the collected count equal the needed count.
        Assert.Equal(GamePlay.EN, GamePlay.EC);
    }

    [Fact]
    public void LKeyQueuesTestDialogsAndSyncDebugShowsCatchTimes()
    {
        using var run = new GameRun("lkey");
        run.Boot();
        // Two presses queue two test dialogs; the second shows only after the first is closed with
        // OK.
        run.Do("key L", "key L", "wait 0.1");
        Assert.Equal("Test Confirmation Dialog 1", DialogText());
        run.Do("send Dialog OK OnClick", "wait 1");
        Assert.Equal("Test Confirmation Dialog 2", DialogText());
        run.Do("send Dialog OK OnClick", "wait 1");
        // Null because the dialog object is no longer found after the last OK.
        Assert.Null(DialogText());

        // DEBUG_SYNCING is static, so finally turns it off again for later tests.
        SongEventController.DEBUG_SYNCING = true;
        try
        {
            StartFirstBattle(run);
            // The 9999-wide collider catches every lyric; each catch shows when it synced.
            run.Do("send GameDevToolsGUI ShowDevTools");
            Tool(run, "EnlargePlayerCollider");
            run.Do("send GameDevToolsGUI HideDevTools", "wait 8");
            // The label shows the time a lyric was caught, the time it synced and a difference
            // after the ∂ sign.
            Assert.Matches(@"^[\d.]+ synced at [\d.]+ \(∂=", GameObject.Find("Debug Sync").GetComponent<DebugSync>().label.text);
        }
        finally { SongEventController.DEBUG_SYNCING = false; }
    }
}
