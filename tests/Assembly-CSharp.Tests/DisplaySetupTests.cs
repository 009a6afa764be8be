using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

// Job 22 (settings: window auto-fit): on a first run the game sizes its window from the screen, the design ratio and
// the 90% cap, and remembers the size in PlayerPrefs.
public class DisplaySetupTests
{
    [Fact]
    public void FirstRunFitsTheWindowToNinetyPercentOfTheScreenAtTheDesignRatio()
    {
        // A fresh, empty data directory makes this a first run with no remembered window size.
        Environment.SetEnvironmentVariable("PROGRAM_DATA", Path.Combine(Path.GetTempPath(), "program-tests-" + Guid.NewGuid().ToString("N")));
        // PlayerPrefs are read again from the new directory.
        PlayerPrefs.Reload();

        // The engine calls DisplaySetup.Boot before the first scene loads ([RuntimeInitializeOnLoadMethod]).
        typeof(DisplaySetup).GetMethod("Boot", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);

        // The simulated desktop is 1920x1080: 90% is 1728x972, and 2080:1120 fits by width -> 1728x930.
        Assert.Equal(1728, Screen.width);
        // 1728 × 1120 / 2080 ≈ 930.5, kept as 930.
        Assert.Equal(930, Screen.height);
        Assert.Equal(1728, PlayerPrefs.GetInt(DisplaySetup.KeyW));
        Assert.Equal(930, PlayerPrefs.GetInt(DisplaySetup.KeyH));
    }
}
