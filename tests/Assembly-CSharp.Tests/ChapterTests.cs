using System.Linq;
using UnityEngine;
using Xunit;

// Job 63: the Guanghuan tower (GuanghuanInteraction → GuanghuanTowerMission, stories from GuanghuanTower/Stories):
// the girl at the door asks for help and her talk starts the mission (its guanghuan action, run when the talk ends);
// a chest gives its story's item once; the lift needs the power that the 3F computer restores.
public class GuanghuanTests
{
    static GameObject Facing(string kind, GuanghuanPortal portal = null)
    {
        // The NPC placed in front of the hero carries a GuanghuanInteraction set to the given kind
        // and portal.
        return Talks.NpcInFront(go => { var i = go.AddComponent<GuanghuanInteraction>(); i.kind = kind; i.portal = portal; }, 12);
    }

    static string Hint()
    {
        Game.Key(KeyCode.Z, 60);   // the hint types out
        var text = Game.Texts("Canvas/AsidePanel").FirstOrDefault();
        Game.Key(KeyCode.X, 10);
        Assert.False(GameManager.GetInstance().isPause);
        return text;
    }

    [Fact]
    public void TheGirlsTalkStartsTheMissionAndTheChestAndLiftKeepTheirRules()
    {
        var save = Game.NewGame();
        var girl = Facing("daughter");
        Game.Key(KeyCode.Z);
        var lines = Talks.PlayOn();
        Assert.Equal(new[] { "女孩|求求你，救救我爸爸兹玛！\n他进了光环大楼就再没出来。", "女孩|我带你进去，跟我来！" }, lines);
        // The talk sets the entry flag as it ends.
        Assert.Equal(1, GuanghuanTowerMission.Flag("ghl-entry"));
        // Removed, so the next NPC placed in front of the hero stands on a free cell.
        Object.Destroy(girl);

        var chest = Facing("chest_1f");
        // Summed over all stacks, since the item may be split across several.
        int tools = save.items.Where(i => i.id == "tt_0003").Sum(i => i.num);
        Game.Key(KeyCode.Z);
        Assert.Equal(new[] { "|箱子里有一套露营用具。" }, Talks.PlayOn());
        Assert.Equal(tools + 1, save.items.Where(i => i.id == "tt_0003").Sum(i => i.num));
        Assert.Equal(1, GuanghuanTowerMission.Flag(GuanghuanTowerMission.ChestFlag("chest_1f")));
        // A chest already opened only shows a hint and gives nothing more.
        Assert.Equal("里面什么也没有。", Hint());
        Assert.Equal(tools + 1, save.items.Where(i => i.id == "tt_0003").Sum(i => i.num));
        Object.Destroy(chest);

        var lift = Facing("portal", new GuanghuanPortal { kind = "lift", targetMap = "光环大楼3F", targetAnchor = "lift" });
        // Before the computer is used, the lift refuses.
        Assert.Equal("电梯没有电，动不了。", Hint());
        Object.Destroy(lift);
        Facing("computer");
        Assert.Equal("启动了供电系统。\n电梯恢复运转了！", Hint());
        Assert.Equal(1, GuanghuanTowerMission.Flag("ghl-power"));
        // Using the computer again only reports that the power is on.
        Assert.Equal("供电正常，电梯可以使用。", Hint());
    }
}

// Job 64: Yier town is a JSON town map (YierTownMap): a teleport to its entry anchor arrives there, one to an entry it
// does not have is refused before the current map is left (ValidateForArrival), as is an anchor on a blocked cell;
// in town the hero walks only on the layout's walkable cells.
public class YierTownTests
{
    static Vector3 Hero() { return GameManager.GetInstance().player.transform.position; }

    /// <summary>Holds the arrow until the hero starts a step (or for half a second), then lets him finish it.</summary>
    static void Step(KeyCode arrow)
    {
        var start = Hero();
        InputDevice.HoldKey(arrow, true);
        for (int i = 0; i < 30 && Hero() == start; i++) Game.Frames(1);
        InputDevice.HoldKey(arrow, false);
        Game.Frames(40);
    }

    [Fact]
    public void TheHeroArrivesAtTheEntryAndWalksOnlyOnWalkableCells()
    {
        Game.NewGame();
        var gm = GameManager.GetInstance();
        // An anchor the map does not have is refused, and the hero stays on the current map.
        gm.OnTP("伊尔镇", "nowhere", false);
        Game.Frames(5);
        Assert.NotEqual("伊尔镇", gm.activeGameSceneId);

        gm.OnTP("伊尔镇", "entry", false);
        Game.Until(() => gm.activeGameSceneId == "伊尔镇" && gm.player.GetComponent<PlayerContorlNew>().MoveableNow, 10);
        var map = gm.gameSceneRoot.GetComponentInChildren<YierTownMap>();
        // Layout cells are centred on .5, so the entry cell's centre is at local (10.5, -14.5).
        Assert.Equal(map.transform.TransformPoint(new Vector3(10.5f, -14.5f, 0)).x, Hero().x, 3);
        Assert.Equal(map.transform.TransformPoint(new Vector3(10.5f, -14.5f, 0)).y, Hero().y, 3);

        Step(KeyCode.UpArrow);
        // One step up moves one cell: -14.5 becomes -13.5.
        Assert.Equal(map.transform.TransformPoint(new Vector3(10.5f, -13.5f, 0)).y, Hero().y, 3);
        var before = Hero();
        Step(KeyCode.UpArrow);      // the fountain
        Step(KeyCode.RightArrow);   // a bench
        // Both blocked steps leave the hero where he was.
        Assert.Equal(before, Hero());
        Step(KeyCode.LeftArrow);
        Assert.Equal(map.transform.TransformPoint(new Vector3(9.5f, -13.5f, 0)).x, Hero().x, 3);
    }

