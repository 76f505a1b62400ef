/*
 * These xUnit facts drive a headless GameRun through whole battles, mostly with text commands such
 * as "touch x y", "send Object Method", "wait seconds", "key", "shake" and "screen", and with
 * frames stepped one at a time through Player.Frame. Battle seeds PlayerPrefs, boots the game and
 * starts a level, and Music and UntilOver then run frames up to a song time or to the end of the
 * battle. The tests check the static state on Game and GamePlay, the returned log text, on-screen
 * labels and PlayerPrefs, and they read private fields through Field. Handlers added to static
 * events are always removed in finally blocks, and so are the purchase marks, because both outlive
 * the run.
 */
using System;
using System.Linq;
using System.Reflection;
using Prime31;
using UnityEngine;
using Xunit;
using static GameRun;

/// <summary>Jobs 7.1-7.14 (playing a battle) and 9.1-9.4 (pause, restart, return), then the rules they rest on.</summary>
public class BattleTests
{
    static GameRun Run(string name, Action seed = null) { return new GameRun(name, seed: seed); }

    // Level01 is won with no input (every lyric falls on the character); Level02 is lost with no input.
    static GameRun Battle(string name, int level = 0, Action seed = null)
    {
        // The seed runs before boot. The caller's seed runs after the two "Beat Level" keys are
        // set, so a caller can override them.
        var run = Run(name, () =>
        {
            PlayerPrefs.SetString("Beat Level 1", "true");
            PlayerPrefs.SetString("Beat Level 2", "true");
            seed?.Invoke();
        });
        run.Boot();
        // Level is zero-based: 0 is Level01, 1 is Level02, 2 is Level03, and 0 skips ChangeLevel
        // and keeps the default level.
        if (level > 0) run.Do("send Game ChangeLevel " + level);
        run.Do("send Game StartLevel");
        // Running to 0.1 s of song time means each test starts with the battle running and the
        // music playing.
        Music(0.1f);
        return run;
    }

    /// <summary>Runs frames until the song reaches the time in a running battle, or a tutorial freezes it (at most 60 s).</summary>
    static void Music(float time)
    {
        // The loop stops when the song has reached the time, or when the game is paused with
        // timeScale 0, or after 3600 frames. It does not fail on timeout, so the caller's asserts
        // must catch a battle that never gets there. When the song is already past the time, it
        // returns without running a frame.
        for (int i = 0; i < 3600 && !(GamePlay.GameInProgress && GamePlay.MusicPlayer.isPlaying && GamePlay.MusicPlayer.time >= time)
            && !(Game.Paused && Time.timeScale == 0f); i++) Player.Frame();
    }

    static void UntilOver()
    {
        // Bounded by 3600 frames, like Music, so a battle that never ends cannot hang the test.
        for (int i = 0; i < 3600 && GamePlay.GameInProgress; i++) Player.Frame();
    }


    /// <summary>
    /// Counts the Enemy components that FindObjectsOfType returns at this moment. Tests use it both
    /// for "none yet" and for the number of enemies spawned.
    /// </summary>
    static Enemy[] ActiveEnemies() { return UnityEngine.Object.FindObjectsOfType(typeof(Enemy)).Cast<Enemy>().ToArray(); }

    /// <summary>
    /// Projects a world x at height 0 to a screen x, so a "touch" command can be aimed at an
    /// object.
    /// </summary>
    static float ScreenX(float worldX) { return Camera.main.WorldToScreenPoint(new Vector3(worldX, 0f, 0f)).x; }

    // ---- 7. Playing a battle

