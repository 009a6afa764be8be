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
        Assert.Equal(1, GuanghuanTowerMission.Flag("ghl-entry"));
        Object.Destroy(girl);

        var chest = Facing("chest_1f");
        int tools = save.items.Where(i => i.id == "tt_0003").Sum(i => i.num);
        Game.Key(KeyCode.Z);
        Assert.Equal(new[] { "|箱子里有一套露营用具。" }, Talks.PlayOn());
        Assert.Equal(tools + 1, save.items.Where(i => i.id == "tt_0003").Sum(i => i.num));
        Assert.Equal(1, GuanghuanTowerMission.Flag(GuanghuanTowerMission.ChestFlag("chest_1f")));
        Assert.Equal("里面什么也没有。", Hint());
        Assert.Equal(tools + 1, save.items.Where(i => i.id == "tt_0003").Sum(i => i.num));
        Object.Destroy(chest);

        var lift = Facing("portal", new GuanghuanPortal { kind = "lift", targetMap = "光环大楼3F", targetAnchor = "lift" });
        Assert.Equal("电梯没有电，动不了。", Hint());
        Object.Destroy(lift);
        Facing("computer");
        Assert.Equal("启动了供电系统。\n电梯恢复运转了！", Hint());
        Assert.Equal(1, GuanghuanTowerMission.Flag("ghl-power"));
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
        gm.OnTP("伊尔镇", "nowhere", false);
        Game.Frames(5);
        Assert.NotEqual("伊尔镇", gm.activeGameSceneId);

        gm.OnTP("伊尔镇", "entry", false);
        Game.Until(() => gm.activeGameSceneId == "伊尔镇" && gm.player.GetComponent<PlayerContorlNew>().MoveableNow, 10);
        var map = gm.gameSceneRoot.GetComponentInChildren<YierTownMap>();
        Assert.Equal(map.transform.TransformPoint(new Vector3(2.5f, -2.5f, 0)).x, Hero().x, 3);
        Assert.Equal(map.transform.TransformPoint(new Vector3(2.5f, -2.5f, 0)).y, Hero().y, 3);

        Step(KeyCode.UpArrow);
        Assert.Equal(map.transform.TransformPoint(new Vector3(2.5f, -1.5f, 0)).y, Hero().y, 3);
        var before = Hero();
        Step(KeyCode.UpArrow);
        Step(KeyCode.RightArrow);
        Assert.Equal(before, Hero());
        Step(KeyCode.LeftArrow);
        Assert.Equal(map.transform.TransformPoint(new Vector3(1.5f, -1.5f, 0)).x, Hero().x, 3);
    }

    [Fact]
    public void AnEntryOnABlockedCellOrAnIncompleteLayoutIsRefused()
    {
        Game.NewGame();
        YierTownMap Map(string json)
        {
            var go = new GameObject("town");
            go.SetActive(false);
            var town = go.AddComponent<YierTownMap>();
            town.layout = new TextAsset(json) { name = "test" };
            return town;
        }
        string Layout(string walkable) => "{ mapId: '伊尔镇', width: 2, height: 1, cells: [0,0], walkable: " + walkable +
            ", anchors: [ { id: 'a', col: 0, row: 0 }, { id: 'b', col: 1, row: 0 } ] }";

        var town = Map(Layout("[true,false]"));
        town.ValidateForArrival("a");
        Assert.Equal("地图 伊尔镇 的入口 b 不在可走格上", Assert.Throws<System.InvalidOperationException>(() => town.ValidateForArrival("b")).Message);
        Assert.Equal("地图 伊尔镇 没有入口 c", Assert.Throws<System.InvalidOperationException>(() => town.ValidateForArrival("c")).Message);
        new GameObject("c") { tag = "TP_END" }.transform.SetParent(town.transform, false);
        town.ValidateForArrival("c");
        Assert.StartsWith("城镇地图数据不完整", Assert.Throws<System.InvalidOperationException>(() => Map(Layout("[true]")).ValidateForArrival("a")).Message);
    }
}
