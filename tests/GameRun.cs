using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using Prime31;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Runs the game the host's way, in one process: a fresh data folder, optional PlayerPrefs seeds, host commands.</summary>
public sealed class GameRun : IDisposable
{
    public readonly StringWriter Log = new StringWriter();
    public readonly string DataDir;
    readonly bool offline;

    public GameRun(string name, bool offline = false, bool returningPlayer = true, Action seed = null)
    {
        DataDir = Path.Combine(Path.GetTempPath(), "game-tests", name);
        this.offline = offline;
        if (Directory.Exists(DataDir)) Directory.Delete(DataDir, true);
        Player.PersistentDataPath = DataDir;
        PlayerPrefs.DeleteAll();
        if (returningPlayer)
        {
            // A player past the first-run offers and tips.
            PlayerPrefs.SetInt("FirstTime", 1);
            PlayerPrefs.SetInt("FirstCoin", 1);
            PlayerPrefs.SetInt("Score for Levels of 0", 51);
            PlayerPrefs.SetInt("Score for Levels of 1", 51);
            PlayerPrefs.SetString("HasSeenFingerTip", "True");
        }
        seed?.Invoke();
        Player.Log = Log;
        Host.Start(new HostOptions { DataDir = DataDir, Offline = offline });
        ForgetEarlierRuns();
    }

    /// <summary>
    /// Game statics start as in a new process: no queued dialog or pending offer, no daily-win flag, no play count,
    /// signed out of Twitter, and static events no longer call the (destroyed) objects of earlier runs.
    /// </summary>
    static void ForgetEarlierRuns()
    {
        const BindingFlags statics = BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;
        ((IList)typeof(Game).GetField("dialogStack", statics).GetValue(null)).Clear();
        typeof(Game).GetField("lastDialogClosedTime", statics).SetValue(null, 0f);
        Game.GoToLevelSelectPageAfterExplicitPopup = false;
        Game.shouldRecieveDailyWinReward = false;
        GamePlay.ConsecutiveLevelPlayCount = 0;
        TwitterAndroid.logout();
        foreach (FieldInfo f in typeof(Game).Assembly.GetTypes().Concat(typeof(Player).Assembly.GetTypes()).Where(t => !t.ContainsGenericParameters).SelectMany(t => t.GetFields(statics)))
            if (f.GetValue(null) is Delegate d)
                f.SetValue(null, d.GetInvocationList().Where(h => !(h.Target is UnityEngine.Object o) || o).Aggregate((Delegate)null, Delegate.Combine));
    }

    /// <summary>Runs host command lines and returns what the game printed meanwhile.</summary>
    public string Do(params string[] lines)
    {
        int from = Log.GetStringBuilder().Length;
        foreach (string line in lines) Host.Execute(line);
        return Log.ToString().Substring(from);
    }

    /// <summary>Boots to the Title screen (the splash holds for 6 s after Init starts).</summary>
    public string Boot() { return Do("wait 10"); }

    /// <summary>Quits and boots again on the same data folder, as the player opening the game later; returns what the game printed.</summary>
    public string Restart()
    {
        int from = Log.GetStringBuilder().Length;
        Player.Quit();
        Host.Stop();
        Host.Start(new HostOptions { DataDir = DataDir, Offline = offline });
        ForgetEarlierRuns();
        Boot();
        return Log.ToString().Substring(from);
    }

    /// <summary>A field of the object (or a static field of the type), public or not.</summary>
    public static T Field<T>(object owner, string name) =>
        (T)(owner as Type ?? owner.GetType()).GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner is Type ? null : owner);

    public void Dispose()
    {
        Player.Quit();
        Host.Stop();
        Player.Log = Console.Out;
    }
}
