using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TorsaVia;
using TorsaVia.WorldBoss;
using UnityEngine;
using Xunit;

/// <summary>The game server with the event 断章之影 four days into its campaign (the hunt, phase two, is on), so the
/// world-boss tests do not depend on today's date; new accounts start with diamonds for the shops and the lottery.</summary>
public class WorldBossServer : IDisposable
{
    public readonly GameServerFixture Server;
    /// <summary>
    /// Numbers the default names hunter1, hunter2, … so each call on one server makes a new
    /// account.
    /// </summary>
    int m_Accounts;

    public WorldBossServer() : this(3500000) { }

    protected WorldBossServer(long bossHp)
    {
        // The anchor lies 4 × 86400 = 345600 s before now, putting the campaign on its fourth day
        // whenever the tests run.
        var settings = new[] { ("PROGRAM_WB_ANCHOR", (DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 4 * 86400).ToString()),
            ("PROGRAM_START_DIAMONDS", "200000"), ("PROGRAM_WB_BOSS_HP", bossHp.ToString()) };
        foreach (var (k, v) in settings) Environment.SetEnvironmentVariable(k, v);
        // The settings are read while the server is built and cleared in finally, even on failure,
        // so later fixtures start from the defaults.
        try { Server = new GameServerFixture(); }
        finally { foreach (var (k, _) in settings) Environment.SetEnvironmentVariable(k, null); }
        // Installed here so the fixture's own awaits resume on the engine's main thread.
        UseMainContext();
    }

    /// <summary>Runs this thread's continuations on the engine's main-thread context.</summary>
    public static void UseMainContext()
    {
        EngineLoop.Init();
    }

    /// <summary>A new account (or, not registered again, an earlier one) logged in and in the zone, as LoginPanel leaves it (ops 1, 2, 6).</summary>
    public (NetClient net, long id) Hunter(string name = null, bool register = true)
    {
        name = name ?? "hunter" + (++m_Accounts);
        var c = new NetClient();
        Assert.True(GameServerFixture.Pump(c.ConnectAsync("127.0.0.1", Server.Port)));
        // register: false logs in an account made earlier on this server, as after a restart.
        if (register) Assert.Equal(0, Request(c, 1, new RegisterReq { username = name, password = "abc123", deviceId = "dev-" + name }).code);
        var login = JsonUtility.FromJson<LoginResult>(Request(c, 2, new LoginReq { username = name, password = "abc123" }).data);
        var zone = JsonUtility.FromJson<EnterZoneResult>(Request(c, 6, new EnterZoneReq { token = login.token }).data);
        return (c, zone.accountId);
    }

    public static NetMsg Request(NetClient c, int op, object payload)
    {
        var done = new TaskCompletionSource<NetMsg>();
        // TrySetResult: a second answer to the same request is ignored instead of throwing.
        c.Send(op, payload, m => done.TrySetResult(m));
        // Pump runs the loop until the answer comes.
        return GameServerFixture.Pump(done.Task);
    }

    /// <summary>The world-boss client over the connection, as WorldBossFeature makes it over NetManager.</summary>
    /// <summary>The world-boss client over the game's NetManager, as WorldBossFeature makes it online.</summary>
    public static WorldBossClient Client(NetManager manager) =>
        new WorldBossClient((op, json) => manager.RequestAsync(op, json, 8000), manager.Client);

    public static WorldBossClient Client(NetClient c)
    {
        // Unlike the NetManager client, no timeout is set on the request.
        return new WorldBossClient((op, json) =>
        {
            var done = new TaskCompletionSource<NetMsg>();
            c.Send(op, json, m => done.TrySetResult(m));
            return done.Task;
        }, c);
    }

    public static T Run<T>(Task<T> task) { return GameServerFixture.Pump(task); }

    /// <summary>The WbException the call ends with (the client's own codes are negative, the server's positive).</summary>
    public static WbException Fails(Func<Task> call)
    {
        var task = call();
        // Waits on the continuation so Pump does not rethrow the failure; the exception is read
        // from the task itself.
        GameServerFixture.Pump(task.ContinueWith(t => t));
        // GetBaseException unwraps the AggregateException; a call that succeeded gives null and
        // fails the type check.
        return Assert.IsType<WbException>(task.Exception?.GetBaseException());
    }

    /// <summary>A full solo fight: 25 rounds with one hit each of the given damage, then the settlement.</summary>
    public static WbEnd SoloFight(WorldBossClient wb, long id, long hit = 1000)
    {
        var start = Run(wb.Solo(0));
        // One hit and one round close per round; the fourth argument, the round, is the hit's
        // sequence number, so the hits stay gap-free.
        for (int round = 1; round <= start.bossData.maxRounds; round++)
        {
            Run(wb.Damage(start.sessionId, round, hit, round, id));
            Run(wb.CompleteRound(start.sessionId, round));
        }
        // The claimed total is hit × rounds: 2000 × 25 = 50000.
        return Run(wb.End(start.sessionId, start.bossData.maxRounds, hit * start.bossData.maxRounds));
    }

    /// <summary>Runs the prelude to its report at headquarters, which opens phase two (energy, ammo) to the account.</summary>
    public static void Unlock(WorldBossClient wb)
    {
        var api = new WorldBossPreludeApi(wb);
        // The prelude in the order the server accepts it: bar, guild, the first shadow's fight,
        // the report, the rock town, the second fight, headquarters.
        Run(api.Step(1, "bar"));
        Run(api.Step(2, "guild"));
        Run(api.Result(0, Run(api.Engage(0)).token, true, 3));
        Run(api.Step(4, "guild"));
        Run(api.Step(4, "rock"));
        Run(api.Result(1, Run(api.Engage(1)).token, true, 3));
        // Step 6 is the report at headquarters that opens phase two.
        Assert.Equal(6, Run(api.Step(6, "hq")).step);
    }

    /// <summary>The event services of the account, published as WorldBossFeature publishes them for the scenes and menus.</summary>
    public static WorldBossOnlineServices Services(WorldBossClient wb, long id, SavePlayer save)
    {
        // The session is set, for server 1, before the services are built.
        NetSession.AccountId = id;
        NetSession.ServerId = 1;
        var services = new WorldBossOnlineServices(wb, id, save, new WorldBossRequestJournal(id, null, _ => { }), () => true, () => { }, true);
        // A failed refresh is captured instead of thrown, so Assert.Null shows it as the failure.
        var failed = Run(services.Refresh().ContinueWith(t => t.Exception?.GetBaseException()));
        Assert.Null(failed);
        return services;
    }

    /// <summary>
    /// The session is reset so the next fixture does not inherit this account.
    /// </summary>
    public void Dispose() { Server.Dispose(); NetSession.Reset(); }
}

/// <summary>The same server with a boss of 60 000 HP, which one hunter can finish.</summary>
public sealed class WorldBossVictoryServer : WorldBossServer
{
    /// <summary>
    /// 60000 HP: a single hit of 60000 in round 1 kills the boss.
    /// </summary>
    public WorldBossVictoryServer() : base(60000) { }

