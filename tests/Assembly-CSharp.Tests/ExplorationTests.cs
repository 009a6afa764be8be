using System.Linq;
using UnityEngine;
using Xunit;

// Part D of the player's jobs (world and exploration), through the first map 主角家 and the clinic 拉多明奇: the hero
// walks with the arrow keys, interacts with Z (A) and reads what the panels show.

// Job 24: walking onto an exit changes the map and puts the hero on the exit's landing point; the save records the map
// and cell; a map that can't be had keeps the player where he is.
public class MapTravelTests
{

    [Fact]
    public void WalkingOntoTheExitTakesThePlayerToTheClinicAndTheSaveRemembersIt()
    {
        var save = Game.NewGame();
        Game.Walk(KeyCode.DownArrow, 5);
        Assert.Equal("主角家", Walker.Map);
        Game.Walk(KeyCode.LeftArrow, 1);
        // A map change takes frames: the test waits for the new map and for the hero to be free to
        // move.
        Game.Until(() => Walker.Map == "拉多" && Walker.Player.MoveableNow, 5);
        Game.Walk(KeyCode.RightArrow, 4);
        Game.Walk(KeyCode.UpArrow, 1);
        Game.Until(() => Walker.Map == "拉多明奇" && Walker.Player.MoveableNow, 5);
        // The clinic exit's landing point.
        Assert.Equal(new Vector2(1.5f, -4.5f), (Vector2)Walker.Player.transform.position);

        // what a save records (PositionSync, run by every online save): the map and the hero's cell
        PositionSync.Apply(save);
        // The save takes the map and the cell from the hero's current position.
        Assert.Equal(("拉多明奇", 1.5f, -4.5f), (save.locId, save.locX, save.locY));

        // and back through the clinic's exit and the town to the house door
        Game.Walk(KeyCode.DownArrow, 1);
        Game.Until(() => Walker.Map == "拉多" && Walker.Player.MoveableNow, 5);
        Game.Walk(KeyCode.LeftArrow, 4);
        Game.Walk(KeyCode.UpArrow, 1);
        Game.Until(() => Walker.Map == "主角家" && Walker.Player.MoveableNow, 5);
        // Coming back lands on the house door, not on the map's start point.
        Assert.Equal(new Vector2(-4.5f, -3.5f), (Vector2)Walker.Player.transform.position);
    }

    [Fact]
    public void TheTownsSouthExitLeadsOntoTheWorldMapAndBack()
    {
        Game.NewGame();
        Game.Walk(KeyCode.DownArrow, 5);
        Game.Walk(KeyCode.LeftArrow, 1);
        Game.Until(() => Walker.Map == "拉多" && Walker.Player.MoveableNow, 5);
        Game.Walk(KeyCode.RightArrow, 10);
        Game.Walk(KeyCode.DownArrow, 6);
        Game.Until(() => Walker.Map == "大地图" && Walker.Player.MoveableNow, 5);
        // The town's south exit lands here on the world map, the same point the tank fax uses for
        // this town.
        Assert.Equal(new Vector2(48.5f, -5.5f), (Vector2)Walker.Player.transform.position);
        Game.Walk(KeyCode.UpArrow, 1);
        Game.Until(() => Walker.Map == "拉多" && Walker.Player.MoveableNow, 5);
        // Going back north lands at the town's south edge.
        Assert.Equal(new Vector2(0.5f, -8.5f), (Vector2)Walker.Player.transform.position);
    }

    [Fact]
    public void TheFirstTankWaitsInTheVolcanoSouthOfTheTown()
    {
        Game.NewGame();
        // Starts at the town's landing point on the world map, four steps east of the volcano's
        // way down.
        GameManager.GetInstance().OnTP("大地图", "大地图-拉多", false);
        Game.Walk(KeyCode.LeftArrow, 4);
        Game.Walk(KeyCode.DownArrow, 10);
        Game.Until(() => Walker.Map == "拉多南火山B2" && Walker.Player.MoveableNow, 5);
        // Parked tanks are spawned under TempGameObjRoot.
        var parked = Game.Find("TempGameObjRoot").GetComponentInChildren<StopTankContorl>();
        Assert.Equal(("tank_wenshi", new Vector2(-5.5f, -6.5f)), (parked.tankId, (Vector2)parked.transform.position));
        Game.Walk(KeyCode.UpArrow, 1);
        Game.Until(() => Walker.Map == "大地图" && Walker.Player.MoveableNow, 5);
        // Leaving the volcano lands at its own entrance on the world map, not at the town's.
        Assert.Equal(new Vector2(44.5f, -14.5f), (Vector2)Walker.Player.transform.position);
    }

