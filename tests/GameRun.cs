using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Runs the game the host's way, in one process: a fresh data folder, optional PlayerPrefs seeds, host commands.</summary>
public sealed class GameRun : IDisposable
{
    public readonly StringWriter Log = new StringWriter();
    public readonly string DataDir;

    public GameRun(string name, bool offline = false, bool returningPlayer = true, Action seed = null)
    {
        DataDir = Path.Combine(Path.GetTempPath(), "game-tests", name);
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

    public void Dispose()
    {
        Player.Quit();
        Host.Stop();
        Player.Log = Console.Out;
    }
}
