/*
 * Tests character selection, upgrades bought with coins, and store purchases by driving a booted
 * game through scripted commands. Each test builds a GameRun whose optional seed writes
 * PlayerPrefs and bundle files before Boot. It then sends commands through Do and checks the
 * returned log and screen text together with static state on Game, StoreController and GoogleIAB.
 * Purchases marked in GoogleIAB and the reflected billingSupported flag are static, so each test
 * that changes them restores them in a finally block.
 */
using System;
using System.IO;
using Prime31;
using UnityEngine;
using Xunit;
using static GameRun;

/// <summary>Jobs 4 (characters), 5 (upgrades bought with coins) and 6 (store and in-app purchases).</summary>
public class ShopTests
{
    /// <summary>Puts a character bundle from the server stand-in into the data folder, as if downloaded earlier.</summary>
    static void HaveBundle(string name)
    {
        // The ".character_android" suffix is the name later loads report, as in "Loaded:
        // Rival.character_android".
        string file = name + ".character_android";
        // File.Copy throws when the target folder is missing, so the folder is created first;
        // CreateDirectory does nothing if it already exists.
        Directory.CreateDirectory(Player.PersistentDataPath);
        // Passing true as the overwrite argument lets a bundle be copied again into a folder that
        // already holds it without an IOException.
        File.Copy(Path.Combine(AppContext.BaseDirectory, "www", "media.example", "SWBundles2", file), Path.Combine(Player.PersistentDataPath, file), true);
    }

    /// <summary>
    /// Marks Ken Mode as bought through two string flags holding "True". It does not switch Ken
    /// Mode on; tests that want it on also set IsInvincible.
    /// </summary>
    static void KenModeBought()
    {
        PlayerPrefs.SetString("Allow Ken Mode", "True");
        PlayerPrefs.SetString("HasInvincibility", "True");
    }

    // ---- 4. Characters

    [Fact]
    public void ChoosingAnOwnedCharacterSelectsAndLoadsIt()
    {
        // In Ken Mode the loaded character is Ken, so choosing another one loads its bundle with no callback.
        using var run = new GameRun("shop-choose", seed: () =>
        {
            KenModeBought();
            PlayerPrefs.SetString("IsInvincible", "True");
            // Index 1 is Rival, as the log and label below show; owning it means choosing it
            // selects it with no purchase dialog.
            PlayerPrefs.SetString("CharacterOwned-1", "true");
            // Both bundles are present, so neither the current character nor the chosen one needs
            // a download prompt.
            HaveBundle("Ken");
            HaveBundle("Rival");
        });
        run.Boot();
        // The string Do returns carries both log lines and the "screen" dump, which is why the log
        // and the label asserts below search the same text.
        string log = run.Do("send Game ChangeSceneByName Character Select", "wait 1", "send Game ChangeCharacter 1", "wait 2", "screen");
        Assert.Equal(1, Game.SelectedCharacter);
        Assert.Contains("User Switched Characters Android {Was using=Hero, Switched to=Rival}", log);
        Assert.Contains("Loaded: Rival.character_android", log);
        // Any exception text anywhere in the output fails the test, which covers a load made with
        // no callback.
        Assert.DoesNotContain("Exception", log);
        Assert.Contains("characterNameLabel: RIVAL", log);
        Assert.Contains("characterSelectButton: PLAY", log);
    }

    [Fact]
    public void BuyingACharacterWithCoinsChargesItsCostAndSelectsIt()
    {
        // 1000 coins covers the 100-coin price, and the bundle is present, so the buy dialog
        // appears rather than the download one.
        using var run = new GameRun("shop-buy-character", seed: () => { PlayerPrefs.SetInt("Coins", 1000); HaveBundle("Rival"); });
        run.Boot();
        string dialog = run.Do("send Game ChangeSceneByName Character Select", "wait 1", "send Game ChangeCharacter 1", "wait 1", "screen");
        Assert.Contains("Unlock Rival for 100 coins?", dialog);
        // Confirming is what charges the cost: 1000 - 100 = 900.
        run.Do("send Dialog OK OnClick", "wait 2");
        Assert.Equal(900, Game.Coins);
        // Ownership is stored as the string "true"; the "false" default makes a missing key fail
        // the assert.
        Assert.Equal("true", PlayerPrefs.GetString("CharacterOwned-1", "false"));
        Assert.Equal(1, Game.SelectedCharacter);
    }