    [Fact]
    public void StartLevelPlaysTheBattleAndNextBattleStartsTheFollowingOne()
    {
        using var run = Battle("battle-start");
        Assert.Contains("screen: Gameplay", run.Do("screen"));
        // Song events and action events together make up the level's 56 events. ActionEventList is
        // private and is read through Field.
        Assert.Equal(56, GamePlay.Instance.SongEventList.Count + Field<System.Collections.IList>(GamePlay.Instance, "ActionEventList").Count);
        UntilOver();
        // With no input, 53 of the events score, which is enough for DidBeatLevel(0) to be true.
        Assert.Equal(53, GamePlay.CurrentScore);
        Assert.True(Game.DidBeatLevel(0));

        Texture atlas = GamePlay.Instance.GetIconAtlas();
        run.Do("send Game StartNextLevel");
        Music(0.5f);
        Assert.Equal(1, Game.SelectedLevel);
        // Battle 1's atlas image is released once battle 2's has loaded.
        Assert.True(atlas == null && GamePlay.Instance.GetIconAtlas() != null);
        Assert.Contains("BattleLabel: Rap Baby - BATTLE 2", run.Do("screen"));
        // Battle 2's sniper comes from the pool that battle 1's buzzsaws went back to, and is still shot dead.
        Music(4.4f);
        // Two close pairs of taps fire. The wait of 0.6 s lets the bullets reach the sniper before
        // the kill count is read.
        run.Do("touch 612 300", "touch 614 302", "touch 612 300", "touch 614 302", "wait 0.6");
        Assert.Equal(1, GamePlay.enemyKilledCount);
    }

    [Fact]
    public void TouchMovesTheCharacterToTheFinger()
    {
        using var run = Battle("battle-move");
        run.Do("touch 612 300");
        // The expected x is the world x of the touch point, and both the stored xPos and the
        // character's position must match it to 3 decimal places.
        float x = Camera.main.ScreenToWorldPoint(new Vector3(612, 300, 0)).x;
        Assert.Equal(x, GamePlay.Instance.xPos, 3);
        Assert.Equal(x, GamePlay.cachedCharacter.position.x, 3);
        run.Do("touch 100 300");
        // A touch at screen x 100, left of the middle, must put the character at a negative world
        // x.
        Assert.True(GamePlay.cachedCharacter.position.x < -0.3f);
        // A finger at the stage's edge: the character stops screenLimit (300) from the middle, still on the 720-pixel stage.
        run.Do("touch 720 300");
        Assert.Equal(300f, GamePlay.cachedCharacter.localPosition.x, 3);
    }

    [Fact]
    public void DoubleTapShootsAndThePlayerBulletsKillTheSniper()
    {
        using var run = Battle("battle-shoot", level: 1);
        Music(4.4f);
        // Single() also checks that level 1 has exactly one active enemy at 4.4 s.
        Enemy sniper = ActiveEnemies().Single();
        Assert.Equal(Enemy.State.Active, sniper.state);
        // Under the sniper (viewport x 0.85); four quick taps close together fire three shots.
        run.Do("touch 612 300", "touch 614 302", "touch 612 300", "touch 614 302", "wait 0.6");
        // Bullets start at 20, as the HUD and tap tests show, so three shots leave 17.
        Assert.Equal(17, GamePlay.Instance.BulletCount);
        Assert.Equal(1, GamePlay.enemyKilledCount);
        Assert.Empty(ActiveEnemies());
    }

    [Fact]
    public void SpaceTurnsTheShieldOnAndItTakesTheEnemyBullets()
    {
        // The seed sets HasShield to 1 before boot so that the shield is available in Level03.
        using var run = Battle("battle-shield", level: 2, seed: () => PlayerPrefs.SetInt("HasShield", 1));
        Music(2.5f);
        // First time the shield meter shows: the tutorial freezes the battle until it is closed.
        Assert.True(Game.Paused);
        Assert.True(Game.HasSeenShieldTutorial);
        // The wait of 4 s after closing the tutorial comes before Space turns the shield on.
        run.Do("send Game CloseTutorialDialog", "wait 4", "key Space");
        Assert.True(GamePlay.shieldActive);
        run.Do("wait 0.1");
        // While the shield is up, the character's collider is off, so enemy bullets can only meet
        // the shield.
        Assert.False(GamePlay.characterObject.collider.enabled);
        int hits = 0;
        // Every enemy bullet that reaches the player increments hits. The handler is on a static
        // event, so the finally block removes it before other tests run.
        Action<GameObject> hit = b => hits++;
        BulletController.EnemyBulletHitPlayer += hit;
        try
        {
            string log = run.Do("wait 6");
            Assert.Contains("Shield trigger EnemyBullet", log);
            Assert.Equal(0, hits);
            // The shield's remaining time has started to fall from its starting amount, read from
            // the private field shieldTime.
            Assert.True(Field<float>(GamePlay.Instance, "shieldTime") < 25f);
        }
        finally { BulletController.EnemyBulletHitPlayer -= hit; }
    }

