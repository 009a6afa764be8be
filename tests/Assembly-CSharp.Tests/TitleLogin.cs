using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TorsaVia;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// For the start-up and account tests (jobs 1-6, 9): the Title scene's login form driven as a player drives it
// (type, click), against the server stand-in of a GameServerFixture. Point() gives the game a fresh data folder and
// the fixture's address; Leave() drops the connection and the online session so the other tests play offline again.
internal static class TitleLogin
{
    /// <summary>
    /// The login form's root; Type and Click paths hang off it.
    /// </summary>
    public const string Form = "Canvas/Panel/loginPanel/LoginRoot";

    public static void Point(GameServerFixture server)
    {
        Game.Boot();
        OnMainThread();
        Leave();   // a new device: account ids restart with each server, so an earlier test's account binding would claim the new one's save
        // A new data folder for each fixture, so saves and prefs from an earlier test are not
        // seen.
        Environment.SetEnvironmentVariable("PROGRAM_DATA", Path.Combine(Path.GetTempPath(), "program-tests-" + Guid.NewGuid().ToString("N")));
        // Reloads prefs after the data folder changes, so they come from the new one.
        PlayerPrefs.Reload();
        SetAddress(server.Port, "http://127.0.0.1:" + server.PatchPort);
    }

    public static void SetAddress(int port, string patchRoot)
    {
        var a = ServerAddressConfig.Current;
        a.Host = "127.0.0.1";
        a.Port = port;
        a.Root = patchRoot;
    }

    public static void Leave()
    {
        var net = NetManager.Instance;
        // Force-closes only a live connection. The kick state is cleared too, so an old kick does
        // not show in the next test.
        if (net != null && net.Connected) net.Client.ForceClose();
        if (net != null) net.ClearKicked();
        KickNoticeDialog.Close();
        NetSession.Reset();
        SaveManager.OnlineMode = false;
        SaveManager.BindOnlineAccount(0);
        CloudSaveManager.ResetSessionState();
        // Points the game away from the fixture's server.
        SetAddress(1, "http://127.0.0.1:1");
        // Lets the closings take effect before the next test drives the game.
        Frames(2);
    }

    /// <summary>The game's async continuations belong on the engine's main thread (as Unity's do), not on the context
    /// xunit puts around a test: xunit would run them on the thread pool and wait for its async void methods.</summary>
    public static void OnMainThread() { SynchronizationContext.SetSynchronizationContext(EngineLoop.Context); }

    /// <summary>Runs frames (with a short real pause each, for the server's replies) until done.</summary>
    public static void Pump(Func<bool> done, float seconds = 60)
    {
        OnMainThread();
        var sw = Stopwatch.StartNew();
        while (!done())
        {
            // The login tip is in the message, since it usually says why the form stalled.
            if (sw.Elapsed.TotalSeconds > seconds) throw new TimeoutException("the game did not get there in " + seconds + "s (login tip: \"" + Tip + "\")");
            Program.Frame();
            // A real pause each frame, so the server's replies can arrive.
            Thread.Sleep(1);
        }
    }

    public static void Frames(int n) { OnMainThread(); for (int i = 0; i < n; i++) { Program.Frame(); Thread.Sleep(1); } }

    /// <summary>The Title scene, until its login form shows (after the hot-update gate).</summary>
    public static LoginPanel OpenTitle()
    {
        var old = Panel;
        UnityEngine.SceneManagement.SceneManager.LoadScene(SceneID.Title);
        // Panel != old skips the previous scene's form. The hot-update gate must also be closed.
        Pump(() => Panel != null && Panel != old && Panel.loginRoot.activeInHierarchy && HotfixUpdatePanel.IsClosed, 30);
        Frames(2);   // the form's Start (it fills in the remembered account)
        return Panel;
    }

    /// <summary>Entering the game needs the hot-update DLL: retry a check that failed earlier in this process.</summary>
    public static void EnsureHotfix()
    {
        Pump(() =>
        {
            if (HotfixBootstrap.ReadyForOnlineGame) return true;
            // Retries on every poll until ready or 30s pass.
            HotfixBootstrap.RetryFailedCheck();
            return false;
        }, 30);
    }