    [Fact]
    public void ATeleportToAMapThatIsNotThereLeavesThePlayerOnHisMapAndFreeToWalk()
    {
        Game.NewGame();
        var gm = GameManager.GetInstance();
        var before = Walker.Player.transform.position;
        gm.OnTP("没有这张图", "Door");
        Game.Wait(2);
        Assert.Equal("主角家", Walker.Map);
        // The failed teleport neither moves the hero nor leaves him paused.
        Assert.Equal(before, Walker.Player.transform.position);
        Game.Walk(KeyCode.DownArrow, 1);
        // One step down moves exactly one cell, so walking works again.
        Assert.Equal(before + Vector3.down, Walker.Player.transform.position);
    }
}

// Job 26: A in front of an NPC starts its talk; the sister at home offers a rest and lets the hero go when he declines.
public class NpcTalkTests
{
    [Fact]
    public void TheSisterGreetsTheHeroByNameAndOffersARest()
    {
        var save = Game.NewGame("阿尔");
        // Kept to show that declining the offer doesn't count a rest.
        int rests = save.restTimes;
        Game.Walk(KeyCode.RightArrow, 2);
        Game.Face(KeyCode.UpArrow);
        Game.Key(KeyCode.Z, 120);

        Assert.True(GameManager.GetInstance().isPause);
        Assert.Contains("姐姐", Walker.Shown());
        Assert.Contains(Walker.Shown(), t => t.StartsWith("阿尔回来啦！"));
        Assert.Contains("好的！", Walker.Shown());
        Assert.Contains("不用！", Walker.Shown());

        // A on 不用！ ends the talk (and does not start it again)
        Game.Key(KeyCode.DownArrow, 10);
        Game.Key(KeyCode.Z, 30);
        Assert.DoesNotContain("好的！", Walker.Shown());
        Assert.False(GameManager.GetInstance().isPause);
        Assert.Equal(rests, save.restTimes);
        // No talk is left running once the choice ends it.
        Assert.Null(TalkBase.Current);
    }
}

// Job 27: chests and things hidden underfoot give their content once (an eventDic flag); equipment needs the server's
// op 61, so offline the chest says so and stays closed for a later try; a tank part needs a tank to carry it.
public class LootTests
{

    [Fact]
    public void AGoldChestPaysOnceAndRemembersItWasOpened()
    {
        var save = Game.NewGame();
        // Starting from zero gold shows the chest's pay exactly.
        save.gold = 0;
        Game.Walk(KeyCode.UpArrow, 2);
        Game.Walk(KeyCode.LeftArrow, 2);
        Game.Face(KeyCode.LeftArrow);
        Game.Key(KeyCode.Z, 90);
        Assert.Contains(Walker.Shown(), t => t.Contains("找到了100G"));
        Assert.Equal(100, save.gold);
        // The eventDic flag records that the chest was opened.
        Assert.Equal(1, save.GetEventStat("主角家-Chest"));
        Game.Key(KeyCode.Z, 30);
        Assert.False(GameManager.GetInstance().isPause);

        // A second Z on the chest neither pays nor starts a talk.
        Game.Key(KeyCode.Z, 60);
        Assert.Equal(100, save.gold);
        Assert.False(GameManager.GetInstance().isPause);
    }

    [Fact]
    public void OfflineAnEquipmentChestCannotBeEmptiedAndStaysClosed()
    {
        var save = Game.NewGame();
        int items = save.items.Count;
        Game.Walk(KeyCode.UpArrow, 1);
        Game.Walk(KeyCode.LeftArrow, 2);
        Game.Face(KeyCode.LeftArrow);
        Game.Key(KeyCode.Z, 120);
        Assert.Contains(Walker.Shown(), t => t.Contains("网络异常，未能取得装备"));
        Game.Key(KeyCode.X, 30);
        Assert.False(GameManager.GetInstance().isPause);
        // The flag stays 0, so the chest can be tried again once online.
        Assert.Equal(0, save.GetEventStat("主角家-WeaponChest"));
        Assert.Equal(items, save.items.Count);
    }

