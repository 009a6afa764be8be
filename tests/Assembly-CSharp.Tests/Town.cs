using System;
using System.Linq;
using TorsaVia;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The town-service tests (jobs 41–59) walk up to a service NPC in the town 拉多 (Resources/Prefab/GameScene): the
// player arrives on the cell below the NPC (or machine) facing up and presses A, the way PlayerContorlNew reaches
// NpcControl.OnStartTalk (or the machine's I_Event).
// Online, the game joins the server stand-in through the title's login form (TitleLogin).
internal static class Town
{
    public const string Map = "拉多";

    /// <summary>Arrives below the NPC (or machine) in the town facing it, and presses A.</summary>
    public static void TalkTo(string npc)
    {
        var gm = GameManager.GetInstance();
        // Only a hero outside the town, or no hero at all, costs a scene load; in town the
        // same-scene teleport below is enough.
        if (gm.activeGameSceneId != Map || gm.player == null)
        {
            gm.OnTP(Map, "Entry", false);
            Game.Until(() => gm.player != null && gm.player.GetComponent<PlayerContorlNew>().MoveableNow, 5);
        }
        // The NPC is looked up by its object name, so a missing or renamed object throws here. One
        // unit down is the cell below it, the cell size Walk also relies on.
        gm.OnTPSameScene(GameObject.Find(npc).transform.position + Vector3.down, "Up");
        Game.Until(() => gm.player != null && gm.player.GetComponent<PlayerContorlNew>().MoveableNow, 5);
        Game.Frames(2);
        Game.Key(KeyCode.Z, 5);
    }

    /// <summary>Walks one cell at a time with the arrow key (held until the step starts, as a player taps it).</summary>
    public static void Walk(KeyCode arrow, int cells)
    {
        var gm = GameManager.GetInstance();
        for (int i = 0; i < cells; i++)
        {
            // Each step waits for the hero to take keys again, so no press is made while the
            // previous step is still moving.
            Game.Until(() => gm.player.GetComponent<PlayerContorlNew>().MoveableNow, 5);
            Vector3 start = gm.player.transform.position;
            InputDevice.HoldKey(arrow, true);
            // The arrow is released in finally: a timeout must not leave it held, or the hero
            // would keep walking into later steps and tests.
            try { Game.Until(() => gm.player.transform.position != start, 2); }
            finally { InputDevice.HoldKey(arrow, false); }
            // A step ends at one full cell; 0.999 rather than 1 leaves room for float error in the
            // position.
            Game.Until(() => Vector3.Distance(gm.player.transform.position, start) >= 0.999f, 2);
            Game.Frames(2);
        }
    }

    /// <summary>Turns toward a blocked cell (an NPC) and presses A.</summary>
    public static void FaceAndTalk(KeyCode arrow)
    {
        // Held four frames instead of tapped so a FixedUpdate sees the turn; the cell ahead is
        // blocked, so the hero only turns.
        InputDevice.HoldKey(arrow, true);
        Game.Frames(4);
        InputDevice.HoldKey(arrow, false);
        Game.Frames(5);
        Game.Key(KeyCode.Z, 5);
    }

    /// <summary>The texts of the open choice box, in order.</summary>
    public static string[] Choices()
    {
        var panel = ChoicePanel.GetInstance();
        // No open box gives an empty array, so Choose keeps waiting instead of failing.
        if (panel == null || !panel.gameObject.activeInHierarchy) return new string[0];
        return panel.transform.GetChild(0).GetComponentsInChildren<Text>().Select(t => t.text).ToArray();
    }

    /// <summary>Waits for the choice, moves the cursor onto it and presses A.</summary>
    public static void Choose(string text)
    {
        try { Game.Until(() => Choices().Contains(text), 10); }
        catch (TimeoutException) { throw new TimeoutException("no choice \"" + text + "\": choices [" + string.Join(",", Choices()) + "], the talk says \"" + Said() + "\""); }
        // The cursor starts on the first choice and each DownArrow moves one row: the third choice
        // (index 2) takes two presses.
        int index = Array.IndexOf(Choices(), text);
        for (int i = 0; i < index; i++) Game.Key(KeyCode.DownArrow, 1);
        Game.Key(KeyCode.Z, 5);
    }

    /// <summary>Leaves the talk with B on its choices (the last choice, "没事"). An A that ends the talk would also
    /// reach the player in the same frame and start the talk again.</summary>
    public static void Leave()
    {
        Game.Until(() => Choices().Length > 0, 10);
        Game.Key(KeyCode.X, 5);
        Assert.False(Talking);
    }

    /// <summary>What the talk box says now (empty when it is closed).</summary>
    public static string Said()
    {
        var panel = TalkPanel.GetInstance();
        if (panel == null || !panel.gameObject.activeInHierarchy) return "";
        return string.Join("\n", panel.transform.Find("Main").Find("Content").GetComponentsInChildren<Text>().Select(t => t.text));
    }

