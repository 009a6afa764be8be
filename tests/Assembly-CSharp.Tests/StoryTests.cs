using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TorsaVia;
using Xunit;

// The NPC and talk driving the story tests share: an NPC in front of the hero (as the maps place them), and a talk
// played through with the keys (X advances a line, so the closing press does not reach the hero's A; Z picks a choice).
internal static class Talks
{
    public static GameObject NpcInFront(System.Action<GameObject> dress, int layer = 7)
    {
        var player = GameManager.GetInstance().player;
        var pc = player.GetComponent<PlayerContorlNew>();
        // The NPC goes on the cell the hero faces, read once he stands able to move.
        Game.Until(() => pc.MoveableNow, 10);
        // Any other direction record counts as facing down.
        var dir = pc.directionRecord == "Up" ? Vector3.up : pc.directionRecord == "Left" ? Vector3.left
            : pc.directionRecord == "Right" ? Vector3.right : Vector3.down;
        var npc = new GameObject("Npc");
        // Built inactive so that the components dress adds get their Awake only once the layer,
        // collider and sprite are in place.
        npc.SetActive(false);
        npc.layer = layer;
        npc.transform.position = player.transform.position + dir;
        npc.AddComponent<BoxCollider2D>().size = new Vector2(1, 1);
        new GameObject("Sprite").AddComponent<SpriteRenderer>().transform.SetParent(npc.transform, false);
        dress(npc);
        npc.SetActive(true);
        // Two frames let the new components' Start run before A is pressed.
        Game.Frames(2);
        return npc;
    }

    /// <summary>Presses A at the NPC, then plays the talk to its end; returns every line shown. At the n-th choice
    /// panel option picks[n] is taken (the last one with B, as a pick that ends the talk with A would reach the hero's
    /// A in the same frame and open the talk again).</summary>
    public static List<string> Play(params int[] picks)
    {
        // Z is A; the talk must have started at once.
        Game.Key(KeyCode.Z);
        Assert.NotNull(TalkBase.Current);
        return PlayOn(picks);
    }

    public static List<string> PlayOn(params int[] picks)
    {
        var shown = new List<string>();
        int c = 0;
        // At most 80 steps, so a talk that never ends fails at the Assert.Null below instead of
        // hanging.
        for (int i = 0; i < 80 && TalkBase.Current != null; i++)
        {
            if (ChoicePanel.GetInstance().gameObject.activeSelf)
            {
                var options = Game.Texts("Canvas/ChoicePanel");
                // A choice is recorded as "?" and its options joined by "/", e.g. "?是/否". A line
                // is its panel's texts joined by "|", speaker first.
                shown.Add("?" + string.Join("/", options));
                // picks needs one entry per choice panel; a missing one throws.
                int pick = picks[c++];
                if (pick == options.Count - 1) { Game.Key(KeyCode.X, 10); continue; }   // B picks the last option
                // Each DownArrow moves one option from the first.
                for (int k = 0; k < pick; k++) Game.Key(KeyCode.DownArrow);
                Game.Key(KeyCode.Z, 10);
                continue;
            }
            var tip = TalkPanel.GetInstance().transform.Find("Main").Find("Tip").gameObject;
            // Waits until the tip shows that the line has typed out, or until the panel closes.
            Game.Until(() => tip.activeInHierarchy || !TalkPanel.GetInstance().gameObject.activeSelf, 10);   // the line types out
            if (TalkPanel.GetInstance().gameObject.activeSelf) shown.Add(string.Join("|", Game.Texts("Canvas/TalkPanel")));
            // While a choice panel is up, X is not pressed; the next pass answers the choice.
            if (!ChoicePanel.GetInstance().gameObject.activeSelf) Game.Key(KeyCode.X, 10);
        }
        Assert.Null(TalkBase.Current);
        return shown;
    }
}

// Job 60: the opening prologue. A new game wakes in 主角家, whose SC_GameStart (no gameStartTalk flag yet) plays
// Talk_GameStart (the father wakes the hero); at its end the hero holds 《机械师的自我修养》, the flag is set and the
// father is gone; a later SC_GameStart plays nothing.
public class PrologueTests
{
    static GameObject Stage(out GameObject baba)
    {
        baba = new GameObject("baba");
        var go = new GameObject("SC_GameStart");
        go.SetActive(false);
        // The script is added while its object is inactive, so babaStory is set before its Awake
        // runs.
        go.AddComponent<SC_GameStart>().babaStory = baba;
        go.SetActive(true);
        Game.Frames(2);
        return go;
    }

