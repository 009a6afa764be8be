using System;
using System.Linq;
using UnityEngine;
using Xunit;

// Part E of the player's jobs (battle), through the yard of 主角家 (an encounter zone with EG_00001, the 巨蚁), the ant
// standing in the yard (a fixed map enemy) and the clinic 拉多明奇. The battle menu: Z confirms, X cancels, left/right
// move between 攻击 乘降 特技 工具 辅助 逃跑.

// Job 32: a random battle in the yard; the hero attacks until the ant falls, gets its EXP and gold and is back where he
// stood; escaping ends the battle with nothing won; defending is announced.
public class RandomBattleTests
{

    [Fact]
    public void AttackingTheYardAntWinsItsExpAndGoldAndTheHeroWalksOnFromTheSameCell()
    {
        var save = Game.NewGame();
        var hero = save.actors[0];
        Vector3 at = Fight.StepIntoTheYardUntilAnEncounter();
        Assert.Contains("攻击", Fight.Shown());
        Assert.Contains("逃跑", Fight.Shown());

        Fight.AttackUntilTheBattleEnds();

        Assert.Equal(6, hero.exp);
        Assert.Equal(12, save.gold);
        Assert.True(hero.hp > 0 && hero.hp <= hero.GetHpMax());
        Assert.Equal("主角家", GameManager.GetInstance().activeGameSceneId);
        Assert.True(Vector3.Distance(at, Fight.Player.transform.position) < 0.01f);
        Assert.False(GameManager.GetInstance().isPause);
        Assert.Equal(1, save.killedEnmeyNum);
        Assert.Contains("Enemy_0001", save.tujianEnemys);   // the encyclopedia (job 23) learns the ant
    }

    [Fact]
    public void AfterABattleTheNextGameStartsAtItsOwnStartingPoint()
    {
        Game.NewGame();
        Fight.StepIntoTheYardUntilAnEncounter();
        Fight.AttackUntilTheBattleEnds();
        Game.NewGame();
        Assert.Equal(new Vector2(GameSetting.START_POS_X, GameSetting.START_POS_Y), (Vector2)Fight.Player.transform.position);
    }

    [Fact]
    public void EscapingEndsTheBattleWithoutSpoilsAndDefendingIsAnnounced()
    {
        var save = Game.NewGame();
        var hero = save.actors[0];
        Fight.StepIntoTheYardUntilAnEncounter();

        Fight.Choose(4);                       // 辅助 → 防御
        Game.Key(KeyCode.Z, 10);
        Fight.WaitForTheMenu();
        Assert.Contains(Fight.Messages(), t => t.Contains("阿尔在防御"));

        UnityEngine.Random.InitState(7);
        for (int round = 0; round < 10 && Fight.InBattle; round++)
        {
            Fight.Choose(5);                   // 逃跑
            Fight.WaitForTheMenu();
        }
        Assert.False(Fight.InBattle);
        Game.Until(() => !GameManager.GetInstance().isPause, 5);
        Assert.Equal(0, hero.exp);
        Assert.Equal(0, save.gold);
        Assert.Equal("主角家", GameManager.GetInstance().activeGameSceneId);
    }
}

// Job 33: the ant standing in the yard starts a fight when talked to; no escape from it; beaten, it is gone for good.
public class MapEnemyTests
{

    [Fact]
    public void TheYardAntFightsWhenTalkedToCannotBeEscapedAndStaysGoneOnceBeaten()
    {
        var save = Game.NewGame();
        Game.Walk(KeyCode.DownArrow, 2);
        Game.Walk(KeyCode.RightArrow, 8);
        Game.Walk(KeyCode.DownArrow, 2);
        Game.Face(KeyCode.DownArrow);
        Fight.Seen.Clear();
        Game.Key(KeyCode.Z, 5);
        Fight.WaitForTheMenu();
        Assert.True(Fight.InBattle);

        Fight.Choose(5);                       // 逃跑 is refused
        Fight.WaitForTheMenu();
        Assert.Contains(Fight.Messages(), t => t.Contains("被怪物包围了"));
        Assert.True(Fight.InBattle);

        Fight.AttackUntilTheBattleEnds();
        Assert.Equal(1, save.GetEventStat("主角家-Ant"));
        Assert.False(GameObject.FindObjectsOfType<Event_MapEnemyNormal>().Any());
        Assert.Equal(6, save.actors[0].exp);
    }
}