    /// <summary>The hunter deals the final hit: the campaign ends in victory.</summary>
    public static void Kill(WorldBossClient wb, long id)
    {
        var start = Run(wb.Solo(0));
        Assert.True(Run(wb.Damage(start.sessionId, 1, 60000, 1, id)).isKilled);
        Assert.True(Run(wb.End(start.sessionId, 1, 60000)).isBossKilled);
    }
}

// The game online as LoginPanel leaves it after entering a zone: NetManager connected to the test server, the session
// (NetSession), the save bound to the account (SaveManager.EnterOnlineCloud). The world-boss feature stays off so that
// it does not talk to the server on its own while a test runs.
internal static class Online
{
    public static (long id, SavePlayer save) Enter(WorldBossServer server, string name)
    {
        var save = Game.NewGame();
        WorldBossServer.UseMainContext();
        var net = NetManager.Instance;
        net.GetComponent<TorsaVia.WorldBoss.WorldBossFeature>().enabled = false;
        Assert.True(WorldBossServer.Run(net.ConnectToZoneAsync("127.0.0.1", server.Server.Port)));
        Assert.Equal(0, Ask(1, new RegisterReq { username = name, password = "abc123", deviceId = "dev-" + name }).code);
        var login = JsonUtility.FromJson<LoginResult>(Ask(2, new LoginReq { username = name, password = "abc123" }).data);
        var zone = JsonUtility.FromJson<EnterZoneResult>(Ask(6, new EnterZoneReq { token = login.token }).data);
        NetSession.Username = name; NetSession.Token = login.token; NetSession.AccountId = zone.accountId;
        NetSession.ServerId = zone.serverId; NetSession.ResumeToken = zone.resumeToken;
        // The save enters the cloud only after the account is bound and the cloud session state
        // cleared.
        SaveManager.BindOnlineAccount(zone.accountId);
        CloudSaveManager.ResetSessionState();
        SaveManager.EnterOnlineCloud(save);
        return (zone.accountId, save);
    }

    public static NetMsg Ask(int op, object payload) { return WorldBossServer.Run(NetManager.Instance.RequestAsync(op, payload)); }

    public static void Leave()
    {
        var net = NetManager.Instance;
        // A failed disconnect is swallowed so the rest of the clean-up still runs.
        if (net.Connected) WorldBossServer.Run(net.Client.DisconnectAsync().ContinueWith(t => 0));
        SaveManager.OnlineMode = false;
        NetSession.Reset();
        // Switched back on for the tests that follow.
        net.GetComponent<TorsaVia.WorldBoss.WorldBossFeature>().enabled = true;
    }

    /// <summary>Runs frames (and waits for the server) until the condition holds.</summary>
    public static void Settle(Func<bool> done, int ms = 5000)
    {
        var sw = System.Diagnostics.Stopwatch.StartNew();
        // The 2 ms sleep gives the server's threads time between frames.
        while (!done() && sw.ElapsedMilliseconds < ms) { Program.Frame(); System.Threading.Thread.Sleep(2); }
        Assert.True(done());
    }

    /// <summary>The pushes a plain client gets with the given op.</summary>
    public static List<NetMsg> Pushes(NetClient c, int op)
    {
        var list = new List<NetMsg>();
        // Pushes arrive on the client's threads, so the list is filled under a lock and readers
        // lock it too. The handler stays attached for the client's life.
        c.OnServerPush += m => { if (m.op == op) lock (list) list.Add(m); };
        return list;
    }
    /// <summary>The hot-update DLL as HotfixBootstrap loads it: version.json and the file from the patch root.</summary>
    public static ILRuntime.Runtime.Enviorment.AppDomain HotDomain(WorldBossServer server)
    {
        using var http = new System.Net.Http.HttpClient();
        string root = "http://127.0.0.1:" + server.Server.PatchPort + "/";
        var manifest = Newtonsoft.Json.Linq.JObject.Parse(http.GetStringAsync(root + "version.json").Result);
        // The manifest's first file is the one loaded.
        var bytes = http.GetByteArrayAsync(root + (string)manifest["files"][0]["path"]).Result;
        var domain = new ILRuntime.Runtime.Enviorment.AppDomain(ILRuntime.Runtime.Enviorment.ILRuntimeJITFlags.JITOnDemand);
        domain.LoadAssembly(new System.IO.MemoryStream(bytes));
        return domain;
    }

    /// <summary>MailFeature.Claim of the hot-update DLL (as WorldBossEpilogueClient.Chest invokes it); true when claimed.</summary>
    public static bool Claim(ILRuntime.Runtime.Enviorment.AppDomain domain, long mailId)
    {
        bool? result = null;
        domain.Invoke("GameHotfix.MailFeature", "Claim", null, mailId, new Action<bool>(ok => result = ok));
        // The callback fills result; up to 10 s are allowed for the server.
        Settle(() => result != null, 10000);
        return result.Value;
    }

    /// <summary>A new hunter past the prelude buys or exchanges an item at the event (the test action, after before has
    /// run with its services and the hot DLL), and claims the mail it comes by through MailFeature; returns the save.</summary>
    public static SavePlayer ClaimEventItem(WorldBossServer server, string name, string action, string item,
        Action<WorldBossOnlineServices, ILRuntime.Runtime.Enviorment.AppDomain> before = null)
    {
        var domain = HotDomain(server);
        var (id, save) = Enter(server, name);
        var wb = WorldBossServer.Client(NetManager.Instance);
        WorldBossServer.Unlock(wb);
        var services = WorldBossServer.Services(wb, id, save);
        try
        {
            before?.Invoke(services, domain);
            // The exception is returned, not thrown; null means the action went through.
            Assert.Null(WorldBossServer.Run(services.TestAction(action, "", 0, 0, item).ContinueWith(t => t.Exception)));
            // Claims the first mail listed on page one.
            var mail = JsonUtility.FromJson<MailListResult>(Ask(35, new MailListReq { page = 1, size = 5 }).data).list[0];
            Assert.True(Claim(domain, mail.id));
        }
        finally { services.Dispose(); wb.Dispose(); Leave(); }
        return save;
    }

}

// Job 67: the world-boss hub reads the activity, the personal record, the ranking, the history and a campaign's
// detail (ops 70-74) through WorldBossClient; the client keeps the server clock and one call per op at a time.
public class WorldBossHubTests : IClassFixture<WorldBossServer>
{
    readonly WorldBossServer m_Wb;
    public WorldBossHubTests(WorldBossServer wb) { m_Wb = wb; }

