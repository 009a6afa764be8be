using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TorsaVia;
using UnityEngine;
using Xunit;

// Job 76: chat through ChatLogic.SendMessage (op 9) between the game and a second player: a world message reaches
// both (push 9100 → ChatLogic.OnMessage), a whisper reaches only the two, the history (op 10) keeps world messages;
// the client refuses empty, over-long and closed-channel messages, and the server's codes come back as errors
// (1307 faster than one a second, 1304 whisper to someone offline).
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
            ChatLogic.SendMessage(1, new string('长', 201));
            ChatLogic.SendMessage(1, "   ");
            ChatLogic.SendMessage(3, "队伍里有人吗");
            ChatLogic.SendMessage(5, "悄悄话");
            Assert.Equal(new[] { "消息过长（上限 200 字）", "消息不能为空", "队伍/军团频道将在对应系统上线后开放", "请选择或输入私聊对象的名字" }, errors.Skip(1));

            System.Threading.Thread.Sleep(1000);
            ChatLogic.SendMessage(5, "只告诉你", "chat_bob");
            Online.Settle(() => mine.Count == 2 && heard.Count == 2);
            Assert.Equal("chat_bob", mine[1].toName);
            Assert.Equal(5, JsonUtility.FromJson<ChatMessage>(heard[1].data).channel);
            System.Threading.Thread.Sleep(1000);
            ChatLogic.SendMessage(5, "在吗", "nobody_here");
            Online.Settle(() => errors.Count == 6);
            Assert.Equal("对方不在线", errors[5]);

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

// Job 77: friends (ops 15-17, push 9301, FriendApplyReq / FriendHandleReq / FriendListResult): an application shows
// on both sides and is pushed to the other, accepting makes both friends (online), removing ends it for both; a second
// application (1311) and an unknown name (1310) are refused, and two players asking each other are friends at once.
public class FriendTests : IClassFixture<WorldBossServer>
{
    readonly WorldBossServer m_Server;
    public FriendTests(WorldBossServer server) { m_Server = server; }

    static NetMsg Ask(NetClient c, int op, object payload) { return WorldBossServer.Request(c, op, payload); }
    static FriendDto[] List(NetClient c) { return JsonUtility.FromJson<FriendListResult>(Ask(c, 16, "{}").data).list; }

    [Fact]
    public void AnApplicationAcceptedMakesFriendsOnBothSidesUntilRemoved()
    {
        var (al, alId) = m_Server.Hunter("fr_al");
        var (bo, boId) = m_Server.Hunter("fr_bo");
        var toBo = Online.Pushes(bo, 9301);
        var toAl = Online.Pushes(al, 9301);

        Assert.Equal(0, Ask(al, 15, new FriendApplyReq { targetName = "fr_bo" }).code);
        Online.Settle(() => toBo.Count == 1);
        var asked = JsonUtility.FromJson<FriendPushMsg>(toBo[0].data);
        Assert.Equal(1, asked.action);
        Assert.Equal(alId, asked.friend.accountId);
        Assert.Equal(2, List(bo).Single().type);
        Assert.Equal(3, List(al).Single().type);
        Assert.Equal(1311, Ask(al, 15, new FriendApplyReq { targetName = "fr_bo" }).code);
        Assert.Equal(1310, Ask(al, 15, new FriendApplyReq { targetName = "nobody_here" }).code);

        Assert.Equal(0, Ask(bo, 17, new FriendHandleReq { action = 1, targetId = alId }).code);
        Online.Settle(() => toAl.Count == 1);
        Assert.Equal(2, JsonUtility.FromJson<FriendPushMsg>(toAl[0].data).action);
        var friend = List(al).Single();
        Assert.Equal((boId, 1, "在线"), (friend.accountId, friend.type, friend.online));
        Assert.Equal(1311, Ask(bo, 15, new FriendApplyReq { targetName = "fr_al" }).code);

        Assert.Equal(0, Ask(al, 17, new FriendHandleReq { action = 3, targetId = boId }).code);
        Online.Settle(() => toBo.Count == 2);
        Assert.Equal(4, JsonUtility.FromJson<FriendPushMsg>(toBo[1].data).action);
        Assert.Empty(List(al));
        Assert.Empty(List(bo));
        Assert.Equal(1310, Ask(bo, 17, new FriendHandleReq { action = 1, targetId = alId }).code);

        Ask(bo, 15, new FriendApplyReq { targetName = "fr_al" });
        Ask(al, 15, new FriendApplyReq { targetName = "fr_bo" });
        Assert.Equal(1, List(al).Single().type);
        Assert.Equal(1, List(bo).Single().type);
    }
}

