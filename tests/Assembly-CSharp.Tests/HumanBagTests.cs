/*
 * Opens a tab of 道具 in the field menu and checks its rows, the notices and the save's items and
 * hit points after using, sorting or discarding. Rows gives the names of the active rows among the
 * first 7 slots in screen order, so an empty array means an empty tab. The tests cover using an
 * item, refusing it at full HP, sorting to the top, discarding after a confirm, and keys on an
 * empty tab.
 */
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Job 16: the human bag (field menu → 道具 → a tab): use an item on a member, sort it to the top, discard it.
public class HumanBagTests
{
    static void Press(params KeyCode[] keys) { foreach (var k in keys) Game.Key(k); }
    static string Text(string path) { return Regex.Replace(Game.Find(path).GetComponent<Text>().text, "<[^>]+>", ""); } // without colour tags
    static bool Active(string path) { var go = Game.Find(path); return go != null && go.activeInHierarchy; }
    static string Aside() { Game.Wait(1); return Active("Canvas/AsidePanel") ? Text("Canvas/AsidePanel/Main/Content/Text") : null; }
    /// <summary>
    /// Only slots 0 to 6 are checked; further rows are not seen.
    /// </summary>
    static string[] Rows() { return Enumerable.Range(0, 7).Where(i => Active("Canvas/HumanItemListPanel/Main/" + i)).Select(i => Text("Canvas/HumanItemListPanel/Main/" + i + "/Name")).ToArray(); }

    // Tabs of 道具 from its starting cursor (一般): Down = 回复, Up = 装备.
    static void OpenTab(KeyCode move) { Press(KeyCode.C, KeyCode.Z, move, KeyCode.Z); }

    [Fact]
    public void ARecoveryItemUsedOnTheHeroRestoresHisHp()
    {
        var save = Game.NewGame();
        // From 20 HP, the potion's 30 brings the hero to 50.
        save.actors[0].hp = 20;
        save.items.Add(new ItemInstance("hf_0001", 3));
        OpenTab(KeyCode.DownArrow);
        Assert.Equal(new[] { "回复药" }, Rows());
        Assert.Equal("3", Text("Canvas/HumanItemListPanel/Main/0/Num"));

        Press(KeyCode.Z, KeyCode.Z); // 使用
        Assert.True(Active("Canvas/ActorSelectPanel"));
        Assert.Equal("对谁使用回复药?", Aside());
        Press(KeyCode.Z);
        Assert.Equal("阿尔的HP恢复了30！", Aside());
        Assert.Equal(50, save.actors[0].hp);
        Assert.Equal(2, save.items.Single().num);

        Press(KeyCode.Z);
        Game.Wait(0.2f);
        // After the notice is closed, one X closes the member selection and unpauses the game.
        Press(KeyCode.X);
        Assert.False(Active("Canvas/ActorSelectPanel"));
        Assert.False(GameManager.GetInstance().isPause);
    }

    [Fact]
    public void ARecoveryItemIsNotSpentOnAMemberAtFullHp()
    {
        var save = Game.NewGame();
        save.items.Add(new ItemInstance("hf_0001", 3));
        OpenTab(KeyCode.DownArrow);
        // The three presses pick the potion, 使用 and the hero; at his full 60 HP nothing is spent.
        Press(KeyCode.Z, KeyCode.Z, KeyCode.Z);
        Assert.Equal("没有把回复药对阿尔使用的必要！", Aside());
        Assert.Equal(3, save.items.Single().num);
        Assert.Equal(60, save.actors[0].hp);
    }

    [Fact]
    public void SortingToTheTopMovesTheItemFirstInTheBag()
    {
        var save = Game.NewGame();
        save.items.Add(new ItemInstance("hf_0001", 3));
        save.items.Add(new ItemInstance("ea_0005", 1));
        save.items.Add(new ItemInstance("ef_0003", 1));
        OpenTab(KeyCode.UpArrow);
        // The recovery item is in the bag but not in the equipment tab, whose rows keep bag order.
        Assert.Equal(new[] { "重机枪", "皮靴" }, Rows());

        Press(KeyCode.DownArrow, KeyCode.Z, KeyCode.DownArrow, KeyCode.Z); // 皮靴 → 置顶
        Assert.Equal(new[] { "皮靴", "重机枪" }, Rows());
        // Sorting moves the stack to the front of the whole bag, not only its tab: the potion
        // slips to second.
        Assert.Equal(new[] { "ef_0003", "hf_0001", "ea_0005" }, save.items.Select(i => i.id));
        Assert.True(Active("Canvas/HumanItemListPanel"));
    }

    [Fact]
    public void DiscardingAsksFirstAndThenDropsTheWholeStack()
    {
        var save = Game.NewGame();
        save.items.Add(new ItemInstance("hf_0001", 3));
        OpenTab(KeyCode.DownArrow);
        // 丢弃 is the third action, two Downs below the first.
        Press(KeyCode.Z, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.Z); // 丢弃
        Assert.Equal("把回复药丢弃3个。\n可以吗？", Aside());
        Press(KeyCode.Z); // the cursor starts on 不是
        Assert.Single(save.items);

        // Up moves the cursor from 不是 to 是. The whole stack of 3 goes, not one item.
        Press(KeyCode.Z, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.Z, KeyCode.UpArrow, KeyCode.Z); // 丢弃 → 是
        Assert.Equal("把回复药丢弃了3个。", Aside());
        Assert.Empty(save.items);
        Press(KeyCode.Z);
        Assert.Empty(Rows());
    }

    [Fact]
    public void AnEmptyTabIgnoresTheDetailButtonAndStillClosesWithB()
    {
        var save = Game.NewGame();
        // Empties the recovery tab of anything the new game may hold.
        save.items.RemoveAll(i => i.itemType == ItemType.HumanRecover);
        OpenTab(KeyCode.DownArrow);
        Assert.Empty(Rows());
        // Down and the detail key do nothing on an empty list; X still closes it.
        Press(KeyCode.DownArrow, KeyCode.C, KeyCode.X);
        Assert.False(Active("Canvas/HumanItemListPanel"));
    }
}
