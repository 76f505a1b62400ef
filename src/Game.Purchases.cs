/*
 * Runs the store side of the game: an optional rewarded video that pays coins, the confirm dialog
 * shown before a purchase, the Google in-app billing flow, restoring past purchases, and applying
 * what each product unlocks. A store button calls PrePurchase, which shows a dialog; its confirm
 * button reaches DoPurchase by name, and DoPurchase hands off to PurchaseProduct. PurchaseProduct
 * asks Google for the inventory and then either records an earlier purchase or starts a new one.
 * Every path that succeeds ends in StorePurchaseRecord, which sets the static unlock flags, grants
 * coins, refreshes the screens and logs an analytics event. Every SDK callback is a lambda that
 * removes itself once it has handled its result.
 */
using System;
using Prime31;
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

public partial class Game : MonoBehaviour
{
    #region EVENTS
    /// <summary>
    /// Shows a Chartboost rewarded video and pays coinRewardAmount only when the completion
    /// callback fires for this placement. Complete, fail and dismiss each remove all three
    /// handlers, so the next call starts with no stale listeners. If no video is cached, nothing is
    /// shown, a cache request is made for a later tap, and the player is told to retry.
    /// </summary>
    private void DoWatchCoinVideoFromStore(int coinRewardAmount)
    {
        CloseConfirmationDialog();

        // Chartboost events are global, so every handler compares its location with this one and
        // ignores events raised for other placements.
        ChartboostSDK.CBLocation loc = ChartboostSDK.CBLocation.locationFromName("Store Screen Offer");
        // All three delegates are declared null before they are assigned, so that each lambda can
        // refer to the others, and to itself, when it unsubscribes.
        Action<ChartboostSDK.CBLocation, int> completed = null;
        Action<ChartboostSDK.CBLocation, ChartboostSDK.CBImpressionError> failed = null;
        Action<ChartboostSDK.CBLocation> dismissed = null;
        completed = (location, reward) =>
        {
            if (location == loc)
            {
                // The handlers are removed before any reward is given, so a second completion
                // event for this placement cannot credit the coins twice.
                ChartboostSDK.Chartboost.didFailToLoadRewardedVideo -= failed;
                ChartboostSDK.Chartboost.didCompleteRewardedVideo -= completed;
                ChartboostSDK.Chartboost.didDismissRewardedVideo -= dismissed;

                Coins += coinRewardAmount;

                Dictionary<string, string> eventValues = new Dictionary<string, string>();
                eventValues.Add("Offer Reward Amount Earned", coinRewardAmount.ToString());
                FlurryAnalytics.logEvent("Completed a Store Coin Video Offer (Android)", eventValues);

                ShowSimpleDialog(string.Format("You just received {0} coins. Thank you for supporting Shady Wars.", coinRewardAmount.ToString("n0")));

                AudioManager.Instance.PlaySound(AudioManager.Sounds.Coin);

                // Only the 50-coin offer gets a cooldown. It is measured from the server's time
                // string rather than the device clock, and a reminder is scheduled for when it
                // ends. For example, a server date of the 1st gives a next-available date 30 days
                // later. DateTime.Parse throws if latestServerDateString cannot be parsed.
                if (coinRewardAmount == 50)
                {
                    //set the cooldown for the next time we can get this reward
                    StoreCoin50_NextAvailableDate_UTC_ServerTime = DateTime.Parse(latestServerDateString).AddDays(30.0f);
                    Schedule50StoreCoinNotification();
                }

                // The cooldown key includes the amount, so a 50-coin reward writes
                // "StoreCoinReward isOnCoolDown: 50" and leaves other amounts alone. The second
                // key does not depend on the amount.
                PlayerPrefs.SetString("StoreCoinReward isOnCoolDown: " + coinRewardAmount, "true");
                PlayerPrefs.SetString("StoreCoinReward mustPlayLevelFirst?", "true");
               
                // The buttons are redrawn so the offer shows its cooldown state straight away.
                UpdateStorePurchaseButtons();
            }
        };
        // A failed load only cleans up and redraws the buttons. The player gets no dialog and no
        // coins.
        failed = (location, error) =>
        {
            if (location == loc)
            {
                ChartboostSDK.Chartboost.didFailToLoadRewardedVideo -= failed;
                ChartboostSDK.Chartboost.didCompleteRewardedVideo -= completed;
                ChartboostSDK.Chartboost.didDismissRewardedVideo -= dismissed;

                //Update the store buttons
                UpdateStorePurchaseButtons();
            }
        };
        // A video closed before it completes raises no completion, so its handlers go here.
        dismissed = location =>
        {
            if (location == loc)
            {
                ChartboostSDK.Chartboost.didFailToLoadRewardedVideo -= failed;
                ChartboostSDK.Chartboost.didCompleteRewardedVideo -= completed;
                ChartboostSDK.Chartboost.didDismissRewardedVideo -= dismissed;
            }
        };

        // Subscription happens before showRewardedVideo, so a callback raised during the show call
        // is not missed.
        ChartboostSDK.Chartboost.didFailToLoadRewardedVideo += failed;
        ChartboostSDK.Chartboost.didCompleteRewardedVideo += completed;
        ChartboostSDK.Chartboost.didDismissRewardedVideo += dismissed;

        if (ChartboostSDK.Chartboost.hasRewardedVideo(loc))
        {
            ChartboostSDK.Chartboost.showRewardedVideo(loc);
        }
        else
        {
            // With no video to show, the handlers just added are removed again. Without this they
            // would stay attached and could fire on a later video started elsewhere.
            ChartboostSDK.Chartboost.didFailToLoadRewardedVideo -= failed;
            ChartboostSDK.Chartboost.didCompleteRewardedVideo -= completed;
            ChartboostSDK.Chartboost.didDismissRewardedVideo -= dismissed;

            ChartboostSDK.Chartboost.cacheRewardedVideo(loc);
            ShowSimpleDialog("Sorry, no video is available now. Please try again later.");
        }
    }

