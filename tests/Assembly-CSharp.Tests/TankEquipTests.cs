/*
 * Walks the tank equipment screens with simulated keys and checks TankStat fields and panel
 * readouts afterwards. NewGameInTank fits the jeep with a fixed C-unit and engine and the given
 * cargo. OpenTankEquip lands on the tank's equipment rows, counted from the chassis. Tests move by
 * row, confirm with Z, and wait briefly for panels to return. They then close the menu with X so
 * the move check runs on exit.
 */
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Job 15: equipping a boarded tank (field menu → 装备 → tank): weapons, C-unit/engine and armor tiles; TankStat.holes/items
// change, and closing the menu re-checks whether the tank may move (load limit, C-unit and engine present).
public class TankEquipTests
{
    static void Press(params KeyCode[] keys) { foreach (var k in keys) Game.Key(k); }
    static string Text(string path) { return Regex.Replace(Game.Find(path).GetComponent<Text>().text, "<[^>]+>", ""); } // without colour tags
    static bool Active(string path) { var go = Game.Find(path); return go != null && go.activeInHierarchy; }
    static string Aside() { Game.Wait(1); return Active("Canvas/AsidePanel") ? Text("Canvas/AsidePanel/Main/Content/Text") : null; }

    // The hero in the jeep: C-unit 0.3t, engine 0.5t carrying 5t, chassis 0.08t.
    static TankStat NewGameInTank(params string[] cargo)
    {
        var save = Game.NewGame();
        var tank = save.GetTankStatById("tank_jipu");
        tank.computer[0] = new ItemInstance("td_0002", 1);
        tank.engine[0] = new ItemInstance("te_0002", 1);
        tank.sp = 0;                            // no armor tiles fitted yet
        foreach (var id in cargo) tank.items.Add(new ItemInstance(id, 1));
        save.actors[0].tankId = tank.id;
        save.nameDic[tank.id] = "红狼号";
        return tank;
    }

    // Rows of the tank's equipment: 0 chassis, 1 C-unit, 2 engine, 3 main gun, 4 second gun.
    static void OpenTankEquip() { Press(KeyCode.C, KeyCode.DownArrow, KeyCode.Z, KeyCode.RightArrow, KeyCode.Z); }

    [Fact]
    public void ACannonFromTheCargoGoesIntoTheMainGunHole()
    {
        var tank = NewGameInTank("ta_0008");
        OpenTankEquip();
        Assert.True(Active("Canvas/TankEquipPanel"));
        Assert.Equal("红狼号", Text("Canvas/TankEquipPanel/Main/Center/TankName"));

        // Three DownArrows move from the chassis row to the main-gun row, and Z opens the weapon
        // picker.
        Press(KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.Z);
        Assert.True(Active("Canvas/TankEquipWeaponPanel"));
        Assert.Equal("120加农炮", Text("Canvas/TankEquipWeaponPanel/Center/Equip2/Name"));
        // DownArrow moves to the cannon in Equip2, and Z fits it.
        Press(KeyCode.DownArrow, KeyCode.Z);
        Game.Wait(0.2f);
        Assert.True(Active("Canvas/TankEquipPanel"));
        Assert.Equal("ta_0008", tank.holes[0].id);
        Assert.Empty(tank.items);
        // The gun adds 2.5t to the 0.88t base, giving 3.38t, so no tiles are fitted out of 162
        // allowed.
        Assert.Equal("0/162", Text("Canvas/TankEquipPanel/Main/Center/TankStat/0/Value")); // (5 - 3.38t) * 100 tiles

        // Three X presses back out of the menu, and 3.38t on an engine carrying 5t leaves the tank
        // free to move.
        Press(KeyCode.X, KeyCode.X, KeyCode.X);
        Assert.False(GameManager.GetInstance().isPause);
        Assert.False(GameManager.GetInstance().isTankMoveLimit);
    }

