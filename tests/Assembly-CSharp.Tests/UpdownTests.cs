using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Job 20: boarding and leaving tanks (field menu → 乘降, or the L key) and towing a parked tank (A on it while in a tank);
// sets ActorStat.tankId and SavePlayer.qianyinTankId and moves the parked-tank objects. A tank driven at a town's door
// stops before it and everyone gets off (the door's TankWall).
public class UpdownTests
{
    static void Press(params KeyCode[] keys) { foreach (var k in keys) Game.Key(k); }
    /// <summary>
    /// For example "&lt;color=red&gt;红狼号&lt;/color&gt;" compares as "红狼号".
    /// </summary>
    static string Text(string path) { return Regex.Replace(Game.Find(path).GetComponent<Text>().text, "<[^>]+>", ""); } // without colour tags
    static bool Active(string path) { var go = Game.Find(path); return go != null && go.activeInHierarchy; }
    /// <summary>
    /// Waits a second for the aside to open; gives null, not an empty string, when none is shown.
    /// </summary>
    static string Aside() { Game.Wait(1); return Active("Canvas/AsidePanel") ? Text("Canvas/AsidePanel/Main/Content/Text") : null; }
    static Vector3 HeroAt() { return GameManager.GetInstance().player.transform.position; }
    /// <summary>
    /// Parked tanks are the StopTankContorl objects under TempGameObjRoot; their ids come in child
    /// order.
    /// </summary>
    static string[] ParkedTanks() { return Game.Find("TempGameObjRoot").GetComponentsInChildren<StopTankContorl>().Select(t => t.tankId).ToArray(); }

    // Parks a named tank in the save at the hero's feet and lays it out as entering the map does.
    static TankStat ParkUnderTheHero(string tankId, string name)
    {
        var save = SaveManager.GetSavePlayer();
        var tank = save.GetTankStatById(tankId);
        // The tank is placed on the hero's own map and cell, so the boarding below finds it under
        // him.
        tank.locId = GameManager.GetInstance().activeGameSceneId;
        tank.locX = HeroAt().x;
        tank.locY = HeroAt().y;
        save.nameDic[tankId] = name;
        // Called after the save is changed: the parked-tank objects are laid out from the save, so
        // calling it first would miss this tank.
        GameManager.GetInstance().OnChangeGameSceneCreateStopTank();
        return tank;
    }

    [Fact]
    public void TheHeroBoardsAParkedTankAndLeavesItWhereHeStands()
    {
        var save = Game.NewGame();
        var tank = ParkUnderTheHero("tank_jipu", "红狼号");
        Assert.Equal(new[] { "tank_jipu" }, ParkedTanks());

        // C, Right, A reaches the boarding panel, as the next line checks.
        Press(KeyCode.C, KeyCode.RightArrow, KeyCode.Z);
        Assert.True(Active("Canvas/MenuPanel/UpdownPanel"));
        Assert.Equal("全体上车", Text("Canvas/MenuPanel/UpdownPanel/0/ActorName"));
        Assert.Equal("红狼号", Text("Canvas/MenuPanel/UpdownPanel/1/TankName"));
        Press(KeyCode.Z);
        Game.Wait(0.6f);
        Assert.Equal("tank_jipu", save.actors[0].tankId);
        // Boarding clears locId, which takes the tank out of the parked objects.
        Assert.Null(tank.locId);
        Assert.Empty(ParkedTanks());
        // The menu is closed again after boarding.
        Assert.False(GameManager.GetInstance().isPause);

        Press(KeyCode.Q); // L: straight to 乘降
        Assert.Equal("全体下车", Text("Canvas/MenuPanel/UpdownPanel/0/ActorName"));
        Press(KeyCode.Z);
        Game.Wait(0.6f);
        Assert.Null(save.actors[0].tankId);
        // Getting off parks the tank on the current map.
        Assert.Equal(GameManager.GetInstance().activeGameSceneId, tank.locId);
        Assert.Equal(new[] { "tank_jipu" }, ParkedTanks());
    }

    [Fact]
    public void BoardingWhereNoTankIsParkedIsRefused()
    {
        var save = Game.NewGame();
        Press(KeyCode.C, KeyCode.RightArrow, KeyCode.Z);
        Assert.Equal("不乘坐", Text("Canvas/MenuPanel/UpdownPanel/1/TankName"));
        Press(KeyCode.Z);
        Assert.Equal("那儿不能坐车", Aside());
        Assert.Null(save.actors[0].tankId);
    }

    [Fact]
    public void InYierTownTheTankIsParkedBeforeTheTavernDoorAndBoardedAgain()
    {
        var save = Game.NewGame();
        var gm = GameManager.GetInstance();
        gm.OnTP("伊尔镇", "tavern-exit", false); // the cell below the tavern's door
        // The teleport loads the scene, so both the map id and a movable hero are waited for.
        Game.Until(() => gm.activeGameSceneId == "伊尔镇" && gm.player.GetComponent<PlayerContorlNew>().MoveableNow, 10);
        var tank = ParkUnderTheHero("tank_jipu", "红狼号");
        // The hero takes keys once the new map has settled.
        Game.Wait(1);
        Press(KeyCode.Q, KeyCode.Z);
        Game.Wait(0.6f);
        Assert.Equal("tank_jipu", save.actors[0].tankId);
        // The cell below the door, where the tank must stay when everyone gets off.
        var door = HeroAt();

        Game.Face(KeyCode.UpArrow); // the tank can't go in: everyone gets off before the door (held: a one-frame tap may fall between two FixedUpdates)
        Game.Wait(0.6f);
        Assert.Equal("伊尔镇", gm.activeGameSceneId);
        Assert.Null(save.actors[0].tankId);
        // Only x and y are compared.
        Assert.Equal((door.x, door.y), (tank.locX, tank.locY));
        Assert.Equal(new[] { "tank_jipu" }, ParkedTanks());

        Press(KeyCode.Q, KeyCode.Z); // L: back into it
        Game.Wait(0.6f);
        Assert.Equal("tank_jipu", save.actors[0].tankId);
    }