    /// <summary>
    /// Schedules a notification by name once registration finishes. A null or empty name, or any
    /// name other than "StoreCoin50", does nothing.
    /// </summary>
    public void DoRegisterForNotifications(string notificationToRegisterWhenDone = "")
    {

        if (!string.IsNullOrEmpty(notificationToRegisterWhenDone))
        {
            switch (notificationToRegisterWhenDone)
            {
                case "StoreCoin50":
                    Schedule50StoreCoinNotification();
                    break;
                default:
                    break;
            }
        }
    }


    /// <summary>
    /// Schedules the Android local reminder that the 50-coin store offer can be claimed again. The
    /// extra data and group key tag it as this reminder within the game's notification group.
    /// </summary>
    public void Schedule50StoreCoinNotification()
    {
        Debug.Log("Scheduling local notification for 50 coins offer on store page.");

        AndroidNotificationConfiguration notif = new AndroidNotificationConfiguration(1800L, "Shady Wars", "Get 50 FREE coins now!", "Open app and go to shop page now to get your coins!")
        {
            extraData = "shady-wars-fifty-coins",
            groupKey = "shady-wars"
        };
        EtceteraAndroid.scheduleNotification(notif);
    }
    #endregion

    #region STORE EVENTS

    /// <summary>
    /// Builds the description and price for productId and decides whether it is already owned. An
    /// owned product gets a dialog with "OWNED" whose only action closes it. Any other product gets
    /// a dialog whose confirm calls DoPurchase with the id. An id not in the switch leaves desc and
    /// price empty and skipPurchase false, so it still gets a buy dialog.
    /// </summary>
    public void PrePurchase(string productId)
    {
        string desc = String.Empty;
        string price = String.Empty;
        Boolean skipPurchase = false;

        switch (productId)
        {
            case "SWGC100":
                desc = "1,000 Coins\n\nGet 1,000 coins to unlock songs, characters, power ups, and lives!";
                price = "$0.99";
                break;
            case "SWGC250":
                desc = "3,000 Coins\n\nGet 3,000 coins to unlock songs, characters, power ups, and lives!";
                price = "$1.99";
                break;
            case "SWCHAR":
                {
                    desc = "All Characters\n\nUnlock every character in the game - Eminem, Paul,\nRoyce da 5'9\", Yelawolf, Chops and Quince.";

                    price = "$0.99";

                    // Counts characters still to unlock, leaving out any whose display name
                    // contains "KEN" in any case. For example, with seven characters, five owned,
                    // and one name containing "Ken", the count is 1, so the pack can still be
                    // bought.
                    int numLeftToUnlock = 0;

                    for (int characterIndex = 0;
                        characterIndex < CharacterLibrary.CharacterList.Count;
                        characterIndex++)
                    {
                        if (!CharacterOwned(characterIndex)
                            && !CharacterLibrary.CharacterList[characterIndex]
                                .displayName.ToUpper().Contains("KEN"))
                        {
                            numLeftToUnlock += 1;
                        }
                    }

                    // The pack shows as owned either when it was bought or when every character it
                    // covers is already unlocked one by one.
                    skipPurchase = ALL_CHARACTERS_UNLOCKED || numLeftToUnlock == 0;
                    break;
                }
            case "SWTOA":
                desc = "Remove Ads\n\nDisable banner ads and get 1,000 coins! You'll still have the option to earn coins by watching video ads.";
                price = "$1.99";

                skipPurchase = ADS_DISABLED;
                break;
            case "SWUG":
                // The two format slots add optional text depending on which content is enabled.
                // With both flags off, the text reads "Unlock the entire game now!" and drops the
                // mode phrase.
                desc = string.Format("Unlock All Content\n\nUnlock the entire game{0}\nPlay songs and battles in any order and get every power up, character, {1}and no Ads!", enableRG ? ", including Rap God, Now!" : " now!", enableKM ? "Ken Mode " : string.Empty);
                price = "$9.99";

                skipPurchase = FULLGAMEUNLOCKED;
                break;
            case "SWROUND1":
                desc = GetRoundHeaderPopupText(0);
                if (!HasRound1IAP) desc += "\n\nPurchase now to unlock every song in " + GetWarName(0);
                price = "$0.99";
                skipPurchase = HasRound1IAP;
                break;
            case "SWROUND2":
                desc = GetRoundHeaderPopupText(1);
                if (!HasRound2IAP) desc += "\n\nPurchase now to unlock every song in " + GetWarName(1);
                price = "$0.99";
                // Round 2 also counts as owned through the "Round 2 Owned" preference, which the
                // full-game unlock sets. Round 3 below works the same way.
                skipPurchase = HasRound2IAP || PlayerPrefs.GetString("Round 2 Owned", "false") == "true";
                break;
            case "SWIII":
                desc = GetRoundHeaderPopupText(2);
                if (!HasRound3IAP) desc += "\n\nPurchase now to unlock every song in " + GetWarName(2);
                price = "$0.99";
                skipPurchase = HasRound3IAP || PlayerPrefs.GetString("Round 3 Owned", "false") == "true";
                break;
            case "SWIV":
                desc = GetRoundHeaderPopupText(3);
                price = "$4.99";

                // When enableRG is set, this finds the index of the first level in group 3. First
                // throws if no such level exists.
                var levelIndex = enableRG ? 
                        Levels.IndexOf(Levels.First(s => s.groupID == 3)) 
                        : 8675309;

                // Without the direct purchase flag, this product counts as owned only if the
                // round-4 preference is set and the level six places after that first group-3
                // level is owned. For example, a first group-3 level at index 20 means level 26 is
                // checked.
                skipPurchase = HasRapGodIAP || (PlayerPrefs.GetString("Round 4 Owned", "false") == "true" && LevelOwned(levelIndex + 6));
                if (!skipPurchase) desc += string.Format("\n\nPurchase now to unlock every song in " + GetWarName(3) + " plus Double Up,{0} Max Lives, and 1,000 coins!", enableKM ? " Ken Mode," : string.Empty);
                break;
            case "SWSH":
                desc = "Shady Hype\n\nTurn Shady loose to get you hyped while playing the game!";
                price = "FREE";
                skipPurchase = OwnVoiceOver;
                break;
            case "SWTL":
                desc = "Max Lives\n\nTriple your chances of winning!  Get 3 lives on all battles for all songs!";
                price = "$0.99";
                skipPurchase = THREELIVESFOREVER;
            // The voice clip plays whenever the dialog opens, owned or not. The same holds for the
            // other PlaySound calls in this switch.
            ShadyHypeController.Instance.PlaySound("SHMaxLives");
                break;
            case "SWRS":
                desc = "Robo Shooter\n\nGet help to Battle 'Em All with this friendly drone that automatically fires at all enemy drones!";
                price = "$0.99";
                skipPurchase = HasRoboShooter;
            ShadyHypeController.Instance.PlaySound("SHRoboShooter");
                break;
            case "SWGODMODE":
                desc = "Ken Mode\n\nNeed max protection? Then play in Ken Mode where you can't die. Your scores may suck but you'll dominate every battle.";
                price = "$1.99";
                skipPurchase = HasInvincibility;
                break;
            case "SWSPP":
                desc = "Super Power Pack\n\nPut more power in your hands with 3 Hyper Zaps, 5 Berzerk Bullets and 15 sec of Shady Screens. You'll get one of these in every battle!\n\nHyper Zaps clear the screen of enemies and lyrics. Berzerk Bullets spray the screen with each shot! Shady Screens catch lyrics and give you places to hide.";
                price = "$0.99";
                skipPurchase = HasSuperPowerPack;
            ShadyHypeController.Instance.PlaySound("SHHyperPowerPack");
                break;
            case "SWDOUBLE":
                desc = "Double Up\n\nDouble the power of each life, shield time and bullet count for every battle. Survive two enemy hits or two missed lyrics with each life! And with twice the shield time and bullet count you'll have twice as much fun!";
                price = "$0.99";
                skipPurchase = HasDoubleTroubleIAP;
            ShadyHypeController.Instance.PlaySound("SHDoubleUp");
                break;
        }
        if (!skipPurchase)
        {
            // "DoPurchase" and "CloseConfirmationDialog" are passed as method names and sent to
            // gameObject, with productId as a string argument. Renaming either method breaks these
            // buttons without any compile error.
            ShowConfirmationDialog(
                desc,
                price,
                "DoPurchase",
                gameObject,
                productId, UIButtonMessage.ArgumentType.String,
                true,
                "CloseConfirmationDialog");
        }
        else
        {
            ShowConfirmationDialog(
                desc,
                "OWNED",
                "CloseConfirmationDialog",
                gameObject,
                null, UIButtonMessage.ArgumentType.None,
                false);
        }
    }

