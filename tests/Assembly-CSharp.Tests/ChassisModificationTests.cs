using System.Linq;
using UnityEngine;
using Xunit;

// Job 51: chassis modification (Talk底盘改造). Hole types (DipanXuePanel): each hole may take the types its
// TankConfig.tankHoleLimits allow; a change costs 2700/800/1500/500G for main/second/special/none, shifts the chassis
// weight and moves a weapon that no longer fits into the cargo. General (DipanBasePanel): shell room, cargo room and
// chassis armour are raised for MathUtil's upgrade prices. Both refuse when the gold is short.
public class ChassisModificationTests
{
    /// <summary>
    /// Every modification starts at the same NPC: the kind of work first, then the tank by its
    /// shown name.
    /// </summary>
    static void Modify(string kind, string tankName)
    {
        Town.TalkTo("Gaizao");
        Town.Choose(kind);
        Town.Choose(tankName);
    }

    [Fact]
    public void AHoleTypeChangeKeepsToTheLimitsChargesAndUnloadsTheWeaponThatNoLongerFits()
    {
        var save = Game.NewGame();
        var tank = new TankStat("tank_rent01");
        save.tanks.Add(tank);
        // The tank is listed by its nameDic entry, so the name given here is the one Modify picks.
        save.nameDic[tank.id] = "改造车";
        save.actors[0].tankId = tank.id;
        // 1000G covers the 800G change, and leaves a remainder that shows the exact charge.
        save.gold = 1000;
        // The hole's weapon is kept so the test can find the same instance in the cargo
        // afterwards.
        var gun = tank.holes[0];
        Modify("穴型改造", "改造车");

        Game.Key(KeyCode.DownArrow, 1);
        Game.Key(KeyCode.Z);
        for (int i = 0; i < 3; i++) Game.Key(KeyCode.DownArrow, 1);
        Game.Key(KeyCode.Z);
        Assert.Equal(TankWeaponType.Main, tank.holeTypes[0]);
        Game.Key(KeyCode.UpArrow, 1);
        Game.Key(KeyCode.Z);
        // The fee quoted for Second is 800G, the header's price for that type.
        Assert.Contains("800G", Town.Shown("Canvas/DipanXuePanel/Main/Fee"));
        Game.Key(KeyCode.UpArrow, 1);
        Game.Key(KeyCode.Z);

        Assert.Equal(TankWeaponType.Second, tank.holeTypes[0]);
        // 1000 - 800 = 200: only the one change was charged.
        Assert.Equal(200, save.gold);
        Assert.Null(tank.holes[0]);
        Assert.Contains(gun, tank.items);
        // Compared to three decimals, as the weight change is a float.
        Assert.Equal(-0.6f, tank.dipanWeightChange, 3);
        // A completed change closes the hole-type panel.
        Assert.False(DipanXuePanel.GetInstance().gameObject.activeInHierarchy);
    }

    [Fact]
    public void GeneralModificationRaisesShellAndCargoRoomForTheirPrice()
    {
        var save = Game.NewGame();
        var tank = save.tanks[0];
        save.actors[0].tankId = tank.id;
        // One gold short of the 550G quoted below, so the first confirm must be refused.
        save.gold = 549;
        Modify("综合改造", "tank_wenshi");
        Game.Key(KeyCode.RightArrow, 1);
        Game.Key(KeyCode.DownArrow, 1);
        Game.Key(KeyCode.RightArrow, 1);
        Assert.Contains("550G", Town.Shown("Canvas/DipanBasePanel/Main/Fee"));

        Game.Key(KeyCode.Z);
        Game.Until(() => Town.Shown("Canvas/AsidePanel").Contains("钱不够"), 3);
        // The refusal leaves the shell room at its starting value of 6.
        Assert.Equal(6, tank.ammoMax);
        // X closes the refusal; the loop stops at four presses so a panel that never closes can't
        // hang the test.
        for (int i = 0; i < 4 && AsidePanel.GetInstance().gameObject.activeInHierarchy; i++) Game.Key(KeyCode.X);

        save.gold = 600;
        Game.Key(KeyCode.Z);
        // 600 - 550 = 50; both the shell room and the cargo room rose to 7 for the one price.
        Assert.Equal((7, 7, 50), (tank.ammoMax, tank.itemMax, save.gold));
    }
}
