/*
 * Plays battles and reward flows end to end through GameRun, then checks what the game wrote to
 * run.Log. Play sends ChangeLevel and StartLevel and steps Player.Frame until
 * GamePlay.GameInProgress is set. It then runs an optional action inside the battle and steps
 * until "ShowEndPanel" appears, returning only the text logged since it began. Tests search that
 * text and "screen" dumps for "label: text" lines, dialog texts and analytics events, and read
 * named fields through GameRun.Field, imported with using static. Process-wide settings such as
 * TimeManager.min30 and Player.Offline are put back in finally blocks.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using Prime31;
using UnityEngine;
using Xunit;
using static GameRun;

/// <summary>Jobs 8 (battle end), 10 (rewards), 11 (sharing), 12 (rating) and 14 (voice-overs).</summary>
public class RewardTests
{
    /// <summary>
    /// activeSelf is the object's own flag, so a panel counts as shown even when one of its parents
    /// is inactive.
    /// </summary>
    static bool Shown(object owner, string field) => Field<GameObject>(owner, field).activeSelf;

    /// <summary>
    /// Every run name gets the "reward-" prefix. offline goes by position and seed by name into the
    /// GameRun constructor.
    /// </summary>
    static GameRun Run(string name, Action seed = null, bool offline = false) => new GameRun("reward-" + name, offline, seed: seed);

    /// <summary>
    /// Writes the same "Beat Level &lt;id&gt;" = "true" keys the game reads, one per level ID,
    /// before Boot.
    /// </summary>
    static void Beaten(params int[] levelIDs) { foreach (int id in levelIDs) PlayerPrefs.SetString("Beat Level " + id, "true"); }

    /// <summary>Starts the battle at that list index and runs it to its end panel; returns what the game printed.</summary>
    static string Play(GameRun run, int level, Action whilePlaying = null)
    {
        // The log is a StringWriter. Remembering its length lets the later search and the returned
        // text skip anything an earlier battle in the same run logged, such as a first win's end
        // panel when a test replays.
        int from = run.Log.GetStringBuilder().Length;
        run.Do("send Game ChangeLevel " + level, "send Game StartLevel");
        // Each loop gives up after 3600 frames, so a battle that never starts or never ends leads
        // to failed assertions instead of a hang.
        for (int i = 0; i < 3600 && !GamePlay.GameInProgress; i++) Player.Frame();
        whilePlaying?.Invoke();
        // IndexOf starts at from, so only this battle's end panel stops the loop.
        for (int i = 0; i < 3600 && run.Log.ToString().IndexOf("ShowEndPanel", from) < 0; i++) Player.Frame();
        // The wait lets the end panel settle, and "screen" dumps its labels into the log so the
        // returned text includes them.
        run.Do("wait 1", "screen");
        return run.Log.ToString().Substring(from);
    }

    /// <summary>Level01 and Level06 are won with no input: every lyric falls on the character.</summary>
    static string Win(GameRun run, int level) => Play(run, level);

    /// <summary>Battle 2 with no input is lost; the dev tool "Beat Game" wins it.</summary>
    static string Battle2(GameRun run, bool win) => Play(run, 1, () =>
    {
        // The dev tool also checks the login day; a visit today already keeps it from arming the daily-win reward.
        Game.LastDayLoggedIn = (DateTime.Today - DateTime.MinValue).Days;
        // Runs while the battle is in progress, because the whilePlaying action is invoked only
        // after the start loop ends.
        if (win) GameDevTools.BeatGame();
    });

    static void HaveVoiceBundle()
    {
        // File.Copy needs the target folder to exist. Overwrite is true so a folder left from an
        // earlier run does not make the copy throw.
        Directory.CreateDirectory(Player.PersistentDataPath);
        string bundle = Path.Combine(AppContext.BaseDirectory, "www", "media.example", "SWBundles2", "VoiceOver_ShadyHype.voice_android");
        File.Copy(bundle, Path.Combine(Player.PersistentDataPath, "VoiceOver_ShadyHype.voice_android"), true);
    }

    // ---- 8. Battle end

    [Fact]
    public void WinningABattleShowsTheWinPanelAndPaysTheVictoryCoins()
    {
        // The last login day is set to today, counted as days since DateTime.MinValue, so the
        // first Level Select visit does not arm the daily-win bonus. The first win then pays
        // exactly 10.
        using var run = Run("win", () => PlayerPrefs.SetInt("LastLoginDay", (DateTime.Today - DateTime.MinValue).Days));
        run.Boot();
        string log = Win(run, 0);
        Assert.Contains("LevelEndPanelLabel: YOU WON 10 VICTORY COINS!", log);
        Assert.Contains("gameOverSubtextLabel: NOW PLAY BATTLE 2 AND EARN X2 COINS", log);
        Assert.Equal(10, Game.Coins);
        Assert.Equal("true", PlayerPrefs.GetString("Beat Level 1"));
        Assert.Equal("true", PlayerPrefs.GetString("Level Coin Reward Given-1"));
        // Battle 1 stores its score, 53, under "Level-1-Score".
        Assert.Equal(53, PlayerPrefs.GetInt("Level-1-Score"));
        // Back at Level Select no label of the end or medal panels shows.
        Assert.DoesNotMatch("label .*(VICTORY COINS|Ear Medal)", run.Do("send Game HideMedalEarnedScreen", "send Game ReturnToMenu_WithSongSelected 0", "wait 2", "screen"));
        // A replay pays the smaller replay reward.
        log = Win(run, 0);
        Assert.Contains("LevelEndPanelLabel: YOU WON 5 VICTORY COINS!", log);
        // 10 from the first win plus 5 from the replay gives 15.
        Assert.Equal(15, Game.Coins);
    }

    [Fact]
    public void AFirstWinShowsItsMedalUntilClosed()
    {
        // The medal panel stays active after the win until HideMedalEarnedScreen is sent.
        using var run = Run("medal");
        run.Boot();
        string log = Win(run, 0);
        Assert.Contains("medalEarned_MedalNameLabel: Bronze Ear Medal", log);
        Assert.Contains("medalEarned_BattleNameLabel: Battle 1 - Victory!", log);
        Assert.Contains("medalEarned_RoundNameLabel: Shady Wars - Rap Baby", log);
        Assert.True(Shown(GamePlay.Instance, "medalEarnedPanel"));
        run.Do("send Game HideMedalEarnedScreen", "wait 1");
        Assert.False(Shown(GamePlay.Instance, "medalEarnedPanel"));
    }

    [Fact]
    public void WinningTheLastBattleOfARoundShowsTotalVictory()
    {
        // Levels 1 to 5 are won and the song starting at ID 4 is owned, so index 5 can be played
        // and winning it completes round one.
        using var run = Run("total-victory", () => { Beaten(1, 2, 3, 4, 5); PlayerPrefs.SetString("LevelOwned-4", "true"); });
        run.Boot();
        string log = Win(run, 5);
        Assert.Contains("SHOWING TOTAL VICTORY FOR NORMAL MODE", log);
        Assert.Contains("Flurry event: Round Completed", log);
        Assert.Contains("Medal Completed/Container/Title: Shady Wars - Rap Baby", log);
        Assert.True(Shown(GamePlay.Instance, "medalCompletedContainer"));
        // This completion flag is the one that later lets the round header replay Total Victory
        // from Level Select.
        Assert.Equal("true", PlayerPrefs.GetString("Showed Completion Display for Round 1"));
        // A tweet sent after Total Victory posts the round text instead of a single medal.
        Assert.Contains("status posted: \"I just earned Total Victory for Rap Baby on #ShadyWars", run.Do("send Game TweetMedalEarned", "wait 3"));
    }

    [Fact]
    public void WinningBattle2AnnouncesTheNextSongAndItsButtonSelectsIt()
    {
        // Level 1 is won so that battle 2, list index 1, can be played.
        using var run = Run("new-song", () => Beaten(1));
        run.Boot();
        Battle2(run, win: true);
        // The unlock popup and the next-song dialog appear only after the medal panel is closed.
        string log = run.Do("send Game HideMedalEarnedScreen", "wait 3", "screen");
        Assert.Contains("unlockedSongPopup_Label: QUIET SECOND\n[ffff00]Ready To Play![-]", log);
        Assert.Contains("Dialog Text: Play next battle for max coins or move on to next song!", log);
        // ReturnToMenu_WithSongSelected takes the list index, so 3 selects the newly unlocked
        // song.
        run.Do("send Dialog OK OnClick", "send Game ReturnToMenu_WithSongSelected 3", "wait 2");
        Assert.Equal(3, Game.SelectedLevel);
        Assert.Contains("screen: Level Select", run.Do("screen"));
    }

    [Fact]
    public void LosingShowsGameOverWithAdvice()
    {
        // No win input is given, so battle 2 is lost.
        using var run = Run("game-over", () => Beaten(1));
        run.Boot();
        string log = Battle2(run, win: false);
        Assert.Contains("Flurry event: Level Failed {Song Details=Silent Start - R1 L2}", log);
        Assert.Contains("LevelEndPanelLabel: GAME OVER", log);
        Assert.Contains("gameOverSubtextLabel: Resume From Checkpoint", log);
        // The fail count is keyed by level ID 2. The beat flag stays unset, so the "false" default
        // comes back.
        Assert.Equal(1, PlayerPrefs.GetInt("2 Fail Count"));
        Assert.Equal("false", PlayerPrefs.GetString("Beat Level 2", "false"));
    }

    [Fact]
    public void ATakenBreakPaysTenCoins()
    {
        // The break is due after TimeManager.min30 seconds of play (wall clock); a zero minimum lets it be taken at once.
        float min30 = TimeManager.min30;
        // The old value is saved first and put back in finally, because the field is static.
        TimeManager.min30 = 0;
        try
        {
            using var run = Run("break", () => Beaten(1));
            run.Boot();
            Battle2(run, win: false);
            // The break popup opens after the battle ends.
            Assert.True(Shown(GamePlay.Instance, "breakPopup"));
            string log = run.Do("send Game TakeBreakNow", "wait 1", "screen");
            Assert.Contains("notification scheduled in 1800 s: \"Get 10 coins!\"", log);
            Assert.Contains("activeBreakPopup_Title: BREAK COMPLETE!", log);
            Assert.Contains("activeBreakPopup_Label: You just earned 10 coins for taking a break!", log);
            // The coins are read before FinishBreak, so the +10 shows the reward is paid when the
            // break is finished, not when it is taken.
            int coins = Game.Coins;
            run.Do("send Game FinishBreak", "wait 1");
            Assert.Equal(coins + 10, Game.Coins);
            Assert.False(Shown(GamePlay.Instance, "activeBreakPopup"));
        }
        finally { TimeManager.min30 = min30; }
    }

    [Fact]
    public void Battle2ShowsTheForcedAdOnceTheMedalCloses()
    {
        using var run = Run("forced-ad", () => Beaten(1));
        run.Boot();
        // No interstitial appears while the medal panel is open.
        string log = Battle2(run, win: true);
        Assert.DoesNotContain("interstitial shown", log);
        log = run.Do("send Game HideMedalEarnedScreen", "wait 1");
        Assert.Contains("Chartboost: interstitial shown and closed at ForcedAfter5Plays", log);
        // Once the medal closes the forced ad plays, and it is recorded as seen so it is not
        // forced again.
        Assert.Equal("true", PlayerPrefs.GetString("Seen Level 2 Forced Video?"));
    }

    // ---- 10. Rewards

    [Fact]
    public void TheFirstLevelSelectVisitOfTheDayPaysOnTheNextWin()
    {
        using var run = Run("daily-win");
        run.Boot();
        // Nothing is seeded, so the first Level Select visit records today's day number and arms
        // the daily-win bonus.
        run.Do("send Game ChangeSceneByName Level Select", "wait 2");
        Assert.Equal((DateTime.Today - DateTime.MinValue).Days, PlayerPrefs.GetInt("LastLoginDay"));
        string log = Win(run, 0);
        Assert.Contains("Dialog Text: You just earned 5 coins for winning any battle 1 days in a row!", log);
        // The win pays 10 plus the 5-coin bonus, giving 15, and the bonus flag is cleared once
        // paid.
        Assert.Equal(15, Game.Coins);
        Assert.False(Game.shouldRecieveDailyWinReward);
        // "no receiver" in the log would mean the dialog's OK message found no handler.
        Assert.DoesNotContain("no receiver", run.Do("send Dialog OK OnClick", "wait 1"));
    }

    [Fact]
    public void ConsecutiveLoginDaysStayOnTheSameDayAndStartAgainAfterAMissedDay()
    {
        using var run = Run("daily-count");
        run.Boot();
        // The same day again: nothing changes and no new reward.
        Game.LastDayLoggedIn = (DateTime.Today - DateTime.MinValue).Days;
        Game.ConsecutiveDaysLoggedIn = 4;
        Game.shouldRecieveDailyWinReward = false;
        // Called directly so the day arithmetic can be set up without a clock change.
        Game.Instance.ConsecutiveLoginCheck(true);
        Assert.Equal(4, Game.ConsecutiveDaysLoggedIn);
        Assert.False(Game.shouldRecieveDailyWinReward);
        // A missed day starts the count again.
        Game.LastDayLoggedIn = (DateTime.Today.AddDays(-2) - DateTime.MinValue).Days;
        // Last login two days ago counts as a missed day. The count goes back to 0 and the bonus
        // is armed again.
        Game.Instance.ConsecutiveLoginCheck(false);
        Assert.Equal(0, Game.ConsecutiveDaysLoggedIn);
        Assert.True(Game.shouldRecieveDailyWinReward);
    }

    [Fact]
    public void ASongTooDearForTheBalanceOffersARewardedVideo()
    {
        // Levels 1 and 2 are won, so the next song is locked and its unlock needs coins.
        using var run = Run("unlock-video", () => Beaten(1, 2));
        run.Boot();
        Win(run, 0);
        // The 53 catches of battle 1 also earn the post-battle video offer, which comes first.
        string log = run.Do("send Game HideMedalEarnedScreen", "send Game ReturnToMenu_WithSongSelected 0", "wait 3", "send Dialog Cancel OnClick", "wait 2", "screen");
        // After the win the balance is 10 and the song costs 50, so 50 - 10 = 40 more is needed.
        Assert.Contains("Dialog Text: You need 40 more coins to unlock Quiet Second. Watch a short video now to earn 10 coins!", log);
        // The waiting text shows at 0.5 s and is gone by the next check, about 2 s after OK.
        Assert.Contains("Waiting Text: This might take a while.\nPlease wait.", run.Do("send Dialog OK OnClick", "wait 0.5", "screen"));
        log = run.Do("wait 1.5", "screen");
        Assert.DoesNotContain("Please wait.", log);
        Assert.Contains("Dialog Text: Thanks for watching. You now have 10 more coins!", log);
        Assert.Contains("Flurry event: Chartboost Ad Reward Given", log);
        // The video adds 10 to the 10 from the win, giving 20.
        Assert.Equal(20, Game.Coins);
        // The unlock video is counted under the list index 3.
        Assert.Equal(1, PlayerPrefs.GetInt("UnlockVideo3"));
    }

    [Fact]
    public void TheFiftyCoinStoreVideoChecksTheServerDateAndStartsA30DayWait()
    {
        using var run = Run("store-50");
        run.Boot();
        // Before offering the 50-coin video, the game asks the server for its date and time.
        string log = run.Do("send Game ChangeSceneByName Store", "wait 2", "send Game WatchCoinVideoFromStore 50", "wait 2", "screen");
        Assert.Contains("Contacting server for server date/time", log);
        Assert.Contains("Dialog Text: Watch a short video to earn 50 coins?", log);
        log = run.Do("send Dialog OK OnClick", "wait 2", "screen");
        Assert.Contains("Dialog Text: You just received 50 coins. Thank you for supporting Shady Wars.", log);
        Assert.Contains("\"Get 50 FREE coins now!\"", log);
        Assert.Equal(50, Game.Coins);
        // The next available date is about 30 days ahead. The 29.9 to 30.1 range allows for the
        // time spent in the test.
        Assert.InRange((Game.StoreCoin50_NextAvailableDate_UTC_ServerTime - DateTime.UtcNow).TotalDays, 29.9, 30.1);
        Assert.Contains("store_CoinsVideoAdButton_50: OWNED", run.Do("screen"));
        // Until a battle is won, and then during the 30 days, the offer is refused.
        log = run.Do("send Dialog OK OnClick", "wait 1", "send Game WatchCoinVideoFromStore 50", "wait 2", "screen");
        Assert.Contains("Dialog Text: Win any battle, then come back and get these coins.", log);
        // The must-win flag is cleared directly, so the next refusal comes from the 30-day wait
        // alone.
        PlayerPrefs.SetString("StoreCoinReward mustPlayLevelFirst?", "false");
        log = run.Do("send Dialog OK OnClick", "wait 1", "send Game WatchCoinVideoFromStore 50", "wait 2", "screen");
        Assert.Contains("Dialog Text: You can complete this offer again in 30 days.", log);
    }

    [Fact]
    public void SmallStoreVideosAreOneTimeAndNeedAWinBetween()
    {
        using var run = Run("store-10");
        run.Boot();
        // Opening, confirming and closing the 10-coin offer pays 10 coins.
        run.Do("send Game ChangeSceneByName Store", "wait 2", "send Game WatchCoinVideoFromStore 10", "wait 1", "send Dialog OK OnClick", "wait 2", "send Dialog OK OnClick", "wait 1");
        Assert.Equal(10, Game.Coins);
        // Any store video claimed sets the must-win rule, so even the unclaimed 20-coin offer is
        // refused until a win.
        Assert.Contains("Dialog Text: Win any battle, then come back and get these coins.", run.Do("send Game WatchCoinVideoFromStore 20", "wait 1", "screen"));
        PlayerPrefs.SetString("StoreCoinReward mustPlayLevelFirst?", "false");
        // With the rule cleared, the 10-coin offer is still refused as already done, while the
        // 20-coin offer is made, so each small offer can be claimed once.
        Assert.Contains("Dialog Text: You have already completed this offer.", run.Do("send Dialog OK OnClick", "wait 1", "send Game WatchCoinVideoFromStore 10", "wait 1", "screen"));
        Assert.Contains("Dialog Text: Watch a short video to earn 20 coins?", run.Do("send Dialog OK OnClick", "wait 1", "send Game WatchCoinVideoFromStore 20", "wait 1", "screen"));
    }

    [Fact]
    public void OfflineTheFiftyCoinVideoFacebookLoginAndVoicePackFail()
    {
        using var run = Run("rewards-offline", offline: true);
        run.Boot();
        // Offline, the 50-coin video is refused before any server contact.
        Assert.Contains("Dialog Text: You must have an active internet connection to use this feature.", run.Do("send Game WatchCoinVideoFromStore 50", "wait 1", "screen"));
        Assert.Contains("Dialog Text: There was a problem signing in to Facebook. Please try again.", run.Do("send Dialog OK OnClick", "wait 1", "send FBController LoginForCoins", "wait 2", "screen"));
        // A failed Facebook sign-in pays nothing.
        Assert.Equal(0, Game.Coins);
        // The longer wait gives the voice-pack download time to fail, and ownership stays off.
        string log = run.Do("send Dialog OK OnClick", "send Game ChangeSceneByName Store", "wait 2", "send Game PrePurchase SWSH", "wait 1", "send Dialog OK OnClick", "wait 4", "screen");
        Assert.Contains("Dialog Text: Download failed on one or more required files. Please try downloading again.", log);
        Assert.False(Game.OwnVoiceOver);
    }

    [Fact]
    public void FacebookLoginForCoinsPaysOnlyTheFirstTime()
    {
        using var run = Run("facebook");
        run.Boot();
        string log = run.Do("send FBController LoginForCoins", "wait 2", "screen");
        // The first sign-in pays 10 coins and greets the local player by name.
        Assert.Contains("Dialog Text: You just earned 10 coins for connecting with Facebook, Local Player!", log);
        Assert.Equal(10, Game.Coins);
        log = run.Do("send Dialog OK OnClick", "wait 1", "send FBController LoginForCoins", "wait 2", "screen");
        Assert.Contains("Dialog Text: You are connected with Facebook, Local Player! Your scores will now be synced", log);
        // A second sign-in only confirms the link and pays nothing more, so the balance stays at
        // 10.
        Assert.Equal(10, Game.Coins);
        Assert.True(FacebookAndroid.isSessionValid());
    }

    [Fact]
    public void TheVungleDialogsShowTheirTexts()
    {
        using var run = Run("vungle");
        run.Boot();
        Assert.Contains("Dialog Text: You just earned 5 coins for watching the video ad.", run.Do("send Game ShowVungleSuccess", "wait 1", "screen"));
        // The text names 5 coins; the code adds 10.
        Assert.Equal(10, Game.Coins);
        Assert.Contains("Dialog Text: There is currently not a video advertisement available.", run.Do("send Dialog OK OnClick", "wait 1", "send Game ShowVungleError", "wait 1", "screen"));
    }

    // ---- 11. Sharing

    [Fact]
    public void TweetingAMedalLogsInPostsAndPaysTwoCoins()
    {
        using var run = Run("tweet");
        run.Boot();
        // A win is needed first so that there is a medal to share.
        Win(run, 0);
        string log = run.Do("send Game TweetMedalEarned", "wait 3", "screen");
        Assert.Contains("Twitter: logged in as local_player", log);
        Assert.Contains("Twitter: status posted: \"I just earned a Bronze Ear Medal playing Silent Start on #ShadyWars http://game.example/ShadyWars\"", log);
        Assert.Contains("Dialog Text: You are now connected with Twitter, local_player!", log);
        Assert.Contains("Tweet Completed!", run.Do("send Dialog OK OnClick", "wait 1", "screen"));
        // The share also saves the medal image into the run's data directory.
        Assert.True(File.Exists(Path.Combine(run.DataDir, "myMedal.png")));
        // 10 for the win plus 2 for the tweet gives 12.
        Assert.Equal(12, Game.Coins);
    }

    [Fact]
    public void AFailedLoginOrTweetLeavesOneTweetForTheNextShare()
    {
        using var run = Run("tweet-retry");
        run.Boot();
        try
        {
            // Two logins fail offline; the share after them, online, posts once.
            Player.Offline = true;
            run.Do("send Game TweetMedalEarned", "wait 1", "send Game TweetMedalEarned", "wait 1");
            Player.Offline = false;
            // Exactly one post is counted, so the two failed logins do not each leave a post
            // waiting.
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(run.Do("send Game TweetMedalEarned", "wait 3"), "Twitter: status posted"));
            // Signed in, a post fails offline; the next one completes once.
            Player.Offline = true;
            run.Do("send Game TweetMedalEarned", "wait 2");
            Player.Offline = false;
            // After a failed post, the next share completes once, not twice.
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(run.Do("send Game TweetMedalEarned", "wait 2"), "Twitter request finished"));
        }
        finally { Player.Offline = false; }
    }

    [Fact]
    public void TheTweetRewardIsPaidOncePerDay()
    {
        using var run = Run("tweet-daily");
        run.Boot();
        // Signs in first and closes the welcome dialog, so the tweets below post without a login
        // step.
        run.Do("send TwitterController LogInToTwitter", "wait 1", "send Dialog OK OnClick", "wait 1");
        // A reward already taken today is not paid again.
        PlayerPrefs.SetString("HasTweetReward", DateTime.Today.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture));
        run.Do("send Game TweetMedalEarned", "wait 2");
        Assert.Equal(0, Game.Coins);
        // A reward taken on another day does not count for today.
        PlayerPrefs.SetString("HasTweetReward", DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture));
        run.Do("send Game TweetMedalEarned", "wait 2");
        // Yesterday's date does not block the reward, so the tweet pays 2.
        Assert.Equal(2, Game.Coins);
    }

    [Fact]
    public void FacebookBragAsksToBragOnTwitterInstead()
    {
        using var run = Run("fb-brag");
        run.Boot();
        Assert.Contains("Dialog Text: Facebook Brag is currently in approval process", run.Do("send Game FBShareMedalEarned", "wait 1", "screen"));
    }

    [Fact]
    public void TheBragWindowOpensAndCloses()
    {
        using var run = Run("brag-window");
        run.Boot();
        Assert.Contains("theFuckingBragWindow_Label: BRAG To Your Friends!\nTweet daily to earn coins daily!", run.Do("send Game OpenTheFuckingBragWindow", "wait 1", "screen"));
        Assert.Contains("THIS IS NOT BEING USED???", run.Do("send Game BragNow"));
        run.Do("send Game CloseTheFuckingBragWindow", "wait 1");
        // Closing deactivates the window panel itself.
        Assert.False(Field<UIPanel>(Game.Instance, "theFuckingBragWindow").gameObject.activeSelf);
        // activeInHierarchy also takes parents into account, so the OK button counts as hidden
        // once its window is closed.
        Assert.False(Field<UIButtonMessage>(Game.Instance, "bragWindowOK_Button").gameObject.activeInHierarchy);
    }

    [Fact]
    public void TwitterConnectsAndDisconnectsFromOptions()
    {
        using var run = Run("twitter");
        run.Boot();
        // Connecting from Options logs an analytics event with the user name and switches the
        // button to LOG OUT.
        string log = run.Do("send Game ChangeSceneByName Options", "wait 1", "send TwitterController LogInToTwitter", "wait 2", "screen");
        Assert.Contains("Flurry event: Twitter Login {userName=local_player}", log);
        Assert.Contains("Dialog Text: You are now connected with Twitter, local_player! Earn 2 coins daily when you Tweet.", log);
        Assert.Contains("twitterOptionsButtonLabel: LOG OUT", log);
        log = run.Do("send Dialog OK OnClick", "wait 1", "send TwitterController LogOutOfTwitter", "wait 1", "screen");
        // Logging out asks for confirmation first, and OK completes it.
        Assert.Contains("Dialog Text: Are you sure you want to log out of Twitter?", log);
        log = run.Do("send Dialog OK OnClick", "wait 1", "screen");
        Assert.Contains("twitterOptionsButtonLabel: CONNECT", log);
        Assert.False(TwitterAndroid.isLoggedIn());
        // Connecting to Twitter pays no coins, unlike the first Facebook sign-in.
        Assert.Equal(0, Game.Coins);
    }

    // ---- 12. Rating

    [Fact]
    public void TheSeventhWinAsksForARating()
    {
        // Six level IDs are won beforehand, and winning list index 0 makes the seventh.
        using var run = Run("rate", () => Beaten(2, 3, 4, 5, 7, 8));
        run.Boot();
        Win(run, 0);
        Assert.True(Shown(Game.Instance, "rateDialog"));
        // The ask day is stored as the day of the year and the medal count as 7. Together they
        // block asking twice on the same day or at the same count.
        Assert.Equal(DateTime.Now.DayOfYear, Game.LastDayAskToRate);
        Assert.Equal(7, Game.LastAskToRateMedal);
    }

    [Fact]
    public void TheRatingAnswersRateLaterAndNever()
    {
        using var run = Run("rate-answers", () => Beaten(1, 2, 3, 4, 5, 6, 7));
        run.Boot();
        // Later: nothing stored, and not asked again the same day.
        string log = run.Do("send Game ShowRateDialog", "send Game RateLater", "send Game ShowRateDialog");
        Assert.Contains("Rate Game Dialog {Result=Will Rate Later}", log);
        Assert.False(Shown(Game.Instance, "rateDialog"));
        Assert.False(Game.HasRated);
        // Rate: the Play Store review page opens, never asked again.
        Game.LastDayAskToRate = -1;
        log = run.Do("send Game ShowRateDialog", "send Game RateGame");
        Assert.Contains("Etcetera: review page opened in the Play Store", log);
        Assert.Contains("Rate Game Dialog {Result=Rated the Game}", log);
        Assert.True(Game.HasRated);
        run.Do("send Game ShowRateDialog");
        Assert.False(Shown(Game.Instance, "rateDialog"));
        // Never: stored as rated without the review page.
        Game.HasRated = false;
        Game.LastDayAskToRate = -1;
        log = run.Do("send Game ShowRateDialog", "send Game DontRate");
        Assert.DoesNotContain("review page", log);
        Assert.Contains("Rate Game Dialog {Result=Did not Rate}", log);
        Assert.True(Game.HasRated);
    }

    // ---- 14. Voice-overs

    [Fact]
    public void TheFreeVoicePackDownloadsFromTheStoreButtonAndTurnsOn()
    {
        using var run = Run("voice-get");
        run.Boot();
        // The Store item is clicked by its full hierarchy path, and its confirmation shows the
        // price as FREE.
        string log = run.Do("send Game ChangeSceneByName Store", "wait 2", "send \"Screens/Store/Store Table/031. Shady Hype/Button - BUY\" OnClick", "wait 1", "screen");
        Assert.Contains("Dialog Sub Text: FREE", log);
        // Eight seconds leaves time for the download, the purchase event and the enable dialog.
        log = run.Do("send Dialog OK OnClick", "wait 8", "screen");
        Assert.Contains("Flurry event: Purchased SHADY HYPE Android", log);
        Assert.Contains("Dialog Text: Shady Hype has been enabled! Enjoy!", log);
        Assert.Contains("031. Shady Hype/Button - BUY/Label - Product Name: OWNED", log);
        // The bundle lands in the run's data directory, and the pack is both owned and switched
        // on.
        Assert.True(File.Exists(Path.Combine(run.DataDir, "VoiceOver_ShadyHype.voice_android")));
        Assert.True(Game.OwnVoiceOver);
        Assert.True(Game.HasVoiceOver);
        // Owned: the item answers OWNED.
        Assert.Contains("Dialog Sub Text: OWNED", run.Do("send Dialog OK OnClick", "wait 1", "send Game PrePurchase SWSH", "wait 1", "screen"));
    }

    [Fact]
    public void VoiceTogglesWhenOwnedAndLeadsToTheShopOtherwise()
    {
        using var run = Run("voice-toggle");
        run.Boot();
        // Without the pack, the toggle explains where to get it and OK takes the player to the
        // Store.
        Assert.Contains("Dialog Text: You must get this FREE Eminem game dialog from the Shop page.", run.Do("send Game ToggleVoiceOver", "wait 1", "screen"));
        Assert.Contains("screen: Store", run.Do("send Dialog OK OnClick", "wait 2", "screen"));
        // Both flags are set directly, so the toggle can be tested without a download.
        Game.OwnVoiceOver = true;
        Game.HasVoiceOver = true;
        // Each direction asks first, and only OK flips HasVoiceOver.
        Assert.Contains("Dialog Text: Disable Eminem's dialog during the game?", run.Do("send Game ToggleVoiceOver", "wait 1", "screen"));
        run.Do("send Dialog OK OnClick", "wait 1");
        Assert.False(Game.HasVoiceOver);
        Assert.Contains("Dialog Text: Enable Eminem's dialog during the game?", run.Do("send Game ToggleVoiceOver", "wait 1", "screen"));
        run.Do("send Dialog OK OnClick", "wait 1");
        Assert.True(Game.HasVoiceOver);
    }

    [Fact]
    public void VoiceLinesPlayAtBattleStartAndOnTheMedal()
    {
        // The bundle file and the three voice prefs are in place before Boot, so the pack loads as
        // owned, switched on and activated.
        using var run = Run("voice-play", () => { HaveVoiceBundle(); PlayerPrefs.SetString("OwnVoiceOver", "True"); PlayerPrefs.SetString("HasVoiceOver", "True");
            PlayerPrefs.SetString("VoiceOversActivatedOnServer", "True"); });
        run.Boot();
        // Collects the clips currently set on the AudioSources of the NGUI Sound object, skipping
        // empty ones.
        AudioClip[] Played() => GameObject.Find("NGUI Sound").GetComponents<AudioSource>().Select(s => s.clip).Where(c => c != null).ToArray();
        // Checked inside the battle, because whilePlaying runs once the game is in progress, and
        // the start line should be playing by then.
        Play(run, 0, () => Assert.Contains(Played(), c => c.name == "SHPlay1"));
        // After the battle ends, the medal line has been played as well.
        Assert.Contains(Played(), c => c.name == "SHMedal1");
    }
}
