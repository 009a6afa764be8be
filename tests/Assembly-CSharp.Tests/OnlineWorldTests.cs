using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using TorsaVia;
using UnityEngine;
using Xunit;

// Parts D and E online: a new hero's game logs in and enters zone 1 of the server stand-in (GameServerFixture) and
// plays in 主角家; other devices are raw NetClients of the same server.

// Job 31: two players in the same map see each other. Another device of another account enters 主角家 too (ops 12/13):
// its reply lists the hero where he stands, the game draws the other player with his name over his head (push 9200)
// and moves him as he moves, and the other device sees the hero step.
public class SameScreenTests : IClassFixture<GameServerFixture>, IDisposable
{
    readonly GameServerFixture m_Server;
    public SameScreenTests(GameServerFixture server) { m_Server = server; Online.Point(server); }
    public void Dispose() { Online.Leave(); }

    [Fact]
    public void TwoPlayersInTheSameMapSeeEachOtherAndTheOtherWalks()
    {
        var other = NewDevice("hunter_s2");
        Online.NewHero("hunter_s1", register: true);
        Online.Pump(() => GameManager.GetInstance().player.GetComponent<PlayerContorlNew>().MoveableNow);
        long me = NetSession.AccountId;
        var hero = GameManager.GetInstance().player.transform.position;

        var enter = Online.Request(other, 12, new EnterSceneReq { locId = "主角家", x = -2.5f, y = -0.5f, dir = "Down", unitId = "main1" });
        Assert.Equal(0, enter.code);
        var seen = JsonUtility.FromJson<EnterSceneResult>(enter.data).players.Single(p => p.accountId == me);
        Assert.Equal((hero.x, hero.y), (seen.x, seen.y));

        GameObject avatar = null;
        Online.Pump(() => (avatar = GameObject.Find("Remote_" + OtherId)) != null);
        Assert.Equal(new Vector2(-2.5f, -0.5f), (Vector2)avatar.transform.position);
        Assert.Equal("hunter_s2", avatar.GetComponentInChildren<TMPro.TMP_Text>().text); // his name over his head

        Assert.Equal(0, Online.Request(other, 13, new SceneMoveReq { x = -1.5f, y = -0.5f, dir = "Right", unitId = "main1", seq = 1 }).code);
        Online.Pump(() => Vector2.Distance(avatar.transform.position, new Vector2(-1.5f, -0.5f)) < 0.01f);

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
        Online.Pump(() => player.targetPosition != hero);
        InputDevice.HoldKey(KeyCode.RightArrow, false);
        Online.Pump(() => moved.Task.IsCompleted);
        Assert.Equal(("主角家", hero.x + 1, hero.y), (moved.Task.Result.locId, moved.Task.Result.x, moved.Task.Result.y));

        // a device in another map is not drawn
        var third = NewDevice("hunter_s3");
        Assert.Equal(0, Online.Request(third, 12, new EnterSceneReq { locId = "拉多明奇", x = 0.5f, y = -2.5f, dir = "Down", unitId = "main1" }).code);
        Online.Pump(() => false, 1, throwOnTimeout: false);
        Assert.Null(GameObject.Find("Remote_" + ThirdId));
    }

    long OtherId, ThirdId;

    NetClient NewDevice(string user)
    {
        var (c, id) = Online.Device(m_Server, user, register: true);
        if (OtherId == 0) OtherId = id; else ThirdId = id;
        return c;
    }
}

// Job 39: a battle cut off (the game closed mid-fight) is stored on the server each round (op 41); on the next entry
// to the zone the game asks for it (op 42), rebuilds the enemies with the HP they had left and carries on; the end of
// the battle clears it on the server.
public class BattleSnapshotTests : IClassFixture<GameServerFixture>, IDisposable
{
    readonly GameServerFixture m_Server;
    public BattleSnapshotTests(GameServerFixture server)
    {
        m_Server = server;
        Online.Point(server);
        // the game asks once per zone and process: this test is a fresh start of the game
        typeof(BattleSnapshotFeature).GetField("_askedForServer", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, -1L);
    }
    public void Dispose() { Online.Leave(); }

