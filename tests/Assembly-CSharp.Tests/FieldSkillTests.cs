/*
 * Drives field skills with key presses from a new game and checks the notices, the enemy and
 * repair lists, and the save's use counts and items afterwards. OpenSkills walks the field menu to
 * one member's skill list, and the helpers read the UI back by hierarchy path. The repair test
 * first fights a bounty battle with no armour until a part is reported damaged, then flees. Only
 * after that does it add the mechanic and his kits, so field repair has a damaged part to work on.
 */
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// Job 19: field skills (field menu → 特技 → member → skill): sense prey lists the monsters of the area, lure picks one and
// starts its battle, field repair fixes a tank part damaged in a fight (hit past its armour) with a repair kit; lure and
// repair spend a use. The hunter learns lure at level 2 and the mechanic field repair at level 1
// (ProfConfig.skillToLeartList).
public class FieldSkillTests
{
    static void Press(params KeyCode[] keys) { foreach (var k in keys) Game.Key(k); }
    /// <summary>
    /// Expects the object at the path to exist; use Active when it may be missing or hidden.
    /// </summary>
    static string Text(string path) { return Regex.Replace(Game.Find(path).GetComponent<Text>().text, "<[^>]+>", ""); } // without colour tags
    static bool Active(string path) { var go = Game.Find(path); return go != null && go.activeInHierarchy; }
    /// <summary>
    /// Waits one second (60 frames) before reading, so the notice has time to show. It returns null
    /// when the panel is inactive, so a null result means no notice. Lure's search messages use
    /// Canvas/AsidePanel instead of the default panel.
    /// </summary>
    static string Aside(string panel = "Canvas/SkillListPanel/SkillAsidePanel") { Game.Wait(1); return Active(panel) ? Text(panel + "/Main/Content/Text") : null; }

    /// <summary>
    /// C opens the field menu and Right, Down, Z picks the skill entry. Then one Down per member
    /// index moves through the party: 0 is the hero, and 1 is the mechanic that TheMechanicJoins
    /// appends. The last Z opens that member's skill list.
    /// </summary>
    static void OpenSkills(int member = 0) { Press(KeyCode.C, KeyCode.RightArrow, KeyCode.DownArrow, KeyCode.Z); for (int i = 0; i < member; i++) Press(KeyCode.DownArrow); Press(KeyCode.Z); }
    /// <summary>
    /// Sets the transform directly instead of walking there with Game.Walk.
    /// </summary>
    static void StandInTheYard() { GameManager.GetInstance().player.transform.position = new Vector3(2, -2, 0); } // the yard's encounter area
    /// <summary>
    /// Searches every actor's skills. First throws when no one has the id, so the call also checks
    /// that the skill was learned.
    /// </summary>
    static SkillInstance Skill(string id) { return SaveManager.GetSavePlayer().actors.SelectMany(a => a.skills).First(s => s.id == id); }

    [Fact]
    public void SensingPreyInTheYardListsItsMonsters()
    {
        Game.NewGame();
        StandInTheYard();
        OpenSkills();
        Assert.Equal("猎物的气息", Text("Canvas/SkillListPanel/Main/List/0/Name"));
        // Shows uses left over the maximum; sensing is the first skill in the hero's list.
        Assert.Equal("5/5", Text("Canvas/SkillListPanel/Main/List/0/Times"));
        Press(KeyCode.Z);
        Assert.Equal("阿尔嗅到了怪物的味道，\n有 1 种怪物的味道。", Aside());
        Press(KeyCode.Z);
        Assert.True(Active("Canvas/SkillListPanel/EnemyListPanel"));
        Assert.Equal("巨蚁", Text("Canvas/SkillListPanel/EnemyListPanel/Main/0/Name"));
        // Row 0 is filled and row 1 is inactive, so the area lists exactly one monster.
        Assert.False(Active("Canvas/SkillListPanel/EnemyListPanel/Main/1"));
    }

    [Fact]
    public void SensingPreyIndoorsFindsNothing()
    {
        // Without StandInTheYard the hero stays where the new game puts him, where no monsters are
        // found.
        Game.NewGame();
        OpenSkills();
        Press(KeyCode.Z);
        Assert.Equal("阿尔嗅寻了怪物的味道，\n但是，没有怪物的味道。", Aside());
        Press(KeyCode.Z);
        // Z closes only the notice; the skill list stays open.
        Assert.False(Active("Canvas/SkillListPanel/SkillAsidePanel"));
        Assert.True(Active("Canvas/SkillListPanel"));
    }

