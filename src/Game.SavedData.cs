/*
 * Keeps the player's settings, purchases, tutorial flags and progress in PlayerPrefs behind
 * properties of Game, and adds coroutines that fetch floor files and read drop paths, plus
 * handlers for the brag window and social logins. Most boolean flags are written with
 * bool.ToString and read back with bool.Parse against a default string, so a key that was never
 * written yields that default. Many purchase getters return true at once while FULLGAMEUNLOCKED is
 * set, and the round purchase setters call CheckForHonoraryAdRemoval, which can turn ADS_DISABLED
 * on. Per-level data is keyed either by a level's position in Levels or by its levelID, and
 * several lookups need SelectedLevel to point inside Levels.
 */
using UnityEngine;
using System.Collections;
using JsonFx.Json;
using System.Collections.Generic;
using System;
using System.Linq;
using System.IO;
using System.Globalization;

public partial class Game : MonoBehaviour {
    #region IENUMERATORS

    /// <summary>
    /// Downloads missing floor files one at a time while a popup shows status text and a progress
    /// bar. Without the full game, only the selected level's group is fetched; with it, every
    /// missing floor is fetched. A first pass counts the files to fetch so the bar has a
    /// denominator. A second pass starts each download and waits frame by frame until
    /// DownloadManager reports it finished before it looks at the next level.
    /// </summary>
    IEnumerator DoDownloadFloors() {
        // Both the platform reachability check and InternetVerifier must pass; otherwise no popup
        // is shown and the player only gets the connection dialog in the else branch.
        if (Application.internetReachability != NetworkReachability.NotReachable
            && InternetVerifier.Instance.isNetVerified()) {
            // The popup needs children named exactly Status and Progress that carry these
            // components, since the lines below use the results without a null check.
            UILabel status = downloadPopup.transform.FindChild("Status").GetComponent<UILabel>();
            UIProgressBar pBar = downloadPopup.transform.FindChild("Progress").GetComponent<UIProgressBar>();

            pBar.value = 0f;
            status.text = "Preparing to download...";
            downloadPopup.SetActive(true);

            // The base URL and the file name are passed separately to DownloadFile, which joins
            // them.
            string url = MAIN_BUCKET_URL;

            string extension = ".floor_android";

            // Group 0 levels start no downloads, and nothing is fetched when HasThisLevelsFloors
            // returns true. In both cases the coroutine ends with the popup still active, showing
            // the preparing text.
            if (Levels[SelectedLevel].groupID > 0) {
                if (!HasThisLevelsFloors()) {
                    // currentFileCount starts at 1 and rises only on successful callbacks. The
                    // progress bar uses currentProgress instead, which rises on success and on
                    // failure alike, so a failed file still moves the bar forward.
                    int totalFileCount = 0;
                    int currentFileCount = 1;
                    foreach (Level lvl in Levels) {
                        // Levels whose floor is FLAT, in any letter case, have no floor file and
                        // are left out of both passes.
                        if (lvl.floor.ToUpper() == "FLAT") {
                            continue;
                        }
                        // The file name is the floor name with every space removed, plus the
                        // extension. A floor named Big Room is looked for as BigRoom.floor_android
                        // in persistentDataPath.
                        bool haveFiles = File.Exists(Path.Combine(Application.persistentDataPath, lvl.floor.Replace(" ", string.Empty) + extension));
                        if (!haveFiles) {
                            // Without the full game, only floors in the selected level's group are
                            // fetched. With it, every missing floor is fetched. Those BundleManager
                            // already accepts are skipped here as below.
                            if ((FULLGAMEUNLOCKED || lvl.groupID == Levels[SelectedLevel].groupID) && !BundleManager.Instance.BundleOK(lvl.floor.Replace(" ", string.Empty), extension)) {
                                totalFileCount += 1;
                            }
                        }
                    }
                    // Kept as a float so the progress division gives a fraction rather than an
                    // integer result.
                    float totalProgress = (float)totalFileCount;
                    float currentProgress = 0f;

                    // Applies the same filters as the counting pass, so the number of downloads
                    // started matches totalProgress as long as the disk and BundleManager give the
                    // same answers in between.
                    foreach (Level lvl in Levels) {
                        if (lvl.floor.ToUpper() == "FLAT") {
                            continue;
                        }
                        bool haveFiles = File.Exists(Path.Combine(Application.persistentDataPath, lvl.floor.Replace(" ", string.Empty) + extension));
                        if (!haveFiles) {
                            if (FULLGAMEUNLOCKED || lvl.groupID == Levels[SelectedLevel].groupID) {
                                // A file that is missing from disk but that BundleManager already
                                // accepts is not downloaded again, nor counted in the total.
                                if (!BundleManager.Instance.BundleOK(lvl.floor.Replace(" ", string.Empty), extension)) {
                                    // The callback runs when DownloadFile reports completion. It
                                    // captures currentProgress by closure, so the polling loop
                                    // below sees the increment.
                                    StartCoroutine(DownloadManager.Instance.DownloadFile(url, lvl.floor.Replace(" ", string.Empty) + extension, success => {
                                        if (!success) {
                                            status.text = "Download Failed. Try again later.";
                                            currentProgress += 1;
                                        }
                                        else {
                                            status.text = "Download Complete.";
                                            currentProgress += 1;
                                            currentFileCount += 1;
                                        }
                                    }));

                                    // Waiting here keeps the downloads sequential, because the
                                    // foreach does not move on until this transfer stops.
                                    while (DownloadManager.isDownloading) {
                                        // Finished files plus the current file's fraction, over
                                        // the total. With 4 files, 1 finished and the current one
                                        // at 0.5, the bar shows (1 + 0.5) / 4 = 0.375.
                                        pBar.value = (currentProgress + DownloadManager.downloadProgress) / totalProgress;

                                        status.text = "Downloading Data...";
                                        yield return new WaitForEndOfFrame();
                                    }
                                }//else then you have one
                                // Every in-scope level with a missing file jumps past the log
                                // below, whether or not a download was started.
                                continue;
                            }
                        }

                        // Reached for floors already on disk, and also for missing floors outside
                        // the selected group when the full game is not unlocked.
                        Debug.LogError("Already had that floor downloaded: " + lvl.floor);
                    }
                }//else then nothing to push here...
            }
        }
        else {
            ShowSimpleDialog("You must have an internet connection to download content.");
        }
    }