    [Fact]
    public void AnEntryOnABlockedCellOrAnIncompleteLayoutIsRefused()
    {
        Game.NewGame();
        YierTownMap Map(string json)
        {
            var go = new GameObject("town");
            // Kept inactive, so the component does not wake before its layout is set.
            go.SetActive(false);
            var town = go.AddComponent<YierTownMap>();
            town.layout = new TextAsset(json) { name = "test" };
            return town;
        }
        // A 2×1 map: anchor a on the walkable cell at column 0, anchor b on the blocked cell at
        // column 1.
        string Layout(string walkable) => "{ mapId: '伊尔镇', width: 2, height: 1, cells: [0,0], walkable: " + walkable +
            ", anchors: [ { id: 'a', col: 0, row: 0 }, { id: 'b', col: 1, row: 0 } ] }";

        var town = Map(Layout("[true,false]"));
        town.ValidateForArrival("a");
        Assert.Equal("地图 伊尔镇 的入口 b 不在可走格上", Assert.Throws<System.InvalidOperationException>(() => town.ValidateForArrival("b")).Message);
        Assert.Equal("地图 伊尔镇 没有入口 c", Assert.Throws<System.InvalidOperationException>(() => town.ValidateForArrival("c")).Message);
        // A child tagged TP_END named c is accepted as entry c even though the layout does not
        // list it.
        new GameObject("c") { tag = "TP_END" }.transform.SetParent(town.transform, false);
        town.ValidateForArrival("c");
        // Only one walkable flag for a map two cells wide makes the layout incomplete.
        Assert.StartsWith("城镇地图数据不完整", Assert.Throws<System.InvalidOperationException>(() => Map(Layout("[true]")).ValidateForArrival("a")).Message);
    }
}

// Job 65: the Wuge village chapter. The dock's ferry (YierInteraction "wuge-dock" → WugeDockMission) is held by
// Varu's gang until they are beaten (offline: the chapter's own win record), then offers the crossing; a mine
// (WugeVillageStory.ApplyMineArmorDamage) takes 100 armor from every tank in use, never below 0, and spares the others.
public class WugeVillageTests
{
    static YierTownMap Dock()
    {
        var go = new GameObject("无歌村码头");
        go.SetActive(false);
        go.AddComponent<YierTownMap>().layout = new TextAsset(@"{ mapId: '无歌村码头', width: 2, height: 1, nativeTileSet: 'YierTown/Tiles',
            cells: [0,0], walkable: [true,true], anchors: [ { id: 'entry', col: 0, row: 0 } ] }") { name = "无歌村码头" };
        // Turned on only after the layout is set; the frames let the map build.
        go.SetActive(true);
        Game.Frames(5);
        return go.GetComponent<YierTownMap>();
    }

    static System.Collections.Generic.List<string> Said()
    {
        var lines = new System.Collections.Generic.List<string>();
        Game.Key(KeyCode.Z, 60);
        // Stops when a choice panel opens, so the question is left waiting for an answer.
        for (int i = 0; i < 10 && AsidePanel.GetInstance().gameObject.activeSelf && !ChoicePanel.GetInstance().gameObject.activeSelf; i++)
        {
            lines.Add(Game.Texts("Canvas/AsidePanel").FirstOrDefault());
            Game.Key(KeyCode.X, 60);
        }
        return lines;
    }

    [Fact]
    public void TheFerryWaitsForVarusGangToBeBeaten()
    {
        var save = Game.NewGame();
        var dock = Dock();
        Talks.NpcInFront(go => { var i = go.AddComponent<YierInteraction>(); i.map = dock; i.kind = "wuge-dock"; }, 12);
        Assert.Equal(new[] { "瓦鲁一伙霸占着码头。", "现在开不了船。" }, Said());
        Assert.False(GameManager.GetInstance().isPause);

        // Offline, the chapter's own win record stands in for the server and sets the dock's event
        // stat.
        SoluChapterClient.MarkOfflineWin("varu");
        Assert.Equal(1, save.GetEventStat("wuge-dock-won"));
        Assert.Equal(new[] { "前往对岸？" }, Said());
        Assert.Equal(new[] { "是", "否" }, Game.Texts("Canvas/ChoicePanel"));
        Game.Key(KeyCode.X, 10);
        Assert.False(GameManager.GetInstance().isPause);
    }

