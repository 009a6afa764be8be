using System;
using System.Linq;
using UnityEngine;
using Xunit;

// Jobs 45–47: the garage services in the town 拉多. The repairman (TalkTankFixer) charges per damaged part
// (5% of the part's price when injured, 10% when broken; the chassis by its repair value) and TankStat.HandleRepairAll
// sets every part right; the father at home (TalkBaba) repairs for free. Recovery (TankRecyclePanel) brings a named,
// unused tank from another map to the player's feet for 1.1× its repair price, at least 100G. The full service
// (Talk33333) refills the weapons' shells at their shell price and the armour tiles at 1G per 10 SP.
public class TankServiceTests
{
    static SavePlayer InTank(int gold)
    {
        var save = Game.NewGame();
        save.actors[0].tankId = save.tanks[0].id;
        save.gold = gold;
        return save;
    }

    static TankStat Damage(SavePlayer save)
    {
        var tank = save.tanks[0];
        // Two damaged parts: a broken main gun and an injured chassis.
        tank.holes[0] = new ItemInstance("ta_0008", 1) { tankSituation = TankEquipSituation.Broken };
        tank.tankSituation = TankEquipSituation.Injure;
        return tank;
    }

    static void AskRepair(string npc, string service)
    {
        Town.TalkTo(npc);
        Town.Choose(service);
        Town.Choose("tank_wenshi");
    }

    [Fact]
    public void TheRepairmanChargesPerDamagedPartAndRepairsEverything()
    {
        var save = InTank(2000);
        var tank = Damage(save);
        AskRepair("Fixer", "战车的修理");
        // The total covers both damaged parts.
        Town.WaitSaid("一共1130G");
        Town.Choose("是");

        Assert.Equal(870, save.gold);
        // The gold paid is also added to repairRecycleMoney.
        Assert.Equal(1130, save.repairRecycleMoney);
        Assert.False(tank.IsNeedRepair());
    }

    [Fact]
    public void TheRepairmanRefusesShortGoldAndHasNothingToDoOnASoundTank()
    {
        // One gold short of the 1130G total.
        var save = InTank(1129);
        var tank = Damage(save);
        AskRepair("Fixer", "战车的修理");
        Town.Choose("是");
        Town.Next("手头有点紧");
        Assert.True(tank.IsNeedRepair());
        Assert.Equal(1129, save.gold);

        // Repaired directly, so the second visit finds nothing to do.
        tank.HandleRepairAll();
        Town.TalkTo("Fixer");
        Town.Choose("战车的修理");
        Town.WaitSaid("坏得太厉害了吧");
    }

    [Fact]
    public void FatherRepairsForFree()
    {
        var save = InTank(0);
        var tank = Damage(save);
        AskRepair("Baba", "修理");
        Town.Choose("是");
        Town.WaitSaid("免费给你修");
        Assert.False(tank.IsNeedRepair());
        Assert.Equal(0, save.gold);
    }

    [Fact]
    public void RecoveryBringsANamedTankFromAnotherMapToThePlayersFeet()
    {
        var save = InTank(400);
        var jeep = save.tanks[1];
        save.nameDic[jeep.id] = "吉普";
        jeep.locId = "主角家";
        jeep.tankSituation = TankEquipSituation.Broken;
        Town.TalkTo("Fixer");
        Town.Choose("战车的回收");
        Assert.Contains("吉普", Town.Shown("Canvas/TankRecyclePanel/Main"));
        Game.Key(KeyCode.Z);
        Game.Key(KeyCode.V);

        Assert.Equal(Town.Map, jeep.locId);
        Assert.Equal(GameManager.GetInstance().player.transform.position.x, jeep.locX);
        Assert.Equal(TankEquipSituation.OK, jeep.tankSituation);
        // 400 − 70 = 330G paid, that is 1.1 × a 300G repair price, above the 100G minimum.
        Assert.Equal(70, save.gold);
    }

    [Fact]
    public void FullServiceRefillsShellsAndArmourForTheirPrice()
    {
        var save = InTank(1000);
        var tank = save.tanks[0];
        tank.engine[0] = new ItemInstance("te_0003", 1);
        tank.holes[0] = new ItemInstance("ta_0008", 1) { ammoNum = 4 };
        tank.sp = tank.GetSpMax() - 95;
        Town.TalkTo("FullService");
        Town.Choose("全满！");
        // 110G covers 20 shells (4 up to 24) and the 95 missing SP.
        Town.WaitSaid("合计为110G");
        Town.Choose("OK！");

        Assert.Equal(890, save.gold);
        Assert.Equal(110, save.fullServiceMoney);
        Assert.Equal(24, tank.holes[0].ammoNum);
        Assert.Equal(tank.GetSpMax(), tank.sp);
        Town.Next("补给已完成");

        Town.TalkTo("FullService");
        Town.Choose("弹药！");
        // After the full service there is nothing left to refill.
        Town.WaitSaid("看来是满的");
    }

    [Fact]
    public void FullServiceNeedsATank()
    {
        // No one rides a tank, so the service is refused.
        Game.NewGame();
        Town.TalkTo("FullService");
        Town.Choose("全满！");
        Town.WaitSaid("开着战车过来才能补给");
    }
}
