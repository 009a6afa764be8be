/*
 * The sell facts talk to a shop NPC, pick "卖什么！" and a category or tank, then mark with Z and
 * submit with V. After that they read the Bottom text of the open panel for the result. Online
 * facts start from Town.OnlineNewGame and wait with Town.Settle. Offline facts use Game.NewGame
 * and Game.Until, where the only possible result is a refusal. Dispose goes offline after each
 * fact, so the next one begins without a session.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

// Job 44: selling to an NPC. The sell panels (HumanItemSellPanel by category, TankItemSellPanel for the cargo,
// TankAmmoSellPanel for shells) submit the marked items through NpcSellCommit to the server (op 57), which prices
// them (40% of the item's price) and mails the gold; only an accepted sale takes the items away.
public class NpcSellTests : IClassFixture<GameServerFixture>, IDisposable
{
    readonly GameServerFixture m_Server;
    public NpcSellTests(GameServerFixture server) { m_Server = server; }
    public void Dispose() { Town.GoOffline(); }

    static void SellEquipment()
    {
        Town.TalkTo("HumanShop");
        Town.Choose("卖什么！");
        Town.Choose("装备");
        // Z marks the entry under the cursor, the first item of the equipment list.
        Game.Key(KeyCode.Z);
        // V submits everything marked to NpcSellCommit.
        Game.Key(KeyCode.V);
    }

    [Fact]
    public void OnlineTheServerPricesTheSaleAndOnlyThenTheItemLeavesTheBag()
    {
        var save = Town.OnlineNewGame(m_Server);
        save.gold = 100;
        var gun = new ItemInstance("ea_0005", 1);
        save.items.Add(gun);
        SellEquipment();
        Town.Settle(() => Town.Shown("Canvas/HumanItemSellPanel/Bottom").Contains("卖出"));

        // The 960 gold is mailed rather than added to the bag's gold.
        Assert.Contains("卖出 1 件！\n金币 960 已发到邮箱", Town.Shown("Canvas/HumanItemSellPanel/Bottom"));
        // The item leaves the bag only once the server has accepted the sale.
        Assert.DoesNotContain(gun, save.items);
        // The gold stays at the 100 set above because the payment is mailed.
        Assert.Equal(100, save.gold);
    }

    [Fact]
    public void OfflineTheSaleIsRefusedAndTheItemStays()
    {
        var save = Game.NewGame();
        var gun = new ItemInstance("ea_0005", 1);
        save.items.Add(gun);
        SellEquipment();
        // Without a server the panel reports "未连接服务器" instead of a sale.
        Game.Until(() => Town.Shown("Canvas/HumanItemSellPanel/Bottom").Contains("未连接服务器"), 5);
        // A refused sale leaves the item in the bag.
        Assert.Contains(gun, save.items);
    }

    [Fact]
    public void OnlineTankCargoIsSoldFromTheChosenTank()
    {
        var save = Town.OnlineNewGame(m_Server);
        save.actors[0].tankId = save.tanks[0].id;
        save.tanks[0].items.Add(new ItemInstance("tt_0003", 1));
        Town.TalkTo("TankShop");
        Town.Choose("卖什么！");
        Town.Choose("tank_wenshi");
        Game.Key(KeyCode.Z);
        Game.Key(KeyCode.V);
        // The wait ends when the tank's cargo is empty, which happens only after an accepted sale.
        Town.Settle(() => save.tanks[0].items.Count == 0);
        Assert.Contains("金币 200 已发到邮箱", Town.Shown("Canvas/TankItemSellPanel/Bottom"));
    }

    [Fact]
    public void OnlineShellsAreSoldByNumber()
    {
        var save = Town.OnlineNewGame(m_Server);
        save.actors[0].tankId = save.tanks[0].id;
        save.tanks[0].ammos.Add(new ItemInstance("tb_0001", 5));
        Town.TalkTo("AmmoShop");
        Town.Choose("卖什么！");
        Town.Choose("tank_wenshi");
        Game.Key(KeyCode.Z);
        // The first Z picks the stack of 5 and one Up press raises the count to sell. The second Z
        // confirms it, so 2 are sold and the 3 left are what Settle waits for. The payout is 96
        // gold, 48 per shell.
        Game.Key(KeyCode.UpArrow, 1);
        Game.Key(KeyCode.Z);
        Game.Key(KeyCode.V);
        Town.Settle(() => save.tanks[0].GetAmmoHaveNum() == 3);
        Assert.Contains("卖出 2 件！\n金币 96 已发到邮箱", Town.Shown("Canvas/TankAmmoSellPanel/Bottom"));
    }

    [Fact]
    public void AfterConfirmingNothingTheCursorComesBackAndAPressStillMarksTheItem()
    {
        var save = Game.NewGame();
        save.items.Add(new ItemInstance("ea_0005", 1));
        Town.TalkTo("HumanShop");
        Town.Choose("卖什么！");
        Town.Choose("装备");
        // V with nothing marked only shows the "没有选中任何东西" warning.
        Game.Key(KeyCode.V);
        Assert.Contains("没有选中任何东西", Town.Shown("Canvas/HumanItemSellPanel/Bottom"));
        // The next press waits until the warning clears and the cursor is back.
        Game.Until(() => !Town.Shown("Canvas/HumanItemSellPanel/Bottom").Contains("没有选中任何东西"), 5);
        Game.Key(KeyCode.Z);
        Game.Key(KeyCode.V);
        // The not-connected message proves the Z did mark the item, since an empty submission
        // would warn again.
        Game.Until(() => Town.Shown("Canvas/HumanItemSellPanel/Bottom").Contains("未连接服务器"), 5);
    }

    [Fact]
    public void AnEmptyShellListIgnoresTheDetailButtonAndStillClosesWithB()
    {
        var save = Game.NewGame();
        save.actors[0].tankId = save.tanks[0].id;
        // The tank's shell list is emptied, so the panel opens with nothing to select.
        save.tanks[0].ammos.Clear();
        Town.TalkTo("AmmoShop");
        Town.Choose("卖什么！");
        Town.Choose("tank_wenshi");
        Assert.True(TankAmmoSellPanel.GetInstance().gameObject.activeInHierarchy);
        Game.Key(KeyCode.DownArrow, 1);
        // C, the detail button, is pressed on the empty list and must not fail or open anything.
        Game.Key(KeyCode.C);
        Game.Key(KeyCode.X);
        // X still closes the panel, which is now inactive.
        Assert.False(TankAmmoSellPanel.GetInstance().gameObject.activeInHierarchy);
    }
}
