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

// Job 32 with what the party carries (jobs 14, 15, 18): a member eats a 章鱼烧 (aimed at the party, used up) and
// fells the ant with one burst of the equipped 重机枪 (bare hands take several rounds); a tank fires its main gun (a
// round spent) and a shell from 炮弹 (the shell spent) at the two 杀人虫 of 南火山洞穴's group EG_00034.
public class WeaponBattleTests
{

    [Fact]
    public void ATakoyakiHealsAMemberAndTheEquippedGunFellsTheAnt()
    {
        var save = Game.NewGame();
        var hero = save.actors[0];
        hero.equiped[0] = new ItemInstance("ea_0005", 1);
        save.items.Add(new ItemInstance("hf_zhangyushao", 2));
        hero.hp = 20;
        Fight.StepIntoTheYardUntilAnEncounter();

        Fight.Choose(3);                       // 工具 → 章鱼烧 → 阿尔
        Fight.Confirm();
        Assert.Contains("阿尔的HP恢复了30！", Fight.Messages());
        Assert.Equal(1, save.items.Single(i => i.id == "hf_zhangyushao").num);

        for (int round = 0; round < 3 && Fight.InBattle; round++) Fight.Confirm();   // 攻击 → the ant (a shot may miss)
        Assert.False(Fight.InBattle);
        Assert.Contains("打倒了巨蚁！", Fight.Messages());
        Game.Until(() => !GameManager.GetInstance().isPause, 10);
    }

    // A team mate's side (and an energy shadow's attack) replays a 重机枪 hit through BattleFxReplay: its muzzle flash
    // (AnimZhupao) plays to its end without an exception, and the gunner stands back where he stood.
    [Fact]
    public void AHeavyMachineGunHitReplayedPlaysItsMuzzleFlashWithoutAnException()
    {
        var save = Game.NewGame();
        save.actors[0].equiped[0] = new ItemInstance("ea_0005", 1);
        GameManager.GetInstance().OnBattleForEnemyGroup(PrefabUtil.GetEnemyGroupObj("EG_00001"));
        Fight.WaitForTheMenu();
        var battlers = BattleManager.GetInstance().battlers;
        var hero = battlers.First(b => b.battlerTeam == BattlerTeam.Player);
        var ant = battlers.First(b => b.battlerTeam == BattlerTeam.Enemy);
        var exceptions = new System.Collections.Generic.List<string>();
        Application.LogCallback note = (text, stack, type) => { if (type == LogType.Exception) exceptions.Add(text); };
        bool done = false;
        System.Collections.IEnumerator Replay()
        {
            yield return BattleFxReplay.PlayAct(hero, "ea_0005", "HumanWeapon", new System.Collections.Generic.List<Battler> { ant }, 1, 0, "Action_Huoqiang");
            done = true;
        }
        Application.logMessageReceived += note;
        try
        {
            BattleManager.GetInstance().StartCoroutine(Replay());
            Game.Until(() => done, 10);
        }
        finally { Application.logMessageReceived -= note; }
        Assert.Empty(exceptions);
        Assert.Equal(hero.startPos, hero.transform.position);
        BattleFxReplay.CleanupHoldWeapon(hero);
        Fight.AttackUntilTheBattleEnds();
    }

    [Fact]
    public void ATankFiresARoundOfItsMainGunAndThenAShell()
    {
        var save = Game.NewGame();
        var tank = save.tanks[0];
        tank.holes[0] = new ItemInstance("ta_0002", 1);
        tank.ammos.Add(new ItemInstance("tb_0001", 2));
        save.actors[0].tankId = tank.id;
        Fight.Seen.Clear();
        UnityEngine.Random.InitState(1);       // the hit rolls of the shots below (a shot may miss)
        GameManager.GetInstance().OnBattleForEnemyGroup(PrefabUtil.GetEnemyGroupObj("EG_00034"));
        Fight.WaitForTheMenu();
        var bugs = BattleManager.GetInstance().battlers.Where(b => b.battlerTeam == BattlerTeam.Enemy).ToList();
        Assert.Equal(2, bugs.Count);

        Fight.Confirm();                       // 攻击: the 45炮
        Assert.Equal(11, tank.holes[0].ammoNum);
        Assert.Single(bugs, b => b.GetHp() <= 0);

        Fight.Choose(3);                       // 炮弹 → 穿甲弹 → the other bug
        Fight.Confirm();
        Assert.Equal(1, tank.ammos.Single().num);
        Assert.False(Fight.InBattle);
        Game.Until(() => !GameManager.GetInstance().isPause, 10);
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
        Fight.DefendUntilWipedAndShockedBack();
        Assert.Equal("拉多明奇", GameManager.GetInstance().activeGameSceneId);
        Assert.Equal(hero.GetHpMax(), hero.hp);
        Assert.Equal(1, save.mingqiTimes);
        Assert.Equal(0, hero.exp);
        var before = Fight.Player.transform.position;
        Game.Walk(KeyCode.LeftArrow, 1);
        Assert.Equal(before + Vector3.left, Fight.Player.transform.position);
    }
}

