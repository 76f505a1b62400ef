/*
 * Drives the menu screens end to end through GameRun. Each test builds a named run, optionally
 * seeds PlayerPrefs before Boot, and issues scripted commands through Do: "send <object> <method>
 * [arg]", "wait <seconds>" and "slide <slider> <value>". It then asserts on the scene name, on
 * NGUI labels found by hierarchy path, on static Game state and on the PlayerPrefs values the game
 * writes. Dialog, Label and LevelList read the live scene graph, so their answers depend on the
 * waits that come before them. Tests that mark store purchases through GoogleIAB clear those marks
 * in a finally block, so a failed assertion does not leave them set for later tests.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using Prime31;
using UnityEngine;
using Xunit;

/// <summary>Title, help and options (jobs 2.1-2.8), level select and rounds (jobs 3.1-3.4).</summary>
public class MenuTests
{
    /// <summary>
    /// Hierarchy path of the one confirmation dialog. Dialog appends "/Dialog Text" to it, and the
    /// buttonless-dialog test appends "/Dialog OK".
    /// </summary>
    const string ConfirmationDialog = "Dialogs/Confirmation Dialog";

    /// <summary>The text of the confirmation dialog on screen, or null when none shows.</summary>
    static string Dialog()
    {
        // GameObject.Find returns null for a missing or inactive object, so a closed dialog reads
        // as null here rather than throwing.
        GameObject dialog = GameObject.Find(ConfirmationDialog);
        // The child label is looked up only once the parent has been found. The text is read as it
        // stands at this moment, so callers wait after each send before asking.
        return dialog == null ? null : GameObject.Find(ConfirmationDialog + "/Dialog Text").GetComponent<UILabel>().text;
    }

    /// <summary>
    /// Unlike Dialog, this throws a NullReferenceException when no active object has that name, so
    /// a missing label fails the test at once.
    /// </summary>
    static string Label(string name) { return GameObject.Find(name).GetComponent<UILabel>().text; }

    /// <summary>
    /// Its children are named "&lt;index&gt;. &lt;LevelName&gt;" for songs and "&lt;group&gt;.
    /// GROUP HEADER" for round headers, and the tests look them up by those names.
    /// </summary>
    static Transform LevelList() { return GameObject.Find("Screens/Level Select/Level List/Level Container").transform; }

    /// <summary>
    /// Makes the player look like a returning one: it sets the coin balance and writes "Beat Level
    /// &lt;id&gt;" = "true" for each level ID given. For example, (100, 1, 2) gives 100 coins with
    /// levels 1 and 2 won. With no IDs, only the coins are set.
    /// </summary>
    static void SeedReturningPlayerWith(int coins, params int[] beatenLevelIDs)
    {
        PlayerPrefs.SetInt("Coins", coins);
        foreach (int id in beatenLevelIDs) PlayerPrefs.SetString("Beat Level " + id, "true");
    }

    // Job 2.1
    [Fact]
    public void BeginOffersExplicitLyricsOnTheFirstRunAndGoesToLevelSelect()
    {
        // returningPlayer: false boots into the first-run state, and both the explicit-lyrics
        // offer and the FirstTime flag below depend on it.
        using var run = new GameRun("menus-begin", returningPlayer: false);
        run.Boot();
        run.Do("send Game Begin", "wait 1");
        Assert.Contains("Would you like to switch to EXPLICIT LYRICS now?", Dialog());
        // The game has written FirstTime as 1 by the time the offer shows, and that flag is what
        // keeps the offer from coming back.
        Assert.Equal(1, PlayerPrefs.GetInt("FirstTime", 0));

        // Pressing OK both switches explicit mode on and carries on to Level Select, so one click
        // does two jobs.
        run.Do("send Dialog OK OnClick", "wait 1");
        Assert.Null(Dialog());
        Assert.True(Game.EXPLICIT_MODE);
        Assert.Equal("Level Select", SceneController.CurrentSceneName);
    }

    [Fact]
    public void DecliningTheExplicitOfferStillMovesOnAndTheOfferNeverReturns()
    {
        using var run = new GameRun("menus-begin-no", returningPlayer: false);
        run.Boot();
        // Cancel turns the offer down but still moves on, and explicit mode stays off.
        run.Do("send Game Begin", "wait 1", "send Dialog Cancel OnClick", "wait 1");
        Assert.False(Game.EXPLICIT_MODE);
        Assert.Equal("Level Select", SceneController.CurrentSceneName);

        // A second Begin after going back to Title goes straight to Level Select with no dialog,
        // which shows the offer is tied to the first run only.
        run.Do("send Game ChangeSceneByName Title", "wait 1", "send Game Begin", "wait 1");
        Assert.Null(Dialog());
        Assert.Equal("Level Select", SceneController.CurrentSceneName);
    }

    // Job 2.2
    [Fact]
    public void TitleButtonShowsHowToPlayUntilTheTutorialsArePassedThenTheShop()
    {
        // A score of 0 under "Score for Levels of 1" counts as tutorials not passed. Later in the
        // test, 51 under the same key switches the button from HOW TO PLAY/Help to SHOP/Store.
        using var run = new GameRun("menus-howto", seed: () => PlayerPrefs.SetInt("Score for Levels of 1", 0));
        run.Boot();
        Assert.Equal("HOW TO PLAY", Label("title_HowToPlayAndShopButton"));
        run.Do("send title_HowToPlayAndShopButton OnClick", "wait 1");
        Assert.Equal("Help", SceneController.CurrentSceneName);

        // The pref is changed directly and Title is reloaded, so the button label must be read
        // when the Title scene loads.
        PlayerPrefs.SetInt("Score for Levels of 1", 51);
        run.Do("send Game ChangeSceneByName Title", "wait 1");
        Assert.Equal("SHOP", Label("title_HowToPlayAndShopButton"));
        run.Do("send title_HowToPlayAndShopButton OnClick", "wait 1");
        Assert.Equal("Store", SceneController.CurrentSceneName);
    }

    // Job 2.3
    [Fact]
    public void ExplicitLyricsAskBeforeSwitchingOnAndSwitchOffAtOnce()
    {
        using var run = new GameRun("menus-explicit");
        run.Boot();
        // Switching explicit lyrics on only raises a question, and the mode stays off until OK is
        // pressed.
        run.Do("send Game ChangeSceneByName Options", "wait 1", "send Game ToggleExplicitLyrics", "wait 1");
        Assert.Contains("enable Explicit Lyrics?", Dialog());
        Assert.False(Game.EXPLICIT_MODE);

        run.Do("send Dialog OK OnClick", "wait 1");
        // The choice is stored as the capitalised strings "True"/"False". The button shows the
        // action that is now available, so it reads DISABLE while explicit mode is on.
        Assert.Equal("True", PlayerPrefs.GetString("EXPLICIT_MODE", ""));
        Assert.Equal("DISABLE", Label("explicitLyricToggleButton"));

        // Switching off happens at once, with no dialog.
        run.Do("send Game ToggleExplicitLyrics", "wait 1");
        Assert.Null(Dialog());
        Assert.Equal("False", PlayerPrefs.GetString("EXPLICIT_MODE", ""));
        Assert.Equal("ENABLE", Label("explicitLyricToggleButton"));
    }

    // Job 2.4 (both branches of the purchase check)
    [Fact]
    public void VideoAdsCanBeSwitchedOffOnlyAfterRemoveAdsWasBought()
    {
        using var run = new GameRun("menus-videoads");
        // The purchase mark made below is cleared in finally whatever the assertions do.
        try
        {
            run.Boot();
            run.Do("send Game ChangeSceneByName Options", "wait 1", "send Game ToggleVideoAds", "wait 1");
            Assert.Contains("You must purchase REMOVE ADS or ALL CONTENT", Dialog());
            run.Do("send Dialog OK OnClick", "wait 1");
            // The default "true" makes an unset pref pass as well, and ToLower accepts either
            // case, so this only checks that the refusal did not switch ads off.
            Assert.Equal("true", PlayerPrefs.GetString("CanShowVideoAd", "true").ToLower());

            GoogleIAB.TestMarkBought("swtoa");
            // The game learns of the marked purchase only through RestorePurchases, so the restore
            // has to come before the second toggle.
            run.Do("send Game RestorePurchases", "wait 1", "send Game ToggleVideoAds", "wait 1");
            Assert.Contains("disable Video Ads that earn coins?", Dialog());
            run.Do("send Dialog OK OnClick", "wait 1");
            Assert.Equal("False", PlayerPrefs.GetString("CanShowVideoAd", ""));
            // Meanwhile the restore has gone on to Level Select.
            run.Do("send Game ChangeSceneByName Options", "wait 1");
            // With video ads off, the button offers ENABLE.
            Assert.Equal("ENABLE", Label("videoAdToggleButton"));

            // Switching video ads back on needs no dialog and stores "True".
            run.Do("send Game ToggleVideoAds", "wait 1");
            Assert.Null(Dialog());
            Assert.Equal("True", PlayerPrefs.GetString("CanShowVideoAd", ""));
        }
        finally { GoogleIAB.TestClearBought(); }
    }

    // Job 2.5
    [Fact]
    public void ShieldSetToTapIsKeptAndShownInTheNextBattle()
    {
        using var run = new GameRun("menus-shake");
        run.Boot();
        // No wait follows ToggleShake, so the pref and the label are updated within the send
        // itself.
        run.Do("send Game ChangeSceneByName Options", "wait 1", "send Game ToggleShake");
        Assert.Equal("False", PlayerPrefs.GetString("SHAKE", ""));
        Assert.Equal("ENABLE", Label("shakeToggleButton"));

        // Six seconds lets Level Select, StartLevel and the Gameplay load finish. The shield label
        // then shows TAP, which shows the stored choice reaches the battle.
        run.Do("send Game ChangeSceneByName Level Select", "wait 1", "send Game StartLevel", "wait 6");
        Assert.Equal("Gameplay", SceneController.CurrentSceneName);
        Assert.Equal("TAP", Label("shieldLabel"));
    }

    // Job 2.6
    [Fact]
    public void RoboShooterOptionShowsOnlyWhenOwnedAndSwitches()
    {
        using var run = new GameRun("menus-robo");
        try
        {
            run.Boot();
            run.Do("send Game ChangeSceneByName Options", "wait 1");
            // Before the purchase, the Robo Shooter option is absent or inactive, and
            // GameObject.Find misses it either way.
            Assert.Null(GameObject.Find("Screens/Options/Options Grid/Robo Shooter Option"));

            GoogleIAB.TestMarkBought("swrs");
            // After the restore the option appears. One toggle leaves the pref at "False" with the
            // button offering ENABLE.
            run.Do("send Game RestorePurchases", "wait 1", "send Game ToggleRoboShooter");
            Assert.NotNull(GameObject.Find("Screens/Options/Options Grid/Robo Shooter Option"));
            Assert.Equal("False", PlayerPrefs.GetString("IsRoboShooterEnabled", ""));
            Assert.Equal("ENABLE", Label("options_RoboShooterButtonLabel"));
        }
        finally { GoogleIAB.TestClearBought(); }
    }

    // Job 2.7
    [Fact]
    public void VolumeSlidersLoadAndKeepTheirValueInPlayerPrefs()
    {
        // The volume is seeded before Boot, so the slider must take its value from PlayerPrefs
        // when Options loads.
        using var run = new GameRun("menus-volume", seed: () => PlayerPrefs.SetFloat("MenuMusicVolume", 0.4f));
        run.Boot();
        run.Do("send Game ChangeSceneByName Options", "wait 1");
        UISlider music = GameObject.Find("Screens/Options/Music Volume").GetComponent<UISlider>();
        Assert.Equal(0.4f, music.value);

        // Each slide writes its own pref. The music value is also applied to the AudioSource on
        // AudioManager, and the test compares exact floats.
        run.Do("slide Music Volume 0.7", "slide Effects Volume 0.2");
        Assert.Equal(0.7f, PlayerPrefs.GetFloat("MenuMusicVolume", 1));
        Assert.Equal(0.2f, PlayerPrefs.GetFloat("EffectsVolume", 1));
        Assert.Equal(0.7f, GameObject.Find("AudioManager").GetComponent<AudioSource>().volume);
    }

    // Job 2.8
    [Fact]
    public void TenTapsOnTheOptionsTitleShowTheEasterEgg()
    {
        using var run = new GameRun("menus-egg");
        run.Boot();
        run.Do("send Game ChangeSceneByName Options", "wait 1");
        // The tap count is static: finish any count left by an earlier run in this process.
        for (int i = 0; i < 10 && Dialog() == null; i++) run.Do("send \"Options Title\" TappedOnOptionsTitleText", "wait 0.5");
        // Closing the dialog leaves the count at its start, so the next nine taps show nothing and
        // the tenth shows the egg.
        run.Do("send Dialog OK OnClick", "wait 1");

        for (int i = 0; i < 9; i++) run.Do("send \"Options Title\" TappedOnOptionsTitleText");
        run.Do("wait 1");
        Assert.Null(Dialog());
        run.Do("send \"Options Title\" TappedOnOptionsTitleText", "wait 1");
        Assert.Equal("Everything is running smoothly (Code L)", Dialog());
    }

    // Job 3.1
    [Fact]
    public void LevelSelectListsSongsByRoundWithLocksAndACentrefoldForTheChosenSong()
    {
        // Seeds 0 coins, level 1 won and a stored score of 3 for level 1, which feeds the progress
        // bar and the score label.
        using var run = new GameRun("menus-browse", seed: () => { SeedReturningPlayerWith(0, 1); PlayerPrefs.SetInt("Level-1-Score", 3); });
        run.Boot();
        run.Do("send Game Begin", "wait 1");
        Transform list = LevelList();
        Assert.NotNull(list.Find("0. GROUP HEADER"));
        // Children are found by list index and level name: "3. Level04" is the fourth entry.
        Transform first = list.Find("0. Level01"), second = list.Find("3. Level04");
        Assert.Equal("SILENT START", first.Find("SongName").GetComponent<UILabel>().text);
        Assert.False(first.Find("Lock").gameObject.activeSelf);
        // The bar value is the stored score 3 over 53 + 53 + 7 = 113, about 0.0265, compared to
        // three decimal places.
        Assert.Equal(3f / (53 + 53 + 7), first.Find("SongName/ProgressBar").GetComponent<UIProgressBar>().value, 3);
        // With only level 1 won, index 3 is locked and not highlighted. The unlock test, which
        // seeds levels 1 and 2, sees its highlight on.
        Assert.True(second.Find("Lock").gameObject.activeSelf);
        Assert.False(second.Find("Highlight").gameObject.activeSelf);
        Assert.Equal("3/53", Label("levelScoreLabel"));
        // The badges show only until a song is chosen, as the check after the click confirms.
        Assert.NotNull(GameObject.Find("Screens/Level Select/Badges"));

        run.Do("send \"3. Level04\" OnClick", "wait 1");
        // SelectedLevel holds the list index 3, not the level ID 4.
        Assert.Equal(3, Game.SelectedLevel);
        Assert.Equal("QUIET SECOND BY SECOND ARTIST", Label("songTitle"));
        Assert.Equal("50", Label("levelCostDisplay"));
        Assert.Null(GameObject.Find("Screens/Level Select/Badges"));
        UIButtonMessage play = GameObject.Find("playButton").GetComponent<UIButtonMessage>();
        // An unowned song wires playButton to OpenBuyLevelScreen with the index as its int
        // parameter. Selecting Level01 below rewires the same component to StartLevel.
        Assert.Equal(("OpenBuyLevelScreen", 3), (play.functionName, play.intParam));

        run.Do("send \"0. Level01\" OnClick", "wait 1");
        Assert.Equal("StartLevel", play.functionName);
    }

    // Job 3.2
    [Fact]
    public void RoundHeaderTapShowsTheRoundTextAndACompletedRoundReplaysTotalVictory()
    {
        // With the completion flag for Round 1 seeded, tapping group header 0 replays the Total
        // Victory panel instead of doing nothing.
        using var run = new GameRun("menus-header", seed: () => PlayerPrefs.SetString("Showed Completion Display for Round 1", "true"));
        run.Boot();
        // Header 1 is round two. Its dialog begins with the round's name and text and ends with
        // what unlocks it.
        run.Do("send Game Begin", "wait 1", "send \"1. GROUP HEADER\" OnClick", "wait 1");
        Assert.StartsWith("Rap Pro\n\nYou gotta spit faster", Dialog());
        Assert.Contains("Win all Rap Baby battles to unlock Rap Pro.", Dialog());

        run.Do("send Dialog OK OnClick", "wait 1", "send \"0. GROUP HEADER\" OnClick", "wait 1");
        // Header 0 maps to Round 1. Its replay fills the medal panel's title with the round name.
        Assert.Equal("Shady Wars - Rap Baby", GameObject.Find("UI Root/Medal Earned Panel/Medal Completed/Container/Title").GetComponent<UILabel>().text);
    }

    // Job 3.3
    [Fact]
    public void UnlockingASongWithCoinsPaysOwnsAndStartsIt()
    {
        // 100 coins with levels 1 and 2 won is enough to unlock index 3 for 50 coins.
        using var run = new GameRun("menus-unlock", seed: () => SeedReturningPlayerWith(100, 1, 2));
        run.Boot();
        run.Do("send Game Begin", "wait 1");
        // Unlocked and never played: highlighted.
        Assert.True(LevelList().Find("3. Level04/Highlight").gameObject.activeSelf);
        run.Do("send \"3. Level04\" OnClick", "wait 1", "send playButton OnClick", "wait 1");
        // The dialog names the song, its price and the current balance exactly.
        Assert.Equal("Unlock and download Quiet Second\nfor 50 coins?\n\nYou have 100 coins.", Dialog());

        run.Do("send Dialog OK OnClick", "wait 1");
        // 100 - 50 = 50 remains. Ownership is written under the song's level ID 4, while the
        // selection stays at list index 3, and the game goes on to Loading.
        Assert.Equal(50, Game.Coins);
        Assert.Equal("true", PlayerPrefs.GetString("LevelOwned-4", ""));
        Assert.Equal(3, Game.SelectedLevel);
        Assert.Equal("Loading", SceneController.CurrentSceneName);
    }

    [Fact]
    public void UnlockDialogTurnsAwayAnUnwonPriorBattleTooFewCoinsAndNoConnection()
    {
        // Offline, with 10 coins and only level 1 won, each press of playButton meets the next
        // refusal in turn.
        using var run = new GameRun("menus-unlock-no", offline: true, seed: () => SeedReturningPlayerWith(10, 1));
        run.Boot();
        run.Do("send Game Begin", "wait 1", "send \"3. Level04\" OnClick", "wait 1", "send playButton OnClick", "wait 1");
        Assert.Equal("You must win Battle 2 of Silent Start\nbefore you can unlock this song.", Dialog());

        // Setting the pref mid-run works because the prior-battle check reads PlayerPrefs on each
        // press.
        PlayerPrefs.SetString("Beat Level 2", "true");
        run.Do("send Dialog OK OnClick", "wait 1", "send playButton OnClick", "wait 1");
        Assert.StartsWith("You don't have enough coins\nto unlock Quiet Second.\nCost: 50 coins", Dialog());
        run.Do("send Dialog OK OnClick", "wait 1");
        // The too-few-coins dialog sends the player to the Store when OK is pressed.
        Assert.Equal("Store", SceneController.CurrentSceneName);

        PlayerPrefs.SetInt("Coins", 100);
        // On return the earlier selection of index 3 is still in place, so playButton acts on the
        // same song without a new click.
        run.Do("send Game ChangeSceneByName Level Select", "wait 1", "send playButton OnClick", "wait 1");
        Assert.StartsWith("Unlock and download Quiet Second", Dialog());
        run.Do("send Dialog OK OnClick", "wait 1");
        Assert.Equal("You must be connected to the internet to unlock this content.", Dialog());
        // An offline confirmation neither charges the 100 coins nor grants ownership.
        Assert.Equal(100, Game.Coins);
        Assert.False(Game.LevelOwned(3));
    }

    // Job 3.4
    [Fact]
    public void WinningEveryBattleOfRoundOneOpensRoundTwo()
    {
        // Level IDs 1 to 6 are seeded as won. Begin then records round 2 as owned and lists its
        // header and its songs.
        using var run = new GameRun("menus-rounds", seed: () => SeedReturningPlayerWith(100, 1, 2, 3, 4, 5, 6));
        run.Boot();
        run.Do("send Game Begin", "wait 1");
        Assert.Equal("true", PlayerPrefs.GetString("Round 2 Owned", ""));
        // Group IDs count from 0, so groupID 1 is round two. FindIndex gives its first list index,
        // which is used to build the child name.
        int roundTwo = Game.Levels.FindIndex(l => l.groupID == 1);
        Assert.NotNull(LevelList().Find("1. GROUP HEADER"));
        Assert.NotNull(LevelList().Find(roundTwo + ". " + Game.Levels[roundTwo].LevelName));
    }

    [Fact]
    public void RoundPurchasesAreAnsweredUnpaidAndThreeOwnedRoundsTurnAdsOff()
    {
        using var run = new GameRun("menus-round-iap");
        try
        {
            run.Boot();
            // GotoRound3 goes to the Store and shows the round's pitch. Dismissing it buys
            // nothing, so neither flag changes.
            run.Do("send Game Begin", "wait 1", "send Game GotoRound3", "wait 1");
            Assert.Equal("Store", SceneController.CurrentSceneName);
            Assert.StartsWith("Rap Star - For Elite Warriors Only!", Dialog());
            run.Do("send Dialog OK OnClick", "wait 1");
            Assert.False(Game.HasRound3IAP);
            Assert.False(Game.ADS_DISABLED);

            GoogleIAB.TestMarkBought("swround1");
            GoogleIAB.TestMarkBought("swround2");
            GoogleIAB.TestMarkBought("swiii");
            // With the three product IDs marked, one restore sets both the round-three flag and
            // the ads-off flag.
            run.Do("send Game RestorePurchases", "wait 1");
            Assert.True(Game.HasRound3IAP);
            Assert.True(Game.ADS_DISABLED);
        }
        finally { GoogleIAB.TestClearBought(); }
    }

    // Rules the jobs rest on

    [Fact]
    public void DialogQueueWaitsForTheOpenDialogAndTheGapEvenWhilePausedAndAButtonlessDialogGivesWay()
    {
        using var run = new GameRun("menus-dialogs");
        run.Boot();
        // Two dialogs are queued, and only the first shows until it is closed.
        run.Do("send Game ShowSimpleDialog first", "send Game ShowSimpleDialog second", "wait 1");
        Assert.Equal("first", Dialog());

        // The game clock is stopped to show the queue still moves on while paused. finally
        // restores the scale because Time.timeScale is global.
        Time.timeScale = 0;
        try
        {
            run.Do("send Dialog OK OnClick", "wait 0.2");
            // Right after OK there is a gap with no dialog, and the second one appears within the
            // next 0.2 s wait.
            Assert.Null(Dialog());
            run.Do("wait 0.2");
            Assert.Equal("second", Dialog());
        }
        finally { Time.timeScale = 1; }

        // Called directly with extra arguments. The dialog it opens has no OK button, and an OK
        // click leaves it showing.
        Game.Instance.ShowSimpleDialog("waiting", 0, true, false);
        run.Do("send Dialog OK OnClick", "wait 0.5");
        Assert.Equal("waiting", Dialog());
        Assert.Null(GameObject.Find(ConfirmationDialog + "/Dialog OK"));
        // A newly queued dialog replaces the buttonless one instead of waiting behind it.
        run.Do("send Game ShowSimpleDialog third", "wait 0.5");
        Assert.Equal("third", Dialog());
    }

    [Fact]
    public void RoundCompletionSongOwnershipAndNextBattleRules()
    {
        using var run = new GameRun("menus-rules");
        run.Boot();
        // Collects the list indices of round one by groupID rather than assuming how many there
        // are.
        int[] roundOne = Enumerable.Range(0, Game.Levels.Count).Where(i => Game.Levels[i].groupID == 0).ToArray();
        foreach (int i in roundOne.Take(roundOne.Length - 1)) PlayerPrefs.SetString("Beat Level " + Game.Levels[i].levelID, "true");
        // With all but the last battle won, the round is not complete. Winning the last one
        // completes it.
        Assert.False(Game.IsRoundCompleted(0));
        PlayerPrefs.SetString("Beat Level " + Game.Levels[roundOne.Last()].levelID, "true");
        Assert.True(Game.IsRoundCompleted(0));
        // An unknown group ID gives false rather than throwing.
        Assert.False(Game.IsRoundCompleted(42));

        // Owning a song is stored under its first battle's level ID and covers its three battles.
        PlayerPrefs.SetString("LevelOwned-" + Game.Levels[3].levelID, "true");
        Assert.True(Game.LevelOwned(3) && Game.LevelOwned(4) && Game.LevelOwned(5));
        // Index 2 comes before the song and index 6 after it. Game.Levels.Count is one past the
        // end and also gives false rather than throwing.
        Assert.False(Game.LevelOwned(2) || Game.LevelOwned(6) || Game.LevelOwned(Game.Levels.Count));

        Game.SelectedLevel = 4;
        // With indices 3 to 5 owned, index 4 can go on to its next battle. Index 5, the last
        // battle that ownership covers, cannot.
        Assert.True(Game.CanDoNextLevel());
        Game.SelectedLevel = 5;
        Assert.False(Game.CanDoNextLevel());
    }
}