    /// <summary>
    /// Reads a .drop JSON file packed in the Android application's assets, using the jar:file URL
    /// form, and turns it into a list of paths. Each path is an array of nodes with z set to 0. The
    /// callback runs whether or not the request succeeded.
    /// </summary>
    public IEnumerator DoLoadPaths(string DropTypeFilename, System.Action<List<Vector3[]>> callbackMethod) {
        List<Vector3[]> DropPaths = new List<Vector3[]>();

        string url = "jar:file://" + Application.dataPath + "!/assets/" + DropTypeFilename + ".drop";
        WWW query = new WWW(url);
        yield return query;

        // On a request error the empty list created above is kept and passed to the callback.
        if (query.error == null) {
            string dropPathsJson = query.text;

            // Expected shape: a root object with PathList, an array of objects that each hold a
            // nodes array of objects with numeric x and y. A missing PathList key throws
            // KeyNotFoundException. An entry that is not an object array becomes null through the
            // as cast, and the foreach over it then throws NullReferenceException.
            Dictionary<string, object> dropPathRoot = JsonFx.Json.JsonReader.Deserialize<Dictionary<string, object>>(dropPathsJson);
            Dictionary<string, object>[] pathList = dropPathRoot["PathList"] as Dictionary<string, object>[];
            List<Vector3[]> loadedPaths = new List<Vector3[]>();
            foreach (Dictionary<string, object> path in pathList) {
                List<Vector3> loadedNodes = new List<Vector3>();

                Dictionary<string, object>[] nodeList = path["nodes"] as Dictionary<string, object>[];

                foreach (Dictionary<string, object> node in nodeList) {
                    // Convert.ToSingle accepts whatever numeric type the JSON reader produced, so
                    // integer and decimal coordinates both load. Node order in the file becomes
                    // path order.
                    Vector3 nodePosition = new Vector3(Convert.ToSingle(node["x"]), Convert.ToSingle(node["y"]), 0f);
                    loadedNodes.Add(nodePosition);
                }

                loadedPaths.Add(loadedNodes.ToArray());
            }

            DropPaths = loadedPaths;
        }

        if (callbackMethod != null) {
            callbackMethod(DropPaths);
        }

        // The request is disposed only after the callback has received the parsed data.
        query.Dispose();
    }
    #endregion

    // PLAYERPREF PROPERTIES
    #region
    public static bool useiAds {
        get {
            // bool.Parse ignores letter case, so the True and False strings written by
            // bool.ToString read back correctly. A stored string that is neither throws
            // FormatException.
            return bool.Parse(PlayerPrefs.GetString("Use iAds", "false"));
        }

        set {
            PlayerPrefs.SetString("Use iAds", value.ToString());
        }
    }

    public static bool allowShadyHype {
        get {
            // Backed by the VoiceOversActivatedOnServer key, default false, whatever the property
            // name says.
            return bool.Parse(PlayerPrefs.GetString("VoiceOversActivatedOnServer", "false"));
        }

        set {
            PlayerPrefs.SetString("VoiceOversActivatedOnServer", value.ToString());
        }
    }

    public static bool enableRG {
        get {
            // While this reads false, HasRapGodIAP reports false even with the full game unlocked.
            return bool.Parse(PlayerPrefs.GetString("Allow RapGod", "false"));
        }

        set {
            PlayerPrefs.SetString("Allow RapGod", value.ToString());
        }
    }

    public static bool enableKM {
        get {
            // While this reads false, HasInvincibility, and with it IsInvincible, report false
            // even with the full game unlocked.
            return bool.Parse(PlayerPrefs.GetString("Allow Ken Mode", "false"));
        }

        set {
            PlayerPrefs.SetString("Allow Ken Mode", value.ToString());
        }
    }

    public static List<Level> Levels {
        get {
            // Goes through Instance, so Instance must be set. Many properties below index this
            // list with SelectedLevel.
            return Instance._levels;
        }
    }

