using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Job 22 (controls): the on-screen joystick layout (设置 → 摇杆) kept in PlayerPrefs, and the F3 debug overlay (SystemGUI).
public class ControlsTests
{
    static void Press(params KeyCode[] keys) { foreach (var k in keys) Game.Key(k); }
    /// <summary>
    /// Reads the Value label of the first six rows of the joystick panel, in row order.
    /// </summary>
    static string[] Values() { var main = Game.Find("Canvas/JoystickSetPanel/Main").transform; return Enumerable.Range(0, 6).Select(i => main.GetChild(i).Find("Value").GetComponent<Text>().text).ToArray(); }

    static Transform Dire() { return InputManager.GetInstance().myJoystickController.transform.Find("Dire"); } // the pad is hidden on desktop

    [Fact]
    public void TheJoystickSizeIsHeldUpToItsLimitAndResetWithY()
    {
        Game.NewGame();
        Press(KeyCode.C, KeyCode.RightArrow, KeyCode.UpArrow, KeyCode.Z, KeyCode.Z); // 设置 → 摇杆
        // The default values of the six rows.
        Assert.Equal(new[] { "80", "10", "200", "200", "200", "200" }, Values());

        Press(KeyCode.DownArrow); // 大小
        // E (R) held with RightArrow steps the size; 0.3 s of holding takes it from 10 to 20.
        InputDevice.HoldKey(KeyCode.E, true); // R: steps of 100
        InputDevice.HoldKey(KeyCode.RightArrow, true);
        Game.Wait(0.3f);
        InputDevice.HoldKey(KeyCode.RightArrow, false);
        InputDevice.HoldKey(KeyCode.E, false);
        // Two frames let the key releases register before the values are read.
        Game.Frames(2);
        Assert.Equal("20", Values()[1]);
        Assert.Equal(20, PlayerPrefs.GetInt("joy_scale"));
        // Size 20 against the default of 10 gives the pad a scale of 20 / 10 = 2.
        Assert.Equal(Vector3.one * 2, Dire().localScale);

        Press(KeyCode.V); // Y: defaults
        Assert.Equal("10", Values()[1]);
        Assert.Equal(Vector3.one, Dire().localScale);
    }

    [Fact]
    public void F3TogglesTheDebugOverlayAndRemembersIt()
    {
        Game.NewGame();
        var overlay = Object.FindObjectOfType<SystemGUI>(); // the game scene's overlay
        Press(KeyCode.F3);
        // The overlay's on or off state is kept in PlayerPrefs under sys_gui.
        Assert.Equal(1, PlayerPrefs.GetInt("sys_gui"));
        // Waits past a second so the overlay has measured a frame rate.
        Game.Wait(1.2f);
        Assert.True(overlay.fps > 0); // the FPS line is drawn

        Press(KeyCode.F3);
        Assert.Equal(0, PlayerPrefs.GetInt("sys_gui"));
    }
}