    /// <summary>
    /// Runs when the confirm button is pressed. It closes the dialog and, during gameplay, hides
    /// the level-end panel so the store overlay is not left behind it. It then starts the purchase.
    /// </summary>
    private void DoPurchase(string productId)
    {
        Debug.Log("DoPurchase productId: " + productId);
        CloseConfirmationDialog();
        if (SceneController.CurrentSceneName.ToUpper().Contains("GAMEPLAY"))
        {
            GamePlay.Instance.HideLevelEndPanel();
        }

        // This product is free. It is recorded locally and the started and success events are
        // raised at once, with no billing call.
        if (productId == "SWSH")
        {
            StorePurchaseRecord(productId);
            string source = "Store";

            if (PurchaseStarted != null)
                PurchaseStarted("Connecting to Store. Please Wait.", source);

            if (PurchaseSuccess != null)
                PurchaseSuccess();

            return;
        }

        // Store ids are lowercased here because the Google product ids compared in this file are
        // lowercase.
        PurchaseProduct(productId.ToLower());
    }

    /// <summary>
    /// When billing is unavailable, this reports RestoreFailed and makes no query. Otherwise it
    /// asks Google for the inventory of the fixed list of non-coin products.
    /// </summary>
    public void RestorePurchases()
    {
        // Records again every product the store's inventory lists as bought, as a repeated
        // purchase does. Coin packs are not asked for, so their coins are never given twice.
        if (!billingSupported)
        {
            if (RestoreFailed != null)
                RestoreFailed();
            return;
        }

        string[] products = new string[] { "swchar", "swtoa", "swug", "swround1", "swround2", "swiii", "swiv", "swtl", "swrs", "swgodmode", "swspp", "swdouble" };

        Action<string> queryFailed = null;
        Action<List<GooglePurchase>, List<GoogleSkuInfo>> querySucceeded = null;
        queryFailed = error =>
        {
            Debug.Log("Restore queryFailed: " + error);
            GoogleIABManager.queryInventoryFailedEvent -= queryFailed;
            GoogleIABManager.queryInventorySucceededEvent -= querySucceeded;

            if (RestoreFailed != null)
                RestoreFailed();
        };
        querySucceeded = (purchases, skus) =>
        {
            GoogleIABManager.queryInventoryFailedEvent -= queryFailed;
            GoogleIABManager.queryInventorySucceededEvent -= querySucceeded;

            foreach (GooglePurchase purchase in purchases)
            {
                // The inventory is checked against the list again, so any other owned product in
                // the answer is not recorded.
                if (products.Contains(purchase.productId))
                {
                    Debug.Log("Restoring purchase: " + purchase.productId);
                    StorePurchaseRecord(purchase.productId);
                }
            }

            if (RestoreSuccess != null)
                RestoreSuccess();
        };

        //Listeners first, so an answer cannot arrive before them
        GoogleIABManager.queryInventoryFailedEvent += queryFailed;
        GoogleIABManager.queryInventorySucceededEvent += querySucceeded;
        GoogleIAB.queryInventory(products);
    }