    [Fact]
    public void TheHubShowsTheRunningHuntAndTheRanking()
    {
        var (net, id) = m_Wb.Hunter();
        var wb = WorldBossServer.Client(net);
        var activity = WorldBossServer.Run(wb.Activity());
        Assert.Equal(1, activity.status);
        Assert.Equal(3500000, activity.maxHp);
        Assert.Equal("断章之影·陆青鱼", activity.bossName);
        // The client's clock follows the server's to within 2 s.
        Assert.InRange(wb.Now - activity.serverTime, 0, 2);
        Assert.True(activity.endTime > activity.serverTime && activity.startTime < activity.serverTime);

        WorldBossServer.SoloFight(wb, id, 2000);
        var personal = WorldBossServer.Run(wb.Personal(activity.activityId));
        // 2000 × 25 rounds = 50000.
        Assert.Equal(50000, personal.soloDamage);
        Assert.Equal(50000, personal.soloLastDamage);
        Assert.Equal(1, personal.chestCount);

        var (net2, id2) = m_Wb.Hunter();
        var wb2 = WorldBossServer.Client(net2);
        // 3000 × 25 = 75000, so the second hunter ranks first.
        WorldBossServer.SoloFight(wb2, id2, 3000);
        var rank = WorldBossServer.Run(wb.Rank(activity.activityId, 1));
        Assert.Equal(new[] { id2, id }, rank.rankList.Select(r => r.accountId).Take(2));
        Assert.Equal(2, rank.myRank);
        Assert.Equal(50000, rank.myDamage);
        Assert.Equal(1, WorldBossServer.Run(wb.Detail(activity.activityId)).type);
        Assert.Equal(0, WorldBossServer.Run(wb.History(1)).totalCount);
        // Both fights come off the shared HP: 3500000 − (50000 + 75000) = 3375000.
        Assert.Equal(3500000 - 125000, WorldBossServer.Run(wb2.Activity()).curHp);
    }

    [Fact]
    public void TheClientRefusesASecondCallOfTheSameOpWhileTheFirstIsOut()
    {
        var (net, _) = m_Wb.Hunter();
        var wb = WorldBossServer.Client(net);
        // Not awaited yet, so the next Rank call meets it still out.
        var first = wb.Rank(0, 1);
        // -2 comes from the client itself, a negative code.
        Assert.Equal(-2, WorldBossServer.Fails(() => wb.Rank(0, 2)).Code);
        WorldBossServer.Run(first);
        Assert.Equal(2107, WorldBossServer.Fails(() => wb.Reconnect("wb-nope")).Code);
        // After Dispose every call fails with the client's -1.
        wb.Dispose();
        Assert.Equal(-1, WorldBossServer.Fails(() => wb.Activity()).Code);
    }
}

// Job 70: a world-boss fight (ops 75-79): hits are taken in sequence (a repeat is "duplicated", a gap is 2110), the
// round close counts rounds, a full fight settles with one activity chest, a second settlement is a replay, and the
// reconnect state agrees with what was confirmed.
public class WorldBossFightTests : IClassFixture<WorldBossServer>
{
    readonly WorldBossServer m_Wb;
    public WorldBossFightTests(WorldBossServer wb) { m_Wb = wb; }

    [Fact]
    public void ASoloFightCountsHitsInSequenceAndSettlesOnceWithAChest()
    {
        var (net, id) = m_Wb.Hunter();
        var wb = WorldBossServer.Client(net);
        var start = WorldBossServer.Run(wb.Solo(0));
        Assert.Equal(25, start.bossData.maxRounds);
        Assert.True(start.bossData.isWorldBoss);
        string s = start.sessionId;

        var hit = WorldBossServer.Run(wb.Damage(s, 1, 5000, 1, id));
        Assert.Equal(5000, hit.acceptedDamage);
        Assert.Equal(start.bossData.curHp - 5000, hit.curHp);
        var again = WorldBossServer.Run(wb.Damage(s, 1, 5000, 1, id));
        Assert.True(again.duplicated);
        Assert.Equal(5000, again.sessionDamage);
        // Sequence 3 after 1 leaves a gap.
        Assert.Equal(2110, WorldBossServer.Fails(() => wb.Damage(s, 1, 5000, 3, id)).Code);
        // Round 26 is past the 25 maxRounds.
        Assert.Equal(2111, WorldBossServer.Fails(() => wb.Damage(s, 26, 5000, 2, id)).Code);
        // Another account's id on this session is refused.
        Assert.Equal(2113, WorldBossServer.Fails(() => wb.Damage(s, 1, 5000, 2, id + 999)).Code);

        // Ending after round 1 settles with no chest; the session takes no hits after that.
        var early = WorldBossServer.Run(wb.End(s, 1, 5000));
        Assert.Equal(0, early.chestGranted);
        Assert.True(early.settled);
        Assert.Equal(2112, WorldBossServer.Fails(() => wb.Damage(s, 2, 5000, 2, id)).Code);

        // A new session: the account's solo damage is now 5000 + 1000 × 25 = 30000.
        var full = WorldBossServer.SoloFight(wb, id);
        Assert.Equal(1, full.chestGranted);
        Assert.Equal(25, full.rounds);
        Assert.Equal(30000, full.soloDamage);
        // The first session reports only its one accepted hit.
        var state = WorldBossServer.Run(wb.Reconnect(s));
        Assert.Equal("Settled", state.battleState);
        Assert.False(state.canResume);
        Assert.Equal(5000, state.confirmedDamage);
    }

    [Fact]
    public void ASecondSettlementAnswersTheFirstAsAReplay()
    {
        var (net, id) = m_Wb.Hunter();
        var wb = WorldBossServer.Client(net);
        var start = WorldBossServer.Run(wb.Solo(0));
        // All 25 rounds closed without damage still earn the chest.
        for (int r = 1; r <= 25; r++) WorldBossServer.Run(wb.CompleteRound(start.sessionId, r));
        var first = WorldBossServer.Run(wb.End(start.sessionId, 25, 0));
        var second = WorldBossServer.Run(wb.End(start.sessionId, 25, 0));
        Assert.False(first.replay);
        Assert.True(second.replay);
        Assert.Equal(1, second.chestGranted);
        // The replay grants no second chest.
        Assert.Equal(1, WorldBossServer.Run(wb.Personal(0)).chestCount);
    }
}

// Job 70: 逃跑 from a solo fight in the game ends it: the result waits for A (past the battle's 8-second token watchdog,
// which waits while the battle is paused; else the boss acted over the result and lost it), then the hero is back in the world.
public class WorldBossEscapeTests : IClassFixture<WorldBossServer>, IDisposable
{
    readonly WorldBossServer m_Wb;
    public WorldBossEscapeTests(WorldBossServer wb) { m_Wb = wb; }
    public void Dispose() { Online.Leave(); }

    [Fact]
    public void AnEscapeEndsTheFightOnceTheResultIsConfirmed()
    {
        var (_, save) = Online.Enter(m_Wb, "wb_escape");
        var tank = save.GetTankStatById("tank_jipu");
        tank.engine[0] = new ItemInstance("te_0002", 1);
        tank.sp = 150000;                                // the boss's blows do not reach the hero while he tries to get away
        save.actors[0].tankId = tank.id;
        var wb = WorldBossServer.Client(NetManager.Instance);
        Assert.True(WorldBossBattle.Accept(wb, WorldBossServer.Run(wb.Solo(0)), false, true));
        GameManager.GetInstance().OnBattleForEnemyGroup(WorldBossBattle.EnemyGroup);
        Online.Settle(() => Fight.InBattle, 10000);
        Fight.WaitForTheMenu();
        BattleMsgPanel.LastMsg = "";
        // At most five tries; a failed escape brings the menu back for the next one.
        for (int round = 0; round < 5 && !BattleMsgPanel.LastMsg.Contains("本次挑战结束"); round++)
        {
            Fight.Choose(5);                             // 逃跑 (one in ten fails: the round goes on)
            Online.Settle(() => BattleMsgPanel.LastMsg.Contains("本次挑战结束")
                || BattleMenuPanel.GetInstance()?.activeUI == BattleMenuPanel.GetInstance()?.gameObject, 20000);
        }
        // 12 s is past the 8-second watchdog: the result must still be there.
        Game.Wait(12);
        Assert.Contains("本次挑战结束", BattleMsgPanel.LastMsg);
        Game.Key(KeyCode.Z);
        Online.Settle(() => !Fight.InBattle && !WorldBossBattle.Active, 10000);
    }
}