    [Fact]
    public void ABattleLeftOffIsResumedWithTheEnemiesHpLeftAndClearedWhenItEnds()
    {
        var (device, _) = Online.Device(m_Server, "hunter_b1", register: true);
        var cut = new BattleSnapshotFeature.BattleSnapshotDto { tag = "", turn = 3, enemies = "Enemy_0001@0@20", hp = "5", names = "受伤的巨蚁", pos = "0.00,0.00" };
        Assert.Equal(0, Online.Request(device, 41, new BattleSnapshotFeature.BattleSnapshotReqDto { data = JsonUtility.ToJson(cut) }).code);
        device.ForceClose();

        Online.NewHero("hunter_b1", register: false);
        Online.Pump(() => BattleManager.GetInstance() != null && BattleManager.GetInstance().battlers.Any(b => b.battlerTeam == BattlerTeam.Enemy), 20);
        Online.Pump(() => BattleMsgPanel.LastMsg == "战斗继续！", 20);
        var ant = BattleManager.GetInstance().battlers.Single(b => b.battlerTeam == BattlerTeam.Enemy);
        Assert.Equal(("Enemy_0001", 5, 20, "受伤的巨蚁"), (ant.id, ant.enemyHp, ant.enemyHpMax, ant.battlerName));

        var save = SaveManager.GetSavePlayer();
        for (int round = 0; round < 20 && GameManager.GetInstance().BattleSceneBusy(); round++)
        {
            var menu = BattleMenuPanel.GetInstance();
            if (menu != null && menu.activeUI == menu.gameObject) { Online.Key(KeyCode.Z); Online.Key(KeyCode.Z); }
            else Online.Key(KeyCode.Z);
        }
        Assert.False(GameManager.GetInstance().BattleSceneBusy());
        Assert.Equal(6, save.actors[0].exp);

        Online.Pump(() => false, 1, throwOnTimeout: false);
        var left = JsonUtility.FromJson<BattleSnapshotFeature.BattleSnapshotResultDto>(GameServerFixture.Pump(NetManager.Instance.RequestAsync(42, null)).data);
        Assert.True(string.IsNullOrEmpty(left.data));
    }
}

// Job 37: co-op battle. With a party mate standing near him in the same map, the hero's encounter opens a battle room
// on the server (op 29) that invites the mate (push 9402). A mate who joins (hello with his team, op 31) stands in the
// host's battle as his own units: his command (op 31) each round is carried out by his hero and played to him (push
// 9403), with no stand-in command from the host; as the mate, the hero sees the host's units act beside his own; when
// the mate leaves the room (op 30) the host fights on alone and wins the battle as usual.
public class TeamBattleTests : IClassFixture<GameServerFixture>, IDisposable
{
    readonly GameServerFixture m_Server;
    public TeamBattleTests(GameServerFixture server) { m_Server = server; Online.Point(server); }
    public void Dispose() { Online.Leave(); }