    // Job 2.5
    [Fact]
    public void AShakeTogglesTheShieldOnlyWhenSetToShake()
    {
        using var run = Battle("battle-shake", level: 2, seed: () => PlayerPrefs.SetInt("HasShield", 1));
        Music(2.5f);
        // This turns the shield on with a "shake" command instead of the Space key used in the
        // test above.
        run.Do("send Game CloseTutorialDialog", "wait 4", "shake");
        Assert.True(GamePlay.shieldActive);
        // Set to tap, a shake no longer turns it off.
        run.Do("wait 1", "send Game ToggleShake", "shake");
        Assert.True(GamePlay.shieldActive);
    }

    [Fact]
    public void LyricsFallingOnTheCharacterAreCaughtAndScore()
    {
        // Level01 drops its lyrics down the middle, where the character stands.
        using var run = Battle("battle-catch");
        Music(4f);
        // No lyric has landed by 4 s. By 5.5 s the score is 1, and by 9.2 s it is 3, with lives
        // still at the full 6.
        Assert.Equal(0, GamePlay.CurrentScore);
        Music(5.5f);
        Assert.Equal(1, GamePlay.CurrentScore);
        Music(9.2f);
        Assert.Equal(3, GamePlay.CurrentScore);
        Assert.Equal(6, GamePlay.lives);
    }

    [Fact]
    public void LyricsOnATwoPointDropPathFallInTheDropTimeAndAreCaught()
    {
        using var run = Battle("battle-two-point-path");
        var paths = Game.Levels[0].DropPaths;
        // Each drop path is cut down to its first and last points, so the lyrics fall straight
        // between two points. The score must still match the full-path run: 3 at 9.2 s.
        for (int i = 0; i < paths.Count; i++) paths[i] = new[] { paths[i][0], paths[i][paths[i].Length - 1] };
        Music(9.2f);
        Assert.Equal(3, GamePlay.CurrentScore);
        Assert.Equal(6, GamePlay.lives);
    }

    [Fact]
    public void TheSniperSpawnsOnTimeAndItsBulletReachesTheCharacter()
    {
        using var run = Battle("battle-enemy", level: 1);
        int hits = 0;
        Action<GameObject> hit = b => hits++;
        BulletController.EnemyBulletHitPlayer += hit;
        try
        {
            Music(2.9f);
            Assert.Empty(ActiveEnemies());
            // The sniper is absent at 2.9 s and present at 3.1 s, which pins its spawn between the
            // two.
            Music(3.1f);
            Enemy sniper = ActiveEnemies().Single();
            Assert.Equal(Enemy.EnemyType.SNIPERSTILL, sniper.enemyType);
            // The sniper has a health of 2. The shooting tests kill it with a two-shot burst.
            Assert.Equal(2, sniper.health);
            Music(5.5f);
            // Exactly one of its bullets reaches the character by 5.5 s, counted through the
            // static hit event.
            Assert.Equal(1, hits);
        }
        finally { BulletController.EnemyBulletHitPlayer -= hit; }
    }

    [Fact]
    public void ADroppedCoinIsCollectedWhenTheCharacterWalksToIt()
    {
        // Level03 drops a coin of 5 at 4 s; it is paid with the battle's result.
        using var run = Battle("battle-coin", level: 2);
        Music(4.3f);
        DropCoinController coin = (DropCoinController)UnityEngine.Object.FindObjectOfType(typeof(DropCoinController));
        // Touching at the coin's screen x, at screen y 300, walks the character under it. The 0.2
        // s wait lets it reach the coin.
        string log = run.Do("touch " + ScreenX(coin.transform.position.x) + " 300", "wait 0.2");
        Assert.Contains("Show Coin HEads up with value of: 5", log);
        Assert.Equal(5, Field<int>(GamePlay.Instance, "coinsCollected"));
        // The coin's collider is turned off once the coin is collected, so the same coin cannot be
        // collected twice.
        Assert.False(coin.collider.enabled);
        UntilOver();
        // The wait of 8 s after the battle ends gives the results screen time to show the coin
        // line.
        run.Do("wait 8");
        Assert.Contains("COLLECTED 5 COINS", Field<UILabel>(GamePlay.Instance, "CollectedCoinsLabel").text);
        Assert.True(Game.Coins >= 5);
    }

