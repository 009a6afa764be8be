using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TorsaVia;
using UnityEngine;
using Xunit;

// The game online as LoginPanel leaves it after entering a zone: NetManager connected to the test server, the session
// (NetSession), the save bound to the account (SaveManager.EnterOnlineCloud). The world-boss feature stays off so that
// it does not talk to the server on its own while a test runs.
file static class Online
{
    public static (long id, SavePlayer save) Enter(WorldBossServer server, string name)
    {
        var save = Game.NewGame();
        var net = NetManager.Instance;
        net.GetComponent<TorsaVia.WorldBoss.WorldBossFeature>().enabled = false;
        Assert.True(WorldBossServer.Run(net.ConnectToZoneAsync("127.0.0.1", server.Server.Port)));
        Assert.Equal(0, Ask(1, new RegisterReq { username = name, password = "abc123", deviceId = "dev-" + name }).code);
        var login = JsonUtility.FromJson<LoginResult>(Ask(2, new LoginReq { username = name, password = "abc123" }).data);
        var zone = JsonUtility.FromJson<EnterZoneResult>(Ask(6, new EnterZoneReq { token = login.token }).data);
        NetSession.Username = name; NetSession.Token = login.token; NetSession.AccountId = zone.accountId;
        NetSession.ServerId = zone.serverId; NetSession.ResumeToken = zone.resumeToken;
        SaveManager.BindOnlineAccount(zone.accountId);
        CloudSaveManager.ResetSessionState();
        SaveManager.EnterOnlineCloud(save);
        return (zone.accountId, save);
    }

    public static NetMsg Ask(int op, object payload) { return WorldBossServer.Run(NetManager.Instance.RequestAsync(op, payload)); }

    public static void Leave()
    {
        var net = NetManager.Instance;
        if (net.Connected) WorldBossServer.Run(net.Client.DisconnectAsync().ContinueWith(t => 0));
        SaveManager.OnlineMode = false;
        NetSession.Reset();
        net.GetComponent<TorsaVia.WorldBoss.WorldBossFeature>().enabled = true;
    }

    /// <summary>Runs frames (and waits for the server) until the condition holds.</summary>
    public static void Settle(Func<bool> done, int ms = 5000)
    {
        var sw = System.Diagnostics.Stopwatch.StartNew();
        while (!done() && sw.ElapsedMilliseconds < ms) { Program.Frame(); System.Threading.Thread.Sleep(2); }
        Assert.True(done());
    }

    /// <summary>The pushes a plain client gets with the given op.</summary>
    public static List<NetMsg> Pushes(NetClient c, int op)
    {
        var list = new List<NetMsg>();
        c.OnServerPush += m => { if (m.op == op) lock (list) list.Add(m); };
        return list;
    }
}

// Job 76: chat through ChatLogic.SendMessage (op 9) between the game and a second player: a world message reaches
// both (push 9100 → ChatLogic.OnMessage), a whisper reaches only the two, the history (op 10) keeps world messages;
// the client refuses empty, over-long and closed-channel messages, and the server's codes come back as errors
// (1303 longer than 100, 1307 faster than one a second, 1304 whisper to someone offline).
public class ChatTests : IClassFixture<WorldBossServer>
{
    readonly WorldBossServer m_Server;
    public ChatTests(WorldBossServer server) { m_Server = server; }

    [Fact]
    public void MessagesReachTheOtherPlayerAndTheRulesComeBackAsErrors()
    {
        var (other, otherId) = m_Server.Hunter("chat_bob");
        var heard = Online.Pushes(other, 9100);
        var mine = new List<ChatMessage>();
        var errors = new List<string>();
        var history = new List<ChatMessage>();
        Action<ChatMessage> onMessage = m => mine.Add(m);
        Action<string> onError = e => errors.Add(e);
        Action<int, List<ChatMessage>> onHistory = (ch, list) => history.AddRange(list);
        ChatLogic.OnMessage += onMessage; ChatLogic.OnError += onError; ChatLogic.OnHistory += onHistory;
        try
        {
            Online.Enter(m_Server, "chat_al");
            ChatLogic.SendMessage(1, "  大家好  ");
            Online.Settle(() => mine.Count == 1 && heard.Count == 1);
            Assert.Equal("大家好", mine[0].content);
            Assert.Equal("chat_al", mine[0].fromName);
            Assert.Equal("大家好", JsonUtility.FromJson<ChatMessage>(heard[0].data).content);

            ChatLogic.SendMessage(1, "再说一遍");
            Online.Settle(() => errors.Count == 1);
            Assert.Equal("发言太快了", errors[0]);
            ChatLogic.SendMessage(2, new string('长', 150));
            Online.Settle(() => errors.Count == 2);
            Assert.Equal("消息太长了", errors[1]);
            ChatLogic.SendMessage(1, new string('长', 201));
            ChatLogic.SendMessage(1, "   ");
            ChatLogic.SendMessage(3, "队伍里有人吗");
            ChatLogic.SendMessage(5, "悄悄话");
            Assert.Equal(new[] { "消息过长（上限 200 字）", "消息不能为空", "队伍/军团频道将在对应系统上线后开放", "请选择或输入私聊对象的名字" }, errors.Skip(2));

            System.Threading.Thread.Sleep(1000);
            ChatLogic.SendMessage(5, "只告诉你", "chat_bob");
            Online.Settle(() => mine.Count == 2 && heard.Count == 2);
            Assert.Equal("chat_bob", mine[1].toName);
            Assert.Equal(5, JsonUtility.FromJson<ChatMessage>(heard[1].data).channel);
            System.Threading.Thread.Sleep(1000);
            ChatLogic.SendMessage(5, "在吗", "nobody_here");
            Online.Settle(() => errors.Count == 7);
            Assert.Equal("对方不在线", errors[6]);

            ChatLogic.RequestHistory(1);
            Online.Settle(() => history.Count > 0);
            Assert.Equal(new[] { "大家好" }, history.Select(m => m.content));
        }
        finally
        {
            ChatLogic.OnMessage -= onMessage; ChatLogic.OnError -= onError; ChatLogic.OnHistory -= onHistory;
            Online.Leave();
        }
    }
}
