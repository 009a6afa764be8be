/*
 * Plays through a tank's cargo screens with simulated keys, then checks both the UI text and the
 * TankStat left in the save. NewGameInTank starts a new game with the hero in the jeep carrying
 * the given items. OpenCargo brings up that tank's item list, and Rows reads back the visible
 * names. Each test chooses an action with Z and the arrows, reads the aside message, and asserts
 * on sp, items, holes or the pause flag.
 */
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Job 17: a tank's cargo (field menu → 道具 → the tank): use an armor pack or a tool (shield, camping gear), fit equipment,
// give an item to another tank, discard it.
public class TankCargoTests
{
    static void Press(params KeyCode[] keys) { foreach (var k in keys) Game.Key(k); }
    static string Text(string path) { return Regex.Replace(Game.Find(path).GetComponent<Text>().text, "<[^>]+>", ""); } // without colour tags
    static bool Active(string path) { var go = Game.Find(path); return go != null && go.activeInHierarchy; }
    static string Aside() { Game.Wait(1); return Active("Canvas/AsidePanel") ? Text("Canvas/AsidePanel/Main/Content/Text") : null; }
    /// <summary>
    /// Checks the seven row slots and keeps the names of those whose Name object is active, so an
    /// empty cargo gives an empty array.
    /// </summary>
    static string[] Rows() { return Enumerable.Range(0, 7).Where(i => Active("Canvas/TankItemListPanel/Main/" + i + "/Name")).Select(i => Text("Canvas/TankItemListPanel/Main/" + i + "/Name")).ToArray(); }

    // The hero in the jeep (C-unit, engine carrying 5t) with the given cargo.
    static TankStat NewGameInTank(params string[] cargo)
    {
        var save = Game.NewGame();
        var tank = save.GetTankStatById("tank_jipu");
        tank.computer[0] = new ItemInstance("td_0002", 1);
        tank.engine[0] = new ItemInstance("te_0002", 1);
        tank.sp = 0;                            // no armor tiles fitted yet
        // Each id becomes its own entry with a count of one, in the order given.
        foreach (var id in cargo) tank.items.Add(new ItemInstance(id, 1));
        // Seating the first actor in the tank makes it the boarded tank the menu works on.
        save.actors[0].tankId = tank.id;
        save.nameDic[tank.id] = "红狼号";
        return tank;
    }

    /// <summary>
    /// C opens the field menu, Z enters the item list, RightArrow moves to the tank and Z opens its
    /// cargo.
    /// </summary>
    static void OpenCargo() { Press(KeyCode.C, KeyCode.Z, KeyCode.RightArrow, KeyCode.Z); }

    [Fact]
    public void AnArmorPackFromTheCargoRaisesTheChosenTanksSp()
    {
        var tank = NewGameInTank("tz_0001");
        OpenCargo();
        Assert.Equal(new[] { "装甲包" }, Rows());
        Assert.Equal("0.10t", Text("Canvas/TankItemListPanel/Main/0/Weight"));

        Press(KeyCode.Z, KeyCode.Z); // 使用
        Assert.True(Active("Canvas/TankSelectPanel"));
        Assert.Equal("对哪辆战车使用装甲包?", Aside());
        // Z picks the first tank offered.
        Press(KeyCode.Z);
        Assert.Equal("红狼号的SP恢复了40！", Aside());
        // Sp goes from 0 to the 40 named in the message, and the single pack is used up.
        Assert.Equal(40, tank.sp);
        Assert.Empty(tank.items);
        Press(KeyCode.Z);
        // The short wait lets the list panel come back before its rows are read.
        Game.Wait(0.2f);
        Assert.True(Active("Canvas/TankItemListPanel"));
        Assert.Empty(Rows());
    }