    [Fact]
    public void ChoosingAnOwnedCharacterWithoutItsDataDownloadsItFirst()
    {
        // The character is owned but its bundle was never copied, so choosing it must prompt for a
        // download.
        using var run = new GameRun("shop-download-character", seed: () => PlayerPrefs.SetString("CharacterOwned-1", "true"));
        run.Boot();
        string dialog = run.Do("send Game ChangeSceneByName Character Select", "wait 1", "send Game ChangeCharacter 1", "wait 1", "screen");
        Assert.Contains("Download character data now?", dialog);
        // The download is given three waits before the file is checked in run.DataDir.
        run.Do("send Dialog OK OnClick", "wait 3");
        Assert.True(File.Exists(Path.Combine(run.DataDir, "Rival.character_android")));
        Assert.Equal(1, Game.SelectedCharacter);
    }

    [Fact]
    public void KenModeIsTurnedOnAndOffThroughItsDialog()
    {
        // Ken's bundle is present, so switching Ken Mode on has data to load.
        using var run = new GameRun("shop-ken-mode", seed: () => { KenModeBought(); HaveBundle("Ken"); });
        run.Boot();
        // The same ToggleKenMode command asks in both directions, and the dialog text says which
        // way it goes.
        string on = run.Do("send Game ChangeSceneByName Character Select", "wait 1", "send Game ToggleKenMode", "wait 1", "screen");
        Assert.Contains("Are you sure you want to play in Ken Mode?", on);
        run.Do("send Dialog OK OnClick", "wait 1");
        // IsInvincible follows Ken Mode: true after confirming on, false after confirming off
        // below.
        Assert.True(Game.IsInvincible);
        string off = run.Do("send Game ToggleKenMode", "wait 1", "screen");
        Assert.Contains("Are you sure you want to exit Ken Mode?", off);
        run.Do("send Dialog OK OnClick", "wait 1");
        Assert.False(Game.IsInvincible);
    }

    [Fact]
    public void KenModeWithoutKensDataTellsTheWaitingScreensTheLoadFailed()
    {
        // Ken Mode is bought and on, but Ken's character data was never downloaded.
        using var run = new GameRun("shop-ken-no-data", seed: () => { KenModeBought(); PlayerPrefs.SetString("IsInvincible", "True"); });
        // The failure is reported during Boot itself, so Boot's returned log is searched and no
        // scene command is needed.
        string log = run.Boot();
        Assert.Contains("Did not load bundle: Ken.unity3d", log);
        // The menu's message embeds the inner load error, so both strings must match.
        Assert.Contains("Error Getting Loaded Character for Fast Bullet Display on Menu: Did not load bundle: Ken", log);
    }

    [Fact]
    public void BuyingAllCharactersIsAnsweredUnpaid()
    {
        // There is no seed, so nothing is owned and nothing is marked bought, and the billing
        // answers the purchase as not paid.
        using var run = new GameRun("shop-all-characters");
        run.Boot();
        string log = run.Do("send Game ChangeSceneByName Character Select", "wait 1", "send Game PurchaseAllCharacters", "wait 1", "screen");
        // The product id appears in lower case in billing log lines.
        Assert.Contains("GoogleIAB: purchase of swchar not paid", log);
        Assert.Contains("status: Purchase Failed..", log);
        // After two more waits the screen is still Character Select, so a failed purchase does not
        // navigate away.
        Assert.Contains("screen: Character Select", run.Do("wait 2", "screen"));
        // Neither the all-characters flag nor the single character's ownership is set by the
        // unpaid purchase.
        Assert.False(Game.ALL_CHARACTERS_UNLOCKED);
        Assert.False(Game.CharacterOwned(1));
    }

    // ---- 5. Upgrades bought with coins

