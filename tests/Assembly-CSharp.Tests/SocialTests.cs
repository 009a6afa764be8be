using System;
using System.Collections.Generic;
using System.Linq;
using TorsaVia;
using UnityEngine;
using Xunit;

// Jobs 76-80, 40 and 59 through the hot-update DLL's own windows: the game logs in through the title (which loads the
// DLL from the patch root), the DLL adds its buttons to the game view's GnBtnPanel on entering the game, and each test
// clicks them and types into their fields as the Player does; the other player is a second device of the same server.
internal static class Hot
{
    public static void Click(string path)
    {
        // On a timeout, the exception names the path and what GameHotfixUi shows, so a failure
        // tells which window was up.
        try { Town.Settle(() => Program.Find(path) != null); }
        catch (TimeoutException) { throw new TimeoutException("nothing to click at " + path + ": " + Town.Shown("GameHotfixUi")); }
        TitleLogin.ClickAt(path);
    }

    public static void Type(string path, string text) { TitleLogin.OnMainThread(); Program.Type(path, text); }

    /// <summary>The texts the window shows, joined with "|".</summary>
    public static string Shown(string window) => Town.Shown("GameHotfixUi/" + window);

    public static void Until(string window, string text)
    {
        // The timeout message carries the window's texts at that moment.
        try { Town.Settle(() => Shown(window).Contains(text)); }
        catch (TimeoutException) { throw new TimeoutException("the window never showed \"" + text + "\": " + Shown(window)); }
    }

    /// <summary>A new hero online with the hot DLL's buttons in the game view.</summary>
    public static SavePlayer Enter(GameServerFixture server, int zone = 0)
    {
        var save = Town.OnlineNewGame(server, zone);
        // The chat button appearing shows that the DLL has added its buttons to GnBtnPanel.
        Town.Settle(() => Program.Find("Canvas/GnBtnPanel/ChatBtn") != null);
        return save;
    }

    /// <summary>The other player: another account's device, registered, logged in and in the zone (the first, or the
    /// one on that port).</summary>
    public static (NetClient, long) Other(GameServerFixture server, string user, int zonePort = 0)
    {
        var c = TitleLogin.Connect(server, zonePort);
        // Each other player registers with his own device id, "dev-" plus his name, so he is never
        // on the hero's device.
        Assert.Equal(0, TitleLogin.Request(c, 1, new RegisterReq { username = user, password = "abc123", deviceId = "dev-" + user }).code);
        // Op 1 registers, op 2 logs in, and op 6 enters the zone with the token from the login.
        var login = JsonUtility.FromJson<LoginResult>(TitleLogin.Request(c, 2, new LoginReq { username = user, password = "abc123", version = "0.1" }).data);
        var zone = JsonUtility.FromJson<EnterZoneResult>(TitleLogin.Request(c, 6, new EnterZoneReq { token = login.token }).data);
        return (c, zone.accountId);
    }

    public static NetMsg Ask(NetClient c, int op, object payload) => TitleLogin.Request(c, op, payload);
}

// Job 76: the chat window (ChatLogic, op 9/10, push 9100): a world message reaches the other player and shows in the
// window, a whisper from the other player shows as it arrives, the server's refusal (too fast) shows in the status line.
public class ChatTests : IClassFixture<GameServerFixture>, IDisposable
{
    readonly GameServerFixture m_Server;
    public ChatTests(GameServerFixture server) { m_Server = server; }
    public void Dispose() { Town.GoOffline(); }

    const string W = "GameHotfixUi/ChatWindow/Head/";

