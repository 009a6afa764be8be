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