    /// <summary>The hero and a mate device in one party in 主角家; the hero walks the yard until the ant turns up.</summary>
    (SavePlayer, NetClient, long, System.Collections.Concurrent.ConcurrentQueue<NetMsg>, long) Encounter(string host, string mateName)
    {
        var (mate, mateId) = Online.Device(m_Server, mateName, register: true);
        var pushes = new System.Collections.Concurrent.ConcurrentQueue<NetMsg>();
        mate.OnServerPush += m => pushes.Enqueue(m);
        var save = Online.NewHero(host, register: true);
        var gm = GameManager.GetInstance();
        var player = gm.player.GetComponent<PlayerContorlNew>();
        Online.Pump(() => player.MoveableNow);
        Assert.Equal(0, Online.Request(mate, 12, new EnterSceneReq { locId = "主角家", x = -1.5f, y = -0.5f, dir = "Down", unitId = "main1" }).code);

        // the party: the hero invites the mate (op 23, as the party window of the hot-update side does), who accepts
        var invite = GameServerFixture.Pump(NetManager.Instance.RequestAsync(23, "{\"targetName\":\"" + mateName + "\"}"));
        Assert.Equal(0, invite.code);
        long teamId = (long)JObject.Parse(invite.data)["teamId"];
        Assert.Equal(0, Online.Request(mate, 24, "{\"teamId\":" + teamId + ",\"accept\":true}").code);
        Online.Pump(() => TeamBattleClient.TeamMateCount == 1);

        // into the yard until the ant turns up: the room opens and the mate is invited
        Online.Walk(KeyCode.DownArrow, 2);
        Online.Walk(KeyCode.RightArrow, 6);
        for (int i = 0; i < 60 && !gm.BattleSceneBusy(); i++) Online.Walk(i % 2 == 0 ? KeyCode.DownArrow : KeyCode.UpArrow, 1);
        Online.Pump(() => TeamBattleClient.CurrentRoomId > 0);
        long room = TeamBattleClient.CurrentRoomId;
        Assert.True(TeamBattleClient.HasRemoteMate);
        Online.Pump(() => pushes.Any(m => m.op == 9402 && (int)JObject.Parse(m.data)["action"] == 1));
        Assert.Equal(room, (long)JObject.Parse(pushes.First(m => m.op == 9402).data)["roomId"]);
        return (save, mate, mateId, pushes, room);
    }

    [Fact]
    public void TheMateJoinsTheHostsBattleAndCommandsHisOwnHero()
    {
        var (save, mate, mateId, pushes, room) = Encounter("hunter_t3", "hunter_t4");
        string mine = mateId + ":main1";
        var (acts, ended) = Online.PlayAsMate(mate, mateId, pushes, room, save, null,
            () => JsonUtility.ToJson(new CmdPayload { who = mine, type = (int)BattleCommanType.Fangyu }));
        Assert.False(GameManager.GetInstance().BattleSceneBusy());
        Assert.True(ended);
        Assert.Equal(new[] { "Fangyu" }, acts.Where(a => a.who == mine).Select(a => a.kind).Distinct());
        Assert.Equal(6, save.actors[0].exp);
    }

    [Fact]
    public void AsTheMateTheHeroSeesTheHostsHeroActBesideHisOwn()
    {
        var (host, hostId) = Online.Device(m_Server, "hunter_t5", register: true);
        var pushes = new System.Collections.Concurrent.ConcurrentQueue<NetMsg>();
        host.OnServerPush += m => pushes.Enqueue(m);
        var save = Online.NewHero("hunter_t6", register: true);
        Online.Pump(() => Fight.Player.MoveableNow);
        var at = Fight.Player.transform.position;
        Assert.Equal(0, Online.Request(host, 12, new EnterSceneReq { locId = "主角家", x = at.x + 1, y = at.y, dir = "Down", unitId = "main1" }).code);
        var invite = Online.Request(host, 23, "{\"targetName\":\"hunter_t6\"}");
        long teamId = (long)JObject.Parse(invite.data)["teamId"];
        Assert.Equal(0, GameServerFixture.Pump(NetManager.Instance.RequestAsync(24, "{\"teamId\":" + teamId + ",\"accept\":true}")).code);

        // the other player meets the ant: his room takes the hero in, his setup brings his team (named 贝塔)
        long room = (long)JObject.Parse(Online.Request(host, 29, new JObject { ["enemyPrefab"] = "EG_00001", ["enemies"] = "Enemy_0001@0@20", ["locId"] = "主角家", ["teamId"] = teamId }).data)["roomId"];
        var hostSave = CloudSaveManager.DeserializeSave(CloudSaveManager.SerializeTeamSnapshot(save));
        hostSave.nameDic["main1"] = "贝塔";
        void Frame(int type, string data) => Assert.Equal(0, Online.Request(host, 32, new JObject { ["roomId"] = room, ["type"] = type, ["seq"] = 0, ["data"] = data }).code);
        Online.Pump(() => pushes.Any(m => m.op == 9403 && (int)JObject.Parse(m.data)["type"] == 22));
        Frame(1, JsonUtility.ToJson(new SetupPayload { accountId = hostId, enemyPrefab = "EG_00001", enemies = "Enemy_0001@0@20",
            team = CloudSaveManager.SerializeTeamSnapshot(hostSave) }));
        Online.Pump(() => BattleManager.GetInstance() != null && BattleMsgPanel.GetInstance() != null);
        Frame(3, JsonUtility.ToJson(new TurnPayload { turnNum = 1 }));
        Frame(4, JsonUtility.ToJson(new ActPayload { who = hostId + ":main1", kind = "HumanWeapon", targets = "e:巨蚁" }));
        Online.Pump(() => BattleMsgPanel.LastMsg == "贝塔 行动！");
        Assert.Equal(2, BattleManager.GetInstance().battlers.Count(b => b.battlerTeam == BattlerTeam.Player));

        Frame(12, JsonUtility.ToJson(new EndPayload { isWin = 1, exp = 6, gold = 12 }));
        for (int i = 0; i < 20 && GameManager.GetInstance().BattleSceneBusy(); i++) Online.Key(KeyCode.Z);
        Assert.False(GameManager.GetInstance().BattleSceneBusy());
        Assert.Equal(6, save.actors[0].exp);
    }

