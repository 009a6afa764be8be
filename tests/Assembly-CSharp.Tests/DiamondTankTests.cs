using System;
using System.Linq;
using UnityEngine;
using Xunit;

// Job 59: the diamond tank catalogue (DiamondTankCatalogPanel), opened by the hot-update DLL's 钻石战车 button in
// the game view's GnBtnPanel. The purchase runs in the hot-update world (GameHotfix.TankShopFeature) against the server's
// catalogue (op 46): the server charges 600 diamonds once and issues the tank's parts; the receipt
// (DiamondTankPurchaseState) puts the tank, parts and name into the save, parked at the player's feet.
public class DiamondTankTests : IClassFixture<GameServerFixture>, IClassFixture<RichServerFixture>, IDisposable
{
    readonly GameServerFixture m_Poor;
    readonly RichServerFixture m_Rich;
    public DiamondTankTests(GameServerFixture poor, RichServerFixture rich) { m_Poor = poor; m_Rich = rich; }
    public void Dispose() { Town.GoOffline(); }

    /// <summary>
    /// All texts of the catalogue are joined with | so one Contains can check any line.
    /// </summary>
    static string Catalogue => string.Join("|", GameObject.Find("DiamondTankCatalog").GetComponentsInChildren<UnityEngine.UI.Text>().Select(t => t.text));

    static void Buy(GameServerFixture server)
    {
        Hot.Enter(server);
        // Entering the map builds the game view, and with it the hot-update DLL's GnBtnPanel
        // button.
        GameManager.GetInstance().OnTP(Town.Map, "Entry", false);
        Game.Frames(5);
        Hot.Click("Canvas/GnBtnPanel/DiamondTankBtn");
        // The catalogue is only acted on once the purchase state has synced from the server.
        Town.Settle(() => TorsaVia.DiamondTankPurchaseState.Synced);
        Game.Frames(3);
        // The first Z picks the tank and asks for confirmation; the second Z accepts it.
        Game.Key(KeyCode.Z);
        Assert.Contains("花费600钻石购买「沙漠之舟」？", Catalogue);
        Game.Key(KeyCode.Z);
    }

    [Fact]
    public void TheServerChargesDiamondsAndTheTankWithItsPartsJoinsTheSave()
    {
        Buy(m_Rich.Server);
        var save = SaveManager.GetSavePlayer();
        // The tank arrives with the server's receipt, so the test waits for it.
        Town.Settle(() => save.tanks.Any(t => t.dipanId == "tank_smzz"));

        var tank = save.tanks.Single(t => t.dipanId == "tank_smzz");
        Assert.StartsWith("tank_smzz", tank.id);
        Assert.Equal("ta_0008", tank.holes[0].id);
        // Parts issued by the server carry server instance ids.
        Assert.StartsWith("EQ-", tank.holes[0].instanceId);
        // The bought tank is parked on the map the player stands on.
        Assert.Equal(Town.Map, tank.locId);
        Assert.True(save.nameDic.ContainsKey(tank.id));
        Assert.True(TorsaVia.DiamondTankPurchaseState.Purchased("tank_smzz"));
        Game.Until(() => Catalogue.Contains("已购买"), 3);
    }

    [Fact]
    public void WithoutEnoughDiamondsTheServerRefusesAndNoTankIsAdded()
    {
        // The default fixture's server doesn't hold 600 diamonds for this account.
        Buy(m_Poor);
        Town.Settle(() => Catalogue.Contains("钻石不足"));
        Assert.DoesNotContain(SaveManager.GetSavePlayer().tanks, t => t.dipanId == "tank_smzz");
        Assert.False(TorsaVia.DiamondTankPurchaseState.Purchased("tank_smzz"));
    }
}
