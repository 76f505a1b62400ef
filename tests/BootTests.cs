using System.IO;
using UnityEngine;
using Xunit;

public class BootTests
{
    [Fact]
    public void BootUpdatesTheCatalogsFromTheServerAndReachesTitle()
    {
        using var run = new GameRun("boot");
        string screen = run.Boot() + run.Do("screen");
        Assert.Contains("screen: Title", screen);
        // Only the Title's own labels: those of other screens, panels and the dev tools are not shown.
        Assert.DoesNotMatch(@"label (?!Screens/Title/)", screen);
        // The server's catalogs (Version 2, EndOfFile true) are written as a pair and loaded.
        Assert.True(File.Exists(Path.Combine(run.DataDir, "SongLibrary3.json")));
        Assert.True(File.Exists(Path.Combine(run.DataDir, "Levels3.library")));
        Assert.Equal(24, Game.Levels.Count);
    }

    [Fact]
    public void OfflineBootUsesTheShippedCatalogs()
    {
        using var run = new GameRun("boot-offline", offline: true);
        string screen = run.Boot() + run.Do("screen");
        Assert.Contains("screen: Title", screen);
        Assert.False(File.Exists(Path.Combine(run.DataDir, "Levels3.library")));
        Assert.Equal(9, Game.Levels.Count);
    }
}