    [Fact]
    public void TheFathersTalkGivesTheBookAndSetsTheFlagOnce()
    {
        var save = Game.NewGame(prologue: true);
        var baba = GameManager.GetInstance().gameSceneRoot.transform.Find("主角家/GameStart/Baba").gameObject;
        Assert.True(baba.activeSelf);
        // A new game with the prologue starts the talk by itself, so no A is pressed.
        var lines = Talks.PlayOn();
        Assert.Contains("爸爸|这本《机械师的自我修养》,\n你给我好好拿去读一百遍,\n背不完今晚没饭吃！", lines);
        Assert.Contains(lines, l => l.StartsWith("阿尔|我刚才明明在驾驶一辆"));
        // The book, the flag and the father's leaving come after the last line.
        Game.Wait(3);
        Assert.Equal(1, save.items.Count(i => i.id == "book_jixieshi"));
        Assert.Equal(1, save.GetEventStat("gameStartTalk"));
        Assert.False(baba.activeSelf);
        Assert.False(GameManager.GetInstance().isPause);

        // With the flag set, the new SC_GameStart hides itself and starts no talk.
        Stage(out var again);
        Assert.Null(TalkBase.Current);
        Assert.False(again.activeSelf);
        Assert.Equal(1, save.items.Count(i => i.id == "book_jixieshi"));
    }
}

// Job 61: quests. The side quest 感冒的男朋友: the woman's talk gives it (TaskHelper.AddTask); with five 火山根 the
// next talk takes them and turns it in (TaskHelper.OnTask → TaskConfig.OnFinishChildId "ge" → the reward flow).
public class QuestTests
{
    const string Quest = "支线感冒的男朋友";

    [Fact]
    public void TheWomansQuestIsTakenThenTurnedInWithFiveRootsForItsReward()
    {
        var save = Game.NewGame();
        Talks.NpcInFront(npc => { npc.AddComponent<NpcControl>().facePlayerOnTalk = false; npc.AddComponent<Talk感冒的男朋友>(); });
        int gold = save.gold;
        // Option 0, 小事一桩, takes the quest.
        var lines = Talks.Play(0);
        Assert.Contains("?小事一桩/我爸叫我回家吃饭", lines);
        Assert.Equal(TaskItemStat.NotFinish, TaskHelper.GetTaskItemStat(Quest, "0001"));

        // With four roots, one short of five, the talk only asks and the quest stays open.
        save.items.Add(new ItemInstance("huoshangen", 4, false, 0, 0));
        Assert.Contains(Talks.Play(), l => l.Contains("找齐了吗"));
        Assert.Equal(TaskStat.Normal, TaskHelper.GetTaskStat(Quest));

        // With six roots, five are taken and one stays (checked below).
        save.items.First(i => i.id == "huoshangen").num = 6;
        Talks.Play();
        Game.Wait(1);
        Assert.Equal(new[] { "完成了「感冒的男朋友」!\n获得了30分经验值！\n300G到手了！" }, Game.Texts("Canvas/AsidePanel").Take(1));
        Assert.Equal(TaskStat.Finished, TaskHelper.GetTaskStat(Quest));
        Assert.Equal(gold + 300, save.gold);
        Assert.Equal(1, save.items.First(i => i.id == "huoshangen").num);
        // X closes the reward's dialogs until the game unpauses, at most 20 presses.
        for (int i = 0; i < 20 && GameManager.GetInstance().isPause; i++) Game.Key(KeyCode.X, 60);
        Assert.False(GameManager.GetInstance().isPause);
        Assert.Contains(Talks.Play(), l => l.Contains("谢谢你"));
    }