    [Fact]
    public void ReachingASetCheckpointRecordsItWithASnapshot()
    {
        using var run = Battle("battle-checkpoint");
        Music(5.9f);
        // Checkpoint 0 is set between 5.9 s and 6.1 s. Its snapshot holds the score, lives and
        // bullets at that moment: 1, 6 and 20.
        Assert.Empty(GamePlay.Instance.ownCheckPoints);
        Music(6.1f);
        Assert.Equal(new[] { 0 }, GamePlay.Instance.ownCheckPoints);
        GamePlay.CheckPoint cp = GamePlay.Instance.checkPoints["0"];
        Assert.Equal(1, cp.score);
        Assert.Equal(6, cp.lives);
        Assert.Equal(20, cp.bullets);
    }

    [Fact]
    public void ActionEventsSetTheDifficultyBoxesAndStartTheBackgroundAnimation()
    {
        // Level02: ChangeDifficulty|3 at 3 s (three boxes, clamped to two green), BackgroundAnimation|true at 8 s.
        using var run = Battle("battle-actions", level: 1);
        Music(3.1f);
        // Reads the colours of the three difficulty boxes of the gameplay screen, in order.
        var boxes = new[] { 0, 1, 2 }.Select(i => GameObject.Find("/Screens/Gameplay/Difficulty " + i).GetComponent<UISprite>().color).ToArray();
        Assert.Equal(new[] { Color.green, Color.green, Color.white }, boxes);
        // Winner Effect sits under the private currentBackground object and stays inactive until
        // the BackgroundAnimation event at 8 s.
        Transform winnerEffect = Field<GameObject>(GamePlay.Instance, "currentBackground").transform.FindChild("Winner Effect");
        Assert.False(winnerEffect.gameObject.activeSelf);
        Music(8.1f);
        Assert.True(winnerEffect.gameObject.activeSelf);
        // The sync line hit at 5 s writes to the background debugger's label, which sits in the closed dev panel.
        Assert.DoesNotContain("Hit syncline", run.Do("screen"));
    }

    [Fact]
    public void TheSuperPowerPackOffersARewardThatATwoFingerTapUses()
    {
        // The purchase mark is set on the GoogleIAB type and is not reset with the run, so the
        // finally block clears it.
        GoogleIAB.TestMarkBought("swspp");
        try
        {
            using var run = Run("battle-reward");
            run.Boot();
            // RestorePurchases must report the pack before the level starts for the reward to be
            // drawn.
            Assert.Contains("Restoring purchase: swspp", run.Do("send Game RestorePurchases", "wait 0.5"));
            run.Do("send Game StartLevel");
            Music(3f);
            // The first draw is certain with the pack; the first offer of a reward pauses for its tutorial.
            Assert.NotEqual(GamePlay.UnexpectedReward.None, GamePlay.selectedReward);
            Assert.True(Game.Paused);
            // "touch" with two points is a two-finger tap. It uses the offered reward, so
            // selectedReward goes back to None and UR becomes 2.
            run.Do("send Game CloseTutorialDialog", "wait 4", "touch 200 300 520 300");
            Assert.Equal(GamePlay.UnexpectedReward.None, GamePlay.selectedReward);
            Assert.Equal(2, GamePlay.UR);
            Transform lasers = GameObject.Find("/UI Root/Gameplay World/Lasers").transform;
            GameObject hyperBlast = Field<GameObject>(GamePlay.Instance, "hyperBlastObj");
            // Any one of three visible results counts as the reward working: an active laser,
            // largeBullets at 5, or an active hyper blast.
            Assert.True(lasers.Cast<Transform>().Any(t => t.gameObject.activeSelf) || GamePlay.largeBullets == 5 || (hyperBlast != null && hyperBlast.activeSelf));
        }
        finally { GoogleIAB.TestClearBought(); }
    }