    [Fact]
    public void AsTheMateTheHeroKeepsTheLootOfAFoeFelledJustBeforeTheEnd()
    {
        var (host, hostId) = Online.Device(m_Server, "hunter_t7", register: true);
        var pushes = new System.Collections.Concurrent.ConcurrentQueue<NetMsg>();
        host.OnServerPush += m => pushes.Enqueue(m);
        var save = Online.NewHero("hunter_t8", register: true);
        Online.Pump(() => Fight.Player.MoveableNow);
        var at = Fight.Player.transform.position;
        Assert.Equal(0, Online.Request(host, 12, new EnterSceneReq { locId = "主角家", x = at.x + 1, y = at.y, dir = "Down", unitId = "main1" }).code);
        var invite = Online.Request(host, 23, "{\"targetName\":\"hunter_t8\"}");
        long teamId = (long)JObject.Parse(invite.data)["teamId"];
        Assert.Equal(0, GameServerFixture.Pump(NetManager.Instance.RequestAsync(24, "{\"teamId\":" + teamId + ",\"accept\":true}")).code);

        // the other player meets a killer bug (Enemy_0034, which always leaves a 滑溜溜细胞); the hero joins as his mate
        long room = (long)JObject.Parse(Online.Request(host, 29, new JObject { ["enemyPrefab"] = "EG_00001", ["enemies"] = "Enemy_0034@0@20", ["locId"] = "主角家", ["teamId"] = teamId }).data)["roomId"];
        var hostSave = CloudSaveManager.DeserializeSave(CloudSaveManager.SerializeTeamSnapshot(save));
        void Frame(int type, string data) => Assert.Equal(0, Online.Request(host, 32, new JObject { ["roomId"] = room, ["type"] = type, ["seq"] = 0, ["data"] = data }).code);
        Online.Pump(() => pushes.Any(m => m.op == 9403 && (int)JObject.Parse(m.data)["type"] == 22));
        Frame(1, JsonUtility.ToJson(new SetupPayload { accountId = hostId, enemyPrefab = "EG_00001", enemies = "Enemy_0034@0@20",
            team = CloudSaveManager.SerializeTeamSnapshot(hostSave) }));
        Online.Pump(() => BattleManager.GetInstance() != null && BattleMsgPanel.GetInstance() != null
            && BattleManager.GetInstance().battlers.Any(b => b.battlerTeam == BattlerTeam.Enemy));
        var foe = BattleManager.GetInstance().battlers.Single(b => b.battlerTeam == BattlerTeam.Enemy);

        // the host's last blow fells the bug and the end frame follows at once, before the death has been played here
        Frame(7, JsonUtility.ToJson(new DeadPayload { who = TeamBattleClient.WhoOf(foe) }));
        Frame(12, JsonUtility.ToJson(new EndPayload { isWin = 1, exp = 6, gold = 12 }));
        for (int i = 0; i < 20 && GameManager.GetInstance().BattleSceneBusy(); i++) Online.Key(KeyCode.Z);
        Assert.False(GameManager.GetInstance().BattleSceneBusy());
        Assert.Contains(save.items, i => i != null && i.id == "hualiuliuxibao");
    }