    [Fact]
    public void UpgradeScreenShowsEachPowerUpAndItsButton()
    {
        using var run = new GameRun("shop-upgrades");
        run.Boot();
        // ChangeUpgradePreview takes an index: 0 previews Blazing Bullet, and 2 below previews
        // Extra Life.
        string bullet = run.Do("send Game ChangeSceneByName Upgrade", "wait 1", "send Game ChangeUpgradePreview 0", "screen");
        Assert.Contains("upgradeSelection_TitleLabel: Blazing Bullet", bullet);
        Assert.Contains("powerUpCost: 50", bullet);
        Assert.Contains("upgradeScreenUnlockButton: UNLOCK", bullet);
        // The first songs come with both extra lives.
        string life = run.Do("send Game ChangeUpgradePreview 2", "screen");
        Assert.Contains("upgradeSelection_TitleLabel: Extra Life", life);
        // CONTINUE instead of UNLOCK marks an item already held.
        Assert.Contains("upgradeScreenUnlockButton: CONTINUE", life);
    }

    [Fact]
    public void BlazingBulletIsBoughtForFiftyCoins()
    {
        // 120 coins against a 50-coin price leaves 70.
        using var run = new GameRun("shop-fast-bullet", seed: () => PlayerPrefs.SetInt("Coins", 120));
        run.Boot();
        string dialog = run.Do("send Game ChangeSceneByName Upgrade", "wait 1", "send Game UnlockFastBullet", "wait 1", "screen");
        Assert.Contains("Unlock Blazing Bullet for 50 coins?", dialog);
        // The coins move only after OK: 120 - 50 = 70.
        run.Do("send Dialog OK OnClick", "wait 1");
        Assert.Equal(70, Game.Coins);
        Assert.True(Game.HasFastBullet);
    }

    [Fact]
    public void ShadyShieldIsBoughtForFiftyCoins()
    {
        using var run = new GameRun("shop-shield", seed: () => PlayerPrefs.SetInt("Coins", 120));
        run.Boot();
        string dialog = run.Do("send Game ChangeSceneByName Upgrade", "wait 1", "send Game UnlockShield", "wait 1", "screen");
        Assert.Contains("Unlock Shady Shield for 50 coins?", dialog);
        run.Do("send Dialog OK OnClick", "wait 1");
        Assert.Equal(70, Game.Coins);
        // The shield is stored as an int (1, default 0), unlike the string flags used elsewhere.
        Assert.Equal(1, PlayerPrefs.GetInt("HasShield", 0));
    }

    [Fact]
    public void AnExtraLifeForTheCurrentSongIsBoughtForTenCoins()
    {
        // 30 coins and a 10-coin price leave 20 after buying.
        using var run = new GameRun("shop-extra-life", seed: () => PlayerPrefs.SetInt("Coins", 30));
        run.Boot();
        // Extra lives are sold from list index 12 on, the first battle of round 3's second song.
        Game.SelectedLevel = 12;
        string dialog = run.Do("send Game ChangeSceneByName Upgrade", "wait 1", "send Game BuyExtraLife", "wait 1", "screen");
        // Only the prefix is matched because the price follows it.
        Assert.Contains("Unlock Extra Life for", dialog);
        run.Do("send Dialog OK OnClick", "wait 1");
        Assert.Equal(20, Game.Coins);
        // The key uses the entry's levelID, not the list index, so the life is recorded per
        // battle; one purchase gives only the first life, leaving HasExtraLife2 false.
        Assert.Equal("True", PlayerPrefs.GetString("HasExtraLife1 Level " + Game.Levels[12].levelID, "false"));
        Assert.False(Game.HasExtraLife2);
    }

    // ---- 6. Store and in-app purchases

    [Fact]
    public void WithRapGodAllowedTheStorePricesItUntilItsRoundIsOwned()
    {
        // The seed turns on the Rap God item so the store shows it with a price.
        using var run = new GameRun("shop-rap-god", seed: () => PlayerPrefs.SetString("Allow RapGod", "True"));
        run.Boot();
        run.Do("send Game ChangeSceneByName Store", "wait 1");
        // Field, imported from GameRun, is given the object and a field name; the label found here
        // is read again after the store is reopened.
        UILabel rapGod = Field<GameObject>(Game.Instance, "store_RapGodUnlockButton").GetComponentInChildren<UILabel>();
        Assert.Equal("$4.99", rapGod.text);
        // Round 4 owned and its seventh battle (list index 21, levelID 22) owned.
        PlayerPrefs.SetString("Round 4 Owned", "true");
        PlayerPrefs.SetString("LevelOwned-22", "true");
        run.Do("send Game ChangeSceneByName Title", "wait 1", "send Game ChangeSceneByName Store", "wait 1");
        // The same label object now reads OWNED.
        Assert.Equal("OWNED", rapGod.text);
    }