    public void BuyProduct(string purchaseID)
    {
        PurchaseProduct(purchaseID);
    }


    public void PurchaseAllCharacters()
    {
        PurchaseProduct("SWCHAR");
    }

    /// <summary>
    /// Static so it can be called without the instance. It still uses Instance for dialogs. With no
    /// network, it shows a message and raises no purchase events. Otherwise it raises
    /// PurchaseStarted with a source label, then queries the inventory for this one product to
    /// decide between a new purchase and a repeat.
    /// </summary>
    public static void PurchaseProduct(string purchaseID)
    {
        Debug.Log("Starting Purchase of productID: " + purchaseID);

        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            Instance.ShowSimpleDialog("You must have an internet connection to purchase this item.");
            return;
        }

        if (PurchaseStarted != null)
        {
            string source = "Store";
            // The source is chosen from the current scene name, checked in this order: character
            // select, then gameplay, which passes null, then level select. Any other scene keeps
            // "Store".
            if (SceneController.CurrentSceneName.ToUpper().Contains("CHARACTER"))
            {
                source = "Character Select";
            }
            else if (SceneController.CurrentSceneName.ToUpper().Contains("GAMEPLAY"))
            {
                source = null;
            }
            else if (SceneController.CurrentSceneName.ToUpper().Contains("LEVEL SELECT"))
            {
                source = "Level Select";
            }
            PurchaseStarted("Connecting to Store. Please Wait.", source);
        }