    [Fact]
    public void ATankPartHiddenUnderfootWaitsForATankAndThenGoesIntoItsCargo()
    {
        var save = Game.NewGame();
        Game.Walk(KeyCode.UpArrow, 2);
        Game.Walk(KeyCode.RightArrow, 1);
        Game.Key(KeyCode.Z, 90);
        Assert.Contains(Walker.Shown(), t => t.Contains("找到了战车传真！\n没有战车，无法拿取！"));
        Game.Key(KeyCode.X, 30);
        // Without a tank the find is not taken and its flag stays 0, so it can be tried again.
        Assert.Equal(0, save.GetEventStat("主角家-Floorboard"));

        var tank = save.tanks.First(t => t.id == "tank_meikawa");
        save.nameDic[tank.id] = "红狼号";
        save.actors[0].tankId = tank.id;
        Game.Key(KeyCode.Z, 90);
        Assert.Contains(Walker.Shown(), t => t.Contains("放进了红狼号的货仓！"));
        Game.Key(KeyCode.X, 30);
        Assert.Single(tank.items, i => i.id == "tt_0001");
        Assert.Equal(1, save.GetEventStat("主角家-Floorboard"));

        // A third Z finds nothing more and the cargo still holds one part.
        Game.Key(KeyCode.Z, 30);
        Assert.False(GameManager.GetInstance().isPause);
        Assert.Single(tank.items, i => i.id == "tt_0001");
    }
}

// Job 25: the tank fax (R) needs someone aboard a tank that carries a 战车传真; it lists only the towns visited and sends
// the party to the chosen town's landing point on the world map. The teleport computer (拉多传送) lists the visited towns'
// teleport houses and sends the party through the tunnel to the chosen one.
public class TeleportTests
{

    [Fact]
    public void TheTankFaxNeedsATankAndAFaxAndSendsThePartyToAVisitedTown()
    {
        var save = Game.NewGame();
        var gm = GameManager.GetInstance();
        Game.Until(() => Walker.Player.MoveableNow, 5);
        // E stands for R, the tank fax, here too.
        Game.Key(KeyCode.E, 60);
        Assert.Contains("没有乘坐战车,\n无法使用传真！", Walker.Shown());
        Game.Key(KeyCode.X, 10);
        Assert.False(gm.isPause);

        var tank = save.tanks.First(t => t.id == "tank_meikawa");
        save.actors[0].tankId = tank.id;
        Game.Key(KeyCode.E, 60);
        Assert.Contains("没有战车携带传真", Walker.Shown());
        Game.Key(KeyCode.X, 10);

        tank.items.Add(new ItemInstance("tt_0001", 1, false));
        Game.Key(KeyCode.E, 10);
        Assert.True(TeleportPanel.GetInstance().gameObject.activeSelf);
        // 拉多 is not listed until the town has been visited.
        Assert.DoesNotContain("拉多", Game.Texts("Canvas/TeleportPanel/Main"));
        Game.Key(KeyCode.X, 10);
        Assert.False(TeleportPanel.GetInstance().gameObject.activeSelf);
        Assert.False(gm.isPause);

        save.OnArriveTown("laduo");              // as the walk into the clinic does
        Game.Key(KeyCode.E, 10);
        Assert.Equal(new[] { "拉多" }, Game.Texts("Canvas/TeleportPanel/Main"));
        Game.Key(KeyCode.Z, 10);
        Game.Until(() => Walker.Map == "大地图" && !gm.isPause, 5);
        // The chosen town's landing point on the world map, the same one its south exit uses.
        Assert.Equal(new Vector2(48.5f, -5.5f), (Vector2)Walker.Player.transform.position);
    }

