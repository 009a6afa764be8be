using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// Job 58: new game+ (Talk周目). With no rented tank out and every bounty (DataUtil.wantedConfigDic) done, the next 周目
// keeps the hero, items (but the important ones), tanks and gold, and resets the rest (SavePlayer.OnNewZhoumu: party,
// names, events, quests, bounties, renown, position, 周目+1); the game is saved and quits.
public class NewGamePlusTests
{
    static void AskNextCycle()
    {
        Town.TalkTo("Zhoumu");
        Town.Choose("下一周目");
    }

    [Fact]
    public void TheNextCycleKeepsPartyItemsAndTanksResetsTheRestAndQuits()
    {
        var save = Game.NewGame();
        var tool = new ItemInstance("tt_0003", 1);
        // Marked HumanImportant, so the next cycle must drop this item even though it is takoyaki.
        var note = new ItemInstance("hf_zhangyushao", 1) { itemType = ItemType.HumanImportant };
        save.items.Add(tool);
        save.items.Add(note);
        save.gold = 777;
        save.actors[0].tankId = save.tanks[0].id;
        // The tank gets a name, so the test can check that the names reset to the hero alone.
        save.nameDic[save.tanks[0].id] = "战车1";
        save.UpdateEventStat("hideshopatm", 1);
        save.renownDic["laduo"] = 5;
        int tanks = save.tanks.Count;
        // Recording every bounty in wantedConfigDic as done clears the bounty check.
        foreach (var wanted in DataUtil.wantedConfigDic.Keys) save.wantedRecords.Add(new WantedRecord(wanted, 1));
        AskNextCycle();
        Town.Next("游戏将会退出");

        // QuitRequested is static and is put back by reflection in every case, so later tests do
        // not start as if the game were quitting.
        try
        {
            Assert.True(EngineLoop.QuitRequested);
            Assert.Equal(1, save.gameZhoumu);
            Assert.Equal(new[] { "main1" }, save.actors.Select(a => a.id));
            // The hero leaves his tank, while the tanks themselves stay.
            Assert.Null(save.actors[0].tankId);
            Assert.Equal(new[] { "main1" }, save.nameDic.Keys);
            Assert.Contains(tool, save.items);
            Assert.DoesNotContain(note, save.items);
            Assert.Equal((777, tanks), (save.gold, save.tanks.Count));
            Assert.Empty(save.eventDic);
            Assert.Empty(save.renownDic);
        Assert.Empty(save.wantedRecords);
            Assert.Equal(("主角家", -4.5f, 1.5f), (save.locId, save.locX, save.locY));
        }
        finally
        {
            typeof(EngineLoop).GetProperty("QuitRequested").SetValue(null, false);
        }
    }

    [Fact]
    public void ARentedTankStillOutOrABountyLeftBlocksTheNextCycle()
    {
        var save = Game.NewGame();
        var rented = new TankStat("tank_rent01", true) { isRent = true };
        save.tanks.Add(rented);
        AskNextCycle();
        Town.Next("还有租车没还");

        // The rented tank is removed, so the second ask reaches the bounty check. No bounty has
        // been recorded, and at least one exists.
        save.tanks.Remove(rented);
        Assert.NotEmpty(DataUtil.wantedConfigDic);
        AskNextCycle();
        Town.Next("还有赏金首没有消灭");
        Assert.Equal(0, save.gameZhoumu);
        Assert.False(EngineLoop.QuitRequested);
    }
}

// Job 58 online: the next cycle's save reaches the cloud with the start position, so the next login wakes the hero in
// 主角家 (the hero still standing in 拉多 when the cycle began is not its position).
public class NewGamePlusOnlineTests : IClassFixture<GameServerFixture>, System.IDisposable
{
    readonly GameServerFixture m_Server;
    public NewGamePlusOnlineTests(GameServerFixture server) { m_Server = server; }
    /// <summary>
    /// The quit flag is reset here as well, because this test ends with a quit.
    /// </summary>
    public void Dispose() { typeof(EngineLoop).GetProperty("QuitRequested").SetValue(null, false); Town.GoOffline(); }

    [Fact]
    public void TheNextLoginStartsTheNewCycleAtHome()
    {
        var save = Town.OnlineNewGame(m_Server);
        foreach (var wanted in DataUtil.wantedConfigDic.Keys) save.wantedRecords.Add(new WantedRecord(wanted, 1));
        Town.TalkTo("Zhoumu");
        Town.Choose("下一周目");
        Town.Next("游戏将会退出");
        Town.Settle(() => EngineLoop.QuitRequested);
        // The save is written on quit, and ReturnWithCloudSave then reads it back from the server.
        AutoSaveController.FlushOnQuit();   // as NetManager.OnApplicationQuit does

        save = Town.ReturnWithCloudSave();
        Assert.Equal(1, save.gameZhoumu);
        Assert.Equal(("主角家", -4.5f, 1.5f), (save.locId, save.locX, save.locY));
        Assert.Equal("主角家", GameManager.GetInstance().activeGameSceneId);
    }
}