    [Fact]
    public void LuringAMonsterSpendsAUseAndStartsItsBattle()
    {
        var save = Game.NewGame();
        save.actors[0] = new ActorStat("main1", 2); // a level-2 hunter knows lure (hits 100%)
        StandInTheYard();
        OpenSkills();
        // Lure is the second skill, under sensing.
        Press(KeyCode.DownArrow, KeyCode.Z);
        Assert.Equal("阿尔嗅到了怪物的味道，\n有 1 种怪物的味道。", Aside());
        Press(KeyCode.Z);
        Assert.Equal("要寻找哪一种怪物？", Aside());
        Press(KeyCode.Z);
        Assert.False(Active("Canvas/MenuPanel"));
        Assert.Equal("寻找中............", Aside("Canvas/AsidePanel"));
        Press(KeyCode.Z);
        // One use is spent only once the search goes on after its first message.
        Assert.Equal(4, Skill("hunter_0005").useTimesLeft);
        Assert.Equal("寻找成功！", Aside("Canvas/AsidePanel"));
        Press(KeyCode.Z);
        // Until throws a TimeoutException if the battle scene is not loaded within 10 seconds.
        Game.Until(() => SceneManager.GetSceneByName(SceneID.Battle).isLoaded, 10);
    }

    static void TheMechanicJoins()
    {
        // Appended after the hero, so OpenSkills(1) reaches him. The repair tests call
        // items.Single(), which needs these two kits to be the bag's only stack.
        SaveManager.GetSavePlayer().actors.Add(new ActorStat("main2", 1)); // the mechanic as he joins
        SaveManager.GetSavePlayer().items.Add(new ItemInstance("repair00", 2));
    }

    /// <summary>
    /// Puts the hero (actor 0) in tank_jipu with its computer and engine in the given states, and
    /// names the tank so the repair list shows 红狼号. With heJoinsLater the battle runs with the hero
    /// alone.
    /// </summary>
    static TankStat NewGameWithAMechanicInTank(TankEquipSituation computer, TankEquipSituation engine, bool heJoinsLater = false)
    {
        var save = Game.NewGame();
        if (!heJoinsLater) TheMechanicJoins();
        var tank = save.GetTankStatById("tank_jipu");
        tank.computer[0] = new ItemInstance("td_0002", 1) { tankSituation = computer };
        tank.engine[0] = new ItemInstance("te_0002", 1) { tankSituation = engine };
        save.actors[0].tankId = tank.id;
        save.nameDic[tank.id] = "红狼号";
        return tank;
    }

    [Fact]
    public void APartHitPastTheArmourInBattleIsMendedByFieldRepairWithARepairKit()
    {
        var tank = NewGameWithAMechanicInTank(TankEquipSituation.OK, TankEquipSituation.OK, heJoinsLater: true);
        tank.sp = 0;                           // no armour left: the bounty 沙怪's blows go into the parts
        // Clears the battle log first, so the damage search sees only this fight's messages.
        Fight.Seen.Clear();
        GameManager.GetInstance().OnBattleForEnemyGroup(PrefabUtil.GetEnemyGroupObj("EG_Wanted_0001"));
        Fight.WaitForTheMenu();
        // Defends for up to 60 turns until a part is reported damaged.
        for (int i = 0; i < 60 && !Fight.Messages().Any(m => m.EndsWith("受损了！")); i++)
        {
            Fight.Choose(4);                   // 辅助 → 防御
            Game.Key(KeyCode.Z, 10);
            Fight.WaitForTheMenu();
        }
        Assert.Contains(Fight.Messages(), m => m.StartsWith("红狼号 的 ") && m.EndsWith(" 受损了！"));
        // Tries to flee up to 20 times, then waits until the field is unpaused again.
        for (int i = 0; i < 20 && Fight.InBattle; i++) { Fight.Choose(5); Fight.WaitForTheMenu(); }   // 逃跑
        Game.Until(() => !GameManager.GetInstance().isPause, 10);
        TheMechanicJoins();

        OpenSkills(1);
        Press(KeyCode.Z);
        Assert.Equal("要修理哪一个装备？", Aside());
        Assert.Equal("红狼号", Text("Canvas/SkillListPanel/RepairListPanel/Main/0/Tank"));
        // Counts the active rows among the first 8 to learn how many parts are damaged before the
        // repair.
        int damaged = Enumerable.Range(0, 8).Count(i => Active("Canvas/SkillListPanel/RepairListPanel/Main/" + i));
        Press(KeyCode.Z);
        Assert.Equal("修理成功", Aside());
        Press(KeyCode.Z);
        // The mended part drops out of the list: one row fewer.
        Assert.Equal(damaged - 1, Enumerable.Range(0, 8).Count(i => Active("Canvas/SkillListPanel/RepairListPanel/Main/" + i)));
        // A use goes from 3 to 2, and a kit from 2 to 1.
        Assert.Equal(2, Skill("mechanic_0001").useTimesLeft);
        Assert.Equal(1, SaveManager.GetSavePlayer().items.Single().num);
    }

    [Fact]
    public void FieldRepairCannotFixABrokenPart()
    {
        var tank = NewGameWithAMechanicInTank(TankEquipSituation.Broken, TankEquipSituation.OK);
        OpenSkills(1);
        // The first Z opens field repair; the second picks row 0, the broken computer.
        Press(KeyCode.Z, KeyCode.Z);
        Assert.Equal("无法修理大破", Aside());
        Assert.Equal(TankEquipSituation.Broken, tank.computer[0].tankSituation);
        // The refusal spends neither a use nor a kit.
        Assert.Equal(3, Skill("mechanic_0001").useTimesLeft);
        Assert.Equal(2, SaveManager.GetSavePlayer().items.Single().num);
    }
}
