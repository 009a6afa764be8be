/*
 * Drives the 设置 record screens with simulated key presses and checks what they show. Each test
 * starts a new game and writes progress straight into the SavePlayer: renown, gained items, kills,
 * time and rest counts. It then opens one screen with OpenRecord and reads rows by their hierarchy
 * path. Text strips markup before comparing, and Active treats a missing object like a hidden one,
 * so unused list rows count as absent.
 */
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Job 23: progress records (设置 → 声望 / 图鉴 / 统计): renown per town, the encyclopedia filled as items are gained and
// enemies beaten, and the game statistics.
public class RecordsTests
{
    static void Press(params KeyCode[] keys) { foreach (var k in keys) Game.Key(k); }
    static string Text(string path) { return Regex.Replace(Game.Find(path).GetComponent<Text>().text, "<[^>]+>", ""); } // without colour tags
    /// <summary>
    /// Returns false both when the path finds nothing and when the object or any parent is
    /// inactive.
    /// </summary>
    static bool Active(string path) { var go = Game.Find(path); return go != null && go.activeInHierarchy; }

    // 设置 opens on 摇杆 (03); Down reaches 统计 (02), 图鉴 (01), 声望 (00).
    static void OpenRecord(int downs) { Press(KeyCode.C, KeyCode.RightArrow, KeyCode.UpArrow, KeyCode.Z); for (int i = 0; i < downs; i++) Press(KeyCode.DownArrow); Press(KeyCode.Z); }

    [Fact]
    public void RenownShowsEachTownsShareInSortOrder()
    {
        var save = Game.NewGame();
        save.renownDic["laduo"] = 6;   // of 10
        // 25 against a cap of 20 is expected to show a full slider (1), not 1.25, and this town is
        // listed first.
        save.renownDic["maiji"] = 25;  // of 20
        OpenRecord(3);
        Assert.True(Active("Canvas/RenownPanel"));
        Assert.Equal("麦基", Text("Canvas/RenownPanel/Main/List/0/Name"));
        Assert.Equal(1f, Game.Find("Canvas/RenownPanel/Main/List/0/Slider").GetComponent<Slider>().value);
        Assert.Equal("拉多", Text("Canvas/RenownPanel/Main/List/1/Name"));
        // 6 of 10 gives 0.6, compared to three decimal places.
        Assert.Equal(0.6f, Game.Find("Canvas/RenownPanel/Main/List/1/Slider").GetComponent<Slider>().value, 3);
        // Only the two towns given renown get rows, so row 2 stays hidden.
        Assert.False(Active("Canvas/RenownPanel/Main/List/2"));
    }

    [Fact]
    public void TheEncyclopediaListsEachItemGainedOnceInOrder()
    {
        var save = Game.NewGame();
        ItemUtil.AddItemInstanceToPlayer(new ItemInstance("ef_0003", 1));
        ItemUtil.AddItemInstanceToPlayer(new ItemInstance("ea_0005", 1));
        // The second gain of ea_0005 must not add a second entry.
        ItemUtil.AddItemInstanceToPlayer(new ItemInstance("ea_0005", 1));
        save.OnKillEnemy(0, "Enemy_0001");
        OpenRecord(2);
        Assert.True(Active("Canvas/GameTujianPanel"));
        Assert.Equal("巨蚁", Text("Canvas/GameTujianPanel/Main/List/0/Name"));

        Press(KeyCode.E); // 道具
        // Collects the names of the active rows among the first 11, in row order.
        var rows = Enumerable.Range(0, 11).Where(i => Active("Canvas/GameTujianPanel/Main/List/" + i)).Select(i => Text("Canvas/GameTujianPanel/Main/List/" + i + "/Name"));
        Assert.Equal(new[] { "重机枪", "皮靴" }, rows);
        // Two distinct items out of the whole item table, as 2 * 100 / count, shown with two
        // decimals and a percent sign.
        Assert.Equal((200f / DataUtil.itemDataDic.Count).ToString("0.00") + "%", Text("Canvas/GameTujianPanel/Main/Progress"));
        Assert.Equal("名称：重机枪", Text("Canvas/GameTujianPanel/Main/Content/Item/0"));
    }

    [Fact]
    public void TheStatisticsCountKillsTimeAndTanksOverTwoPages()
    {
        var save = Game.NewGame();
        save.OnKillEnemy(2, "Enemy_0001");
        // 125 minutes is 2 hours 5 minutes, which the panel shows as 002:05.
        save.gamePastMinutes = 125;
        save.nameDic["tank_jipu"] = "红狼号";
        save.restTimes = 3;
        save.restMoney = 240;
        OpenRecord(1);
        Assert.True(Active("Canvas/GameStatPanel"));
        // Joins a row's Name and Value texts with '=' so each assertion checks both at once.
        string Row(int i) => Text("Canvas/GameStatPanel/Main/List/" + i + "/Name") + "=" + Text("Canvas/GameStatPanel/Main/List/" + i + "/Value");
        Assert.Equal("击破数=1", Row(1));
        Assert.Equal("传说1/2/3星击破数=0/1/0", Row(3));
        Assert.Equal("游戏时间=002:05", Row(8));
        Assert.Equal("战车数=1", Row(9));
        Assert.Equal("主角等级/周目数=1/1", Row(10));

        // Right turns to the second page, which holds only the rest and taxi rows.
        Press(KeyCode.RightArrow);
        Assert.Equal("休息次数/费用=3/240G", Row(0));
        Assert.Equal("出租车租金=0G", Row(1));
        Assert.False(Active("Canvas/GameStatPanel/Main/List/2"));
    }
}