// Job 71: activity chests (op 80): only 1, 5 or 10 at a time (the client refuses other counts), never more than are
// held (2108); five chests open into five rewards sent by mail, and a repeated request id answers the same receipt.
public class WorldBossChestTests : IClassFixture<WorldBossServer>
{
    readonly WorldBossServer m_Wb;
    public WorldBossChestTests(WorldBossServer wb) { m_Wb = wb; }

    [Fact]
    public void FiveChestsOpenAtOnceIntoMailedRewards()
    {
        var (net, id) = m_Wb.Hunter();
        var wb = WorldBossServer.Client(net);
        // Count 3 is refused by the client at once, before any request.
        Assert.IsType<ArgumentOutOfRangeException>(Record.Exception(() => { wb.Chest(3); }));
        Assert.Equal(2108, WorldBossServer.Fails(() => wb.Chest(1)).Code);
        // Five full fights of 10 per hit, one chest each.
        for (int i = 0; i < 5; i++) WorldBossServer.SoloFight(wb, id, 10);
        Assert.Equal(5, WorldBossServer.Run(wb.Personal(0)).chestCount);

        var opened = WorldBossServer.Run(wb.Chest(5, "oc-five"));
        Assert.Equal(0, opened.chestLeft);
        // Rewards counted in pieces: gold per 20000, legend per 100, diamond per 5, others as they
        // are; 40000 gold counts as 2.
        long pieces = opened.rewardList.Sum(r => r.itemId == "gold" ? r.count / 20000 : r.itemId == "legend" ? r.count / 100 : r.itemId == "diamond" ? r.count / 5 : r.count);
        Assert.Equal(5, pieces);
        // Same request id: the same receipt, nothing more opened.
        var replay = WorldBossServer.Run(wb.Chest(5, "oc-five"));
        Assert.Equal(opened.rewardList.Select(r => r.itemId + r.count), replay.rewardList.Select(r => r.itemId + r.count));
        // No chests are left now.
        Assert.Equal(2108, WorldBossServer.Fails(() => wb.Chest(5)).Code);

        var mail = JsonUtility.FromJson<MailListResult>(WorldBossServer.Request(net, 35, new MailListReq { page = 1, size = 10 }).data);
        // All five rewards come in one mail.
        Assert.Equal("活动宝箱奖励", mail.list.Single().title);
        Assert.Equal(1, mail.unclaimed);
    }
}

// Job 68: the prelude investigation (Dz ops 2501-2509 through WorldBossPreludeApi): rumor at a bar → association →
// the swamp shadow's battle (a win drops 无力之残念) → report (the server takes it and the client removes it from the
// bag) → the hospital after the rock-town clue → headquarters → the six-and-six weapon collection completes it.
public class WorldBossPreludeTests : IClassFixture<WorldBossServer>
{
    readonly WorldBossServer m_Wb;
    public WorldBossPreludeTests(WorldBossServer wb) { m_Wb = wb; }

    static DzResult Fight(WorldBossPreludeApi api, int index, bool win)
    {
        var engage = WorldBossServer.Run(api.Engage(index));
        Assert.True(engage.ok);
        var result = WorldBossServer.Run(api.Result(index, engage.token, win, 3));
        Assert.True(WorldBossPreludeApi.ValidBattleResult(win, result));
        return result;
    }

    [Fact]
    public void TheStepsGoInOrderFromTheRightPlacesAndALostBattleLeavesTheShadowAway()
    {
        var (net, _) = m_Wb.Hunter();
        var api = new WorldBossPreludeApi(WorldBossServer.Client(net));
        var activity = WorldBossServer.Run(api.Activity());
        Assert.True(activity.enabled && activity.inWindow);
        Assert.Equal(0, WorldBossServer.Run(api.Progress()).step);
        Assert.True(WorldBossServer.Run(api.Red()).red);

        // Step 1 at the guild and step 2 before step 1 are both refused, each with its own code.
        Assert.Equal(2523, WorldBossServer.Fails(() => api.Step(1, "guild")).Code);
        Assert.Equal(2522, WorldBossServer.Fails(() => api.Step(2, "guild")).Code);
        Assert.Equal(1, WorldBossServer.Run(api.Step(1, "bar")).step);
        Assert.Equal(2, WorldBossServer.Run(api.Step(2, "guild")).step);
        // The second shadow is not open yet at step 2.
        Assert.Equal(2525, WorldBossServer.Fails(() => api.Engage(1)).Code);

        var lost = Fight(api, 0, false);
        // A lost fight leaves the step at 2.
        Assert.Equal(2, lost.step);
        // The shadow lost to cannot be engaged again; it stays in state 1.
        Assert.Equal(2526, WorldBossServer.Fails(() => api.Engage(0)).Code);
        Assert.Equal(1, WorldBossServer.Run(api.Shadows()).shadows.Single(s => s.index == 0).state);
    }