    [Fact]
    public void BuyingAProductIsAnsweredUnpaidAndGrantsNothing()
    {
        // Five coins let the test show that an unpaid 1,000-coin pack leaves the balance
        // unchanged.
        using var run = new GameRun("shop-buy-product", seed: () => PlayerPrefs.SetInt("Coins", 5));
        run.Boot();
        // PrePurchase only shows a dialog with the product and its price; the billing request
        // comes on OK.
        string dialog = run.Do("send Game ChangeSceneByName Store", "wait 1", "send Game PrePurchase SWGC100", "wait 1", "screen");
        Assert.Contains("Get 1,000 coins", dialog);
        Assert.Contains("Dialog Sub Text: $0.99", dialog);
        string log = run.Do("send Dialog OK OnClick", "wait 1", "screen");
        Assert.Contains("GoogleIAB: purchase of swgc100 not paid", log);
        Assert.Contains("status: Purchase Failed..", log);
        Assert.Contains("screen: Store", run.Do("wait 2", "screen"));
        // The balance is still 5 after the unpaid purchase.
        Assert.Equal(5, Game.Coins);
    }

    [Fact]
    public void StoreScreenShowsOwnedProductsAndPrices()
    {
        // Every character but Ken bought one by one counts as owning them all.
        using var run = new GameRun("shop-store-state", seed: () =>
        {
            // The ads-removal flag alone makes the remove-ads button read OWNED.
            PlayerPrefs.SetString("Ads Disabled", "True");
            // Indices 1 to 6 are set; index 0 is owned with nothing set, and 7 is Ken, so every
            // other character is covered.
            for (int i = 1; i <= 6; i++) PlayerPrefs.SetString("CharacterOwned-" + i, "true");
        });
        run.Boot();
        string screen = run.Do("send Game ChangeSceneByName Store", "wait 1", "screen");
        Assert.Contains("store_removeAdsButton: OWNED", screen);
        Assert.Contains("store_allCharactersUnlockButton: OWNED", screen);
        // Items not owned show their prices.
        Assert.Contains("store_fullGameUnlockButton: $9.99", screen);
        Assert.Contains("store_ThreeLivesForeverUnlockButton: $0.99", screen);
        // The server's switches took the Rap God item, and its price with it, out of the store.
        Assert.DoesNotContain("store_RapGodUnlockButton", screen);
    }

    [Fact]
    public void RestorePurchasesRecordsWhatTheStoreLists()
    {
        using var run = new GameRun("shop-restore");
        run.Boot();
        // The finally block clears the marked purchase even when an assert fails, so later tests
        // do not see swchar as bought.
        try
        {
            GoogleIAB.TestMarkBought("swchar");
            string log = run.Do("send Game ChangeSceneByName Store", "wait 1", "send Game RestorePurchases", "wait 1", "screen");
            Assert.Contains("Restoring purchase: swchar", log);
            // The status label is read off StoreController.Instance; StartsWith allows more text
            // after the message.
            Assert.StartsWith("Purchases have been Restored..", Field<UILabel>(StoreController.Instance, "status").text);
            Assert.True(Game.ALL_CHARACTERS_UNLOCKED);
            // Only swchar was listed, so ads stay enabled.
            Assert.False(Game.ADS_DISABLED);
            // After a successful restore the game moves on to Level Select.
            Assert.Contains("screen: Level Select", run.Do("wait 2", "screen"));
        }
        finally { GoogleIAB.TestClearBought(); }
    }