    [Fact]
    public void AfterANightAtYierTownsInnTheTankStillStopsBeforeTheTavernDoor()
    {
        var save = Game.NewGame();
        var gm = GameManager.GetInstance();
        // Gold for the night at the inn.
        save.gold = 100;
        gm.OnTP("伊尔镇", "inn-rest", false); // below the innkeeper
        Game.Until(() => gm.activeGameSceneId == "伊尔镇" && gm.player.GetComponent<PlayerContorlNew>().MoveableNow, 10);
        ParkUnderTheHero("tank_jipu", "红狼号");
        Game.Wait(1);
        Press(KeyCode.Q, KeyCode.Z);
        Game.Wait(0.6f);
        Town.FaceAndTalk(KeyCode.UpArrow);
        Town.Choose("是的！");
        Town.Next("祝你做个好梦"); // the inn wakes the party at inn-rest: a new hero object on the same map
        Game.Until(() => !gm.isPause && gm.player.GetComponent<PlayerContorlNew>().MoveableNow, 10);
        // Ten cells left of inn-rest, then one up on the next line.
        Town.Walk(KeyCode.LeftArrow, 10);
        Town.Walk(KeyCode.UpArrow, 1); // below the tavern's door
        Assert.Equal("tank_jipu", save.actors[0].tankId);

        InputDevice.HoldKey(KeyCode.UpArrow, true); // was: the tank stood still and nobody got off (the hero object the
        Game.Frames(4);                             // inn made had no map config)
        InputDevice.HoldKey(KeyCode.UpArrow, false);
        Game.Wait(0.6f);
        Assert.Null(save.actors[0].tankId);
        Assert.Equal(new[] { "tank_jipu" }, ParkedTanks());
    }

    [Fact]
    public void ATankTowsAParkedTankAndLetsItGoWhenEveryoneGetsOff()
    {
        var save = Game.NewGame();
        ParkUnderTheHero("tank_jipu", "红狼号");
        Game.Wait(1); // the hero takes keys once the new map has settled
        Press(KeyCode.Q, KeyCode.Z);
        Game.Wait(0.6f);
        Assert.Equal("tank_jipu", save.actors[0].tankId);
        // A second tank is parked under the hero while he sits in the first; A on it offers the
        // tow.
        var towed = ParkUnderTheHero("tank_wenshi", "文氏号");

        Press(KeyCode.Z); // A on the parked tank
        Assert.Equal("有 文氏号 \n要牵引 文氏号 吗？", Aside());
        Press(KeyCode.Z); // 是
        Assert.Equal("文氏号 被牵引了", Aside());
        Press(KeyCode.Z);
        Assert.Equal("tank_wenshi", save.qianyinTankId);
        Assert.Null(towed.locId);
        Assert.Empty(ParkedTanks());
        Game.Until(() => !GameManager.GetInstance().isPause, 3); // the towed tank falls in behind

        Press(KeyCode.Q, KeyCode.Z); // 全体下车
        Game.Wait(0.6f);
        Assert.Null(save.actors[0].tankId);
        // Everyone getting off drops the tow as well.
        Assert.Null(save.qianyinTankId);
        // Sorted so the check does not rest on the order the objects are laid out.
        Assert.Equal(new[] { "tank_jipu", "tank_wenshi" }, ParkedTanks().OrderBy(t => t));
    }

    // The dog of 林间小屋 may join before the mechanic (main2, MQ002): the team order is then main1, maindog1, main2,
    // and the boarding rows are the humans'.
    [Fact]
    public void TheBoardingRowsAreTheHumansNotTheDog()
    {
        var save = Game.NewGame();
        // Added in the order the dog's early join gives: maindog1 before main2.
        save.actors.Add(new ActorStat("maindog1", 1));
        save.actors.Add(new ActorStat("main2", 1));
        GameManager.GetInstance().EnsureTeamFollowers();
        Press(KeyCode.C, KeyCode.RightArrow, KeyCode.Z);
        Assert.True(Active("Canvas/MenuPanel/UpdownPanel"));
        Assert.Equal(ActorNameLookup.Of("main1"), Text("Canvas/MenuPanel/UpdownPanel/1/ActorName"));
        Assert.Equal(ActorNameLookup.Of("main2"), Text("Canvas/MenuPanel/UpdownPanel/2/ActorName")); // was the dog's row
        // Only two humans: the third row stays empty rather than showing the dog.
        Assert.Equal("", Text("Canvas/MenuPanel/UpdownPanel/3/ActorName"));
    }
}