    [Fact]
    public void RoboShooterShootsTheSniperAsItActivates()
    {
        GoogleIAB.TestMarkBought("swrs");
        try
        {
            // Only level 1 needs to be marked beaten here, because the test changes to level 1 and
            // to no later level.
            using var run = Run("battle-robo", () => PlayerPrefs.SetString("Beat Level 1", "true"));
            run.Boot();
            // RestorePurchases comes before StartLevel so that the robo shooter object is active
            // when the battle begins.
            run.Do("send Game RestorePurchases", "wait 0.5", "send Game ChangeLevel 1", "send Game StartLevel");
            Music(0.5f);
            Assert.True(Field<GameObject>(GamePlay.Instance, "roboShooterObject").activeSelf);
            int hits = 0;
            Action<GameObject> hit = b => hits++;
            BulletController.EnemyBulletHitPlayer += hit;
            try
            {
                Music(3f);
                string log = run.Do("wait 1.5");
                Assert.Contains("ROBOSHOOTER: Enemy Activated!", log);
                Assert.Equal(1, GamePlay.enemyKilledCount);
                Assert.Equal(0, hits);
            }
            finally { BulletController.EnemyBulletHitPlayer -= hit; }
        }
        finally { GoogleIAB.TestClearBought(); }
    }

    [Fact]
    public void LivesDrainInHalfHeartsAndTheBattleIsLostAtZero()
    {
        using var run = Battle("battle-lives", level: 1);
        // Reads the fill amounts of the three heart sprites, each between 0 and 1.
        float[] Hearts() => new[] { 0, 1, 2 }.Select(i => GameObject.Find("/Screens/Gameplay/Life " + i).GetComponent<UI2DSprite>().fillAmount).ToArray();
        Assert.Equal(new[] { 1f, 1f, 1f }, Hearts());
        for (int i = 0; i < 1200 && GamePlay.GameInProgress; i++)
        {
            Player.Frame();
            // Each heart is two lives. For example, 5 lives show as fills of 1, 1 and 0.5, which
            // sum to 2.5 and give 5 when doubled. Lives above 6 can't show, hence the Min.
            Assert.Equal(Math.Min(GamePlay.lives, 6), (int)(Hearts().Sum() * 2));
        }
        Assert.Equal(0, GamePlay.lives);
        Assert.Equal(new[] { 0f, 0f, 0f }, Hearts());
        // The loss is counted under the key "1 Fails", for the battle at index 1, and the
        // character's death count goes up by one.
        Assert.Equal(1, PlayerPrefs.GetInt("1 Fails", 0));
        Assert.Equal(1, Game.CharacterDeaths(Game.SelectedCharacter));
    }

    [Fact]
    public void TheFingerTipPausesANewPlayersFirstBattleUntilClosed()
    {
        // The "False" string makes the finger tip count as not yet seen for this player.
        using var run = Battle("battle-finger", seed: () => PlayerPrefs.SetString("HasSeenFingerTip", "False"));
        Music(2.8f);
        run.Do("wait 1");
        Assert.True(Game.Paused);
        // The tip freezes time fully, with timeScale 0, and the music stops.
        Assert.Equal(0f, Time.timeScale);
        Assert.False(GamePlay.MusicPlayer.isPlaying);
        Assert.True(Game.HasSeenFingerTip);
        // The wait of 3.6 s covers the count-down before the battle resumes.
        run.Do("send Game CloseTutorialDialog", "wait 3.6");
        Assert.False(Game.Paused);
        Assert.True(GamePlay.MusicPlayer.isPlaying);
    }