        #region android
        if (billingSupported)
        {
            //REFRESH AND CHECK
            Debug.Log("IAB Sending QueryInventory " + purchaseID.ToLower());

            //ask for the purchased state of this purchase
            GoogleIAB.queryInventory(new string[] { purchaseID.ToLower() });

            //set listener for query results
            Action<string> queryFailed = null;
            // A failed inventory query reports PurchaseFailed, and no purchase is attempted.
            queryFailed = error =>
            {
                Debug.Log("queryFailed: " + error);
                GoogleIABManager.queryInventoryFailedEvent -= queryFailed;

                //Show error to user
                if (PurchaseFailed != null)
                    PurchaseFailed();
            };
            GoogleIABManager.queryInventoryFailedEvent += queryFailed;

            Action<List<GooglePurchase>, List<GoogleSkuInfo>> querySucceeded = null;
            // Reads the inventory answer. An unconsumed coin pack takes priority: it is consumed
            // first, and the purchase is retried from StartConsume. If the requested product is
            // already owned, success is raised and the record is stored again. Only when it is not
            // owned does a real purchase start.
            querySucceeded = (purchases, products) =>
            {
                Debug.Log("querySucceeded: " + purchases.Count + " / " + products.Count);
                foreach (GooglePurchase p in purchases)
                    Debug.Log("purchases " + p.productId + " / " + p.purchaseToken);
                foreach (GoogleSkuInfo p in products)
                    Debug.Log("products " + p.productId + " / " + p.title);

                //Clean up listeners
                GoogleIABManager.queryInventorySucceededEvent -= querySucceeded;

                Boolean alreadyPurchased = false;
                foreach (GooglePurchase purchase in purchases)
                {
                    // A coin pack still in the inventory blocks buying another. This check comes
                    // before the id match, so any outstanding pack, even one that was not
                    // requested, sends the flow to StartConsume and skips the rest of this
                    // handler.
                    if (purchase.productId == "swgc100" || purchase.productId == "swgc250")
                    {
                        StartConsume(purchase.productId);
                        return;
                    }

                    //is this the purchase we just sent?
                    if (purchase.productId == purchaseID.ToLower())
                    {
                        // The loop stops at the first match; the record itself is stored after the
                        // loop.
                        alreadyPurchased = true;

                        //Give credit
                        if (PurchaseSuccess != null)
                            PurchaseSuccess();

                        break;
                    }
                }

                //if we haven't already purchased this item
                if (!alreadyPurchased)
                {
                    //setup event handlers
                    Action<string, int> purchFailed = null;
                    // Purchase handlers are attached only once the product is known not to be
                    // owned. Each handler removes both itself and the other, so each purchase gets
                    // at most one result.
                    Action<GooglePurchase> purchSucceeded = null;

                    //Purchase failure event handler
                    purchFailed = (error, val) =>
                    {
                        Debug.Log("purchFailed: " + error + " / " + val);

                        //Clean up listeners
                        GoogleIABManager.purchaseSucceededEvent -= purchSucceeded;
                        GoogleIABManager.purchaseFailedEvent -= purchFailed;

                        //Show error message to user
                        if (PurchaseFailed != null)
                            PurchaseFailed();
                    };

                    //Purchase success event handler
                    purchSucceeded = p =>
                    {
                        Debug.Log("purchSucceeded: " + p.productId);

                        //Clean up listeners
                        GoogleIABManager.purchaseSucceededEvent -= purchSucceeded;
                        GoogleIABManager.purchaseFailedEvent -= purchFailed;

                        // Credit is recorded under the requested id rather than the id on the
                        // returned purchase, so the two are assumed to refer to the same product.
                        StorePurchaseRecord(purchaseID.ToLower());

                        if (PurchaseSuccess != null)
                            PurchaseSuccess();

                        // Coin packs are consumed only after StorePurchaseRecord has added the
                        // coins. This way the credit is given before the item leaves the inventory
                        // and the pack can be bought again.
                        if (p.productId == "swgc100" || p.productId == "swgc250")
                        {
                            GoogleIAB.consumeProduct(p.productId); //consume after we use award coins
                        }
                    };

                    //Add listeners
                    GoogleIABManager.purchaseFailedEvent += purchFailed;
                    GoogleIABManager.purchaseSucceededEvent += purchSucceeded;

                    //Tell Google to process Purchase
                    Debug.Log("Purchasing " + purchaseID.ToLower());
                    GoogleIAB.purchaseProduct(purchaseID.ToLower());
                }
                else
                {
                    // A product that is already owned is treated as a repeat purchase, so its
                    // unlocks are applied again. PurchaseSuccess has already been raised inside
                    // the loop.
                    Debug.Log("Already Had Past Purchase: " + purchaseID.ToLower());

                    //this must be a repurchase - since already purchased just record again
                    StorePurchaseRecord(purchaseID.ToLower());
                }

            };

            GoogleIABManager.queryInventorySucceededEvent += querySucceeded;

        }
        else
        {
            Debug.Log("Cancelling purchase, Billing Not Supported");
            if (PurchaseFailed != null)
                PurchaseFailed();
        }
        #endregion
    }

    /// <summary>
    /// Consumes an outstanding coin pack so it can be bought again. Success feeds the same id back
    /// into PurchaseProduct, which queries again, finds the pack gone and starts a fresh purchase.
    /// Failure reports PurchaseFailed.
    /// </summary>
    static void StartConsume(string productId)
    {
        //setup event handlers
        Action<string> consumePurchaseFailedEvent = null;
        Action<GooglePurchase> consumePurchaseSucceededEvent = null;

        //Purchase failure event handler
        consumePurchaseFailedEvent = error =>
        {
            Debug.Log("consumePurchaseFailedEvent: " + error);

            //Clean up listeners
            GoogleIABManager.consumePurchaseFailedEvent -= consumePurchaseFailedEvent;
            //Show error message to user
            if (PurchaseFailed != null)
                PurchaseFailed();
        };

        consumePurchaseSucceededEvent = purchase =>
        {
            Debug.Log("consumePurchaseSucceededEvent: " + purchase.productId);

            //Clean up listeners
            GoogleIABManager.consumePurchaseSucceededEvent -= consumePurchaseSucceededEvent;

            // This re-entry is the second half of the purchase that StartConsume interrupted.
            PurchaseProduct(purchase.productId);
        };


        //Add listeners
        GoogleIABManager.consumePurchaseFailedEvent += consumePurchaseFailedEvent;
        GoogleIABManager.consumePurchaseSucceededEvent += consumePurchaseSucceededEvent;
        //Tell Google to process Purchase
        GoogleIAB.consumeProduct(productId);

    }
    
    /// <summary>
    /// Applies a product's effects, matching the id without regard to case, so "swtoa" and "SWTOA"
    /// take the same branch. Most branches also count beaten levels for the analytics event. Every
    /// branch, including one for an unknown id, ends by redrawing the store buttons.
    /// </summary>
    public static void StorePurchaseRecord(string productIdentifier)
    {
        Debug.Log ("STORING PURCHASE RECORD FOR: " + productIdentifier);

        if (productIdentifier.ToUpper () == "SWGC100")
        {
            Debug.Log ("Giving Credit For 100 coins Purchase.");

            // The 100 pack grants 1,000 coins and the 250 pack grants 3,000; the ids do not match
            // the coin counts.
            Coins += 1000;

            
            // Counts how many of all levels the player has beaten, for the analytics value. The
            // same loop repeats in the other branches.
            int numCompletedLevels = 0;
            for (int i = 0; i < Levels.Count; i++)
            {
                if (Game.DidBeatLevel(i))
                    numCompletedLevels += 1;
            }

            Dictionary<string, string> eventValues = new Dictionary<string, string>();
            eventValues.Add("Levels Beaten At Time of Purchase", numCompletedLevels.ToString("n0"));
            FlurryAnalytics.logEvent("Purchased 1000 COINS (Android)", eventValues);
        } 
        else if (productIdentifier.ToUpper() == "SWGC250")
        {
            Debug.Log("Giving Credit For 250 coins Purchase.");

            Coins += 3000;


            int numCompletedLevels = 0;
            for (int i = 0; i < Levels.Count; i++)
            {
                if (Game.DidBeatLevel(i))
                    numCompletedLevels += 1;
            }

            Dictionary<string, string> eventValues = new Dictionary<string, string>();
            eventValues.Add("Levels Beaten At Time of Purchase", numCompletedLevels.ToString("n0"));
            FlurryAnalytics.logEvent("Purchased 3000 COINS (Android)", eventValues);
        } 
        else if (productIdentifier.ToUpper() == "SWTOA")
        {
            ADS_DISABLED = true;

            // The bonus coins are guarded by their own flag, so recording the product again, as a
            // restore or repeat purchase does, disables ads without paying 1,000 coins a second
            // time.
            if (!GOT_REMOVE_ADS_COINS)
            {
                GOT_REMOVE_ADS_COINS = true;
                Coins += 1000;
            }

            AdMobAndroid.destroyBanner();

            int numCompletedLevels = 0;
            for (int i = 0; i < Levels.Count; i++)
            {
                if (Game.DidBeatLevel(i))
                    numCompletedLevels += 1;
            }

            // The preference flag makes the analytics event fire only on the first record of this
            // product.
            if (PlayerPrefs.GetString("Purchased REMOVE ADS", "false") == "false")
            {
                PlayerPrefs.SetString("Purchased REMOVE ADS", "true");

                Dictionary<string, string> eventValues = new Dictionary<string, string>();
                eventValues.Add("Levels Beaten At Time of Purchase", numCompletedLevels.ToString("n0"));
                FlurryAnalytics.logEvent("Purchased REMOVE ADS Android", eventValues);
            }

        }
        else if (productIdentifier.ToUpper() == "SWUG")
        {
            // The full unlock also removes ads and marks rounds 2 and 3 as owned through the
            // preferences that PrePurchase reads.
            ADS_DISABLED = true;
            AdMobAndroid.destroyBanner();

            FULLGAMEUNLOCKED = true;

            PlayerPrefs.SetString("Round 2 Owned", "true");
            PlayerPrefs.SetString("Round 3 Owned", "true");

            int numCompletedLevels = 0;
            for (int i = 0; i < Levels.Count; i++)
            {
                if (Game.DidBeatLevel(i))
                    numCompletedLevels += 1;
            }

            if (PlayerPrefs.GetString("Purchased FULL APP UNLOCK", "false") == "false")
            {
                PlayerPrefs.SetString("Purchased FULL APP UNLOCK", "true");

                Dictionary<string, string> eventValues = new Dictionary<string, string>();
                eventValues.Add("Levels Beaten At Time of Purchase", numCompletedLevels.ToString("n0"));
                FlurryAnalytics.logEvent("Purchased FULL APP UNLOCK Android", eventValues);
            }

            // The old level entries are destroyed before the display is rebuilt, so the new list
            // does not sit beside the old one. Unity destroys them at the end of the frame.
            foreach (Transform child in Instance.levelContainer)
            {
                Destroy(child.gameObject);
            }

            CharacterLibrary.RefreshSelectionObjects();
            Instance.PopulateLevelDisplay();
            Instance.RefreshPowerupDisplays();

            Instance.UpdateGenericOptionScreenDisplays();
            Instance.InitKenModeButton();

        }
        else if (productIdentifier.ToUpper() == "SWCHAR")
        {
            // The flag guard limits the analytics event to the first record, but the character
            // screens are refreshed on every record.
            if (!ALL_CHARACTERS_UNLOCKED)
            {
                ALL_CHARACTERS_UNLOCKED = true;

                int numCompletedLevels = 0;
                for (int i = 0; i < Levels.Count; i++)
                {
                    if (Game.DidBeatLevel(i))
                        numCompletedLevels += 1;
                }
                Dictionary<string, string> eventValues = new Dictionary<string, string>();
                eventValues.Add("Levels Beaten At Time of Purchase", numCompletedLevels.ToString("n0"));
                FlurryAnalytics.logEvent("Purchased ALL CHARACTERS Android", eventValues);
            }
            Instance.UpdateCharacterPreview();
            Instance.UpdateCharacterSelectButton();

            CharacterLibrary.RefreshSelectionObjects();
        }
        else if (productIdentifier.ToUpper () == "SWIII")
        {
            // Sets the round-3 flag, calls UnlockExtreme and adds 100 coins.
            HasRound3IAP = true;
            UnlockExtreme();
            Coins += 100;
        }
        else if (productIdentifier.ToUpper () == "SWIV") {
            // This product bundles many unlocks: the round-4 preference checked by PrePurchase,
            // 1,000 coins, the mode and double-up flags, max lives and ad removal. IsInvincible is
            // left false, so the mode is owned but switched off.
            HasRapGodIAP = true;
            PlayerPrefs.SetString("Round 4 Owned", "true");
            Coins += 1000;

            HasInvincibility = true;
            IsInvincible = false;
            HasFastBullet = true;
            HasShield = true;
            THREELIVESFOREVER = true;
            HasLifeExtender = true;
            HasDoubleTroubleIAP = true;
            ADS_DISABLED = true;
            AdMobAndroid.destroyBanner();

            Instance.UpdateCharacterPreview();
            Instance.InitKenModeButton();

            // The level list is rebuilt after the flags change, so it is drawn with the new
            // ownership.
            ForceRebuildLevelList();

            int numCompletedLevels = 0;
            for (int i = 0; i < Levels.Count; i++)
            {
                if (Game.DidBeatLevel(i))
                    numCompletedLevels += 1;
            }
            Dictionary<string, string> eventValues = new Dictionary<string, string>();
            eventValues.Add("Levels Beaten At Time of Purchase", numCompletedLevels.ToString("n0"));
            FlurryAnalytics.logEvent("Purchased RAP GOD Android", eventValues);
        }
        else if (productIdentifier.ToUpper() == "SWEMINEM")
        {
            // The single-character ids only refresh the character screens; these branches set no
            // flags here.
            Instance.UpdateCharacterPreview();
            Instance.UpdateCharacterSelectButton();

            CharacterLibrary.RefreshSelectionObjects();
        } else if (productIdentifier.ToUpper() == "SWCHOPS")
        {
            Instance.UpdateCharacterPreview();
            Instance.UpdateCharacterSelectButton();

            CharacterLibrary.RefreshSelectionObjects();
        }
        else if (productIdentifier.ToUpper() == "SWROYCE")
        {
            Instance.UpdateCharacterPreview();
            Instance.UpdateCharacterSelectButton();

            CharacterLibrary.RefreshSelectionObjects();
        }
        else if (productIdentifier.ToUpper() == "SWQUINCE")
        {
            Instance.UpdateCharacterPreview();
            Instance.UpdateCharacterSelectButton();

            CharacterLibrary.RefreshSelectionObjects();
        }
        else if (productIdentifier.ToUpper() == "SWPAUL")
        {
            Instance.UpdateCharacterPreview();
            Instance.UpdateCharacterSelectButton();

            CharacterLibrary.RefreshSelectionObjects();
        }
        else if (productIdentifier.ToUpper() == "SWYELAWOLF")
        {
            Instance.UpdateCharacterPreview();
            Instance.UpdateCharacterSelectButton();

            CharacterLibrary.RefreshSelectionObjects();
        }

        else if (productIdentifier.ToUpper() == "SWSH")
        {
            // The voice-over content is fetched as soon as the record is stored.
            DownloadVoiceOvers();

            int numCompletedLevels = 0;
            for (int i = 0; i < Levels.Count; i++)
            {
                if (Game.DidBeatLevel(i))
                    numCompletedLevels += 1;
            }
            Dictionary<string, string> eventValues = new Dictionary<string, string>();
            eventValues.Add("Levels Beaten At Time of Purchase", numCompletedLevels.ToString("n0"));
            FlurryAnalytics.logEvent("Purchased SHADY HYPE Android", eventValues);
        } 
        else if (productIdentifier.ToUpper() == "SWTL")
        {
            THREELIVESFOREVER = true;

            int numCompletedLevels = 0;
            for (int i = 0; i < Levels.Count; i++)
            {
                if (Game.DidBeatLevel(i))
                    numCompletedLevels += 1;
            }
            Dictionary<string, string> eventValues = new Dictionary<string, string>();
            eventValues.Add("Levels Beaten At Time of Purchase", numCompletedLevels.ToString("n0"));
            FlurryAnalytics.logEvent("Purchased MAX LIVES Android", eventValues);
        }
        else if (productIdentifier.ToUpper() == "SWRS")
        {
            // Robo Shooter is turned on as well as owned, and its options button is redrawn to
            // match.
            HasRoboShooter = true;
            IsRoboShooterEnabled = true;

            Instance.UpdateRoboShooterOptionsButton();

            int numCompletedLevels = 0;
            for (int i = 0; i < Levels.Count; i++)
            {
                if (Game.DidBeatLevel(i))
                    numCompletedLevels += 1;
            }
            Dictionary<string, string> eventValues = new Dictionary<string, string>();
            eventValues.Add("Levels Beaten At Time of Purchase", numCompletedLevels.ToString("n0"));
            FlurryAnalytics.logEvent("Purchased ROBO SHOOTER Android", eventValues);
        }
        else if (productIdentifier.ToUpper() == "SWDOUBLE")
        {
            int numCompletedLevels = 0;
            for (int i = 0; i < Levels.Count; i++)
            {
                if (Game.DidBeatLevel(i))
                    numCompletedLevels += 1;
            }
            Dictionary<string, string> eventValues = new Dictionary<string, string>();
            eventValues.Add("Levels Beaten At Time of Purchase", numCompletedLevels.ToString("n0"));
            FlurryAnalytics.logEvent("Purchased DOUBLE UP Android", eventValues);


            // Double Up sets the shield, bullet and life-extender flags as well. Bought during
            // gameplay, it also raises a flag on GamePlay, whose use is outside this method.
            HasDoubleTroubleIAP = true;
            HasShield = true;
            HasFastBullet = true;
            HasLifeExtender = true;

            if (SceneController.CurrentSceneName.ToUpper().Contains("GAMEPLAY"))
            {
                GamePlay.justPurchasedDoubleUpOnGameplayScreen = true;
            }
        }
        else if (productIdentifier.ToUpper() == "SWGODMODE")
        {
            // Ken mode is owned and switched on at once. Bought during gameplay, it also sets
            // SetInvincibleOnReplay.
            HasInvincibility = true;
            IsInvincible = true;
            if (SceneController.CurrentSceneName.ToUpper().Contains("GAMEPLAY"))
            {
                SetInvincibleOnReplay = true;
            }

            CharacterLoader._loadedCharacter = null;

            Instance.UpdateCharacterPreview();
            Instance.InitKenModeButton();

            int numCompletedLevels = 0;
            for (int i = 0; i < Levels.Count; i++)
            {
                if (Game.DidBeatLevel(i))
                    numCompletedLevels += 1;
            }
            Dictionary<string, string> eventValues = new Dictionary<string, string>();
            eventValues.Add("Levels Beaten At Time of Purchase", numCompletedLevels.ToString("n0"));
            FlurryAnalytics.logEvent("Purchased KEN MODE Android", eventValues);
        }
        else if (productIdentifier.ToUpper() == "SWROUND1")
        {
            // Adds 100 coins, rebuilds the level list and centers the view on level 0.
            HasRound1IAP = true;
            Coins += 100;

            ForceRebuildLevelList();
            Instance.ChangeLevelAndCenter(0);

            int numCompletedLevels = 0;
            for (int i = 0; i < Levels.Count; i++)
            {
                if (Game.DidBeatLevel(i))
                    numCompletedLevels += 1;
            }
            Dictionary<string, string> eventValues = new Dictionary<string, string>();
            eventValues.Add("Levels Beaten At Time of Purchase", numCompletedLevels.ToString("n0"));
            FlurryAnalytics.logEvent("Purchased RAP BABY Android", eventValues);
        } 
        else if (productIdentifier.ToUpper() == "SWROUND2")
        {
            HasRound2IAP = true;
            Coins += 100;

            ForceRebuildLevelList();
            // Centers on the first level in group 1. First throws if that group has no levels.
            Instance.ChangeLevelAndCenter (Levels.First (s => s.groupID == 1).levelID);

            int numCompletedLevels = 0;
            for (int i = 0; i < Levels.Count; i++)
            {
                if (Game.DidBeatLevel(i))
                    numCompletedLevels += 1;
            }
            Dictionary<string, string> eventValues = new Dictionary<string, string>();
            eventValues.Add("Levels Beaten At Time of Purchase", numCompletedLevels.ToString("n0"));
            FlurryAnalytics.logEvent("Purchased RAP PRO Android", eventValues);
        }
        else if (productIdentifier.ToUpper() == "SWSPP")
        {
            HasSuperPowerPack = true;

            int numCompletedLevels = 0;
            for (int i = 0; i < Levels.Count; i++)
            {
                if (Game.DidBeatLevel(i))
                    numCompletedLevels += 1;
            }
            Dictionary<string, string> eventValues = new Dictionary<string, string>();
            eventValues.Add("Levels Beaten At Time of Purchase", numCompletedLevels.ToString("n0"));
            FlurryAnalytics.logEvent("Purchased SUPER POWER PACK Android", eventValues);
        }
        else
        {
            //UNRECOGNIZED PRODUCT PURCHASE
            //Record it
            PlayerPrefs.SetString(productIdentifier + " IsPurchased", "true");
            //Log event in flurry
            int numCompletedLevels = 0;
            for (int i = 0; i < Levels.Count; i++)
            {
                if (Game.DidBeatLevel(i))
                    numCompletedLevels += 1;
            }
            Dictionary<string, string> eventValues = new Dictionary<string, string>();
            eventValues.Add("Levels Beaten At Time of Purchase", numCompletedLevels.ToString("n0"));
            // An unknown id is stored under a "<id> IsPurchased" preference key, and its id is
            // included in the event name, so it still leaves a trace.
            FlurryAnalytics.logEvent("(Unhandled Purchase) " + productIdentifier + " Android", eventValues);
        }
        // Runs after every branch, so the store's owned labels match the flags just set.
        Instance.UpdateStorePurchaseButtons();
    }

    /// <summary>
    /// Static wrapper: the coroutine has to be started on a MonoBehaviour, so it runs on Instance.
    /// </summary>
    public static void DownloadVoiceOvers ()
    {
        Instance.StartCoroutine(Instance.DoDownloadVoiceOvers());
    }

    #endregion
}