    [Fact]
    public void GetCoinsNowGoesToTheStore()
    {
        using var run = new GameRun("shop-get-coins");
        run.Boot();
        // With no coins seeded, choosing Rival shows the not-enough-coins dialog, whose OK leads
        // to the Store.
        string dialog = run.Do("send Game ChangeSceneByName Character Select", "wait 1", "send Game ChangeCharacter 1", "wait 1", "screen");
        Assert.Contains("You don't have enough coins to unlock Rival.", dialog);
        string screen = run.Do("send Dialog OK OnClick", "wait 1", "screen");
        Assert.Contains("screen: Store", screen);
        // The selection stays at the default 0.
        Assert.Equal(0, Game.SelectedCharacter);
    }

    // ---- Rules the jobs rest on

    [Fact]
    public void CharacterOwnershipFollowsItsPurchaseAllCharactersAndKenMode()
    {
        // The run is never booted; CharacterOwned is checked straight against prefs and Game
        // statics.
        using var run = new GameRun("shop-owned-rules");
        // Index 0 is owned with no flags set.
        Assert.True(Game.CharacterOwned(0));
        Assert.False(Game.CharacterOwned(1));
        PlayerPrefs.SetString("CharacterOwned-1", "true");
        Assert.True(Game.CharacterOwned(1));
        Assert.False(Game.CharacterOwned(2));
        // The all-characters flag makes index 2 owned without its own key.
        Game.ALL_CHARACTERS_UNLOCKED = true;
        Assert.True(Game.CharacterOwned(2));
        // Ken (the last character) comes only with Ken Mode, and Ken Mode only while the server allows it.
        Assert.False(Game.CharacterOwned(7));
        PlayerPrefs.SetString("HasInvincibility", "True");
        // HasInvincibility alone is not enough while enableKM is false.
        Assert.False(Game.CharacterOwned(7));
        Game.enableKM = true;
        Assert.True(Game.CharacterOwned(7));
        // With the all-characters flag cleared again, FULLGAMEUNLOCKED on its own makes index 3
        // owned.
        Game.ALL_CHARACTERS_UNLOCKED = false;
        PlayerPrefs.SetString("FULLGAMEUNLOCKED", "true");
        Assert.True(Game.CharacterOwned(3));
    }

    [Fact]
    public void AProductTheStoreListsAsBoughtIsRecordedWithoutAskingForPayment()
    {
        using var run = new GameRun("shop-grant-rules");
        run.Boot();
        try
        {
            // Because swtl is listed as bought, BuyProduct records it without issuing a
            // "Purchasing" request.
            GoogleIAB.TestMarkBought("swtl");
            string bought = run.Do("send Game ChangeSceneByName Store", "wait 1", "send Game BuyProduct SWTL", "wait 1", "screen");
            Assert.Contains("Already Had Past Purchase: swtl", bought);
            Assert.DoesNotContain("Purchasing swtl", bought);
            Assert.Contains("status: Thank you! Enjoy your purchase!", bought);
            Assert.True(Game.THREELIVESFOREVER);
        }
        finally { GoogleIAB.TestClearBought(); }
    }

