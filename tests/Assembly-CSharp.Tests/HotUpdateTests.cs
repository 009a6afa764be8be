using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using TorsaVia;
using UnityEngine;
using Xunit;

// Job 1: the title waits at the hot-update gate (TitleAnim → HotfixStartupGate → HotfixBootstrap → HotfixUpdater):
// version.json and the GameHotfix DLL come from the server's patch root, are checked (size, MD5), cached and loaded
// into ILRuntime; an unreachable patch root lets the login form show but keeps the player out of the game until a retry.
public class HotUpdateTests : IClassFixture<GameServerFixture>, IDisposable
{
    readonly GameServerFixture m_Server;
    readonly string m_Root;

    public HotUpdateTests(GameServerFixture server)
    {
        m_Server = server;
        // The patch root is the fixture's own patch port.
        m_Root = "http://127.0.0.1:" + server.PatchPort;
        TitleLogin.Point(server);
        ForgetLoadedHotfix();
    }

    public void Dispose() { TitleLogin.Leave(); }

    // The bootstrap is process-wide and loads once: wait for a check under way, then put it back as at start-up.
    static void ForgetLoadedHotfix()
    {
        var t = typeof(HotfixBootstrap);
        var running = t.GetField("_running", BindingFlags.NonPublic | BindingFlags.Static);
        // Wait up to 30 s for a check that is still running. Otherwise it could finish after the
        // reset and set Domain again.
        TitleLogin.Pump(() => !(bool)running.GetValue(null), 30);
        HotfixBootstrap.Domain?.Dispose();
        t.GetProperty("Domain").SetValue(null, null);
        // Clearing the version and the _ran flag makes the next OpenTitle run the whole gate
        // again.
        t.GetProperty("CodeVersion").SetValue(null, 0);
        t.GetField("_ran", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
    }

    static string[] GateTexts()
    {
        return HotfixUpdatePanel.Instance.GetComponentsInChildren<TMPro.TMP_Text>().Select(x => x.text).ToArray();
    }

    [Fact]
    public void TheTitleGateDownloadsChecksAndLoadsTheServedHotfixDll()
    {
        HotfixManifest manifest;
        using (var http = new HttpClient())
            manifest = JsonUtility.FromJson<HotfixManifest>(http.GetStringAsync(m_Root + "/version.json").Result);

        TitleLogin.OpenTitle();

        Assert.True(HotfixBootstrap.ReadyForOnlineGame);
        Assert.Equal(manifest.codeVersion, HotfixBootstrap.CodeVersion);
        byte[] cached = File.ReadAllBytes(Path.Combine(Application.persistentDataPath, "hotfix", "current.dll"));
        // The cached file must hash, as lowercase hex MD5, to the manifest's first file entry.
        Assert.Equal(manifest.files[0].md5, Convert.ToHexString(MD5.HashData(cached)).ToLowerInvariant());
        Assert.Equal(manifest.codeVersion, PlayerPrefs.GetInt("hotfix_version"));
        // the hot-update world runs every frame: it takes the game's UI requests
        Assert.True(HotfixBridge.RequestUi("probe", "{}"));
        TitleLogin.Frames(2);
        // The flag is set only within a frame, by the hot-update world taking the request.
        Assert.True(HotfixBridge.UiRequestTaken);
    }

    [Fact]
    public void AnUnreachablePatchRootKeepsThePlayerOutUntilARetryLoadsTheDllAndGoesOn()
    {
        // Only the patch root is made unreachable. The game server stays on its port, so logging
        // in still gets an answer.
        TitleLogin.SetAddress(m_Server.Port, "http://127.0.0.1:1");
        TitleLogin.OpenTitle();   // the gate gives up: the login form shows
        Assert.False(HotfixBootstrap.ReadyForOnlineGame);

        var other = TitleLogin.Connect(m_Server);
        // A second connection registers the account; code 0 means the request succeeded.
        Assert.Equal(0, TitleLogin.Request(other, 1, new RegisterReq { username = "hunter_h", password = "abc123", deviceId = "other" }).code);
        TitleLogin.LogIn("hunter_h", "abc123");
        // The login is answered with this tip instead of entering the game.
        TitleLogin.WaitTip("更新尚未完成");
        Assert.False(TitleLogin.Naming);
        Assert.Contains("更新未完成", GateTexts());

        // The root is restored before Retry, so the retry can download the DLL.
        TitleLogin.SetAddress(m_Server.Port, m_Root);
        TitleLogin.ClickAt("TorsaViaManager/HotfixUpdateCanvas/Panel/Box/Retry");
        TitleLogin.Pump(() => TitleLogin.Naming);   // once loaded, the entry goes on: the new account names its hero
        Assert.True(HotfixBootstrap.ReadyForOnlineGame);
        Assert.DoesNotContain("更新未完成", GateTexts());
    }
}
