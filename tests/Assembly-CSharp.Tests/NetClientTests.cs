/*
 * Each fact opens fresh loopback connections to the server fixture and checks replies one request
 * at a time. Connect and Request turn the callback-based NetClient into blocking calls:
 * GameServerFixture.Pump waits on a task and hands back its result.
 */
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using TorsaVia;
using UnityEngine;
using Xunit;

// Jobs 2, 3 and 6 (register, log in, be kicked by another login): the client's framing, op matching and error codes,
// through TorsaVia.NetClient against the game server.
public class NetClientTests : IClassFixture<GameServerFixture>
{
    readonly GameServerFixture m_Server;
    /// <summary>
    /// xUnit builds a new instance for each fact, so EngineLoop.Init runs before every test, not
    /// once per class.
    /// </summary>
    public NetClientTests(GameServerFixture server) { m_Server = server; EngineLoop.Init(); }

    NetClient Connect()
    {
        var c = new NetClient();
        Assert.True(GameServerFixture.Pump(c.ConnectAsync("127.0.0.1", m_Server.Port)));
        return c;
    }

    static NetMsg Request(NetClient c, int op, object payload)
    {
        var done = new TaskCompletionSource<NetMsg>();
        // TrySetResult means a repeated callback for the same request leaves the first reply in
        // place instead of throwing.
        c.Send(op, payload, m => done.TrySetResult(m));
        return GameServerFixture.Pump(done.Task);
    }

    [Fact]
    public void RegisterLoginAndTheCodesTheClientReadsBack()
    {
        var c = Connect();
        var reg = new RegisterReq { username = "hunter_a", password = "abc123", inviteCode = "", version = "0.1", deviceId = "dev1" };
        Assert.Equal(0, Request(c, 1, reg).code);
        // The identical request a second time shows that an already taken username gets 1001
        // rather than 0.
        Assert.Equal(1001, Request(c, 1, reg).code);
        // A different, unused name shows that an unknown invite code is what yields 1004.
        Assert.Equal(1004, Request(c, 1, new RegisterReq { username = "hunter_b", password = "abc123", inviteCode = "NOPE00", deviceId = "dev1" }).code);
        Assert.Equal(1101, Request(c, 2, new LoginReq { username = "hunter_a", password = "wrong1", version = "0.1" }).code);

        var ok = Request(c, 2, new LoginReq { username = "hunter_a", password = "abc123", version = "0.1" });
        // The reply carries the op of the request it answers, 2 here.
        Assert.Equal(2, ok.op);
        var login = JsonUtility.FromJson<LoginResult>(ok.data);
        Assert.False(string.IsNullOrEmpty(login.token));
        // A token the server never issued gets 1201 before the real token is tried.
        Assert.Equal(1201, Request(c, 6, new EnterZoneReq { token = "stale" }).code);
        var zone = JsonUtility.FromJson<EnterZoneResult>(Request(c, 6, new EnterZoneReq { token = login.token }).data);
        Assert.Equal(login.accountId, zone.accountId);
        Assert.True(zone.equipmentGrantSupported);
    }

    [Fact]
    public void ASecondLoginPushesTheFirstSessionOut()
    {
        var first = Connect();
        Assert.Equal(0, Request(first, 1, new RegisterReq { username = "hunter_k", password = "abc123", deviceId = "dev2" }).code);
        Assert.Equal(0, Request(first, 2, new LoginReq { username = "hunter_k", password = "abc123" }).code);
        var kicked = new TaskCompletionSource<NetMsg>();
        // The handler is hooked before the second device logs in, so a push arriving during that
        // login is not missed.
        first.OnServerPush += m => kicked.TrySetResult(m);

        var second = Connect();
        Assert.Equal(0, Request(second, 2, new LoginReq { username = "hunter_k", password = "abc123" }).code);
        var push = GameServerFixture.Pump(kicked.Task);
        // The first connection receives the kick as a server push with op 9001, not as a reply to
        // any request.
        Assert.Equal(9001, push.op);
    }
}