    [Fact]
    public void AWorldMessageReachesTheOtherPlayerAndAWhisperShowsAsItArrives()
    {
        var (bob, _) = Hot.Other(m_Server, "chat_bob");
        // Pushes are collected before the hero enters, so none of them is missed.
        var heard = Online.Pushes(bob, 9100);
        Hot.Enter(m_Server);
        Hot.Click("Canvas/GnBtnPanel/ChatBtn");
        Hot.Type(W + "Say/Content", "大家好");
        Hot.Click(W + "Say/Send");
        Town.Settle(() => heard.Count == 1);
        Assert.Equal((1, "大家好"), (JsonUtility.FromJson<ChatMessage>(heard[0].data).channel, JsonUtility.FromJson<ChatMessage>(heard[0].data).content));
        Hot.Until("ChatWindow", "[世界] 阿尔");
        // A second message right after the first is refused by the server as too fast.
        Hot.Type(W + "Say/Content", "再说一遍");
        Hot.Click(W + "Say/Send");
        Hot.Until("ChatWindow", "发言太快了");

        Hot.Click(W + "Channel/Whisper");
        // Channel 5 is a whisper, addressed to the hero by username.
        Assert.Equal(0, Hot.Ask(bob, 9, new ChatSendReq { channel = 5, target = NetSession.Username, content = "只告诉你" }).code);
        Hot.Until("ChatWindow", "[私聊] chat_bob→阿尔");
        Hot.Click(W + "Say/Send");
        Hot.Until("ChatWindow", "消息不能为空");
    }
}

// Jobs 76 and 31 with two zones: a 区服 message (channel 2) reaches the players of its own zone only, and each zone keeps its
// own history (op 10).
public class ZoneChatTests : IClassFixture<TwoZoneServerFixture>, IDisposable
{
    readonly TwoZoneServerFixture m_Zones;
    public ZoneChatTests(TwoZoneServerFixture zones) { m_Zones = zones; }
    public void Dispose() { Town.GoOffline(); }

    const string W = "GameHotfixUi/ChatWindow/Head/";

    [Fact]
    public void AZoneMessageStaysInItsZone()
    {
        var (bob, _) = Hot.Other(m_Zones.Server, "zone_bob");
        var (cara, _) = Hot.Other(m_Zones.Server, "zone_cara", m_Zones.Zone2Port);
        var bobHeard = Online.Pushes(bob, 9100);
        var caraHeard = Online.Pushes(cara, 9100);
        Hot.Enter(m_Zones.Server, 1);
        Hot.Click("Canvas/GnBtnPanel/ChatBtn");
        // The Zone tab sends on channel 2.
        Hot.Click(W + "Channel/Zone");
        Hot.Type(W + "Say/Content", "一区好");
        Hot.Click(W + "Say/Send");
        Town.Settle(() => bobHeard.Count == 1);
        // Cara is connected to the second zone's port, while the hero entered zone 1.
        Assert.Equal(0, Hot.Ask(cara, 9, new ChatSendReq { channel = 2, content = "二区好" }).code);
        Town.Settle(() => caraHeard.Count == 1);

        Assert.Equal("二区好", JsonUtility.FromJson<ChatMessage>(caraHeard[0].data).content);
        // Bob, in zone 1, still holds only the hero's message; cara's zone-2 message never reached
        // him.
        Assert.Single(bobHeard);
        var history = JsonUtility.FromJson<ChatHistoryResult>(Hot.Ask(cara, 10, new ChatHistoryReq { channel = 2 }).data);
        // Zone 2's history holds only its own message, not zone 1's 一区好.
        Assert.Equal(new[] { "二区好" }, history.messages.Select(m => m.content));
        Hot.Click(W + "Channel/World");   // the window keeps its channel for the next test
    }

