/*
 * Drives the quest log with key presses and checks its panels. Quests are set up directly through
 * TaskHelper or the save's task list. The tests then read the row names, the Yes marks, the step
 * lists and the descriptions by their UI paths.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// Job 12: the quest log (field menu → 任务) lists the party's quests, ongoing first; A opens a quest's steps, B goes back.
public class TaskLogTests
{
    /// <summary>
    /// Sends each key in turn, one Game.Key call per key.
    /// </summary>
    static void Press(params KeyCode[] keys) { foreach (var k in keys) Game.Key(k); }

    /// <summary>
    /// A missing object counts as inactive, so checks on rows that are absent don't throw.
    /// </summary>
    static bool Active(string path) { var go = Game.Find(path); return go != null && go.activeInHierarchy; }

    [Fact]
    public void TheQuestLogShowsAQuestAndItsStepsNewestFirst()
    {
        Game.NewGame();
        TaskHelper.AddTask(TaskID.test1);
        TaskHelper.OnTask(TaskID.test1, "0001");

        // C, Up and Z reach the quest log from the field menu.
        Press(KeyCode.C, KeyCode.UpArrow, KeyCode.Z);
        Assert.True(Active("Canvas/TaskPanel"));
        Assert.Equal("寻找走失的狗", Game.Find("Canvas/TaskPanel/Main/List/Item0/Name").GetComponent<UnityEngine.UI.Text>().text);
        Assert.Contains("镇上的狗走丢了，去找找看。", Game.Texts("Canvas/TaskPanel/Main"));

        Press(KeyCode.Z);
        Assert.True(Active("Canvas/TaskDetailPanel"));
        Assert.False(Active("Canvas/TaskPanel"));
        // Blank rows are dropped, so only the quest's real steps are compared.
        var steps = Game.Texts("Canvas/TaskDetailPanel/Main/List").Where(t => t != "");
        Assert.Equal(new[] { "到洞窟里找到狗", "向镇长打听狗的去向" }, steps);
        Assert.False(Active("Canvas/TaskDetailPanel/Main/List/Item0/Yes"));
        // Only the second row, the earlier step, carries the Yes mark, which leaves the newest
        // step unmarked on top.
        Assert.True(Active("Canvas/TaskDetailPanel/Main/List/Item1/Yes"));
        Assert.Equal("狗好像躲进了北边的洞窟。", Game.Find("Canvas/TaskDetailPanel/Main/Description").GetComponent<UnityEngine.UI.Text>().text);

        Press(KeyCode.X);
        Assert.True(Active("Canvas/TaskPanel"));
        Press(KeyCode.X);
        Assert.False(Active("Canvas/TaskPanel"));
        // Two B presses back out of the log entirely, and the field menu becomes the active UI
        // again.
        Assert.Same(Game.Find("Canvas/MenuPanel"), MenuPanel.GetInstance().activeUI);
    }

    [Fact]
    public void OngoingQuestsComeBeforeFinishedOnesAndFailedOnesAreMarked()
    {
        Game.NewGame();
        TaskHelper.AddFinishTask(TaskID.test1);
        TaskHelper.AddTask(TaskID.test2);

        Press(KeyCode.C, KeyCode.UpArrow, KeyCode.Z);
        Assert.Equal("送信", Name(0));
        // The ongoing quest heads the list without a Yes mark, while the finished one follows with
        // it.
        Assert.False(Active("Canvas/TaskPanel/Main/List/Item0/Yes"));
        Assert.Equal("寻找走失的狗", Name(1));
        Assert.True(Active("Canvas/TaskPanel/Main/List/Item1/Yes"));
        // Moving the cursor onto the finished quest's row shows that quest's description.
        Press(KeyCode.DownArrow);
        Assert.Equal("镇上的狗走丢了，去找找看。", Game.Find("Canvas/TaskPanel/Main/Description").GetComponent<UnityEngine.UI.Text>().text);

        TaskHelper.GetTaskInstance(TaskID.test2).taskStat = TaskStat.Failed;
        // B then A closes and reopens the log, so the list is rebuilt with the new failed state.
        Press(KeyCode.X, KeyCode.Z);
        Assert.Equal("送信（失败）", Name(0));
        Assert.False(Active("Canvas/TaskPanel/Main/List/Item0/Yes"));
    }

    [Fact]
    public void TheWorldBossPreludeQuestOpensItsCurrentStep()
    {
        var save = Game.NewGame();
        // as WorldBossPreludeScene.SaveProgress keeps the prelude's step (0: the rumour at a bar)
        save.tasks.Add(new TaskInstance { id = "WB_DUANZHANG_PHASE1", taskName = "断章残影", taskStat = TaskStat.Normal,
            taskList = new System.Collections.Generic.List<TaskItemInstance> { new TaskItemInstance { id = "0" } } });

        // The extra Z opens the first quest's detail straight from the log.
        Press(KeyCode.C, KeyCode.UpArrow, KeyCode.Z, KeyCode.Z);
        Assert.True(Active("Canvas/TaskDetailPanel"));
        Assert.Equal("断章残影", Game.Find("Canvas/TaskDetailPanel/Main/Title").GetComponent<UnityEngine.UI.Text>().text);
        Assert.Equal(new[] { "打听废土怪事" }, Game.Texts("Canvas/TaskDetailPanel/Main/List").Where(t => t != ""));
        Assert.Equal("前往任意酒吧打听废土怪事", Game.Find("Canvas/TaskDetailPanel/Main/Description").GetComponent<UnityEngine.UI.Text>().text);
        Press(KeyCode.X, KeyCode.X);
    }

    /// <summary>
    /// Reads the Name text of list row Item{row}.
    /// </summary>
    static string Name(int row) { return Game.Find("Canvas/TaskPanel/Main/List/Item" + row + "/Name").GetComponent<UnityEngine.UI.Text>().text; }
}