// Job 78: parties (ops 23-28, push 9401, TeamStateResult): an invitation accepted makes a party of two led by the
// inviter; leadership moves with a transfer, only the leader invites or kicks, and a kicked member is out of it.
public class PartyTests : IClassFixture<WorldBossServer>
{
    readonly WorldBossServer m_Server;
    public PartyTests(WorldBossServer server) { m_Server = server; }

    static NetMsg Ask(NetClient c, int op, object payload) { return WorldBossServer.Request(c, op, payload); }
    static TeamStateResult State(NetClient c) { return JsonUtility.FromJson<TeamStateResult>(Ask(c, 26, "{}").data); }
    static string Member(long id) { return "{\"accountId\":" + id + "}"; }

    [Fact]
    public void InvitedPlayersJoinThenLeadershipMovesAndTheOldLeaderIsKicked()
    {
        var (al, alId) = m_Server.Hunter("pt_al");
        var (bo, boId) = m_Server.Hunter("pt_bo");
        var (cy, cyId) = m_Server.Hunter("pt_cy");
        var toAl = Online.Pushes(al, 9401);
        var toBo = Online.Pushes(bo, 9401);
        var toCy = Online.Pushes(cy, 9401);
        Assert.Equal(1305, Ask(al, 23, new TeamInviteReq { targetName = "pt_al" }).code);
        Assert.Equal(1304, Ask(al, 23, new TeamInviteReq { targetName = "nobody_here" }).code);

        Assert.Equal(0, Ask(al, 23, new TeamInviteReq { targetName = "pt_bo" }).code);
        Online.Settle(() => toBo.Count == 1);
        var invite = JsonUtility.FromJson<TeamPushMsg>(toBo[0].data);
        Assert.Equal(1, invite.action);
        Assert.Equal(0, Ask(bo, 24, new TeamRespondReq { teamId = invite.teamId, accept = true }).code);
        Assert.Equal(1301, Ask(bo, 24, new TeamRespondReq { teamId = invite.teamId, accept = true }).code);
        Online.Settle(() => Actions(toAl).Contains(2));
        Assert.Equal(1301, Ask(bo, 23, new TeamInviteReq { targetName = "pt_cy" }).code);
        Assert.Equal(0, Ask(al, 23, new TeamInviteReq { targetName = "pt_cy" }).code);
        Online.Settle(() => toCy.Count == 1);
        Assert.Equal(0, Ask(cy, 24, new TeamRespondReq { teamId = invite.teamId, accept = true }).code);
        var team = State(bo);
        Assert.Equal(invite.teamId, team.teamId);
        Assert.Equal(new[] { alId, boId, cyId }, team.members.Select(m => m.accountId).OrderBy(x => x));
        Assert.Equal(alId, team.members.Single(m => m.isLeader == 1).accountId);

        Assert.Equal(0, Ask(al, 28, Member(boId)).code);
        Online.Settle(() => Actions(toCy).Contains(5));
        Assert.Equal(boId, State(cy).members.Single(m => m.isLeader == 1).accountId);
        Assert.Equal(1301, Ask(al, 27, Member(cyId)).code);
        Assert.Equal(1310, Ask(bo, 27, Member(boId)).code);
        Assert.Equal(0, Ask(bo, 27, Member(alId)).code);
        Online.Settle(() => Actions(toAl).Contains(4));
        Assert.Equal(0, State(al).teamId);
        Assert.Equal(2, State(cy).members.Length);

        Assert.Equal(0, Ask(bo, 25, "{}").code);
        Online.Settle(() => Actions(toCy).Contains(6));
        Assert.Equal(0, State(cy).teamId);
    }

    static List<int> Actions(List<NetMsg> pushes) { lock (pushes) return pushes.Select(m => JsonUtility.FromJson<TeamPushMsg>(m.data).action).ToList(); }
}

// Job 79: the players' market (ops 18-21, 34, push 9302): a piece listed for diamonds costs a 5% fee, shows in the
// list and the keyword search (MarketListReq), is bought at its price by another player (the seller is told by push
// and the price waits in the seller's market wallet until claimed); a sold piece cannot be bought again (1321).
public class MarketTests : IClassFixture<WorldBossServer>
{
    readonly WorldBossServer m_Server;
    public MarketTests(WorldBossServer server) { m_Server = server; }

    static Newtonsoft.Json.Linq.JObject Ask(NetClient c, int op, object payload, int code = 0)
    {
        var r = WorldBossServer.Request(c, op, payload);
        Assert.True(code == r.code, op + ": " + r.code + " " + r.msg);
        return string.IsNullOrEmpty(r.data) ? null : Newtonsoft.Json.Linq.JObject.Parse(r.data);
    }