    [Fact]
    public void TheShieldTogglesAndGuardsAgainstElectricityWhileOn()
    {
        var tank = NewGameInTank("tt_shop_shield");
        OpenCargo();
        Assert.Equal(new[] { "电磁护屏 OFF" }, Rows());
        // The first Z opens the item and the second takes its first action, which toggles the
        // shield.
        Press(KeyCode.Z, KeyCode.Z);
        Assert.Equal("护屏 ON", Aside());
        Assert.True(OriginalTankShield.Protects(tank, DamageType.Electricity));
        Press(KeyCode.Z);
        // Dismissing the message closes the menu and unpauses the game.
        Assert.False(GameManager.GetInstance().isPause);

        // Reopening shows the new state in the row name, and the same keys turn the guard off
        // again.
        OpenCargo();
        Assert.Equal(new[] { "电磁护屏 ON" }, Rows());
        Press(KeyCode.Z, KeyCode.Z);
        Assert.Equal("护屏 OFF", Aside());
        Assert.False(OriginalTankShield.Protects(tank, DamageType.Electricity));
    }

    [Fact]
    public void CampingGearIsRefusedInTown()
    {
        var tank = NewGameInTank("tt_0003");
        OpenCargo();
        Press(KeyCode.Z, KeyCode.Z);
        Assert.Equal("只能在大地图使用露营装备", Aside());
        // The refused gear stays in the cargo.
        Assert.Single(tank.items);
        Press(KeyCode.Z);
        Assert.False(GameManager.GetInstance().isPause);
    }

    [Fact]
    public void ACannonInTheCargoIsFittedIntoAMatchingHole()
    {
        var tank = NewGameInTank("ta_0008");
        OpenCargo();
        Press(KeyCode.Z, KeyCode.Z); // 装备
        Assert.True(Active("Canvas/ItemToTankAPanel"));
        // The raw text is read here because Text would strip the expected angle-bracketed string.
        Assert.Equal("<空>", Game.Find("Canvas/ItemToTankAPanel/Center/Equip1/Name").GetComponent<Text>().text); // only the main-gun hole fits
        Press(KeyCode.Z);
        Game.Wait(0.2f);
        Assert.Equal("ta_0008", tank.holes[0].id);
        Assert.Empty(tank.items);
        Assert.True(Active("Canvas/TankItemListPanel"));
    }

    [Fact]
    public void AnItemIsGivenToTheTowedTankUnlessItsCargoIsFull()
    {
        var tank = NewGameInTank("tt_0003");
        var save = SaveManager.GetSavePlayer();
        var towed = save.GetTankStatById("tank_wenshi");
        save.qianyinTankId = towed.id;
        save.nameDic[towed.id] = "文氏号";
        towed.items.Add(new ItemInstance("tz_0001", 1));
        // A limit of 1 with one item already aboard leaves the towed tank's cargo full.
        towed.itemMax = 1;
        OpenCargo();
        Press(KeyCode.Z, KeyCode.DownArrow, KeyCode.Z); // 交给
        Assert.Equal("把露营装备放到哪辆战车?", Aside());
        Assert.Equal("文氏号", Text("Canvas/TankSelectPanel/0/Name"));
        // Only the towed tank is offered, because the giving tank isn't listed.
        Assert.False(Active("Canvas/TankSelectPanel/1"));
        Press(KeyCode.Z);
        Assert.Equal("文氏号已经装不下更多道具了！", Aside());
        Assert.Single(tank.items);

        // The limit is raised while the refusal is still on screen, so the retry can succeed.
        towed.itemMax = 2;
        // Z clears the refusal, and after the wait Z chooses the towed tank again.
        Press(KeyCode.Z);
        Game.Wait(0.2f);
        Press(KeyCode.Z);
        Assert.Equal("已经把露营装备放到了文氏号上", Aside());
        Assert.Empty(tank.items);
        // The given item is appended after the one already aboard.
        Assert.Equal(new[] { "tz_0001", "tt_0003" }, towed.items.Select(i => i.id));
    }

    [Fact]
    public void DiscardingACargoItemAsksFirst()
    {
        var tank = NewGameInTank("tt_0003");
        OpenCargo();
        Press(KeyCode.Z, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.Z); // 丢弃
        Assert.Equal("把露营装备丢弃1个。\n可以吗？", Aside());
        Press(KeyCode.UpArrow, KeyCode.Z); // 是
        Assert.Equal("把露营装备丢弃了1个。", Aside());
        Assert.Empty(tank.items);
        Press(KeyCode.Z);
        // After the message is dismissed, the list shows no rows.
        Assert.Empty(Rows());
    }
}
