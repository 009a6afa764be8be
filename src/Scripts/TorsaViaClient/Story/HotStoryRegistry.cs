/*
 * Keeps an in-memory table of story definitions keyed by id, evaluates condition objects against
 * the current save, and executes lists of action objects. Register, Has and Get share one static
 * dictionary, and a later Register with the same id replaces the earlier entry. Check ANDs every
 * field that is set, and it passes on a null condition, a missing save or any exception. Run
 * executes actions in order, each isolated in its own try/catch. RunOne dispatches on the trimmed
 * type string, and ResolvePos turns x/y/at fields into world coordinates for spawn-style actions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 剧情注册表：story(json) 注册、条件判定、动作执行。
/// </summary>
public static class HotStoryRegistry
{
    /// <summary>
    /// Ids match case-sensitively through the default string comparer.
    /// </summary>
    private static readonly Dictionary<string, StoryDto> _stories = new Dictionary<string, StoryDto>();

    public static int Count => _stories.Count;

    public static void Register(StoryDto story)
    {
        if (story == null || string.IsNullOrEmpty(story.id)) return;
        _stories[story.id] = story; // 后注册覆盖先注册，便于补丁替换剧情
    }

    public static bool Has(string id)
    {
        return !string.IsNullOrEmpty(id) && _stories.ContainsKey(id);
    }

    public static StoryDto Get(string id)
    {
        StoryDto s = null;
        // Null or empty ids return null before the lookup, since a null key would make TryGetValue
        // throw.
        if (string.IsNullOrEmpty(id)) return null;
        _stories.TryGetValue(id, out s);
        return s;
    }

    public static StoryLineDto FindLine(StoryDto story, string lineId)
    {
        if (story == null || story.lines == null || string.IsNullOrEmpty(lineId)) return null;
        // Linear scan returning the first line whose id matches; null entries are skipped, and a
        // later line with a duplicate id is never returned.
        for (int i = 0; i < story.lines.Count; i++)
        {
            var l = story.lines[i];
            if (l != null && l.id == lineId) return l;
        }
        return null;
    }

    // ===== 条件判定（全字段 AND） =====
    public static bool Check(StoryCondDto c)
    {
        if (c == null) return true;
        try
        {
            var save = SaveManager.GetSavePlayer();
            if (save == null) return true;

            if (!string.IsNullOrEmpty(c.@event))
            {
                // With no value and no op, want is 1 and the default branch requires v >= 1, so a
                // bare event name passes once the stat is at least 1. Any unrecognised op string
                // also falls into the >= branch.
                int v = EventHelper.GetEventStat(c.@event);
                int want = c.value.HasValue ? c.value.Value : 1;
                switch ((c.op ?? ">=").Trim())
                {
                    case ">":  if (!(v > want)) return false; break;
                    case "<":  if (!(v < want)) return false; break;
                    case "<=": if (!(v <= want)) return false; break;
                    case "==": if (v != want) return false; break;
                    case "!=": if (v == want) return false; break;
                    default:   if (v < want) return false; break; // ">="
                }
            }
            if (!string.IsNullOrEmpty(c.hasTask) || !string.IsNullOrEmpty(c.noTask))
            {
                // A task counts as present when its status is anything but NotGet. When both
                // fields are set, key holds hasTask, and noTask gets its own lookup below.
                string key = !string.IsNullOrEmpty(c.hasTask) ? c.hasTask : c.noTask;
                bool got = TaskHelper.GetTaskStat(key) != TaskStat.NotGet;
                if (!string.IsNullOrEmpty(c.hasTask) && !got) return false;
                if (!string.IsNullOrEmpty(c.noTask) && TaskHelper.GetTaskStat(c.noTask) != TaskStat.NotGet) return false;
            }
            if (!string.IsNullOrEmpty(c.taskChild))
            {
                // The stage code is compared for the task in taskId, or in hasTask when taskId is
                // empty. If neither is set, the taskChild test passes.
                string tid = string.IsNullOrEmpty(c.taskId) ? c.hasTask : c.taskId;
                if (!string.IsNullOrEmpty(tid) && TaskHelper.GetTaskStatCode(tid) != c.taskChild) return false;
            }
            if (!string.IsNullOrEmpty(c.hasItem))
            {
                // The required count defaults to 1. For example, itemNum 3 with two matching
                // stacks of num 1 and 2 totals 3 and passes.
                if (CountItem(c.hasItem) < (c.itemNum.HasValue ? c.itemNum.Value : 1)) return false;
            }
            if (!string.IsNullOrEmpty(c.noItem))
            {
                if (CountItem(c.noItem) > 0) return false;
            }
            if (c.minGold.HasValue && save.gold < c.minGold.Value) return false;
            if (c.minLevel.HasValue)
            {
                // Only the first actor's level is checked, and with no actors the level
                // requirement passes.
                if (save.actors != null && save.actors.Count > 0 && save.actors[0].level < c.minLevel.Value)
                    return false;
            }
            if (!string.IsNullOrEmpty(c.hasTank))
            {
                if (!StoryRuntime.HasTank(c.hasTank)) return false;
            }
            if (!string.IsNullOrEmpty(c.noTank))
            {
                if (StoryRuntime.HasTank(c.noTank)) return false;
            }
            return true;
        }
        catch (Exception e)
        {
            Debug.LogWarning("[Story] 条件判定异常（按通过处理）：" + e.Message);
            return true;
        }
    }

    private static int CountItem(string itemId)
    {
        // Any exception yields 0, so a hasItem test then fails and a noItem test passes.
        try
        {
            var save = SaveManager.GetSavePlayer();
            if (save == null || save.items == null || string.IsNullOrEmpty(itemId)) return 0;
            int n = 0;
            foreach (var it in save.items)
            {
                // Each matching stack adds at least 1, so a stack whose num is 0 or negative still
                // counts as one.
                if (it != null && it.id == itemId) n += Mathf.Max(1, it.num);
            }
            return n;
        }
        catch { return 0; }
    }

    // ===== 执行器（逐动作 try/catch；未知动作跳过并 warning）=====
    public static void Run(List<StoryActionDto> actions)
    {
        if (actions == null) return;
        // Actions run strictly in list order. A failing action is logged with its type, and the
        // actions after it still run.
        for (int i = 0; i < actions.Count; i++)
        {
            try { RunOne(actions[i]); }
            catch (Exception e) { Debug.LogWarning("[Story] 动作执行失败（已跳过）type=" + (actions[i] == null ? "null" : actions[i].type) + " " + e.Message); }
        }
    }

    private static void RunOne(StoryActionDto a)
    {
        if (a == null || string.IsNullOrEmpty(a.type)) return;
        // Fetched once per action; only the gold case reads it, and that case does nothing when it
        // is null.
        var save = SaveManager.GetSavePlayer();
        switch (a.type.Trim())
        {
            case "guanghuan":
                GuanghuanTowerMission.RunAction(a.id);
                break;
            case "item":
            {
                if (string.IsNullOrEmpty(a.id)) { Warn(a, "缺 id"); break; }
                // Missing, zero or negative num all grant one item. The granted items reach the
                // player only inside the success callback, and the failure callback only logs a
                // warning.
                int n = Mathf.Max(1, a.num ?? 1);
                ItemUtil.GrantEquipment("story", new ItemInstance(a.id, n, false, 0, 0), items =>
                {
                    for (int i = 0; i < items.Count; i++) ItemUtil.AddItemInstanceToPlayer(items[i]);
                }, () => Warn(a, "网络异常，未能发放物品（请重试）"));
                break;
            }
            case "legendItem":
            {
                if (string.IsNullOrEmpty(a.id)) { Warn(a, "缺 id"); break; }
                // A positive star selects the design-equipment grant. Otherwise the affix grant
                // runs with level 99 and legend 3 unless enemyLevel or enemyLegend supply values.
                if (a.star.HasValue && a.star.Value > 0)
                    ItemUtil.GrantDesignEquipment("storylegend", a.id, a.affixId, a.star.Value,
                        items => { for (int i = 0; i < items.Count; i++) ItemUtil.AddItemInstanceToPlayer(items[i]); },
                        () => Warn(a, "网络异常，未能发放传奇装备（请重试）"));
                else
                {
                    int level = a.enemyLevel ?? 99;
                    int legend = a.enemyLegend ?? 3;
                    ItemUtil.GrantAffixEquipment("storylegend", a.id, a.affixId, level, legend,
                        items => { for (int i = 0; i < items.Count; i++) ItemUtil.AddItemInstanceToPlayer(items[i]); },
                        () => Warn(a, "网络异常，未能发放传奇装备（请重试）"));
                }
                break;
            }
            case "gold":
            {
                if (save == null) break;
                // A missing num means a zero change, which still takes the delta <= 0 branch below
                // and marks the cloud save.
                int delta = a.num ?? 0;
                if (delta < 0 && save.gold + delta < 0)
                {
                    Debug.LogWarning("[Story] 扣金币不足（会被压到 0 = 白给）：需要 " +
                        (-delta) + "，现有 " + save.gold + " —— 请在选项 cond 里写 minGold");
                }
                int before = save.gold;
                // Clamped at 0: gold 30 with delta -50 leaves 0, so only 30 is actually removed.
                save.gold = Mathf.Max(0, save.gold + delta);
                // 联机：花掉的金币马上记进云档，否则服务器的对账会按旧存档把它补回来
                if (delta <= 0) { if (SaveManager.OnlineMode) TorsaVia.CloudSaveManager.MarkDirtyAndPushSoon(); break; }
                // Income is measured from the stored result: gold 100 with delta 20 becomes 120,
                // and 20 is reported.
                long income = Math.Max(0L, (long)save.gold - before);
                if (income > 0L)
                    IncomeReportClient.Report("story", income, 0L, "剧情 " + a.id);
                break;
            }
            case "flag":
                if (string.IsNullOrEmpty(a.id)) { Warn(a, "缺 id"); break; }
                EventHelper.UpdateEventStat(a.id, a.value ?? 1);
                break;
            case "task":
            {
                if (string.IsNullOrEmpty(a.taskId)) { Warn(a, "缺 taskId"); break; }
                // AddTask runs before OnTask, so one action can both add and advance a task. An
                // empty nextChild is passed as null.
                if (a.addTask) TaskHelper.AddTask(a.taskId);
                if (!string.IsNullOrEmpty(a.child))
                    TaskHelper.OnTask(a.taskId, a.child, string.IsNullOrEmpty(a.nextChild) ? null : a.nextChild);
                break;
            }
            case "teleport":
                if (string.IsNullOrEmpty(a.locId)) { Warn(a, "缺 locId"); break; }
                GameManager.GetInstance().OnTP(a.locId, a.tpId ?? "", false);
                break;
            case "battle":
            {
                if (string.IsNullOrEmpty(a.enemyGroup)) { Warn(a, "缺 enemyGroup"); break; }
                // A group name that resolves to nothing is logged and skipped instead of starting
                // a battle.
                var grp = PrefabUtil.GetEnemyGroupObj(a.enemyGroup);
                if (grp == null) { Warn(a, "敌群不存在：" + a.enemyGroup); break; }
                GameManager.GetInstance().OnBattleForEnemyGroup(grp);
                break;
            }
            case "code":
            {
                if (string.IsNullOrEmpty(a.@class) || string.IsNullOrEmpty(a.method))
                { Warn(a, "缺 class/method"); break; }
                if (TorsaVia.HotfixBootstrap.Domain == null)
                { Warn(a, "热更域未就绪，无法执行 code 动作：" + a.@class + "." + a.method); break; }
                // Calls the named method in the hotfix domain, passing null as the third argument
                // and a one-element array holding arg.
                TorsaVia.HotfixBootstrap.Domain.Invoke(a.@class, a.method, null, new object[] { a.arg });
                break;
            }
            case "tank":
                if (string.IsNullOrEmpty(a.id)) { Warn(a, "缺 id（底盘 id）"); break; }
                // When the player or the named anchor cannot be found, ResolvePos has already
                // logged it, so the action just stops here.
                if (!ResolvePos(a, out float tx, out float ty)) break;
                StoryRuntime.SpawnTankOnMap(a.id, tx, ty, a.dir, a.named);
                break;
            case "tankRemove":
                if (string.IsNullOrEmpty(a.id)) { Warn(a, "缺 id（底盘/实例 id）"); break; }
                StoryRuntime.RemoveTankOnMap(a.id);
                break;
            case "spawn":
                if (string.IsNullOrEmpty(a.id)) { Warn(a, "缺 id（prefab 名）"); break; }
                if (!ResolvePos(a, out float sx, out float sy)) break;
                StoryRuntime.SpawnMapObj(a.folder, a.id, sx, sy, a.name, a.talkId,
                    a.active ?? true);
                break;
            case "hide":
                if (string.IsNullOrEmpty(a.name)) { Warn(a, "缺 name"); break; }
                StoryRuntime.SetObjActiveByName(a.name, false);
                break;
            case "show":
                if (string.IsNullOrEmpty(a.name)) { Warn(a, "缺 name"); break; }
                StoryRuntime.SetObjActiveByName(a.name, true);
                break;
            case "save":
                StoryRuntime.SaveNow();
                break;
            case "wait":
                // Does nothing in this executor; Run moves straight on to the next action.
                break;
            default:
                Warn(a, "未知动作类型");
                break;
        }
    }

    /// <summary>
    /// 坐标解析：显式 x/y 优先（向后兼容）> at 指名(@player 或场景对象名) + x/y 作偏移 > 错误。
    /// 想让物体落在玩家脚下：不写坐标，at 默认指玩家。
    /// </summary>
    private static bool ResolvePos(StoryActionDto a, out float x, out float y)
    {
        // Outputs are zeroed first so the failure paths still assign them.
        x = 0f; y = 0f;
        bool atGiven = !string.IsNullOrEmpty(a.at);
        // Either coordinate alone counts as explicit, and the missing one defaults to 0.
        bool hasXY = a.x.HasValue || a.y.HasValue;
        float ox = a.x.HasValue ? a.x.Value : 0f;
        float oy = a.y.HasValue ? a.y.Value : 0f;
        // 显式坐标（没指名）= 绝对坐标（向后兼容老剧情）
        if (!atGiven && hasXY)
        {
            x = ox; y = oy;
            return true;
        }
        // Without at, the anchor is the player; @player, @me and @self all mean the player.
        string del = atGiven ? a.at.Trim() : "@player";
        float ax, ay;
        if (del == "@player" || del == "@me" || del == "@self")
        {
            var gm = GameManager.GetInstance();
            if (gm == null || gm.player == null)
            { Debug.LogWarning("[Story] 取玩家坐标失败，动作跳过"); return false; }
            var p = gm.player.transform.position;
            ax = p.x; ay = p.y;
        }
        else if (!StoryRuntime.TryGetObjPos(del, out ax, out ay))
        {
            Debug.LogWarning("[Story] 找不到锚点对象，动作跳过：" + del);
            return false;
        }
        // x and y act as offsets from the anchor: an anchor at (10, 5) with x 1 and no y gives
        // (11, 5).
        x = ax + ox; y = ay + oy;
        return true;
    }

    private static void Warn(StoryActionDto a, string why)
    {
        Debug.LogWarning("[Story] 动作被跳过（" + why + "）type=" + (a == null ? "" : a.type));
    }
}