    public static bool Paused {
        get {
            return _paused;
        }
        // Every assignment raises gamePauseChanged with the new value, even when it equals the old
        // one. The call is skipped when nothing is subscribed.
        set {
            _paused = value;
            if (gamePauseChanged != null) {
                gamePauseChanged(_paused);
            }
        }
    }

    /// <summary>
    /// Builds a fresh medal list on each call and looks up a texture whose asset name equals the
    /// level's medalImageFilename. If no name matches, it falls back to the first entry,
    /// medal_Bronze_Round1.
    /// </summary>
    public Texture GetBadgeTexture(Level level)
    {
        List<Texture> _listOfMedals = medalTexturesToList();
        // FirstOrDefault returns the earliest match, so if two medals share a name, the one
        // earlier in the list wins.
        Texture ret = _listOfMedals.FirstOrDefault(s => s.name == level.medalImageFilename);
        if (ret != null)
        {
            return ret;
        }
        else
        {
            return _listOfMedals[0];
        }
    }

    /// <summary>
    /// GetBadgeTexture falls back to index 0, so reordering this list changes which medal an
    /// unmatched filename gets.
    /// </summary>
    List<Texture> medalTexturesToList()
    {
        // ALWAYS KEEP BRONZE FIRST AND KEN LAST!!
        List<Texture> _listOfMedals = new List<Texture>();
        _listOfMedals.Add(medal_Bronze_Round1); // _listOfMedals[0]
        _listOfMedals.Add(medal_Silver_Round1); // _listOfMedals[1]
        _listOfMedals.Add(medal_Gold_Round1); // _listOfMedals[2]
        _listOfMedals.Add(medal_Bronze_Round2); // _listOfMedals[3]
        _listOfMedals.Add(medal_Silver_Round2); // _listOfMedals[4]
        _listOfMedals.Add(medal_Gold_Round2); // _listOfMedals[5]
        _listOfMedals.Add(medal_Bronze_Round3); // _listOfMedals[6]
        _listOfMedals.Add(medal_Silver_Round3); // _listOfMedals[7]
        _listOfMedals.Add(medal_Gold_Round3); // _listOfMedals[8]
        _listOfMedals.Add(medal_Ken); // _listOfMedals[9]
        return _listOfMedals;
    }

    public static bool MenuMusic {
        get {
            return bool.Parse(PlayerPrefs.GetString("MenuMusic", "true")); //when there are no player prefs, the initial value is true so we don't get into a crash state
        }

        set {
            PlayerPrefs.SetString("MenuMusic", value.ToString());
        }
    }

    public static bool SHAKE {
        get {
            return bool.Parse(PlayerPrefs.GetString("SHAKE", "true")); //when there are no player prefs, the initial value is true so we don't get into a crash state
        }

        set {
            PlayerPrefs.SetString("SHAKE", value.ToString());
        }
    }

    public static bool EXPLICIT_MODE {
        get {
            return bool.Parse(PlayerPrefs.GetString("EXPLICIT_MODE", "false"));
        }

        set {
            PlayerPrefs.SetString("EXPLICIT_MODE", value.ToString());
        }
    }

    public static bool ALL_CHARACTERS_UNLOCKED {
        get {
            return bool.Parse(PlayerPrefs.GetString("ALL_CHARACTERS_UNLOCKED", "false")); //when there are no player prefs, the initial value is false so we don't get into a crash state
        }

        set {
            bool allChars = value;
            PlayerPrefs.SetString("ALL_CHARACTERS_UNLOCKED", allChars.ToString());
        }
    }

    public static bool CompletedFirstLogin {
        get {
            return bool.Parse(PlayerPrefs.GetString("CompletedFirstLogin", "false"));
        }

        set {
            PlayerPrefs.SetString("CompletedFirstLogin", value.ToString());
        }
    }

    public static bool HasDoubleTroubleIAP {
        get {
            // The full game makes this true without reading the key, and the stored value is left
            // as it was. Writing FULLGAMEUNLOCKED as false brings back the individually stored
            // answer; the same holds for the other full-game shortcuts below.
            if (Game.FULLGAMEUNLOCKED) {
                return true;
            }
            return bool.Parse(PlayerPrefs.GetString("HasDoubleTroubleIAP", "false"));
        }

        set {
            bool checkBool = value;
            PlayerPrefs.SetString("HasDoubleTroubleIAP", checkBool.ToString());
        }
    }

    public static int FacebookLoginCount {
        get {
            return PlayerPrefs.GetInt("Facebook Login Count", 0);
        }

        set {
            int count = value;
            // The stored count is clamped to 0..9999999. Assigning -5 stores 0, and the increment
            // in DoFacebookLoginSuccessful stops at the cap.
            if (count > 9999999) {
                count = 9999999;
            }
            if (count < 0) {
                count = 0;
            }
            PlayerPrefs.SetInt("Facebook Login Count", count);
        }
    }

    public static int LastDayLoggedIn {
        get {
            // Returns -1 when the key has never been written.
            return PlayerPrefs.GetInt("LastLoginDay", -1);
        }

        set {
            PlayerPrefs.SetInt("LastLoginDay", value);
        }
    }