    [Fact]
    public void TheInvestigationRunsFromTheSwampToTheCompletedCollection()
    {
        var save = Game.NewGame();
        var (net, _) = m_Wb.Hunter();
        var api = new WorldBossPreludeApi(WorldBossServer.Client(net));
        WorldBossServer.Run(api.Step(1, "bar"));
        WorldBossServer.Run(api.Step(2, "guild"));
        var engage = WorldBossServer.Run(api.Engage(0));
        var won = WorldBossServer.Run(api.Result(0, engage.token, true, 3));
        Assert.Equal("wb_remnant_weak", won.dropItemId);
        Assert.Equal(3, won.step);
        // The same token answers as a replay; an unknown one is refused.
        Assert.True(WorldBossServer.Run(api.Result(0, engage.token, true, 3)).replay);
        Assert.Equal(2521, WorldBossServer.Fails(() => api.Result(0, "stale", true, 3)).Code);

        // The drop is put in the bag by hand.
        save.items.Add(new ItemInstance("wb_remnant_weak", 1, false, 0, 0));
        var report = WorldBossServer.Run(api.Step(4, "guild"));
        // The report removes the item once: 1 the first time, 0 after.
        Assert.Equal(1, WorldBossPreludeApi.ConsumeSubmittedItem(save, report, 4, "wb_remnant_weak"));
        Assert.DoesNotContain(save.items, i => i.id == "wb_remnant_weak");
        Assert.Equal(0, WorldBossPreludeApi.ConsumeSubmittedItem(save, report, 4, "wb_remnant_weak"));

        // The second shadow stays closed until the rock town.
        Assert.Equal(2525, WorldBossServer.Fails(() => api.Engage(1)).Code);
        Assert.True(WorldBossServer.Run(api.Step(4, "rock")).ok);
        Assert.True(WorldBossServer.Run(api.Progress()).hospitalClue);
        Assert.Equal("wb_remnant_anger", Fight(api, 1, true).dropItemId);
        Assert.Equal(6, WorldBossServer.Run(api.Step(6, "hq")).step);

        var all = new[] { AttackProperty.Fire, AttackProperty.Ice, AttackProperty.Electricity, AttackProperty.Sound, AttackProperty.Gas, AttackProperty.Laser };
        // The second list lacks Laser and tankMissing names laser, so the second list is the
        // tank's weapons.
        var half = WorldBossServer.Run(api.Collection(all, all.Take(5)));
        Assert.False(half.complete);
        Assert.Equal(new[] { "laser" }, half.tankMissing);
        // An extra Normal does not stop the collection from completing.
        var done = WorldBossServer.Run(api.Collection(all.Append(AttackProperty.Normal), all));
        Assert.True(done.complete);
        Assert.Equal(8, done.step);
        Assert.False(WorldBossServer.Run(api.Red()).red);
    }
}

// Job 68 in the next campaign (the same server data, its clock eight days on): a hero who reported campaign 1's prelude
// wins campaign 2's swamp fight and its 无力之残念 comes into his bag.
public class WorldBossNextCampaignTests : IClassFixture<WorldBossServer>
{
    readonly WorldBossServer m_Wb;
    public WorldBossNextCampaignTests(WorldBossServer wb) { m_Wb = wb; }

    [Fact]
    public void AHeroOfTheFirstCampaignGetsTheSecondCampaignsSwampRemnant()
    {
        var save = Game.NewGame();
        var wb = WorldBossServer.Client(m_Wb.Hunter("wb_next").net);
        var api = new WorldBossPreludeApi(wb);
        WorldBossServer.Unlock(wb);
        var progress = WorldBossServer.Run(api.Progress());
        Assert.True(WorldBossPreludeInventory.Apply(save, progress.storyFlowVersion, progress.inventoryRevision, progress.bagItems, progress.grantedInstances));

        // 12 days back is eight days past the fixture's 4: the next campaign. Set only around the
        // restart.
        Environment.SetEnvironmentVariable("PROGRAM_WB_ANCHOR", (DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 12 * 86400).ToString());
        try { m_Wb.Server.Restart(); }
        finally { Environment.SetEnvironmentVariable("PROGRAM_WB_ANCHOR", null); }
        // The same account, logged in again without registering.
        api = new WorldBossPreludeApi(WorldBossServer.Client(m_Wb.Hunter("wb_next", register: false).net));
        // The new campaign starts the prelude from 0.
        Assert.Equal(0, WorldBossServer.Run(api.Progress()).step);
        WorldBossServer.Run(api.Step(1, "bar"));
        WorldBossServer.Run(api.Step(2, "guild"));
        var won = WorldBossServer.Run(api.Result(0, WorldBossServer.Run(api.Engage(0)).token, true, 3));
        Assert.True(WorldBossPreludeInventory.ApplyBattle(save, won, "swamp-2", null));
        Assert.Contains(save.items, i => i.id == "wb_remnant_weak" && i.num == 1);
    }
}

// Job 69: the energy phase through WorldBossOnlineServices: the event is open while the campaign runs, and collecting
// opens with the prelude's report; a talk shadow,
// investigated with the server's ticket (PrepareInvestigation), adds 40-60 to the server-wide energy and cannot be
// investigated again; a lost battle with a battle shadow adds nothing and leaves it there.
public class WorldBossEnergyTests : IClassFixture<WorldBossServer>
{
    readonly WorldBossServer m_Wb;
    public WorldBossEnergyTests(WorldBossServer wb) { m_Wb = wb; }

    [Fact]
    public void ShadowsAddEnergyOnceWithTheirTicketAndALostBattleAddsNone()
    {
        var save = Game.NewGame();
        var (net, id) = m_Wb.Hunter();
        var wb = WorldBossServer.Client(net);
        var closed = WorldBossServer.Services(wb, id, save);
        // Before the prelude's report the event is open but collecting is not.
        Assert.Equal((1, 0, false), (closed.Energy.open, closed.Energy.canInvestigate, closed.Energy.preludeUnlocked));
        Assert.False(closed.CanInvestigate(closed.Shadows?.shadows?.FirstOrDefault()));
        closed.Dispose();

        WorldBossServer.Unlock(wb);
        var services = WorldBossServer.Services(wb, id, save);
        Assert.Equal(1, services.Energy.open);
        Assert.Contains(save.warehouseList, i => i.id == "tb_wb_sonic" && !string.IsNullOrEmpty(i.instanceId));
        var talk = services.Shadows.shadows.First(s => s.type == 1);
        Assert.True(services.CanInvestigate(talk));
        // Without the ticket from PrepareInvestigation the client refuses, code -3.
        Assert.Equal(-3, WorldBossServer.Fails(() => services.Contribute(talk, true)).Code);

        // Failures are swallowed here; the energy checks below tell the outcome.
        WorldBossServer.Run(services.PrepareInvestigation(talk).ContinueWith(t => 0));
        WorldBossServer.Run(services.Contribute(talk, true).ContinueWith(t => 0));
        Assert.InRange(services.Energy.energy, 40, 60);
        Assert.False(services.CanInvestigate(talk));
        Assert.Equal(-3, WorldBossServer.Fails(() => services.Contribute(talk, true)).Code);

        long energy = services.Energy.energy;
        // A battle shadow still in state 0.
        var battle = services.Shadows.shadows.First(s => s.type == 2 && s.state == 0);
        WorldBossServer.Run(services.PrepareInvestigation(battle).ContinueWith(t => 0));
        WorldBossServer.Run(services.Contribute(battle, false).ContinueWith(t => 0));
        Assert.Equal(energy, services.Energy.energy);
        // The lost battle leaves it in state 0.
        Assert.Equal(0, services.Shadows.shadows.Single(s => s.shadowKey == battle.shadowKey).state);
        services.Dispose();
    }
}

// Job 72: the 破影弹 wallet (WorldBossPoyingWallet, opened by the merchant and headquarters): buying ammo costs
// 3 diamonds each, the bought ammo is refundable at 3 diamonds each, and the balances shown are the server's.
public class WorldBossAmmoWalletTests : IClassFixture<WorldBossServer>
{
    readonly WorldBossServer m_Wb;
    public WorldBossAmmoWalletTests(WorldBossServer wb) { m_Wb = wb; }

    static void Settle(Func<bool> done)
    {
        var sw = System.Diagnostics.Stopwatch.StartNew();
        while (!done() && sw.ElapsedMilliseconds < 10000) { Program.Frame(); System.Threading.Thread.Sleep(2); }
        Assert.True(done());
    }

