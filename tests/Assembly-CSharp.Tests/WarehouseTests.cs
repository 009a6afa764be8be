using System;
using System.Linq;
using UnityEngine;
using Xunit;

// Job 49: the warehouse (Talk11111). Storing moves marked cargo of the chosen tank into SavePlayer.warehouseList
// (WarehouseSavePanel); taking out puts a stored item into a tank with cargo room (WarehouseLoadPanel →
// TankSelectPanel); selling goes through TankItemSellPanel in warehouse mode and the server (op 57). Storing and
// taking out need a tank.
public class WarehouseTests : IClassFixture<GameServerFixture>, IDisposable
{
    readonly GameServerFixture m_Server;
    public WarehouseTests(GameServerFixture server) { m_Server = server; }
    public void Dispose() { Town.GoOffline(); }

    static SavePlayer InTank(SavePlayer save)
    {
        // The hero in the first tank; storing and taking out need a tank.
        save.actors[0].tankId = save.tanks[0].id;
        return save;
    }

    /// <summary>Reads the message to its end; the tank choice comes back.</summary>
    static void DismissAside()
    {
        var select = TankSelectPanel.GetInstance().gameObject;
        // At most four A presses, 0.2 s apart, until the tank choice is active again; a longer
        // message fails the assertion.
        for (int i = 0; i < 4 && MenuPanel.GetInstance().activeUI != select; i++) { Game.Key(KeyCode.Z); Game.Wait(0.2f); }
        Assert.Equal(select, MenuPanel.GetInstance().activeUI);
    }

    [Fact]
    public void StoredCargoCanBeTakenOutAgainIntoATankWithRoom()
    {
        var save = InTank(Game.NewGame());
        var tank = save.tanks[0];
        var tool = new ItemInstance("tt_0003", 1);
        tank.items.Add(tool);
        Town.TalkTo("Warehouse");
        Town.Choose("存放");
        Town.Choose("tank_wenshi");
        // A marks the cargo and V stores what is marked, as the checks below show.
        Game.Key(KeyCode.Z);
        Game.Key(KeyCode.V);
        Assert.Equal(new[] { tool }, save.warehouseList);
        Assert.Empty(tank.items);
        Game.Wait(1.2f);
        Game.Key(KeyCode.X);

        // Cargo filled to itemMax so the take-out is refused and the tool stays stored.
        for (int i = 0; i < tank.itemMax; i++) tank.items.Add(new ItemInstance("tt_0003", 1));
        Town.TalkTo("Warehouse");
        Town.Choose("取出");
        Game.Key(KeyCode.Z);
        Game.Key(KeyCode.Z);
        Game.Until(() => Town.Shown("Canvas/AsidePanel").Contains("已经装不下更多道具了"), 3);
        Assert.Contains(tool, save.warehouseList);
        DismissAside();

        // With room again, A on the tank choice that came back takes the tool out.
        tank.items.Clear();
        Game.Key(KeyCode.Z);
        Game.Until(() => tank.items.Contains(tool), 3);
        Assert.Equal(new[] { tool }, tank.items);
        Assert.Empty(save.warehouseList);
    }

    [Fact]
    public void StoringAndTakingOutNeedATank()
    {
        Game.NewGame();
        Town.TalkTo("Warehouse");
        Town.Choose("存放");
        Town.Next("只能存放战车的道具");
        Town.TalkTo("Warehouse");
        Town.Choose("取出");
        Town.WaitSaid("需要战车才放得下");
    }

    [Fact]
    public void OnlineStoredItemsAreSoldFromTheWarehouse()
    {
        var save = Town.OnlineNewGame(m_Server);
        // Put straight into the warehouse; the sale goes through the server, so the save changes
        // only once it answers.
        save.warehouseList.Add(new ItemInstance("tt_0003", 1));
        Town.TalkTo("Warehouse");
        Town.Choose("出售");
        Game.Key(KeyCode.Z);
        Game.Key(KeyCode.V);
        Town.Settle(() => save.warehouseList.Count == 0);
        // The price is mailed as gold rather than added to the save.
        Assert.Contains("金币 200 已发到邮箱", Town.Shown("Canvas/TankItemSellPanel/Bottom"));
    }
}
