/*
 * Checks the settings entries. One test walks the field menu to the volume entry and presses it
 * repeatedly. The other calls ChangeGameSpeed directly and reads gameSpeed and Time.timeScale,
 * before and after the jiasu0 unlock.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Job 21: settings (field menu → 设置): the volume entry cycles SavePlayer.gameVolume and the listener's volume;
// SavePlayer.ChangeGameSpeed (no caller in src) cycles gameSpeed and Time.timeScale through GameManager.ApplyGameSpeed.
public class SettingsTests
{
    static void Press(params KeyCode[] keys) { foreach (var k in keys) Game.Key(k); }
    static string Text(string path) { return Regex.Replace(Game.Find(path).GetComponent<Text>().text, "<[^>]+>", ""); } // without colour tags

    [Fact]
    public void TheVolumeEntryCyclesMutedMediumAndFull()
    {
        var save = Game.NewGame();
        Press(KeyCode.C, KeyCode.RightArrow, KeyCode.UpArrow, KeyCode.Z); // 设置
        Assert.Equal("音量:最大", Text("Canvas/MenuPanel/SettingPanel/11/Text"));

        // From full, the presses move to muted (gameVolume 0, listener 0), then medium (listener
        // 0.5), then full again (gameVolume 2, listener 1).
        Press(KeyCode.RightArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.Z); // 音量
        Assert.Equal(0, save.gameVolume);
        Assert.Equal(0f, AudioListener.volume);
        Assert.Equal("音量:静音", Text("Canvas/MenuPanel/SettingPanel/11/Text"));
        Press(KeyCode.Z);
        Assert.Equal(0.5f, AudioListener.volume);
        Assert.Equal("音量:中等", Text("Canvas/MenuPanel/SettingPanel/11/Text"));
        Press(KeyCode.Z);
        Assert.Equal(1f, AudioListener.volume);
        Assert.Equal(2, save.gameVolume);
    }

    [Fact]
    public void TheThirdGameSpeedNeedsTheUnlock()
    {
        var save = Game.NewGame();
        // Without the unlock the speed goes from 0 to 1 (timeScale 1.5) and wraps straight back to
        // 0, skipping speed 2.
        save.ChangeGameSpeed();
        Assert.Equal(1.5f, Time.timeScale);
        save.ChangeGameSpeed();
        Assert.Equal(0, save.gameSpeed);
        Assert.Equal(1f, Time.timeScale);

        SaveManager.SetPPValue("jiasu0", 1); // granted by the speed quiz
        // With jiasu0 set, two calls from 0 reach speed 2 (timeScale 2), and a third wraps to 0.
        save.ChangeGameSpeed();
        save.ChangeGameSpeed();
        Assert.Equal(2, save.gameSpeed);
        Assert.Equal(2f, Time.timeScale);
        save.ChangeGameSpeed();
        Assert.Equal(0, save.gameSpeed);
        Assert.Equal(1f, Time.timeScale);
    }
}
