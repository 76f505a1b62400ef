/*
 * Drives the level-select, character-select and powerup-purchase screens of Game.
 * UpdateLevelDisplayCenterfold redraws the selected level's group of three levels and points the
 * play button at either StartLevel or OpenBuyLevelScreen. Purchases follow one pattern: a Show...
 * method opens a confirmation dialog whose button calls a method on this gameObject by name, and
 * that callback spends Coins, writes PlayerPrefs flags, logs an analytics event and closes the
 * dialog. SelectedLevel, SelectedCharacter, characterScreenIndex, Coins and the PlayerPrefs
 * ownership keys are shared by all of these methods.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using JsonFx.Json;

public partial class Game : MonoBehaviour
{
    #region characters
    [SerializeField]
    private CharacterLibrary characters;
    #endregion

    #region level select references
    /// <summary>
    /// Refreshes the score, song, round and battle-number labels, selector highlights, lock, cost,
    /// medals and play-button target for SelectedLevel. The code treats
    /// CorrectLevelIndex(SelectedLevel) and the next two indices as the three levels shown side by
    /// side. Because of this, Levels must contain at least two entries past that index.
    /// </summary>
    public void UpdateLevelDisplayCenterfold()
    {
        // With no levels loaded there is nothing to index, so the display is left unchanged.
        if (Levels == null || Levels.Count == 0)
        {
            return;
        }

        // Asks Unity to release assets that are no longer referenced. This runs on every refresh,
        // including each character change and each Ken Mode toggle.
        Resources.UnloadUnusedAssets();

        // Shows the score against the level's event total with group separators, for example 1,250
        // of 4,000 renders as "1,250/4,000".
        levelScoreLabel.text = Score(SelectedLevel).ToString("n0") + "/" + Levels[SelectedLevel].TotalEventCount.ToString("n0");
        songTitle.text = SongLibrary.Instance.GetSongAndArtistName(Levels[SelectedLevel].SongID).ToUpper();
        roundLabel.text = GetWarName().ToUpper();
        // Each slot label takes the battleNumber of its level in the group and falls back to ONE,
        // TWO or THREE when that field is empty.
        levelOneNumber.text = Levels[CorrectLevelIndex(SelectedLevel)].battleNumber;

        if (string.IsNullOrEmpty(levelOneNumber.text))
        {

            levelOneNumber.text = "ONE";
        }

        levelTwoNumber.text = Levels[CorrectLevelIndex(SelectedLevel) + 1].battleNumber;

        if (string.IsNullOrEmpty(levelTwoNumber.text))
        {

            levelTwoNumber.text = "TWO";
        }

        levelThreeNumber.text = Levels[CorrectLevelIndex(SelectedLevel) + 2].battleNumber;

        if (string.IsNullOrEmpty(levelThreeNumber.text))
        {

            levelThreeNumber.text = "THREE";
        }

        // Exactly one selector is lit when SelectedLevel is one of the three group indices. If it
        // matches none of them, the selectors keep their previous state.
        if (CorrectLevelIndex(SelectedLevel) == SelectedLevel)
        {
            levelOneSelector.SetActive(true);
            levelTwoSelector.SetActive(false);
            levelThreeSelector.SetActive(false);
        }
        else if (CorrectLevelIndex(SelectedLevel) + 1 == SelectedLevel)
        {
            levelOneSelector.SetActive(false);
            levelTwoSelector.SetActive(true);
            levelThreeSelector.SetActive(false);
        }
        else if (CorrectLevelIndex(SelectedLevel) + 2 == SelectedLevel)
        {
            levelOneSelector.SetActive(false);
            levelTwoSelector.SetActive(false);
            levelThreeSelector.SetActive(true);
        }

        // Each flag ties one round group (groupID 0 to 3) to its own purchase. The groupID 2
        // purchase is read straight from PlayerPrefs under "Purchased " plus the name returned by
        // GetWarName(2).
        bool isLevelOneIAP_unlocked =
            Levels[SelectedLevel].groupID == 0 &&
            HasRound1IAP;
        bool isLevelTwoIAP_unlocked =
            Levels[SelectedLevel].groupID == 1 &&
            HasRound2IAP;
        bool isLevelThreeIAP_unlocked =
            Levels[SelectedLevel].groupID == 2 &&
            PlayerPrefs.GetString("Purchased " + GetWarName(2), "false") == "true";
        bool wasSongSnootieBooties = Levels[SelectedLevel].groupID == 3 && HasRapGodIAP;

        // The level counts as playable if any one of these holds. The cost and bonus checks read
        // the group's level at CorrectLevelIndex, while the ownership and purchase checks read
        // SelectedLevel.
        if (LevelOwned(SelectedLevel) ||
            (Levels[CorrectLevelIndex(SelectedLevel)].Cost == 0) ||
            isLevelOneIAP_unlocked ||
            isLevelTwoIAP_unlocked ||
            isLevelThreeIAP_unlocked
            || wasSongSnootieBooties
            || ((Levels[CorrectLevelIndex(SelectedLevel)].isBonusRoundLevel && DidUnlockedBonus()))
            )
        {
            centerfoldLock.SetActive(false);
            ToggleMedalDisplay(true);
            levelCostDisplay.SetActive(false);
            // In the unlocked state the play button is fully opaque and sends StartLevel with no
            // argument to this gameObject.
            UIWidget buttonWidget = playButton.GetComponent<UIWidget>();
            buttonWidget.alpha = 1f;
            UIButtonMessage playButtonMessage = playButton.GetComponent<UIButtonMessage>();
            playButtonMessage.functionName = "StartLevel";
            playButtonMessage.argumentToSend = UIButtonMessage.ArgumentType.None;
            playButtonMessage.target = gameObject;
        }
        else
        {
            // The price shown comes from the group's level at CorrectLevelIndex. A zero cost hides
            // the price label but leaves the lock and medal visibility as they were.
            if (Levels[CorrectLevelIndex(SelectedLevel)].Cost > 0)
            {
                centerfoldLock.SetActive(true);
                ToggleMedalDisplay(false);
                levelCostDisplay.SetActive(true);
                levelCostDisplay.GetComponent<UILabel>().text = Levels[CorrectLevelIndex(SelectedLevel)].Cost.ToString("n0");
            }
            else
            {
                levelCostDisplay.SetActive(false);
            }

            UIWidget buttonWidget = playButton.GetComponent<UIWidget>();
            // Picks the earlier level whose completion dims or brightens the play button. For
            // group 3 it steps back one index, otherwise two. For example, a group starting at
            // index 6 gives 4, or 5 when groupID is 3.
            int previousSongIndex = Levels[CorrectLevelIndex(SelectedLevel)].groupID == 3 ? CorrectLevelIndex(SelectedLevel) - 1 : CorrectLevelIndex(SelectedLevel) - 2;

            // When previousSongIndex is 0 or below and the bonus condition fails, the button alpha
            // keeps whatever value the last refresh set.
            if (previousSongIndex > 0 || (Levels[CorrectLevelIndex(SelectedLevel)].isBonusRoundLevel && DidUnlockedBonus() && buttonWidget != null))
            {
                if (DidBeatLevel(previousSongIndex) || (Levels[CorrectLevelIndex(SelectedLevel)].isBonusRoundLevel && DidUnlockedBonus()))
                {
                    buttonWidget.alpha = 1f;
                }
                else
                {
                    buttonWidget.alpha = .3f;
                }
            }

            // A locked level routes the play button to OpenBuyLevelScreen, passing the group's
            // index as an integer parameter.
            UIButtonMessage playButtonMessage = playButton.GetComponent<UIButtonMessage>();
            playButtonMessage.functionName = "OpenBuyLevelScreen";
            playButtonMessage.intParam = CorrectLevelIndex(SelectedLevel);
            playButtonMessage.argumentToSend = UIButtonMessage.ArgumentType.Integer;
            playButtonMessage.target = gameObject;

            // For group 3 with HasRapGodIAP, the unlocked look is restored here. The button
            // message set just above still targets OpenBuyLevelScreen.
            if (Levels[CorrectLevelIndex(SelectedLevel)].groupID == 3 && HasRapGodIAP)
            {
                buttonWidget.alpha = 1f;
                centerfoldLock.SetActive(false);
                ToggleMedalDisplay(true);
                levelCostDisplay.SetActive(false);
            }

        }

        // The badge display is refreshed last, after the medal container visibility has been set
        // by either branch.
        RefreshBadgeDisplayObject();
    }

    /// <summary>
    /// Shows or hides the medal container, the parent of badgeDisplayObject. It sets all three
    /// badge textures whatever the value of active. The per-level Ken Mode completion is stored as
    /// the text "true" or "false", and bool.Parse throws FormatException if a stored value is any
    /// other text.
    /// </summary>
    void ToggleMedalDisplay(bool active)
    {
        UnityEngine.Debug.Log("Setting MEDAL DISPLAY TO: " + active);
        badgeDisplayObject.transform.parent.gameObject.SetActive(active);

        bool LevelOne_KenMedalUnlocked = bool.Parse(PlayerPrefs.GetString("Has KenMode Completion for Level" + Levels[CorrectLevelIndex(SelectedLevel)].levelID, "false"));
        bool LevelTwo_KenMedalUnlocked = bool.Parse(PlayerPrefs.GetString("Has KenMode Completion for Level" + Levels[CorrectLevelIndex(SelectedLevel) + 1].levelID, "false"));
        bool LevelThree_KenMedalUnlocked = bool.Parse(PlayerPrefs.GetString("Has KenMode Completion for Level" + Levels[CorrectLevelIndex(SelectedLevel) + 2].levelID, "false"));

        // A level with the Ken Mode completion shows medal_Ken. Any other level shows the texture
        // GetBadgeTexture picks for it.
        Badge_Bronze.mainTexture = LevelOne_KenMedalUnlocked ? Instance.medal_Ken : Instance.GetBadgeTexture(Levels[CorrectLevelIndex(SelectedLevel)]);
        Badge_Silver.mainTexture = LevelTwo_KenMedalUnlocked ? Instance.medal_Ken : Instance.GetBadgeTexture(Levels[CorrectLevelIndex(SelectedLevel) + 1]);
        Badge_Gold.mainTexture = LevelThree_KenMedalUnlocked ? Instance.medal_Ken : Instance.GetBadgeTexture(Levels[CorrectLevelIndex(SelectedLevel) + 2]);
    }



    /// <summary>
    /// Shows the Ken Mode button only when HasInvincibility is set. Its face shows the selected
    /// character's headshot while IsInvincible is on and the headshot of the character at index 7
    /// while it is off.
    /// </summary>
    public void InitKenModeButton()
    {
        if (HasInvincibility)
        {
            kenModeToggleButton.SetActive(true);
            UI2DSprite kenButtonFaceSprite = kenModeToggleButton.transform.FindChild("Face").GetComponent<UI2DSprite>();
            if (IsInvincible)
            {
                kenButtonFaceSprite.sprite2D = CharacterLibrary.CharacterList[SelectedCharacter].headshot;
                UnityEngine.Debug.Log("KEN MODE IS ON");
            }
            else
            {
                kenButtonFaceSprite.sprite2D = CharacterLibrary.CharacterList[7].headshot;
                UnityEngine.Debug.Log("KEN MODE IS OFF");
            }
        }
        else
        {
            kenModeToggleButton.SetActive(false);
        }
    }

    /// <summary>
    /// Only asks for confirmation, with wording that matches the current state. The dialog's button
    /// then calls DoToggleKenMode on this gameObject.
    /// </summary>
    public void ToggleKenMode()
    {
        if (HasInvincibility)
        {
            if (IsInvincible)
            {
                ShowConfirmationDialog("Are you sure you want to exit Ken Mode?", "DoToggleKenMode", gameObject, null, UIButtonMessage.ArgumentType.None);
            }
            else
            {
                ShowConfirmationDialog("Are you sure you want to play in Ken Mode?", "DoToggleKenMode", gameObject, null, UIButtonMessage.ArgumentType.None);
            }
        }
        else
        {
            kenModeToggleButton.SetActive(false);
        }
    }

    /// <summary>
    /// Dialog callback that flips IsInvincible. It then redraws the button face, character previews
    /// and level display in that order, so every view reflects the new state.
    /// </summary>
    void DoToggleKenMode()
    {
        CloseConfirmationDialog();
        if (HasInvincibility)
        {
            kenModeToggleButton.SetActive(true);
            IsInvincible = !IsInvincible;
            RefreshKenModeToggleButton();
            // Clears the static loaded-character reference before the previews are redrawn.
            CharacterLoader._loadedCharacter = null;
            UpdateCharacterPreview();
            UpdateLevelDisplayCenterfold();
        }
        else
        {
            kenModeToggleButton.SetActive(false);
        }
    }

    /// <summary>
    /// Same face rule as InitKenModeButton, but it never changes the button's visibility.
    /// </summary>
    private void RefreshKenModeToggleButton()
    {
        UI2DSprite kenButtonFaceSprite = kenModeToggleButton.transform.FindChild("Face").GetComponent<UI2DSprite>();
        if (IsInvincible)
        {
            kenButtonFaceSprite.sprite2D = CharacterLibrary.CharacterList[SelectedCharacter].headshot;
        }
        else
        {
            kenButtonFaceSprite.sprite2D = CharacterLibrary.CharacterList[7].headshot;
        }
    }

    public void ShowBonusPopup()
    {

    }


    /// <summary>
    /// Shows a dialog whose only button closes it, then adds to Coins.
    /// </summary>
    public void ShowVungleSuccess()
    {
        ShowConfirmationDialog("You just earned 5 coins for watching the video ad. Thanks for your support!", "CloseConfirmationDialog", gameObject, null, UIButtonMessage.ArgumentType.None, false);
        Game.Coins += 10;
    }

    public void ShowVungleError()
    {
        ShowConfirmationDialog("There is currently not a video advertisement available.\n\nTry again later.", "CloseConfirmationDialog", gameObject, null, UIButtonMessage.ArgumentType.None, false);

    }

    /// <summary>
    /// Target of every "Get coins now?" dialog: it switches to the Store scene, then closes the
    /// dialog.
    /// </summary>
    public void BuyCoins()
    {
        sc.ChangeSceneByName("Store");
        CloseConfirmationDialog();
    }
    #endregion

    #region characterSelect references

    /// <summary>
    /// Holds the wins and deaths of the character being browsed (characterScreenIndex).
    /// UpdateCharacterPreview writes it.
    /// </summary>
    [SerializeField]
    private UILabel characterStatsLabel;

    /// <summary>
    /// Decides between buying, downloading, asking, or refusing. A character that is not owned and
    /// whose bundle checks out is bought at once. Otherwise, on a local-area network connection
    /// with verified internet the data downloads immediately. On any other verified connection the
    /// player is asked first, and with no connection a message is shown.
    /// </summary>
    public void BuyCharacter(int index)
    {
        CloseConfirmationDialog();
        string extension = ".character_android";
        // The bundle name is the display name without spaces, apostrophes or double quotes, so a
        // name like Red Fox's becomes RedFoxs.
        string cDisplayString = CharacterLibrary.CharacterList[index].displayName.Replace(" ", string.Empty).Replace("'", string.Empty).Replace("\"", string.Empty);
        if (!CharacterOwned(index) && BundleManager.Instance.BundleOK(cDisplayString, extension))
        {
            // The count is taken before this purchase is recorded, so the analytics value excludes
            // the character being bought.
            int charactersOwned = 0;
            for (int i = 0; i < CharacterLibrary.CharacterList.Count; i++)
            {
                if (CharacterOwned(i))
                {
                    charactersOwned++;
                }
            }
            Dictionary<string, string> csAnlytics = new Dictionary<string, string>();
            csAnlytics.Add("Total Characters Owned", charactersOwned.ToString("n0"));
            Prime31.FlurryAnalytics.logEvent("Unlocked " + CharacterLibrary.CharacterList[index].displayName.ToUpper() + " Android", csAnlytics);

            Coins -= CharacterLibrary.CharacterList[index].cost;
            // Ownership is stored as the string "true" under CharacterOwned- plus the list index.
            PlayerPrefs.SetString("CharacterOwned-" + index, "true");
            ChangeCharacter(index);
        }
        else if (Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork && InternetVerifier.Instance.isNetVerified())
        {
            DownloadAllCharacters(index);
        }
        else if (Application.internetReachability != NetworkReachability.NotReachable && InternetVerifier.Instance.isNetVerified())
        {
            ConfirmBuyCharacter(index);
        }
        else
        {
            ShowSimpleDialog("You must be connected to the internet to buy/download characters.");
        }
        // Every branch ends by redrawing the previews and the Ken Mode button.
        UpdateCharacterPreview();
        InitKenModeButton();
    }

    /// <summary>
    /// Both wordings lead to the same callback, DownloadAllCharacters, with the index as the
    /// integer argument. Only the question shown differs by ownership.
    /// </summary>
    public void ConfirmBuyCharacter(int index)
    {
        if (CharacterOwned(index))
        {
            ShowConfirmationDialog("Download character data now?", "DownloadAllCharacters", gameObject, index, UIButtonMessage.ArgumentType.Integer);
        }
        else
        {
            ShowConfirmationDialog("Buy character and download data now?", "DownloadAllCharacters", gameObject, index, UIButtonMessage.ArgumentType.Integer);
        }
    }

    /// <summary>
    /// Coroutine that reports its result through canProceedChangingCharacters instead of a return
    /// value. An owned character with a valid bundle passes at once. Otherwise it asks to download,
    /// waits for the dialog to close, and sets the flag to true only if the download was confirmed
    /// and has finished.
    /// </summary>
    IEnumerator IntegrityCheck_Characters(int index)
    {
        string extension = ".character_android";
        UnityEngine.Debug.Log("IntegrityCheck_Characters " + index + " bundleOK " + BundleManager.Instance.BundleOK(CharacterLibrary.CharacterList[index].displayName.Replace(" ", string.Empty).Replace("'", string.Empty).Replace("\"", string.Empty), extension));
        if (CharacterOwned(index) && BundleManager.Instance.BundleOK(CharacterLibrary.CharacterList[index].displayName.Replace(" ", string.Empty).Replace("'", string.Empty).Replace("\"", string.Empty), extension))
        {
            canProceedChangingCharacters = true;
            yield break;
        }
        // Cleared before the dialog opens so that a confirmation from an earlier prompt cannot
        // count for this one.
        confirmedCharacterDownload = false;
        ShowConfirmationDialog("Download character data now?", "ConfirmToDownloadCharacterData", gameObject, index,
            UIButtonMessage.ArgumentType.Integer);
        yield return new WaitForEndOfFrame();
        // Polls once per frame until the dialog is closed, either by
        // ConfirmToDownloadCharacterData or by the cancel button.
        while (ConfirmationDialog.activeSelf)
        {
            yield return new WaitForEndOfFrame();
        }
        yield return new WaitForSeconds(.1f);

        if (confirmedCharacterDownload)
        {
            UnityEngine.Debug.Log("Confirmed Character Download");
            yield return new WaitForSeconds(.15f);
            // Waits for the whole download coroutine before refreshing the select button and
            // preview, so they see the new data.
            yield return StartCoroutine(DoDownloadAllCharacters(index));
            UpdateCharacterSelectButton();
            UpdateCharacterPreview();
            canProceedChangingCharacters = true;

        }
        else
        {
            UnityEngine.Debug.Log("CANCELLED Character Download");
            canProceedChangingCharacters = false;
        }

    }

    /// <summary>
    /// Dialog callback. The flag must be set before the dialog closes, because closing it ends the
    /// wait loop in IntegrityCheck_Characters.
    /// </summary>
    void ConfirmToDownloadCharacterData(int index)
    {
        confirmedCharacterDownload = true;
        UnityEngine.Debug.Log("Confirmed character download.");
        CloseConfirmationDialog();
    }

    /// <summary>
    /// Entry point for dialog buttons and BuyCharacter. It runs DoDownloadAllCharacters as a
    /// coroutine on this component.
    /// </summary>
    public void DownloadAllCharacters(int index)
    {
        StartCoroutine(DoDownloadAllCharacters(index));
    }
    #endregion

    /// <summary>
    /// Needs a verified internet connection. Index 0 and levels already owned skip the purchase and
    /// only refresh the displays. Otherwise it records ownership, logs analytics, selects the level
    /// and starts it.
    /// </summary>
    public void BuyLevel(int index)
    {
        if (Application.internetReachability != NetworkReachability.NotReachable && InternetVerifier.Instance.isNetVerified())
        {
            if (index != 0 && !LevelOwned(index))
            {
                // Coins are deducted only when they cover a cost greater than zero.
                if (Coins >= _levels[index].Cost && _levels[index].Cost > 0)
                {
                    Coins -= _levels[index].Cost;
                }
                // Ownership is keyed by the levelID of the level at CorrectLevelIndex(index), not
                // by index itself.
                PlayerPrefs.SetString("LevelOwned-" + Levels[CorrectLevelIndex(index)].levelID, "true");
                Dictionary<string, string> blAnalytics = new Dictionary<string, string>();
                string blrndName = "L?";
                // The slot label L1 to L3 comes from where SelectedLevel sits in its group, before
                // SelectedLevel is changed below. If it matches no slot, the label stays L?.
                if (CorrectLevelIndex(SelectedLevel) == SelectedLevel)
                {
                    blrndName = "L1";
                }
                else if (CorrectLevelIndex(SelectedLevel) + 1 == SelectedLevel)
                {
                    blrndName = "L2";
                }
                else if (CorrectLevelIndex(SelectedLevel) + 2 == SelectedLevel)
                {
                    blrndName = "L3";
                }

                // Builds values like "SongName - R2 L3" for groupID 1 in the third slot.
                blAnalytics.Add("Song Details", string.Format("{0} - {1} {2}",
                                                              SongLibrary.Instance.GetSongName(Levels[SelectedLevel].SongID),
                                                              "R" + (Levels[SelectedLevel].groupID + 1),
                                                              blrndName));
                Prime31.FlurryAnalytics.logEvent("Unlocked Song", blAnalytics);
                // The analytics above read the previous SelectedLevel. It is only switched to the
                // bought index here, just before the level starts.
                SelectedLevel = index;
                CloseConfirmationDialog();
                StartLevel();
            }
            // Runs after both an actual purchase and a skipped one.
            RefreshLevelDisplays(true);
        }
        else
        {
            CloseConfirmationDialog();
            Instance.ShowSimpleDialog("You must be connected to the internet to unlock this content.");
        }
    }

    /// <summary>
    /// Called when the browsed character changes. It stores the new index first, because every
    /// refresh after it reads characterScreenIndex.
    /// </summary>
    private void CharacterSelectionChanged(int index)
    {
        characterScreenIndex = index;
        UpdateCharacterSelectButton();
        RefreshKenModeToggleButton();
        UpdateCharacterPreview();
        UpdateLevelDisplayCenterfold();
    }

    public void ShowVolumeDialog()
    {
        volumeDialog.SetActive(true);
    }

    public void HideVolumeDialog()
    {
        volumeDialog.SetActive(false);
    }

    /// <summary>
    /// One title button doubles as How to Play while tutorial videos are still shown and as Shop
    /// afterwards. Both forms call ChangeSceneByName on this object, with "Help" or "Store" as the
    /// string argument.
    /// </summary>
    public void UpdateHowToPlayButton_Title()
    {
        if (StillShowingTutorialVideos())
        {
            title_HowToPlayAndShopButton.GetComponent<UILabel>().text = "HOW TO PLAY";
            UIButtonMessage helpButtonMessage = title_HowToPlayAndShopButton.GetComponent<UIButtonMessage>();
            helpButtonMessage.target = gameObject;
            helpButtonMessage.functionName = "ChangeSceneByName";
            helpButtonMessage.argumentToSend = UIButtonMessage.ArgumentType.String;
            helpButtonMessage.stringParam = "Help";
        }
        else
        {
            title_HowToPlayAndShopButton.GetComponent<UILabel>().text = "SHOP";
            UIButtonMessage storeButtonMessage = title_HowToPlayAndShopButton.GetComponent<UIButtonMessage>();
            storeButtonMessage.target = gameObject;
            storeButtonMessage.functionName = "ChangeSceneByName";
            storeButtonMessage.argumentToSend = UIButtonMessage.ArgumentType.String;
            storeButtonMessage.stringParam = "Store";
        }
    }

    /// <summary>
    /// Tracks two indices at once. The selection box marks SelectedCharacter, the equipped
    /// character. The enlarged, fully opaque frame marks characterScreenIndex, the character being
    /// browsed. characterSelectionBoxes is indexed in the same order as CharacterList.
    /// </summary>
    public void UpdateCharacterPreview()
    {
        for (int i = 0; i < characterSelectionBoxes.Count; i++)
        {
            if (i == SelectedCharacter)
            {
                characterSelectionBoxes[i].SetActive(true);
            }
            else
            {
                characterSelectionBoxes[i].SetActive(false);
            }

            if (i == characterScreenIndex)
            {
                // The browsed frame grows to 1.1 by 1.2 by 1.1. All other frames are reset to
                // scale 1 and 80% opacity.
                characterSelectionBoxes[i].transform.parent.localScale = new Vector3(1.1f, 1.2f, 1.1f);
                characterSelectionBoxes[i].transform.parent.gameObject.GetComponent<UITexture>().color = Color.white;
            }
            else
            {
                characterSelectionBoxes[i].transform.parent.localScale = Vector3.one;
                characterSelectionBoxes[i].transform.parent.gameObject.GetComponent<UITexture>().color = new Color(1f, 1f, 1f, .8f);
            }

        }

        characterPreviewImage[0].sprite2D = CharacterLibrary.CharacterList[characterScreenIndex].previewSprite;

        // The second preview shows the equipped character, or the character at index 7 while Ken
        // Mode is active.
        if (HasInvincibility && IsInvincible)
        {
            characterPreviewImage[1].sprite2D = CharacterLibrary.CharacterList[7].previewSprite;
        }
        else
        {
            characterPreviewImage[1].sprite2D = CharacterLibrary.CharacterList[SelectedCharacter].previewSprite;
        }

        // The lock overlay covers the browsed character whenever it is not owned.
        if (CharacterOwned(characterScreenIndex))
        {
            characterPreviewLock.SetActive(false);
        }
        else
        {
            characterPreviewLock.SetActive(true);
        }

        characterNameLabel.text = CharacterLibrary.CharacterList[characterScreenIndex].displayName.ToUpper();
        characterBioLabel.text = CharacterLibrary.CharacterList[characterScreenIndex].bio;
        // Produces text like "Wins: 1,234 Deaths: 56", using the current culture's group
        // separator.
        characterStatsLabel.text = "Wins: " + CharacterWins(characterScreenIndex).ToString("n0") + " Deaths: " + CharacterDeaths(characterScreenIndex).ToString("n0");

    }

    #region Level Select methods
    /// <summary>
    /// Closes any open dialog first, then rebuilds the level list before ChangeLevel, so the index
    /// is applied to the rebuilt list. After that it hides the end panel, switches to Level Select
    /// and resets GamePlay's static UR state.
    /// </summary>
    public void ReturnToMenu_WithSongSelected(int index)
    {
        if (Instance.ConfirmationDialog.activeSelf)
        {
            Instance.CloseConfirmationDialog();
        }
        ForceRebuildLevelList();
        ChangeLevel(index);
        gp.HideLevelEndPanel();
        sc.ChangeSceneByName("Level Select");
        GamePlay.ResetUR();
    }

    #endregion

    #region Powerup Unlocks

    /// <summary>
    /// Does nothing if already owned. With at least 50 coins it asks to confirm through
    /// Confirm_UnlockFastBullet. Otherwise it offers BuyCoins.
    /// </summary>
    public void UnlockFastBullet()
    {
        if (HasFastBullet)
        {
            return;
        }
        if (Coins >= 50)
        {
            string unlockMessage = "Unlock Blazing Bullet for 50 coins?";
            unlockMessage += GetBalanceText();
            ShowConfirmationDialog(unlockMessage, "Confirm_UnlockFastBullet", gameObject, null, UIButtonMessage.ArgumentType.None);
        }
        else
        {
            string notEnoughMessage = "You don't have enough coins to unlock Blazing Bullet.\nCost: 50 coins" + GetBalanceText() + "\n\nGet coins now?";
            ShowConfirmationDialog(notEnoughMessage, "BuyCoins", gameObject, null, UIButtonMessage.ArgumentType.None);
        }
    }

    /// <summary>
    /// Spends 50 coins without checking the balance again. It relies on the check UnlockFastBullet
    /// made when the dialog opened. The levels-beaten count is sent as purchase analytics.
    /// </summary>
    void Confirm_UnlockFastBullet()
    {
        Coins -= 50;
        HasFastBullet = true;
        int lvlsBeaten_fastBullet = 0;
        for (int i = 0; i < Levels.Count; i++)
        {
            if (DidBeatLevel(i))
            {
                lvlsBeaten_fastBullet++;
            }
        }
        Dictionary<string, string> fbAnalytics = new Dictionary<string, string>();
        fbAnalytics.Add("Levels Beaten At Time of Purchase", lvlsBeaten_fastBullet.ToString("n0"));
        Prime31.FlurryAnalytics.logEvent("Unlocked BLAZING BULLET", fbAnalytics);
        RefreshPowerupDisplays();
        CloseConfirmationDialog();

        // The in-game powerup button is hidden only when a GamePlay instance exists, so purchases
        // made from menus skip it.
        if (GamePlay.Instance != null)
        {
            GamePlay.Instance.HidePowerUpButton();
        }
    }

    /// <summary>
    /// Same flow as UnlockFastBullet, except that on a ShieldPuzzle level a short balance gets a
    /// plain message with the shortfall. For example, 35 coins gives Mathf.Abs(35 - 50) = 15 more
    /// needed.
    /// </summary>
    public void UnlockShield()
    {
        if (HasShield)
        {
            return;
        }
        if (Coins >= 50)
        {
            string unlockMessage = "Unlock Shady Shield for 50 coins?";
            unlockMessage += GetBalanceText();
            ShowConfirmationDialog(unlockMessage, "Confirm_UnlockShield", gameObject, null, UIButtonMessage.ArgumentType.None);
        }
        else
        {
            if (Levels[SelectedLevel].ShieldPuzzle)
            {
                int moreCoins_Puzzle = Mathf.Abs(Coins - 50);
                string notEnoughMessage = "The Shady Shield is needed to win this battle.\nYou need " + moreCoins_Puzzle + " more coins to get it.\n\nWin battles, watch videos, and shop to get more coins.";
                ShowSimpleDialog(notEnoughMessage);
            }
            else
            {
                string notEnoughMessage = "You don't have enough coins to unlock Shady Shield.\nCost: 50 coins" + GetBalanceText() + "\n\nGet coins now?";
                ShowConfirmationDialog(notEnoughMessage, "BuyCoins", gameObject, null, UIButtonMessage.ArgumentType.None);
            }
        }
    }

    /// <summary>
    /// Mirrors Confirm_UnlockFastBullet for the shield: 50 coins, the flag, analytics, then the
    /// display refresh and dialog close.
    /// </summary>
    void Confirm_UnlockShield()
    {
        Coins -= 50;
        HasShield = true;
        int lvlsBeaten_shield = 0;
        for (int i = 0; i < Levels.Count; i++)
        {
            if (DidBeatLevel(i))
            {
                lvlsBeaten_shield++;
            }
        }
        Dictionary<string, string> shAnalytics = new Dictionary<string, string>();
        shAnalytics.Add("Levels Beaten At Time of Purchase", lvlsBeaten_shield.ToString("n0"));
        Prime31.FlurryAnalytics.logEvent("Unlocked SHIELD", shAnalytics);
        RefreshPowerupDisplays();
        CloseConfirmationDialog();

        if (GamePlay.Instance != null)
        {
            GamePlay.Instance.HidePowerUpButton();
        }
    }

    // The cost of extra lives (10) will be subtracted upon purchase.

    public void BuyExtraLife()
    {
        // Offers the first unowned of two extra-life slots for 10 coins each. When both
        // HasExtraLife1 and HasExtraLife2 are set, nothing is shown.
        string currentWarName = GetWarName();
        if (!HasExtraLife1)
        {
            if (Coins >= 10)
            {
                string unlockMessage = string.Format("Unlock Extra Life for {0}\nin {1} for 10 coins?",
                    SongLibrary.Instance.GetSongName(Levels[CorrectLevelIndex(SelectedLevel)].SongID),
                    currentWarName);
                unlockMessage += GetBalanceText();
                ShowConfirmationDialog(unlockMessage, "Confirm_UnlockLife", gameObject, null, UIButtonMessage.ArgumentType.None);
            }
            else
            {
                string notEnoughMessage = "You don't have enough coins to unlock Extra Life.\nCost: 10 coins" + GetBalanceText() + "\n\nGet coins now?";
                ShowConfirmationDialog(notEnoughMessage, "BuyCoins", gameObject, null, UIButtonMessage.ArgumentType.None);
            }
        }
        else if (!HasExtraLife2)
        {
            if (Coins >= 10)
            {
                string unlockMessage = string.Format("Unlock Extra Life for {0}\nin {1} for 10 coins?",
                    SongLibrary.Instance.GetSongName(Levels[CorrectLevelIndex(SelectedLevel)].SongID),
                    currentWarName);
                unlockMessage += GetBalanceText();
                ShowConfirmationDialog(unlockMessage, "Confirm_UnlockLife", gameObject, null, UIButtonMessage.ArgumentType.None);
            }
            else
            {
                string notEnoughMessage = "You don't have enough coins to unlock Extra Life.\nCost: 10 coins" + GetBalanceText() + "\n\nGet coins now?";
                ShowConfirmationDialog(notEnoughMessage, "BuyCoins", gameObject, null, UIButtonMessage.ArgumentType.None);
            }
        }
    }

    /// <summary>
    /// Fills the first unowned slot, so the same dialog callback buys slot 1 and later slot 2. Each
    /// slot spends 10 coins and logs analytics with the song, round and slot label.
    /// </summary>
    void Confirm_UnlockLife()
    {
        UnityEngine.Debug.Log("Confirm_UnlockLife " + GamePlay.GameInProgress);
        if (!HasExtraLife1)
        {
            Coins -= 10;
            HasExtraLife1 = true;
            int lvlsBeaten_life = 0;
            for (int i = 0; i < Levels.Count; i++)
            {
                if (DidBeatLevel(i))
                {
                    lvlsBeaten_life++;
                }
            }
            Dictionary<string, string> elAnalytics = new Dictionary<string, string>();
            elAnalytics.Add("Levels Beaten At Time of Purchase", lvlsBeaten_life.ToString("n0"));
            string elrndName = "L?";
            if (CorrectLevelIndex(SelectedLevel) == SelectedLevel)
            {
                elrndName = "L1";
            }
            else if (CorrectLevelIndex(SelectedLevel) + 1 == SelectedLevel)
            {

                elrndName = "L2";
            }
            else if (CorrectLevelIndex(SelectedLevel) + 2 == SelectedLevel)
            {

                elrndName = "L3";
            }

            elAnalytics.Add("Song Details", string.Format("{0} - {1} {2}",
                                                         SongLibrary.Instance.GetSongName(Levels[SelectedLevel].SongID),
                                                         "R" + (Levels[SelectedLevel].groupID + 1),
                                                         elrndName));
            Prime31.FlurryAnalytics.logEvent("Unlocked EXTRA LIFE 1", elAnalytics);

            // Lives are granted only while the GamePlay component is enabled, two per purchase.
            // Before any checkpoint they go to livesPurchased. After one, they are added to both
            // the checkpoint's lives and livesAtCheckpoint, so a respawn keeps them.
            if (GamePlay.Instance.enabled)
            {
                if (GamePlay.Instance.currCheckpoint == null)
                {
                    GamePlay.livesPurchased += 2;
                }
                else
                {
                    GamePlay.Instance.currCheckpoint.lives += 2;
                    GamePlay.livesAtCheckpoint += 2;
                }
            }
            RefreshPowerupDisplays();
            CloseConfirmationDialog();
        }
        else if (!HasExtraLife2)
        {
            Coins -= 10;
            HasExtraLife2 = true;
            int lvlsBeaten_life = 0;
            for (int i = 0; i < Levels.Count; i++)
            {
                if (DidBeatLevel(i))
                {
                    lvlsBeaten_life++;
                }
            }
            Dictionary<string, string> e2Analytics = new Dictionary<string, string>();
            e2Analytics.Add("Levels Beaten At Time of Purchase", lvlsBeaten_life.ToString("n0"));
            string e2rndName = "L?";
            if (CorrectLevelIndex(SelectedLevel) == SelectedLevel)
            {
                e2rndName = "L1";
            }
            else if (CorrectLevelIndex(SelectedLevel) + 1 == SelectedLevel)
            {

                e2rndName = "L2";
            }
            else if (CorrectLevelIndex(SelectedLevel) + 2 == SelectedLevel)
            {

                e2rndName = "L3";
            }

            e2Analytics.Add("Song Details", string.Format("{0} - {1} {2}",
                                                              SongLibrary.Instance.GetSongName(Levels[SelectedLevel].SongID),
                                                              "R" + (Levels[SelectedLevel].groupID + 1),
                                                              e2rndName));
            Prime31.FlurryAnalytics.logEvent("Unlocked EXTRA LIFE 2", e2Analytics);
            if (GamePlay.Instance.enabled)
            {
                if (GamePlay.Instance.currCheckpoint == null)
                {
                    GamePlay.livesPurchased += 2;
                }
                else
                {
                    GamePlay.Instance.currCheckpoint.lives += 2;
                    GamePlay.livesAtCheckpoint += 2;
                }
            }
            RefreshPowerupDisplays();
            CloseConfirmationDialog();
        }
        // Runs after either slot purchase, and also when both slots were already owned.
        if (GamePlay.Instance != null)
        {
            GamePlay.Instance.HidePowerUpButton();
        }
    }


    #endregion
}
