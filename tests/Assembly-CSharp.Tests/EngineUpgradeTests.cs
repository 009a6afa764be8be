using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// Job 52: engine upgrade (TalkEngineUpgrade → TankEquipListPanel → UpgradeEnginePanel). The next models come from
// ItemData.upgradeEngineId (the first tank's 旧引擎 te_0001 → te_0003 → te_0004); a model change costs 1.5× the price difference and each armour level
// MathUtil.GetUpgradeEngineDefMoney. Online the engine must carry a server instance id and the change is reported
// (EquipmentOperationReporter, op 94); the server records it. An engine without one (a new game's own) is refused until
// the cloud checkpoint the refusal pushes brings its id back (EquipmentIdAdopter).
public class EngineUpgradeTests : IClassFixture<GameServerFixture>, IDisposable
{
    readonly GameServerFixture m_Server;
    public EngineUpgradeTests(GameServerFixture server) { m_Server = server; }
    public void Dispose() { Town.GoOffline(); }

    /// <summary>The first tank's engine (its own when id is null) in the shop's panel.</summary>
    static ItemInstance WithEngine(SavePlayer save, int gold, string instanceId = null, string id = "te_0003")
    {
        save.actors[0].tankId = save.tanks[0].id;
        save.gold = gold;
        // With a null id the new game's own engine, which has no server instance id, stays in
        // place; otherwise a new instance is fitted.
        var engine = id == null ? save.tanks[0].engine[0] : new ItemInstance(id, 1) { instanceId = instanceId };
        save.tanks[0].engine[0] = engine;
        Town.TalkTo("EngineShop");
        Town.Choose("改造");
        Game.Key(KeyCode.Z);
        Assert.True(UpgradeEnginePanel.GetInstance().gameObject.activeInHierarchy);
        return engine;
    }

    /// <summary>Whether the server's state holds the reported operation (its equipmentOps record).</summary>
    bool ServerRecorded(string op, string instanceId)
    {
        // The server may be writing or not yet have written its state file; an unreadable or
        // partial file counts as not recorded, so the polling keeps trying.
        try
        {
            var state = JObject.Parse(File.ReadAllText(Path.Combine(m_Server.DataDir, "state.json")));
            // The record is searched for anywhere in the state, by op name and instance id.
            return state.Descendants().OfType<JObject>().Any(o => (string)o["op"] == op && (string)o["instanceId"] == instanceId);
        }
        catch (IOException) { return false; }
        catch (Newtonsoft.Json.JsonException) { return false; }
    }

    static string Talk => Town.Shown("Canvas/UpgradeEnginePanel/Bottom");

    [Fact]
    public void TheEngineIsRebuiltAsTheNextModelAndArmourLevelForTheirPrice()
    {
        var save = Game.NewGame();
        // 4000G is given, enough for two model steps and an armour level.
        var engine = WithEngine(save, 4000, id: null);
        Assert.Equal("te_0001", engine.id);
        Game.Key(KeyCode.DownArrow, 1);
        Game.Key(KeyCode.DownArrow, 1);
        Game.Key(KeyCode.RightArrow, 1);
        // Two model steps (te_0001 to te_0004) plus one armour level are quoted together at 3410G.
        Assert.Contains("3410G", Town.Shown("Canvas/UpgradeEnginePanel/Center"));
        Game.Key(KeyCode.Z);
        Town.Choose("确定");

        Assert.Equal(("te_0004", 1), (engine.id, engine.engineLevel));
        // 4000 - 3410 = 590.
        Assert.Equal(590, save.gold);
        Assert.Contains("te_0004", save.tujianItems);
    }

    [Fact]
    public void NothingIsRebuiltWithoutAChangeOrWithShortGold()
    {
        var save = Game.NewGame();
        // The model step alone costs 3000 (as the online test shows), so with an armour level on
        // top the price passes 3109.
        var engine = WithEngine(save, 3109);
        // Confirming with nothing changed only asks what to change.
        Game.Key(KeyCode.Z);
        Assert.Contains("要准备改什么", Talk);

        Game.Key(KeyCode.DownArrow, 1);
        Game.Key(KeyCode.RightArrow, 1);
        Game.Key(KeyCode.Z);
        Assert.Contains("钱不够", Talk);
        // A refused rebuild offers no confirm choice.
        Assert.Empty(Town.Choices());
        // The refusal leaves the model, the level and the gold as they were.
        Assert.Equal(("te_0003", 0, 3109), (engine.id, engine.engineLevel, save.gold));
    }

    [Fact]
    public void OnlineTheChangeIsReportedAndAnEngineWithoutAnInstanceIdWaitsForOne()
    {
        var save = Town.OnlineNewGame(m_Server);
        var engine = WithEngine(save, 4000, "EQ-engine-1");
        Game.Key(KeyCode.DownArrow, 1);
        Game.Key(KeyCode.Z);
        Town.Choose("确定");
        // One model step, te_0003 to te_0004, costs 3000: 4000 - 3000 = 1000.
        Assert.Equal(("te_0004", 1000), (engine.id, save.gold));
        Town.Settle(() => ServerRecorded("engine", "EQ-engine-1"), 25000);
        // Two X presses close the answer and the panel before the next engine is fitted.
        Game.Key(KeyCode.X);
        Game.Key(KeyCode.X);

        // No instance id this time, so the online rebuild has to wait for one.
        engine = WithEngine(save, 4000);
        Game.Key(KeyCode.DownArrow, 1);
        Game.Key(KeyCode.Z);
        Assert.Empty(Town.Choices());
        // The refused change leaves the engine as te_0003.
        Assert.Equal("te_0003", engine.id);
        Town.Settle(() => engine.instanceId?.StartsWith("EQ-") == true, 25000);   // the autosave throttle: 15 s between pushes
        Game.Key(KeyCode.Z);
        Town.Choose("确定");
        Assert.Equal("te_0004", engine.id);
    }
}