    [Fact]
    public void OnTaskMovesOnlyTheOpenStepOfANormalQuest()
    {
        Game.NewGame();
        // A quest not yet taken is not moved by OnTask.
        TaskHelper.OnTask(Quest, "0001");
        Assert.Equal(TaskStat.NotGet, TaskHelper.GetTaskStat(Quest));
        // Adding twice keeps one entry.
        TaskHelper.AddTask(Quest);
        TaskHelper.AddTask(Quest);
        Assert.Single(SaveManager.GetSavePlayer().tasks, t => t.id == Quest);

        TaskHelper.OnTask(Quest, "0001", "0002");
        Assert.Equal("0002", TaskHelper.GetTaskStatCode(Quest));
        Assert.Equal(TaskItemStat.Finished, TaskHelper.GetTaskItemStat(Quest, "0001"));
        // Step 0001 is no longer the open one, so this call changes nothing.
        TaskHelper.OnTask(Quest, "0001", "0003");
        Assert.Equal("0002", TaskHelper.GetTaskStatCode(Quest));

        // "be" fails the quest; a later "ge" does not turn a failed quest in.
        TaskHelper.OnTask(Quest, "0002", "be");
        Assert.Equal(TaskStat.Failed, TaskHelper.GetTaskStat(Quest));
        TaskHelper.OnTask(Quest, "0002", "ge");
        Assert.Equal(TaskStat.Failed, TaskHelper.GetTaskStat(Quest));
    }
}

// Job 62: hot-configured stories. A story registered in HotStoryRegistry (as HotContentRegistry does from HotConfig)
// plays through TalkManager.StartTalk and the TalkData prefab: conditional lines and choices (HotStoryRegistry.Check)
// and the actions (flag, gold, task) run as the lines are said; a hot event override sends a machine to a story.
public class HotStoryTests
{
    static StoryDto InfoSeller()
    {
        // Newtonsoft reads the unquoted names and single-quoted strings. The line 'again' shows
        // only with hs_bought at 1, and 买 only with at least 100G.
        return Newtonsoft.Json.JsonConvert.DeserializeObject<StoryDto>(@"{
          id: 'hs_info', speaker: '情报贩子',
          lines: [
            { id: 'again', cond: { event: 'hs_bought', op: '==', value: 1 }, text: '情报卖完了。', next: 'release' },
            { id: 'hello', text: '要买情报吗？', choices: [
                { text: '买（100G）', cond: { minGold: 100 }, next: 'sold',
                  actions: [ { type: 'gold', num: -100 }, { type: 'flag', id: 'hs_bought' },
                             { type: 'task', taskId: '支线感冒的男朋友', addTask: true } ] },
                { text: '不买', next: 'release' } ] },
            { id: 'sold', text: '去南火山洞穴找火山根吧。', actions: [ { type: 'flag', id: 'hs_told', value: 2 } ] }
          ] }");
    }

    [Fact]
    public void ARegisteredStoryPlaysItsConditionsChoicesAndActions()
    {
        var save = Game.NewGame();
        HotStoryRegistry.Register(InfoSeller());
        Talks.NpcInFront(npc => { var c = npc.AddComponent<NpcControl>(); c.facePlayerOnTalk = false; c.talkId = "hs_info"; });

        save.gold = 60;
        // With 60G the 买 choice is hidden; 不买 alone is offered and picked, leaving the gold as it
        // was.
        Assert.Equal(new[] { "情报贩子|要买情报吗？", "?不买" }, Talks.Play(0));
        Assert.Equal(60, save.gold);

        save.gold = 150;
        // With 150G both options show. Buying takes 100, leaving 50, sets both flags and takes the
        // quest.
        var lines = Talks.Play(0);
        Assert.Equal(new[] { "情报贩子|要买情报吗？", "?买（100G）/不买", "情报贩子|去南火山洞穴找火山根吧。" }, lines);
        Assert.Equal(50, save.gold);
        Assert.Equal(1, save.GetEventStat("hs_bought"));
        Assert.Equal(2, save.GetEventStat("hs_told"));
        Assert.Equal(TaskStat.Normal, TaskHelper.GetTaskStat("支线感冒的男朋友"));

        // With hs_bought now 1, the 'again' line is said and the talk ends.
        Assert.Equal(new[] { "情报贩子|情报卖完了。" }, Talks.Play());
    }

    [Fact]
    public void AHotEventOverrideSendsTheVendingMachineToItsStory()
    {
        Game.NewGame();
        HotStoryRegistry.Register(InfoSeller());
        HotContentRegistry.eventOverrides["自动售货机"] = "hs_info";
        try
        {
            // The machine goes on layer 12. The override map is static, so finally removes the
            // entry for later tests.
            Talks.NpcInFront(m => { m.name = "自动售货机"; m.AddComponent<Event_AutoSeller>(); }, 12);
            Assert.Equal(new[] { "情报贩子|要买情报吗？", "?不买" }, Talks.Play(0));
        }
        finally { HotContentRegistry.eventOverrides.Remove("自动售货机"); }
    }
}