    [Fact]
    public void AnEncounterInvitesTheMateNearbyAndTheHostFinishesAloneWhenHeLeaves()
    {
        var (save, mate, _, _, room) = Encounter("hunter_t1", "hunter_t2");
        var gm = GameManager.GetInstance();

        // the mate leaves; the host finishes the fight alone
        Assert.Equal(0, Online.Request(mate, 30, "{\"roomId\":" + room + ",\"reason\":\"leave\",\"text\":\"离开\"}").code);
        for (int round = 0; round < 40 && gm.BattleSceneBusy(); round++) Online.Key(KeyCode.Z);
        Assert.False(gm.BattleSceneBusy());
        Assert.Equal(6, save.actors[0].exp);
        Assert.Equal(12, save.gold);
    }
}

// Job 70 (team): the party's leader, who has fought on his way (the ant of the yard), starts 组队挑战 as the hub does
// (op 76, WorldBossBattle.Accept, the boss's group): the room's setup names the session the mate accepted from the
// team-start frame (not the group of the leader's last fight), so the mate enters; his tank's gun fires at the boss at
// his command, as his own unit (its hits count for his account). When the leader escapes, the fight ends on both sides
// (the mate gets the end frame and the room closes) even if the leader reads the result for longer than the host's
// 8 s token fallback.
public class WorldBossTeamTests : IClassFixture<WorldBossServer>, IDisposable
{
    readonly WorldBossServer m_Wb;
    public WorldBossTeamTests(WorldBossServer wb) { m_Wb = wb; Online.Point(wb.Server); }
    public void Dispose() { Online.Leave(); }

    /// <summary>The leader's party with a mate device (invited by name, accepted, beside him in 主角家) starts 组队挑战
    /// as the hub does (op 76, WorldBossBattle.Accept); returns once the mate is told of the room. prepare readies the
    /// leader's hero first.</summary>
    (NetClient mate, long mateId, System.Collections.Concurrent.ConcurrentQueue<NetMsg> pushes, SavePlayer save, long activityId, TorsaVia.WorldBoss.WbStart start)
        TeamChallenge(string mateName, string leaderName, Action<SavePlayer> prepare)
    {
        var (mate, mateId) = Online.Device(m_Wb.Server, mateName, register: true);
        var pushes = new System.Collections.Concurrent.ConcurrentQueue<NetMsg>();
        mate.OnServerPush += m => pushes.Enqueue(m);
        var save = Online.NewHero(leaderName, register: true);
        Online.Pump(() => Fight.Player.MoveableNow);
        prepare(save);

        var invite = GameServerFixture.Pump(NetManager.Instance.RequestAsync(23, "{\"targetName\":\"" + mateName + "\"}"));
        long teamId = (long)JObject.Parse(invite.data)["teamId"];
        Assert.Equal(0, Online.Request(mate, 24, "{\"teamId\":" + teamId + ",\"accept\":true}").code);
        var at = Fight.Player.transform.position;
        Assert.Equal(0, Online.Request(mate, 12, new EnterSceneReq { locId = "主角家", x = at.x - 1, y = at.y, dir = "Down", unitId = "main1" }).code);
        Online.Pump(() => TeamBattleClient.TeamMateCount == 1);

        var wb = WorldBossServer.Client(NetManager.Instance);
        var activity = WorldBossServer.Run(wb.Activity());
        var start = WorldBossServer.Run(wb.Team(activity.activityId, teamId, new[] { NetSession.AccountId, mateId }));
        Assert.True(TorsaVia.WorldBoss.WorldBossBattle.Accept(wb, start, true, true));
        GameManager.GetInstance().OnBattleForEnemyGroup(TorsaVia.WorldBoss.WorldBossBattle.EnemyGroup);
        Online.Pump(() => TeamBattleClient.CurrentRoomId > 0 && pushes.Any(m => m.op == 9402));
        return (mate, mateId, pushes, save, activity.activityId, start);
    }

