using System;
using System.Linq;
using TorsaVia;
using Xunit;

// Job 6: staying online while playing (NetManager): a dropped connection is resumed with the zone's resume token
// (op 33); an expired token (1203) and a login from another device (push 9001, the kick dialog) end the session and
// go back to the title; a new login clears the kick; the server keeps the tokens over a restart.
public class StayOnlineTests : IClassFixture<GameServerFixture>, IDisposable
{
    readonly GameServerFixture m_Server;

    /// <summary>
    /// Every test logs in to the shared fixture's server, and Dispose leaves so that the next test
    /// starts logged out.
    /// </summary>
    public StayOnlineTests(GameServerFixture server)
    {
        m_Server = server;
        TitleLogin.Point(server);
    }

    public void Dispose() { TitleLogin.Leave(); }

    /// <summary>The connection drops (a dead socket, or the server's restart); waits until NetManager has resumed the session.</summary>
    static void DropAndResume(Action drop = null)
    {
        var net = NetManager.Instance;
        bool resumed = false;
        // The handler is added before the drop so that a fast resume is not missed. It is removed
        // in finally so it never fires into a later test.
        Action onResumed = () => resumed = true;
        net.OnReconnected += onResumed;
        // Without a drop action, the socket is just declared dead.
        try
        {
            (drop ?? net.Client.AbortDeadConnection)();
            TitleLogin.Pump(() => resumed);
        }
        finally { net.OnReconnected -= onResumed; }
    }

    /// <summary>
    /// The title is reached once its manager exists and the game's is gone.
    /// </summary>
    static bool AtTitle => TitleManager.GetInstance() != null && GameManager.GetInstance() == null;

    [Fact]
    public void ADroppedConnectionIsResumedWithoutLeavingTheGame()
    {
        TitleLogin.NewOnlineHero("hunter_d", "德拉");
        var net = NetManager.Instance;
        DropAndResume();

        Assert.True(net.Connected);
        Assert.True(TitleLogin.InTown);
        Assert.Equal(1, NetSession.ServerId);
        Assert.True(SaveManager.OnlineMode);
        // the resumed connection is in the zone again: zone requests are answered
        var pull = CloudSaveManager.PullAsync();
        TitleLogin.Pump(() => pull.IsCompleted);
        Assert.True(pull.Result.Ok, pull.Result.Message);
    }

    [Fact]
    public void AfterAServerRestartThePlayingSessionIsResumedWithoutANewLogin()
    {
        TitleLogin.NewOnlineHero("hunter_r", "瑞拉");
        DropAndResume(m_Server.Restart);

        Assert.True(TitleLogin.InTown);
        Assert.True(SaveManager.OnlineMode);
        var said = NetManager.Instance.RequestAsync(9, new ChatSendReq { channel = 1, content = "回来了" });
        TitleLogin.Pump(() => said.IsCompleted);
        Assert.Equal(0, said.Result.code);
    }

    [Fact]
    public void AnExpiredResumeTokenEndsTheSessionAndGoesBackToTheTitle()
    {
        TitleLogin.NewOnlineHero("hunter_e", "艾拉");
        // The server holds no such token, so the resume fails and the session ends as with an
        // expired one.
        NetSession.ResumeToken = "expired";
        NetManager.Instance.Client.AbortDeadConnection();
        TitleLogin.Pump(() => AtTitle);

        Assert.False(SaveManager.OnlineMode);
        Assert.Equal(0, NetSession.AccountId);
        Assert.Equal("", NetSession.Token);
        Assert.False(NetManager.Instance.Connected);
    }

    [Fact]
    public void ALoginFromAnotherDeviceShowsTheKickDialogThenTheTitle()
    {
        TitleLogin.NewOnlineHero("hunter_k2", "凯拉");
        Town.PushCloudSave();   // the hero's save is in the cloud for the next login
        var other = TitleLogin.EnterZone(m_Server, "hunter_k2");
        // The kick comes as a push once the other device enters the zone; the test waits for the
        // dialog's button.
        TitleLogin.Pump(() => UnityEngine.GameObject.Find("KickNoticeCanvas/Box/Confirm") != null);

        var texts = UnityEngine.Object.FindObjectsOfType<TMPro.TMP_Text>().Select(t => t.text).ToList();
        Assert.Contains("账号被顶下线", texts);
        Assert.Contains("账号已在其他设备登录，你被顶下线了", texts);
        Assert.False(SaveManager.OnlineMode);
        Assert.Equal(0, NetSession.AccountId);
        // The session is already ended, but the scene stays until the player confirms.
        Assert.True(TitleLogin.InTown);   // the game waits for the player to confirm

        TitleLogin.ClickAt("KickNoticeCanvas/Box/Confirm");
        TitleLogin.Pump(() => AtTitle);
        Assert.False(NetManager.Instance.Connected);
        // Only this client is cut off; the other device stays in the zone.
        Assert.True(other.Connected);
        other.ForceClose();

        // logged in again, the player is no longer the kicked one: a dropped connection is resumed
        TitleLogin.OpenTitle();
        TitleLogin.LogIn("hunter_k2", "abc123");
        TitleLogin.Pump(() => TitleLogin.InTown);
        // A resume here shows the new login cleared the kick.
        DropAndResume();
        Assert.True(SaveManager.OnlineMode);
    }
}
