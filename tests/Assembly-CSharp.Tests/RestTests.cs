using UnityEngine;
using Xunit;

// Job 48: resting. The innkeeper (TalkInn with the NpcInn price beside it) takes the price, counts the rest
// (restTimes, restMoney), clears the spray effect, restores every living member's HP (ActorStat.OnInn) and wakes the
// party at the inn's spot; the sister at home (TalkJiejie, first map 主角家) does the same for free.
public class RestTests
{
    [Fact]
    public void TheInnTakesThePriceAndRestoresTheParty()
    {
        var save = Game.NewGame();
        var hero = save.actors[0];
        hero.hp = 1;
        save.gold = 100;
        save.penwuId = "spray";
        save.penwuNum = 3;
        Town.TalkTo("InnBoss");
        Town.WaitSaid("住一晚需要80G");
        Town.Choose("是的！");
        Town.Next("祝你做个好梦");
        // Waits for the pause to lift and HP to refill, with a timeout of 10.
        Game.Until(() => !GameManager.GetInstance().isPause && hero.hp == hero.GetHpMax(), 10);

        // 100 minus the 80G price.
        Assert.Equal(20, save.gold);
        Assert.Equal(80, save.restMoney);
        Assert.Equal(1, save.restTimes);
        Assert.Null(save.penwuId);
        Assert.Equal(0, save.penwuNum);
    }

    [Fact]
    public void TheInnTurnsAwayAGuestWhoCannotPay()
    {
        var save = Game.NewGame();
        save.actors[0].hp = 1;
        // One short of the 80G price, so gold, rest count and HP must stay unchanged.
        save.gold = 79;
        Town.TalkTo("InnBoss");
        Town.Choose("是的！");
        Town.Next("你的钱不够哦");
        Assert.Equal(79, save.gold);
        Assert.Equal(0, save.restTimes);
        Assert.Equal(1, save.actors[0].hp);
    }

    [Fact]
    public void TheSisterAtHomeLetsThePartyRestForFree()
    {
        var save = Game.NewGame();
        var hero = save.actors[0];
        hero.hp = 1;
        save.gold = 50;
        Town.Walk(KeyCode.RightArrow, 2);
        // Two steps right, then facing up, reaches the sister.
        Town.FaceAndTalk(KeyCode.UpArrow);
        Town.Choose("好的！");
        Game.Until(() => !GameManager.GetInstance().isPause && hero.hp == hero.GetHpMax(), 10);

        Assert.Equal(1, save.restTimes);
        // Gold is untouched because this rest is free.
        Assert.Equal(50, save.gold);
    }
}