    [Fact]
    public void TheMateEntersTheLeadersTeamChallengeAndFiresHisOwnGun()
    {
        var (mate, mateId, pushes, save, activityId, start) = TeamChallenge("wbt_mate", "wbt_leader", save =>
        {
            Fight.StepIntoTheYardUntilAnEncounter();
            Fight.AttackUntilTheBattleEnds();
            var tank = save.GetTankStatById("tank_jipu");   // the boss takes damage from weapons only: the party comes by tank
            tank.engine[0] = new ItemInstance("te_0002", 1);
            tank.holes[0] = new ItemInstance("ta_0008", 1) { ammoNum = 20 };
            tank.sp = 150000;                                // armour the boss does not get through: a blow past it breaks a part (the gun) for the fight
            save.actors[0].tankId = tank.id;
        });

        string mine = mateId + ":main1";
        bool faster = false;   // the leader, a little faster than the mate's snapshot, breaks a 火焰 shield before the mate's shot
        var (acts, _) = Online.PlayAsMate(mate, mateId, pushes, TeamBattleClient.CurrentRoomId, save,
            setup => Assert.Equal("WorldBoss_" + start.sessionId, setup.enemyPrefab),
            () => JsonUtility.ToJson(new CmdPayload { who = mine, type = (int)BattleCommanType.TankWeapon, id = "ta_0008",
                targets = TeamBattleClient.WhoOf(BattleManager.GetInstance().battlers.First(b => b.battlerTeam == BattlerTeam.Enemy)),
                wbRound = TorsaVia.WorldBoss.WorldBossBreakBenefits.Round, wbPhase = TorsaVia.WorldBoss.WorldBossBreakBenefits.CommandPhase }),
            () => { if (!faster) { save.actors[0].speed += 1; faster = true; } Online.Key(KeyCode.Z); });
        Assert.False(GameManager.GetInstance().BattleSceneBusy());
        Assert.Contains(acts, a => a.who == mine && a.kind == "TankWeapon");
        var shields = new TorsaVia.WorldBoss.WorldBossMechanics(start.battleSeed, start.bossData.maxRounds);   // the session's round elements
        if (Enumerable.Range(1, start.bossData.maxRounds).Any(r => shields.BeginRound(r) && shields.Property == AttackProperty.Fire))
            Assert.True(WorldBossServer.Run(WorldBossServer.Client(mate).Personal(activityId)).teamDamage > 0);
    }

    [Fact]
    public void TheLeaderEscapesTheTeamChallengeAndItEndsOnBothSides()
    {
        var (mate, mateId, pushes, save, _, _) = TeamChallenge("wbt_mate2", "wbt_leader2", _ => { });
        var told = new System.Collections.Concurrent.ConcurrentQueue<NetMsg>();
        mate.OnServerPush += m => told.Enqueue(m);

        // the leader chooses 逃跑 at his menu and reads the result for a while (longer than the host's 8 s token fallback)
        UnityEngine.Random.InitState(3);
        Online.PlayAsMate(mate, mateId, pushes, TeamBattleClient.CurrentRoomId, save, null,
            () => JsonUtility.ToJson(new CmdPayload { who = mateId + ":main1", type = (int)BattleCommanType.Fangyu,
                wbRound = TorsaVia.WorldBoss.WorldBossBreakBenefits.Round, wbPhase = TorsaVia.WorldBoss.WorldBossBreakBenefits.CommandPhase }), () =>
            {
                var menu = BattleMenuPanel.GetInstance();
                if (menu != null && menu.activeUI == menu.gameObject) Fight.Choose(5);
                if (BattleMsgPanel.LastMsg.StartsWith("本次挑战结束")) Game.Wait(10);
                Online.Key(KeyCode.Z);
            });
        Assert.False(GameManager.GetInstance().BattleSceneBusy());
        Assert.False(TorsaVia.WorldBoss.WorldBossBattle.Active);
        Online.Pump(() => !GameManager.GetInstance().isPause, 10);
        Assert.Equal("主角家", GameManager.GetInstance().activeGameSceneId);
        Assert.Contains(told, m => m.op == 9403 && (int)JObject.Parse(m.data)["type"] == 12 && (int)JObject.Parse((string)JObject.Parse(m.data)["data"])["escaped"] == 1);
        Assert.Contains(told, m => m.op == 9402 && (int)JObject.Parse(m.data)["action"] == 2);
    }
}