    public static int LastDayAskToRate {
        get {
            return PlayerPrefs.GetInt("LastDayAskToRate", -1);
        }

        set {
            PlayerPrefs.SetInt("LastDayAskToRate", value);
        }
    }

    public static int LastAskToRateMedal {
        get {
            return PlayerPrefs.GetInt("LastAskToRateMedal", -1);
        }

        set {
            PlayerPrefs.SetInt("LastAskToRateMedal", value);
        }
    }

    public static int ConsecutiveDaysLoggedIn {
        get {
            return PlayerPrefs.GetInt("ConsecutiveLoginDays", 0);
        }

        set {
            PlayerPrefs.SetInt("ConsecutiveLoginDays", value);
        }
    }

    public static int DroppedCoins {
        get {
            return PlayerPrefs.GetInt("DroppedCoins", 0);
        }

        set {
            PlayerPrefs.SetInt("DroppedCoins", value);
        }
    }

    public static int Coins {

        get {
            return PlayerPrefs.GetInt("Coins", 0);
        }

        set {
            // Clamped to 0..9999999, so Coins -= 50 with 30 coins stores 0. Every assignment plays
            // the coin sound and refreshes the coin labels, including one that leaves the amount
            // unchanged.
            PlayerPrefs.SetInt("Coins", Mathf.Clamp(value, 0, 9999999));
            PlayCoinSound();
            UpdateCoinLabels();
        }
    }

    public static bool FULLGAMEUNLOCKED {
        get {
            return bool.Parse(PlayerPrefs.GetString("FULLGAMEUNLOCKED", "false"));
        }

        set {
            // Before the flag is stored as true, the instance's current lastBonusLevel and
            // bonusCount are copied into LastBonusLevel and LastBonusCount, which keeps the bonus
            // state from the moment of unlock. Writing false stores nothing extra.
            if (value == true) {
                LastBonusLevel = Instance.lastBonusLevel;
                LastBonusCount = Instance.bonusCount;
            }
            PlayerPrefs.SetString("FULLGAMEUNLOCKED", value.ToString());
        }
    }

    public static bool HasRound1IAP {
        get {
            if (Game.FULLGAMEUNLOCKED) {
                return true;
            }
            return bool.Parse(PlayerPrefs.GetString("HasRound1IAP", "false"));
        }

        set {
            Debug.Log("Setting round 1 as unlocked = " + value);
            PlayerPrefs.SetString("HasRound1IAP", value.ToString());
            // Running the ad check after each write lets a third owned round turn ads off at once.
            CheckForHonoraryAdRemoval();
        }
    }

    public static bool HasRound2IAP {
        get {
            if (Game.FULLGAMEUNLOCKED) {
                return true;
            }
            return bool.Parse(PlayerPrefs.GetString("HasRound2IAP", "false"));
        }

        set {
            Debug.Log("Setting round 2 as unlocked = " + value);
            PlayerPrefs.SetString("HasRound2IAP", value.ToString());
            CheckForHonoraryAdRemoval();

        }
    }

    public static bool HasRound3IAP {
        get {
            if (Game.FULLGAMEUNLOCKED) {
                return true;
            }
            return bool.Parse(PlayerPrefs.GetString("HasRound3IAP", "false"));
        }

        set {
            Debug.Log("Setting round 3 as unlocked = " + value);
            PlayerPrefs.SetString("HasRound3IAP", value.ToString());
            CheckForHonoraryAdRemoval();

        }
    }

    public static void CheckForHonoraryAdRemoval()
    {
        // Convert.ToInt16 maps true to 1 and false to 0, so count is the number of owned round
        // purchases out of four. HasRapGodIAP only adds to it while enableRG is on. Example:
        // rounds 1 and 3 plus HasRapGodIAP give 3, so ads are disabled.
        int count = Convert.ToInt16(HasRound1IAP) 
                      + Convert.ToInt16(HasRound2IAP) 
                      + Convert.ToInt16(HasRound3IAP) 
                      + Convert.ToInt16(HasRapGodIAP);
        // ADS_DISABLED is only raised here, never cleared, so a later false written to a round
        // flag leaves ads off.
        if (count >= 3)
        {
            Debug.Log("DISABLING ADS BECUASE YOU OWN 3 or MORE ROUNDS!");
            ADS_DISABLED = true;
        }
    }

    public static bool HasRapGodIAP {
        get {
            // enableRG is checked before FULLGAMEUNLOCKED, so this switch takes precedence over
            // the full-game unlock.
            if (Game.enableRG == false) {
                return false;
            }
            if (Game.FULLGAMEUNLOCKED) {
                return true;
            }
            return bool.Parse(PlayerPrefs.GetString("HasRapGodIAP", "false"));
        }

        set {
            Debug.Log("Setting round 4 as unlocked = " + value);
            PlayerPrefs.SetString("HasRapGodIAP", value.ToString());
            CheckForHonoraryAdRemoval();

        }
    }