    static string Sell(string itemJson, long price, int currency)
    {
        return new Newtonsoft.Json.Linq.JObject { ["itemJson"] = itemJson, ["itemName"] = "露营用具", ["itemColor"] = 0, ["category"] = 3,
            ["price"] = price, ["currency"] = currency }.ToString();
    }

    static string Id(long id) { return "{\"id\":" + id + "}"; }

    [Fact]
    public void APieceListedForDiamondsIsBoughtAndItsPriceClaimed()
    {
        Game.NewGame();
        var (al, _) = m_Server.Hunter("mk_al");
        var (bo, _) = m_Server.Hunter("mk_bo");
        var sold = Online.Pushes(al, 9302);
        string item = JsonUtility.ToJson(new ItemInstance("tt_0003", 1, false, 0, 0));

        Ask(al, 19, Sell(item, 0, 1), 1301);
        Ask(al, 19, Sell(item, 300, 0), 1322);
        var listed = Ask(al, 19, Sell(item, 300, 1));
        Assert.Equal(15, (long)listed["fee"]);
        Assert.Equal(200000 - 15, (long)Ask(al, 22, "{}")["diamond"]);

        var found = Ask(bo, 18, new MarketListReq { page = 1, size = 10, keyword = "露营" });
        var row = JsonUtility.FromJson<MarketItemDto>(found["list"].Single().ToString());
        Assert.Equal(((long)listed["id"], 300L, 1, "mk_al"), (row.id, row.price, row.currency, row.sellerName));
        Assert.Empty(Ask(bo, 18, new MarketListReq { page = 1, size = 10, keyword = "战车" })["list"]);
        Ask(bo, 18, new MarketListReq { page = 1, size = 10, keyword = new string('长', 21) }, 1323);
        Ask(al, 21, Id(row.id), 1301);

        var bought = Ask(bo, 21, Id(row.id));
        Assert.Equal("tt_0003", JsonUtility.FromJson<ItemInstance>((string)bought["itemJson"]).id);
        Assert.Equal(200000 - 300, (long)Ask(bo, 22, "{}")["diamond"]);
        Ask(bo, 21, Id(row.id), 1321);
        Ask(bo, 21, Id(9999), 1320);
        Online.Settle(() => sold.Count == 1);
        Assert.Equal(300, (long)Newtonsoft.Json.Linq.JObject.Parse(sold[0].data)["price"]);

        Assert.Equal(300, (long)Ask(al, 22, "{}")["marketDiamond"]);
        Ask(al, 34, Id(0));
        var wallet = Ask(al, 22, "{}");
        Assert.Equal((0L, 200000L - 15 + 300), ((long)wallet["marketDiamond"], (long)wallet["diamond"]));
        Ask(al, 34, Id(0), 1301);
    }
}

// Job 80: mail (ops 35-38, push 9303). A sale to an NPC mails its proceeds; the list shows the unclaimed mail, and the
// hot-update DLL's MailFeature.Claim (served by the patch root, run through ILRuntime as the epilogue's gift chest runs
// it) claims it with a checkpoint of the save: the gold goes into the save once, a second claim fails; claimed mail is
// deleted by op 38.
public class MailTests : IClassFixture<WorldBossServer>
{
    readonly WorldBossServer m_Server;
    public MailTests(WorldBossServer server) { m_Server = server; }

    static MailListResult List() { return JsonUtility.FromJson<MailListResult>(Online.Ask(35, new MailListReq { page = 1, size = 20 }).data); }

    [Fact]
    public void TheProceedsMailIsClaimedIntoTheSaveOnceThroughTheHotDll()
    {
        var domain = Online.HotDomain(m_Server);
        var (_, save) = Online.Enter(m_Server, "ml_al");
        try
        {
            var sell = new NpcTradeClient.TradeReq { kind = 1, biz = 1, reqId = "sell-1",
                items = new List<NpcTradeClient.TradeItem> { new NpcTradeClient.TradeItem { id = "tt_0003", num = 1 } } };
            Assert.Equal(0, Online.Ask(57, sell).code);
            var box = List();
            var mail = box.list.Single();
            Assert.Equal(("NPC 收购款", false, 1), (mail.title, mail.claimed, box.unclaimed));

            int gold = save.gold;
            Assert.True(Online.Claim(domain, mail.id));
            Assert.Equal(gold + 200, save.gold);
            box = List();
            Assert.True(box.list.Single().claimed);
            Assert.Equal(0, box.unclaimed);
            Assert.False(Online.Claim(domain, mail.id));
            Assert.Equal(gold + 200, save.gold);

            Assert.Equal(0, Online.Ask(38, "{}").code);
            Assert.Empty(List().list);
        }
        finally { Online.Leave(); }
    }
}