    static string Shown() { return Game.Texts("Canvas/AsidePanel").FirstOrDefault() ?? ""; }
    static System.Collections.Generic.List<string> Options() { return Game.Texts("Canvas/ChoicePanel"); }

    static void Pick(string option)
    {
        int index = Options().IndexOf(option);
        Assert.True(index >= 0, option + " not in " + string.Join("/", Options()));
        for (int i = 0; i < index; i++) Game.Key(KeyCode.DownArrow, 1);
        Game.Key(KeyCode.Z, 2);
    }

    long Diamonds(NetClient net)
    {
        return (long)Newtonsoft.Json.Linq.JObject.Parse(WorldBossServer.Request(net, 22, "{}").data)["diamond"];
    }

    [Fact]
    public void AmmoBoughtForDiamondsIsRefundedAtThreeEach()
    {
        var save = Game.NewGame();
        var (net, id) = m_Wb.Hunter();
        var wb = WorldBossServer.Client(net);
        WorldBossServer.Unlock(wb);
        var services = WorldBossServer.Services(wb, id, save);
        try
        {
            WorldBossPoyingWallet.Open(false);
            Settle(() => Shown().StartsWith("付费破影弹："));
            // All balances start at 0.
            Assert.StartsWith("付费破影弹：0发\n残念破影弹：0发\n可退付费余弹：0发", Shown());
            Assert.Equal(new[] { "买1发：3钻", "买10发：30钻", "买100发：300钻", "残念兑换", "返回" }, Options());

            Pick("买10发：30钻");
            Assert.Equal("确认购买10发破影弹？", Shown());
            Pick("确认");
            Settle(() => WorldBossPoyingWallet.Of(id)?.paid == 10);
            // 10 × 3 = 30 diamonds off the 200000 the fixture gives.
            Assert.Equal(200000 - 30, Diamonds(net));

            Settle(() => Options().Contains("返回") && !Shown().StartsWith("确认"));
            Pick("返回");
            Settle(() => Shown().StartsWith("付费破影弹：10发"));
            Assert.Contains("退10发：返30钻", Options());
            // One back at 3: 200000 − 30 + 3 = 200000 − 27.
            Pick("退1发：返3钻");
            Assert.Equal("退还付费破影弹1发，返还3钻。", Shown());
            Pick("确认");
            Settle(() => WorldBossPoyingWallet.Of(id)?.paid == 9);
            Settle(() => Shown().Contains("返还钻石：3"));
            Assert.Equal(9, WorldBossPoyingWallet.Of(id).refundable);
            Assert.Equal(200000 - 27, Diamonds(net));
            Pick("返回");
            Settle(() => Shown().StartsWith("付费破影弹：9发"));
            Pick("返回");
            Assert.False(GameManager.GetInstance().isPause);
        }
        finally { services.Dispose(); }
    }
}

// Job 72: the travelling merchant (its 确认购买 is the "buy" action): the 肾宝 bought for diamonds comes by mail and is
// claimed through the hot DLL's MailFeature into the bag.
public class WorldBossMerchantTests : IClassFixture<WorldBossServer>
{
    readonly WorldBossServer m_Wb;
    public WorldBossMerchantTests(WorldBossServer wb) { m_Wb = wb; }

    [Fact]
    public void TheShenbaoBoughtIsClaimedIntoTheBag()
    {
        var save = Online.ClaimEventItem(m_Wb, "mc_al", "buy", "shenbao");
        Assert.Single(save.items, i => i.id == "shenbao" && i.num == 1);
    }
}

// Job 71: 残念兑换: the 残念 found at the hidden points of investigated shadows (mailed, counted once claimed with 一键领取)
// buy a 残念电击枪; its mail is claimed into the bag, the hero equips it from the field menu and fells the yard ant with it.
public class WorldBossExchangeTests : IClassFixture<WorldBossServer>
{
    readonly WorldBossServer m_Wb;
    public WorldBossExchangeTests(WorldBossServer wb) { m_Wb = wb; }

    [Fact]
    public void AResidueGunExchangedAndClaimedIsEquippedAndFellsTheAnt()
    {
        var save = Online.ClaimEventItem(m_Wb, "ex_al", "exchange", "ea_wb_residue_electric", (services, domain) =>
        {
            // The first twelve shadows are investigated so their hidden points turn up.
            foreach (var shadow in services.Shadows.shadows.Take(12).ToList())
            {
                WorldBossServer.Run(services.PrepareInvestigation(shadow).ContinueWith(t => 0));
                WorldBossServer.Run(services.Contribute(shadow, true).ContinueWith(t => 0));
            }
            foreach (var point in services.Shadows.hidden.ToList())
                WorldBossServer.Run(services.TestAction("hidden", point.shadowKey, point.index).ContinueWith(t => 0));
            // "-" marks no answer yet; null from the callback means everything was claimed.
            string claimed = "-";
            domain.Invoke("GameHotfix.MailFeature", "ClaimAll", null, new Action<string>(why => claimed = why));
            Online.Settle(() => claimed != "-", 10000);
            Assert.Null(claimed);
        });

        foreach (var key in new[] { KeyCode.C, KeyCode.DownArrow, KeyCode.Z, KeyCode.Z, KeyCode.Z, KeyCode.DownArrow, KeyCode.Z }) Game.Key(key);
        for (int i = 0; i < 4; i++) Game.Key(KeyCode.X);   // back out of the field menu
        Assert.Equal("ea_wb_residue_electric", save.actors[0].equiped[0]?.id);
        Fight.StepIntoTheYardUntilAnEncounter();
        for (int round = 0; round < 3 && Fight.InBattle; round++) Fight.Confirm();   // a shot may miss
        Assert.Contains("打倒了巨蚁！", Fight.Messages());
        Game.Until(() => !GameManager.GetInstance().isPause, 10);
    }
}

// Job 73: the vehicle-skin lottery (WorldBossOnlineServices.SkinLottery, online in zone 1): one free draw a day,
// paid draws count toward the pity; the paid draw that brings the count to 1980 diamonds is the machine's top skin and
// costs only the rest, a top resets the count; a repeated request answers the same receipt without charging again.
public class WorldBossSkinLotteryTests : IClassFixture<WorldBossServer>
{
    readonly WorldBossServer m_Wb;
    public WorldBossSkinLotteryTests(WorldBossServer wb) { m_Wb = wb; }