// Job 34: a party wiped out wakes up in the clinic 拉多明奇, brought back by 明奇's shock at full HP; the world waits
// for the shock (a hero walking out of the clinic meanwhile left the show unfinished, the field menu shut).
public class PartyWipeTests
{

    [Fact]
    public void AWipedPartyIsShockedBackToFullHpByMingqiInTheClinic()
    {
        var save = Game.NewGame();
        var hero = save.actors[0];
        hero.hp = 1;
        Fight.StepIntoTheYardUntilAnEncounter();
        for (int round = 0; round < 20 && Fight.InBattle; round++)
        {
            Fight.Choose(4);                   // 辅助 → 防御 until the ant gets through
            Game.Key(KeyCode.Z, 10);
            Fight.WaitForTheMenu();
        }
        Game.Until(() => GameManager.GetInstance().activeGameSceneId == "拉多明奇", 10);
        Game.Until(() => TalkPanel.GetInstance().gameObject.activeSelf, 10);
        Assert.Contains("明奇", Fight.Shown());

        for (int i = 0; i < 10 && TalkPanel.GetInstance().gameObject.activeSelf; i++) Game.Key(KeyCode.Z, 90);
        InputDevice.HoldKey(KeyCode.DownArrow, true);   // toward the exit: the hero stays for the shock
        try { Game.Until(() => !StoryHelper.GetInstance().isStorying && Fight.Player.MoveableNow && !GameManager.GetInstance().isPause, 30); }
        finally { InputDevice.HoldKey(KeyCode.DownArrow, false); }
        Assert.Equal("拉多明奇", GameManager.GetInstance().activeGameSceneId);
        Assert.Equal(hero.GetHpMax(), hero.hp);
        Assert.Equal(1, save.mingqiTimes);
        Assert.Equal(0, hero.exp);
        var before = Fight.Player.transform.position;
        Game.Walk(KeyCode.LeftArrow, 1);
        Assert.Equal(before + Vector3.left, Fight.Player.transform.position);
    }
}

// Job 35: the hunter office in the house gives the intel on the wanted 巨蚁 and pays its bounty (gold and 拉多 renown)
// once it has been killed, and only once.
public class BountyTests
{

