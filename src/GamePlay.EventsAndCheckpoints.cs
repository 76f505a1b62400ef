/*
 * Builds pools of reusable effect objects, releases song and action events as the music plays, and
 * records checkpoints, drops coins, updates the HUD and decides whether to show ads. The three
 * Populate/Build methods create inactive children of eventPoolParent; the effect methods then
 * borrow pool entries in round-robin order and let a coroutine switch each one off after its
 * particle lifetime. StartDroppingSongEvents resets currentSongEventIndex and currentActionEvent.
 * After that, TryDropSongEvent and TryRunActionEvent compare those indexes against
 * MusicPlayer.time and each advances at most one event per call. Checkpoint state (checkpointList,
 * checkPoints, ownCheckPoints, checkPointsUsed, currentCheckpointIndex) is shared by
 * ExecuteActionEvent, the marker methods and ReturnToMenu, which clears all of it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Prime31;
using System;
using System.Linq;
using ChartboostSDK;
using DG.Tweening;

public partial class GamePlay : MonoBehaviour
{

    /// <summary>
    /// Creates ten inactive lyric event objects. It returns early when the pool already holds
    /// entries, so calling it again neither duplicates objects nor resets currentEventIndex.
    /// </summary>
    private void PopulateEventPools()
    {
        if (eventPool != null && eventPool.Length > 0)
        {
            return;
        }

        List<SongEventController> ecList = new List<SongEventController>();
        for (int i = 0; i < 10; i++)
        {
            GameObject currentEvent = Instantiate(eventPrefab, eventPoolParent.position, Quaternion.identity) as GameObject;
            currentEvent.name = i.ToString() + ". Lyric Event";
            currentEvent.transform.parent = eventPoolParent;
            currentEvent.transform.localScale = Vector3.one;

            // Instantiating at the parent's world position and then parenting keeps that world
            // position, so the local position is zeroed to pin each object exactly at the pool
            // origin.
            currentEvent.transform.localPosition = Vector3.zero;
            ecList.Add(currentEvent.GetComponent<SongEventController>());

            currentEvent.SetActive(false);
        }

        eventPool = ecList.ToArray();
        currentEventIndex = 0;
    }

    /// <summary>
    /// Creates five hit-floor particle systems. There is no early return here, so each call
    /// instantiates five more systems and replaces hitFloorPool with the new array.
    /// </summary>
    private void PopulateHitFloorPool()
    {
        List<ParticleSystem> ecList = new List<ParticleSystem>();
        for (int i = 0; i < 5; i++)
        {
            GameObject currentEvent = Instantiate(HitFloorEventPrefab, Vector3.zero, Quaternion.Euler(-90, 0, 0)) as GameObject;
            currentEvent.transform.parent = eventPoolParent;
            currentEvent.transform.localScale = Vector3.one;

            ParticleSystem currentHitFloorEffect = currentEvent.GetComponent<ParticleSystem>();
            // Emission stays off until DoStartHitFloorEffect turns it on and calls Emit, so a
            // pooled system shows nothing while parked.
            currentHitFloorEffect.enableEmission = false;
            ecList.Add(currentHitFloorEffect);
            currentEvent.SetActive(false);
        }
        hitFloorPool = ecList.ToArray();
    }

    /// <summary>
    /// Appends 25 inactive collect effects to collectEventEffectPool. The list must already exist,
    /// and a second call makes the pool 50 entries long.
    /// </summary>
    private void BuildCollectEventEffectPool()
    {
        for (int i = 0; i < 25; i++)
        {
            GameObject currentEvent = Instantiate(CollectEventPrefab, Vector3.zero, Quaternion.Euler(-90, 0, 0)) as GameObject;
            currentEvent.transform.parent = eventPoolParent;
            currentEvent.transform.localScale = Vector3.one;

            currentEvent.SetActive(false);

            collectEventEffectPool.Add(currentEvent);
        }
    }

    void StartHitFloorEffect(Vector3 position)
    {
        StartCoroutine(DoStartHitFloorEffect(position));
    }


    /// <summary>
    /// Takes the next pool entry and advances hitfloorPoolIndex, wrapping to 0 after the last
    /// entry. With five entries, the sixth call reuses entry 0; if that entry is still playing it
    /// is moved, and the earlier coroutine still switches it off on its own timer.
    /// </summary>
    IEnumerator DoStartHitFloorEffect(Vector3 position)
    {
        ParticleSystem thisSystem = hitFloorPool[hitfloorPoolIndex];
        hitfloorPoolIndex++;
        if (hitfloorPoolIndex > (hitFloorPool.Length - 1))
        {
            hitfloorPoolIndex = 0;
        }

        thisSystem.gameObject.SetActive(true);
        thisSystem.gameObject.transform.position = position;
        thisSystem.enableEmission = true;
        thisSystem.Emit(20);
        // startLifetime is the lifetime given to new particles, so after this wait the burst of 20
        // has died out and the object can be hidden.
        yield return new WaitForSeconds(thisSystem.startLifetime);
        thisSystem.enableEmission = false;
        thisSystem.gameObject.SetActive(false);
    }

    void CollectEventEffect(Vector3 position)
    {
        StartCoroutine(DoCollectEventEffect(position));
    }

    /// <summary>
    /// Works like DoStartHitFloorEffect over the 25-entry list, with a &gt;= Count wrap and a
    /// 60-particle burst. It never touches the emission flag, so only Emit produces particles.
    /// </summary>
    IEnumerator DoCollectEventEffect(Vector3 position)
    {
        GameObject collectObj = collectEventEffectPool[collectEffectIndex];
        collectEffectIndex++;
        if (collectEffectIndex >= (collectEventEffectPool.Count))
        {
            collectEffectIndex = 0;
        }
        collectObj.transform.position = position;
        collectObj.SetActive(true);
        ParticleSystem collectEffect = collectObj.GetComponent<ParticleSystem>();
        collectEffect.Emit(60);
        yield return new WaitForSeconds(collectEffect.startLifetime);
        collectObj.SetActive(false);
    }

    /// <summary>
    /// Kills DOTween tweens first, because a running move tween would otherwise keep repositioning
    /// the object after it is reset to the pool origin. EnemyController then does the same for its
    /// own events. eventPool must already be built, since foreach over a null array throws.
    /// </summary>
    private void ReturnAllEventsToPools()
    {
        foreach (SongEventController ec in eventPool)
        {
            ec.transform.DOKill();
            ec.gameObject.SetActive(false);
            ec.transform.localPosition = Vector3.zero;
        }
        EnemyController.Instance.ReturnAllEventsToPools();
    }

    /// <summary>
    /// Computes the starting index as the number of events whose syncTime is at or before
    /// firstEventTime; this is correct only when SongEventList is sorted by time. For example,
    /// syncTimes 1, 2, 5, 8 with firstEventTime 2 give index 2, so the event at 5 is the first one
    /// dropped.
    /// </summary>
    private void StartDroppingSongEvents()
    {
        canDropEvents = false;
        //go through events that have already passed and skip them
        int index = 0;


        foreach (SongEvent se in SongEventList)
        {
            
            if (firstEventTime >= se.syncTime)
            {
                index++;
            }
        }

        currentSongEventIndex = index;
        // Action events are rescanned from the start; TryRunActionEvent then skips the ones that
        // are stale.
        currentActionEvent = 0;
        canDropEvents = true;


        //count until 15 seconds
        StopCoroutine(TryGiveUR());
        // tryRunning ensures only one reward counter runs at a time. The coroutine clears the flag
        // whenever it exits.
        if (!tryRunning)
        {
            tryRunning = true;
            StartCoroutine("TryGiveUR");
        }

    }

    /// <summary>
    /// Loops forever, counting urTime up by one for each second that drops are active, the game is
    /// unpaused and no reward is pending. After 15 counted seconds it either stops or draws an
    /// unexpected reward and shows or hides the reward button, then starts counting again.
    /// </summary>
    private IEnumerator TryGiveUR()
    {

        while (true)
        {
            urTime = 0;
            Debug.Log("TryGiveUR");
            while (urTime < 15)
            {
                if (canDropEvents == true && !Game.Paused && selectedReward == UnexpectedReward.None)
                {

                    // counter holds the Time.time at which the next second may be counted, so
                    // while the conditions are false no seconds accumulate. For example, four
                    // paused seconds add nothing to urTime.
                    if (Time.time > counter)
                    {
                        urTime++;
                        counter = Time.time + 1;

                    }
                }
                else if (GameInProgress == false)
                {
                    // Leaving the game restarts the count, so a reward needs 15 counted seconds
                    // within a single play.
                    urTime = 0;
                }

                // Yields once per frame, so urTime advances at most once per frame and at most
                // once per second.
                yield return new WaitForEndOfFrame();
            }

            urTime = 0;

            // Stopping or pausing during the final second ends the counter.
            // StartDroppingSongEvents is what starts a new one.
            if (canDropEvents == false || Game.Paused)
            {
                Debug.Log("Stopped UR counter");
                tryRunning = false;

                break;
            }

            if (!rewardButton.activeInHierarchy && !Game.Paused && GameInProgress && canDropEvents && selectedReward == UnexpectedReward.None)
            {

                // For example, with endSeconds 180 and endTimeTreshold 20, no reward is drawn once
                // currentTime passes 160.
                if (currentTime > endSeconds - endTimeTreshold)
                {
                    Debug.Log("Game is about to end dont try to give more UR currentTime: " + currentTime + " / endSeconds: " + endSeconds);
                    this.StopCoroutine(TryGiveUR());
                    break;
                }
                else
                {
                    Debug.Log("15 secs passed lets try to give an UR");
                    UnexpectedRewardDraw();

                    // A reward is picked only when the draw leaves UR at 1. HyperBlast also
                    // refills hyperBlasts to its full count.
                    if (UR == 1)
                    {
                        SetUnexpectedReward();
                        if(selectedReward == UnexpectedReward.HyperBlast)
                            hyperBlasts = HYPER_BLASTS;
                    }

                    // While a reward is selected, the inner loop counts no seconds, so the next
                    // 15-second window starts only after selectedReward returns to None.
                    if (selectedReward != UnexpectedReward.None)
                    {
                        SetupRewardButton();
                    }
                    else
                    {
                        rewardButton.SetActive(false);
                    }
                }
            }
            else
            {
                break;
            }

        }

        // Every break above ends this counter, so the next StartDroppingSongEvents call can start a
        // fresh one.
        tryRunning = false;
    }


    /// <summary>
    /// Handles at most one song event per call, in this order: end the game if the character is
    /// dead, finish when the list is exhausted or play has stopped, skip events that should not
    /// drop, wait if the next event is still too far ahead, and otherwise spawn it.
    /// </summary>
    private void TryDropSongEvent()
    {
        if (canDropEvents && SongEventList != null && SongEventList.Count > 0)
        {
            if (characterObject && characterAnim.dead && GameInProgress)
            {
                Debug.Log("Character is dead.. ending game.");
                canDropEvents = false;
                GameplayFinished(false);
                return;
            }


            // Running past the last event counts as a win (true); a game that stops before that
            // counts as a loss (false).
            if (currentSongEventIndex >= SongEventList.Count || !GameInProgress)
            {
                canDropEvents = false;
                if (currentSongEventIndex >= SongEventList.Count)
                {
                    GameplayFinished(true);
                }
                else
                {
                    GameplayFinished(false);
                }
                return;
            }

            SongEvent se = SongEventList[currentSongEventIndex];

            if (firstEventTime >= se.syncTime)
            {
                currentSongEventIndex++;
                return;
            }

            // An event earlier than the level's drop time cannot fall the full distance after the
            // song starts. For example, with a drop time of 2, an event at 1.5 is skipped.
            if (se.syncTime < Game.Levels[Game.SelectedLevel].eventVerticalDropTime)
            {
                currentSongEventIndex++;
                return;
            }

            // An event is released exactly one drop time ahead of its sync time. For example, with
            // drop time 2 and music at 10, an event at 12 drops now and one at 12.5 waits for a
            // later call.
            if (se.syncTime > (MusicPlayer.time + Game.Levels[Game.SelectedLevel].eventVerticalDropTime))
            {
                return;
            }
            
            // For levels whose drop type is "PONG" (case-insensitive), the column is used as
            // given; otherwise it is clamped to -1..4, so a column of 7 becomes 4.
            int dropColumn=Game.Levels[Game.SelectedLevel].DropTypeFilename.ToUpper()=="PONG"?se.column:Mathf.Clamp(se.column,-1,4);
            // Columns below 1 (0 or -1) let ChoosePath pick a path; columns 1 and up request that
            // specific path.
            Vector3[] path = dropColumn < 1 ? ChoosePath() : GetSpecificPath(dropColumn);
            StartEventPoolObject(se.type, se.value, se.syncTime, path, se.color, se.iconPop, se.iconPopTime,
                se.shimmer, se.rotateDegrees, se.rotateSpeedMultiplier, se.pulse, se.oversize, se.tilt,
                se.flickerOn, se.flickerOff);
            currentSongEventIndex++;
        }
    }





    /// <summary>
    /// Handles at most one action event per call, and the order of the checks matters. A passed
    /// checkpoint still runs late, a passed SetTime is never dropped as stale, and any other event
    /// more than two frames late is discarded rather than run.
    /// </summary>
    private void TryRunActionEvent()
    {
        if (canDropEvents && ActionEventList != null && ActionEventList.Count > 0)
        {
            if (currentActionEvent >= ActionEventList.Count)
            {
                return;
            }

            ActionEvent ae = ActionEventList[currentActionEvent];

            //Setting the Checkpoint Event is a bit tricky, as it might be necessary to run the Checkpoint when player restarts the game
            //from a Checkpoint, in this case this event will be ignored as the Checkpoint happened in the past, but because of the restart
            //it needs to be executed... We can handle this by keeping a list of the Checkpoint events that have passed and executing them 
            //when necessary...
            if (MusicPlayer.time >= ae.syncTime && ae.type == ActionEvent.EventType.SetCheckpoint)
            {
                ExecuteActionEvent(ae.value, ae.type, ae.syncTime);
                currentActionEvent++;
                return;
            }

            //if player is in the middle of the game when a SetTime event is called then it 
            //should be ignored, so we check if the syncTime value is bigger then the time difference between the last and current frame of
            //the song and if the event is not a SetTime event
            if (MusicPlayer.time - ae.syncTime > Time.deltaTime * 2 && ae.type != ActionEvent.EventType.SetTime)
            {
                // For example, with deltaTime 0.016 an event at 10.0 seen at music time 10.05 is
                // 0.05 late, which is more than 0.032, so it is skipped.
                currentActionEvent++;
                return;
            }

            //if player started at a checkpoint... we ignore the SetTime event...
            if (startAtCheckpoint > -1 && ae.type == ActionEvent.EventType.SetTime)
            {
                currentActionEvent++;
                return;
            }

            // its not time yet...
            if (ae.syncTime > MusicPlayer.time)
            {
                return;
            }

            // Reached only for an event whose time has come within the last two frames.
            ExecuteActionEvent(ae.value, ae.type, ae.syncTime);
            currentActionEvent++;
        }
    }

    /// <summary>
    /// ETS-200: Added syncTime parameter to support drop coin events to break up into smaller bits. We are limiting the drop frequency here
    /// so that we can make sure we don't drop the same event multiple times in situations when player restarts the game from a checkpoint.
    /// See DropCoin method for details.
    /// </summary>
    private void ExecuteActionEvent(string val, ActionEvent.EventType type, float syncTime)
    {
        Debug.Log("<color=#aaaaFF>Executing Action Event: " + type.ToString() + " - " + val + " - " + syncTime + " checkPoint " + currentCheckpoint + "/" + currentCheckpointIndex + "</color>");

        // Selects the handler by event type and parses val with Convert, which throws on malformed
        // text. A type not listed here is ignored.
        if (type == ActionEvent.EventType.ChangeDifficulty)
        {
            ChangeDifficulty(Convert.ToInt32(val));
        }
        else if (type == ActionEvent.EventType.SetTime)
        {
            StartCoroutine(SetTime(Convert.ToSingle(val)));
        }
        else if (type == ActionEvent.EventType.EndTime)
        {
            StartCoroutine(WaitForEndTime(Convert.ToSingle(val)));
        }
        else if (type == ActionEvent.EventType.SetCheckpoint)
        {

            //changing current checkPointIndex with song, we are setting the closest checkpoint.
            for (int j = 0; j < SongEventList.Count; j++)
            {
                // A checkpoint is recorded only if some song event falls at or after its time.
                // Among checkpoints, the first one whose syncTime is at or after val becomes
                // current, so checkpointList must be in time order.
                if (SongEventList[j].syncTime >= Convert.ToSingle(val))
                {
                    for (int i = 0; i < checkpointList.Count; i++)
                    {
                        if (checkpointList[i].syncTime >= Convert.ToSingle(val))
                        {
                            currentCheckpointIndex = i;

                            if (!ownCheckPoints.Contains(currentCheckpointIndex))
                            {
                                ownCheckPoints.Add(currentCheckpointIndex);
                            }
                            // checkPointsUsed is indexed directly, so it must be allocated with
                            // room for every checkpoint; ReturnToMenu sets it to null.
                            checkPointsUsed[currentCheckpointIndex] = 1;
                            break;
                        }
                    }

                    if (currentCheckpointIndex > highestCheckpointReached)
                    {
                        highestCheckpointReached = currentCheckpointIndex;
                    }

                    CheckPoint cp = null;
                    // A snapshot of lives, score, shield and bullets is taken only on the first
                    // arrival at a checkpoint. Later passes, such as after a restart, keep that
                    // first snapshot.
                    if (checkPoints.ContainsKey(currentCheckpointIndex.ToString()))
                    {//load from dictionary
                        cp = checkPoints[currentCheckpointIndex.ToString()];
                    }
                    else
                    {//create a new one
                        cp = new CheckPoint();
                        checkPoints.Add(currentCheckpointIndex.ToString(), cp);
                        cp.index = currentCheckpointIndex;
                        cp.lives = lives;
                        cp.score = CurrentScore;
                        cp.shield = shieldTime;
                        cp.bullets = BulletCount;
                    }

                    //changing timeline markers
                    UpdateCheckpointMarkers();
                    // Leaves the song-event scan after the first match, so the checkpoint is
                    // processed only once.
                    break;
                }
            }
        }
        else if (type == ActionEvent.EventType.DropCoin)
        {
            //ETS-200: dropping coins in small bits... Lets check if this event is dropped already.
            if (!dropCoinsUsed.Contains(syncTime))
            {
                dropCoinsUsed.Add(syncTime);
                // val is parsed as a 16-bit value, so text outside the Int16 range throws.
                DropCoin(Convert.ToInt16(val));
            }

        }
        else if (type == ActionEvent.EventType.BackgroundAnimation)
        {
            ToggleBackgroundAnimation(val);
        }
        else if (type == ActionEvent.EventType.FloorAnimation)
        {
            ToggleFloorAnimation(val);
        }
    }

    /// <summary>
    /// bool.Parse accepts "true" or "false" in any letter case and throws on anything else. Only a
    /// child named "Winner Effect" of the current background is affected.
    /// </summary>
    private void ToggleBackgroundAnimation(string val)
    {
        bool effectOn = bool.Parse(val);
        if (currentBackground != null)
        {
            Transform winnerEffect = currentBackground.transform.FindChild("Winner Effect");
            if (winnerEffect != null)
            {
                if (effectOn && !winnerEffect.gameObject.activeInHierarchy)
                {
                    winnerEffect.gameObject.SetActive(true);
                    TweenAlpha ta = TweenAlpha.Begin(winnerEffect.gameObject, 0.5f, 1);
                    // Clearing callbacks on the reused tween stops a deactivate callback left by
                    // an earlier fade-out from hiding the effect when this fade-in ends.
                    ta.onFinished.Clear();
                    ta.from = 0;
                }

                if (!effectOn && winnerEffect.gameObject.activeInHierarchy)
                {
                    // Fades out over half a second and only then deactivates, so the effect does
                    // not vanish abruptly.
                    TweenAlpha.Begin(winnerEffect.gameObject, 0.5f, 0).AddOnFinished(() => winnerEffect.gameObject.SetActive(false));
                }
            }

        }
    }

    /// <summary>
    /// Turning on fades the "Anim" child in from transparent, while turning off hides it at once
    /// with no fade.
    /// </summary>
    private void ToggleFloorAnimation(string val)
    {
        bool effectOn = bool.Parse(val);

        if (currentFloor != null)
        {
            Transform floorAnim = currentFloor.transform.FindChild("Anim");
            if (floorAnim != null)
            {
                if (effectOn)
                {
                    TweenAlpha.Begin(floorAnim.gameObject, 0.5f, 1).from = 0;
                }
                floorAnim.gameObject.SetActive(effectOn);
            }

        }
    }


    /// <summary>
    /// Waits until a clip is assigned and playing, and gives up if the game ends first. Playback is
    /// moved only when time matches the value of the first SetTime event, so a later SetTime with a
    /// different value does nothing. If the list has no SetTime event at all, playback restarts
    /// from 0 at full volume.
    /// </summary>
    private IEnumerator SetTime(float time)
    {
        while ((MusicPlayer.clip == null || !MusicPlayer.isPlaying) && GameInProgress)
        {
            yield return null;
        }
        if (!GameInProgress)
            yield break;
        ActionEvent firstSetTime = ActionEventList.FirstOrDefault((s) => { return s.type == ActionEvent.EventType.SetTime; });
        if (firstSetTime != null)
        {
            if (time == Convert.ToSingle(firstSetTime.value))
            {
                if (time > MusicPlayer.time)
                {
                    MusicPlayer.volume = 0;
                }
                MusicPlayer.time = time;
                // Kills any running volume fade before restarting from silence, so the music fades
                // back in over five seconds from the new position.
                MusicPlayer.DOKill();
                MusicPlayer.volume = 0;
                MusicPlayer.DOFade(1, 5);
            }
        }
        else
        {
            MusicPlayer.time = 0f;
            MusicPlayer.volume = 1;
        }
    }

    /// <summary>
    /// The integer overload of Random.Range excludes its maximum, so the result is 0 or 1. Coins
    /// therefore start at the top edge of the view, 5% in from either the left or the right.
    /// </summary>
    private Vector3 GetCoinDropPosition()
    {
        Vector2[] coinDropRatios = new Vector2[3];

        coinDropRatios[0] = new Vector2(0.05f, 1f);
        coinDropRatios[1] = new Vector2(0.95f, 1f);
        return Camera.main.ViewportToWorldPoint(coinDropRatios[UnityEngine.Random.Range(0, 2)]);
    }

    /// <summary>
    /// Colors the first newValue boxes green and the rest white. Clamping to Count-1 keeps at least
    /// one box white. For example, with five boxes and 7 ticks, boxes 0 through 3 are green;
    /// negative ticks leave every box white.
    /// </summary>
    public void ChangeDifficulty(int activeTicks)
    {

        if (difficultyBoxList != null && difficultyBoxList.Count > 0)
        {
            int newValue = Mathf.Clamp(activeTicks, 0, difficultyBoxList.Count - 1);

            for (int i = 0; i < difficultyBoxList.Count; i++)
            {
                if (i < newValue)
                {
                    difficultyBoxList[i].color = Color.green;
                }
                else
                {
                    difficultyBoxList[i].color = Color.white;
                }
            }
        }
    }

    public void DropCoin(int coinValue)
    {
        
        bool coinTower = false;
        Debug.Log ("Game.DroppedCoins " + Game.DroppedCoins);
        // After six or more ordinary coins, each drop rolls 0..99 and becomes a coin tower when
        // the roll is below CoinTowerProbability. For example, a probability of 20 succeeds on
        // 0..19. A tower resets the count.
        if (Game.DroppedCoins >= 6)
        {
            CR = UnityEngine.Random.Range(0, 100);
            if (CR < CoinTowerProbability)
            {
                coinTower = true;
                Game.DroppedCoins = 0;
            }

            Debug.Log("coinTower " + coinTower + " / CR " + CR + " / CoinTowerProbability " + CoinTowerProbability);
        } 

        if (coinTower)
        {
            ActivateTowerCoins();
        }
        else
        {
            if (droppableCoinPrefab != null)
            {
                

                // Each ordinary coin is a fresh instance rather than a pooled one, and it learns
                // its value through the "Falling" message.
                GameObject currentEvent = Instantiate(droppableCoinPrefab, GetCoinDropPosition(), Quaternion.identity) as GameObject;
                currentEvent.transform.parent = eventPoolParent;
                currentEvent.transform.localScale = Vector3.one;
                currentEvent.SendMessage("Falling", coinValue, SendMessageOptions.DontRequireReceiver);
            }
            else
            {
                Debug.LogError("Droppable Coin Prefab was not assigned in the inspector.", gameObject);
            }
            // The count rises even when the prefab is missing, so tower rolls can still start.
            Game.DroppedCoins++;

        }


    }

    public void ConfirmRestartFromCheckpoint(int currentCheckpointIndexForRestart)
    {
        // A restart is allowed with at least 5 coins, or when the game already started at a
        // checkpoint. The 5 coins are deducted in both cases, after the restart has begun.
        if (Game.Coins >= 5 || startAtCheckpoint > -1)
        {
            if (!ownCheckPoints.Contains(currentCheckpointIndexForRestart))
            {
                ownCheckPoints.Add(currentCheckpointIndexForRestart);
            }
            checkPointsUsed[currentCheckpointIndexForRestart] = 1;
            DoRestartFromCheckpoint(currentCheckpointIndexForRestart);
            Game.Coins -= 5;

            //ETS-128: Added a Flurry Event to measure reasons of song/checkpoint attempt failures.
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            string levelAbbr = "L?";
            // Labels the level by its offset from CorrectLevelIndex. For example, if that returns
            // 6 and SelectedLevel is 7, the label is "L2". Offsets other than 0, 1 or 2 keep "L?".
            if (Game.CorrectLevelIndex(Game.SelectedLevel) == Game.SelectedLevel)
            {
                levelAbbr = "L1";
            }
            else if (Game.CorrectLevelIndex(Game.SelectedLevel) + 1 == Game.SelectedLevel)
            {
                levelAbbr = "L2";
            }
            else if (Game.CorrectLevelIndex(Game.SelectedLevel) + 2 == Game.SelectedLevel)
            {
                levelAbbr = "L3";
            }

            // Produces text such as "<song name> - R3 L2", where the R number is groupID plus one.
            parameters.Add("Song Details", string.Format("{0} - {1} {2}", SongLibrary.Instance.GetSongName(Game.Levels[Game.SelectedLevel].SongID), "R" + (Game.Levels[Game.SelectedLevel].groupID + 1).ToString(), levelAbbr));
            FlurryAnalytics.logEvent("Used a Checkpoint", parameters, false);

        }
        else
        {
            Game.Instance.ShowConfirmationDialog("You don't have enough coins.\nWin any batttle to earn coins.", "CloseConfirmationDialog", gameObject, null, UIButtonMessage.ArgumentType.None, false);
        }
    }

    /// <summary>
    /// Hides the end panel before switching to the Store scene, then closes the dialog that offered
    /// the trip.
    /// </summary>
    void ToStoreWithCoins() {
		HideLevelEndPanel ();
		SceneController.Instance.ChangeSceneByName("Store");
		Game.Instance.CloseConfirmationDialog ();
	}

    /// <summary>
    /// Clears reward, checkpoint and event-index state so the next level starts clean, returns
    /// pooled events, fades the end screen, and frees unused assets before loading Level Select. It
    /// then unpauses and disables this component.
    /// </summary>
    public void ReturnToMenu()
    {
        selectedReward = UnexpectedReward.None;

        showingEndScreen = false;

        ResetGameplayValues();

        startAtCheckpoint = -1;
        currentSongEventIndex = 0;
        currentActionEvent = 0;
        currentCheckpoint = -1;
        ownCheckPoints.Clear();
        currCheckpoint = null;
        checkpointList.Clear();
        checkPoints.Clear();
        checkPointsUsed = null;
        ReturnAllEventsToPools();
        Game.Instance.RefreshLevelDisplays(false);



        TweenAlpha.Begin(LevelEndPanel.gameObject, .2f, 0);
        TweenAlpha.Begin(LevelEndBackground.gameObject, .2f, 0);

        Resources.UnloadUnusedAssets();
        System.GC.Collect();

        SceneController.Instance.ChangeSceneByName("Level Select");
        Game.Paused = false;
        enabled = false;
        HidePauseMenu();

        Instance.Disable();
    }

    /// <summary>
    /// Rebuilds checkpointList from the SetCheckpoint events in list order and places one marker
    /// per checkpoint along the slider. The span runs from the first SetTime value to the first
    /// EndTime value, which defaults to the clip length. Checkpoints beyond the number of markers
    /// get no marker.
    /// </summary>
    private void SetCheckpointMarkerPositions()
    {
        foreach (GameObject go in checkpointMarkers)
        {
            go.SetActive(false);
        }

        checkpointList.Clear();

        for (int i = 0; i < ActionEventList.Count; i++)
        {
            if (ActionEventList[i].type == ActionEvent.EventType.SetCheckpoint)
            {
                checkpointList.Add(ActionEventList[i]);
            }
        }
        
        if (checkpointList.Count > 0)
        {
            Bounds bg = progressSlider.backgroundWidget.CalculateBounds(progressSlider.transform);

            float clipTime = MusicPlayer.clip != null ? MusicPlayer.clip.length : 0;

            float SetTimeTime = ActionEventList != null && ActionEventList.Count > 0 && ActionEventList.FirstOrDefault((ActionEvent a) => { return a.type == ActionEvent.EventType.SetTime; }) != null ? Convert.ToSingle(ActionEventList.FirstOrDefault((ActionEvent a) => { return a.type == ActionEvent.EventType.SetTime; }).value) : 0;
            float EndTimeTime = ActionEventList != null && ActionEventList.Count > 0 && ActionEventList.FirstOrDefault((ActionEvent a) => { return a.type == ActionEvent.EventType.EndTime; }) != null ? Convert.ToSingle(ActionEventList.FirstOrDefault((ActionEvent a) => { return a.type == ActionEvent.EventType.EndTime; }).value) : clipTime;


            for (int i = 0, j = checkpointList.Count; i < j; i++)
            {
                if (i >= checkpointMarkers.Length)
                {
                    break;
                }

                // For example, with SetTime 30, EndTime 150 and a checkpoint at 90, p = 60 / 120 =
                // 0.5, so the marker sits at the middle of the bar.
                float p = (checkpointList[i].syncTime - SetTimeTime) / (EndTimeTime - SetTimeTime);

                checkpointMarkers[i].transform.localPosition = new Vector3(Mathf.Lerp(bg.min.x, bg.max.x, p), 0, 0);
                checkpointMarkers[i].GetComponent<UISprite>().color = Color.black;
                // Markers up to the current checkpoint start white and later ones start black.
                if ( i <= currentCheckpointIndex)
                {
                    checkpointMarkers[i].GetComponent<UISprite>().color = Color.white;
                }
                checkpointMarkers[i].gameObject.SetActive(true);
            }
        }
        else
        {
            // Without checkpoints the index is -1, so UpdateCheckpointMarkers highlights nothing
            // unless the game started at a checkpoint.
            currentCheckpointIndex = -1;
        }

    }

    private void UpdateCheckpointMarkers()
    {
        for (int i = 0, j = checkpointMarkers.Length; i < j; i++)
        {
            // Highlights every marker up to the larger of the current checkpoint and the starting
            // checkpoint.
            if (i <= currentCheckpointIndex || (startAtCheckpoint != -1 && i <= startAtCheckpoint))
            {
                HighlightCheckpoint(i);
            }
            else
            {
                checkpointMarkers[i].GetComponent<UISprite>().color = Color.black;
            }
        }
    }

    public void HighlightCheckpoint(int index)
    {
        // Animates only markers that are not yet white, so already reached checkpoints do not
        // flash again on every update.
        if (checkpointMarkers[index].GetComponent<UISprite>().color != Color.white)
        {
            checkpointMarkers[index].GetComponent<UISprite>().color = Color.white;

            TweenScale.Begin(progressSlider.transform.FindChild("Highlight").gameObject, .5f, new Vector3(1.1f, 2.0f, 1f));

            TweenAlpha ta = TweenAlpha.Begin(progressSlider.transform.FindChild("Highlight").gameObject, .5f, 1);
            // Clearing callbacks on the reused tween stops return callbacks from piling up when
            // several checkpoints are highlighted in a row.
            ta.onFinished.Clear();
            ta.from = 0;
            // After the half-second pulse grows and fades in, this callback shrinks it and fades
            // it back out over another half second.
            ta.AddOnFinished(() =>
            {
                TweenAlpha.Begin(progressSlider.transform.FindChild("Highlight").gameObject, .5f, 0);
                TweenScale.Begin(progressSlider.transform.FindChild("Highlight").gameObject, .5f, Vector3.one);
            });

        }
    }

    public void HidePowerUpButton()
    {
        // Hiding the button moves straight on to the end message.
        gameOverPowerUpButton.gameObject.SetActive(false);
        ShowEndMessage();
    }

    private void UpdateLifeDisplay()
    {

        // Reactivates any hidden life sprite before setting its fill. Exactly three sprites are
        // filled, so lifeSprites needs at least three entries.
        HandleSelectedCharacterChanged(Game.SelectedCharacter);
        for (int i = 0, j = lifeSprites.Count; i < j; i++)
        {
            if (!lifeSprites[i].gameObject.activeInHierarchy)
            {
                lifeSprites[i].gameObject.SetActive(true);
            }
        }
        //ETS-418: Sprites are Filled type and updated accordingly.

        lifeSprites[0].type = UIBasicSprite.Type.Filled;
        lifeSprites[0].fillDirection = UIBasicSprite.FillDirection.Horizontal;
        lifeSprites[1].type = UIBasicSprite.Type.Filled;
        lifeSprites[1].fillDirection = UIBasicSprite.FillDirection.Horizontal;
        lifeSprites[2].type = UIBasicSprite.Type.Filled;
        lifeSprites[2].fillDirection = UIBasicSprite.FillDirection.Horizontal;


        // Each sprite stands for two lives, so lives map to halves. For example, 3 lives gives
        // fills of 1, 0.5 and 0. Six or more lives fill all three, and zero or fewer leave all
        // three empty.
        if (lives >= 6)
        {
            lifeSprites[0].fillAmount = 1;
            lifeSprites[1].fillAmount = 1;
            lifeSprites[2].fillAmount = 1;
        }
        else if (lives == 5)
        {
            lifeSprites[0].fillAmount = 1;
            lifeSprites[1].fillAmount = 1;
            lifeSprites[2].fillAmount = 0.5f;
        }
        else if (lives == 4)
        {
            lifeSprites[0].fillAmount = 1;
            lifeSprites[1].fillAmount = 1;
            lifeSprites[2].fillAmount = 0;
        }
        else if (lives == 3)
        {
            lifeSprites[0].fillAmount = 1;
            lifeSprites[1].fillAmount = 0.5f;
            lifeSprites[2].fillAmount = 0;
        }
        else if (lives == 2)
        {
            lifeSprites[0].fillAmount = 1;
            lifeSprites[1].fillAmount = 0;
            lifeSprites[2].fillAmount = 0;
        }
        else if (lives == 1)
        {
            lifeSprites[0].fillAmount = 0.5f;
            lifeSprites[1].fillAmount = 0;
            lifeSprites[2].fillAmount = 0;
        }
        else
        {
            lifeSprites[0].fillAmount = 0;
            lifeSprites[1].fillAmount = 0;
            lifeSprites[2].fillAmount = 0;
        }
    }

    private IEnumerator TryShowChartboostAd()
    {
        // Captured before waiting, so the decision uses the popup state at the end of the level.
        bool willShowNewLevelPopup = showUnlockedSongPopup;

        yield return new WaitForEndOfFrame();
        while (medalEarnedPanel.activeSelf)
        {
            yield return new WaitForEndOfFrame();
        }

        // The flag is stored as the text "true" or "false" and defaults to "false", so level index
        // 1 forces one video until it has been seen.
        bool seenLevel2ForcedVideo = bool.Parse(PlayerPrefs.GetString("Seen Level 2 Forced Video?", "false"));
        bool shouldForceShowAd = seenLevel2ForcedVideo == false && Game.SelectedLevel == 1;

        // A forced interstitial is considered after five consecutive plays with no new-song popup,
        // or once for level index 1. It also needs ads enabled and ecLastAd above 25 unless
        // forced. If it cannot show, it only caches an ad for the next time.
        if ((!willShowNewLevelPopup && ConsecutiveLevelPlayCount >= 5) || shouldForceShowAd)
        {
            if (!Game.FULLGAMEUNLOCKED && !Game.ADS_DISABLED)
            {
                if (ecLastAd > 25 || shouldForceShowAd)
                {
                    if (Game.SelectedLevel == 1)
                    {
                        PlayerPrefs.SetString("Seen Level 2 Forced Video?", "true");
                    }

                    Debug.LogError("<color=Red>SHOWING FORCED VIDEO AD RIGHT NOW</color>");
                    Chartboost.showInterstitial(CBLocation.locationFromName("ForcedAfter5Plays"));
                    ConsecutiveLevelPlayCount = 0;
                    ecLastAd = 0;
                }
                else if (!Chartboost.hasInterstitial(CBLocation.locationFromName("ForcedAfter5Plays")))
                {
                    Debug.Log("There was no video cached when we were going to try and show one, so lets cache it now.");
                    Chartboost.cacheInterstitial(CBLocation.locationFromName("ForcedAfter5Plays"));
                }
            }
        }
        else
        {
            // Otherwise a rewarded video is shown when ecLastAd is above 25 and a video is cached,
            // or always in the editor. If none is cached, one is requested for later.
            if (ecLastAd > 25)
            {
                if (Chartboost.hasRewardedVideo(CBLocation.locationFromName("After3Plays")) || Application.isEditor)
                {
                    Game.Instance.ShowChartboostVideoAd();
                    ecLastAd = 0;
                    yield return null;
                    yield break;
                }
            }
            if (!Chartboost.hasRewardedVideo(CBLocation.locationFromName("After3Plays")))
            {
                Debug.Log("There was no reward video cached when we were going to try and show one, so lets cache it now.");
                Chartboost.cacheRewardedVideo(CBLocation.locationFromName("After3Plays"));
            }
        }

        yield return null;
    }



    /// <summary>
    /// Fail counts are kept per level in PlayerPrefs under "&lt;levelID&gt; Fail Count" and default
    /// to 0.
    /// </summary>
    public int GetLevelFailCounter(int levelID)
    {
        return PlayerPrefs.GetInt(levelID.ToString() + " Fail Count", 0);

    }

    public void IncrementFailCounter(int levelID)
    {
        // Reads the current count and writes it back plus one.
        PlayerPrefs.SetInt(levelID.ToString() + " Fail Count", GetLevelFailCounter(levelID) + 1);

    }

    public void ResetFailCounter(int levelID)
    {
        PlayerPrefs.SetInt(levelID.ToString() + " Fail Count", 0);
    }

}