    public static LoginPanel Panel => UnityEngine.Object.FindObjectOfType<LoginPanel>();

    /// <summary>The login form's tip line ("" while hidden).</summary>
    public static string Tip => Panel != null && Panel.tipRoot.activeInHierarchy ? Panel.tip.text : "";

    public static void Type(string field, string text) { OnMainThread(); Program.Type(Form + "/" + field, text); }
    public static void Click(string button) { ClickAt(Form + "/" + button); }
    public static void ClickAt(string path) { OnMainThread(); Program.Click(path); }

    public static void WaitTip(string part) { Pump(() => Tip.Contains(part)); }

    public static void Register(string user, string password, string invite = "")
    {
        Type("user", user);
        Type("password", password);
        // newBtn brings up the invite field typed next, and newBtn2 submits.
        Click("newBtn");
        Type("interview", invite);
        Click("newBtn2");
    }

    public static void LogIn(string user, string password)
    {
        Type("user", user);
        Type("password", password);
        Click("login");
    }

    public static bool Naming => GetnamePanel.GetInstance() != null && GetnamePanel.GetInstance().gameObject.activeInHierarchy;

    public static bool InTown => GameManager.GetInstance() != null && GameManager.GetInstance().player != null;

    public static string NamingTip => GetnamePanel.GetInstance().transform.Find("Tip").GetComponent<Text>().text;

    public static void Name(string name)
    {
        OnMainThread();
        Program.Type("Canvas/GetnamePanel/InputField", name);
        Program.Click("Canvas/GetnamePanel/Yes");
    }

    /// <summary>Register, log in and name a new hero through the title; returns in town, online, the prologue taken as
    /// seen (its flag set on the new save before the first map loads).</summary>
    public static SavePlayer NewOnlineHero(string user, string name, string password = "abc123", int zone = 0)
    {
        OpenTitle();
        EnsureHotfix();
        Register(user, password);
        WaitTip("注册成功");
        LogIn(user, password);
        // Zone selection is awaited only when a zone is asked for. With 0 the login is expected to
        // go straight on.
        if (zone > 0) { WaitTip("请选择区服"); ClickAt("Canvas/Panel/loginPanel/ServerSelect/ZoneList/Zone_" + zone); }
        Pump(() => Naming);
        Name(name);
        Pump(() =>
        {
            var save = SaveManager.GetSavePlayer();
            // Sets the prologue flag as soon as the new hero's save exists, checking the name so
            // an older save is not marked.
            if (save != null && save.nameDic.TryGetValue("main1", out var hero) && hero == name) save.UpdateEventStat("gameStartTalk", 1);
            return InTown;
        });
        // A few frames for the town to settle.
        Frames(10);
        return SaveManager.GetSavePlayer();
    }

    // ---- a second client of the same server (another device): raw NetClient requests ----

    /// <summary>Connects to the server's first zone, or to the zone on that port.</summary>
    public static NetClient Connect(GameServerFixture server, int zonePort = 0)
    {
        var c = new NetClient();
        // A port of 0 means the server's first zone.
        Assert.True(GameServerFixture.Pump(c.ConnectAsync("127.0.0.1", zonePort > 0 ? zonePort : server.Port)));
        return c;
    }

    public static NetMsg Request(NetClient c, int op, object payload)
    {
        var done = new TaskCompletionSource<NetMsg>();
        // TrySetResult keeps a second reply from throwing.
        c.Send(op, payload, m => done.TrySetResult(m));
        return GameServerFixture.Pump(done.Task);
    }

    /// <summary>Another device logs in to the account and enters the zone.</summary>
    public static NetClient EnterZone(GameServerFixture server, string user, string password = "abc123")
    {
        var c = Connect(server);
        var login = Request(c, 2, new LoginReq { username = user, password = password, version = "0.1" });
        // Code 0 is success. The login's token is what the op 6 enter-zone request needs.
        Assert.Equal(0, login.code);
        var token = JsonUtility.FromJson<LoginResult>(login.data).token;
        Assert.Equal(0, Request(c, 6, new EnterZoneReq { token = token }).code);
        return c;
    }
}
