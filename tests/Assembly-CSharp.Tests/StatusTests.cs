/*
 * Every test starts a new game, opens the status screen with the keys a player uses (C, two downs,
 * then Z) and reads the UI Text components back by hierarchy path, asserting on the strings shown
 * and on the save those key presses change.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Job 13: the status screen (field menu → 状态) shows a member or a boarded tank; A on a member picks a title (ActorStat.call).
public class StatusTests
{
    static void Press(params KeyCode[] keys) { foreach (var k in keys) Game.Key(k); }
    static string Text(string path) { return Game.Find(path).GetComponent<Text>().text; }
    /// <summary>
    /// A path that finds nothing counts as inactive, so a closed panel fails the assertion instead
    /// of throwing.
    /// </summary>
    static bool Active(string path) { var go = Game.Find(path); return go != null && go.activeInHierarchy; }

    [Fact]
    public void TheHerosStatusShowsHisStatsAndATitleCanBePicked()
    {
        var save = Game.NewGame();
        Press(KeyCode.C, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.Z, KeyCode.Z);
        Assert.True(Active("Canvas/HumanStatPanel"));
        Assert.Equal("阿尔", Text("Canvas/HumanStatPanel/Main/LeftPanel/ActorName"));
        Assert.Equal("60/60", Text("Canvas/HumanStatPanel/Main/RightPanel/1/Value"));
        Assert.Equal("", Text("Canvas/HumanStatPanel/Main/LeftPanel/ActorCall"));

        Press(KeyCode.Z);
        Assert.True(Active("Canvas/CallListPanel"));
        Assert.Equal("新人猎人", Text("Canvas/CallListPanel/Main/0/Name"));
        Press(KeyCode.Z);
        Assert.Equal("call_0001", save.actors[0].call);
        Assert.True(Active("Canvas/HumanStatPanel"));
        Assert.Equal("新人猎人", Text("Canvas/HumanStatPanel/Main/LeftPanel/ActorCall"));
    }

    [Fact]
    public void TheTitleListOffersOnlyTitlesForThisMemberAndCancelKeepsTheTitle()
    {
        var save = Game.NewGame();
        save.calls.Add("call_0003"); // only for main2
        save.calls.Add("call_0002");
        // The third Z opens the title list for the hero.
        Press(KeyCode.C, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.Z, KeyCode.Z, KeyCode.Z);
        // Probes slots 0 to 8 and keeps the active ones; the two titles the hero can hold show in
        // save order, call_0003 is left out.
        var titles = Enumerable.Range(0, 9).Where(i => Active("Canvas/CallListPanel/Main/" + i)).Select(i => Text("Canvas/CallListPanel/Main/" + i + "/Name"));
        Assert.Equal(new[] { "新人猎人", "赏金猎人" }, titles);

        // X closes the list without picking, so the hero still has no title.
        Press(KeyCode.X);
        Assert.Null(save.actors[0].call);
        // The list opens again with the cursor on the first entry; one down reaches 赏金猎人, which is
        // call_0002.
        Press(KeyCode.Z, KeyCode.DownArrow, KeyCode.Z);
        Assert.Equal("call_0002", save.actors[0].call);
    }

    [Fact]
    public void ABoardedTanksStatusCountsItsArmorAsLoad()
    {
        var save = Game.NewGame();
        var tank = save.GetTankStatById("tank_jipu");
        tank.engine[0] = new ItemInstance("te_0002", 1);
        tank.holes[0] = new ItemInstance("ta_0008", 1);
        tank.sp = 150;
        // Boarding the jeep is what makes the status screen offer the tank.
        save.actors[0].tankId = tank.id;
        save.nameDic[tank.id] = "红狼号";

        Press(KeyCode.C, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.Z, KeyCode.RightArrow, KeyCode.Z);
        Assert.True(Active("Canvas/TankStatPanel"));
        Assert.Equal("红狼号", Text("Canvas/TankStatPanel/Main/TankName"));
        // the engine carries 5t; chassis 0.08t + C-unit 0.3t + engine 0.5t + cannon 2.5t leave room for 162 armor tiles;
        // 150 fitted weigh 1.5t
        var stat = Game.Find("Canvas/TankStatPanel/Main/TankStat").transform;
        // Load is 0.08 + 0.3 + 0.5 + 2.5 + 1.5 = 4.88t of the engine's 5.00t, leaving 0.12t.
        Assert.Equal(new[] { "150/162", "4.88t", "5.00t", "0.12t" }, Enumerable.Range(0, 4).Select(i => stat.GetChild(i).GetChild(1).GetComponent<Text>().text));
    }
}