file static class Online
{
    internal static void Point(GameServerFixture server)
    {
        Game.Boot();
        Environment.SetEnvironmentVariable("PROGRAM_DATA", Path.Combine(Path.GetTempPath(), "program-tests-" + Guid.NewGuid().ToString("N")));
        PlayerPrefs.Reload();
        SetAddress(server.Port, "http://127.0.0.1:" + server.PatchPort);
    }

    internal static void Leave()
    {
        var net = NetManager.Instance;
        NetSession.Reset();                     // offline first, so the dropped connection is not reconnected
        SaveManager.OnlineMode = false;
        if (net != null && net.Connected) net.Client.ForceClose();
        if (net != null) net.ClearKicked();
        KickNoticeDialog.Close();
        SaveManager.BindOnlineAccount(0);
        CloudSaveManager.ResetSessionState();
        EquipmentGrantClient.SetSupported(false);
        SetAddress(1, "http://127.0.0.1:1");
        Pump(() => false, 0.1f, throwOnTimeout: false);
    }

    /// <summary>Another device: connects, (registers,) logs in and enters the zone; returns it and its account id.</summary>
    internal static (NetClient, long) Device(GameServerFixture server, string user, bool register)
    {
        var c = new NetClient();
        Assert.True(GameServerFixture.Pump(c.ConnectAsync("127.0.0.1", server.Port)));
        if (register) Assert.Equal(0, Request(c, 1, new RegisterReq { username = user, password = "abc123", deviceId = "dev-" + user }).code);
        var login = Request(c, 2, new LoginReq { username = user, password = "abc123", version = "0.1" });
        var result = JsonUtility.FromJson<LoginResult>(login.data);
        Assert.Equal(0, Request(c, 6, new EnterZoneReq { token = result.token }).code);
        return (c, result.accountId);
    }

    internal static void Walk(KeyCode key, int n)
    {
        var player = GameManager.GetInstance().player.GetComponent<PlayerContorlNew>();
        for (int i = 0; i < n; i++)
        {
            var before = player.targetPosition;
            InputDevice.HoldKey(key, true);
            for (int f = 0; f < 60 && player.targetPosition == before; f++) Game.Frames(1);
            InputDevice.HoldKey(key, false);
            Pump(() => false, 0.3f, throwOnTimeout: false);
        }
    }

    /// <summary>A mate device in the host's battle room (push 9403, op 31): hello with its team (here the host's own
    /// snapshot), ready on each setup, its command when a command window opens, receipts of what it has played; the
    /// hero presses A meanwhile (or does what <paramref name="hero"/> does). Returns the acts it was sent and whether the end frame was a win.</summary>
    internal static (System.Collections.Generic.List<ActPayload>, bool) PlayAsMate(NetClient mate, long mateId,
        System.Collections.Concurrent.ConcurrentQueue<NetMsg> pushes, long room, SavePlayer save, Action<SetupPayload> onSetup, Func<string> command, Action hero = null)
    {
        var gm = GameManager.GetInstance();
        void Frame(int type, string data) => Assert.Equal(0, Request(mate, 31, new JObject { ["roomId"] = room, ["type"] = type, ["seq"] = 0, ["data"] = data }).code);
        string team = JsonUtility.ToJson(new TeamSnapshotWrap { accountId = mateId, team = CloudSaveManager.SerializeTeamSnapshot(save) });
        Frame(22, team);
        var acts = new System.Collections.Generic.List<ActPayload>();
        int played = 0, seen = 0;
        bool ended = false, won = false;
        for (int round = 0; round < 320 && (gm.BattleSceneBusy() || !ended); round++)
        {
            (hero ?? (() => Key(KeyCode.Z)))();
            while (pushes.TryDequeue(out var m))
            {
                if (m.op != 9403) continue;
                var f = JObject.Parse(m.data);
                int type = (int)f["type"];
                seen = Math.Max(seen, (int)f["seq"]);
                if (type == 1) { onSetup?.Invoke(JsonUtility.FromJson<SetupPayload>((string)f["data"])); Frame(2, team); }
                if (type == 12) { ended = true; won = (int)JObject.Parse((string)f["data"])["isWin"] == 1; }
                if (type != 4) continue;
                var act = JsonUtility.FromJson<ActPayload>((string)f["data"]);
                acts.Add(act);
                if (act.kind == "cmdOpen") Frame(14, command());
            }
            if (seen > played && !ended) Frame(27, "{\"seq\":" + (played = seen) + "}");   // the room closes after the end frame
        }
        return (acts, won);
    }

    internal static void Key(KeyCode key)
    {
        InputDevice.PressKey(key);
        Pump(() => false, 0.5f, throwOnTimeout: false);
    }

    internal static NetMsg Request(NetClient c, int op, object payload)
    {
        var done = new TaskCompletionSource<NetMsg>();
        c.Send(op, payload, m => done.TrySetResult(m));
        return GameServerFixture.Pump(done.Task);
    }

    internal static void SetAddress(int port, string patchRoot)
    {
        var a = ServerAddressConfig.Current;
        a.Host = "127.0.0.1";
        a.Port = port;
        a.Root = patchRoot;
    }

    /// <summary>Runs frames, with a short real pause each for the server's replies, until done.</summary>
    internal static void Pump(Func<bool> done, float seconds = 20, bool throwOnTimeout = true)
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

    /// <summary>A new hero (offline, in 主角家) whose game then logs in and enters zone 1 of the server the way the
    /// title's login and ServerSelectLogic do (ops 1, 2, 6), so it plays online from here.</summary>
    internal static SavePlayer NewHero(string user, bool register)
    {
        var save = Game.NewGame();
        var mgr = NetManager.Instance;
        Assert.True(GameServerFixture.Pump(mgr.EnsureConnectedAsync()));
        if (register) Assert.Equal(0, GameServerFixture.Pump(mgr.RequestAsync(1, new RegisterReq { username = user, password = "abc123", deviceId = "dev-" + user })).code);
        var login = JsonUtility.FromJson<LoginResult>(GameServerFixture.Pump(mgr.RequestAsync(2, new LoginReq { username = user, password = "abc123", version = "0.1" })).data);
        NetSession.Username = user;
        NetSession.Token = login.token;
        var zone = GameServerFixture.Pump(mgr.RequestAsync(6, new EnterZoneReq { token = login.token }));
        Assert.Equal(0, zone.code);
        var entered = JsonUtility.FromJson<EnterZoneResult>(zone.data);
        NetSession.AccountId = entered.accountId;
        NetSession.ServerId = entered.serverId > 0 ? entered.serverId : 1;
        NetSession.ServerName = "1区";
        NetSession.ResumeToken = entered.resumeToken ?? "";
        NetSession.ZoneHost = "127.0.0.1";
        NetSession.UdpPort = entered.udpPort;
        RealtimeUdpClient.Start(NetSession.ZoneHost, NetSession.UdpPort, NetSession.ResumeToken);
        SaveManager.OnlineMode = true;
        return save;
    }
}
