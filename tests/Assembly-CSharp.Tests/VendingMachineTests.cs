using System;
using System.Linq;
using UnityEngine;
using Xunit;

// Job 55: the vending machine (Event_AutoSeller → AutoSellPanel). The goods are paid and delivered (human goods into
// the bag, tank goods into the cargo of a tank with room), then a draw over 16 cells wins the machine's human-equipment
// prize on cell 7 or 15. The draw is played by the hot-update world when it is loaded (HotfixBridge lotteryDraw →
// VendingLottery), natively otherwise; the prize, being equipment, is issued by the server (op 61). Online (zone 1)
// the machine opens the vehicle-skin lottery instead (job 73), so a prize can only be drawn offline, where it cannot be
// issued. The draws are seeded (UnityEngine.Random.InitState).
public class VendingMachineTests : IClassFixture<GameServerFixture>, IDisposable
{
    readonly GameServerFixture m_Server;
    public VendingMachineTests(GameServerFixture server) { m_Server = server; }
    /// <summary>
    /// Goes offline after every test, also after one that loaded the hot world from the server.
    /// </summary>
    public void Dispose() { Town.GoOffline(); }

    static string Machine => Town.Shown("Canvas/AutoSellPanel/Main");

    static void BuySeeded(int seed)
    {
        Town.TalkTo("Vending");
        Assert.True(AutoSellPanel.GetInstance().IsOpenNow);
        // Seeded after the panel opens and right before the buy, so nothing else draws from Random
        // in between and the draw comes out the same each run.
        UnityEngine.Random.InitState(seed);
        Game.Key(KeyCode.Z);
    }

    [Fact]
    public void TheGoodsArePaidAndDeliveredAndTheDrawFollows()
    {
        var save = Game.NewGame();
        save.gold = 1000;
        BuySeeded(1);
        Assert.Equal(2, save.items.Where(i => i.id == "hf_zhangyushao").Sum(i => i.num));
        // 1000 − 940: the goods cost 60.
        Assert.Equal(940, save.gold);
        Game.Until(() => Machine.Contains("哎呀！就差一点！"), 15);
        Assert.DoesNotContain(save.items, i => i.id == "ef_0003");
    }

    [Fact]
    public void TankGoodsNeedATankAndGoIntoItsCargo()
    {
        var save = Game.NewGame();
        save.gold = 1000;
        Town.TalkTo("Vending");
        // Right moves to the tank goods.
        Game.Key(KeyCode.RightArrow, 1);
        Game.Key(KeyCode.Z);
        Assert.Contains("没有战车，无法购买战车道具！", Machine);
        Assert.Equal(1000, save.gold);

        // Putting the hero in a tank makes the tank goods buyable; they cost 500 (1000 → 500).
        save.actors[0].tankId = save.tanks[0].id;
        Game.Wait(1);
        Game.Key(KeyCode.Z);
        Assert.Equal(new[] { "tt_0003" }, save.tanks[0].items.Select(i => i.id));
        Assert.Equal(500, save.gold);
    }

    [Fact]
    public void WithTheHotWorldLoadedTheDrawIsPlayedThereAndAPrizeNeedsTheServer()
    {
        var save = Game.NewGame();
        Town.LoadHotWorld(m_Server);
        save.gold = 1000;
        BuySeeded(5);
        // Seed 5 wins the prize; the prize needs the server to issue it, which it cannot here, so
        // only the 60 for the goods is spent.
        Game.Until(() => Machine.Contains("网络异常，未能取得奖品"), 15);
        Assert.DoesNotContain(save.items, i => i.id == "ef_0003");
        Assert.Equal(940, save.gold);
    }
}