    [Fact]
    public void TakingOffAWeaponNeedsRoomInTheCargo()
    {
        var tank = NewGameInTank("tt_0003");
        tank.holes[0] = new ItemInstance("ta_0008", 1);
        // With the camping gear aboard, a limit of 1 leaves no room for the removed gun.
        tank.itemMax = 1;
        OpenTankEquip();
        Press(KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.Z, KeyCode.Z); // 不装备
        Assert.Equal("货仓已满\n无法卸下装备", Aside());
        Assert.Equal("ta_0008", tank.holes[0].id);

        tank.itemMax = 2;
        // The two Z presses clear the refusal and repeat the take-off, which now fits.
        Press(KeyCode.Z, KeyCode.Z);
        Game.Wait(0.2f);
        Assert.Null(tank.holes[0]);
        // The removed gun is appended after the existing cargo.
        Assert.Equal(new[] { "tt_0003", "ta_0008" }, tank.items.Select(i => i.id));
    }

    [Fact]
    public void AWeakerEngineOverloadsTheTankAndStopsItMoving()
    {
        var tank = NewGameInTank("te_0001");
        tank.holes[0] = new ItemInstance("ta_0008", 1);
        OpenTankEquip();
        // Two DownArrows reach the engine row, and Z opens the C-unit/engine picker.
        Press(KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.Z);
        Assert.True(Active("Canvas/TankEquipCEPanel"));
        // DownArrow moves to the cargo engine te_0001, and Z fits it.
        Press(KeyCode.DownArrow, KeyCode.Z);
        Game.Wait(0.2f);
        Assert.Equal("te_0001", tank.engine[0].id);
        // The replaced engine goes back into the cargo.
        Assert.Equal(new[] { "te_0002" }, tank.items.Select(i => i.id));

        // The move limit is only checked as the menu closes, so the flag is read after the three X
        // presses.
        Press(KeyCode.X, KeyCode.X, KeyCode.X);
        Assert.True(GameManager.GetInstance().isTankMoveLimit); // 3.78t on an engine carrying 2t
    }

    [Fact]
    public void AnArmorPackFitsItsTilesOnceUntilTheCooldownEnds()
    {
        // Two packs, so a second is still on hand when the cooldown refuses it.
        var tank = NewGameInTank("tz_0001", "tz_0001");
        OpenTankEquip();
        Press(KeyCode.Z, KeyCode.DownArrow, KeyCode.Z); // chassis → 贴装甲
        Assert.Equal("要使用哪个装甲包？", Aside());
        Press(KeyCode.Z);
        Assert.Equal("使用了 装甲包，\n对 红狼号 贴上了 40 枚装甲片！", Aside());
        Press(KeyCode.Z);
        Assert.Equal(40, tank.sp);
        Assert.Single(tank.items);
        // 402 = (5 − 0.98t) × 100, consistent with the remaining 0.10t pack in the cargo counting
        // on top of the 0.88t base.
        Assert.Equal("40/402", Text("Canvas/TankEquipPanel/Main/Center/TankStat/0/Value"));

        Press(KeyCode.Z, KeyCode.DownArrow, KeyCode.Z);
        // A second try straight after is refused and sp stays at 40.
        Assert.Equal("暂时不能贴装甲！", Aside());
        Assert.Equal(40, tank.sp);
    }

    [Fact]
    public void RemovingArmorOffersTheTilesOverTheLoadLimit()
    {
        var tank = NewGameInTank();
        tank.sp = 200; // 0.88t fitted: room for 412 tiles
        tank.holes[0] = new ItemInstance("ta_0008", 1); // now room for 162
        OpenTankEquip();
        Press(KeyCode.Z, KeyCode.Z); // chassis → 拆装甲
        Assert.True(Active("Canvas/ChaiZhuangjiaPanel"));
        // 200 fitted minus 162 allowed leaves 38 tiles offered for removal.
        Assert.Equal("38", Text("Canvas/ChaiZhuangjiaPanel/Main/TankStat/0/Value"));
        Press(KeyCode.Z);
        Assert.Equal("拆除 38 枚装甲片。\n可以吗？", Aside());
        Press(KeyCode.UpArrow, KeyCode.Z); // 是
        // After removal, sp equals the new limit exactly.
        Assert.Equal(162, tank.sp);
    }
}