    [Fact]
    public void TheHudShowsBattleSongScoreBulletsAndProgress()
    {
        using var run = Battle("battle-hud");
        // The bar follows the song before the first lyric lands (3 s of the 40 s song).
        Music(2.5f);
        Assert.Equal(0.06f, GameObject.Find("/Screens/Gameplay/Progress").GetComponent<UISlider>().value, 3);
        Music(5.5f);
        string screen = run.Do("screen");
        Assert.Contains("BattleLabel: Rap Baby - BATTLE 1", screen);
        Assert.Contains("SongLabel: SILENT START BY TEST ARTIST", screen);
        Assert.Contains("introTextLabel: GET READY", screen);
        Assert.Contains("ScoreLabel: 1", screen);
        Assert.Contains("BulletLabel: 20", screen);
        Assert.True(GameObject.Find("/Screens/Gameplay/Progress").GetComponent<UISlider>().value > 0f);
    }

    // ---- 9. Pause, restart, return

    [Fact]
    public void PauseFreezesTheBattleAndUnPauseCountsDownBeforeResuming()
    {
        using var run = Battle("battle-pause");
        Music(4f);
        run.Do("send Game Pause");
        // The song time read right after pausing must still be the same after 2 s paused and 0.5 s
        // into the count-down.
        float at = GamePlay.MusicPlayer.time;
        string screen = run.Do("wait 2", "send Game UnPause", "wait 0.5", "screen");
        Assert.True(Game.Paused);
        Assert.Equal(at, GamePlay.MusicPlayer.time);
        // Half a second into the count-down it still shows 3 and the game is still paused. After 3
        // more seconds play resumes.
        Assert.Contains("countDownLabel: 3", screen);
        run.Do("wait 3");
        Assert.False(Game.Paused);
        Assert.True(GamePlay.MusicPlayer.isPlaying);
    }

    [Fact]
    public void PausingAfterThePooledEventsAndBulletsAreDestroyedCallsNoneOfThem()
    {
        using var run = Battle("battle-pause-destroyed");
        Music(6f);
        run.Do("touch 400 300", "touch 402 302", "wait 0.6");
        // As a scene unload does: the pooled song events and bullets go, the game stays.
        foreach (SongEventController ec in Field<SongEventController[]>(GamePlay.Instance, "eventPool")) UnityEngine.Object.Destroy(ec.gameObject);
        foreach (GameObject b in Field<System.Collections.Generic.List<GameObject>>(EnemyController.Instance, "bulletPool")) UnityEngine.Object.Destroy(b);
        run.Do("wait 0.1");
        string log = run.Do("send Game Pause");
        Assert.DoesNotContain("Exception", log);
        Assert.True(Game.Paused);
        // Every handler left on the private static gamePauseChanged must belong to an object that
        // is not destroyed. A destroyed UnityEngine.Object is false when tested as a bool.
        Assert.All(Field<Action<bool>>(typeof(Game), "gamePauseChanged").GetInvocationList(), h => Assert.False(h.Target is UnityEngine.Object o && !o));
    }

    [Fact]
    public void FullRestartStartsTheBattleAgainFromTheTop()
    {
        using var run = Battle("battle-restart");
        Music(5.5f);
        string log = run.Do("send Game TryFullRestart");
        Assert.Contains("Restart From Beginning", log);
        // Restarting clears the checkpoints reached and the score at once, before the song has
        // played again.
        Assert.Empty(GamePlay.Instance.ownCheckPoints);
        Assert.Equal(0, GamePlay.CurrentScore);
        // Music returns as soon as the restarted song reaches 0.5 s, so its time is still under 1
        // s.
        Music(0.5f);
        Assert.True(GamePlay.MusicPlayer.time < 1f);
        Music(5.5f);
        Assert.Equal(1, GamePlay.CurrentScore);
    }

    [Fact]
    public void RestartFromACheckpointResumesWithItsSnapshot()
    {
        using var run = Battle("battle-checkpoint-restart");
        Music(7f);
        // Index -1 is used to check the case with no checkpoint, which only puts up the
        // confirmation dialog text.
        run.Do("send Game RestartFromCheckpoint -1", "wait 0.1");
        Assert.Equal("There are no checkpoints for this level.", GameObject.Find("/Dialogs/Confirmation Dialog/Dialog Text").GetComponent<UILabel>().text);
        // The dialog is closed with OK before checkpoint 0, reached at 6 s, is restarted from.
        Assert.Contains("Restart From Checkpoint", run.Do("send Dialog OK OnClick", "send Game RestartFromCheckpoint 0"));
        Music(0.5f);
        Assert.Equal(0, GamePlay.startAtCheckpoint);
        // The score comes back as the checkpoint's snapshot score of 1, not as 0.
        Assert.Equal(1, GamePlay.CurrentScore);
        Assert.Contains("introTextLabel: RESUMING FROM CHECKPOINT 1", run.Do("screen"));
    }