    /// <summary>Waits until the talk box has shown all of a line that contains the fragment.</summary>
    public static void WaitSaid(string fragment)
    {
        // The Tip is active once the line has been shown in full; matching the text alone could go
        // on before that.
        try { Game.Until(() => Said().Contains(fragment) && TalkPanel.GetInstance().transform.Find("Main").Find("Tip").gameObject.activeSelf, 10); }
        catch (TimeoutException) { throw new TimeoutException("the talk never said \"" + fragment + "\"; it says \"" + Said() + "\", choices [" + string.Join(",", Choices()) + "]"); }
    }

    /// <summary>Waits for the line to finish, then goes on. The talk box takes A or B alike; B is pressed, because an
    /// A that ends the talk also reaches the player in the same frame and starts the talk again.</summary>
    public static void Next(string fragment = "")
    {
        // With the default empty fragment any line matches, so Next() only waits for the current
        // line to finish.
        WaitSaid(fragment);
        Game.Key(KeyCode.X, 5);
    }

    public static bool Talking => TalkPanel.GetInstance().gameObject.activeInHierarchy;

    /// <summary>Texts under a UI path, joined.</summary>
    public static string Shown(string path) => string.Join("|", Game.Texts(path));

    /// <summary>Runs frames in real time until done (the server answers on its own threads).</summary>
    public static void Settle(Func<bool> done, int ms = 10000) { TitleLogin.Pump(done, ms / 1000f); }

    /// <summary>
    /// Account name of the last OnlineNewGame. ReturnWithCloudSave logs in with it, so it needs an
    /// OnlineNewGame earlier in the same test; being static, it is shared by every test in the
    /// process.
    /// </summary>
    static string s_User;

    /// <summary>A new account's new game, through the title's login form against the server stand-in
    /// (TitleLogin: register, log in, the zone asked for on a server of several, name the hero); returns in town, online.</summary>
    public static SavePlayer OnlineNewGame(GameServerFixture server, int zone = 0)
    {
        TitleLogin.Point(server);
        // Eight hex digits of a fresh Guid keep the account and hero names of this call apart from
        // earlier ones on the same server.
        string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
        s_User = "tf" + tag;
        return TitleLogin.NewOnlineHero(s_User, "阿尔" + tag, zone: zone);   // hero names are unique on a server
    }

    /// <summary>
    /// Saves to the cloud and logs in again through the title with that account: LoginPanel.EnterGameFlow pulls the
    /// cloud save (CloudSaveManager.PullAsync) and enters the game with it.
    /// </summary>
    public static SavePlayer ReturnWithCloudSave()
    {
        PushCloudSave();
        // Kept so the wait below ends only on a new GameManager, not on the one still standing in
        // town from before.
        var before = GameManager.GetInstance();
        TitleLogin.OpenTitle();
        TitleLogin.LogIn(s_User, "abc123");
        TitleLogin.Pump(() => TitleLogin.InTown && GameManager.GetInstance() != before);
        TitleLogin.Frames(10);
        return SaveManager.GetSavePlayer();
    }

    /// <summary>Saves and uploads the save now, as a checkpoint does, and waits for the server's answer (an upload
    /// made in the last 15 s holds the next one back until then).</summary>
    public static void PushCloudSave()
    {
        SaveManager.Save();
        CloudSaveManager.PushCheckpointNow();
        // Both must clear: the upload answered and nothing left unsynced. 30 s leaves room past
        // the 15 s hold-back.
        Settle(() => !CloudSaveManager.UploadInFlight && !CloudSaveManager.LocalHasUnsyncedChanges, 30000);
    }

    /// <summary>Loads the hot-update world (GameHotfix.dll) from the server's patch root through the game's own
    /// update check (TitleLogin.EnsureHotfix → HotfixBootstrap.RetryFailedCheck).</summary>
    public static void LoadHotWorld(GameServerFixture server)
    {
        // Port is the game server's; PatchPort serves the hot-update files.
        TitleLogin.SetAddress(server.Port, "http://127.0.0.1:" + server.PatchPort);
        TitleLogin.EnsureHotfix();
    }

    /// <summary>Leaves the server so the next test plays offline again.</summary>
    public static void GoOffline() { TitleLogin.Leave(); }
}

/// <summary>The server stand-in giving every new account 1000 diamonds (PROGRAM_START_DIAMONDS), for the jobs that
/// spend them (the diamond tank, diamond refinement).</summary>
public sealed class RichServerFixture : IDisposable
{
    public readonly GameServerFixture Server;

    public RichServerFixture()
    {
        // Read by the server while it is built. Cleared in finally, even when construction throws,
        // so servers built later start with the default diamonds.
        Environment.SetEnvironmentVariable("PROGRAM_START_DIAMONDS", "1000");
        try { Server = new GameServerFixture(); }
        finally { Environment.SetEnvironmentVariable("PROGRAM_START_DIAMONDS", null); }
    }

    public void Dispose() { Server.Dispose(); }
}