    public static bool THREELIVESFOREVER {
        get {
            if (Game.FULLGAMEUNLOCKED) {
                return true;
            }
            return bool.Parse(PlayerPrefs.GetString("THREELIVESFOREVER", "false"));
        }

        set {
            PlayerPrefs.SetString("THREELIVESFOREVER", value.ToString());
        }
    }

    public static bool HasLifeExtender {
        get {
            if (Game.FULLGAMEUNLOCKED) {
                return true;
            }

            // For group 0 levels the extender is granted in every scene except those whose name
            // contains STORE, in any letter case; in those scenes the stored purchase is read
            // instead. This line needs Levels to hold SelectedLevel.
            if (Levels[SelectedLevel].groupID == 0 && !SceneController.CurrentSceneName.ToUpper().Contains("STORE")) {
                return true;
            }

            return bool.Parse(PlayerPrefs.GetString("HasLifeExtender", "false"));
        }

        set {
            PlayerPrefs.SetString("HasLifeExtender", value.ToString());
        }
    }

    public static bool HasInvincibility {
        get {
            // enableKM is checked before FULLGAMEUNLOCKED, so this switch takes precedence over
            // the full-game unlock.
            if (Game.enableKM == false) {
                return false;
            }
            if (Game.FULLGAMEUNLOCKED) {
                return true;
            }
            return bool.Parse(PlayerPrefs.GetString("HasInvincibility", "false"));
        }

        set {
            PlayerPrefs.SetString("HasInvincibility", value.ToString());
        }
    }

    public static bool SetInvincibleOnReplay {
        get {
            return bool.Parse(PlayerPrefs.GetString("SetInvincibleOnReplay", "false"));
        }

        set {
            PlayerPrefs.SetString("SetInvincibleOnReplay", value.ToString());
        }
    }

    public static bool IsInvincible {
        get {
            // Needs ownership, through HasInvincibility, as well as the stored IsInvincible
            // choice. The choice stays in PlayerPrefs even while ownership reads false.
            if (Game.HasInvincibility == false) {
                return false;
            }
            return bool.Parse(PlayerPrefs.GetString("IsInvincible", "false"));
        }

        set {
            PlayerPrefs.SetString("IsInvincible", value.ToString());
        }
    }

    public static bool HasSuperPowerPack {
        get {
            if (Game.FULLGAMEUNLOCKED) {
                return true;
            }
            return bool.Parse(PlayerPrefs.GetString("HasSuperPowerPack", "false"));
        }

        set {
            PlayerPrefs.SetString("HasSuperPowerPack", value.ToString());
        }
    }

    public static bool HasRoboShooter {
        get {
            if (Game.FULLGAMEUNLOCKED) {
                return true;
            }
            return bool.Parse(PlayerPrefs.GetString("HasRoboShooter", "false"));
        }

        set {
            PlayerPrefs.SetString("HasRoboShooter", value.ToString());
        }
    }

    public static bool IsRoboShooterEnabled {
        get {
            // Defaults to true, so the shooter is on until something stores false.
            return bool.Parse(PlayerPrefs.GetString("IsRoboShooterEnabled", "true"));
        }

        set {
            PlayerPrefs.SetString("IsRoboShooterEnabled", value.ToString());
        }
    }


    public static bool HasFacebookReward {
        get {
            return bool.Parse(PlayerPrefs.GetString("HasFacebookReward", "false"));
        }

        set {
            PlayerPrefs.SetString("HasFacebookReward", value.ToString());
        }
    }

    public static bool HasTweetRewardForToday {
        get {
            // The default string null never equals a formatted date, so the reward reads as
            // unclaimed until the setter has run. InvariantCulture keeps the stored and compared
            // strings in the same form under any device locale.
            string hasTweetReward = PlayerPrefs.GetString("HasTweetReward", "null");

            // Only the date is stored and compared, so the reward counts as claimed for the rest of
            // that calendar day.
            if (DateTime.Today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) == hasTweetReward) {
                return true;
            }
            return false;
        }

        set {
            // Writing false does nothing, so a claim can't be withdrawn within the day; it lapses
            // only when DateTime.Today moves to the next day.
            if (value == true) {
                PlayerPrefs.SetString("HasTweetReward", DateTime.Today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            }
        }
    }

    public static bool HasInstagramRewardForToday {
        get {
            string hasInstaReward = PlayerPrefs.GetString("HasInstagramReward", "null");

            // Same per-day rule as the tweet reward, under its own key, so both rewards can be
            // claimed on the same day.
            if (DateTime.Today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) == hasInstaReward) {
                return true;
            }
            return false;
        }

        set {
            if (value == true) {
                PlayerPrefs.SetString("HasInstagramReward", DateTime.Today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            }
        }
    }

    public static int SelectedLevel {
        get {
            return PlayerPrefs.GetInt("Selected Level", 0);
        }

        set {
            // The stored index is clamped into Levels, so assigning 100 with 20 levels stores 19.
            PlayerPrefs.SetInt("Selected Level", Mathf.Clamp(value, 0, Levels.Count - 1));
        }
    }