// Job 62 from the server: the patch root's HunterGame package ships HotConfig.json (stubs/Server/patch), which
// HotContentRegistry loads once the resources are ready. Online in zone 1 every machine offers the world-boss skin
// lottery first (VehicleSkinLotteryAccess); elsewhere, as in zone 2, the package's event override sends 拉多工坊's
// 零件售货机 to its hot story.
public class HotContentTests : IClassFixture<TwoZoneServerFixture>, System.IDisposable
{
    readonly GameServerFixture m_Server;
    public HotContentTests(TwoZoneServerFixture zones) { m_Server = zones.Server; }
    public void Dispose() { Town.GoOffline(); }

    /// <summary>A new hero online in the zone, the server's hot content applied.</summary>
    SavePlayer OnlineWithHotContent(int zone)
    {
        var save = Town.OnlineNewGame(m_Server, zone);
        // Waits up to 30 for the resource service.
        TitleLogin.Pump(() => HunterRes.AssetService.Ready, 30);   // the title's resource update may still be running
        // Apply returns false with LastMessage as the reason.
        Assert.True(HotContentRegistry.Apply(true), HotContentRegistry.LastMessage);
        return save;
    }

    void FaceThePartsMachine(int zone)
    {
        OnlineWithHotContent(zone);
        Assert.True(HotStoryRegistry.Has("hs_qingbao"));
        StoryMaps.Enter("拉多工坊", "Door");
        Game.Walk(KeyCode.RightArrow, 2);
        Game.Walk(KeyCode.UpArrow, 3);
        Game.Face(KeyCode.UpArrow);
    }

    [Fact]
    public void InZoneTwoTheServersPackageSendsThePartsMachineToItsHotStory()
    {
        FaceThePartsMachine(2);
        Assert.Equal(new[] { "零件售货机|（售货机里只剩一张纸条）\n零件卖完了，\n有事找工坊的克里夫。" }, Talks.Play());
    }

    // The price is taken and stays taken: the economy's next query (on leaving the house) must not give it back.
    [Fact]
    public void TheInformationSellersPriceIsTakenAndKept()
    {
        var save = OnlineWithHotContent(2);
        save.gold = 80;
        Town.ReturnWithCloudSave();
        // The return replaces the save, so the live one is fetched again.
        save = SaveManager.GetSavePlayer();
        StoryMaps.Enter("拉多镇长家", "Door");
        Game.Walk(KeyCode.RightArrow, 2);
        Game.Walk(KeyCode.UpArrow, 2);
        Game.Face(KeyCode.UpArrow);
        // The package's price is 50G: 80 becomes 30.
        Assert.Contains("?买（50G）/不买", Talks.Play(0));
        Assert.Equal(30, save.gold);
        StoryMaps.Enter("拉多", "镇长家门口");   // a new map: the economy asks the server again
        // Three seconds for the new map's economy query to be answered.
        var until = System.DateTime.UtcNow.AddSeconds(3);
        Town.Settle(() => System.DateTime.UtcNow > until);
        Assert.Equal(30, save.gold);
        // The cloud save holds the same 30.
        Assert.Equal(30, Town.ReturnWithCloudSave().gold);
    }

    [Fact]
    public void InZoneOneTheMachineOffersTheSkinLotteryFirst()
    {
        FaceThePartsMachine(1);
        // In zone 1, A at the machine opens the lottery's choice instead of a talk.
        Game.Key(KeyCode.Z, 10);
        Assert.False(Town.Talking);   // no talk on the panel (TalkBase.Current may still name a talk an earlier test's scene left unfinished)
        Assert.Contains("离开", Game.Texts("Canvas/ChoicePanel"));
    }
}

// The story maps, entered as their doors do (GameManager.OnTP to a landing point).
internal static class StoryMaps
{
    public static void Enter(string map, string tp)
    {
        var gm = GameManager.GetInstance();
        gm.OnTP(map, tp, false);
        // Waits until the scene is the target map and the hero can move. The five frames let the
        // scene's scripts start.
        Game.Until(() => gm.activeGameSceneId == map && gm.player.GetComponent<PlayerContorlNew>().MoveableNow, 10);
        Game.Frames(5);
    }
}

