/*
 * Tests that drive the title scene's login UI against a live game server, using TitleLogin helpers
 * to type, click and pump frames until a tip or a state appears, and then check NetSession,
 * SaveManager and PlayerPrefs. Each test class points TitleLogin at its fixture's server in its
 * constructor and calls TitleLogin.Leave in Dispose. RegisterElsewhere and LoginCode open a
 * separate raw connection with ops 1 and 2, so accounts can be set up or checked without the UI.
 * xUnit shares one class fixture, and so one server, across a class's tests, so each test uses
 * user names of its own.
 */
using System;
using System.Linq;
using TorsaVia;
using UnityEngine;
using Xunit;

// Jobs 2-4 through the Title scene's login form (LoginPanel, ServerSelectLogic, GetnamePanel) against the server:
// register with or without an invite code, log in and enter the zone, name a new hero (name check op 11).
public class AccountTests : IClassFixture<GameServerFixture>, IDisposable
{
    readonly GameServerFixture m_Server;

    public AccountTests(GameServerFixture server)
    {
        m_Server = server;
        // xUnit builds a new instance for every test, so Point runs before each test and Dispose's
        // Leave runs after it.
        TitleLogin.Point(server);
    }

    public void Dispose() { TitleLogin.Leave(); }

    void RegisterElsewhere(string user)
    {
        var c = TitleLogin.Connect(m_Server);
        // Op 1 registers an account, and code 0 is success. The device id is derived from the user
        // name so every account gets a different one, and closing the socket leaves only the
        // account behind.
        Assert.Equal(0, TitleLogin.Request(c, 1, new RegisterReq { username = user, password = "abc123", deviceId = "dev-" + user }).code);
        c.ForceClose();
    }

    int LoginCode(string user)
    {
        var c = TitleLogin.Connect(m_Server);
        // Returns the raw result code of op 2 without asserting on it, so callers can check a
        // success (0) or a failure such as 1101.
        int code = TitleLogin.Request(c, 2, new LoginReq { username = user, password = "abc123" }).code;
        c.ForceClose();
        return code;
    }

    [Fact]
    public void RegisteringNeedsNoInviteCodeAndAWrongCodeIsClearedForAnotherTry()
    {
        var panel = TitleLogin.OpenTitle();
        TitleLogin.Type("user", "hunter_r");
        TitleLogin.Type("password", "abc123");
        TitleLogin.Click("newBtn");
        // newBtn only reveals the optional invite field; newBtn2 then submits the registration
        // with that field left blank.
        Assert.Contains("邀请码选填", TitleLogin.Tip);
        Assert.True(panel.inviteRoot.activeInHierarchy);
        TitleLogin.Click("newBtn2");
        TitleLogin.WaitTip("注册成功");
        Assert.False(panel.inviteRoot.activeInHierarchy);
        Assert.Equal(0, LoginCode("hunter_r"));

        // A registration with an invalid code must clear only the invite field, keep its row open
        // and create no account, so a later login gives 1101 instead of 0.
        TitleLogin.Register("hunter_r2", "abc123", "NOPE00");
        TitleLogin.WaitTip("邀请码无效");
        Assert.Equal("", panel.inviteInput.text);
        Assert.True(panel.inviteRoot.activeInHierarchy);
        Assert.Equal(1101, LoginCode("hunter_r2"));
    }