    public static int SelectedCharacter {
        get {
            return PlayerPrefs.GetInt("Selected Character", 0);
        }

        set {
            // Clamped to the character list's range, then the selection objects are refreshed on
            // every assignment so they match the stored index.
            PlayerPrefs.SetInt("Selected Character", Mathf.Clamp(value, 0, CharacterLibrary.CharacterList.Count - 1));
            CharacterLibrary.RefreshSelectionObjects();
        }
    }

    public static bool HasSeenFingerTip {
        get {
            return bool.Parse(PlayerPrefs.GetString("HasSeenFingerTip", "false"));
        }

        set {
            PlayerPrefs.SetString("HasSeenFingerTip", value.ToString());
        }
    }

    public static bool HasSeenShieldTutorial {
        get {
            return bool.Parse(PlayerPrefs.GetString("HasSeenShieldTutorial", "false"));
        }

        set {
            PlayerPrefs.SetString("HasSeenShieldTutorial", value.ToString());
        }
    }

    public static bool HasSeenCurrentRewardTutorial {
        get {
            // With no selected reward there is no tutorial to show, so it reads as seen. The key
            // embeds the reward's enum name, which gives one flag per reward type.
            if (GamePlay.selectedReward == GamePlay.UnexpectedReward.None) {
                return true;
            }
            return bool.Parse(PlayerPrefs.GetString("HasSeenUnexpectedRewardTutorial: " + GamePlay.selectedReward.ToString(), "false"));
        }

        set {
            // Writes under the key of the currently selected reward, so selectedReward must be set
            // first. With None it writes a key that the getter never reads.
            PlayerPrefs.SetString("HasSeenUnexpectedRewardTutorial: " + GamePlay.selectedReward.ToString(), value.ToString());
        }
    }

    public static bool HasVoiceOver {
        get {
            return bool.Parse(PlayerPrefs.GetString("HasVoiceOver", "false"));
        }

        set {
            PlayerPrefs.SetString("HasVoiceOver", value.ToString());
        }
    }

    public static bool OwnVoiceOver {
        get {
            return bool.Parse(PlayerPrefs.GetString("OwnVoiceOver", "false"));
        }

        set {
            bool res = value;
            PlayerPrefs.SetString("OwnVoiceOver", res.ToString());
        }
    }

    public static int LastBonusCount {
        get {
            return PlayerPrefs.GetInt("LastBonusCount", -1);
        }

        set {
            PlayerPrefs.SetInt("LastBonusCount", value);
        }
    }

    public static int LastBonusLevel {
        get {
            return PlayerPrefs.GetInt("LastBonusLevel", 0);
        }

        set {
            PlayerPrefs.SetInt("LastBonusLevel", value);
        }
    }

    public static bool HasFastBullet {
        get {
            if (Game.FULLGAMEUNLOCKED) {
                return true;
            }
            return bool.Parse(PlayerPrefs.GetString("HasFastBullet", "false"));
        }

        set {
            bool res = value;
            PlayerPrefs.SetString("HasFastBullet", res.ToString());
        }
    }

    public static bool HasExtraLife1 {
        get {
            // The first 12 positions in Levels always grant this life, as do the full game and
            // THREELIVESFOREVER. Example: with SelectedLevel 10 this returns true, while
            // HasExtraLife2, whose cutoff is 9, reads its stored flag.
            if (Game.FULLGAMEUNLOCKED || SelectedLevel < 12 || Game.THREELIVESFOREVER) {
                return true;
            }
            // Guards the index below when SelectedLevel points past the end of the list.
            if (Levels == null || Levels.Count - 1 < SelectedLevel) {
                return false;
            }
            // The key uses the levelID of the entry that CorrectLevelIndex picks, so the flag
            // follows the level's ID rather than a raw position.
            return bool.Parse(PlayerPrefs.GetString("HasExtraLife1 Level " + Levels[CorrectLevelIndex(SelectedLevel)].levelID.ToString(), "false"));
        }

        set {
            bool res = value;
            // No bounds check here, so SelectedLevel must already resolve to a valid entry.
            PlayerPrefs.SetString("HasExtraLife1 Level " + Levels[CorrectLevelIndex(SelectedLevel)].levelID.ToString(), res.ToString());
        }
    }

    public static bool HasExtraLife2 {
        get {
            // Same structure as HasExtraLife1, but only the first 9 positions are granted for
            // free.
            if (Game.FULLGAMEUNLOCKED || SelectedLevel < 9 || Game.THREELIVESFOREVER) {
                return true;
            }
            if (Levels == null || Levels.Count - 1 < SelectedLevel) {
                return false;
            }
            return bool.Parse(PlayerPrefs.GetString("HasExtraLife2 Level " + Levels[CorrectLevelIndex(SelectedLevel)].levelID.ToString(), "false"));
        }

        set {
            bool res = value;
            PlayerPrefs.SetString("HasExtraLife2 Level " + Levels[CorrectLevelIndex(SelectedLevel)].levelID.ToString(), res.ToString());
        }
    }