// Job 61: the main quest MQ001. 镇长巴斯 in 拉多镇长家 gives it (Talk_MQ001_00); the blue device below 北边山崖
// (Event_MQ001_00 → Talk_MQ001_01) finishes its first step; back home the mayor (Talk00001, shown now in his place
// by SC_ShowForTask) hears about 404避难所, which finishes it with its reward.
public class MainQuestTests
{
    [Fact]
    public void TheMayorsQuestLeadsToTheBlueDeviceAndBackForItsReward()
    {
        var save = Game.NewGame();
        StoryMaps.Enter("拉多镇长家", "Door");
        Game.Walk(KeyCode.UpArrow, 3);
        Assert.Contains("镇长巴斯|你是在北边山崖下被发现的，\n当时你在一个蓝色装置里，头部还流了血。", Talks.Play());
        Assert.Equal("0001", TaskHelper.GetTaskStatCode("MQ001"));

        StoryMaps.Enter("北边山崖", "Entry");
        Game.Walk(KeyCode.UpArrow, 3);
        Assert.Contains("阿尔|名字：阿尔\n编号：5124\n机构：404避难所", Talks.Play());
        Assert.Equal("0002", TaskHelper.GetTaskStatCode("MQ001"));

        StoryMaps.Enter("拉多镇长家", "Door");
        Game.Walk(KeyCode.UpArrow, 3);
        Assert.Contains("镇长巴斯|没听说过，\n你这个词太新鲜了。", Talks.Play());
        // The reward's aside shows a moment after the talk ends.
        Game.Wait(1);
        Assert.Equal("完成了「404避难所」!\n获得了20分经验值！\n100G到手了！", Game.Texts("Canvas/AsidePanel").First());
        Assert.Equal(TaskStat.Finished, TaskHelper.GetTaskStat("MQ001"));
        Assert.Equal(100, save.gold);
    }
}

// Jobs 33 and 28: the war dog of 战狗据点 fights when talked to (Talk_RedDog, no escape); beaten, 红狼 comes by
// (SC_HonglangGiveCar), takes the sub-gun and leaves the 梅卡瓦 parked there, which the hero names at the naming box.
public class RedDogTests
{
    [Fact]
    public void TheBeatenWarDogLeavesTheRedWolfsTankToBeNamed()
    {
        var save = Game.NewGame();
        StoryMaps.Enter("战狗据点", "Entry");
        Game.Walk(KeyCode.LeftArrow, 5);
        Game.Walk(KeyCode.UpArrow, 2);
        Game.Face(KeyCode.UpArrow);
        // Option 0, 是, starts the fight.
        Assert.Equal(new[] { "战狗|呜...，\n汪——汪——", "?是/否" }, Talks.Play(0));
        Fight.WaitForTheMenu();
        Fight.AttackUntilTheBattleEnds(false);
        Assert.Equal(1, save.GetEventStat("battleWinRedDog"));

        var seen = new List<string>();
        // At most 40 presses while the story runs, collecting every talk text. A yes/no panel is
        // answered with Z, anything else advanced with X.
        for (int i = 0; i < 40 && StoryHelper.GetInstance().isStorying; i++)
        {
            seen.AddRange(Game.Texts("Canvas/TalkPanel"));
            Game.Key(Game.Find("Canvas/YesNoPanel") != null ? KeyCode.Z : KeyCode.X, 30);
        }
        Assert.Contains("嗯？\n副炮我拿走了，\n战车随你处置吧。", seen);
        Game.Until(() => !GameManager.GetInstance().isPause, 5);

        Game.Walk(KeyCode.LeftArrow, 2);
        Game.Walk(KeyCode.UpArrow, 2);
        // A on the parked tank opens the naming box.
        Game.Walk(KeyCode.LeftArrow, 1);       // onto the tank
        Game.Key(KeyCode.Z, 10);
        Assert.True(GetnamePanel.GetInstance().gameObject.activeSelf);
        Program.Type("Canvas/GetnamePanel/InputField", "梅卡瓦号");
        Program.Click("Canvas/GetnamePanel/Yes");
        Game.Frames(5);
        Assert.Equal("梅卡瓦号", save.nameDic["tank_meikawa"]);
    }
}