    // Job 31 with two zones: on one map the hero of zone 1 sees the player of his zone, not the one of zone 2.
    [Fact]
    public void OnOneMapOnlyThePlayersOfOneZoneSeeEachOther()
    {
        var (dan, danId) = Hot.Other(m_Zones.Server, "zone_dan");
        var (eve, eveId) = Hot.Other(m_Zones.Server, "zone_eve", m_Zones.Zone2Port);
        Hot.Enter(m_Zones.Server, 1);
        // Both enter the hero's map with op 12. Eve, in zone 2, sees nobody there; dan, in zone 1,
        // sees the hero.
        Assert.Empty(JsonUtility.FromJson<EnterSceneResult>(Hot.Ask(eve, 12, new EnterSceneReq { locId = "主角家", x = -2.5f, y = -0.5f, dir = "Down", unitId = "main1" }).data).players);
        Assert.Single(JsonUtility.FromJson<EnterSceneResult>(Hot.Ask(dan, 12, new EnterSceneReq { locId = "主角家", x = -1.5f, y = -0.5f, dir = "Down", unitId = "main1" }).data).players);
        // Remote players appear as Remote_<accountId>.
        Town.Settle(() => GameObject.Find("Remote_" + danId) != null);
        Assert.Null(GameObject.Find("Remote_" + eveId));
    }
}

// Job 77: the friends window (ops 15-17, push 9301): the other player's application shows and is accepted with a
// click (he is told), then removed (he is told again); applying to a name nobody has is refused.
public class FriendTests : IClassFixture<GameServerFixture>, IDisposable
{
    readonly GameServerFixture m_Server;
    public FriendTests(GameServerFixture server) { m_Server = server; }
    public void Dispose() { Town.GoOffline(); }

    [Fact]
    public void AnApplicationIsAcceptedThenRemovedWithAClick()
    {
        var (bob, bobId) = Hot.Other(m_Server, "fr_bob");
        var told = Online.Pushes(bob, 9301);
        Hot.Enter(m_Server);
        Hot.Click("Canvas/GnBtnPanel/FriendBtn");
        Hot.Until("FriendWindow", "还没有好友");
        Assert.Equal(0, Hot.Ask(bob, 15, new FriendApplyReq { targetName = NetSession.Username }).code);

        Hot.Until("FriendWindow", "fr_bob（在线）申请加你为好友");
        // A friend's row is named F<accountId>.
        Hot.Click("GameHotfixUi/FriendWindow/List/F" + bobId + "/Accept");
        Hot.Until("FriendWindow", "fr_bob（在线）好友");
        Town.Settle(() => told.Count == 1);
        // The accept is pushed to bob as action 2 and the removal as action 4.
        Assert.Equal(2, JsonUtility.FromJson<FriendPushMsg>(told[0].data).action);

        Hot.Click("GameHotfixUi/FriendWindow/List/F" + bobId + "/Remove");
        Hot.Until("FriendWindow", "还没有好友");
        Town.Settle(() => told.Count == 2);
        Assert.Equal(4, JsonUtility.FromJson<FriendPushMsg>(told[1].data).action);

        Hot.Type("GameHotfixUi/FriendWindow/Head/Apply/Name", "nobody_here");
        Hot.Click("GameHotfixUi/FriendWindow/Head/Apply/Send");
        Hot.Until("FriendWindow", "找不到该玩家");
    }
}

// Job 78: the party window (ops 23-28, push 9401): the other player's invitation is answered with a click, the
// party shows both; once he hands over the lead the hero kicks him, which ends the party; the hero's own invitation
// reaches him.
public class PartyTests : IClassFixture<GameServerFixture>, IDisposable
{
    readonly GameServerFixture m_Server;
    public PartyTests(GameServerFixture server) { m_Server = server; }
    public void Dispose() { Town.GoOffline(); }