    [Fact]
    public void TheOfficeTellsOfTheAntAndPaysItsBountyOnceItIsKilled()
    {
        var save = Game.NewGame();
        Game.Walk(KeyCode.DownArrow, 2);
        Game.Walk(KeyCode.RightArrow, 7);
        Game.Walk(KeyCode.UpArrow, 3);
        Game.Face(KeyCode.UpArrow);
        Game.Key(KeyCode.Z, 90);
        Assert.Contains("这里是猎人事务所，\n有什么事吗？", Fight.Shown());
        Game.Key(KeyCode.Z, 90);                  // 听情报！
        Game.Key(KeyCode.Z, 120);                 // 巨蚁
        Assert.Contains(Fight.Shown(), t => t.StartsWith("巨蚁在主角家的院子里出没"));
        Game.Key(KeyCode.Z, 90);
        Game.Key(KeyCode.X, 90);                  // 不听了！
        Game.Key(KeyCode.DownArrow, 2);
        Game.Key(KeyCode.Z, 120);                 // 领赏金！ before the kill
        Assert.Contains(Fight.Shown(), t => t.Contains("还没有可以领取的赏金"));
        Game.Key(KeyCode.X, 30);
        Assert.False(GameManager.GetInstance().isPause);

        Game.Walk(KeyCode.DownArrow, 4);
        Fight.EncounterHere();
        Fight.AttackUntilTheBattleEnds();
        var record = save.wantedRecords.Single();
        Assert.Equal(("Enemy_0001", false), (record.wantedId, record.receiveGold));

        Game.Walk(KeyCode.UpArrow, (int)Math.Round(2.5f - Fight.Player.transform.position.y));
        Game.Face(KeyCode.UpArrow);
        int gold = save.gold;
        Game.Key(KeyCode.Z, 90);
        Game.Key(KeyCode.DownArrow, 2);
        Game.Key(KeyCode.Z, 150);                 // 领赏金！
        Assert.Contains(Fight.Shown(), t => t.StartsWith("打败巨蚁啦！恭喜恭喜！\n赏金300收好了！"));
        Assert.Equal(gold + 300, save.gold);
        Assert.Equal(10, save.GetRenownValue("laduo"));
        Assert.True(record.receiveGold);
        for (int i = 0; i < 5 && GameManager.GetInstance().isPause; i++) Game.Key(KeyCode.X, 60);
        Assert.False(GameManager.GetInstance().isPause);

        Game.Key(KeyCode.Z, 90);
        Game.Key(KeyCode.DownArrow, 2);
        Game.Key(KeyCode.Z, 120);
        Assert.Contains(Fight.Shown(), t => t.Contains("还没有可以领取的赏金"));
        Assert.Equal(gold + 300, save.gold);
        Game.Key(KeyCode.X, 30);
        Assert.False(GameManager.GetInstance().isPause);
    }
}

// Job 36: Garvimex shows up for a hunter who has every bounty; his random legend challenge is a battle of legend
// enemies, counted against a daily limit that turns the hunter away once used up.
public class GarvimexTests
{

    [Fact]
    public void GarvimexOffersALegendBattleUntilTheDailyLimitIsUsed()
    {
        var save = Game.NewGame();
        Assert.False(GameObject.Find("Garvimex") != null);
        foreach (var wanted in DataUtil.wantedConfigDic.Keys) save.OnKillWanted(wanted);   // every bounty of the game is done
        Game.Walk(KeyCode.DownArrow, 5);
        Game.Walk(KeyCode.LeftArrow, 1);         // out into the town and back: the house is laid out anew
        Game.Until(() => GameManager.GetInstance().activeGameSceneId == "拉多" && Fight.Player.MoveableNow, 5);
        Game.Walk(KeyCode.UpArrow, 1);
        Game.Until(() => GameManager.GetInstance().activeGameSceneId == "主角家" && Fight.Player.MoveableNow, 5);
        Assert.NotNull(GameObject.Find("Garvimex"));

        Game.Walk(KeyCode.UpArrow, 3);
        Game.Walk(KeyCode.RightArrow, 8);
        Game.Walk(KeyCode.UpArrow, 3);
        Game.Face(KeyCode.UpArrow);

        for (int i = 0; i < RuntimeTuning.LegendChallengeDailyLimit; i++) save.AddDailyStat("legendChallenge");
        Game.Key(KeyCode.Z, 90);
        Assert.Contains("找我有什么事情？", Fight.Shown());
        Game.Key(KeyCode.Z, 90);                  // 随机传说挑战
        Assert.Contains(Fight.Shown(), t => t.Contains("今天的次数用完啦"));
        Game.Key(KeyCode.X, 30);
        Assert.False(Fight.InBattle);

        save.dailyStatDic["legendChallenge"] = RuntimeTuning.LegendChallengeDailyLimit - 1;
        Game.Key(KeyCode.Z, 90);
        Game.Key(KeyCode.Z, 90);
        Game.Key(KeyCode.Z, 30);                  // 当心了！
        Fight.WaitForTheMenu();
        Assert.True(Fight.InBattle);
        Assert.Equal(RuntimeTuning.LegendChallengeDailyLimit, save.GetDailyStat("legendChallenge"));
        Assert.All(BattleManager.GetInstance().battlers.Where(b => b.battlerTeam == BattlerTeam.Enemy), b => Assert.True(b.legendLevel > 0));

        UnityEngine.Random.InitState(3);
        for (int round = 0; round < 20 && Fight.InBattle; round++)
        {
            Fight.Choose(5);
            Fight.WaitForTheMenu();
        }
        Assert.False(Fight.InBattle);
        Game.Until(() => !GameManager.GetInstance().isPause, 10);
    }
}

