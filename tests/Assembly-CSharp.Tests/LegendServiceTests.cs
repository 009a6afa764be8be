using System;
using System.Linq;
using UnityEngine;
using Xunit;

// Job 53: the legend service (TalkLegendService). Decomposing (LegendDecomposePanel) turns marked legend equipment
// from the bag, the warehouse and the tanks' cargo into legend factors (legendDropLevel × star each). Composing
// (LegendComposePanel) moves the affix of a legend piece onto a plain piece of the same type at star 1 for
// 3 × legendDropLevel factors and gold; the legend piece is used up. Forging (LegendSmithPanel) raises the star for
// 3 × legendDropLevel × star factors and gold, up to 1 + legendDropLevel×(1+周目)/10. One-key decomposing is handed
// to the hot-update world (HotfixBridge "onekey_decompose" → GameHotfix.OneKeyDecompose), which submits every legend
// piece to the server (op 57, decompose); the factors are mailed.
public class LegendServiceTests : IClassFixture<GameServerFixture>, IDisposable
{
    readonly GameServerFixture m_Server;
    public LegendServiceTests(GameServerFixture server) { m_Server = server; }
    public void Dispose() { Town.GoOffline(); }

    /// <summary>
    /// Every legend piece here carries the same affix; only the star changes.
    /// </summary>
    static ItemInstance Legend(string id, int star) => new ItemInstance(id, 1) { affixId = "affix_xuli", affixStar = star };

    static void Open(string service)
    {
        Town.TalkTo("Legend");
        Town.Choose(service);
    }

    static void Confirm()
    {
        // Waits up to 3 s for the yes/no box. UpArrow then moves to the yes answer before
        // confirming.
        Game.Until(() => YesNoPanel.GetInstance().gameObject.activeInHierarchy, 3);
        Game.Key(KeyCode.UpArrow, 1);
        Game.Key(KeyCode.Z);
    }

    [Fact]
    public void DecomposingTurnsLegendPiecesFromBagWarehouseAndCargoIntoFactors()
    {
        var save = Game.NewGame();
        save.actors[0].tankId = save.tanks[0].id;
        var plain = new ItemInstance("ea_0005", 1);
        var inBag = Legend("ea_0005", 2);
        var stored = Legend("ea_0002", 1);
        var carried = Legend("ta_0008", 3);
        save.items.AddRange(new[] { plain, inBag });
        save.warehouseList.Add(stored);
        save.tanks[0].items.Add(carried);
        Open("分解");
        // Marks three rows in turn (bag legend, warehouse, cargo); the plain gun is not a legend
        // piece and so is not listed.
        for (int i = 0; i < 3; i++) { Game.Key(KeyCode.Z); Game.Key(KeyCode.DownArrow, 1); }
        Game.Key(KeyCode.V);

        // Factors are legendDropLevel × star: cargo ta_0008 1 × 3 = 3, bag ea_0005 1 × 2 = 2,
        // warehouse ea_0002 20 × 1 = 20. The levels follow from the compose and forge costs below.
        Assert.Equal(3 + 2 + 20, save.legend);
        Assert.Equal(3, save.legendDecomposeNum);
        Assert.Equal(new[] { plain }, save.items.Where(i => i.id == "ea_0005"));
        Assert.Empty(save.warehouseList);
        Assert.Empty(save.tanks[0].items);
    }

    [Fact]
    public void ComposingMovesTheAffixOfALegendPieceOntoAPlainPieceOfTheSameType()
    {
        var save = Game.NewGame();
        save.legend = 10;
        save.gold = 10;
        var plain = new ItemInstance("ea_0005", 1);
        var donor = Legend("ea_0005", 2);
        save.items.AddRange(new[] { plain, donor });
        Open("合成");
        Assert.Contains("先选择一件非传说装备", Town.Shown("Canvas/LegendComposePanel/Bottom"));
        Game.Key(KeyCode.Z);
        Game.Key(KeyCode.Z);
        Confirm();

        Assert.Equal(("affix_xuli", 1), (plain.affixId, plain.affixStar));
        Assert.DoesNotContain(donor, save.items);
        // Composing with ea_0005 costs 3 × 1 = 3 factors and 3 gold, so 10 − 3 = 7 of each.
        Assert.Equal((7, 7), (save.legend, save.gold));
    }

    [Fact]
    public void ForgingRaisesTheStarUpToTheLimitOfTheItem()
    {
        var save = Game.NewGame();
        save.legend = 200;
        save.gold = 200;
        var gun = Legend("ea_0002", 1);
        save.items.Add(gun);
        Open("锻造");
        Game.Key(KeyCode.Z);
        Confirm();
        // The first forge of ea_0002 at star 1 costs 3 × 20 × 1 = 60 factors and 60 gold, so 200 →
        // 140.
        Assert.Equal((2, 140, 140), (gun.affixStar, save.legend, save.gold));

        Game.Key(KeyCode.Z);
        Confirm();
        // The second forge at star 2 costs 3 × 20 × 2 = 120, so 140 → 20.
        Assert.Equal((3, 20, 20), (gun.affixStar, save.legend, save.gold));
        Assert.Equal(2, save.legendSmithNum);

        Game.Key(KeyCode.Z);
        // The cap for ea_0002 in 周目 0 is 1 + 20 × (1 + 0) / 10 = 3, so star 3 cannot be raised.
        Assert.Contains("已达上限", Town.Shown("Canvas/LegendSmithPanel/Bottom"));
        Assert.Equal(3, gun.affixStar);
    }

    [Fact]
    public void OneKeyDecomposingHandsEveryLegendPieceToTheServer()
    {
        var save = Town.OnlineNewGame(m_Server);
        Town.LoadHotWorld(m_Server);
        var plain = new ItemInstance("ea_0005", 1);
        var legend = Legend("ea_0005", 2);
        var stored = Legend("ea_0002", 1);
        save.items.AddRange(new[] { plain, legend });
        save.warehouseList.Add(stored);
        Open("一键分解");
        // Both legend pieces are counted, one from the bag and one from the warehouse. The plain
        // gun stays behind.
        Town.Settle(() => save.legendDecomposeNum == 2);

        Assert.Equal(new[] { plain }, save.items.Where(i => i.id == "ea_0005"));
        Assert.Empty(save.warehouseList);
        // Factors are mailed, not added, so save.legend stays 0.
        Assert.Equal(0, save.legend);
    }
}