// Job 30's rule: each member joins by one path. main2 joins through MQ002, and the mechanic of 拉多工坊 stays away once
// he is in the party (SC_Bobugongfang); main3 through whichever of her stories comes first: once 沙鲛's warrior is
// taken for 明奇 (MQ004) the bar's warrior is gone, and once the bar's fight is won (nvzhanshiruduidajia) 沙鲛巢穴
// holds no body.
public class JoinOnceTests
{
    static bool Shown(string map, string tp, string path)
    {
        StoryMaps.Enter(map, tp);
        return GameManager.GetInstance().gameSceneRoot.transform.Find(path).gameObject.activeInHierarchy;
    }

    [Fact]
    public void AMembersOtherStoryIsGoneOnceTheyHaveJoined()
    {
        var save = Game.NewGame();
        Assert.True(Shown("奥多酒吧", "Door", "奥多酒吧/Main3Gate/Nvzhanshi"));
        Assert.True(Shown("沙鲛巢穴", "Entry", "沙鲛巢穴/Main3Gate/Body"));
        Assert.True(Shown("拉多工坊", "Door", "拉多工坊/Kelifu"));

        // Taking MQ004 removes the bar's warrior.
        TaskHelper.AddTask("MQ004");
        Assert.False(Shown("奥多酒吧", "Door", "奥多酒吧/Main3Gate/Nvzhanshi"));
        save.UpdateEventStat("nvzhanshiruduidajia", 1);
        Assert.False(Shown("沙鲛巢穴", "Entry", "沙鲛巢穴/Main3Gate/Body"));
        // With main2 in the party, the mechanic is not shown.
        save.actors.Add(new ActorStat("main2", 1));
        Assert.False(Shown("拉多工坊", "Door", "拉多工坊/Kelifu"));
    }
}

// Job 61's 锄禾日当午: each of the 12 plots of 麦基郊外 can be faced from a free cell and dug once with a shovel
// (Event_Wadi counts maijiwadi once a plot; a dug plot says so and counts nothing); at 12 the uncle gives his lens.
public class PlotTests
{
    static string Dig(KeyCode dir)
    {
        Game.Face(dir);
        Game.Key(KeyCode.Z, 10);
        if (YesNoPanel.GetInstance().gameObject.activeSelf) Game.Key(KeyCode.Z, 10);   // 是
        Game.Wait(1);
        string said = Game.Texts("Canvas/AsidePanel").FirstOrDefault();
        Game.Key(KeyCode.X, 10);
        Game.Until(() => !GameManager.GetInstance().isPause, 5);
        return said;
    }

    [Fact]
    public void EachOfTheTwelvePlotsIsDugOnceForTheUncle()
    {
        var save = Game.NewGame();
        // One shovel for each of the 12 digs.
        for (int i = 0; i < 12; i++) save.items.Add(new ItemInstance("chanzi", 1));
        TaskHelper.AddTask("支线锄禾日当午");
        StoryMaps.Enter("麦基郊外", "Entry");
        Game.Walk(KeyCode.UpArrow, 3);                 // the lane between the plots' rows
        // Four columns along the lane, each with a plot above and below, make 8 plots.
        for (int x = 0; x < 4; x++)
        {
            Game.Walk(KeyCode.LeftArrow, 1);
            Assert.EndsWith("土了——", Dig(KeyCode.UpArrow));
            Assert.EndsWith("土了——", Dig(KeyCode.DownArrow));
        }
        // The plot below was dug already: it says so and the count stays 8.
        Assert.Equal("这块地已经松过土了。", Dig(KeyCode.DownArrow));
        // Back to the start of the lane, then up to the other side of the row above it, for its
        // last 4 plots: 8 + 4 = 12.
        Game.Walk(KeyCode.RightArrow, 4);
        Game.Walk(KeyCode.UpArrow, 3);                 // above the first row
        for (int x = 0; x < 4; x++)
        {
            Game.Walk(KeyCode.LeftArrow, 1);
            Assert.EndsWith("土了——", Dig(KeyCode.DownArrow));
        }
        Assert.Equal(12, save.GetEventStat("maijiwadi"));

        // The uncle stands to the left of the last plot dug.
        Game.Face(KeyCode.LeftArrow);
        Assert.Contains("阿尔|12块土\n我全部松完了。", Talks.Play());
        Assert.Equal(TaskStat.Finished, TaskHelper.GetTaskStat("支线锄禾日当午"));
        Assert.Contains(save.items, i => i.id == "jingpian_baoshi");
    }
}

