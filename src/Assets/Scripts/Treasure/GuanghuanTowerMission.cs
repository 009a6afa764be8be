/*
 * Tracks the tower quest entirely as save-file event flags. Each public entry point (portals,
 * chests, the lift computer, the guide girl, the intro, the blast) first passes the shared
 * Blocked() gate and its flag checks. It then plays a registered story or a hint, and on
 * completion marks a flag, saves, and refreshes every active GuanghuanTowerMap. Story actions that
 * arrive through RunAction while a talk is running are queued and executed once it ends. The boss
 * fight installs BattleParam callbacks stamped with a generation number, so callbacks left over
 * from an earlier fight or session do nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// 光环大楼任务流程：门口的女孩求救 → 女孩在各层带路 → 3F 电脑恢复电梯供电 → 21F 找到兹玛 → 变异体 BOSS 战
/// → 兹玛在 1F 安放炸药、众人撤到楼外 → 主角走到楼南侧时大楼爆破（ghl-clear / guanglouhuihuai）。
/// 台词全部来自 Resources/GuanghuanTower/Stories（StoryDto，动作 type=guanghuan 调 RunAction）。
/// </summary>
public static class GuanghuanTowerMission
{
    public const string StoriesResource = "GuanghuanTower/Stories";
    public const string BossId = "Enemy_GHL_MUTANT";
    public const string Outside = "光环大楼外部";
    /// <summary>
    /// registered: stories are in HotStoryRegistry; busy: a talk is running; battlePending: boss
    /// hooks are installed; blasting: the explosion coroutine is running. Blocked() refuses new
    /// work while any of the last three is set.
    /// </summary>
    static bool registered, busy, battlePending, blasting;
    /// <summary>
    /// Advanced both when a battle starts and when its hooks are cleared, so any delegate that
    /// captured an older value returns without acting.
    /// </summary>
    static int battleGeneration;
    static UnityAction ownWin, ownReturn, ownLoss;
    /// <summary>
    /// Action ids received during a talk, replayed in arrival order by RunQueued.
    /// </summary>
    static readonly List<string> queued = new List<string>();
    /// <summary>
    /// Built on the first IsProtectedItem call; ResetSession does not clear it.
    /// </summary>
    static HashSet<string> storyItems;

    /// <summary>
    /// Runs before the first scene loads and clears static state that could otherwise carry over
    /// between play sessions.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    static void ResetSession() { registered = busy = battlePending = blasting = false; battleGeneration = 0; ownWin = ownReturn = ownLoss = null; queued.Clear(); }
    /// <summary>
    /// With no save player, every flag reads as 0, meaning not done.
    /// </summary>
    public static int Flag(string id) { SavePlayer p = SaveManager.GetSavePlayer(); return p != null ? p.GetEventStat(id) : 0; }
    static void Mark(string id, int value = 1) { SaveManager.GetSavePlayer().UpdateEventStat(id, value); }
    /// <summary>
    /// For example, kind "red" gives the flag "ghl-red".
    /// </summary>
    public static string ChestFlag(string kind) { return "ghl-" + kind; }

    static List<StoryDto> LoadStories()
    {
        TextAsset res = Resources.Load<TextAsset>(StoriesResource);
        // A missing resource throws here, whereas IsProtectedItem treats the same case as having
        // no quest items.
        if (res == null) throw new InvalidOperationException("光环大楼剧情资源缺失");
        GuanghuanStories data = JsonConvert.DeserializeObject<GuanghuanStories>(res.text);
        return data != null && data.stories != null ? data.stories : new List<StoryDto>();
    }

    public static void RegisterContent()
    {
        if (registered) return;
        DataUtil.InitData();
        foreach (StoryDto s in LoadStories()) HotStoryRegistry.Register(s);
        // Set only after every story is registered, so a throw partway through leaves it false and
        // registration is tried again on the next call.
        registered = true;
    }

    /// <summary>任务道具（本任务剧情发放的贵重物品）不可丢弃、出售、分解，也不会重复获得。</summary>
    public static bool IsProtectedItem(string itemId)
    {
        if (string.IsNullOrEmpty(itemId)) return false;
        if (storyItems == null)
        {
            var ids = new HashSet<string>();
            TextAsset res = Resources.Load<TextAsset>(StoriesResource);
            GuanghuanStories data = res == null ? null : JsonConvert.DeserializeObject<GuanghuanStories>(res.text);
            if (data != null && data.stories != null)
                foreach (StoryDto s in data.stories)
                    if (s != null && s.lines != null)
                        foreach (StoryLineDto l in s.lines)
                        {
                            CollectItems(l.actions, ids);
                            if (l.choices != null) foreach (StoryChoiceDto c in l.choices) if (c != null) CollectItems(c.actions, ids);
                        }
            storyItems = ids;
        }
        ItemData item;
        // An id is protected only if a story action hands it out and its item data is
        // HumanImportant; any other item type from a story can still be dropped or sold.
        return storyItems.Contains(itemId) && DataUtil.TryGetItemData(itemId, out item) && item != null && item.itemType == ItemType.HumanImportant;
    }
    static void CollectItems(List<StoryActionDto> actions, HashSet<string> ids)
    {
        if (actions == null) return;
        // The type is compared after trimming, so " item " also counts.
        foreach (StoryActionDto a in actions) if (a != null && a.type != null && a.type.Trim() == "item" && !string.IsNullOrEmpty(a.id)) ids.Add(a.id);
    }

    /// <summary>
    /// The position goes into the save player before the story save and the cloud checkpoint push.
    /// </summary>
    static void SaveProgress() { PositionSync.Apply(SaveManager.GetSavePlayer()); StoryRuntime.SaveNow(); TorsaVia.CloudSaveManager.PushCheckpointNow(); }
    static void Lock(bool locked) { GameManager g = GameManager.GetInstance(); StoryHelper s = StoryHelper.GetInstance();
        // Pausing the game and marking a story as running always happen together.
        if (g != null) g.isPause = locked; if (s != null) s.isStorying = locked; }
    static void RefreshMaps()
    {
        foreach (GuanghuanTowerMap map in UnityEngine.Object.FindObjectsOfType<GuanghuanTowerMap>())
            if (map.isActiveAndEnabled) map.RefreshMission();
    }
    static GuanghuanTowerMap ActiveMap(string mapId)
    {
        GameManager g = GameManager.GetInstance();
        foreach (GuanghuanTowerMap map in UnityEngine.Object.FindObjectsOfType<GuanghuanTowerMap>())
            if (map.isActiveAndEnabled && map.Layout != null && map.Layout.mapId == mapId && g != null && g.activeGameSceneId == mapId) return map;
        return null;
    }
    static bool Blocked()
    {
        GameManager g = GameManager.GetInstance();
        // A missing GameManager also counts as blocked.
        return g == null || busy || battlePending || blasting || g.BattleSceneBusy();
    }
    static void Hint(string text, UnityAction onFinish)
    {
        Lock(true);
        // Unlocking and onFinish run only when the aside panel closes.
        AsidePanel.GetInstance().Open(text, delegate { }, delegate { AsidePanel.GetInstance().Close(); Lock(false); if (onFinish != null) onFinish(); }, true);
    }

    /// <summary>播放一段本任务剧情；剧情里的 guanghuan 动作在对话结束后依次执行。</summary>
    public static void StartTalk(string storyId, UnityAction onFinish) { StartTalk(storyId, null, onFinish); }
    static void StartTalk(string storyId, UnityAction completion, UnityAction onFinish)
    {
        // When blocked, the story is skipped but onFinish still runs, so callers waiting on it are
        // released.
        if (Blocked()) { if (onFinish != null) onFinish(); return; }
        RegisterContent();
        if (!HotStoryRegistry.Has(storyId))
        {
            Debug.LogWarning("[光环大楼] 剧情未登记：" + storyId);
            if (onFinish != null) onFinish();
            return;
        }
        // busy is set before the talk starts, so RunAction calls made from its lines go into the
        // queue.
        busy = true; Lock(true);
        GameObject holder = new GameObject(storyId); holder.AddComponent<TalkData>().storyId = storyId;
        try
        {
            // When the talk ends, the completion (usually flag marking) runs first, then the
            // queued actions, then the map refresh, then onFinish. Queued actions therefore see
            // flags the completion set, and they run with busy already cleared.
            TalkManager.GetInstance().StartTalkNotInstantiate(holder, delegate
            {
                UnityEngine.Object.Destroy(holder);
                busy = false; Lock(false);
                if (completion != null) completion();
                RunQueued();
                RefreshMaps();
                if (onFinish != null) onFinish();
            });
        }
        catch { UnityEngine.Object.Destroy(holder); busy = false; queued.Clear(); Lock(false); throw; }
    }

    /// <summary>剧情动作 {type:"guanghuan", id}：entry=接受委托（女孩跑进大楼）；zima=找到兹玛（变异体现身）；boss=变异体战。</summary>
    public static void RunAction(string id)
    {
        if (string.IsNullOrEmpty(id)) return;
        // Trimmed here, so the queued id and the direct path reach Execute in the same form.
        if (busy) { queued.Add(id.Trim()); return; }
        Execute(id.Trim());
        RefreshMaps();
    }
    static void RunQueued()
    {
        var actions = new List<string>(queued); queued.Clear();
        foreach (string id in actions) Execute(id);
    }
    static void Execute(string id)
    {
        switch (id)
        {
            case "entry":
                // Both "entry" and "zima" only set their flag once; later repeats do nothing.
                if (Flag("ghl-entry") == 0) { Mark("ghl-entry"); SaveProgress(); }
                break;
            case "zima":
                if (Flag("ghl-zima") == 0) { Mark("ghl-zima"); SaveProgress(); }
                break;
            case "boss":
                BeginBattle();
                break;
            default:
                Debug.LogWarning("[光环大楼] 未知剧情动作：" + id);
                break;
        }
    }

    static void BeginBattle()
    {
        GameManager gm = GameManager.GetInstance();
        // Starts only after ghl-zima is set, before the boss is beaten or the tower cleared, and
        // when no other fight is pending or running.
        if (Flag("ghl-zima") != 1 || Flag("ghl-boss") == 1 || Flag("ghl-clear") == 1 || battlePending || gm == null || gm.BattleSceneBusy()) return;
        SavePlayer battlePlayer = SaveManager.GetSavePlayer();
        BattleSpec spec = BattleSpec.New();
        spec.isBoss = true;
        spec.Add(BossId, 0, 0f, 0f);
        // If the enemy group can't be built, a hint is shown and no hooks are installed.
        GameObject group = RuntimeEnemyGroup.Build(spec); if (group == null) { Hint("现在无法开战。", null); return; }
        BattleParam.storySoloActorId = null; BattleParam.isAllLegend = false; BattleParam.banEscape = true;
        // The incremented generation is captured by all three delegates below.
        battlePending = true; int generation = ++battleGeneration;
        ownWin = delegate
        {
            // Ignored if another battle superseded this one, if the GameManager was replaced, or
            // if a different save player is loaded. The already-marked check prevents a double
            // mark. ghl-escape is set here together with ghl-boss, which is what lets
            // TriggerBlastOutside proceed.
            if (generation != battleGeneration || gm != GameManager.GetInstance() || battlePlayer != SaveManager.GetSavePlayer() || Flag("ghl-boss") == 1) return;
            Mark("ghl-boss"); Mark("ghl-escape"); SaveProgress();
        };
        ownReturn = delegate
        {
            if (generation != battleGeneration || gm != GameManager.GetInstance() || battlePlayer != SaveManager.GetSavePlayer()) return;
            // Hooks are removed only after returning from the battle scene, not inside the win
            // callback itself.
            ClearBattleHooks(); RefreshMaps();
        };
        // A loss changes no flags, so the "boss" action can start the fight again.
        ownLoss = delegate { if (generation == battleGeneration && gm == GameManager.GetInstance() && battlePlayer == SaveManager.GetSavePlayer()) ClearBattleHooks(); };
        BattleParam.onWinBattleAction = ownWin; BattleParam.onWinBattleActionAfterChangeScene = ownReturn; BattleParam.onLoseBattleAction = ownLoss;
        // On a failed battle start, the hooks and the built group are undone and the game is
        // unpaused.
        gm.isPause = true;
        try { gm.OnBattleForEnemyGroup(group); }
        catch { ClearBattleHooks(); RuntimeEnemyGroup.DestroyLastBuilt(); Lock(false); throw; }
    }
    static void ClearBattleHooks()
    {
        // Computed before any slot is nulled. storySoloActorId and banEscape are reset only if at
        // least one slot still held this class's delegate, so settings that another caller
        // installed in all three slots are left alone.
        bool owned = (ownWin != null && BattleParam.onWinBattleAction == ownWin) || (ownReturn != null && BattleParam.onWinBattleActionAfterChangeScene == ownReturn) || (ownLoss != null && BattleParam.onLoseBattleAction == ownLoss);
        if (BattleParam.onWinBattleAction == ownWin) BattleParam.onWinBattleAction = null;
        if (BattleParam.onWinBattleActionAfterChangeScene == ownReturn) BattleParam.onWinBattleActionAfterChangeScene = null;
        if (BattleParam.onLoseBattleAction == ownLoss) BattleParam.onLoseBattleAction = null;
        if (owned) { BattleParam.storySoloActorId = null; BattleParam.banEscape = false; }
        // Bumping the generation makes any delegate still held elsewhere return without acting.
        ownLoss = ownReturn = ownWin = null; battlePending = false; battleGeneration++;
    }

    /// <summary>首次进入 1F 时的开场白（Talk_GHL_Intro）。</summary>
    public static IEnumerator PlayIntroduction()
    {
        RegisterContent();
        // Skipped once seen, after the tower is cleared, or when the intro story is not
        // registered.
        if (Flag("ghl-intro") == 1 || Flag("ghl-clear") == 1 || !HotStoryRegistry.Has("Talk_GHL_Intro")) yield break;
        while (Blocked() || BlackPanel.GetInstance().gameObject.activeInHierarchy) yield return null;
        bool done = false;
        // If StartTalk is blocked by then, onFinish still sets done, but ghl-intro stays unmarked
        // and the intro can play again later.
        StartTalk("Talk_GHL_Intro", delegate { Mark("ghl-intro"); SaveProgress(); }, delegate { done = true; });
        while (!done) yield return null;
    }

    public static void UsePortal(GuanghuanPortal portal, GuanghuanTowerMap map, UnityAction onFinish)
    {
        GameManager g = GameManager.GetInstance();
        // A null GameManager makes Blocked() true first, so g.isPause is only read on a live
        // instance.
        if (portal == null || Blocked() || g.isPause) { if (onFinish != null) onFinish(); return; }
        if (portal.kind == "lift" && Flag("ghl-power") == 0) { Hint("电梯没有电，动不了。", onFinish); return; }
        // "Indoor" means the target name has the tower prefix and is not the outside map itself.
        bool indoor = portal.targetMap != null && portal.targetMap.StartsWith("光环大楼", StringComparison.Ordinal) && portal.targetMap != Outside;
        // Heading indoors while anyone sits in a tank makes everyone leave the tanks instead of
        // teleporting; the portal has to be used again.
        if (indoor && SaveManager.GetSavePlayer().GetOnTankHumanNum() > 0) { g.DoAllActorDownTank(); if (onFinish != null) onFinish(); return; }
        AudioSEManager.GetInstance().OnPlayerTp();
        g.OnTP(portal.targetMap, portal.targetAnchor, true);
        if (onFinish != null) onFinish();
    }

    /// <summary>宝箱：剧情 Talk_GHL_&lt;kind&gt; 发放内容，结束后记下已开。</summary>
    public static void OpenChest(string kind, UnityAction onFinish)
    {
        if (Blocked()) { if (onFinish != null) onFinish(); return; }
        RegisterContent();
        string flag = ChestFlag(kind), story = "Talk_GHL_" + kind;
        // A chest already opened, or one with no registered story, shows the empty hint.
        if (Flag(flag) == 1 || !HotStoryRegistry.Has(story)) { Hint("里面什么也没有。", onFinish); return; }
        StartTalk(story, delegate { Mark(flag); SaveProgress(); }, onFinish);
    }

    /// <summary>3F 供电电脑：恢复电梯供电。</summary>
    public static void RestoreLift(UnityAction onFinish)
    {
        if (Blocked()) { if (onFinish != null) onFinish(); return; }
        // After the tower is cleared, the computer only reports that power is on.
        if (Flag("ghl-power") == 1 || Flag("ghl-clear") == 1) { Hint("供电正常，电梯可以使用。", onFinish); return; }
        // The flag is marked and maps refreshed before the hint, so the lift appears powered while
        // the message shows.
        Mark("ghl-power"); SaveProgress(); RefreshMaps();
        Hint("启动了供电系统。\n电梯恢复运转了！", onFinish);
    }

    /// <summary>带路的女孩：对话（Talk_GHL_Guide&lt;level&gt;）后她走向下一处出入口，进度 ghl-guide 前进一步。</summary>
    public static void FollowGirl(int level, GuanghuanTowerMap map, UnityAction onFinish)
    {
        // Only the step equal to the current progress plays: with ghl-guide at 2, Talk_GHL_Guide2
        // plays and progress becomes 3.
        if (Blocked() || Flag("ghl-guide") != level) { if (onFinish != null) onFinish(); return; }
        StartTalk("Talk_GHL_Guide" + level, delegate
        {
            // Checked again because progress may have changed while the talk was running.
            if (Flag("ghl-guide") != level) return;
            if (map != null && map.isActiveAndEnabled) map.GuideDeparture(level);
            Mark("ghl-guide", level + 1); SaveProgress();
        }, onFinish);
    }

    /// <summary>1F 的兹玛装好炸药。</summary>
    public static void MarkChargesPlanted()
    {
        if (Flag("ghl-planted") == 1) return;
        Mark("ghl-planted"); SaveProgress();
    }

    /// <summary>撤到楼南侧：大楼爆破，任务完成。</summary>
    public static void TriggerBlastOutside()
    {
        // Needs ghl-escape, which only the boss win callback sets, and a tower not yet cleared.
        if (Blocked() || Flag("ghl-escape") != 1 || Flag("ghl-clear") == 1) return;
        blasting = true; Lock(true);
        GameManager.GetInstance().StartCoroutine(Blast());
    }
    static IEnumerator Blast()
    {
        GameManager g = GameManager.GetInstance();
        Transform cam = g.gameSceneCamera.transform;
        CameraFollow follow = cam.GetComponent<CameraFollow>();
        bool followed = follow != null && follow.enabled;
        Vector3 origin = cam.position;
        try
        {
            if (follow != null) follow.enabled = false;
            // Three blasts, each shaking the camera randomly within ±0.15 units on x and y for 0.4
            // s, about 1.2 s in all.
            for (int i = 0; i < 3; i++)
            {
                AudioSEManager.GetInstance().OnPao();
                float until = Time.time + 0.4f;
                while (Time.time < until)
                {
                    cam.position = origin + new Vector3(UnityEngine.Random.Range(-0.15f, 0.15f), UnityEngine.Random.Range(-0.15f, 0.15f), 0);
                    yield return null;
                }
            }
        }
        finally
        {
            // Runs in finally, so the camera and follow state are restored, the clear flags are
            // saved and the lock released even if the shake loop throws.
            cam.position = origin;
            if (follow != null) follow.enabled = followed;
            Mark("ghl-clear"); Mark("guanglouhuihuai"); SaveProgress();
            blasting = false; Lock(false);
            RefreshMaps();
        }
        // blasting has already been cleared, so Blocked() does not stop this talk. The talk plays
        // only if the player is on the outside map.
        if (ActiveMap(Outside) != null && HotStoryRegistry.Has("Talk_GHL_Blast")) StartTalk("Talk_GHL_Blast", null);
    }
}
