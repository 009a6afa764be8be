/*
 * Exercises the tank renter through Town dialogue helpers and checks the save's tank list, parked
 * tank objects and the player's position. Rent talks to the renter, picks the rental options,
 * waits for the success line and returns the newly added tank. The online test uses the shared
 * server fixture. Dispose goes offline after every test so the next test starts offline.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

// Job 50: the tank rental (TalkTankRenter). A rented tank (SavePlayer.OnNewRentTank: isRent, no SP) is parked at the
// player's feet, with the C-unit and engine it needs to drive; at most 3 may be out; one can be returned unless somebody
// rides it. Online the rented tank's parts are issued by the server first (EquipmentGrantClient.GrantTankEquipment, op 61).
public class TankRentalTests : IClassFixture<GameServerFixture>, IDisposable
{
    readonly GameServerFixture m_Server;
    public TankRentalTests(GameServerFixture server) { m_Server = server; }
    public void Dispose() { Town.GoOffline(); }

    /// <summary>
    /// Asserts that exactly one tank was added, then takes the last entry as the rented one.
    /// </summary>
    static TankStat Rent(SavePlayer save)
    {
        int before = save.tanks.Count;
        Town.TalkTo("Renter");
        Town.Choose("借车");
        Town.Choose("租赁战车");
        Town.Next("租车办理成功");
        Assert.Equal(before + 1, save.tanks.Count);
        return save.tanks.Last();
    }

    /// <summary>
    /// A tank counts as parked when some StopTankContorl object in the scene carries its id.
    /// </summary>
    static bool Parked(string tankId) => UnityEngine.Object.FindObjectsOfType<StopTankContorl>().Any(t => t.tankId == tankId);

    [Fact]
    public void ARentedTankIsParkedAtThePlayersFeetAndDrives()
    {
        var save = Game.NewGame();
        var tank = Rent(save);
        Vector3 feet = GameManager.GetInstance().player.transform.position;
        Assert.True(tank.isRent);
        Assert.Equal("tank_rent01", tank.dipanId);
        Assert.Equal(0, tank.sp);
        // The map and coordinates must equal the player's position at the moment of renting.
        Assert.Equal((Town.Map, feet.x, feet.y), (tank.locId, tank.locX, tank.locY));
        Assert.Equal("租赁战车", save.nameDic[tank.id]);
        Assert.True(Parked(tank.id));

        Game.Key(KeyCode.Q);    // L: 乘降, 全体上车
        Game.Key(KeyCode.Z);
        // The wait lets boarding finish before the hero's seat is checked.
        Game.Wait(0.6f);
        Assert.Equal(tank.id, save.actors[0].tankId);
        Town.Walk(KeyCode.DownArrow, 1);
        // Moving one tile down shows that the rented tank can drive with the parts it was given.
        Assert.Equal(feet + Vector3.down, GameManager.GetInstance().player.transform.position);
    }

    [Fact]
    public void ARentedTankCanBeReturnedUnlessSomebodyRidesIt()
    {
        var save = Game.NewGame();
        // The tank is built directly and the first actor is seated in it, so the first return
        // attempt is refused.
        var tank = new TankStat("tank_rent01", true) { isRent = true, locId = "主角家" };
        save.tanks.Add(tank);
        save.nameDic[tank.id] = "租赁战车";
        save.actors[0].tankId = tank.id;
        Town.TalkTo("Renter");
        Town.Choose("还车");
        Town.Choose("租赁战车");
        Town.Next("无法归还");
        Town.Leave();
        Assert.Contains(tank, save.tanks);

        // Leaving the seat is the only change before the second attempt.
        save.actors[0].tankId = null;
        Town.TalkTo("Renter");
        Town.Choose("还车");
        Town.Choose("租赁战车");
        Town.WaitSaid("还车办理成功");
        Assert.DoesNotContain(tank, save.tanks);
    }

    [Fact]
    public void NoMoreThanThreeTanksAreRentedAtOnce()
    {
        var save = Game.NewGame();
        // Three rented tanks already in the list reach the cap, and the refusal adds none.
        for (int i = 0; i < 3; i++) save.tanks.Add(new TankStat("tank_rent01", true) { isRent = true });
        int count = save.tanks.Count;
        Town.TalkTo("Renter");
        Town.Choose("借车");
        Town.WaitSaid("最多只能租3辆车");
        Assert.Equal(count, save.tanks.Count);
    }

    [Fact]
    public void OnlineTheRentedTanksPartsAreIssuedByTheServer()
    {
        var save = Town.OnlineNewGame(m_Server);
        int before = save.tanks.Count;
        Town.TalkTo("Renter");
        Town.Choose("借车");
        Town.Choose("租赁战车");
        // Settle waits until the tank list grows, because online the tank appears only after the
        // server has issued its parts.
        Town.Settle(() => save.tanks.Count > before);
        var gun = save.tanks.Last().holes[0];

        Assert.Equal("ta_0008", gun.id);
        // Only the prefix of the instance id is checked, so any suffix passes.
        Assert.StartsWith("EQ-", gun.instanceId);
        Assert.Equal("affix_xuli", gun.affixId);
        Assert.Equal(1, gun.affixStar);
        // The success line is awaited after the checks, once the tank is already in the save.
        Town.WaitSaid("租车办理成功");
    }
}