    [Fact]
    public void AnInvitationIsAcceptedTheLeadHandedOverAndTheMateKicked()
    {
        var (bob, bobId) = Hot.Other(m_Server, "pt_bob");
        var told = Online.Pushes(bob, 9401);
        Hot.Enter(m_Server);
        // The hero's account id is read here because bob's op 28 hands the lead to it.
        long me = NetSession.AccountId;
        Assert.Equal(0, Hot.Ask(bob, 23, new TeamInviteReq { targetName = NetSession.Username }).code);
        Hot.Click("Canvas/GnBtnPanel/TeamBtn");
        Hot.Until("TeamWindow", "pt_bob 邀请你加入队伍");
        Hot.Click("GameHotfixUi/TeamWindow/List/Invitation/Accept");
        Hot.Until("TeamWindow", "[队长] pt_bob");
        Town.Settle(() => TeamBattleClient.TeamMateCount == 1);

        // Op 28 takes the new leader's accountId as its payload.
        Assert.Equal(0, Hot.Ask(bob, 28, "{\"accountId\":" + me + "}").code);
        Hot.Until("TeamWindow", "[队长] 阿尔");
        Hot.Click("GameHotfixUi/TeamWindow/List/M" + bobId + "/Kick");
        Hot.Until("TeamWindow", "你不在队伍中");
        // Being kicked reaches bob as action 6; earlier pushes may also be in the list.
        Town.Settle(() => told.Any(m => JsonUtility.FromJson<TeamPushMsg>(m.data).action == 6));

        Hot.Type("GameHotfixUi/TeamWindow/Head/Invite/Name", "pt_bob");
        Hot.Click("GameHotfixUi/TeamWindow/Head/Invite/Send");
        // Exactly one invitation push (action 1) shows that the hero's own invite reached bob.
        Town.Settle(() => told.Count(m => JsonUtility.FromJson<TeamPushMsg>(m.data).action == 1) == 1);
    }
}

// Job 80: the mail window (ops 35-38, push 9303). Two sales to an NPC mail their proceeds; one is claimed with its own
// button, the other with 一键领取 (both through MailFeature's checkpointed claim): the gold goes into the save once
// each; then the claimed mail is deleted.
public class MailTests : IClassFixture<GameServerFixture>, IDisposable
{
    readonly GameServerFixture m_Server;
    public MailTests(GameServerFixture server) { m_Server = server; }
    public void Dispose() { Town.GoOffline(); }

    static void SellToNpc(string reqId)
    {
        // Kind 1 with biz 1 sells one tt_0003 to the NPC; the two sales use different reqIds,
        // sell-1 and sell-2.
        var sell = new NpcTradeClient.TradeReq { kind = 1, biz = 1, reqId = reqId,
            items = new List<NpcTradeClient.TradeItem> { new NpcTradeClient.TradeItem { id = "tt_0003", num = 1 } } };
        Assert.Equal(0, GameServerFixture.Pump(NetManager.Instance.RequestAsync(57, sell)).code);
    }

    [Fact]
    public void TheProceedsAreClaimedIntoTheSaveOnceThenDeleted()
    {
        var save = Hot.Enter(m_Server);
        int gold = save.gold;
        SellToNpc("sell-1");
        Hot.Click("Canvas/GnBtnPanel/MailBtn");
        Hot.Until("MailWindow", "未领取 1 封");
        // The mail's id comes from op 35, because the row to click is named M<id>.
        long id = JsonUtility.FromJson<MailListResult>(GameServerFixture.Pump(NetManager.Instance.RequestAsync(35, new MailListReq { page = 1, size = 5 })).data).list[0].id;
        Hot.Click("GameHotfixUi/MailWindow/List/M" + id + "/Claim");
        Hot.Until("MailWindow", "未领取 0 封");
        // One sale mails 200 gold; after both claims the save holds gold + 400. It would be 600 if
        // a mail were credited twice.
        Assert.Equal(gold + 200, save.gold);
        Assert.Contains("已领取", Hot.Shown("MailWindow"));

        SellToNpc("sell-2");
        Hot.Until("MailWindow", "未领取 1 封");
        Hot.Click("GameHotfixUi/MailWindow/Head/Actions/ClaimAll");
        Hot.Until("MailWindow", "已全部领取");
        Assert.Equal(gold + 400, save.gold);
        Hot.Click("GameHotfixUi/MailWindow/Head/Actions/Delete");
        Hot.Until("MailWindow", "共 0 封");
    }
}

