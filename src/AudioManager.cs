/*
 * Plays the game's one-shot sounds, its music and its voice-over clips from one scene component.
 * PlaySound maps a Sounds value to a serialized clip and hands it to NGUITools. Music runs on the
 * single menuMusicPlayer source: its volume comes from the saved "MenuMusicVolume" preference, and
 * Update mutes it each frame while a reward video is active. Voice-overs are loaded on demand from
 * asset bundle files in a coroutine, played, and then the bundle is unloaded. The two medal voice
 * methods share a two-second throttle and use either a stock bundle clip or ShadyHypeController,
 * depending on Game.HasVoiceOver.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

using DG.Tweening;
using UnityEngine;


public class AudioManager : MonoBehaviour
{
    public enum Music
    {
        Intro,
        Menu
    }

    public enum Sounds
    {
        None,
        ButtonClick,
        Cheer,
        CheerRapGod,
        Aww,
        Cancel,
        Coin,
        CoinSpecial,
        Twitter,
        UnexpectedReward,
        Instagram,
        LaserEnding,
        RoboShoot
    }
    //Instance Setup
    private static AudioManager _instance;
    /// <summary>
    /// Finds the component in the scene on first use and caches it. It never creates one, so
    /// callers get null when the scene has no AudioManager.
    /// </summary>
    public static AudioManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType(typeof(AudioManager)) as AudioManager;
            }
            return _instance;
        }
    }

    /// <summary>
    /// Null or empty names are ignored. Every other name is saved to PlayerPrefs, but only names
    /// containing "MenuMusic" also change the live music volume. For example, (0.5,
    /// "MenuMusicVolume") sets the volume to 0.5 at once and is the value PlayMusic and UnMuteMusic
    /// restore later.
    /// </summary>
    public void VolumeChanged(float val, string volumeName)
    {
        if (string.IsNullOrEmpty(volumeName))
            return;

        if (volumeName.Contains("MenuMusic"))
            menuMusicPlayer.volume = val;

        PlayerPrefs.SetFloat(volumeName, val);
    }

    //Floats
    private float lastTimeMedalPlayed;


    //UI
    [SerializeField] UILabel buttonMusicLabel;

    //Sounds
    [SerializeField] AudioClip buttonClick;
    [SerializeField] AudioClip cheer;
    [SerializeField] AudioClip cheerRapGod;
    [SerializeField] AudioClip aww;
    [SerializeField] AudioClip cancel;
    [SerializeField] AudioClip coin;
    [SerializeField] AudioClip coinSpecial;
    [SerializeField] AudioClip twitter;
    [SerializeField] AudioClip unexpectedReward;
    [SerializeField] AudioClip instagram;
    [SerializeField] AudioClip laserEnd;
    [SerializeField] AudioClip roboShoot;


    //Music
    [SerializeField] private AudioClip intro;
    [SerializeField] private AudioClip menu;

    [SerializeField]
    AudioSource menuMusicPlayer;

    /// <summary>
    /// Sets the source's mute flag every frame but leaves its volume alone. Any mute set elsewhere
    /// is overwritten, while volume changes from MuteMusic or FadeOutMusic stay in place.
    /// </summary>
    void Update()
    {
        menuMusicPlayer.mute = Game.REWARD_VIDEO_ACTIVE;
    }

    /// <summary>
    /// PlayMusic runs here, so menuMusicPlayer must already be assigned in the inspector when the
    /// component wakes.
    /// </summary>
    void Awake()
    {
        powerUpVoiceCheck = new int[10];
        PlayMusic(Music.Intro);
    }

    void HandlevungleSDKwillShowAdEvent()
    {
        MuteMusic();
    }

    void HandlevungleSDKwillCloseAdEvent(Dictionary<string, object> obj)
    {
        UnMuteMusic();
    }

    #region PlaySounds
    /// <summary>
    /// Sounds.None, and any value without a case, leaves clip null, so nothing plays. All sounds
    /// play at volume 1; only RoboShoot varies its pitch, drawing from 0.8 to 1.2 so repeated shots
    /// differ.
    /// </summary>
    public void PlaySound(Sounds sound)
    {
        AudioClip clip = null;
        float pitch = 1;

        switch (sound)
        {
            case Sounds.ButtonClick:
                clip = buttonClick;
                break;
            case Sounds.Cheer:
                clip = cheer;
                break;
            case Sounds.CheerRapGod:
                clip = cheerRapGod;
                break;
            case Sounds.Aww:
                clip = aww;
                break;
            case Sounds.Cancel:
                clip = cancel;
                break;
            case Sounds.Coin:
                clip = coin;
                break;
            case Sounds.CoinSpecial:
                clip = coinSpecial;
                break;
            case Sounds.Twitter:
                clip = twitter;
                break;
            case Sounds.UnexpectedReward:
                clip = unexpectedReward;
                break;
            case Sounds.Instagram:
                clip = instagram;
                break;
            case Sounds.LaserEnding:
                clip = laserEnd;
                break;
            case Sounds.RoboShoot:
                clip = roboShoot;
                pitch = UnityEngine.Random.Range(0.8f, 1.2f);
                break;
        }


        if (clip != null)
        {
            NGUITools.PlaySound(clip, 1f, pitch);
        }
    }

    #endregion

    #region Music
    /// <summary>
    /// The volume is reset from the saved preference (default 1) on every call, which also undoes
    /// MuteMusic. The source restarts only when the requested clip differs from the current one, so
    /// asking for the music already playing keeps its position.
    /// </summary>
    public void PlayMusic(Music music)
    {
        AudioClip clip = null;

        switch (music)
        {
            case Music.Intro:
                clip = intro;
                break;
            case Music.Menu:
                clip = menu;
                break;
        }


        menuMusicPlayer.volume = PlayerPrefs.GetFloat("MenuMusicVolume", 1);


        if (clip != null && menuMusicPlayer.clip != clip)
        {
            menuMusicPlayer.clip = clip;
            menuMusicPlayer.Play();
        }
    }

    /// <summary>
    /// Zeroes the volume rather than setting mute, so Update's per-frame mute assignment doesn't
    /// cancel it. UnMuteMusic restores the saved preference, not the volume from before muting.
    /// </summary>
    public void MuteMusic()
    {
        menuMusicPlayer.volume = 0;
    }

    public void UnMuteMusic()
    {
        menuMusicPlayer.volume = PlayerPrefs.GetFloat("MenuMusicVolume", 1);
    }

    /// <summary>
    /// DOKill first stops any earlier tween on the source, so two fades never run at once. The clip
    /// keeps playing at volume 0 after the one-second OutExpo fade.
    /// </summary>
    public void FadeOutMusic()
    {
        menuMusicPlayer.DOKill();
        menuMusicPlayer.DOFade(0, 1).SetEase(Ease.OutExpo);
    }
    #endregion

    #region VoiceOver
    private void ResetVOFlag()
    {
        playingVoiceOver = false;
    }

    IEnumerator DelayedPlay(float delay, string clip, string bundle)
    {
        yield return new WaitForSeconds(delay);
        PlayVoiceOverFromBundle(bundle, clip);
    }


    /// <summary>
    /// Calls at or before lastTimeMedalPlayed are dropped, and each accepted call pushes it two
    /// seconds ahead for both medal methods. An accepted call at t=10 blocks both until after t=12.
    /// The stock clip name is one-based ("Medal_Complete_1" for group 0), while the SHTotalVictory
    /// name keeps the zero-based id.
    /// </summary>
    public void PlayMedalCompleteVoice(int groupId)
    {
        if (Time.time <= lastTimeMedalPlayed)
            return;

        lastTimeMedalPlayed = Time.time + 2;

        if (!Game.HasVoiceOver)
        {
            PlayVoiceOverFromBundle("VoiceOver_MedalsStock", string.Format("Medal_Complete_{0}", groupId + 1), true);
        }
        else
        {
            ShadyHypeController.Instance.PlaySound(string.Format("SHTotalVictory{0}", groupId));
        }
    }

    public void PlayMedalVoice()
    {
        if (Time.time <= lastTimeMedalPlayed)
            return;

        lastTimeMedalPlayed = Time.time + 2;

        if (!Game.HasVoiceOver)
        {
            PlayVoiceOverFromBundle("VoiceOver_MedalsStock", Game.Levels[Game.SelectedLevel].medalAudioStock, true);
        }
        else
        {
            ShadyHypeController.Instance.PlaySound("SHMedal");
        }
    }

    public void PlayVoiceOverFromBundle(string bundleName, string filenameToPlay, bool fromStreamingAssets = false)
    {
        StartCoroutine(DoPlayVoiceOverFromBundle(bundleName, filenameToPlay, fromStreamingAssets));
    }

    IEnumerator DoPlayVoiceOverFromBundle(string bundleName, string filenameToPlay, bool fromStreamingAssets = false)
    {
        string extension = ".voice_android";
        if (fromStreamingAssets || File.Exists(Application.persistentDataPath + "/" + bundleName + extension))
        {
            string url = fromStreamingAssets ? "jar:file://" + Application.dataPath + "!/assets/" + bundleName + extension : "file://" + Application.persistentDataPath + "/" + bundleName + extension;
            using (WWW query = new WWW(url))
            {
                yield return query;


                if (string.IsNullOrEmpty(query.error))
                {
                    AssetBundle bundle = query.assetBundle;
                    if (bundle == null)
                    {
                        Debug.LogWarning(string.Format("Could not found clip:{0} on the bundle:{1}.. Probably the bundle did not unloaded fast enought. \n\n{2}", filenameToPlay, bundleName, url));
                    }
                    else
                    {
                        AudioClip clip = (AudioClip)bundle.Load(filenameToPlay, typeof(AudioClip));


                        if (clip != null)
                        {
                            NGUITools.PlaySound(clip);

                            // Unload(false) drops the bundle's own data but keeps the loaded clip
                            // alive so it can finish playing. When the clip is missing,
                            // Unload(true) frees everything, since nothing from the bundle is in
                            // use.
                            bundle.Unload(false);
                            GC.Collect();
                        }
                        else
                        {
                            Debug.LogWarning(string.Format("Could not found clip:{0} on the bundle:{1}", filenameToPlay, bundleName));
                            bundle.Unload(true);
                        }
                    }
                }
                else
                {
                    Debug.LogError(query.error);
                }

                query.Dispose();
            }
        }
        else
        {
            Debug.LogWarning("Not playing " + filenameToPlay + " audio because the bundle " + bundleName + " does not exist.");
        }
    }

    #endregion


    private List<string> battleVoiceCheck = new List<string>();

    private bool playingVoiceOver;
    private int lastPlayVoice;
    private int lastCharVoice;
    private int[] powerUpVoiceCheck;

    private string lastSongPlayed;
    private string lastSongOptionPlayed;
}
