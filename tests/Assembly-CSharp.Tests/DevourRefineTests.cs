using System;
using System.Linq;
using UnityEngine;
using Xunit;

// Job 54: devour-refine (吞噬强化) at the legend service, offered only online in zone 1 once the server's devour state
// is loaded with the cloud save (EquipmentDevourOnline, op 153). The window (EquipmentDevourWindow) picks the piece,
// quotes the step (gold, stones tjs_0001, factors, same-model material, diamonds for the sure way) and the server
// decides against the archive saved just before; its receipt levels the piece and consumes material and costs.
public class DevourRefineTests : IClassFixture<RichServerFixture>, IDisposable
{
    readonly GameServerFixture m_Server;
    /// <summary>
    /// The rich fixture's server holds enough for the refinement's costs.
    /// </summary>
    public DevourRefineTests(RichServerFixture rich) { m_Server = rich.Server; }
    public void Dispose() { Town.GoOffline(); }

    [Fact]
    public void ADiamondRefinementLevelsThePieceAndUsesUpMaterialAndCosts()
    {
        var save = Town.OnlineNewGame(m_Server);
        Town.TalkTo("Legend");
        // Before the cloud save brings back the server's devour state, the legend service doesn't
        // offer the refinement.
        Assert.DoesNotContain("吞噬强化", Town.Choices());
        Town.Leave();

        save.gold = 100000;
        save.legend = 400;
        save.items.Add(new ItemInstance("tjs_0001", 4));
        save.items.Add(new ItemInstance("ea_0005", 1) { instanceId = "EQ-devour-main", affixId = "affix_xuli", affixStar = 1 });
        save.items.Add(new ItemInstance("ea_0005", 1) { instanceId = "EQ-devour-material" });
        // The returned save replaces the local one, so the main piece is looked up in it again.
        save = Town.ReturnWithCloudSave();
        var main = save.items.Single(i => i.instanceId == "EQ-devour-main");

        Town.TalkTo("Legend");
        Town.Choose("吞噬强化");
        Town.Choose(Town.Choices().First(c => c.StartsWith("蓄力")));
        Town.Choose("钻石强化（20钻石）");
        Town.Choose("确定");
        // The receipt comes from the server, so the wait allows up to 20 s.
        Town.Settle(() => main.devourLevel == 1, 20000);

        Assert.DoesNotContain(save.items, i => i.instanceId == "EQ-devour-material");
        // The step's costs used up exactly the 100000 gold and the 400 legend given above.
        Assert.Equal((0, 0), (save.gold, save.legend));
        // The four stones are spent, whether their entry is removed or left at zero.
        Assert.DoesNotContain(save.items, i => i.id == "tjs_0001" && i.num > 0);
        Game.Until(() => Town.Shown("Canvas/AsidePanel").Contains("强化成功"), 5);
    }
}
