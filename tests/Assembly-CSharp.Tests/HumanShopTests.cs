using System;
using System.Linq;
using UnityEngine;
using Xunit;

// Job 43: the human shop (TalkHumanItemShop → HumanShopBuyPanel). Consumables are bought by number
// (SelectNumPanel, capped by the gold); equipment is issued by the server (op 61) and is either worn at once by the
// chosen member (the old piece goes to the bag) or put in the bag; offline it is refused and the gold comes back.
public class HumanShopTests : IClassFixture<GameServerFixture>, IDisposable
{
    readonly GameServerFixture m_Server;
    public HumanShopTests(GameServerFixture server) { m_Server = server; }
    /// <summary>
    /// Going offline after each test keeps one test's login out of the next.
    /// </summary>
    public void Dispose() { Town.GoOffline(); }

    static void OpenShop()
    {
        Town.TalkTo("HumanShop");
        Town.Choose("买什么！");
    }

    [Fact]
    public void ConsumablesAreBoughtByNumberAsFarAsTheGoldGoes()
    {
        var save = Game.NewGame();
        save.gold = 100;
        OpenShop();
        Game.Key(KeyCode.Z);
        // With 100 gold the number picker is capped at 3 (3 × 30 = 90 ≤ 100).
        Assert.Contains("01/03 个", Town.Shown("Canvas/SelectNumPanel"));
        // Four presses are one more than it takes to reach 3, so the count must stop at the cap.
        for (int i = 0; i < 4; i++) Game.Key(KeyCode.UpArrow, 1);
        Game.Key(KeyCode.Z);

        // 100 − 3 × 30 = 10.
        Assert.Equal(10, save.gold);
        Assert.Equal(3, save.items.Where(i => i.id == "hf_zhangyushao").Sum(i => i.num));
    }

    [Fact]
    public void OfflineEquipmentIsRefusedAndTheGoldComesBack()
    {
        var save = Game.NewGame();
        save.gold = 5000;
        int bag = save.items.Count;
        OpenShop();
        // The second row of the shop is the equipment.
        Game.Key(KeyCode.DownArrow, 1);
        Game.Key(KeyCode.Z);
        Town.Choose("放包裹");

        Assert.Equal(5000, save.gold);
        // The bag keeps its size, because the refused piece is not added.
        Assert.Equal(bag, save.items.Count);
    }

    [Fact]
    public void OnlineBoughtEquipmentIsWornAtOnceAndTheOldPieceGoesToTheBag()
    {
        var save = Town.OnlineNewGame(m_Server);
        save.gold = 5000;
        var hero = save.actors[0];
        int shoes = DataUtil.GetEquipFangjuIndex(ItemType.HumanShoe);
        // The old piece gets its own instanceId so it can be found in the bag afterwards.
        var old = new ItemInstance("ef_0003", 1) { instanceId = "EQ-old" };
        hero.equiped[shoes] = old;
        OpenShop();
        Game.Key(KeyCode.DownArrow, 1);
        Game.Key(KeyCode.Z);
        Town.Choose(save.nameDic["main1"]);
        // Waits until the server has issued the new piece and it has replaced the old one in the
        // slot.
        Town.Settle(() => hero.equiped[shoes] != old);

        Assert.Equal("ef_0003", hero.equiped[shoes].id);
        Assert.StartsWith("EQ-", hero.equiped[shoes].instanceId);
        Assert.Contains(old, save.items);
        // 5000 − 4400: the shoes cost 600.
        Assert.Equal(4400, save.gold);
    }
}