    [Fact]
    public void TheTeleportComputerSendsThePartyToAVisitedTownsTunnel()
    {
        Game.NewGame();
        var gm = GameManager.GetInstance();
        gm.OnTP("麦基", "Entry", false);           // a visit to 麦基 registers its site
        Game.Until(() => Walker.Map == "麦基" && Walker.Player.MoveableNow, 5);
        gm.OnTP("拉多传送", "门口", false);
        Game.Until(() => Walker.Map == "拉多传送" && Walker.Player.MoveableNow, 5);
        Game.Walk(KeyCode.RightArrow, 2);
        Game.Walk(KeyCode.UpArrow, 4);             // below the computer
        Game.Key(KeyCode.Z, 10);
        Assert.Equal(new[] { "拉多", "麦基" }, Game.Texts("Canvas/TeleportPanel/Main"));
        // Moves the choice down to 麦基.
        Game.Key(KeyCode.DownArrow);
        Game.Key(KeyCode.Z, 60);
        Assert.Contains("坐标已确认！\n请进入传送隧道！", Walker.Shown());
        Game.Key(KeyCode.Z, 10);
        Game.Walk(KeyCode.LeftArrow, 2);           // into the tunnel
        Game.Until(() => Walker.Map == "麦基传送" && !gm.isPause && Walker.Player.MoveableNow, 5);
        Assert.Equal(new Vector2(0.5f, 1.5f), (Vector2)Walker.Player.transform.position);

        Game.Walk(KeyCode.DownArrow, 5);           // out through the house's door into the town
        Game.Until(() => Walker.Map == "麦基" && Walker.Player.MoveableNow, 5);
        Assert.Equal(new Vector2(-5.5f, -5.5f), (Vector2)Walker.Player.transform.position);
    }
}

// Job 28: a tank nobody has named yet is named when the hero first presses A on it; the name can't be empty.
public class NewTankTests
{

    [Fact]
    public void AnUnnamedTankAsksForANameAndIsTheHeroesOnceNamed()
    {
        var save = Game.NewGame();
        var gm = GameManager.GetInstance();
        var tank = save.tanks.First(t => t.id == "tank_meikawa");
        // The tank is parked on the home map so the hero can walk up to it.
        tank.locId = "主角家"; tank.locX = -4.5f; tank.locY = -0.5f; tank.directionRecord = "Down";
        gm.OnChangeGameSceneCreateStopTank();   // as entering the map does for the tanks parked on it
        Game.Walk(KeyCode.DownArrow, 2);
        Game.Key(KeyCode.Z, 10);

        Assert.True(GetnamePanel.GetInstance().gameObject.activeSelf);
        Assert.Contains("请为新战车取个名字", Walker.Shown());
        // A name of only spaces counts as empty and is refused.
        Program.Type("Canvas/GetnamePanel/InputField", "  ");
        Program.Click("Canvas/GetnamePanel/Yes");
        Assert.Contains("名字不能为空", Walker.Shown());
        Assert.False(save.nameDic.ContainsKey(tank.id));

        // The spaces around the name are trimmed before it is stored.
        Program.Type("Canvas/GetnamePanel/InputField", " 红狼号 ");
        Program.Click("Canvas/GetnamePanel/Yes");
        Game.Frames(5);
        Assert.False(GetnamePanel.GetInstance().gameObject.activeSelf);
        Assert.Equal("红狼号", save.nameDic[tank.id]);
        Assert.False(gm.isPause);

        // named now: A on it only says whose it is
        Game.Key(KeyCode.Z, 60);
        Assert.Contains(Walker.Shown(), t => t.Contains("有 红狼号"));
    }

    [Fact]
    public void ATankHiddenInTheFieldIsFoundNamedBoardedDrivenAndFaxedToTown()
    {
        var save = Game.NewGame();
        var gm = GameManager.GetInstance();
        save.OnArriveTown("laduo");
        gm.OnTP("大地图", "大地图-拉多", false);
        Game.Walk(KeyCode.LeftArrow, 10);
        Game.Walk(KeyCode.DownArrow, 7);
        Game.Key(KeyCode.Z, 30);
        Assert.Contains(Walker.Shown(), t => t.Contains("找到了5号战车！"));
        Game.Key(KeyCode.Z, 30);
        Program.Type("Canvas/GetnamePanel/InputField", "五号");
        Program.Click("Canvas/GetnamePanel/Yes");
        Game.Frames(5);
        var tank = save.tanks.Single(t => t.dipanId == "no5");
        // The found tank comes with its own engine and computer.
        Assert.Equal(("te_0042", "td_0002"), (tank.engine[0].id, tank.computer[0].id));

        Game.Key(KeyCode.Q);                      // L: 乘降, 全体上车
        Game.Key(KeyCode.Z);
        Game.Wait(0.6f);
        Assert.Equal(tank.id, save.actors[0].tankId);
        Game.Walk(KeyCode.UpArrow, 1);
        // Distance is compared against 0.01 so float positions still match.
        Assert.True(Vector2.Distance(new Vector2(38.5f, -11.5f), Walker.Player.transform.position) < 0.01f);   // it moves

        tank.items.Add(new ItemInstance("tt_0001", 1, false));
        Game.Key(KeyCode.E, 10);                  // R: the fax
        Assert.Equal(new[] { "拉多" }, Game.Texts("Canvas/TeleportPanel/Main"));
        Game.Key(KeyCode.Z, 10);
        // The exact position includes z = -1, and the test waits until the pause ends.
        Game.Until(() => Walker.Player.transform.position == new Vector3(48.5f, -5.5f, -1f) && !gm.isPause, 5);
        Game.Walk(KeyCode.UpArrow, 1);
        Game.Until(() => Walker.Map == "拉多" && Walker.Player.MoveableNow, 5);
        // The hero is still aboard after the fax and the walk into town.
        Assert.Equal(tank.id, save.actors[0].tankId);
    }
}