    [Fact]
    public void LoggingInEntersTheZoneFillsTheSessionAndRemembersAccountAndZone()
    {
        RegisterElsewhere("hunter_l");
        var panel = TitleLogin.OpenTitle();
        TitleLogin.EnsureHotfix();
        TitleLogin.LogIn("hunter_l", "wrong1");
        TitleLogin.WaitTip("账号或密码错误");
        Assert.True(panel.loginRoot.activeInHierarchy);
        // A rejected login must leave the game out of online mode.
        Assert.False(SaveManager.OnlineMode);

        TitleLogin.LogIn("hunter_l", "abc123");
        // A fresh account has no hero yet, so a successful login ends on the naming screen.
        TitleLogin.Pump(() => TitleLogin.Naming);
        Assert.Equal("hunter_l", NetSession.Username);
        Assert.NotEmpty(NetSession.Token);
        Assert.True(NetSession.AccountId > 0);
        // The single-zone fixture's zone has id 1, the name "1区 本机" and the server's own port.
        Assert.Equal(1, NetSession.ServerId);
        Assert.Equal("1区 本机", NetSession.ServerName);
        Assert.NotEmpty(NetSession.ResumeToken);
        Assert.Equal(m_Server.Port, NetSession.ZonePort);
        Assert.True(SaveManager.OnlineMode);
        Assert.Equal(1, PlayerPrefs.GetInt("last_zone_id"));

        // the next title fills in the account name, never the password
        panel = TitleLogin.OpenTitle();
        Assert.Equal("hunter_l", panel.accountInput.text);
        Assert.Equal("", panel.passwordInput.text);
    }

    [Fact]
    public void PickingAZoneWithAnExpiredLoginGoesBackToTheLoginForm()
    {
        var panel = TitleLogin.OpenTitle();
        // logged in, but the server has since dropped the token; the zone list is up
        NetSession.Token = "expired";
        NetSession.AccountId = 99;
        SaveManager.OnlineMode = true;
        panel.loginRoot.SetActive(false);
        panel.ServerSelectRoot.SetActive(true);
        ServerSelectLogic.NotifyZonesReady(new[] { new ZoneInfo { serverId = 1, name = "1区 本机", status = 0, host = "127.0.0.1", port = m_Server.Port } });
        var list = Game.Texts("Canvas/Panel/loginPanel/ServerSelect/ZoneList");
        Assert.Contains("请选择区服", list);
        // A list row is the zone name, four spaces, 在线 and the player count, which is 0 here
        // because nobody is in the zone.
        Assert.Contains("1区 本机    在线 0", list);

        TitleLogin.ClickAt("Canvas/Panel/loginPanel/ServerSelect/ZoneList/Zone_1");
        // Entering with the stale token is refused, and the UI must then drop the token and online
        // mode and return to the login form.
        TitleLogin.WaitTip("进入区服失败：登录已失效");
        Assert.True(panel.loginRoot.activeInHierarchy);
        Assert.False(panel.ServerSelectRoot.activeInHierarchy);
        Assert.Equal("", NetSession.Token);
        Assert.False(SaveManager.OnlineMode);
    }

    [Fact]
    public void ANewHerosNameIsCheckedByTheServerAndATakenNameAsksAgain()
    {
        RegisterElsewhere("hunter_o");
        // Another account enters the zone over a raw connection and claims the name with op 11, so
        // the name is already taken when hunter_n tries it.
        var other = TitleLogin.EnterZone(m_Server, "hunter_o");
        Assert.Equal(0, TitleLogin.Request(other, 11, new SetDisplayNameReq { name = "阿尔" }).code);
        other.ForceClose();

        RegisterElsewhere("hunter_n");
        TitleLogin.OpenTitle();
        TitleLogin.EnsureHotfix();
        TitleLogin.LogIn("hunter_n", "abc123");
        TitleLogin.Pump(() => TitleLogin.Naming);
        TitleLogin.Name("阿尔");
        TitleLogin.Pump(() => TitleLogin.NamingTip.Contains("已经被别人用了"));
        Assert.True(TitleLogin.Naming);
        // While naming, no GameManager exists yet; the game only starts once a name is accepted.
        Assert.True(GameManager.GetInstance() == null);

        TitleLogin.Name("巴特");
        TitleLogin.Pump(() => TitleLogin.InTown);
        var save = SaveManager.GetSavePlayer();
        Assert.Equal("巴特", save.nameDic["main1"]);
        // A newly named hero's save starts with these four tanks, in this order, and call_0001.
        Assert.Equal(new[] { "tank_wenshi", "tank_jipu", "tank_jiuhuche", "tank_meikawa" }, save.tanks.Select(t => t.id));
        Assert.Contains("call_0001", save.calls);
        Assert.True(SaveManager.OnlineMode);
        Assert.True(SaveManager.SaveBelongsToCurrentAccount());
    }
}