    [Fact]
    public void AMineDamagesTheArmorOfTheTanksInUseOnly()
    {
        var save = Game.NewGame();
        var tanks = save.tanks.Take(3).ToList();
        save.actors[0].tankId = tanks[0].id;
        // Tanks 0 and 1 are in use (the hero's and the towed one); tank 2 is not.
        save.qianyinTankId = tanks[1].id;
        tanks[0].sp = 250; tanks[1].sp = 60; tanks[2].sp = 250;
        WugeVillageStory.ApplyMineArmorDamage(save);
        // 250 − 100 = 150; 60 − 100 is held at 0; the unused tank keeps 250.
        Assert.Equal(new[] { 150, 0, 250 }, tanks.Select(t => t.sp));
    }
}

// Job 66: the Solu chapter's state lives on the server (SoluChapterClient, ops 2601/2602): the game reads the flags,
// an action's receipt is applied once (a chest's item is not given again when the action is answered as a replay),
// flags become the save's story switches, and an action the story does not allow yet is refused with the server's
// message.
public class SoluChapterTests : IClassFixture<WorldBossServer>
{
    readonly WorldBossServer m_Server;
    public SoluChapterTests(WorldBossServer server) { m_Server = server; }

    /// <summary>Runs the action; returns "" when done, else the refusal the game shows (closed with B).</summary>
    static string Act(string action)
    {
        // Stays null until the client calls back.
        bool? result = null;
        string shown = "";
        SoluChapterClient.Act(null, action, ok => result = ok);
        Online.Settle(() => result != null || AsidePanel.GetInstance().gameObject.activeSelf);
        // No answer yet means a refusal panel is open: its text is read and it is closed with X.
        if (result == null)
        {
            Game.Frames(60);
            shown = Game.Texts("Canvas/AsidePanel").FirstOrDefault();
            Game.Key(KeyCode.X, 10);
        }
        Online.Settle(() => result != null);
        // The action succeeds exactly when no refusal was shown.
        Assert.Equal(shown == "", result.Value);
        return shown;
    }

    static void Refresh()
    {
        bool? refreshed = null;
        SoluChapterClient.Refresh(null, ok => refreshed = ok);
        Online.Settle(() => refreshed != null);
        Assert.True(refreshed.Value);
    }

    [Fact]
    public void ChapterActionsAreAppliedOnceFromTheServersState()
    {
        var (_, save) = Online.Enter(m_Server, "solu_al");
        try
        {
            // Nothing is known before the first Refresh.
            Assert.False(SoluChapterClient.Ready);
            Refresh();
            Assert.True(SoluChapterClient.Ready);
            Assert.True(SoluChapterClient.CanChallenge("varu"));

            Assert.Equal("", Act("henchman-1"));
            Assert.Equal(1, SoluChapterClient.Flag("henchman-1"));
            Assert.Equal(1, save.GetEventStat("solu-henchman-1"));
            Assert.Equal("", Act("pump"));
            Assert.Equal(1, save.GetEventStat("solu-var-317"));

            Assert.Equal("", Act("chest-6"));
            Assert.Single(save.items, i => i.id == "solu_glasses");
            // The second answer is a replay, and the item is not given again.
            Assert.Equal("", Act("chest-6"));
            Assert.Single(save.items, i => i.id == "solu_glasses");

            Assert.Equal("神秘人还没有被击败", Act("bounty-claim"));
            Assert.Equal("得先干掉下水道里的怪物", Act("car-claim"));
            Assert.Equal(0, SoluChapterClient.Flag("car-claim"));
            Assert.False(GameManager.GetInstance().isPause);
        }
        finally { Online.Leave(); }
    }

    /// <summary>Starts the chapter's enemy group as the story does and attacks until the battle is won.</summary>
    static void WinBattle(string group)
    {
        var gm = GameManager.GetInstance();
        // Enough HP that attacking alone wins the battle.
        SaveManager.GetSavePlayer().actors[0].hp = 999;
        gm.OnBattleForEnemyGroup(SoluChapterContent.Group(group));
        Fight.WaitForTheMenu();
        Fight.AttackUntilTheBattleEnds(thenFree: false);
        Online.Settle(() => !gm.BattleSceneBusy() && !gm.isPause, 20000);
    }

    // Each chapter battle opens its own server run (ServerBattleDropClient.EnsureRun after a settled one), so the
    // server counts the boss beaten in a later battle.
    [Fact]
    public void ABossBeatenAfterAnotherChapterBattleCounts()
    {
        Online.Enter(m_Server, "solu_runs");
        // Switched back off in finally, so later tests start without server drops.
        ServerBattleDropClient.SetServerDropSupported(true);
        try
        {
            WinBattle("EG_SOLU_WILD_DOGS");
            Refresh();              // a boss is fought while the server's state allows it
            WinBattle("EG_SOLU_CROCODILE");
            Refresh();
            Assert.Equal(1, SoluChapterClient.Flag("kill:crocodile"));
            Assert.False(SoluChapterClient.CanChallenge("crocodile"));
        }
        finally { ServerBattleDropClient.SetServerDropSupported(false); Online.Leave(); }
    }
}