// Job 29: a mine hidden in the floor goes off once, hurting the party on foot fully and a tank's SP by a fifth; a locked
// door opens only with its card and stays open; acid in the body eats HP every fourth step but never kills.
public class MapHazardTests
{

    [Fact]
    public void AHiddenMineHurtsOnceAndIsGoneForGood()
    {
        var save = Game.NewGame();
        var hero = save.actors[0];
        int hp = hero.hp;
        var mine = GameManager.GetInstance().gameSceneRoot.transform.Find("主角家/Mine");
        Game.Walk(KeyCode.DownArrow, 3);
        Game.Walk(KeyCode.LeftArrow, 2);
        Game.Until(() => !GameManager.GetInstance().isPause, 5);
        // The mine takes 10 HP from the hero on foot.
        Assert.Equal(hp - 10, hero.hp);
        Assert.Equal(1, save.GetEventStat("主角家-Mine"));
        // == rather than Assert.Null: a destroyed Unity object compares equal to null without
        // being a C# null.
        Assert.True(mine == null);                // the map's own mine, not another window's "Mine" button

        Game.Walk(KeyCode.RightArrow, 1);
        Game.Walk(KeyCode.LeftArrow, 1);
        // Walking back over the cell does no more harm.
        Assert.Equal(hp - 10, hero.hp);
    }

    [Fact]
    public void TheStoreDoorOpensOnlyWithItsCardAndStaysOpen()
    {
        var save = Game.NewGame();
        Game.Walk(KeyCode.UpArrow, 2);
        Game.Walk(KeyCode.RightArrow, 3);
        Game.Face(KeyCode.RightArrow);
        Game.Key(KeyCode.Z, 60);
        Assert.Contains(Walker.Shown(), t => t.Contains("前方储藏室的门挡住了路。"));
        Assert.Contains("离开", Walker.Shown());
        // Without the card the door offers no 使用 choice.
        Assert.DoesNotContain(Walker.Shown(), t => t.StartsWith("使用"));
        Game.Key(KeyCode.X, 30);
        Assert.False(GameManager.GetInstance().isPause);
        Game.Walk(KeyCode.RightArrow, 1);
        // The closed door keeps the hero at x = -1.5.
        Assert.Equal(-1.5f, Walker.Player.transform.position.x, 3);

        save.items.Add(new ItemInstance("ic_0001", 1, false));
        Game.Key(KeyCode.Z, 60);
        Assert.Contains("使用储藏室门卡", Walker.Shown());
        Game.Key(KeyCode.Z, 60);
        Assert.Contains(Walker.Shown(), t => t.Contains("储藏室的门被打开了！"));
        Game.Key(KeyCode.X, 30);
        Assert.Equal(1, save.GetEventStat("主角家-StoreDoor"));
        Game.Walk(KeyCode.RightArrow, 1);
        // The open door lets him on to x = -0.5.
        Assert.Equal(-0.5f, Walker.Player.transform.position.x, 3);
    }

    [Fact]
    public void AMineThatKillsThePartyTakesItToMingqiInTheClinic()
    {
        var save = Game.NewGame();
        var hero = save.actors[0];
        // 5 HP is below the mine's 10, so the party falls.
        hero.hp = 5;
        Game.Walk(KeyCode.DownArrow, 3);
        Game.Walk(KeyCode.LeftArrow, 2);
        Game.Until(() => Walker.Shown().Any(t => t.Contains("全体阵亡")), 5);
        Game.Key(KeyCode.Z, 30);
        Game.Until(() => Walker.Map == "拉多明奇" && TalkPanel.GetInstance().gameObject.activeSelf, 5);
        // The clinic talk is pressed through, at most ten times, so it can't hang the test.
        for (int i = 0; i < 10 && TalkPanel.GetInstance().gameObject.activeSelf; i++) Game.Key(KeyCode.Z, 90);
        Game.Until(() => !GameManager.GetInstance().isPause, 30);
        // Recovery at the clinic restores full HP.
        Assert.Equal(hero.GetHpMax(), hero.hp);
    }

