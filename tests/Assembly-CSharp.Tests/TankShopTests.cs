/*
 * Covers the parts and shell shops as the player drives them, through NPC talk and key presses
 * from the Town helpers. Every test starts from a fresh save with the hero in the first tank and a
 * given amount of gold. The tests then check the gold, the tank's cargo or shells, the
 * encyclopedia and the panels' texts. Only the weapon tests need the shared server fixture, and
 * the offline weapon test needs it to be unreachable.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

// Jobs 41 and 42: the tank shop (TalkTankItemShop → TankShopBuyPanel) and the shell shop (TalkTankAmmoShop →
// TankAmmoBuyPanel → SelectNumPanel) in the town 拉多. Gold is taken, the part goes into the chosen tank's cargo
// and into the encyclopedia; equipment needs an instance id from the server (op 61), so offline it is refused and
// the gold comes back.
public class TankShopTests : IClassFixture<GameServerFixture>, IDisposable
{
    readonly GameServerFixture m_Server;
    public TankShopTests(GameServerFixture server) { m_Server = server; }
    /// <summary>
    /// Runs after every test, so an online session from one test never carries into the next, which
    /// expects to play offline.
    /// </summary>
    public void Dispose() { Town.GoOffline(); }

    static SavePlayer InTank(int gold)
    {
        var save = Game.NewGame();
        save.actors[0].tankId = save.tanks[0].id;
        save.gold = gold;
        return save;
    }

    static void OpenShop(string npc = "TankShop")
    {
        Town.TalkTo(npc);
        Town.Choose("买什么！");
    }

    [Fact]
    public void BuyingAPartTakesTheGoldAndPutsItInTheTankCargoAndTheEncyclopedia()
    {
        var save = InTank(1000);
        OpenShop();
        // Shown joins the panel's texts with "|", so this checks the first row's name and price
        // side by side.
        Assert.Contains("露营装备|500G", Town.Shown("Canvas/TankShopBuyPanel/Main"));

        Game.Key(KeyCode.Z);
        Town.Choose("tank_wenshi");

        // 1000 starting gold minus the 500G price leaves 500.
        Assert.Equal(500, save.gold);
        Assert.Equal(new[] { "tt_0003" }, save.tanks[0].items.Select(i => i.id));
        Assert.Contains("tt_0003", save.tujianItems);
        Assert.Contains("交易成功", Town.Shown("Canvas/TankShopBuyPanel/Bottom"));
    }

    [Fact]
    public void TheShopOffersOnlyTanksWithCargoRoomAndRefusesShortGold()
    {
        var save = InTank(499);
        OpenShop();
        Game.Key(KeyCode.Z);
        Assert.Contains("钱不够", Town.Shown("Canvas/TankShopBuyPanel/Bottom"));
        // With 499G, one short of the price, no tank choice opens at all.
        Assert.Empty(Town.Choices());

        save.gold = 500;
        // Filling the first tank's cargo to itemMax leaves no tank with room, so the only choice
        // left is 算了.
        for (int i = 0; i < save.tanks[0].itemMax; i++) save.tanks[0].items.Add(new ItemInstance("tt_0003", 1));
        Game.Key(KeyCode.Z);
        Assert.Equal(new[] { "算了" }, Town.Choices());
        Town.Choose("算了");
        Assert.Equal(500, save.gold);
    }

    [Fact]
    public void OfflineAWeaponCannotBeIssuedSoTheGoldComesBack()
    {
        var save = InTank(10000);
        OpenShop();
        // One step down selects the second row, the weapon that needs a server-issued instance id.
        Game.Key(KeyCode.DownArrow, 1);
        Game.Key(KeyCode.Z);
        Town.Choose("tank_wenshi");

        Assert.Equal(10000, save.gold);
        Assert.Empty(save.tanks[0].items);
        // The refused purchase leaves the shop open rather than closing it.
        Assert.True(TankShopBuyPanel.GetInstance().gameObject.activeInHierarchy);
    }

    [Fact]
    public void OnlineTheServerIssuesTheWeaponWithItsOwnInstanceId()
    {
        var save = Town.OnlineNewGame(m_Server);
        save.actors[0].tankId = save.tanks[0].id;
        save.gold = 10000;
        OpenShop();
        Game.Key(KeyCode.DownArrow, 1);
        Game.Key(KeyCode.Z);
        Town.Choose("tank_wenshi");
        // The server answers on its own threads, so frames run in real time until the item lands
        // in the cargo.
        Town.Settle(() => save.tanks[0].items.Count > 0);

        var gun = save.tanks[0].items.Single();
        Assert.Equal("ta_0008", gun.id);
        Assert.StartsWith("EQ-", gun.instanceId);
        // Gold falls from 10000 to 200, a 9800G price.
        Assert.Equal(200, save.gold);
        Assert.Contains("ta_0008", save.tujianItems);
    }

    [Fact]
    public void ShellsAreBoughtByNumberUpToTheFreeAmmoRoom()
    {
        var save = InTank(1000);
        save.tanks[0].ammos.Add(new ItemInstance("tb_0001", 2));
        OpenShop("AmmoShop");
        Game.Key(KeyCode.Z);
        Town.Choose("tank_wenshi");
        // Two shells are already held and four slots are free, so the count starts at 01 of 04.
        Assert.Contains("01/04 个", Town.Shown("Canvas/SelectNumPanel"));

        Game.Key(KeyCode.UpArrow, 1);
        Game.Key(KeyCode.UpArrow, 1);
        // Two Up presses raise the count from 1 to 3, costing 3 × 120 = 360G and leaving 2 + 3 = 5
        // shells.
        Game.Key(KeyCode.Z);

        Assert.Equal(1000 - 3 * 120, save.gold);
        Assert.Equal(5, save.tanks[0].GetAmmoHaveNum());
        Assert.Contains("tb_0001", save.tujianItems);
    }

    [Fact]
    public void ThePartsShopOffersTheShellsItStocksRightAfterAnotherShop()
    {
        InTank(1000);
        Town.TalkTo("HumanShop");
        Town.Leave();
        Town.TalkTo("TankShop");
        Town.WaitSaid("这里经营着战车道具和装备");
        // The choices may appear a few frames after the greeting line finishes.
        Game.Until(() => Town.Choices().Length > 0, 10);
        Assert.Contains("买炮弹", Town.Choices());
    }
}