// A server of two zones: "2区 本机" on a port of its own.
public sealed class TwoZoneServerFixture : IDisposable
{
    public readonly int Zone2Port = GameServerFixture.FreePort();
    public readonly GameServerFixture Server;

    public TwoZoneServerFixture()
    {
        // Zones are separated by ';', and a port after '@' gives a zone its own port. The variable
        // is set only around the constructor and cleared even if it throws, so fixtures built
        // later do not inherit it.
        Environment.SetEnvironmentVariable("PROGRAM_ZONES", "1区 本机;2区 本机@" + Zone2Port);
        try { Server = new GameServerFixture(); }
        finally { Environment.SetEnvironmentVariable("PROGRAM_ZONES", null); }
    }

    public void Dispose() { Server.Dispose(); }
}

// Job 3 with a server of two zones: the list shows both (refresh recounts them, logout leads back to the form), the
// zone picked is the one entered, and the next login enters it at once.
public class ZoneListTests : IClassFixture<TwoZoneServerFixture>, IDisposable
{
    const string List = "Canvas/Panel/loginPanel/ServerSelect/ZoneList";
    readonly TwoZoneServerFixture m_Zones;
    readonly GameServerFixture m_Server;

    public ZoneListTests(TwoZoneServerFixture zones)
    {
        m_Zones = zones;
        m_Server = zones.Server;
        TitleLogin.Point(m_Server);
    }

    public void Dispose() { TitleLogin.Leave(); }

    [Fact]
    public void BothZonesAreListedAndThePickedOneIsEnteredAndRemembered()
    {
        TitleLogin.OpenTitle();
        TitleLogin.EnsureHotfix();
        TitleLogin.Register("hunter_z", "abc123");
        TitleLogin.WaitTip("注册成功");
        TitleLogin.LogIn("hunter_z", "abc123");
        TitleLogin.WaitTip("请选择区服");
        Assert.Contains("2区 本机    在线 0", Game.Texts(List));

        var other = TitleLogin.Connect(m_Server);
        // A second account registers and enters zone 1, so a refresh must recount that zone as 在线
        // 1.
        TitleLogin.Request(other, 1, new RegisterReq { username = "hunter_z2", password = "abc123", deviceId = "z2" });
        TitleLogin.EnterZone(m_Server, "hunter_z2");
        TitleLogin.ClickAt(List + "/Refresh");
        TitleLogin.Pump(() => Game.Texts(List).Contains("1区 本机    在线 1"));
        TitleLogin.ClickAt(List + "/Logout");
        // Logout must lead back to the login form and clear the token.
        Assert.True(TitleLogin.Panel.loginRoot.activeInHierarchy);
        Assert.Equal("", NetSession.Token);

        TitleLogin.LogIn("hunter_z", "abc123");
        TitleLogin.Pump(() => Game.Texts(List).Contains("2区 本机    在线 0"));
        TitleLogin.ClickAt(List + "/Zone_2");
        TitleLogin.Pump(() => TitleLogin.Naming);
        Assert.Equal(2, NetSession.ServerId);
        Assert.Equal(m_Zones.Zone2Port, NetSession.ZonePort);

        TitleLogin.Leave();
        // The address is pointed at the server again after Leave. The next login must reach naming
        // without a zone being clicked, entering zone 2 because it was the one picked last time.
        TitleLogin.SetAddress(m_Server.Port, "http://127.0.0.1:" + m_Server.PatchPort);
        TitleLogin.OpenTitle();
        TitleLogin.LogIn("hunter_z", "abc123");
        TitleLogin.Pump(() => TitleLogin.Naming);
        Assert.Equal(2, NetSession.ServerId);
    }
}