// MQ003's other way to the jeep: a wrong answer sends the hero for a gardener (0010); 园艺大叔 of 波布民居 comes only
// for 1000G (0011, then he is gone), 社长 hears of him (0021) and the guard opens the jeep's gate.
public class GardenerTests
{
    [Fact]
    public void TheGardenerComesForAThousandAndTheGuardThenOpensTheJeepsGate()
    {
        var save = Game.NewGame();
        TaskHelper.AddTask("MQ003");
        // MQ003 is sent down the wrong answer's branch, 0010.
        TaskHelper.OnTask("MQ003", "0001", "0010");
        StoryMaps.Enter("波布民居", "Door");
        Game.Walk(KeyCode.UpArrow, 4);
        Game.Walk(KeyCode.LeftArrow, 2);
        Game.Face(KeyCode.LeftArrow);
        // Without the gold, option 0 only gets the hero's excuse and the step stays 0010.
        Assert.Contains("阿尔|等等！我钱没带够...", Talks.Play(0));
        Assert.Equal("0010", TaskHelper.GetTaskStatCode("MQ003"));

        // 1200 less the 1000 fee leaves 200.
        save.gold = 1200;
        Assert.Contains("园艺大叔|现在就可以！", Talks.Play(0));
        Game.Wait(3);
        Assert.Equal("0011", TaskHelper.GetTaskStatCode("MQ003"));
        Assert.Equal(200, save.gold);
        Assert.False(GameManager.GetInstance().gameSceneRoot.transform.Find("波布民居/Gardener").gameObject.activeSelf);

        StoryMaps.Enter("环保工厂2F", "电梯");
        Game.Walk(KeyCode.DownArrow, 5);
        Game.Walk(KeyCode.RightArrow, 5);
        Game.Walk(KeyCode.DownArrow, 1);
        Game.Face(KeyCode.RightArrow);
        Assert.Contains(Talks.Play(), l => l.Contains("看上去确实是一表人才"));
        Assert.Equal("0021", TaskHelper.GetTaskStatCode("MQ003"));
        Game.Walk(KeyCode.LeftArrow, 3);
        Game.Face(KeyCode.LeftArrow);
        Talks.Play();
        Assert.Equal(TaskStat.Finished, TaskHelper.GetTaskStat("MQ003"));
        Assert.False(GameManager.GetInstance().gameSceneRoot.transform.Find("环保工厂2F/JeepGate").gameObject.activeSelf);
    }
}

// 美味章鱼烧 once turned in: 波布民居's cook trades three 章鱼须 for one 章鱼烧, as many as the bag allows, and
// says so when fewer than three are left.
public class OctopusTests
{
    [Fact]
    public void TheCookTradesThreeTentaclesForEachOctopusBall()
    {
        var save = Game.NewGame();
        TaskHelper.AddTask("支线美味章鱼烧");
        TaskHelper.OnTask("支线美味章鱼烧", "0001");
        // Turning in the step shows its reward; X closes it until the game unpauses.
        for (int i = 0; i < 20 && GameManager.GetInstance().isPause; i++) Game.Key(KeyCode.X, 60);   // the reward
        // 7 tentacles make 2 balls with 1 left over, too few for the second talk.
        save.items.Add(new ItemInstance("zhangyuxu", 7, false, 0, 0));
        StoryMaps.Enter("波布民居", "Door");
        Game.Walk(KeyCode.RightArrow, 2);
        Game.Walk(KeyCode.UpArrow, 1);
        Game.Face(KeyCode.UpArrow);
        Assert.Contains("厨师|来，给你2份章鱼烧。", Talks.Play(0));
        Assert.Equal(2, save.items.First(i => i.id == "hf_zhangyushao").num);
        Assert.Equal(1, save.items.First(i => i.id == "zhangyuxu").num);
        Assert.Contains("厨师|章鱼须数量不足啊。", Talks.Play(0));
    }
}