    [Fact]
    public void MapDamageHitsTanksForAFifthAndAcidNeverKills()
    {
        var save = Game.NewGame();
        var gm = GameManager.GetInstance();
        var hero = save.actors[0];
        var tank = save.tanks.First(t => t.id == "tank_meikawa");
        hero.tankId = tank.id;
        tank.sp = 100;
        int hp = hero.hp;
        Assert.True(gm.OnGetMapDamage(50));
        // Aboard a tank, 50 damage costs the tank a fifth: 50 / 5 = 10, so 100 SP becomes 90, and
        // the hero's HP is untouched.
        Assert.Equal((hp, 90), (hero.hp, tank.sp));
        hero.tankId = null;

        hero.zhongsuan = 7;
        hero.hp = 10;
        Game.Walk(KeyCode.DownArrow, 4);
        // Four steps are one acid tick: 10 - 7 = 3.
        Assert.Equal(3, hero.hp);
        Game.Walk(KeyCode.UpArrow, 4);
        // The next tick would leave 3 - 7 = -4; acid holds him at 1 instead.
        Assert.Equal(1, hero.hp);
    }
}

// Job 30: the dog of 林间小屋 (Event_JointTeam), once the old hunter is buried (SQ001 at its last step), joins when
// spoken to: the party grows, it is named, follows the hero, and the join is remembered so it is not offered again.
public class RecruitTests
{

    [Fact]
    public void TheDogJoinsIsNamedAndFollowsTheHero()
    {
        var save = Game.NewGame();
        var gm = GameManager.GetInstance();
        // SQ001 is taken to its last step, the hunter's burial, so the dog is offered.
        TaskHelper.AddTask("SQ001");
        TaskHelper.OnTask("SQ001", "0001");
        TaskHelper.OnTask("SQ001", "0002");
        StoryMaps.Enter("林间小屋", "Entry");
        Game.Walk(KeyCode.UpArrow, 11);
        Game.Walk(KeyCode.LeftArrow, 3);
        Game.Face(KeyCode.LeftArrow);
        Game.Key(KeyCode.Z, 60);
        Assert.Contains("新的伙伴加入了!", Walker.Shown());
        Game.Key(KeyCode.Z, 10);
        Game.Until(() => Walker.Shown().Contains("请确认伙伴名字！"), 10);
        Game.Frames(10);
        Game.Key(KeyCode.Z, 10);
        Assert.True(GetnamePanel.GetInstance().gameObject.activeSelf);
        // The naming panel opens with the dog's default name.
        Assert.Equal("波奇", Game.Find("Canvas/GetnamePanel/InputField").GetComponent<UnityEngine.UI.InputField>().text);
        Program.Type("Canvas/GetnamePanel/InputField", "小黑");
        Program.Click("Canvas/GetnamePanel/Yes");
        Game.Frames(10);

        Assert.Equal(new[] { "main1", "maindog1" }, save.actors.Select(a => a.id));
        Assert.Equal("小黑", save.nameDic["maindog1"]);
        // The remembered join keeps the dog from being offered again.
        Assert.Equal(1, save.GetEventStat("JoinTeam_maindog1"));
        Assert.Single(gm.teamFollower);
        Assert.False(gm.isPause);
        // The dog's map object is gone once it has joined.
        Assert.Null(GameObject.Find("DogJoin"));

        // it follows: one step on, it stands where the hero was
        var was = Walker.Player.transform.position;
        Game.Walk(KeyCode.RightArrow, 1);
        Assert.True(Vector2.Distance(was, gm.teamFollower[0].transform.position) < 0.01f);
    }
}

/// <summary>
/// Shorthands for the hero's controller, the current map id and the texts on screen.
/// </summary>
file static class Walker
{
    internal static PlayerContorlNew Player => GameManager.GetInstance().player.GetComponent<PlayerContorlNew>();
    internal static string Map => GameManager.GetInstance().activeGameSceneId;

    /// <summary>
    /// Every text under the Canvas, open panels included.
    /// </summary>
    internal static System.Collections.Generic.List<string> Shown() => Game.Texts("Canvas");
}