// Job 79: the market window (ops 18-22, 34, push 9302; the changes through MailFeature's checkpointed commit): the
// other player's piece is bought into the bag for diamonds; a piece from the bag is listed for diamonds (5% fee), the
// other player buys it and the hero claims the price.
public class MarketTests : IClassFixture<RichServerFixture>, IDisposable
{
    readonly GameServerFixture m_Server;
    public MarketTests(RichServerFixture rich) { m_Server = rich.Server; }
    public void Dispose() { Town.GoOffline(); }

    const string W = "GameHotfixUi/MarketWindow/";

    [Fact]
    public void APieceIsBoughtAnotherSoldAndItsPriceClaimed()
    {
        var (bob, _) = Hot.Other(m_Server, "mk_bob");
        // The item JSON is embedded as a quoted string inside the listing JSON.
        string camp = JsonUtility.ToJson(new ItemInstance("tt_0003", 1, false, 0, 0));
        // Bob lists the piece at price 50 in currency 1, which the window shows as 钻石.
        var listed = Hot.Ask(bob, 19, "{\"itemJson\":" + Newtonsoft.Json.JsonConvert.ToString(camp) + ",\"itemName\":\"露营装备\",\"category\":3,\"price\":50,\"currency\":1}");
        Assert.Equal(0, listed.code);
        long bobsId = (long)Newtonsoft.Json.Linq.JObject.Parse(listed.data)["id"];
        var save = Hot.Enter(m_Server);
        int before = save.items.Count(i => i.id == "tt_0003");

        Hot.Click("Canvas/GnBtnPanel/MarketBtn");
        Hot.Until("MarketWindow", "露营装备｜50 钻石｜卖家 mk_bob");
        Hot.Click(W + "List/L" + bobsId + "/Buy");
        Hot.Until("MarketWindow", "已买下");
        Assert.Equal(before + 1, save.items.Count(i => i.id == "tt_0003"));

        Hot.Click(W + "Head/Tabs/Sell");
        Hot.Type(W + "Head/Price/Amount", "300");
        Hot.Click(W + "Head/Price/Currency");
        // A bag row is named I<index>; the last tt_0003 in the bag is the one listed.
        Hot.Click(W + "List/I" + save.items.FindLastIndex(i => i.id == "tt_0003") + "/Sell");
        Hot.Until("MarketWindow", "已上架「露营装备」");
        Assert.Equal(before, save.items.Count(i => i.id == "tt_0003"));
        // 1000 − 50 paid to bob − 15 fee (5% of 300) = 935 diamonds.
        Hot.Until("MarketWindow", "钻石 " + (1000 - 50 - 15));

        var mine = Newtonsoft.Json.Linq.JObject.Parse(Hot.Ask(bob, 18, new MarketListReq { page = 1, size = 10, keyword = "露营" }).data)["list"].Single();
        Assert.Equal(0, Hot.Ask(bob, 21, "{\"id\":" + (long)mine["id"] + "}").code);
        Hot.Until("MarketWindow", "待领货款：金币 0 钻石 300");
        Hot.Click(W + "Head/Wallet/Claim");
        Hot.Until("MarketWindow", "货款已领取");
        // 935 + 300 claimed = 1235, and nothing is left to claim.
        Hot.Until("MarketWindow", "钻石 " + (1000 - 50 - 15 + 300) + "｜待领货款：金币 0 钻石 0");
    }
}

// Job 40: the arena window (ladder ops 2704/2705, then HunterArenaPreview's online rounds 2701-2703): opening it
// registers the hero's team; 开始排位 matches him with the other player's registered team and the fight runs round by
// round on the server until it settles, each round counted (开始排位 pressed meanwhile is refused without using a
// match): the window then shows the result against him and one match less today. The
// other player, starting match after match (each unfinished one forfeited), is refused after the day's 20.
public class ArenaTests : IClassFixture<GameServerFixture>, IDisposable
{
    readonly GameServerFixture m_Server;
    public ArenaTests(GameServerFixture server) { m_Server = server; }
    public void Dispose() { Town.GoOffline(); }