    [Fact]
    public void TheRewardCounterStoppedNearTheEndStartsAgainAfterACheckpointRestart()
    {
        using var run = Battle("battle-ur-counter");
        Music(1f);
        // An end time of 20 s puts the first 15 s count inside the last 15 s of the battle: no reward is drawn.
        Field<System.Collections.IList>(GamePlay.Instance, "ActionEventList").Add(new ActionEvent("20", 39f, ActionEvent.EventType.EndTime));
        Music(17f);
        Assert.Contains("Game is about to end", run.Log.ToString());
        // After a restart from checkpoint 0 the reward counter starts again, which the TryGiveUR
        // log line shows.
        Assert.Contains("TryGiveUR", run.Do("send Game RestartFromCheckpoint 0", "wait 3"));
    }

    [Fact]
    public void ReturnToMenuLeavesTheBattleForLevelSelect()
    {
        using var run = Battle("battle-menu");
        Music(6.5f);
        run.Do("send Game Pause", "send Game ReturnToMenu", "wait 1");
        Assert.Contains("screen: Level Select", run.Do("screen"));
        Assert.False(Game.Paused);
        Assert.False(GamePlay.Instance.enabled);
        Assert.False(GamePlay.MusicPlayer.isPlaying);
        Assert.Empty(GamePlay.Instance.ownCheckPoints);
        Assert.Empty(ActiveEnemies());
    }

    // ---- Rules the jobs rest on

    [Fact]
    public void EnemyBlocksSpawnOnTimeSkipLateSpawnsAndRewindOnRestart()
    {
        // Level01: one BUZZSAW block spawning at 4 s and 9 s.
        using var run = Battle("battle-spawns");
        LevelEventBlock block = Game.Levels[0].LevelBlocks.Single();
        // The block's spawn times are 4 s and 9 s. The first spawn at 4.1 s is enemy block 0.
        Assert.Equal(new[] { 4f, 9f }, block.spawnTimes);
        Music(4.1f);
        Enemy first = ActiveEnemies().Single();
        Assert.Equal(Enemy.EnemyType.BUZZSAW, first.enemyType);
        Assert.Equal(0, first.myEnemyBlock);
        // A jump 0.8 s past a spawn time still spawns it.
        GamePlay.MusicPlayer.time = 9.8f;
        run.Do("wait 0.1");
        Assert.Equal(2, block.currentEnemySpawnIndex);
        Assert.Equal(2, ActiveEnemies().Length);

        run.Do("send Game DoFullRestart");
        Music(0.5f);
        // DoFullRestart, unlike TryFullRestart, restarts without asking. It rewinds the block's
        // spawn index to 0 and removes the enemies.
        Assert.Equal(0, block.currentEnemySpawnIndex);
        Assert.Empty(ActiveEnemies());
        // A jump 1.5 s past a spawn time skips it.
        GamePlay.MusicPlayer.time = 5.5f;
        run.Do("wait 0.1");
        Assert.Equal(1, block.currentEnemySpawnIndex);
        Assert.Empty(ActiveEnemies());
    }