    [Fact]
    public void ThePaidDrawReachingNineteenEightyIsTheTopSkinForTheRest()
    {
        var save = Game.NewGame();
        var (net, id) = m_Wb.Hunter();
        // Switched off so it does not reach the server on its own during the test; restored in
        // finally.
        var feature = NetManager.Instance?.GetComponent<WorldBossFeature>();
        if (feature != null) feature.enabled = false;
        SaveManager.OnlineMode = true;
        var services = WorldBossServer.Services(WorldBossServer.Client(net), id, save);
        try
        {
            var state = WorldBossServer.Run(services.SkinLottery("thunder"));
            Assert.Equal(1, state.freeLeft);
            Assert.Equal(1980, state.pityDiamond);
            var free = WorldBossServer.Run(services.SkinLottery("thunder", "lottery-draw", "sl-free", 1, 0, state.policyVersion));
            Assert.Equal(0, free.costDiamond);
            Assert.Equal(0, free.paidSinceTop);
            // A second free draw the same day is refused.
            Assert.Equal(1599, WorldBossServer.Fails(() => services.SkinLottery("thunder", "lottery-draw", "sl-free2", 1, 0, state.policyVersion)).Code);
            // A policy version other than the server's is refused.
            Assert.Equal(1592, WorldBossServer.Fails(() => services.SkinLottery("thunder", "lottery-draw", "sl-old", 1, 1, "lp-0")).Code);

            long diamonds = free.diamond;
            int paid = 0;
            WbSkinLotteryResult pity = null;
            // Up to 500 ten-draws to reach the guaranteed top.
            for (int call = 0; call < 500 && pity == null; call++)
            {
                var draw = WorldBossServer.Run(services.SkinLottery("thunder", "lottery-draw", "sl-" + call, 10, 1, state.policyVersion));
                // Each ten-draw is charged 1 to 315 diamonds, and the balance drops by exactly
                // that.
                Assert.InRange(draw.costDiamond, 1, 315);
                Assert.Equal(diamonds - draw.costDiamond, draw.diamond);
                diamonds = draw.diamond;
                foreach (var r in draw.results)
                {
                    // The guaranteed draw charges only what is left to 1980: after 1900 paid it
                    // costs 80.
                    if (r.guaranteed) { Assert.Equal(1980 - paid, r.charge); pity = r; }
                    // A top resets the count; anything else adds its charge.
                    paid = r.tier == "top" ? 0 : paid + r.charge;
                    // Without a top the count never reaches 1980.
                    Assert.InRange(paid, 0, 1979);
                    if (r.tier == "top") Assert.Equal("thunder", r.family);
                }
                Assert.Equal(paid, draw.paidSinceTop);
                if (pity != null)
                {
                    // The same request id again: the same results and no further charge.
                    var again = WorldBossServer.Run(services.SkinLottery("thunder", "lottery-draw", "sl-" + call, 10, 1, state.policyVersion));
                    Assert.Equal(draw.results.Select(x => x.name), again.results.Select(x => x.name));
                    Assert.Equal(diamonds, WorldBossServer.Run(services.SkinLottery("thunder")).diamond);
                }
            }
            Assert.NotNull(pity);
            Assert.Equal("top", pity.tier);
            Assert.Contains(services.VehicleSkins.skins, s => s.id == pity.skinId);
        }
        finally
        {
            services.Dispose();
            SaveManager.OnlineMode = false;
            if (feature != null) feature.enabled = true;
        }
    }

    // The 815核爆 skin goes on a 血色浪漫 of the archive (the diamond tank, built from its config) and back to the warehouse.
    [Fact]
    public void TheCrimsonSkinGoesOnTheCrimsonTankAndBackIntoTheWarehouse()
    {
        var save = Game.NewGame();
        var (net, id) = m_Wb.Hunter();
        // The diamond tank, built from its config, is uploaded with the save (op 7) so the server
        // knows it.
        var tank = new TankStat("tank_xslm", true);
        save.tanks.Add(tank);
        string json = CloudSaveSerializer.SerializeSave(save);
        Assert.Equal(0, WorldBossServer.Request(net, 7, new SaveArchiveReq { data = json, sign = SaveSigner.Sign(json), accountId = id }).code);
        SaveManager.OnlineMode = true;
        var services = WorldBossServer.Services(WorldBossServer.Client(net), id, save);
        try
        {
            var policy = WorldBossServer.Run(services.SkinLottery("crimson")).policyVersion;
            // Up to 20 ten-draws until a crimson skin is owned.
            for (int call = 0; call < 20 && !services.VehicleSkins.skins.Any(s => s.family == "crimson"); call++)
                WorldBossServer.Run(services.SkinLottery("crimson", "lottery-draw", "cr-" + call, 10, 1, policy));
            var skin = services.VehicleSkins.skins.First(s => s.family == "crimson");
            var on = WorldBossServer.Run(services.ChangeVehicleSkin("equip", "cr-on", skin.id, tank.id, ""));
            Assert.Equal(tank.id, on.skins.Single(s => s.id == skin.id).tankId);
            var off = WorldBossServer.Run(services.ChangeVehicleSkin("unequip", "cr-off", skin.id, "", ""));
            // An empty tankId: the skin is back in the warehouse.
            Assert.Equal("", off.skins.Single(s => s.id == skin.id).tankId);
        }
        finally
        {
            services.Dispose();
            SaveManager.OnlineMode = false;
        }
    }
}

// Job 74: cosmetics chosen from Settings (WorldBossCosmeticMenu.OpenTitles): the final-hit title, owned by the
// hunter who killed the boss, is worn by the hero and taken off again; a title not owned cannot be worn.
public class WorldBossCosmeticTests : IClassFixture<WorldBossVictoryServer>
{
    readonly WorldBossVictoryServer m_Wb;
    public WorldBossCosmeticTests(WorldBossVictoryServer wb) { m_Wb = wb; }

    static void Settle(Func<bool> done)
    {
        var sw = System.Diagnostics.Stopwatch.StartNew();
        while (!done() && sw.ElapsedMilliseconds < 10000) { Program.Frame(); System.Threading.Thread.Sleep(2); }
        Assert.True(done(), string.Join("/", Options()) + " | " + Shown());
    }

    static string Shown() { return Game.Texts("Canvas/AsidePanel").FirstOrDefault() ?? ""; }
    static System.Collections.Generic.List<string> Options() { return Game.Texts("Canvas/ChoicePanel"); }

    static void Pick(string option)
    {
        Settle(() => Options().Contains(option));
        int index = Options().IndexOf(option);
        for (int i = 0; i < index; i++) Game.Key(KeyCode.DownArrow, 1);
        Game.Key(KeyCode.Z, 2);
    }

    [Fact]
    public void TheFinalHitTitleIsWornAndTakenOff()
    {
        var save = Game.NewGame();
        var (net, id) = m_Wb.Hunter();
        var wb = WorldBossServer.Client(net);
        // The kill comes first, so the services refreshed after it know the final-hit title.
        WorldBossVictoryServer.Kill(wb, id);
        var services = WorldBossServer.Services(wb, id, save);
        bool returned = false;
        try
        {
            WorldBossCosmeticMenu.OpenTitles(() => returned = true);
            // Three titles and 返回.
            Settle(() => Options().Count == 4);
            Assert.Equal(new[] { "钓鱼佬（未获得）", "最后一击（已获得）", "灾难的重组（未获得）", "返回" }, Options());
            Pick("钓鱼佬（未获得）");
            Settle(() => Shown().Contains("未获得"));
            Pick("返回");
            Pick("最后一击（已获得）");
            Settle(() => Shown().EndsWith("未穿戴</size>"));
            Pick("穿戴");
            Settle(() => Shown().Contains("称号已穿戴"));
            Assert.Equal("main1", services.Energy.finalHitTitleActorId);
            Pick("返回");
            Settle(() => Shown().EndsWith("已穿戴</size>") && Options().Contains("卸下"));
            Pick("卸下");
            Settle(() => Shown().Contains("称号已卸下"));
            Assert.Equal("", services.Energy.finalHitTitleActorId);
            Pick("返回");
            // Three 返回 close the menus back to the caller, which sets returned.
            Pick("返回");
            Pick("返回");
            Assert.True(returned);
        }
        finally { services.Dispose(); }
    }
}

