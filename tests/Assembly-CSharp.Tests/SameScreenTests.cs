using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TorsaVia;
using UnityEngine;
using Xunit;

// Job 31: two players in the same map see each other. The game logs in through its title form against the server
// stand-in and names a new hero, who stands in 主角家; another device of another account enters 主角家 too (ops 12/13):
// its reply lists the hero where he stands, and the game draws the other player (push 9200) and moves him as he moves.
public class SameScreenTests : IClassFixture<GameServerFixture>, IDisposable
{
    const string Form = "Canvas/Panel/loginPanel/LoginRoot";
    readonly GameServerFixture m_Server;

    public SameScreenTests(GameServerFixture server)
    {
        m_Server = server;
        Game.Boot();
        Environment.SetEnvironmentVariable("PROGRAM_DATA", Path.Combine(Path.GetTempPath(), "program-tests-" + Guid.NewGuid().ToString("N")));
        PlayerPrefs.Reload();
        SetAddress(server.Port, "http://127.0.0.1:" + server.PatchPort);
    }

    public void Dispose()
    {
        var net = NetManager.Instance;
        if (net != null && net.Connected) net.Client.ForceClose();
        NetSession.Reset();
        SaveManager.OnlineMode = false;
        SaveManager.BindOnlineAccount(0);
        CloudSaveManager.ResetSessionState();
        SetAddress(1, "http://127.0.0.1:1");
        Pump(() => true);
    }

    [Fact]
    public void TwoPlayersInTheSameMapSeeEachOtherAndTheOtherWalks()
    {
        var other = NewDevice("hunter_s2");
        NewOnlineHero("hunter_s1", "阿尔");
        long me = NetSession.AccountId;
        var hero = GameManager.GetInstance().player.transform.position;

        var enter = Request(other, 12, new EnterSceneReq { locId = "主角家", x = -2.5f, y = -0.5f, dir = "Down", unitId = "main1" });
        Assert.Equal(0, enter.code);
        var seen = JsonUtility.FromJson<EnterSceneResult>(enter.data).players.Single(p => p.accountId == me);
        Assert.Equal((hero.x, hero.y), (seen.x, seen.y));

        GameObject avatar = null;
        Pump(() => (avatar = GameObject.Find("Remote_" + OtherId)) != null);
        Assert.Equal(new Vector2(-2.5f, -0.5f), (Vector2)avatar.transform.position);

        Assert.Equal(0, Request(other, 13, new SceneMoveReq { x = -1.5f, y = -0.5f, dir = "Right", unitId = "main1", seq = 1 }).code);
        Pump(() => Vector2.Distance(avatar.transform.position, new Vector2(-1.5f, -0.5f)) < 0.01f);

        // and the other device sees the hero step
        var moved = new TaskCompletionSource<ScenePlayerInfo>();
        other.OnServerPush += m =>
        {
            if (m.op != 9200) return;
            var push = JsonUtility.FromJson<ScenePushMsg>(m.data);
            if (push.player.accountId == me && push.player.x > hero.x + 0.5f) moved.TrySetResult(push.player);
        };
        var player = GameManager.GetInstance().player.GetComponent<PlayerContorlNew>();
        InputDevice.HoldKey(KeyCode.RightArrow, true);
        Pump(() => player.targetPosition != hero);
        InputDevice.HoldKey(KeyCode.RightArrow, false);
        Pump(() => moved.Task.IsCompleted);
        Assert.Equal(("主角家", hero.x + 1, hero.y), (moved.Task.Result.locId, moved.Task.Result.x, moved.Task.Result.y));

        // a device in another map is not drawn
        var third = NewDevice("hunter_s3");
        Assert.Equal(0, Request(third, 12, new EnterSceneReq { locId = "拉多明奇", x = 0.5f, y = -2.5f, dir = "Down", unitId = "main1" }).code);
        Pump(() => false, 1, throwOnTimeout: false);
        Assert.Null(GameObject.Find("Remote_" + ThirdId));
    }

    long OtherId, ThirdId;

    NetClient NewDevice(string user)
    {
        var c = new NetClient();
        Assert.True(GameServerFixture.Pump(c.ConnectAsync("127.0.0.1", m_Server.Port)));
        Assert.Equal(0, Request(c, 1, new RegisterReq { username = user, password = "abc123", deviceId = "dev-" + user }).code);
        var login = Request(c, 2, new LoginReq { username = user, password = "abc123", version = "0.1" });
        var result = JsonUtility.FromJson<LoginResult>(login.data);
        if (OtherId == 0) OtherId = result.accountId; else ThirdId = result.accountId;
        Assert.Equal(0, Request(c, 6, new EnterZoneReq { token = result.token }).code);
        return c;
    }

    static NetMsg Request(NetClient c, int op, object payload)
    {
        var done = new TaskCompletionSource<NetMsg>();
        c.Send(op, payload, m => done.TrySetResult(m));
        return GameServerFixture.Pump(done.Task);
    }

    static void SetAddress(int port, string patchRoot)
    {
        var a = ServerAddressConfig.Current;
        a.Host = "127.0.0.1";
        a.Port = port;
        a.Root = patchRoot;
    }

    /// <summary>Runs frames, with a short real pause each for the server's replies, until done.</summary>
    static void Pump(Func<bool> done, float seconds = 20, bool throwOnTimeout = true)
    {
        var sw = Stopwatch.StartNew();
        while (!done())
        {
            if (sw.Elapsed.TotalSeconds > seconds)
            {
                if (throwOnTimeout) throw new TimeoutException("the game did not get there in " + seconds + "s");
                return;
            }
            Program.Frame();
            Thread.Sleep(1);
        }
    }

    /// <summary>Register, log in and name a new hero through the title form; returns in 主角家, online.</summary>
    static void NewOnlineHero(string user, string name)
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene(SceneID.Title);
        Pump(() => UnityEngine.Object.FindObjectOfType<LoginPanel>() is LoginPanel p && p.loginRoot.activeInHierarchy && HotfixUpdatePanel.IsClosed, 30);
        Pump(() =>
        {
            if (HotfixBootstrap.ReadyForOnlineGame) return true;
            HotfixBootstrap.RetryFailedCheck();
            return false;
        }, 30);
        Program.Type(Form + "/user", user);
        Program.Type(Form + "/password", "abc123");
        Program.Click(Form + "/newBtn");
        Program.Click(Form + "/newBtn2");
        Pump(() => UnityEngine.Object.FindObjectOfType<LoginPanel>().tip.text.Contains("注册成功"));
        Program.Click(Form + "/login");
        Pump(() => GetnamePanel.GetInstance() != null && GetnamePanel.GetInstance().gameObject.activeInHierarchy);
        Program.Type("Canvas/GetnamePanel/InputField", name);
        Program.Click("Canvas/GetnamePanel/Yes");
        Pump(() => GameManager.GetInstance() != null && GameManager.GetInstance().player != null && GameManager.GetInstance().player.GetComponent<PlayerContorlNew>().MoveableNow);
        Pump(() => false, 0.5f, throwOnTimeout: false);
    }
}