    [Fact]
    public void ANukeLandsBesideTheCharacterAndItsFalloutReachesItButNotTheLyrics()
    {
        using var run = Battle("battle-nuke");
        int inZone = 0, destroyed = 0;
        Action zone = () => inZone++;
        Action<Vector3> lyric = p => destroyed++;
        NukeKillZone.characterInsideKillZone += zone;
        SongEventController.Destroyed += lyric;
        try
        {
            // A NUKE block over the character (middle of the screen), falling through the lyrics' path.
            Game.Levels[0].LevelBlocks.Add(new LevelEventBlock
            {
                startTime = 1.5f, spawnTimes = new[] { 1.5f }, blockDuration = 9f, blockEndTime = 10.5f,
                SpawnPoints = new System.Collections.Generic.List<Vector2> { new Vector2(0.5f, 0.8f) },
                Waypoints = new System.Collections.Generic.List<Vector2>(),
                EnemyTypes = new[] { new EnemyTypeData { enemyType = Enemy.EnemyType.NUKE, size = new Vector2(96, 96) } }
            });
            // Runs the song in half-second steps from 1 s to 7.5 s and stops at the first step
            // where the character is in the kill zone. The asserts then show that it entered once
            // and destroyed no lyric.
            for (float t = 1f; t <= 7.5f && inZone == 0; t += 0.5f) Music(t);
            Assert.Equal(1, inZone);
            Assert.Equal(0, destroyed);
            Assert.Contains("NUKE HIT THE GROUND", run.Log.ToString());
        }
        finally
        {
            NukeKillZone.characterInsideKillZone -= zone;
            SongEventController.Destroyed -= lyric;
        }
    }

    [Fact]
    public void OnlyASecondNearbyTapInTheLowerHalfFiresAndOnlyWithAmmo()
    {
        using var run = Battle("battle-taps");
        Music(1f);
        // A single tap does not fire.
        run.Do("touch 300 300", "wait 0.6");
        Assert.Equal(20, GamePlay.Instance.BulletCount);
        // Screen y 1000 is in the upper half of the screen, so even a close double tap there does
        // not fire.
        run.Do("touch 300 1000", "touch 302 1002", "wait 0.6");
        Assert.Equal(20, GamePlay.Instance.BulletCount);
        // A close double tap at y 300, in the lower half, fires one bullet: 20 goes to 19.
        run.Do("touch 400 300", "touch 402 302", "wait 0.6");
        Assert.Equal(19, GamePlay.Instance.BulletCount);
        // With the bullet count at 0, the same double tap fires nothing and the count stays at 0,
        // not negative.
        GamePlay.Instance.BulletCount = 0;
        run.Do("touch 400 300", "touch 402 302");
        Assert.Equal(0, GamePlay.Instance.BulletCount);
    }

    [Fact]
    public void FullRestartAsksFirstOnlyWhenOwnCheckpointsWouldBeLost()
    {
        // Level02 (53 events, 5 misses allowed): after its checkpoint with a low score the restart asks.
        using var run = Battle("battle-restart-ask", level: 1);
        Music(6.2f);
        // After the checkpoint at about 6 s with a low score, TryFullRestart asks for confirmation
        // instead of restarting. The checkpoint stays until OK is pressed.
        run.Do("send Game TryFullRestart", "wait 0.1");
        Assert.Equal("Are you sure you want to restart from the beginning?", GameObject.Find("/Dialogs/Confirmation Dialog/Dialog Text").GetComponent<UILabel>().text);
        Assert.Single(GamePlay.Instance.ownCheckPoints);
        Assert.Contains("Restart From Beginning", run.Do("send Dialog OK OnClick"));
        Assert.Empty(GamePlay.Instance.ownCheckPoints);
    }

    [Fact]
    public void TheFirstCoinEverPausesUntilItsDialogIsConfirmed()
    {
        // Setting FirstCoin to 0 makes this the player's first coin. The key is set to 1 once the
        // dialog is confirmed.
        using var run = Battle("battle-first-coin", seed: () => PlayerPrefs.SetInt("FirstCoin", 0));
        Music(1f);
        // DropCoin drops a coin of value 1. The pause and the dialog follow within 0.5 s.
        run.Do("send Game DropCoin 1", "wait 0.5");
        Assert.True(Game.Paused);
        Assert.Contains("Collect the coin that just fell", GameObject.Find("/Dialogs/Confirmation Dialog/Dialog Text").GetComponent<UILabel>().text);
        run.Do("send Dialog OK OnClick", "wait 3.6");
        Assert.False(Game.Paused);
        Assert.Equal(1, PlayerPrefs.GetInt("FirstCoin", 0));
    }
}