    public static bool HasExtraLife1_SpecificLevel(int levelID) {
        // Finds the level by levelID and then applies the same 12-position cutoff and the same key
        // as HasExtraLife1, so both read one setting. First throws InvalidOperationException when
        // no level has that ID, before the FirstOrDefault lookup below runs.
        if (Game.FULLGAMEUNLOCKED || Game.Levels.IndexOf(Game.Levels.First(s => s.levelID == levelID)) < 12 || Game.THREELIVESFOREVER) {
            return true;
        }
        int index = Game.Levels.IndexOf(Game.Levels.FirstOrDefault(s => s.levelID == levelID));
        return bool.Parse(PlayerPrefs.GetString("HasExtraLife1 Level " + Levels[CorrectLevelIndex(index)].levelID.ToString(), "false"));
    }

    public static bool HasExtraLife2_SpecificLevel(int levelID) {
        // Same as HasExtraLife1_SpecificLevel, with HasExtraLife2's cutoff of 9 and its key.
        if (Game.FULLGAMEUNLOCKED || Game.Levels.IndexOf(Game.Levels.First(s => s.levelID == levelID)) < 9 || Game.THREELIVESFOREVER) {
            return true;
        }
        int index = Game.Levels.IndexOf(Game.Levels.FirstOrDefault(s => s.levelID == levelID));
        return bool.Parse(PlayerPrefs.GetString("HasExtraLife2 Level " + Levels[CorrectLevelIndex(index)].levelID.ToString(), "false"));
    }

    public static bool HasShield {
        get {
            if (Game.FULLGAMEUNLOCKED) {
                return true;
            }
            // Stored as an int 1 or 0 rather than a bool string; any stored value other than 1
            // reads false.
            return PlayerPrefs.GetInt("HasShield", 0) == 1;
        }

        set {
            PlayerPrefs.SetInt("HasShield", value ? 1 : 0);
        }
    }

    public static bool ADS_DISABLED {
        get {
            // Full-game owners always read ads as disabled, whatever the stored flag says.
            if (Game.FULLGAMEUNLOCKED) {
                return true;
            }

            return bool.Parse(PlayerPrefs.GetString("Ads Disabled", "false"));
        }

        set {
            bool res = value;
            PlayerPrefs.SetString("Ads Disabled", res.ToString());
        }
    }

    public static bool GOT_REMOVE_ADS_COINS {
        get {
            return bool.Parse(PlayerPrefs.GetString("GOT_REMOVE_ADS_COINS", "false"));
        }

        set {
            bool res = value;
            PlayerPrefs.SetString("GOT_REMOVE_ADS_COINS", res.ToString());
        }
    }

    public static bool HasRated {
        get {
            return bool.Parse(PlayerPrefs.GetString("HasRated", "false"));
        }

        set {
            PlayerPrefs.SetString("HasRated", value.ToString());
        }
    }

    /// <summary>
    /// Fail counts are keyed by position in Levels, not by levelID, unlike Score, so reordering
    /// Levels attaches counts to other levels.
    /// </summary>
    public static int LevelFails() {
        return PlayerPrefs.GetInt(SelectedLevel.ToString() + " Fails", 0);
    }

    public static void SetLevelFails() {
        // Reads and then writes for the selected level: a level with no failures yet goes from 0
        // to 1.
        int levelFails = LevelFails() + 1;
        PlayerPrefs.SetInt(SelectedLevel.ToString() + " Fails", levelFails);
    }

    public static int LevelFails(int level) {
        return PlayerPrefs.GetInt(level.ToString() + " Fails", 0);
    }

    public static void SetLevelFails(int level, int val) {
        PlayerPrefs.SetInt(level.ToString() + " Fails", val);
    }

    /// <summary>
    /// Keyed by character index with a Deaths suffix, and with a Wins suffix in CharacterWins
    /// below; the index is used as given, without a range check.
    /// </summary>
    public static int CharacterDeaths(int characterIndex) {
        return PlayerPrefs.GetInt(characterIndex.ToString() + " Deaths", 0);
    }

    public static void SetCharacterDeaths(int characterIndex, int val) {
        PlayerPrefs.SetInt(characterIndex.ToString() + " Deaths", val);
    }

    public static int CharacterWins(int characterIndex) {
        return PlayerPrefs.GetInt(characterIndex.ToString() + " Wins", 0);
    }

    public static void SetCharacterWins(int characterIndex, int val) {
        PlayerPrefs.SetInt(characterIndex.ToString() + " Wins", val);
    }

    public static int Score(int level) {
        // Turns the position into a levelID for the key, so a score stays with its level when
        // Levels is reordered; level must be a valid index.
        return PlayerPrefs.GetInt("Level-" + Levels[level].levelID + "-Score", 0);
    }

    public static void SetScore(int level, int score) {
        PlayerPrefs.SetInt("Level-" + Levels[level].levelID + "-Score", score);
    }

    public bool HasSeenFirstRewardVideoPopup {
        get {
            // Instance properties, unlike the static ones above, though they use PlayerPrefs the
            // same way; this one reads the HasWatchedFirstRewardVideo key.
            return bool.Parse(PlayerPrefs.GetString("HasWatchedFirstRewardVideo", "false"));
        }

        set {
            PlayerPrefs.SetString("HasWatchedFirstRewardVideo", value.ToString());
        }
    }

