using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

// The game as the Player runs it, for the tests: booted once per test run from its own start (the Title scene, the
// [RuntimeInitializeOnLoadMethod] methods), then driven by keys and frames on the simulated clock. NewGame starts an
// offline new game through TitleManager.OnStartGame, the game's own path; each new game gets a fresh data folder.
public static class Game
{
    static bool s_Booted;

    public static void Boot()
    {
        // This runs before the boot check, so every test's thread is registered even when the game
        // was booted earlier.
        EngineLoop.Init();   // the test's thread posts to the frame loop, as the game's main thread does
        if (s_Booted) return;
        s_Booted = true;
        // The data folder is set before the first boot, so the game's first load reads empty data.
        UseFreshData();
        Program.Fast = true;
        Program.Boot(typeof(GameManager).Assembly, "Title");
        Frames(2);
    }

    static void UseFreshData()
    {
        Environment.SetEnvironmentVariable("PROGRAM_DATA", Path.Combine(Path.GetTempPath(), "program-tests-" + Guid.NewGuid().ToString("N")));
        // Server and patch root point at port 1 on loopback, so the offline game never reaches a
        // running server.
        Environment.SetEnvironmentVariable("PROGRAM_SERVER_PORT", "1");
        Environment.SetEnvironmentVariable("PROGRAM_PATCH_ROOT", "http://127.0.0.1:1");
        // PlayerPrefs are reread from the folder just set.
        PlayerPrefs.Reload();
    }

    /// <summary>A new offline game: the Title scene, then TitleManager.OnStartGame with the hero's name; returns in town.
    /// Unless asked for, the prologue (SC_GameStart in 主角家) is taken as seen.</summary>
    public static SavePlayer NewGame(string name = "阿尔", bool prologue = false)
    {
        Boot();
        UseFreshData();
        // Without this, a battle an earlier test left open would send the new game back to its
        // location.
        BattleParam.locId = null;   // as in a fresh process: no return point of a battle an earlier test left open
        UnityEngine.SceneManagement.SceneManager.LoadScene(SceneID.Title);
        // Wait for the Title scene to be up and the previous game's GameManager to be gone.
        Until(() => TitleManager.GetInstance() != null && GameManager.GetInstance() == null, 10);
        Frames(2);
        TitleManager.GetInstance().OnStartGame(name);
        // The prologue is marked as seen before the town loads, so it does not start.
        if (!prologue) SaveManager.GetSavePlayer().UpdateEventStat("gameStartTalk", 1);
        Until(() => GameManager.GetInstance() != null && GameManager.GetInstance().player != null, 10);
        Frames(10);
        return SaveManager.GetSavePlayer();
    }

    public static void Frames(int n) { for (int i = 0; i < n; i++) Program.Frame(); }
    /// <summary>
    /// 60 frames per second, e.g. 0.5 s gives 30 frames. At least one frame always runs, even for 0
    /// s.
    /// </summary>
    public static void Wait(float seconds) { Frames(Math.Max(1, (int)(seconds * 60))); }

    public static void Until(Func<bool> done, float seconds)
    {
        // done is checked before each frame and once more after the last one, so a state reached
        // on the final frame still counts.
        for (int i = 0; i < seconds * 60; i++)
        {
            if (done()) return;
            Program.Frame();
        }
        if (!done()) throw new TimeoutException("the game did not get there in " + seconds + "s");
    }

    /// <summary>Presses a key for one frame, then lets the game react.</summary>
    public static void Key(KeyCode key, int framesAfter = 5)
    {
        InputDevice.PressKey(key);
        Frames(1 + framesAfter);
    }

    /// <summary>Holds an arrow key until the hero starts one step, then lets him arrive; n times.</summary>
    public static void Walk(KeyCode key, int n)
    {
        var player = GameManager.GetInstance().player.GetComponent<PlayerContorlNew>();
        Until(() => player.MoveableNow && !GameManager.GetInstance().isPause, 5);
        for (int i = 0; i < n; i++)
        {
            var before = player.targetPosition;
            InputDevice.HoldKey(key, true);
            // Hold for at most 60 frames, until targetPosition changes, which means the step has
            // begun.
            for (int f = 0; f < 60 && player.targetPosition == before; f++) Frames(1);
            InputDevice.HoldKey(key, false);
            // 20 frames let the hero finish the step before the next key.
            Frames(20);
        }
    }

    /// <summary>Turns the hero towards something he can't walk into.</summary>
    public static void Face(KeyCode key)
    {
        InputDevice.HoldKey(key, true);
        Frames(3);
        InputDevice.HoldKey(key, false);
        Frames(3);
    }

    public static GameObject Find(string path) { return Program.Find(path); }

    /// <summary>Every active Text under the object at the path, in hierarchy order.</summary>
    public static List<string> Texts(string path)
    {
        var go = Find(path);
        return go == null ? new List<string>() : go.GetComponentsInChildren<Text>().Select(t => t.text).ToList();
    }
}
