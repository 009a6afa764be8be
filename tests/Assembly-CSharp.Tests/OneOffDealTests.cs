using System;
using System.Linq;
using UnityEngine;
using Xunit;

// Job 56: one-off NPC deals. The mysterious merchant (Talk_HideShopAtm) sells one ATM (tc_0001, a C-unit issued by
// the server, op 61) for 1999G into a tank with cargo room, once (eventDic "hideshopatm"); the gold comes back when it
// cannot be issued. The lonely gourmet (TalkWanderingGourmet) takes the takoyaki he asks for from the bag, in as many
// stacks as needed, marks his event and steps out of the way.
public class OneOffDealTests : IClassFixture<GameServerFixture>, IDisposable
{
    readonly GameServerFixture m_Server;
    public OneOffDealTests(GameServerFixture server) { m_Server = server; }
    public void Dispose() { Town.GoOffline(); }

    static void BuyAtm()
    {
        Town.TalkTo("Atm");
        Town.Choose("是的");
    }

    [Fact]
    public void OnlineTheAtmIsIssuedIntoTheCargoOnce()
    {
        var save = Town.OnlineNewGame(m_Server);
        save.actors[0].tankId = save.tanks[0].id;
        save.gold = 2500;
        BuyAtm();
        Town.Next("客官收好了");
        Town.Settle(() => save.tanks[0].items.Count > 0);

        var atm = save.tanks[0].items.Single();
        Assert.Equal("tc_0001", atm.id);
        Assert.StartsWith("EQ-", atm.instanceId);
        Assert.Equal(501, save.gold);
        Assert.Equal(1, save.GetEventStat("hideshopatm"));

        Town.TalkTo("Atm");
        Town.WaitSaid("我的货已经卖完了");
    }

    [Fact]
    public void OfflineTheAtmCannotBeIssuedAndTheGoldComesBack()
    {
        var save = Game.NewGame();
        save.actors[0].tankId = save.tanks[0].id;
        save.gold = 2500;
        BuyAtm();
        Town.Next("客官收好了");
        Game.Frames(5);
        Assert.Equal(2500, save.gold);
        Assert.Empty(save.tanks[0].items);
        Assert.Equal(0, save.GetEventStat("hideshopatm"));
    }

    [Fact]
    public void TheMerchantWantsCargoRoomAndTheFullPrice()
    {
        var save = Game.NewGame();
        save.actors[0].tankId = save.tanks[0].id;
        save.gold = 1998;
        BuyAtm();
        Town.Next("你的钱呢");

        save.gold = 5000;
        for (int i = 0; i < save.tanks[0].itemMax; i++) save.tanks[0].items.Add(new ItemInstance("tt_0003", 1));
        BuyAtm();
        Town.WaitSaid("没有合适的位置放");
        Assert.Equal(5000, save.gold);
    }

    [Fact]
    public void TheGourmetTakesHisTakoyakiFromSeveralStacksAndLeaves()
    {
        var save = Game.NewGame();
        save.items.Add(new ItemInstance("hf_zhangyushao", 2));
        var second = new ItemInstance("hf_zhangyushao", 2);
        save.items.Add(second);
        Town.TalkTo("Gourmet");
        var gourmet = GameObject.Find("Gourmet");
        Town.Choose("是");
        Town.Next("你裤兜里居然有章鱼烧");
        Game.Until(() => !gourmet.activeSelf, 5);

        Assert.Equal(new[] { second }, save.items.Where(i => i.id == "hf_zhangyushao"));
        Assert.Equal(1, second.num);
        Assert.Equal(1, save.GetEventStat("sunken_gourmet_passed"));
    }

    [Fact]
    public void TheGourmetWantsTheFullNumber()
    {
        var save = Game.NewGame();
        var two = new ItemInstance("hf_zhangyushao", 2);
        save.items.Add(two);
        Town.TalkTo("Gourmet");
        Town.Choose("是");
        Town.Next("需要3个章鱼烧");
        Assert.Equal(2, two.num);
        Assert.Equal(0, save.GetEventStat("sunken_gourmet_passed"));
        Assert.True(GameObject.Find("Gourmet").activeSelf);
    }
}