    public bool HasSeenAfterPurchaseVideoExplanation {
        get {
            return bool.Parse(PlayerPrefs.GetString("HasSeenAfterPurchaseVideoExplanation", "false"));
        }

        set {
            PlayerPrefs.SetString("HasSeenAfterPurchaseVideoExplanation", value.ToString());
        }
    }

    public bool CanShowVideoAd {
        get {
            // Defaults to true, so video ads are allowed until something stores false.
            return bool.Parse(PlayerPrefs.GetString("CanShowVideoAd", "true"));
        }

        set {
            PlayerPrefs.SetString("CanShowVideoAd", value.ToString());
        }
    }

    private string LastTweetDate {
        get {
            // Read and written under the Last Brag Now Date key, with null as the default string.
            return PlayerPrefs.GetString("Last Brag Now Date", "null");
        }

        set {
            PlayerPrefs.SetString("Last Brag Now Date", value);
        }
    }
    #endregion

    /**
     *  USER INTERACTION
     **/

    #region
    public void OpenTheFuckingBragWindow() {
        // After activating the window, alpha is reset to 0 and tweened to 1 over half a second, so
        // every opening fades in. The OK button is rewired on each open to send the BragNow
        // message to this GameObject with no argument.
        theFuckingBragWindow_Label.text = "BRAG To Your Friends!\nTweet daily to earn coins daily!\n ";
        theFuckingBragWindow.gameObject.SetActive(true);
        theFuckingBragWindow.alpha = 0f;
        bragWindowOK_Button.target = this.gameObject;
        bragWindowOK_Button.functionName = "BragNow";
        bragWindowOK_Button.argumentToSend = UIButtonMessage.ArgumentType.None;
        TweenAlpha.Begin(theFuckingBragWindow.gameObject, 0.5f, 1f);
    }

    public void CloseTheFuckingBragWindow() {
        theFuckingBragWindow.gameObject.SetActive(false);
    }

    public void BragNow() {
        // Receives the message from the OK button wired in OpenTheFuckingBragWindow and only logs.
        Debug.Log("THIS IS NOT BEING USED???");
    }

    /// <summary>
    /// Show the dialog to connect with Facebook
    /// </summary>
    public void OpenFBDialog() {
        // Only activates the dialog object; DoFacebookLoginSuccessful closes it through
        // CloseFBDialog.
        FBDIALOG.SetActive(true);
    }

    /// <summary>
    /// Closes the Facebook dialog, then waits until the current scene name no longer contains
    /// Splash, plus half a second, before it announces the login.
    /// </summary>
    IEnumerator DoFacebookLoginSuccessful(string userName) {
        CloseFBDialog();

        while (SceneController.CurrentSceneName.Contains("Splash")) {
            yield return new WaitForEndOfFrame();
        }

        yield return new WaitForSeconds(0.5f);

        string text = "You are now connected with Facebook, " + userName + "! You can see your friends on the leaderboard and see their recent plays!";

        // The reward goes only to the first login, while the stored count is still 0. Adding
        // through the Coins setter clamps the total, plays the coin sound and updates the coin
        // labels.
        if (FacebookLoginCount == 0) {
            text = "You just earned 10 Coins for connecting with Facebook, " + userName + "! You can see your friends on the leaderboard and see their recent plays!";
            Game.Coins += FACEBOOK_LOGIN_REWARD;
        }

        // Incremented on every successful login, so the reward branch above runs once; the setter
        // caps the count at 9999999.
        FacebookLoginCount++;

        // The dialog's button sends CloseConfirmationDialog to this GameObject.
        ShowConfirmationDialog(text, "CloseConfirmationDialog", gameObject, null, UIButtonMessage.ArgumentType.None, false);

    }

    public void FacebookLoginSuccessful(string userName) {
        // Runs as a coroutine so the splash wait doesn't block. Unity stops it if this GameObject
        // is destroyed or deactivated.
        StartCoroutine(DoFacebookLoginSuccessful(userName));
    }

    /// <summary>
    /// Same splash wait as the Facebook flow, but with no half-second delay, no coins and no
    /// counter; the daily coins named in the text are not granted here.
    /// </summary>
    IEnumerator DoTwitterLoginSuccessful(string userName) {
        while (SceneController.CurrentSceneName.Contains("Splash")) {
            yield return new WaitForEndOfFrame();
        }

        string text = "You are now connected with Twitter, " + userName + "! Earn 2 coins daily when you Tweet.";

        ShowConfirmationDialog(text, "CloseConfirmationDialog", gameObject, null, UIButtonMessage.ArgumentType.None, false);

    }

    public void TwitterLoginSuccessful(string userName) {
        StartCoroutine(DoTwitterLoginSuccessful(userName));
    }

    /// <summary>
    /// Called when the user returns here after connecting to facebook
    /// </summary>
    /// <param name="userName">User name</param>
    /// <param name="coins">Amount of coins awarded</param>
    public void FacebookLoginSuccessfulForCoins(string userName, int coins) {
        // Hands userName and coins unchanged to the DoFacebookLoginSuccessfulForCoins coroutine,
        // which runs on this MonoBehaviour.
        StartCoroutine(DoFacebookLoginSuccessfulForCoins(userName, coins));

    }

    #endregion

}