    [Fact]
    public void RestoreNeverGivesCoinPacksAgainAndFailsWithoutBilling()
    {
        using var run = new GameRun("shop-restore-rules");
        run.Boot();
        // billingSupported is a private static on Game, fetched by reflection so it can be
        // switched off below and set back to true in finally.
        var billing = typeof(Game).GetField("billingSupported", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
        try
        {
            GoogleIAB.TestMarkBought("swgc100");
            GoogleIAB.TestMarkBought("swtl");
            // Both a coin pack and swtl are listed; restore grants swtl but adds no coins, so the
            // balance stays 0.
            run.Do("send Game ChangeSceneByName Store", "wait 1", "send Game RestorePurchases", "wait 3");
            Assert.True(Game.THREELIVESFOREVER);
            Assert.Equal(0, Game.Coins);
            // Where billing is not supported the restore fails at once.
            billing.SetValue(null, false);
            string failed = run.Do("send Game RestorePurchases", "wait 1", "screen");
            Assert.StartsWith("Could not Restore Purchases..", Field<UILabel>(StoreController.Instance, "status").text);
            // No inventory query is made once billing is unsupported.
            Assert.DoesNotContain("GoogleIAB: inventory", failed);
        }
        finally { GoogleIAB.TestClearBought(); billing.SetValue(null, true); }
    }

    [Fact]
    public void PurchaseDialogShowsOwnedProductsAndRefusesOffline()
    {
        // The seed makes the product already owned, so the dialog shows OWNED and OK sends nothing
        // to billing.
        using (var run = new GameRun("shop-owned-dialog", seed: () => PlayerPrefs.SetString("THREELIVESFOREVER", "True")))
        {
            run.Boot();
            string owned = run.Do("send Game ChangeSceneByName Store", "wait 1", "send Game PrePurchase SWTL", "wait 1", "screen");
            Assert.Contains("Dialog Sub Text: OWNED", owned);
            string closed = run.Do("send Dialog OK OnClick", "wait 1");
            Assert.DoesNotContain("GoogleIAB", closed);
        }
        // With offline set, OK on the purchase dialog shows the connection message and never
        // reaches billing.
        using (var run = new GameRun("shop-offline-dialog", offline: true))
        {
            run.Boot();
            run.Do("send Game ChangeSceneByName Store", "wait 1", "send Game PrePurchase SWTL", "wait 1");
            string offline = run.Do("send Dialog OK OnClick", "wait 1", "screen");
            Assert.Contains("You must have an internet connection to purchase this item.", offline);
            Assert.DoesNotContain("GoogleIAB", offline);
        }
    }

    [Fact]
    public void CoinPurchasesAreRefusedWhenShortAndSkippedWhenOwned()
    {
        // 40 coins is short of the 50-coin price of both upgrades.
        using var run = new GameRun("shop-coin-rules", seed: () => PlayerPrefs.SetInt("Coins", 40));
        run.Boot();
        string shortOfCoins = run.Do("send Game ChangeSceneByName Upgrade", "wait 1", "send Game UnlockFastBullet", "wait 1", "screen");
        Assert.Contains("You don't have enough coins to unlock Blazing Bullet.", shortOfCoins);
        // Cancel closes the refusal without buying anything.
        run.Do("send Dialog Cancel OnClick", "wait 1");
        // A battle that needs the shield tells how many coins are missing.
        Game.Levels[Game.SelectedLevel].ShieldPuzzle = true;
        string puzzle = run.Do("send Game UnlockShield", "wait 1", "screen");
        Assert.Contains("You need 10 more coins to get it.", puzzle);
        run.Do("send Dialog OK OnClick", "wait 1");
        // Neither refusal charged coins or granted an upgrade.
        Assert.Equal(40, Game.Coins);
        Assert.False(Game.HasFastBullet);
        Assert.False(Game.HasShield);
        // With the shield already held, UnlockShield shows no dialog at all.
        Game.HasShield = true;
        string owned = run.Do("send Game UnlockShield", "wait 1", "screen");
        Assert.DoesNotContain("Dialog Text", owned);
    }

    [Fact]
    public void ACharacterWithoutItsDataIsNeitherBoughtOfflineNorChosenWhenTheDownloadIsCancelled()
    {
        // Offline with enough coins, confirming the buy shows the connection message, and coins
        // and ownership stay unchanged.
        using (var run = new GameRun("shop-character-offline", offline: true, seed: () => PlayerPrefs.SetInt("Coins", 1000)))
        {
            run.Boot();
            run.Do("send Game ChangeSceneByName Character Select", "wait 1", "send Game ChangeCharacter 1", "wait 1");
            string offline = run.Do("send Dialog OK OnClick", "wait 1", "screen");
            Assert.Contains("You must be connected to the internet to buy/download characters.", offline);
            Assert.Equal(1000, Game.Coins);
            Assert.False(Game.CharacterOwned(1));
        }
        // The character is owned but has no bundle; cancelling the download leaves selection at 0
        // and writes no file.
        using (var run = new GameRun("shop-character-cancel", seed: () => PlayerPrefs.SetString("CharacterOwned-1", "true")))
        {
            run.Boot();
            run.Do("send Game ChangeSceneByName Character Select", "wait 1", "send Game ChangeCharacter 1", "wait 1", "send Dialog Cancel OnClick", "wait 1");
            Assert.Equal(0, Game.SelectedCharacter);
            Assert.False(File.Exists(Path.Combine(run.DataDir, "Rival.character_android")));
        }
    }
}