    [Fact]
    public void ALadderMatchAgainstTheOtherPlayersTeamIsFoughtAndSettled()
    {
        var (bob, _) = Hot.Other(m_Server, "ar_bob");
        var save = Hot.Enter(m_Server);
        // The same payload, the hero's team snapshot as a string with tactic 0, serves both to
        // register (2704) and to start (2705).
        var team = "{\"team\":{\"snapshot\":" + Newtonsoft.Json.JsonConvert.ToString(CloudSaveManager.SerializeTeamSnapshot(save)) + ",\"tactic\":0}}";
        // Bob registers the hero's snapshot as his own team, so the ladder has an opponent to
        // match.
        Assert.Equal(0, Hot.Ask(bob, 2704, team).code);
        Hot.Click("Canvas/GnBtnPanel/ArenaBtn");
        // A newly registered hero starts with 800 points and 20 of 20 matches.
        Hot.Until("ArenaWindow", "积分 800｜今日剩余 20/20 场");
        Hot.Click("GameHotfixUi/ArenaWindow/Head/Actions/Start");
        var gm = GameManager.GetInstance();
        Town.Settle(() => gm.BattleSceneBusy());
        var rounds = new List<int>();
        bool pressed = false;
        var sw = System.Diagnostics.Stopwatch.StartNew();
        // Capped at 90 seconds; each pass records a new turn number, presses Z to advance, and
        // waits 300 ms.
        while (gm.BattleSceneBusy() && sw.Elapsed.TotalSeconds < 90)
        {
            var battle = BattleManager.GetInstance();
            if (battle != null && !rounds.Contains(battle.turnNum)) rounds.Add(battle.turnNum);
            if (BattleMsgPanel.LastMsg.StartsWith("竞技场：") && !pressed)
            {
                // the result is still on screen: another match cannot start and costs none of the day's 20
                Hot.Click("Canvas/GnBtnPanel/ArenaBtn");
                Hot.Click("GameHotfixUi/ArenaWindow/Head/Actions/Start");
                Hot.Until("ArenaWindow", "现在不能开战");
                Hot.Click("GameHotfixUi/ArenaWindow/Head/Title/Close");
                pressed = true;
            }
            InputDevice.PressKey(KeyCode.Z);
            var pause = System.Diagnostics.Stopwatch.StartNew();
            Town.Settle(() => pause.ElapsedMilliseconds > 300);
        }
        Assert.True(pressed);
        Assert.False(gm.BattleSceneBusy());
        Assert.True(rounds.Count > 2);
        // The turns were counted without a gap, for example 1, 2, 3, 4.
        Assert.Equal(Enumerable.Range(rounds[0], rounds.Count), rounds);
        // The settled fight left the same save object in place.
        Assert.Same(save, SaveManager.GetSavePlayer());
        // a new match forfeits an unfinished one: the refused start left none
        Assert.Equal(0, GameServerFixture.Pump(NetManager.Instance.RequestAsync(2705, team)).code);
        // Op 2704 reports 19 remaining: only the settled match used one of the day's 20.
        Assert.Equal(19, (int)Newtonsoft.Json.Linq.JObject.Parse(GameServerFixture.Pump(NetManager.Instance.RequestAsync(2704, team)).data)["remaining"]);
        Hot.Click("Canvas/GnBtnPanel/ArenaBtn");
        Hot.Until("ArenaWindow", "今日剩余 19/20 场");
        Assert.Contains("上一场：对 ar_bob", Hot.Shown("ArenaWindow"));

        // Bob starts 20 matches in a row, each forfeiting the one before; the 21st is refused with
        // code 2700.
        for (int i = 0; i < 20; i++) Assert.Equal(0, Hot.Ask(bob, 2705, team).code);
        var refused = Hot.Ask(bob, 2705, team);
        Assert.Equal((2700, "今日 20 场排位已打完"), (refused.code, refused.msg));
    }
}