internal static class Fight
{
    internal static PlayerContorlNew Player => GameManager.GetInstance().player.GetComponent<PlayerContorlNew>();
    internal static bool InBattle => GameManager.GetInstance().BattleSceneBusy();

    /// <summary>Walks into the yard and up and down in it until the ant turns up (each step adds 0.025–0.05 of an
    /// encounter, so it takes at most 40); returns the cell the hero stood on, with the battle menu open.</summary>
    internal static Vector3 StepIntoTheYardUntilAnEncounter()
    {
        Game.Walk(KeyCode.DownArrow, 2);
        Game.Walk(KeyCode.RightArrow, 6);
        for (int i = 0; i < 60 && !InBattle; i++) Game.Walk(i % 2 == 0 ? KeyCode.DownArrow : KeyCode.UpArrow, 1);
        Assert.True(InBattle);
        Seen.Clear();
        var at = Player.targetPosition;
        WaitForTheMenu();
        return at;
    }

    /// <summary>Steps up and down from a yard cell until the ant turns up; the battle menu open.</summary>
    internal static void EncounterHere()
    {
        for (int i = 0; i < 60 && !InBattle; i++) Game.Walk(i % 2 == 0 ? KeyCode.UpArrow : KeyCode.DownArrow, 1);
        Assert.True(InBattle);
        Seen.Clear();
        WaitForTheMenu();
    }

    /// <summary>Runs the battle until the command menu waits for the hero, or the battle is over.</summary>
    internal static void WaitForTheMenu()
    {
        Game.Until(() =>
        {
            Note();
            if (!InBattle) return true;
            var menu = BattleMenuPanel.GetInstance();
            if (menu != null && menu.activeUI == menu.gameObject) return true;
            var msg = BattleMsgPanel.GetInstance();
            if (msg != null && msg.gameObject.activeInHierarchy && Game.Find("BattleCanvas/BattleMsgPanel") != null) InputDevice.PressKey(KeyCode.Z);
            return false;
        }, 60);
        Game.Frames(2);
    }

    /// <summary>Moves the menu cursor from 攻击 to the n-th command and confirms it.</summary>
    internal static void Choose(int n)
    {
        for (int i = 0; i < n; i++) Game.Key(KeyCode.RightArrow, 2);
        Game.Key(KeyCode.Z, 1);
        for (int i = 0; i < 10; i++) { Game.Frames(1); Note(); }
    }

    internal static void AttackUntilTheBattleEnds(bool thenFree = true)
    {
        for (int round = 0; round < 30 && InBattle; round++)
        {
            Game.Key(KeyCode.Z, 10);           // 攻击 → the target
            Game.Key(KeyCode.Z, 10);           // the ant
            WaitForTheMenu();
        }
        Assert.False(InBattle);
        if (thenFree) Game.Until(() => !GameManager.GetInstance().isPause, 10);
    }

    internal static System.Collections.Generic.List<string> Shown() => Game.Texts("Canvas").Concat(Game.Texts("BattleCanvas")).ToList();
    /// <summary>Every battle message shown since the battle began.</summary>
    internal static readonly System.Collections.Generic.List<string> Seen = new System.Collections.Generic.List<string>();
    static void Note()
    {
        var last = BattleMsgPanel.LastMsg;
        if (!string.IsNullOrEmpty(last) && (Seen.Count == 0 || Seen[Seen.Count - 1] != last)) Seen.Add(last);
    }
    internal static System.Collections.Generic.List<string> Messages() { Note(); return Seen; }
}
