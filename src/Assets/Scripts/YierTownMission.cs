/*
 * Runs a town side quest as a chain of save flags. Refresh shows or hides actors from those flags,
 * and OnMapReady and Talk move the quest along through a dance coroutine, dialogues, a boss battle
 * and a walk-away coroutine; most steps mark a flag and save. Static busy, operationMap,
 * activeTalk and an operation counter let only one step run at a time. Each async callback
 * compares its captured token with operation, so OnMapDisabled, which bumps the counter, turns
 * late callbacks into no-ops. Battle callbacks are tagged with battleGeneration, and
 * ClearBattleHooks removes only those still installed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Matches a JSON object holding a "stories" array, so RegisterContent can deserialize the story
/// resource in one call.
/// </summary>
[Serializable] public sealed class YierStories { public List<StoryDto> stories; }

public static class YierTownMission
{
    public const string TaskId = "SQ_YIER_HAILI";
    public const string BossId = "Enemy_YIER_SINGER";
    public const string Town = "伊尔镇";
    public const string Tavern = "伊尔镇酒馆";
    public const float DanceSeconds = 8f;
    /// <summary>
    /// registered guards one-time registration, busy is true while a dance, dialogue or walk runs,
    /// and battlePending spans from BeginBattle to ClearBattleHooks.
    /// </summary>
    static bool registered, busy, battlePending;
    /// <summary>
    /// Token counter: it rises when an operation starts and in OnMapDisabled, so a captured token
    /// still equal to operation means that operation is still current.
    /// </summary>
    static int operation;
    static YierTownMap operationMap;
    static GameObject activeTalk;
    /// <summary>
    /// Rises on each BeginBattle and each ClearBattleHooks, so delegates from an earlier battle
    /// find their captured generation stale.
    /// </summary>
    static int battleGeneration;
    /// <summary>
    /// The exact delegate instances handed to BattleParam, kept so ClearBattleHooks can compare
    /// slots by reference.
    /// </summary>
    static UnityAction ownWin, ownReturn, ownLoss;

    /// <summary>
    /// Resets all static state at subsystem registration, so a new play session does not inherit
    /// busy, pending-battle or token values.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    static void ResetSession() { busy = battlePending = registered = false; operation = 0; operationMap = null; activeTalk = null;
        battleGeneration = 0; ownWin = ownReturn = ownLoss = null; }
    /// <summary>
    /// Returns 0 when there is no save player, so every flag then reads as unset.
    /// </summary>
    public static int Flag(string id) { SavePlayer p = SaveManager.GetSavePlayer(); return p != null ? p.GetEventStat(id) : 0; }
    /// <summary>
    /// Both earlier quest flags must equal exactly 1.
    /// </summary>
    static bool Prerequisite { get { return Flag("ghl-clear") == 1 && Flag("guanglouhuihuai") == 1; } }
    /// <summary>
    /// Unlike Flag, this assumes a save player exists.
    /// </summary>
    static void Mark(string id) { SaveManager.GetSavePlayer().UpdateEventStat(id, 1); }

    public static void RegisterContent()
    {
        // If the resource is missing, the throw happens before registered is set, so a later call
        // tries again.
        if (registered) return;
        DataUtil.InitData();
        TextAsset res = Resources.Load<TextAsset>("YierTown/Stories");
        if (res == null) throw new InvalidOperationException("伊尔镇剧情资源缺失");
        foreach (StoryDto s in JsonConvert.DeserializeObject<YierStories>(res.text).stories)
            HotStoryRegistry.Register(s);
        // Assigning by key overwrites any existing name entries with the same ids.
        DataUtil.nameDataDic["yier"] = new NameXmlData("yier", "伊尔");
        DataUtil.nameDataDic[BossId] = new NameXmlData(BossId, "歌手");
        DataUtil.nameDataDic[TaskId] = new NameXmlData(TaskId, "伊尔镇・寻觅海丽");
        registered = true;
    }
    /// <summary>
    /// Writes the player's position into the save player before saving story state and pushing a
    /// cloud checkpoint.
    /// </summary>
    static void SaveProgress() { PositionSync.Apply(SaveManager.GetSavePlayer()); StoryRuntime.SaveNow(); TorsaVia.CloudSaveManager.PushCheckpointNow(); }
    /// <summary>
    /// Pauses the game and marks story mode together; either half is skipped when its singleton is
    /// missing.
    /// </summary>
    static void Lock(bool locked) { GameManager g = GameManager.GetInstance(); StoryHelper s = StoryHelper.GetInstance();
        if (g != null) g.isPause = locked; if (s != null) s.isStorying = locked; }
    /// <summary>
    /// True only when the map is enabled, has a layout, and its mapId is the active scene; expected
    /// further narrows it, so Current(map, Tavern) is false while standing in Town.
    /// </summary>
    static bool Current(YierTownMap map, string expected = null)
    { GameManager g = GameManager.GetInstance(); return map != null && map.isActiveAndEnabled && map.Layout != null && g != null && g.activeGameSceneId == map.Layout.mapId && (expected == null || map.Layout.mapId == expected); }

    internal static void Refresh(YierTownMap map)
    {
        // Rules: zima and haili-waiting need the prerequisite, the owner shows until yier-clear,
        // and haili shows after the clear but before she leaves.
        if (map == null || map.Layout == null) return;
        bool request = Prerequisite;
        map.SetActorActive("zima", request);
        map.SetActorActive("haili-waiting", request && Flag("yier-haili-left") == 1);
        map.SetActorActive("owner", Flag("yier-clear") == 0);
        map.SetActorActive("haili", Flag("yier-clear") == 1 && Flag("yier-haili-left") == 0);
        map.RefreshMission();
    }
    public static void OnMapReady(YierTownMap map)
    {
        RegisterContent(); GameManager gm = GameManager.GetInstance();
        // A battle still pending while no battle scene is busy means the return hook never ran, so
        // the hooks are dropped here.
        if (battlePending && gm != null && !gm.BattleSceneBusy()) ClearBattleHooks(); // abnormal return
        Refresh(map);
        if (Current(map)) map.SnapSavedIfInvalid();
        // Automatic events only start in the tavern, after the quest is accepted, and while no
        // other operation runs.
        if (busy || !Current(map, Tavern) || !Prerequisite || Flag("yier-accepted") != 1) return;
        // A win without a clear resumes at the owner's surrender dialogue when the map becomes
        // ready again.
        if (Flag("yier-won") == 1 && Flag("yier-clear") == 0) { Surrender(map, null); return; }
        if (Flag("yier-danced") == 0)
        {
            // Taking a fresh token lets a later OnMapDisabled invalidate this dance.
            busy = true; operationMap = map; int token = ++operation; Lock(true);
            GameManager.GetInstance().StartCoroutine(Dance(map, token));
        }
    }
    public static void OnMapDisabled(YierTownMap map)
    {
        // Only the map that owns the running operation cancels it; bumping operation makes pending
        // Dance, LeaveBar and Dialogue callbacks skip their flag and EndOperation.
        if (operationMap != map) return; operation++; operationMap = null; busy = false;
        if (activeTalk != null)
        {
            if (TalkPanel.GetInstance() != null) TalkPanel.GetInstance().Close();
            if (ChoicePanel.GetInstance() != null) ChoicePanel.GetInstance().Close();
            UnityEngine.Object.Destroy(activeTalk); activeTalk = null;
        }
        // While a battle is pending, the lock is left alone because BeginBattle paused the game on
        // purpose; if a battle scene is busy, only story mode is cleared and the pause stays.
        if (!battlePending)
        {
            GameManager g = GameManager.GetInstance();
            if (g != null && g.BattleSceneBusy())
            {
                StoryHelper h = StoryHelper.GetInstance();
                if (h != null) h.isStorying = false;
            }
            else Lock(false);
        }
    }
    /// <summary>
    /// The flag is set only if the token is still current and the player is still in the tavern;
    /// the finally block ends the operation only when no newer one replaced it.
    /// </summary>
    static IEnumerator Dance(YierTownMap map, int token)
    {
        try
        {
            yield return map.PlayDance(DanceSeconds);
            if (token == operation && Current(map, Tavern))
            { Mark("yier-danced"); SaveProgress(); }
        }
        finally { if (token == operation) EndOperation(map); }
    }
    static void EndOperation(YierTownMap map)
    { busy = false; operationMap = null; Lock(false); Refresh(map); }
    /// <summary>
    /// If busy or off-map, onFinish still runs so the caller is not left waiting; otherwise
    /// completion and then onFinish run only if the talk ends while its token and map are still
    /// current.
    /// </summary>
    static void Dialogue(string id, YierTownMap map, UnityAction completion, UnityAction onFinish)
    {
        if (busy || !Current(map)) { if (onFinish != null) onFinish(); return; }
        RegisterContent(); busy = true; operationMap = map; int token = ++operation;
        // activeTalk is kept so OnMapDisabled can close the panels and destroy the holder
        // mid-talk.
        GameObject holder = new GameObject(id); holder.AddComponent<TalkData>().storyId = id; activeTalk = holder; Lock(true);
        // If starting the talk throws, the catch undoes activeTalk, the holder and the operation
        // state, then rethrows.
        try
        {
            TalkManager.GetInstance().StartTalkNotInstantiate(holder, delegate
            {
                // The holder is destroyed even when the token has gone stale.
                UnityEngine.Object.Destroy(holder);
                if (token != operation || !Current(map)) return;
                // EndOperation runs before completion, so a completion that starts a new step
                // (BeginBattle, LeaveBar) is not blocked by busy.
                activeTalk = null; EndOperation(map);
                if (completion != null) completion();
                if (onFinish != null) onFinish();
            });
        }
        catch { activeTalk = null; UnityEngine.Object.Destroy(holder); EndOperation(map); throw; }
    }
    /// <summary>
    /// Uses neither busy nor operation; the game stays locked until the aside panel's close
    /// callback fires.
    /// </summary>
    static void Hint(string text, UnityAction onFinish)
    {
        Lock(true);
        AsidePanel.GetInstance().Open(text, delegate { }, delegate { AsidePanel.GetInstance().Close(); Lock(false); if (onFinish != null) onFinish(); }, true);
    }
    public static void Talk(string id, YierTownMap map, UnityAction onFinish)
    {
        // Paths that do nothing still call onFinish; a dialogue whose token goes stale calls
        // neither completion nor onFinish.
        if (busy || battlePending || !Current(map) || map.DanceRunning) { if (onFinish != null) onFinish(); return; }
        RegisterContent();
        if (id == "zima")
        {
            if (!Current(map, Town) || !Prerequisite) { if (onFinish != null) onFinish(); return; }
            if (Flag("yier-accepted") == 0)
            {
                Dialogue("Talk_Yier_Zima_Accept", map, delegate { TaskHelper.AddTask(TaskId); Mark("yier-accepted"); SaveProgress(); }, onFinish);
                return;
            }
            if (Flag("yier-haili-left") == 1 && Flag("yier-reported") == 0)
            {
                Dialogue("Talk_Yier_Zima_Report", map, delegate { Mark("yier-reported"); SaveProgress(); }, onFinish);
                return;
            }
            Dialogue(Flag("yier-reported") == 1 ? "Talk_Yier_Zima_After" : "Talk_Yier_Zima_Wait", map, null, onFinish);
            return;
        }
        // Both spellings of the waiting actor's id are accepted.
        if (id == "haili-waiting" || id == "haili_waiting")
        {
            if (Current(map, Town) && Flag("yier-haili-left") == 1) Dialogue("Talk_Yier_Haili_Reunion", map, null, onFinish);
            else if (onFinish != null) onFinish();
            return;
        }
        // The remaining ids are tavern actors, gated first by acceptance and then by the dance
        // flag.
        if (!Current(map, Tavern)) { if (onFinish != null) onFinish(); return; }
        if (!Prerequisite || Flag("yier-accepted") != 1) { Hint("先去镇口问问兹玛。", onFinish); return; }
        if (Flag("yier-danced") != 1) { if (onFinish != null) onFinish(); return; }
        if (id == "dancer" || id == "dancer-left" || id == "dancer-right")
        {
            Dialogue("Talk_Yier_Dancer_First", map, delegate
            {
                // The guard keeps repeated dancer talks from re-marking the flag or advancing the
                // task again.
                if (Flag("yier-informed") == 0) { Mark("yier-informed"); TaskHelper.OnTask(TaskId, "ask", "battle"); SaveProgress(); }
            }, onFinish);
        }
        else if (id == "owner")
        {
            // Owner order: already cleared does nothing, won goes to surrender, uninformed gets a
            // hint, else any battle denial is shown, or the challenge dialogue starts the battle
            // on completion.
            if (Flag("yier-clear") == 1) { if (onFinish != null) onFinish(); }
            else if (Flag("yier-won") == 1) Surrender(map, onFinish);
            else if (Flag("yier-informed") != 1) Hint("先问问舞女。", onFinish);
            else { string bad = BattleDenial(map); if (bad != null) Hint(bad, onFinish); else Dialogue("Talk_Yier_Owner_Challenge", map, delegate { BeginBattle(map); }, onFinish); }
        }
        else if (id == "haili" && Flag("yier-clear") == 1 && Flag("yier-haili-left") == 0)
        {
            Dialogue("Talk_Yier_Haili", map, delegate
            {
                // This runs after Dialogue's EndOperation has cleared busy, so LeaveBar takes its
                // own fresh token.
                busy = true; operationMap = map; int token = ++operation; Lock(true);
                GameManager.GetInstance().StartCoroutine(LeaveBar(map, token));
            }, onFinish);
        }
        else if (onFinish != null) onFinish();
    }
    /// <summary>
    /// Returns null when a solo battle may start, otherwise the first failing reason: wrong scene
    /// or busy battle, team or viewer modes, lead actor without hp, lead actor in a tank.
    /// </summary>
    static string BattleDenial(YierTownMap map)
    {
        GameManager g = GameManager.GetInstance();
        if (!Current(map, Tavern) || g.BattleSceneBusy()) return "现在无法开战。";
        if (TeamBattleClient.HasRemoteMate || TeamBattleClient.RemoteSyncMode || BattleManager.ViewerMode || BattleRules.PvpMode) return "这是单人挑战，先退出组队。";
        SavePlayer player = SaveManager.GetSavePlayer(); List<ActorStat> team = player.GetTeamOrderList();
        // An empty team, or a first actor at 0 hp, both give the rest message.
        if (team.Count == 0 || team[0].hp <= 0) return "先恢复体力。";
        if (!string.IsNullOrEmpty(team[0].tankId)) return "酒馆里只能步行，先下车。";
        return null;
    }
    static void BeginBattle(YierTownMap map)
    {
        // Every flag is checked again because this runs from a dialogue completion, after state
        // may have changed.
        if (Flag("yier-won") == 1 || Flag("yier-clear") == 1 || Flag("yier-informed") != 1 || Flag("yier-danced") != 1 || Flag("yier-accepted") != 1 || !Prerequisite || battlePending) return;
        string denial = BattleDenial(map); if (denial != null) { Hint(denial, null); return; }
        SavePlayer battlePlayer = SaveManager.GetSavePlayer(); GameManager gm = GameManager.GetInstance();
        BattleSpec spec = BattleSpec.New();
        spec.isBoss = true;
        spec.Add(BossId, 0, 0f, 0f);
        GameObject group = RuntimeEnemyGroup.Build(spec); if (group == null) { Hint("现在无法开战。", null); return; }
        BattleParam.storySoloActorId = null; BattleParam.isAllLegend = false; BattleParam.banEscape = true;
        // All three delegates capture this generation, plus the current GameManager and save
        // player.
        battlePending = true; int generation = ++battleGeneration;
        ownWin = delegate
        {
            // Ignored if a newer battle started, the GameManager or save player was replaced, or
            // the win is already marked.
            if (generation != battleGeneration || gm != GameManager.GetInstance() || battlePlayer != SaveManager.GetSavePlayer() || Flag("yier-won") == 1) return;
            Mark("yier-won"); TaskHelper.OnTask(TaskId, "battle", "finish"); SaveProgress();
        };
        ownReturn = delegate
        {
            if (generation != battleGeneration || gm != GameManager.GetInstance() || battlePlayer != SaveManager.GetSavePlayer()) return;
            // After the scene changes back, hooks are cleared and actors refreshed so the owner
            // can surrender.
            ClearBattleHooks(); Refresh(map);
        };
        ownLoss = delegate { if (generation == battleGeneration && gm == GameManager.GetInstance() && battlePlayer == SaveManager.GetSavePlayer()) ClearBattleHooks(); };
        BattleParam.onWinBattleAction = ownWin; BattleParam.onWinBattleActionAfterChangeScene = ownReturn; BattleParam.onLoseBattleAction = ownLoss;
        // If starting the battle throws, the catch clears the hooks, destroys the built group,
        // unlocks and rethrows.
        gm.isPause = true;
        try { gm.OnBattleForEnemyGroup(group); }
        catch { ClearBattleHooks(); RuntimeEnemyGroup.DestroyLastBuilt(); Lock(false); throw; }
    }
    static void ClearBattleHooks()
    {
        // Computed before the slots are nulled; shared params reset only if a slot still held one
        // of these delegates, so a battle set up elsewhere keeps its settings.
        bool owned = (ownWin != null && BattleParam.onWinBattleAction == ownWin) || (ownReturn != null && BattleParam.onWinBattleActionAfterChangeScene == ownReturn) || (ownLoss != null && BattleParam.onLoseBattleAction == ownLoss);
        if (BattleParam.onWinBattleAction == ownWin) BattleParam.onWinBattleAction = null;
        if (BattleParam.onWinBattleActionAfterChangeScene == ownReturn) BattleParam.onWinBattleActionAfterChangeScene = null;
        if (BattleParam.onLoseBattleAction == ownLoss) BattleParam.onLoseBattleAction = null;
        if (owned) { BattleParam.storySoloActorId = null; BattleParam.banEscape = false; }
        // Bumping the generation makes any copy of these delegates still held elsewhere do
        // nothing.
        ownLoss = ownReturn = ownWin = null; battlePending = false; battleGeneration++;
    }
    static void Surrender(YierTownMap map, UnityAction onFinish)
    {
        // Surrender only applies between the win and the clear.
        if (Flag("yier-won") != 1 || Flag("yier-clear") == 1) return;
        Dialogue("Talk_Yier_Owner_Win", map, delegate { Mark("yier-clear"); TaskHelper.OnTask(TaskId, "finish", "ge"); SaveProgress(); Refresh(map); }, onFinish);
    }
    static IEnumerator LeaveBar(YierTownMap map, int token)
    {
        // The flag is set only if the token is still current, the player is still in the tavern
        // and the move actually completed.
        try { yield return map.MoveActorTo("haili", 10, 14); if (token == operation && Current(map, Tavern) && map.LastActorMoveCompleted) { Mark("yier-haili-left"); SaveProgress(); } }
        finally { if (token == operation) EndOperation(map); }
    }
    /// <summary>镇里进屋的门（不是车库）：坐车不能进，先下车。</summary>
    public static bool HumanDoor(YierPortal portal)
    { return portal.kind != "garage" && ((portal.targetMap != Town && portal.targetMap.StartsWith(Town, StringComparison.Ordinal)) || (portal.targetMap != "无歌村" && portal.targetMap.StartsWith("无歌村", StringComparison.Ordinal)) || portal.targetMap == "索鲁镇传送屋"); }
    /// <summary>
    /// Refuses while any step, battle or pause is active; at a human door with anyone in a tank it
    /// only dismounts everyone, so the door must be used again; with no map it teleports directly.
    /// </summary>
    public static void UsePortal(YierPortal portal, YierTownMap map, UnityAction onFinish)
    {
        GameManager g = GameManager.GetInstance(); if (portal == null || g == null || busy || battlePending || g.isPause || g.BattleSceneBusy() || (map != null && !Current(map))) { if (onFinish != null) onFinish(); return; }
        if (HumanDoor(portal) && SaveManager.GetSavePlayer().GetOnTankHumanNum() > 0)
        { g.DoAllActorDownTank(); if (onFinish != null) onFinish(); return; }
        if (map != null) map.UsePortalWithDoor(portal, onFinish);
        else { AudioSEManager.GetInstance().OnPlayerTp(); g.OnTP(portal.targetMap, portal.targetAnchor, true); if (onFinish != null) onFinish(); }
    }
}

public sealed class YierWorldEntrance : MonoBehaviour
{
    /// <summary>
    /// Attaches at most once, only to the world map object or its clone.
    /// </summary>
    public static void Ensure(GameObject map)
    { if (map != null && (map.name == "大地图" || map.name == "大地图(Clone)") && map.GetComponent<YierWorldEntrance>() == null) map.AddComponent<YierWorldEntrance>(); }
    void Start() { YierTownMission.RegisterContent(); CorrectAccessBridge(); }
    void CorrectAccessBridge()
    {
        // Same two flags as the quest prerequisite.
        if (YierTownMission.Flag("ghl-clear") != 1 || YierTownMission.Flag("guanglouhuihuai") != 1) return;
        UnityEngine.Tilemaps.Tilemap[] maps = GetComponentsInChildren<UnityEngine.Tilemaps.Tilemap>(true);
        for (int i = 0; i < maps.Length; i++)
        {
            if (maps[i].name != "AirWall") continue;
            // A fixed local point is turned into a cell on each AirWall tilemap; only a tile with
            // that exact name there loses its collider.
            Vector3Int cell = maps[i].WorldToCell(transform.TransformPoint(new Vector3(138.5f, 210.5f, 0f)));
            UnityEngine.Tilemaps.TileBase tile = maps[i].GetTile(cell);
            if (tile == null || tile.name != "mm1_gnd_world_2") continue;
            maps[i].SetColliderType(cell, UnityEngine.Tilemaps.Tile.ColliderType.None);
            UnityEngine.Tilemaps.TilemapCollider2D collider = maps[i].GetComponent<UnityEngine.Tilemaps.TilemapCollider2D>();
            // Rebuilds the collider at once, and SyncTransforms then pushes the change to the
            // physics scene.
            if (collider != null) collider.ProcessTilemapChanges();
        }
        Physics2D.SyncTransforms();
    }
    void Awake()
    {
        TownRegionWorld.Ensure(gameObject);
        // Builds a return anchor with two start triggers one unit above it, both leading to the
        // town's entry anchor.
        GameObject ret = new GameObject("yier-world-return"); ret.transform.SetParent(transform, false); ret.transform.localPosition = new Vector3(108.5f, 205.5f, 0f);
        ret.tag = "TP_END"; ret.layer = 11;
        GameObject site = new GameObject("伊尔镇入口"); site.transform.SetParent(transform, false); site.transform.localPosition = new Vector3(108.5f, 206.5f, 0f);
        site.layer = 10; site.tag = "TP_START"; BoxCollider2D box = site.AddComponent<BoxCollider2D>(); box.isTrigger = true; box.size = new Vector2(.85f, .85f);
        TpsiteControl tp = site.AddComponent<TpsiteControl>(); tp.locId = YierTownMission.Town; tp.tpId = "entry";
        GameObject altSite = new GameObject("伊尔黄色入口"); altSite.transform.SetParent(transform, false);
        altSite.transform.localPosition = new Vector3(108.5f, 207.5f, 0f); altSite.layer = 10; altSite.tag = "TP_START";
        BoxCollider2D altBox = altSite.AddComponent<BoxCollider2D>(); altBox.isTrigger = true; altBox.size = new Vector2(.85f, .85f);
        TpsiteControl altTp = altSite.AddComponent<TpsiteControl>(); altTp.locId = YierTownMission.Town; altTp.tpId = "entry";
        GameObject confirm = new GameObject("伊尔镇门前确认"); confirm.transform.SetParent(transform, false);
        // The confirm interaction sits on the return anchor's position.
        confirm.transform.localPosition = ret.transform.localPosition; confirm.layer = 17;
        BoxCollider2D confirmBox = confirm.AddComponent<BoxCollider2D>(); confirmBox.size = new Vector2(.85f, .85f); confirmBox.isTrigger = true;
        YierInteraction confirmed = confirm.AddComponent<YierInteraction>();
        // HumanDoor is false for this portal, because its target equals Town exactly, so tank
        // riders are not forced off here.
        confirmed.portal = new YierPortal { kind = "door", targetMap = YierTownMission.Town, targetAnchor = "entry" };
        confirmed.kind = "portal";
    }
}