// Job 75: the event epilogue (op 104 through WorldBossEpilogueClient, with the world-boss client over NetManager as
// WorldBossFeature makes them): after the campaign the hunter took part in has ended, the association's letter arrives
// (into the bag), reading it starts the quest 朋友的礼物, the talk with the agent moves it to the chest, and the gift is
// mailed once and claimed through the hot DLL's MailFeature into the bag; each step needs the one before it.
public class WorldBossEpilogueTests : IClassFixture<WorldBossVictoryServer>
{
    readonly WorldBossVictoryServer m_Wb;
    public WorldBossEpilogueTests(WorldBossVictoryServer wb) { m_Wb = wb; }

    [Fact]
    public void TheLetterTheTalkAndTheGiftFollowTheEndedCampaignInOrder()
    {
        var domain = Online.HotDomain(m_Wb);
        var (id, save) = Online.Enter(m_Wb, "ep_al");
        var wb = WorldBossServer.Client(NetManager.Instance);
        // Each action is sent as op 104.
        var epilogue = new WorldBossEpilogueClient(action => wb.Call<WbEpilogue>(104, new { action }), () => true, save, () => { });
        try
        {
            // Before the campaign ends nothing is open and marking the letter seen is refused.
            Assert.False(WorldBossServer.Run(epilogue.Action("epilogue-state")).eligible);
            Assert.Equal(2163, WorldBossServer.Fails(() => epilogue.Action("epilogue-seen")).Code);

            WorldBossVictoryServer.Kill(wb, id);
            var state = WorldBossServer.Run(epilogue.Action("epilogue-state"));
            Assert.True(state.eligible);
            Assert.Equal((true, 1, 60000L), (state.normal.available, state.normal.rank, state.normal.damage));
            Assert.False(state.extra.available);
            // Reading before seen is refused; talk before read (2161) and gift before talk (2162)
            // below likewise.
            Assert.Equal(2160, WorldBossServer.Fails(() => epilogue.Action("epilogue-read")).Code);

            WorldBossServer.Run(epilogue.Action("epilogue-seen"));
            Assert.Single(save.items, i => i.id == WorldBossEpilogueClient.LetterId);
            Assert.Equal(2161, WorldBossServer.Fails(() => epilogue.Action("epilogue-talk")).Code);
            WorldBossServer.Run(epilogue.Action("epilogue-read"));
            Assert.Equal("到共创者广场找代理人", WorldBossEpilogueClient.Objective(save.tasks.Single(t => t.id == WorldBossEpilogueClient.TaskId)));
            Assert.Equal(2162, WorldBossServer.Fails(() => epilogue.Action("epilogue-gift")).Code);
            WorldBossServer.Run(epilogue.Action("epilogue-talk"));
            Assert.Equal("打开共创者广场宝箱领取礼物", WorldBossEpilogueClient.Objective(save.tasks.Single(t => t.id == WorldBossEpilogueClient.TaskId)));

            var gift = WorldBossServer.Run(epilogue.Action("epilogue-gift"));
            Assert.True(gift.giftMailId > 0 && !gift.giftClaimed);
            // Asked again, the gift keeps its one mail.
            Assert.Equal(gift.giftMailId, WorldBossServer.Run(epilogue.Action("epilogue-gift")).giftMailId);
            Assert.True(DataUtil.itemDataDic.ContainsKey(WorldBossEpilogueClient.GiftItemId));
            Assert.True(Online.Claim(domain, gift.giftMailId));
            Assert.Single(save.items, i => i.id == WorldBossEpilogueClient.GiftItemId && !string.IsNullOrEmpty(i.instanceId));
            Assert.True(WorldBossServer.Run(epilogue.Action("epilogue-state")).giftClaimed);
            var task = save.tasks.Single(t => t.id == WorldBossEpilogueClient.TaskId);
            Assert.Equal(("done", TaskStat.Finished), (task.taskList[0].id, task.taskStat));
        }
        finally { epilogue.Dispose(); wb.Dispose(); Online.Leave(); }
    }
}

// Job 73 at the machine's panel (WorldBossSkinLotteryPanel), for an account without diamonds: the paid draw the server
// refuses (1322 钻石不足) settles, so the free draw still goes on.
public class SkinLotteryPanelTests : IClassFixture<GameServerFixture>, IDisposable
{
    readonly GameServerFixture m_Server;
    public SkinLotteryPanelTests(GameServerFixture server) { m_Server = server; }
    public void Dispose() { Town.GoOffline(); }

    static string Shown() => Town.Shown("Canvas/VehicleSkinLotteryPanel");

    [Fact]
    public void ARefusedDrawSettlesAndTheFreeDrawGoesOn()
    {
        Town.OnlineNewGame(m_Server);
        // Waits until the world-boss services are live before opening the panel.
        Town.Settle(() => WorldBossOnlineServices.Current?.Live == true);
        WorldBossSkinLotteryPanel.Open("crimson", null);
        Town.Settle(() => Shown().Contains("每日1次免费"));
        Game.Key(KeyCode.DownArrow);
        Game.Key(KeyCode.Z);   // 单抽: 35 diamonds, the account has none
        // The refused draw settles back to the machine's main text.
        Town.Settle(() => Shown().Contains("每日1次免费"));
        Game.Key(KeyCode.UpArrow);
        Game.Key(KeyCode.Z);   // 免费抽
        Town.Settle(() => Shown().Contains("获得："));
        Game.Key(KeyCode.X);
        Assert.False(GameManager.GetInstance().isPause);
    }

    // 皮肤图鉴 (TopList/11) hides the machine for the gallery; B shows the machine again.
    [Fact]
    public void TheGalleryOpensAndClosesBackToTheMachine()
    {
        Town.OnlineNewGame(m_Server);
        Town.Settle(() => WorldBossOnlineServices.Current?.Live == true);
        WorldBossSkinLotteryPanel.Open("crimson", null);
        Town.Settle(() => Shown().Contains("每日1次免费"));
        Game.Key(KeyCode.RightArrow);
        Game.Key(KeyCode.DownArrow);
        Game.Key(KeyCode.Z);
        Assert.Contains("返回", Shown());
        Assert.DoesNotContain("保底进度", Shown());
        Game.Key(KeyCode.X);
        Assert.Contains("保底进度", Shown());
        // Closing the gallery removes it.
        Assert.Null(Game.Find("Canvas/VehicleSkinLotteryPanel/SkinLotteryGallery"));
        Game.Key(KeyCode.X);
        Assert.False(GameManager.GetInstance().isPause);
    }
}