// Job 35: the poster beside the hunter office in the house names the wanted 巨蚁 and its bounty; the office gives the
// intel and pays the bounty (gold and 拉多 renown) once it has been killed, and only once; the poster then shows it done.
public class BountyTests
{

    /// <summary>A on the poster the hero faces: its panel shows the name and bounty, and the mark once it is paid.</summary>
    static void ReadThePoster(bool paid)
    {
        Game.Key(KeyCode.Z, 10);
        Assert.Equal("巨蚁\n300G", Town.Shown("Canvas/WantedPanel"));
        Assert.Equal(paid, WantedPanel.GetInstance().transform.Find("Mark").gameObject.activeSelf);
        Game.Key(KeyCode.X, 10);
        Assert.False(GameManager.GetInstance().isPause);
    }

    [Fact]
    public void TheOfficeTellsOfTheAntAndPaysItsBountyOnceItIsKilled()
    {
        var save = Game.NewGame();
        Game.Walk(KeyCode.DownArrow, 2);
        Game.Walk(KeyCode.RightArrow, 6);
        Game.Walk(KeyCode.UpArrow, 4);
        Game.Face(KeyCode.UpArrow);
        ReadThePoster(false);                     // the poster on the wall beside the office
        Game.Walk(KeyCode.DownArrow, 1);
        Game.Walk(KeyCode.RightArrow, 1);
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

        Game.Walk(KeyCode.LeftArrow, 1);
        Game.Walk(KeyCode.UpArrow, 1);
        Game.Face(KeyCode.UpArrow);
        ReadThePoster(true);
    }
}

// Job 36: Garvimex shows up for a hunter who has every bounty; his random legend challenge is a battle of legend
// enemies, counted against a daily limit that turns the hunter away once used up.
public class GarvimexTests
{

    /// <summary>A new game whose hunter has every bounty of the game, facing Garvimex in the house.</summary>
    static SavePlayer NewGameFacingGarvimex()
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
        return save;
    }

    [Fact]
    public void GarvimexOffersALegendBattleUntilTheDailyLimitIsUsed()
    {
        var save = NewGameFacingGarvimex();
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
        UnityEngine.Random.InitState(3);          // the group is drawn at random: a seeded one, as one of them (EG_00034) wipes the party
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

    // The rush fights the legend bosses (EG_2*) one after another and pays only once all are beaten; a wiped party
    // gets nothing and starts the rush over.
    [Fact]
    public void TheLegendBossRushIsFoughtAndALostOneIsNotPaid()
    {
        var save = NewGameFacingGarvimex();
        int legend = save.legend;
        save.actors[0].hp = 1;
        Game.Key(KeyCode.Z, 90);
        Game.Key(KeyCode.DownArrow, 2);
        Game.Key(KeyCode.Z, 90);                  // 传说BOSS连战
        Game.Key(KeyCode.Z, 30);                  // 当心了！
        Fight.WaitForTheMenu();
        Assert.True(Fight.InBattle);
        var boss = BattleManager.GetInstance().battlers.Single(b => b.battlerTeam == BattlerTeam.Enemy);
        Assert.Equal(("Wanted_0001", 1), (boss.id, boss.legendLevel));
        Assert.NotNull(boss.GetBuffNum(boss.legendAffixId));   // the legend affix (高速, 破坏 …) the boss is named by acts

        Fight.DefendUntilWipedAndShockedBack();
        Assert.Equal(legend, save.legend);
        Assert.Equal(0, GameManager.GetInstance().lianzhanLegendBoss);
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

    /// <summary>Defends until the party is wiped out, then goes through 明奇's shock in the clinic 拉多明奇.</summary>
    internal static void DefendUntilWipedAndShockedBack()
    {
        for (int round = 0; round < 20 && InBattle; round++)
        {
            Choose(4);                         // 辅助 → 防御 until the enemy gets through
            Game.Key(KeyCode.Z, 10);
            WaitForTheMenu();
        }
        Game.Until(() => GameManager.GetInstance().activeGameSceneId == "拉多明奇", 10);
        Game.Until(() => TalkPanel.GetInstance().gameObject.activeSelf, 10);
        Assert.Contains("明奇", Shown());

        for (int i = 0; i < 10 && TalkPanel.GetInstance().gameObject.activeSelf; i++) Game.Key(KeyCode.Z, 90);
        InputDevice.HoldKey(KeyCode.DownArrow, true);   // toward the exit: the hero stays for the shock
        try { Game.Until(() => !StoryHelper.GetInstance().isStorying && Player.MoveableNow && !GameManager.GetInstance().isPause, 30); }
        finally { InputDevice.HoldKey(KeyCode.DownArrow, false); }
    }

    /// <summary>Z on the command (or the list's first entry), Z on the first target; the round runs until the menu is back.</summary>
    internal static void Confirm()
    {
        Game.Key(KeyCode.Z, 10);
        Game.Key(KeyCode.Z, 10);
        WaitForTheMenu();
    }

    internal static void AttackUntilTheBattleEnds(bool thenFree = true)
    {
        for (int round = 0; round < 30 && InBattle; round++) Confirm();   // 攻击 → the ant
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
