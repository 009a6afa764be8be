/*
 * Mirrors a team battle that a remote host runs, on the participant client, and on the host side
 * takes in the commands that participants upload. Frames from TeamBattleClient.OnBattleFrame reach
 * OnFrame. On a participant they are appended to _queue, and the QueueLoop coroutine drains them
 * one at a time into per-type handler coroutines that play effects and apply damage, heals, buffs,
 * deaths, state reconciliation and the end-of-battle rewards. Entry runs from the setup JSON
 * through TryEnterFromSetup, retried by RetryEnterTick or deferred through DeferredReentryTick,
 * then GameManager.OnBattleForEnemyGroup, and then StartQueue. Own-unit commands leave through
 * TryUploadCommand, inside a lockstep window that cmdOpen opens and cmdClose or a turn frame
 * closes. All state is static and shared, and ResetParticipantState, OnLocalAbort and
 * PurgeForHostTakeover each clear a different subset of it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TorsaVia;
using YooAsset;

/// <summary>
/// 远程对端的参战端逻辑。按消息类型分发；驱动指令窗口、表演动画并回报结果。
/// public API：EnsureSubscribe（InBattle 尾部调，订阅帧事件）
///             TryUploadCommand（BattleManager 指令生成处调，参战端把指令上传）
///             Update（无；实际由订阅 OnBattleFrame 推动协程，本类维护一个轻量执行队列）
/// </summary>
public static class TeamBattleRemote
{
    /// <summary>
    /// Makes EnsureSubscribe attach OnFrame to OnBattleFrame at most once. Nothing in this class
    /// sets it back to false, so the handler stays attached for the rest of the process.
    /// </summary>
    static bool _subscribed;

    /// <summary>
    /// Records an act frame whose targets could not be resolved, so that the next damage frame from
    /// the same attacker can play the hit part of the animation against the real target. An empty
    /// who is ignored. A second entry with the same who and key is not added. FirstHit starts true
    /// so that the first matching damage frame plays the opening hit.
    /// </summary>
    static void PushFxPending(string who, string key, string obj, int hole)
    {
        if (string.IsNullOrEmpty(who)) return;
        for (var i = _fxPendings.Count - 1; i >= 0; i--)
            if (_fxPendings[i].Who == who && _fxPendings[i].Key == key)
                return;
        // After adding, the list is trimmed from the front, so only the 24 newest entries survive
        // and the oldest pending hit is dropped first.
        _fxPendings.Add(new FxPending { Who = who, Key = key, Obj = obj, Hole = hole, FirstHit = true });
        while (_fxPendings.Count > 24) _fxPendings.RemoveAt(0);
    }

    /// <summary>
    /// Returns the oldest pending entry for who, or null. An ordinary entry is removed on its first
    /// use. A hit-driven entry stays in the list while HitsLeft is still positive after the
    /// decrement. Example: HitsLeft 3 gives 2 (kept), then 1 (kept), then 0 (removed). All three
    /// calls return the same object.
    /// </summary>
    static FxPending TakeFxPending(string who)
    {
        if (string.IsNullOrEmpty(who)) return null;
        for (var i = 0; i < _fxPendings.Count; i++)
        {
            if (_fxPendings[i].Who != who) continue;
            var p = _fxPendings[i];
            // The decrement runs before the check, so an entry created with HitsLeft 1 is removed
            // on its first damage frame.
            if (p.HitDriven)
            {
                p.HitsLeft--;
                if (p.HitsLeft > 0) return p;
            }
            _fxPendings.RemoveAt(i);
            return p;
        }
        return null;
    }

    /// <summary>
    /// Called from TakeOverAsHost and ResetParticipantState, so pending hit tails never carry over
    /// into another battle or role.
    /// </summary>
    static void ClearFxPendings() => _fxPendings.Clear();

    // ── 追赶倍速（A-2.5 · RuntimeTuning 可关）·纯算法 ──
    internal static float ComputePresentationSpeed(bool catchUpEnabled, int depth, int warnDepth, float speed)
    {
        // Catch-up only starts once the backlog reaches max(2, warnDepth), and the result is
        // clamped to 1..4. Example: warnDepth 0 and depth 5 with speed 6 gives 4. Depth 1 gives 1
        // whatever the speed. A speed of 0.5 gives 1.
        if (!catchUpEnabled) return 1f;
        if (depth < Mathf.Max(2, warnDepth)) return 1f;
        return Mathf.Clamp(speed, 1f, 4f);
    }

    /// <summary>
    /// The current playback multiplier. QueueLoop sets it before each frame and resets it to 1 when
    /// the queue is empty. It is copied into BattleFxReplay.PresentationSpeed, and ScaledWait
    /// divides its waits by it.
    /// </summary>
    internal static float PresentationSpeed { get; private set; } = 1f;

    // ── 回放状态 ──
    static bool _setupPending;          // 收到 setup，等 Game 就绪
    /// <summary>
    /// FIFO of inbound frames. EnqueueFrame appends. QueueLoop removes from index 0, the batch
    /// handlers pull further matching entries straight off the front, MergeEquivalent removes older
    /// snapshots, and DropUnplayedActionFrames removes act frames.
    /// </summary>
    static readonly List<FrameEntry> _queue = new List<FrameEntry>();
    /// <summary>
    /// Set by a yourTurn act frame. TryUploadCommand accepts an upload outside a lockstep window
    /// only while this is true and _myTurnWho matches the unit.
    /// </summary>
    static bool _waitingMyTurn;         // 等本地指令窗口
    static string _myTurnWho = "";      // 当前轮到哪个单位的 who（show_command 也匹配）
    // ── t53 锁步指令窗 ──
    //    主机 `cmdOpen`：开一个本地"整队指令窗"，然后
    //    **本机每个单位依次走完原版选招菜单**，全打完一次性上报 ⇒ 主机收齐开打。
    //    只对**玩家控制**的单位发菜单。
    //    进度上报：`cmdProgress`（本机已交几个 / 本机共几个）。
    static bool _cmdWindowOpen;
    /// <summary>
    /// Who strings of this account's units that have submitted in the current lockstep window. Its
    /// count is reported as own progress, and IsLockstepTurn uses it to refuse a second submission.
    /// </summary>
    static readonly HashSet<string> _myCmdDone = new HashSet<string>();
    /// <summary>
    /// Re-entry guard for AdvanceOwnCommandMenu. The auto-fill loop there calls AutoConfirm. That
    /// loop only makes progress if the call reaches TryUploadCommand, the only place here that adds
    /// to _myCmdDone, and TryUploadCommand calls back into AdvanceOwnCommandMenu. The guard makes
    /// that inner call return at once.
    /// </summary>
    static bool _advancingOwnMenu;

    // ── t53 悔棋的取消上传：按上传顺序记下本机已交的 who ──
    static readonly List<string> _myCmdOrder = new List<string>();

    /// <summary>
    /// Pipe-separated entries in the form id@legendLevel@hpMax from the latest setup, kept so a
    /// re-sent setup can be compared by SameEnemyRoster.
    /// </summary>
    static string _enemies = "";        // 最近一次的敌群 who 列表
    /// <summary>
    /// Pipe-separated x,y pairs, matched to _enemies by index.
    /// </summary>
    static string _enemyPos = "";       // 最近一次的敌群坐标（与 who 列表配对）
    /// <summary>
    /// Read-only view of _enemies for other classes.
    /// </summary>
    public static string EnemiesList => _enemies;

    /// <summary>最近一次 setup 带来的敌群坐标（与 EnemiesList 配对）。
    /// 空串 = 这场 setup 没带坐标。</summary>
    public static string RequestedEnemyPos => _enemyPos;

    /// <summary>
    /// Current backlog, counting frames not yet dequeued. It does not include a batch already
    /// pulled into a handler.
    /// </summary>
    public static int QueueDepth => _queue.Count;

    /// <summary>回放队列出队前调用 ⇒ 打点"这一轮主机发来过新东西"（队列排空时据此报"播完了"）。</summary>
    static void NoteDequeued() => _playedSinceReport = true;

    /// <summary>
    /// Room id of the setup parked for deferred re-entry. It is 0 whenever _reentrySetupJson has
    /// been consumed, timed out or cleared.
    /// </summary>
    internal static long DeferredReentryRoomId { get; private set; }

    /// <summary>本机正在镜像的主机房号（入场成功后=CurrentRoomId）。
    /// 收到另一场的 setup 时用来区分"重发"与"进下一场"。0=没在镜像任何房间。</summary>
    internal static long MirrorRoomId { get; private set; }

    /// <summary>本场结局是否已抵达（入队即算 —— 队里还堆着上一场的动画时，
    /// 胜负已经是注定的，那时跨场切换仍该与主机同步断电）。
    /// 注意与 TeamBattleClient.EndFrameSeen 的区别：那个是"本客户端收没收到过 TEnd"
    /// 的永久布尔，用来放行下一场主机基线，**不能**拿来反映本场进行状态。</summary>
    internal static bool EndFlowStarted => _endSeen;

    // 结局是否胜利（发奖用），_endSeen 仍表示"结局已抵达"（跨场切换用）。
    static bool _endSeen;
    /// <summary>
    /// Win flag of the latest end frame. It is set when the end frame is enqueued and again when
    /// HandleEnd plays it.
    /// </summary>
    static bool _lastEndWin;
    internal static bool LastEndWasWin => _lastEndWin;

    /// <summary>
    /// Drop messages shown after a win. OnFrame creates an empty list when a winning end frame
    /// arrives, unless the enemy group is a solo-chapter group in online mode. HandleEnd runs the
    /// server settlement only while this is still null, and otherwise just appends the local drops.
    /// </summary>
    static List<string> _dropMsgs;

    // ── 入场取消（隔场帧 / 敌群等待超时）→ 退回本地战斗 ──
    static bool _entryCancelled;

    /// <summary>
    /// True after CancelEntry until the next StartQueue, OnLocalAbort, PurgeForHostTakeover or
    /// reset. ShouldMirrorEnter also reports true in that state.
    /// </summary>
    internal static bool IsEntryCancelled => _entryCancelled;

    /// <summary>进了 BattleManager、抢到 19001 接管回放后置真 —— 取消的分水岭。
    /// true 之后 TryEnterFromSetup/RetryEnterTick 在任何条件下都不再推进入场。</summary>
    static bool _entryCommitted;

    /// <summary>
    /// True while a setup waits to be entered or an entry was committed but the queue has not
    /// started. It is one of the inputs to ShouldCancelEntry.
    /// </summary>
    static bool EntryPending => _setupPending || _entryCommitted;

    // ── 播完回执 / 跨场让位 / 敌群等待 ──
    static Vector3 _battlePos;
    /// <summary>
    /// Set when entry records the player position. HandleEnd puts the player back at _battlePos
    /// only if this is set.
    /// </summary>
    static bool _hasBattlePos;
    /// <summary>
    /// Set whenever a frame is dequeued. When QueueLoop finds the queue empty with this set, it
    /// sends one playback-done report and clears the flag.
    /// </summary>
    static bool _playedSinceReport;
    /// <summary>
    /// While pending, QueueLoop resends playback-done for _playbackDoneRetrySeq at the interval
    /// below. EnqueueFrame cancels it once a frame with a higher seq arrives.
    /// </summary>
    static bool _playbackDoneRetryPending;
    static int _playbackDoneRetrySeq;
    static float _playbackDoneRetryAt;
    /// <summary>
    /// Seconds of unscaled time between resends of the same playback-done sequence.
    /// </summary>
    const float PlaybackDoneRetryIntervalSec = 4f;
    /// <summary>
    /// Setup JSON parked while the old battle scene unloads, consumed by DeferredReentryTick. Null
    /// means nothing is parked.
    /// </summary>
    static string _reentrySetupJson;
    static float _reentryAt;
    /// <summary>
    /// Measured with realtimeSinceStartup from _reentryAt. After this limit the parked setup is
    /// thrown away.
    /// </summary>
    const float ReentryWaitLimitSec = 30f;
    /// <summary>
    /// Measured with unscaled time from _enemyGroupWaitAt. When no enemy group can be found or
    /// built for this long, entry gives up.
    /// </summary>
    const int EnemyGroupWaitLimitSec = 10;
    static float _enemyGroupWaitAt;
    static int _enemyGroupWaitTries;
    /// <summary>
    /// Auto-close delay passed to every OpenAuto message in the mirror handlers.
    /// </summary>
    const float MirrorMsgAutoCloseSec = 2.5f;
    /// <summary>
    /// Counts frames on which the world was not ready. Only every 120th attempt is logged, starting
    /// with the first.
    /// </summary>
    static int _worldNotReadyLog;
    /// <summary>
    /// Unscaled time at which a world-boss setup began waiting for WorldBossBattle to become
    /// active. 0 means no wait is running.
    /// </summary>
    static float _worldBossSetupWaitAt;
    /// <summary>
    /// Damage frames with the same batch id are gathered until 0.5 s pass with no new one, or 2 s
    /// since the first. Example: frames at 0, 0.3 and 0.7 s close the batch at 1.2 s.
    /// </summary>
    const float BatchGatherQuietSec = 0.5f;
    const float BatchGatherCapSec = 2f;
    /// <summary>
    /// Death frames use a shorter window of 0.25 s of quiet or 0.8 s in total, so one wave of
    /// deaths plays together.
    /// </summary>
    const float DeadGatherQuietSec = 0.25f;
    const float DeadGatherCapSec = 0.8f;

    /// <summary>
    /// Cancel only if replay has not started, an entry is pending or committed, and the caller
    /// reports an end or abort. Example: with the queue already running, an end frame is queued
    /// normally instead of cancelling.
    /// </summary>
    internal static bool ShouldCancelEntry(bool queueRunning, bool entryPending, bool endOrAbort)
        => !queueRunning && entryPending && endOrAbort;

    /// <summary>
    /// The give-up check is inclusive. Waiting exactly the limit gives up.
    /// </summary>
    internal static bool ShouldGiveUpEnemyGroupWait(float waited, float limit) => waited >= limit;

    /// <summary>
    /// Returns the first list entry that has a non-null enemyGroup. Null config, null list or no
    /// usable entry all return null.
    /// </summary>
    static GameObject PickUsableEnemyGroup(AreaConfig ac)
    {
        if (ac == null || ac.enemyGroupList == null) return null;
        foreach (var entry in ac.enemyGroupList)
            if (entry != null && entry.enemyGroup != null)
                return entry.enemyGroup;
        return null;
    }

    /// <summary>
    /// Same filter as PickUsableEnemyGroup but counts the matches. It is used only for the
    /// diagnostics logged when entry gives up.
    /// </summary>
    static int CountUsableEnemyGroups(AreaConfig ac)
    {
        var count = 0;
        if (ac != null && ac.enemyGroupList != null)
            foreach (var entry in ac.enemyGroupList)
                if (entry != null && entry.enemyGroup != null)
                    count++;
        return count;
    }

    /// <summary>本图没有敌群对象时，按主机清单（id@变异等级@血量上限，坐标 x,y）组装通用敌群容器。</summary>
    static GameObject BuildMirrorEnemyGroup(SetupPayload payload)
    {
        // Builds a generic enemy container from the host roster. Example: enemies "a@2@300|b" with
        // enemyPos "1.5,2|3,4" gives unit a with legend 2 and hpMax 300 at (1.5,2), and unit b
        // with legend 0 and hpMax 0 at (3,4). Any exception returns null.
        try
        {
            var enemies = payload != null ? payload.enemies : null;
            if (string.IsNullOrEmpty(enemies)) return null;
            var spec = BattleSpec.New();
            spec.isBoss = payload.isBoss > 0;
            var ids = enemies.Split('|');
            // Positions pair with ids by index. A missing or malformed pair leaves the unit's
            // default x and y.
            var positions = string.IsNullOrEmpty(payload.enemyPos) ? null : payload.enemyPos.Split('|');
            for (var i = 0; i < ids.Length; i++)
            {
                var parts = ids[i].Split('@');
                // Empty id segments, such as the middle of "a||b", are skipped and add no unit.
                if (parts.Length == 0 || string.IsNullOrEmpty(parts[0])) continue;
                var unit = new BattleSpecUnit
                {
                    enemyId = parts[0],
                    legendLevel = parts.Length > 1 && int.TryParse(parts[1], out var lv) ? lv : 0,
                    hpMax = parts.Length > 2 && int.TryParse(parts[2], out var hp) ? hp : 0,
                };
                if (positions != null && i < positions.Length)
                {
                    var xy = positions[i].Split(',');
                    // Parsed with the invariant culture so that "1.5" reads the same whatever the
                    // device locale.
                    if (xy.Length == 2 && float.TryParse(xy[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var x) && float.TryParse(xy[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var y))
                    {
                        unit.x = x;
                        unit.y = y;
                    }
                }
                spec.units.Add(unit);
            }
            // A roster that yields no units returns null, which sends the caller into its timed
            // retry and give-up path.
            if (spec.units.Count == 0) return null;
            var group = RuntimeEnemyGroup.Build(spec);
            if (group != null)
                Debug.Log($"[TeamBattle] 参战端通用敌群容器已组装（本图无敌群对象，按主机清单 {spec.units.Count} 只）→ 敌人入场后由 RebuildEnemies 按主机数据替换");
            return group;
        }
        catch (System.Exception ex)
        {
            Debug.LogWarning($"[TeamBattle] 参战端组装通用敌群容器失败（交给 A-1 的有序退出）：{ex.Message}");
            return null;
        }
    }

    /// <summary>
    /// Idempotent. Later calls do nothing, so OnFrame never runs twice for the same frame.
    /// </summary>
    public static void EnsureSubscribe()
    {
        if (_subscribed) return;
        _subscribed = true;
        TeamBattleClient.OnBattleFrame += OnFrame;
    }

    /// <summary>
    /// Polled entry driver. It first cancels a pending or committed entry when an abort is pending
    /// and the queue has not started. Otherwise it retries TryEnterFromSetup while a setup is
    /// pending.
    /// </summary>
    public static void RetryEnterTick()
    {
        if (ShouldCancelEntry(_queueRunning, EntryPending, TeamBattleClient.HasAbortPending))
        {
            CancelEntry(-1, "", "入场前收到退战/房间解散（9402 action2 → HasAbortPending）");
            return;
        }
        if (_setupPending) TryEnterFromSetup();
    }

    /// <summary>
    /// Passes endOrAbort as true, so it cancels whenever an entry is pending or committed and
    /// replay has not started. Otherwise it does nothing.
    /// </summary>
    internal static void CancelPendingEntryIfAny(string reason)
    {
        if (!ShouldCancelEntry(_queueRunning, EntryPending, true)) return;
        CancelEntry(-1, "", reason);
    }

    /// <summary>
    /// True once this client committed to a mirror entry, or cancelled one.
    /// </summary>
    internal static bool ShouldMirrorEnter() => _entryCommitted || _entryCancelled;

    /// <summary>
    /// Leaves everything alone unless remote sync is on, the queue runs or an entry is committed.
    /// It clears the queue, turn and lockstep state, the mirror room, the end flags and the remote
    /// setup, and turns remote sync off. The parked re-entry setup, the pending hits and the cost
    /// dedup set are not touched.
    /// </summary>
    internal static void OnLocalAbort()
    {
        if (!TeamBattleClient.RemoteSyncMode && !_queueRunning && !_entryCommitted) return;
        _queue.Clear();
        _queueRunning = false;
        _entryCommitted = false;
        _entryCancelled = false;
        _setupPending = false;
        _waitingMyTurn = false;
        _myTurnWho = "";
        ClearLockstepWindow();
        MirrorRoomId = 0;
        _endSeen = false;
        _lastEndWin = false;
        _dropMsgs = null;
        TeamBattleClient.ClearRemoteSetup();
        TeamBattleClient.RemoteSyncMode = false;
    }

    /// <summary>
    /// True while a setup is parked for re-entry.
    /// </summary>
    internal static bool HasDeferredReentry => !string.IsNullOrEmpty(_reentrySetupJson);

    /// <summary>
    /// Does nothing when no setup is parked, so the log line appears only when something is
    /// actually discarded.
    /// </summary>
    internal static void ClearDeferredReentry(string why)
    {
        if (string.IsNullOrEmpty(_reentrySetupJson)) return;
        Debug.Log($"[TeamBattle] 跨场让位的暂存 setup 作废（{why}）");
        _reentrySetupJson = null;
        _reentryAt = 0f;
        DeferredReentryRoomId = 0;
    }

    /// <summary>
    /// Clears participant replay state before this client becomes the host, including any parked
    /// re-entry. Unlike OnLocalAbort it leaves RemoteSyncMode unchanged.
    /// </summary>
    internal static void PurgeForHostTakeover()
    {
        _queue.Clear();
        _queueRunning = false;
        _entryCommitted = false;
        _entryCancelled = false;
        _setupPending = false;
        MirrorRoomId = 0;
        _waitingMyTurn = false;
        _myTurnWho = "";
        ClearLockstepWindow();
        _endSeen = false;
        _lastEndWin = false;
        _dropMsgs = null;
        ClearDeferredReentry("本机已接管为权威方（不再赶往新场）");
        TeamBattleClient.ClearRemoteSetup();
        Debug.Log("[TeamBattle] t52-2：接管前参战端态已大扫除（队列/镜像房号/让位暂存/结算位）");
    }

    /// <summary>
    /// Polled. It consumes the parked setup once the old battle is over and GameManager reports the
    /// battle scene idle. The fields are cleared before RestoreRemoteSetup, so each parked setup is
    /// entered at most once.
    /// </summary>
    public static void DeferredReentryTick()
    {
        if (string.IsNullOrEmpty(_reentrySetupJson)) return;
        // Times out on real time since parking, so a paused game or a time scale of 0 does not
        // stretch the 30 s limit.
        if (Time.realtimeSinceStartup - _reentryAt > ReentryWaitLimitSec)
        {
            Debug.LogWarning($"[TeamBattle] 跨场让位等旧场景卸载超时（>{ReentryWaitLimitSec}s）→ 暂存 setup 作废，玩家需重新遇敌/受邀");
            _reentrySetupJson = null;
            DeferredReentryRoomId = 0;
            return;
        }
        // Still inside the old battle. It keeps waiting, and the timeout check above still runs
        // each tick.
        if (TeamBattleClient.InBattleNow) return;
        var gm = GameManager.GetInstance();
        if (gm == null || gm.BattleSceneBusy()) return;
        var json = _reentrySetupJson;
        _reentrySetupJson = null;
        _reentryAt = 0f;
        DeferredReentryRoomId = 0;
        Debug.Log("[TeamBattle] 旧战斗场景已收尾 → 消费暂存 setup，进入队友的新场");
        TeamBattleClient.RestoreRemoteSetup(json);
        EnterFromSetup();
    }

    /// <summary>
    /// Abandons the current entry. type below 0 means an abort rather than a frame type. It logs
    /// diagnostics, resets all participant state and then picks one of three exits: abort the
    /// running battle, mark an abort for a scene still loading, or cancel an entry that never
    /// loaded.
    /// </summary>
    static void CancelEntry(int type, string who, string reason, string playerTip = null)
    {
        // Shows how long the enemy-group wait had been running. It is 0 when no wait was started.
        var waited = _enemyGroupWaitAt > 0f ? Time.unscaledTime - _enemyGroupWaitAt : 0f;
        // playerTip overrides the default message shown to the player. The log tags the tip only
        // when one was passed.
        var tip = string.IsNullOrEmpty(playerTip) ? "队友那场已经打完了，本次不用入场" : playerTip;
        Debug.LogWarning("[TeamBattle] 取消本次入场：原因=" + reason
            + " type=" + (type < 0 ? "退战/解散(9402)" : type.ToString())
            + " who=" + (string.IsNullOrEmpty(who) ? "(空)" : who)
            + " InBattleNow=" + TeamBattleClient.InBattleNow
            + " 队列已启动=" + _queueRunning
            + " 待入场=" + EntryPending
            + " 队列长度=" + _queue.Count
            + " 敌群等待=" + waited.ToString("0.0") + "s/" + EnemyGroupWaitLimitSec + "s → 本次不再入场（不加载场景、不退场景）"
            + (playerTip != null ? "〔玩家提示：" + tip + "〕" : ""));
        // Captured first because ResetParticipantState clears _entryCommitted.
        var committed = _entryCommitted;
        ResetParticipantState();
        // Set after the reset, which would otherwise clear it. It stays true until the next queue
        // start or reset.
        _entryCancelled = true;
        _queueRunning = false;
        if (TeamBattleClient.InBattleNow || committed)
        {
            // The reset turned remote sync off. It is switched back on so that a battle scene
            // already running or still loading stays in replay mode rather than starting a local
            // battle loop.
            TeamBattleClient.RemoteSyncMode = true;
            if (TeamBattleClient.InBattleNow)
            {
                TeamBattleClient.RequestAbort(0, tip);
                return;
            }
            TeamBattleClient.NoteAbortWhenEntered(tip);
            Debug.LogWarning("[TeamBattle] 取消入场：入场已提交但 Battle 场景仍在加载中 ⇒ 保持回放模式、不启动事件队列（不再入场、也不退回本地战斗），进场即走延迟退战收尾");
            return;
        }
        TeamBattleClient.CancelPendingEntry(tip);
    }

    /// <summary>
    /// Returns false when nothing was entered, so the caller can handle the no-join case itself.
    /// Returns true when this method handled it, either by cancelling or by deliberately ignoring
    /// it because the end flow has already started.
    /// </summary>
    internal static bool CancelCommittedEntryOnNoJoin(string reason)
    {
        if (!(TeamBattleClient.InBattleNow || _entryCommitted)) return false;
        if (EndFlowStarted)
        {
            Debug.LogWarning($"[TeamBattle] t51-2：本场结算已在走 → 忽略 TNoJoin（{reason}），让结算演出播完再收尾");
            return true;
        }
        var tip = string.IsNullOrEmpty(reason) ? "没能进入队友的战斗" : reason;
        CancelEntry(-1, "", tip, tip);
        return true;
    }

    /// <summary>两份敌群名单是否同一批（只比 id 顺序与坐标，不比血量/等级/词条）。</summary>
    static bool SameEnemyRoster(string idsA, string posA, string idsB, string posB)
    {
        try
        {
            if (string.IsNullOrEmpty(idsA) || string.IsNullOrEmpty(idsB)) return false;
            var listA = idsA.Split('|');
            var listB = idsB.Split('|');
            if (listA.Length != listB.Length) return false;
            for (var i = 0; i < listA.Length; i++)
                if (listA[i].Split('@')[0] != listB[i].Split('@')[0]) return false;
            if (!string.IsNullOrEmpty(posA) && !string.IsNullOrEmpty(posB))
            {
                var pa = posA.Split('|');
                var pb = posB.Split('|');
                if (pa.Length != pb.Length) return false;
                for (var i = 0; i < pa.Length; i++)
                    if (pa[i] != pb[i]) return false;
            }
            return true;
        }
        catch { return false; }
    }

    /// <summary>
    /// Clears both the wait start time and the attempt counter, so the next failure starts a fresh
    /// 10 s window.
    /// </summary>
    static void ResetEnemyGroupWait()
    {
        _enemyGroupWaitAt = 0f;
        _enemyGroupWaitTries = 0;
    }

    /// <summary>
    /// Logs each distinct where and reason pair once until ResetParticipantState clears the set.
    /// The type and who are not part of the key, so later drops for other units with the same
    /// reason stay silent.
    /// </summary>
    internal static void WarnDrop(string where, int type, string who, string reason)
    {
        if (!_dropWarned.Add(where + "|" + reason)) return;
        Debug.LogWarning($"[TeamBattle][丢弃] {where} type={type} who={(string.IsNullOrEmpty(who) ? "(空)" : who)} 原因={reason} → 该帧不播（把这行发给开发即可定位）");
    }

    /// <summary>
    /// Lets callers clear the host-side received-command set outside a type 3 frame.
    /// </summary>
    public static void ClearCmdDedup() => _cmdDoneWho.Clear();

    /// <summary>
    /// Does nothing without a stored setup. Otherwise it marks the setup pending and tries right
    /// away, and failures are retried by RetryEnterTick and OnFrame.
    /// </summary>
    public static void EnterFromSetup()
    {
        if (string.IsNullOrEmpty(TeamBattleClient.RemoteSetupJson)) return;
        _setupPending = true;
        TryEnterFromSetup();
    }

    /// <summary>
    /// The world counts as ready when the active scene is SceneID.Game, compared without case, or
    /// when a scene named SceneID.Game, or one literally named Game, is loaded.
    /// </summary>
    public static bool IsWorldReady()
    {
        var active = UnityEngine.SceneManagement.SceneManager.GetActiveScene();
        if (!string.IsNullOrEmpty(active.name) && string.Equals(active.name, SceneID.Game, System.StringComparison.OrdinalIgnoreCase)) return true;
        var byId = UnityEngine.SceneManagement.SceneManager.GetSceneByName(SceneID.Game);
        if (byId.IsValid() && byId.isLoaded) return true;
        var byName = UnityEngine.SceneManagement.SceneManager.GetSceneByName("Game");
        return byName.IsValid() && byName.isLoaded;
    }

    /// <summary>本机整队依次走完出招菜单后上报的进度：已交几个 / 本机可操作的单位共几个。</summary>
    static void ReportOwnCmdProgress(BattleManager bm) => bm.SetMineCmdProgress(_myCmdDone.Count, bm.CountSelfCommandUnits());

    /// <summary>本机整队依次走完出招菜单（原版"退席不丢"表现） —— 只动玩家单位。</summary>
    static void AdvanceOwnCommandMenu(BattleManager bm)
    {
        // A nested call made while the outer call is still running returns here. The outer call
        // goes on to report progress and open the next menu itself.
        if (_advancingOwnMenu)
        {
            Debug.LogWarning("[TeamBattle][菜单] 推进本机出招菜单被**重入闸挡掉**（advancing=true） ⇒ 这一次不会开菜单（若外面那次也没开 ⇒ 玩家看到\"界面消失\"）");
            return;
        }
        _advancingOwnMenu = true;
        try
        {
            // 超时托管 → 托管补招（循环直到补齐）⇒ 清空回合就直接切托管播报，不沉默
            if (bm.AutoRestOfPhase)
            {
                // Upper bound on auto-fill rounds of already done plus own units plus 2. Example:
                // 1 done and 3 own units allow at most 6 rounds. The loop also stops early when no
                // unit is left or a round adds nothing.
                var guard = _myCmdDone.Count + bm.CountSelfCommandUnits() + 2;
                while (guard-- > 0)
                {
                    var ab = bm.GetSelfBattlerThatNoCommand();
                    if (ab == null) break;
                    var before = _myCmdDone.Count;
                    bm.AutoConfirm(ab);
                    if (_myCmdDone.Count == before) break; // 防死循环：没补上任何一个
                }
                Debug.Log($"[TeamBattle][菜单] 超时托管补招完成，已交 {_myCmdDone.Count} 位");
            }
            // Reported after any auto-fill, so the count already includes the units filled
            // automatically.
            ReportOwnCmdProgress(bm);

            // No own unit without a command means this account's whole team is done. The client
            // switches to waiting for the others and opens no menu.
            var next = bm.GetSelfBattlerThatNoCommand();
            if (next == null)
            {
                Debug.Log("[TeamBattle][菜单] 本机整队已交完 ⇒ 切\"等待队友下达指令\"（不开菜单，这是正常的）");
                bm.BeginWaitRemotePhase();
                return;
            }
            var panel = BattleMsgPanel.GetInstance();
            // The message panel is closed before the menu opens so the two do not show at once.
            if (panel != null) panel.Close();      // 关掉"XX 正在思考…"，让菜单干净地出来
            var menu = BattleMenuPanel.GetInstance();
            if (menu == null)
            {
                Debug.LogWarning($"[TeamBattle][菜单] **拿不到 BattleMenuPanel** ⇒ 菜单开不出来（下一位={TeamBattleClient.WhoOf(next)}）");
                return;
            }
            Debug.Log($"[TeamBattle][菜单] 打开出招菜单：下一位={TeamBattleClient.WhoOf(next)}");
            // The menu opens for the next own unit without a command, and the idle timer starts
            // for that same unit.
            menu.Active(next);
            bm.StartIdleTimer(next);
        }
        catch (System.Exception ex)
        {
            // Exceptions are logged and swallowed. The finally block always releases the re-entry
            // guard, so a failure cannot leave later menus blocked.
            Debug.LogWarning($"[TeamBattle] 锁步窗口推进本机菜单异常（已忽略，交给窗口超时托管）：{ex.Message}");
        }
        finally { _advancingOwnMenu = false; }
    }

    /// <summary>
    /// The part of who before the first ':' must equal this session's AccountId. Example: "123:2"
    /// is this account's when AccountId is 123. An empty who, one without ':', or one that starts
    /// with ':' returns false.
    /// </summary>
    static bool IsSelfWho(string who)
    {
        if (string.IsNullOrEmpty(who)) return false;
        var i = who.IndexOf(':');
        if (i <= 0) return false;
        return who.Substring(0, i) == TorsaVia.NetSession.AccountId.ToString();
    }

    /// <summary>
    /// Clears both the host-side received set and the participant lockstep window.
    /// </summary>
    internal static void ResetWorldBossCommandWindow()
    {
        _cmdDoneWho.Clear();
        ClearLockstepWindow();
    }

    /// <summary>
    /// Entry state machine for a pending setup. Each early return that keeps _setupPending true is
    /// retried on a later tick. Order: parse, world-boss gates, note for resend, host
    /// short-circuit, already-in-battle refresh or re-entry, world readiness, find or build an
    /// enemy group, then commit and load.
    /// </summary>
    static void TryEnterFromSetup()
    {
        if (!_setupPending) return;
        var json = TeamBattleClient.RemoteSetupJson;
        if (string.IsNullOrEmpty(json)) return;
        SetupPayload payload = null;
        // A parse failure or an empty roster returns with _setupPending still true, so the same
        // setup is retried every tick.
        try { payload = JsonUtility.FromJson<SetupPayload>(json); } catch { }
        if (payload == null || (string.IsNullOrEmpty(payload.enemyPrefab) && string.IsNullOrEmpty(payload.enemies))) return;
        // A prefab named with the WorldBoss_ prefix marks a world-boss setup. It may only be
        // entered once WorldBossBattle is active.
        var worldBoss = !string.IsNullOrEmpty(payload.enemyPrefab) && payload.enemyPrefab.StartsWith("WorldBoss_", System.StringComparison.Ordinal);
        if (worldBoss && !TorsaVia.WorldBoss.WorldBossBattle.Active)
        {
            // 不做任何本地推断：缺少组队挑战协议时，参战端不能凭空猜 BOSS。
            // 其他战斗类型不受此守门影响。
            if (_worldBossSetupWaitAt <= 0f) _worldBossSetupWaitAt = Time.unscaledTime;
            // Waits up to 10 s of unscaled time for the world-boss state, then cancels the entry
            // with a message for the player.
            if (Time.unscaledTime - _worldBossSetupWaitAt >= 10f)
            {
                _worldBossSetupWaitAt = 0f;
                CancelEntry(-1, "", "世界BOSS挑战通知未到，请更新客户端后重试");
            }
            return;
        }
        // Reaching this point means the world-boss gate passed, so its wait timer is cleared.
        _worldBossSetupWaitAt = 0f;
        // With a world-boss session active, the prefab must be WorldBoss_ followed by that
        // session's id. Any other setup is cancelled.
        if (TorsaVia.WorldBoss.WorldBossBattle.Active && (!worldBoss || payload.enemyPrefab != "WorldBoss_" + TorsaVia.WorldBoss.WorldBossBattle.Ledger.SessionId))
        {
            CancelEntry(-1, "", "挑战会话不一致，无法加入本场战斗");
            return;
        }
        // Done before the host check, so the host also records the setup it may need to re-send.
        TeamBattleClient.NoteRemoteSetupForResend(payload.enemyPrefab, payload.isBoss, payload.enemies, payload.enemyPos);
        // BattleParam.isBoss is set even when the setup is only digested or refreshed. It is set
        // again at commit.
        BattleParam.isBoss = payload.isBoss > 0;
        // 单人章节（EG_SOLU_）之外的战斗才走服务器掉落流程。
        if (!payload.enemyPrefab.StartsWith("EG_SOLU_", System.StringComparison.Ordinal))
            ServerBattleDropClient.EnsureRun(payload.enemyPrefab, payload.enemies);

        // t52-2：本机已是**权威主机** ⇒ 这份 setup 只消化、不按回放入场。
        if (TeamBattleClient.IsHostMode)
        {
            // A host consumes the setup, clearing pending so it is not retried, but never enters
            // it as a replay.
            _setupPending = false;
            Debug.Log($"[TeamBattle] t52-2：本机已是权威主机 → 这份 setup 只消化不入场（不降级为回放入场）");
            return;
        }
        // Handles a setup that arrives while a battle scene is running or still loading. A
        // different room parks it for re-entry. The same room refreshes data in place.
        if (TeamBattleClient.InBattleNow || (GameManager.GetInstance() != null && GameManager.GetInstance().BattleSceneBusy()))
        {
            // CurrentRoomId against MirrorRoomId decides the branch. Example: mirroring 100 and
            // receiving 101 parks the setup. Receiving 100 again, or room 0, only refreshes.
            var incomingRoom = TeamBattleClient.CurrentRoomId;
            // 同一房间 = 服务器重发 setup（防丢首包）⇒ 维持"已在战斗中"分支（只刷元数据）。
            // 另一个房间号 = 队友进了**下一场** ⇒ 必须让出 Battle 场景：
            //   先设延后入场（暂存 setup、停循环），再让**旧场景卸载**；等世界就绪再消费暂存的 setup，
            //   走全新的接管流程（见 DeferredReentryTick）。
            if (incomingRoom != 0 && MirrorRoomId != incomingRoom && string.IsNullOrEmpty(_reentrySetupJson) && !TeamBattleClient.IsHostMode)
            {
                // Parks the setup and stops retrying. DeferredReentryTick enters it after the
                // current battle has been aborted and its scene has cleared.
                Debug.LogWarning($"[TeamBattle] 收到**另一场**的 setup（本机镜像场景房间={MirrorRoomId}，新场房间={incomingRoom}）→ 先收尾在进行的那场，再进入队友的新场");
                _reentrySetupJson = TeamBattleClient.RemoteSetupJson;   // 补到时暂存的那份（远端已组好）
                _reentryAt = Time.realtimeSinceStartup;
                DeferredReentryRoomId = incomingRoom;
                _setupPending = false;
                // The tip notes that the previous rewards have already been granted when an end
                // frame had arrived for the old battle.
                TeamBattleClient.AbortLocalBattleForReentry(incomingRoom, $"队友开始了新的一战，正在赶往他的战场…{(_endSeen ? "（上一场奖励已入账）" : "")}");
                return;
            }
            // Same room: no new entry is made. The roster and turn are refreshed from the re-sent
            // setup.
            _setupPending = false;
            // ――――――――――――――― Battle 场景已加载 / 正在加载 ―――――――――――――――
            // 重登录 / 断线重连时队伍状态可能发生变化 ⇒ 权威来自**重连时重发的 setup**，
            // 这里必须**刷新**状态（不能直接 return，否则重连端会卡在陈旧的敌群/回合上）
            var oldEnemies = _enemies;
            var oldEnemyPos = _enemyPos;
            // Any change in the text counts, so a stat-only difference also sets this. If
            // SameEnemyRoster says the ids and positions match, only metadata is refreshed. A
            // rebuild happens when the roster differs or RefreshMirrorEnemyMeta returns false.
            var enemyListChanged = !string.IsNullOrEmpty(payload.enemies) && payload.enemies != _enemies;
            var sameRosterResend = !string.IsNullOrEmpty(payload.enemies) && SameEnemyRoster(oldEnemies, oldEnemyPos, payload.enemies, payload.enemyPos);
            if (!string.IsNullOrEmpty(payload.enemies)) _enemies = payload.enemies;
            if (!string.IsNullOrEmpty(payload.enemyPos)) _enemyPos = payload.enemyPos;          // 与 who 列表配对的敌群坐标
            // The host's turn number from the setup is recorded even when the roster is unchanged.
            TeamBattleClient.NoteTurnNum(payload.turn);
            Debug.Log($"[TeamBattle] 参战端已在战斗中（Battle 场景已加载/加载中）→ 收到重复 setup，只同步数据不重复入场（回合={payload.turn} enemies={_enemies}{(enemyListChanged ? $"{(sameRosterResend ? "；★ 名单一致 ⇒ 只刷元数据（不重建）" : $"；★ 名单不同 ⇒ 重建")}" : "")}）");
            // t50：名单一致只刷新血量、等级与词条，不能直接移除并重建单位对象，否则会破坏选目标与舞台卡片。
            if (enemyListChanged)
            {
                // Without a BattleManager (the scene is still loading) nothing is rebuilt here.
                // Only the stored strings and the turn were updated.
                var bm = BattleManager.GetInstance();
                if (bm != null)
                {
                    if (!(sameRosterResend && bm.RefreshMirrorEnemyMeta(payload.enemies)))
                        bm.RebuildEnemies(payload.enemies);
                }
            }
            TeamBattleClient.AskStateSync();                  // t50 双保险：主动向主机要一份权威状态
            return;
        }
        // 世界地图还没在线 ⇒ **暂缓**（留着 setup）等就绪后由 RetryEnterTick 重试。
        if (!IsWorldReady())
        {
            // Keeps the setup pending. The log is throttled: it prints on the 1st, 121st, 241st
            // attempt and so on.
            _setupPending = true;
            if (_worldNotReadyLog++ % 120 == 0)
                Debug.Log($"[TeamBattle] 收到 setup 但游戏世界还没加载完 → 暂缓入场（世界就绪后自动重试；第 {_worldNotReadyLog} 次尝试）");
            return;
        }
        // The counter is reset once the world is ready, so a later wait starts its throttling
        // afresh.
        _worldNotReadyLog = 0;
        var gm = GameManager.GetInstance();
        if (gm == null) return;
        // 选敌群对象：用脚下区域的，找不到再全场景扫（BOSS 区的敌群对象在别的区域上）。
        var area = gm.GetAreaConfigNow();
        // An active world boss uses its own group, a solo-chapter prefab uses SoluChapterContent,
        // and anything else uses the first usable group of the area under the player.
        GameObject group = TorsaVia.WorldBoss.WorldBossBattle.Active ? TorsaVia.WorldBoss.WorldBossBattle.EnemyGroup
                         : payload.enemyPrefab.StartsWith("EG_SOLU_", System.StringComparison.Ordinal) ? SoluChapterContent.Group(payload.enemyPrefab)
                         : PickUsableEnemyGroup(area);
        if (group == null)
        {
            // Includes inactive AreaConfig objects (the true argument) and skips the area already
            // tried.
            var allAreas = Object.FindObjectsOfType<AreaConfig>(true);
            if (allAreas != null)
                foreach (var a in allAreas)
                {
                    if (a == null || a == area) continue;
                    var g = PickUsableEnemyGroup(a);
                    // area is replaced by the area that had a group, so the diagnostics and later
                    // code refer to the area actually used.
                    if (g != null) { area = a; group = g; break; }
                }
        }

        // t48 兜底顺序：①本图有 ⇒ 用本图 ②整个场景上的 AreaConfig 扫一遍取第一个可用 ⇒ 用它
        //   ③**参战端本机按主机清单组装通用容器** —— 不依赖场景资源。
        if (group == null) group = BuildMirrorEnemyGroup(payload);
        // 仍然没有 ⇒ 限时重试，超时后有序放弃（解锁并提示玩家），不无限等待。
        if (group == null)
        {
            // The first failure starts the 10 s window. Each further call counts one more try.
            if (_enemyGroupWaitAt <= 0f) _enemyGroupWaitAt = Time.unscaledTime;
            _enemyGroupWaitTries++;
            var waited = Time.unscaledTime - _enemyGroupWaitAt;
            // Giving up logs counts of usable groups here and scene-wide, clears the wait and the
            // pending flag, and then either aborts a move-locked client or only shows a tip to the
            // player.
            if (ShouldGiveUpEnemyGroupWait(waited, EnemyGroupWaitLimitSec))
            {
                // Diagnostics only. usableOtherAreas counts every non-null AreaConfig in the
                // scene, including the area under the player.
                var usableHere = CountUsableEnemyGroups(area);
                int usableOtherAreas = 0, usableOther = 0;
                var allAreasDiag = Object.FindObjectsOfType<AreaConfig>(true);
                if (allAreasDiag != null)
                    foreach (var a in allAreasDiag)
                    {
                        if (a == null) continue;
                        usableOtherAreas++;
                        usableOther += CountUsableEnemyGroups(a);
                    }
                Debug.LogWarning($"[TeamBattle] 参战端入场放弃：本图无可用敌群对象（locId={BattleParam.locId ?? "?"} " +
                    $"脚下区域可用数={usableHere}/{(area != null && area.enemyGroupList != null ? area.enemyGroupList.Count : 0)} " +
                    $"全场景可用数={usableOther}/{usableOtherAreas} 个区域 重试={_enemyGroupWaitTries} 已等={waited:0.0}s 上限={EnemyGroupWaitLimitSec}s）" +
                    "→ 解锁并放弃本场（不再无限重试）");
                ResetEnemyGroupWait();
                // Inside a battle scene nothing is aborted here. Only the retries stop.
                if (!TeamBattleClient.InBattleNow)
                {
                    if (TeamBattleClient.WorldMoveLocked)
                        TeamBattleClient.RequestAbort(0, "没能进入队友的战斗（本图没有可用的敌群对象）");
                    else { Debug.Log("[TeamBattle] A-1 收尾：本机未被锁（WorldMoveLocked=false）⇒ 不需要解锁，只给玩家一句可见提示"); TeamBattleClient.CancelPendingEntry("没能进入队友的战斗（本图没有可用的敌群对象）"); }
                }
                else Debug.LogWarning("[TeamBattle] A-1：已在战斗场景内 ⇒ 只停入场重试，不动战斗（交给既有收尾）");
                // Clearing pending here ends the retries from RetryEnterTick and OnFrame for this
                // setup.
                _setupPending = false;
                return;
            }
            // Logs the first retry and every 120th one after it.
            if (_enemyGroupWaitTries == 1 || _enemyGroupWaitTries % 120 == 0)
                Debug.Log($"[TeamBattle] 参战端入场重试中：本图无可用敌群对象（第 {_enemyGroupWaitTries} 次，已等 {waited:0.0}s/{EnemyGroupWaitLimitSec}s）");
            return;   // 保留 _setupPending=true ⇒ 下一帧再试
        }
        // An enemy group was found. The wait is cleared and the setup stops being pending before
        // any scene work starts.
        ResetEnemyGroupWait();
        _setupPending = false;
        // Stored with null turned into "", so a later re-sent setup compares against the roster
        // actually entered.
        _enemies = payload.enemies ?? "";
        _enemyPos = payload.enemyPos ?? "";
        // 记下战斗点世界坐标：退战后回到同一位置
        if (gm.player != null) { _battlePos = gm.player.transform.position; _hasBattlePos = true; }
        // t48：**先置位再下令**。入场流程只认 `RemoteSyncMode`（远程对端走共享引擎）与单机本地循环二选一，
        //   所以必须在 `OnBattleForEnemyGroup` 之前置位。
        TeamBattleClient.RemoteSyncMode = true;

        // BattleParam must be complete before OnBattleForEnemyGroup below reads it. The win and
        // lose callbacks are nulled so no earlier battle's callbacks run at the end of this
        // mirrored battle.
        BattleParam.enemyGroupPrefab = group;
        BattleParam.isBoss = payload.isBoss > 0;
        BattleParam.onWinBattleAction = null;
        BattleParam.onLoseBattleAction = null;
        Debug.Log($"[TeamBattle] 参战端入场 enemies={_enemies} boss={payload.isBoss}");
        ResetEnemyGroupWait();
        // 入场已提交 → 此后的取消请求不得再把场景卸回
        _entryCommitted = true;
        // Recorded at commit. A later setup from a different room is compared against it to decide
        // on deferred re-entry.
        MirrorRoomId = TeamBattleClient.CurrentRoomId;
        TeamBattleClient.NoteEnteredBattleRoom();
        // 演出去重决策：预演已盖屏 → 与主机同步动态揭开；只是回房 → 跳；都不是 → 照播
        var mirrorCovered = CanvasManager.GetInstance() != null && CanvasManager.GetInstance().MirrorEntryCovered;
        // Entry effects are skipped when the mirror entry is already covered on screen or this is
        // a rejoin. Only when neither holds does the full entry presentation play.
        var rejoining = TeamBattleClient.RejoinPending;
        TeamBattleClient.SetSkipEntryFx(mirrorCovered || rejoining);
        Debug.Log($"[TeamBattle] 入场演出判据：预演已盖屏={mirrorCovered} 回房={rejoining} → {(mirrorCovered ? "同一场不重播（与主机同步揭开）" : rejoining ? "回房：跳演出" : "预演没到位：照常播完整演出")}");
        // The rejoin flag is consumed here, so it affects only this one entry.
        TeamBattleClient.ClearRejoinPendingForEntry();
        // Loads the battle scene. Every flag and parameter above must be set before this call.
        gm.OnBattleForEnemyGroup(group);
    }

    /// <summary>主机在战斗中开始时调用，参战端就绪后再执行。</summary>
    public static void StartQueue(BattleManager bm)
    {
        // Called once the battle scene is taken over. It marks replay as running, clears the
        // commit and cancel watermarks and the turn and lockstep state, then starts QueueLoop on
        // the BattleManager. Unity stops that coroutine if the BattleManager object is destroyed.
        _queueRunning = true;
        _entryCommitted = false;   // 新一场战斗场景已在这帧被接管 ⇒ 取消分水岭重置
        _entryCancelled = false;
        _waitingMyTurn = false;
        _myTurnWho = "";
        ClearLockstepWindow();
        BattleMateTag.Refresh(bm);
        bm.StartCoroutine(QueueLoop());
    }

    /// <summary>
    /// True from StartQueue until the queue is reset or cancelled. While true, ShouldCancelEntry
    /// never cancels.
    /// </summary>
    private static bool _queueRunning;

    /// <summary>BattleManager.OnNewBattleCommand 前调用：若是参战端且本机控制该单位 ⇒ 上传并拦截本地执行。</summary>
    public static bool TryUploadCommand(Battler user, BattleCommand bc)
    {
        // Returning false lets the caller run the command locally. Returning true means this class
        // took the command, whether or not it was uploaded.
        if (!TeamBattleClient.RemoteSyncMode) return false;
        if (TeamBattleClient.IsHostMode) return false;  // 主机自己的单位用本地指令

        if (user == null) return false;
        var who = TeamBattleClient.WhoOf(user);
        if (!IsSelfWho(who)) return false;   // 真队友的指令由他自己从本机上传，绝不能用本机身份代发
        // Accepted when a lockstep window is open and this unit has not submitted yet, or, outside
        // a window, when the yourTurn frame named exactly this unit.
        if (!IsLockstepTurn(who) && !(_waitingMyTurn && _myTurnWho == who))
        {
            // 非本机回合：不上传，但也拦下本地执行
            Debug.Log($"[TeamBattle] 非玩家回合，拒绝上传 {who}");
            // Still returns true, so an own command given at the wrong time is not executed
            // locally either.
            return true;
        }

        // t53：锁步窗口 —— 记下本机已交的单位（与上传顺序，供悔棋撤销）。
        var inWindow = _cmdWindowOpen;
        if (inWindow)
        {
            _myCmdDone.Add(who);
            // The order list never holds a who twice, so undo removes each unit once.
            if (!_myCmdOrder.Contains(who)) _myCmdOrder.Add(who);
        }
        // The legacy auto frame carries the world-boss command window key while a world-boss
        // battle is active, otherwise "0". The host checks this key before accepting it.
        var json = JsonUtility.ToJson(new ActPayload
        {
            who = who, kind = "auto",
            arg = TorsaVia.WorldBoss.WorldBossBattle.Active ? TorsaVia.WorldBoss.WorldBossBreakBenefits.CommandWindowKey : "0"
        });
        // The detailed type 14 frame is sent before the type 4 auto frame. If the host handles
        // them in that order, OnFrameCmd marks the who as done first, and OnFrameAct then ignores
        // the auto frame as a duplicate.
        SendRealCommand(user, bc);   // t47-2 事后补真指令（宝具/道具/目标；auto 作后备）
        TeamBattleClient.SendCmd(4, json);
        // Clears the single-turn flag whether or not a window is open.
        _waitingMyTurn = false;
        var bmU = BattleManager.GetInstance();
        // Outside a window the idle timer stops. Inside one it keeps running until
        // AdvanceOwnCommandMenu restarts it for the next unit.
        if (bmU != null && !inWindow) bmU.StopIdleTimer();
        Debug.Log($"[TeamBattle] 参战端上传指令 auto {who}{(inWindow ? "（锁步窗口）" : "")}");
        // 锁步窗口：自己的输入收齐后**本机自己推进**，下一位无需等帧往返。
        if (inWindow && bmU != null) AdvanceOwnCommandMenu(bmU);
        return true;
    }

    /// <summary>
    /// All three must hold: the window is open, the who belongs to this account, and it has not
    /// submitted this window.
    /// </summary>
    static bool IsLockstepTurn(string who) => _cmdWindowOpen && IsSelfWho(who) && !_myCmdDone.Contains(who);
    /// <summary>
    /// Drives the marker of whether a unit has already given its command this round. The host
    /// answers from its received set. A participant answers only while its window is open, and only
    /// for units of its own account.
    /// </summary>
    public static bool IsUploadedThisRound(Battler b)
    {
        if (b == null) return false;
        var who = TeamBattleClient.WhoOf(b);
        if (string.IsNullOrEmpty(who)) return false;

        // 主机：直接读本机已收指令集
        if (TeamBattleClient.IsHostMode) return _cmdDoneWho.Contains(who);

        // 参战端：只看**自己侧**上传的锁步进度
        if (!TeamBattleClient.RemoteSyncMode || !_cmdWindowOpen) return false;
        return _myCmdDone.Contains(who);
    }

    /// <summary>
    /// Clears last round's submitted set, order list and re-entry guard, but leaves _cmdWindowOpen
    /// as it is. The cmdOpen handler sets that flag just before calling this.
    /// </summary>
    static void ResetLockstepProgress()
    {
        // 新一轮开窗前清掉上一轮的残留（已交集合、有序列表与重入闸）。
        Debug.Log($"[TeamBattle] ★t53 新回合开窗前复位锁步状态：上一轮残留 已交={_myCmdDone.Count} 有序={_myCmdOrder.Count} **重入闸={(_advancingOwnMenu ? "★卡在 true（本轮菜单本来会开不出来）" : "false")}**（2026-10-05 修：原来 `cmdOpen` 只清 `_myCmdDone`，漏了重入闸）");
        _myCmdDone.Clear();
        _myCmdOrder.Clear();
        _advancingOwnMenu = false;
    }
    /// <summary>
    /// Full lockstep reset including the open flag. It is called at turn start, at the end frame,
    /// on abort and on takeover, so a stale window never accepts uploads.
    /// </summary>
    static void ClearLockstepWindow()
    {
        _cmdWindowOpen = false;
        _myCmdDone.Clear();
        _myCmdOrder.Clear();
        _advancingOwnMenu = false;
    }

    /// <summary>参战端关闭锁步指令窗：清窗口状态，并清本机/队友的指令进度角标。</summary>
    static void CloseLockstepWindow(BattleManager bm, string why)
    {
        // Does nothing if the window is already closed, so the progress badges are only zeroed
        // once per window.
        if (!_cmdWindowOpen) return;
        ClearLockstepWindow();
        // Both own and mate progress badges are cleared to 0 of 0.
        if (bm != null) { bm.SetMineCmdProgress(0, 0); bm.SetMateCmdProgress(0, 0); }
        Debug.Log($"[TeamBattle] ★锁步指令窗关闭（{why}）→ 此后到下一轮 cmdOpen 之前的上传一律不接");
    }

    /// <summary>悔棋的**取消上传**：把自己最后一条已上传的指令撤掉（本地 + 通知主机）。
    /// `undone` = 被撤单位（调用方拿来同步重排出手顺序）；false = 无可撤。
    /// 只在锁步窗口开放时可用；通知主机具体撤哪个 who（`cmdcancel`）。</summary>
    public static bool TryCancelLastUpload(BattleManager bm, out Battler undone)
    {
        // Undoes the most recent own upload, last in first out. Example: after uploading A then B,
        // the first call undoes B, the second A, and the third returns false. It works only on a
        // participant with remote sync on and the window open.
        undone = null;
        if (TeamBattleClient.IsHostMode || !TeamBattleClient.RemoteSyncMode) return false;
        if (!_cmdWindowOpen) { Debug.Log("[TeamBattle] 收到悔棋请求，但共享指令窗已关（开始结算演出）⇒ 不支持撤销"); return false; }
        if (_myCmdOrder.Count == 0) return false;   // 没上传过任何指令
        var who = _myCmdOrder[_myCmdOrder.Count - 1];
        _myCmdOrder.RemoveAt(_myCmdOrder.Count - 1);
        _myCmdDone.Remove(who);
        // May be null if the unit is no longer found. The method still returns true because the
        // local undo is already done.
        undone = TeamBattleClient.FindByWho(who);
        try
        {
            // Sent through SendEvent rather than SendCmd. It carries the world-boss window key
            // while one is active, so the host can check it.
            var json = JsonUtility.ToJson(new ActPayload { who = who, kind = "cmdcancel", arg = TorsaVia.WorldBoss.WorldBossBattle.Active ? TorsaVia.WorldBoss.WorldBossBreakBenefits.CommandWindowKey : "" });
            TeamBattleClient.SendEvent(4, json);
        }
        catch (System.Exception ex)
        {
            // 发送失败不影响本地撤销：仍返回 true。
            Debug.LogWarning($"[TeamBattle] 撤销帧发送失败（已忽略）：{ex.Message}");
        }
        // The progress badge is refreshed after the undo. Any error there is swallowed.
        if (bm != null) { try { ReportOwnCmdProgress(bm); } catch { } }
        Debug.Log($"[TeamBattle] ★参战端悔棋：撤销 {who} 的上传（剩余已交 {_myCmdOrder.Count} 位）");
        return true;
    }

    /// <summary>主机收到参战端的撤销指令帧：把对应**真实**指令撤掉（清引用 + 退占位），
    /// 屏幕上可见；同时摘掉本轮收齐去重标记，让该单位可以重新出招。</summary>
    static void HandleCmdCancel(ActPayload p)
    {
        // Host side of undo. The command is cleared on the BattleManager and the who is removed
        // from the received set, so the next upload for that unit is accepted.
        if (p == null || string.IsNullOrEmpty(p.who)) return;
        var bm = BattleManager.GetInstance();
        if (bm == null) return;
        var b = TeamBattleClient.FindByWho(p.who);
        // During a world-boss battle, a wrong window key or a unit that may not command makes the
        // cancel be ignored entirely, dedup mark included.
        if (TorsaVia.WorldBoss.WorldBossBattle.Active && (p.arg != TorsaVia.WorldBoss.WorldBossBreakBenefits.CommandWindowKey || !TorsaVia.WorldBoss.WorldBossBreakBenefits.CanCommand(b))) return;
        // An unknown unit still has its dedup mark removed, so a later re-upload is not treated as
        // a duplicate.
        if (b == null)
        {
            Debug.LogWarning($"[TeamBattle] 收到撤销指令帧，但找不到单位 {p.who}（还没入场/已退场）→ 只清去重标记");
            _cmdDoneWho.Remove(p.who);
            return;
        }
        var was = _cmdDoneWho.Remove(p.who);
        bm.ClearBattlerCommand(b);
        Debug.Log($"[TeamBattle] ★主机执行撤销指令 {p.who}（原去重标记={was}）→ 该单位可以重新出招");
    }

    // ---------------- t53 锁步 ----------------

    /// <summary>主机：远端指令入队后，若本机整队也都已有指令 ⇒ 推进出招流转（开打）。
    /// 本方法**只推进出招菜单 UI**。</summary>
    static void FlowAfterRemoteCmd(BattleManager bm)
    {
        // Advances the menu flow only once every unit this host controls has a command. Until then
        // it keeps waiting.
        if (bm.GetSelfBattlerThatNoCommand() != null) return;   // 自己阵队还有人没选 ⇒ 继续等
        var menu = BattleMenuPanel.GetInstance();
        if (menu != null) menu.FlowNextCommand();
    }

    // ---------------- 远端指令接收（只在主机侧用）----------------

    static void OnFrameCmd(string dataJson)
    {
        // Host handler for type 14 detailed commands. It validates the unit, world-boss round and
        // phase, duplicates and timing. Then it rebuilds the command, fills in user, team and
        // targets, and queues it. On failure it falls back to auto-confirming the unit.
        CmdPayload p = null;
        try { p = JsonUtility.FromJson<CmdPayload>(dataJson); } catch { }
        if (p == null || string.IsNullOrEmpty(p.who)) return;
        var bm = BattleManager.GetInstance();
        if (bm == null) return;
        var b = TeamBattleClient.FindByWho(p.who);
        if (b == null) { Debug.LogWarning($"[TeamBattle] 主机收到远程指令但找不到单位 {p.who}"); return; }
        // A world-boss command must match the current round and command phase, and the unit must
        // be allowed to command. Otherwise it is dropped without a log.
        if (TorsaVia.WorldBoss.WorldBossBattle.Active && (p.wbRound != TorsaVia.WorldBoss.WorldBossBreakBenefits.Round || p.wbPhase != TorsaVia.WorldBoss.WorldBossBreakBenefits.CommandPhase || !TorsaVia.WorldBoss.WorldBossBreakBenefits.CanCommand(b))) return;
        if (_cmdDoneWho.Contains(p.who)) { Debug.Log($"[TeamBattle] 主机忽略重复指令（cmd）{p.who}"); return; }
        // 锁步窗口内轮次可能已开打：迟到指令直接丢弃（他的下一波指令会自然落进下一窗口）。
        if (bm.LockstepWindow && bm.RoundExecuting)
        {
            Debug.LogWarning($"[TeamBattle] 收到迟到的远程指令（本轮已开打）→ 丢弃 {p.who} type={((BattleCommanType)p.type)} id={p.id}（他的招已由主机托管补过；窗口由主机的 cmdClose 提前关掉）");
            return;
        }
        // Marked done before the rebuild, so a rebuild failure or fallback still blocks duplicates
        // for this round.
        _cmdDoneWho.Add(p.who);
        bm.StopIdleTimer();

        // Records whether OnNewBattleCommand ran. The catch block below uses it to avoid a second,
        // automatic command for the same unit.
        var done = false;
        try
        {
            // A null rebuild falls back to AutoConfirm. Inside a lockstep window it uses dual
            // false and then checks whether the flow can advance.
            var bc = RebuildRemoteCommand(b, p);
            if (bc == null)
            {
                Debug.LogWarning($"[TeamBattle] 远程指令重建失败（type={p.type} id={p.id} who={p.who}）→ 退回自动出招");
                if (bm.LockstepWindow) { bm.AutoConfirm(b, dual: false); FlowAfterRemoteCmd(bm); }
                else bm.AutoConfirm(b);
                return;
            }
            // The rebuilt command comes from the unit's own command lists. It is bound to the
            // remote unit and the player team, and its targets are resolved from the uploaded who
            // list.
            bc.user = b;
            bc.actorStat = b.actorStat;
            bc.team = BattlerTeam.Player;
            bc.targets = ResolveWhoList(p.targets);
            if (!string.IsNullOrEmpty(p.targets) && (bc.targets == null || bc.targets.Count == 0))
            {
                // 解析出空而此前上报过目标 ⇒ 主机会对该动作自行选目标（可能与玩家所见不一致）。
                // 这通常意味着两端不在同一场战斗/敌群 who 集合不一致 —— 强制日志便于定位。
                Debug.LogWarning($"[TeamBattle] 主机解析不到参战端指令的目标（who={p.who} 上报目标={p.targets}）→ 该动作退化为由动作自选（可能两端不在同一场/混版本）");
            }
            Debug.Log($"[TeamBattle] 主机执行远程真实指令 {p.who} type={((BattleCommanType)p.type)} id={p.id} 目标={(bc.targets == null || bc.targets.Count == 0 ? "(由动作自选)" : p.targets)}");
            // After this point the command is queued, so a later exception must not queue an
            // automatic one too.
            bm.OnNewBattleCommand(b, bc);
            done = true;
            // Outside a window the flow always advances. Inside one it advances only when every
            // host-controlled unit already has a command.
            var menuM = BattleMenuPanel.GetInstance();
            // 推进流转的异常必须吞住（保住推送链，交给看门狗自救）。
            // 锁步窗口内只在本机整队都已有指令时才推进。
            if (menuM != null && (!bm.LockstepWindow || bm.GetSelfBattlerThatNoCommand() == null))
            {
                try { menuM.OnCommandGetTarget(bc, null); }
                catch (System.Exception ex) { Debug.LogWarning($"[TeamBattle] 远程指令入队后推进流转异常（保住推送链，交给看门狗自救）：{ex.Message}"); }
            }
            // 锁步窗口：他的输入收齐 ⇒ 本机整队也已交齐且没有下一位 ⇒ 直接推进流转。
            if (menuM != null && bm.LockstepWindow && bm.GetSelfBattlerThatNoCommand() == null && bm.NextCommandBattler() == null)
            {
                // A second nudge for the case where everyone has a command and no next commander
                // is left, so the round can start without further input.
                try { menuM.FlowNextCommand(); }
                catch (System.Exception ex) { Debug.LogWarning($"[TeamBattle] 收齐后直接推进流转异常（交给看门狗自救）：{ex.Message}"); }
            }
        }
        catch (System.Exception ex)
        {
            Debug.LogWarning($"[TeamBattle] ★远程指令处理抛异常（type={p.type} id={p.id} who={p.who}）→ 退回自动出招：{ex.Message}");
            // 已入队的（done=true）不能再回退出招，否则会重复消耗
            if (!done)
            {
                if (bm.LockstepWindow) { bm.AutoConfirm(b, dual: false); FlowAfterRemoteCmd(bm); }
                else bm.AutoConfirm(b);
            }
        }
    }

    /// <summary>把上报的指令描述重建为主机侧可执行的 BattleCommand（按原版 create_battle_command_* 的构造约定）。</summary>
    static BattleCommand RebuildRemoteCommand(Battler b, CmdPayload p)
    {
        // Maps the uploaded type to a host-side command. Defend, cover, escape and idle are built
        // directly. Items go through RebuildRemoteItemCommand. Weapon, ammo, skill and computer
        // commands are matched against the unit's own lists. Other types return null.
        var type = (BattleCommanType)p.type;
        switch (type)
        {
            case BattleCommanType.Fangyu:  return BattleCommand.NewForFangyu(b);
            case BattleCommanType.Yanhu:   return BattleCommand.NewForYanhu(b);
            case BattleCommanType.Escape:  return BattleCommand.NewForEscape(b);
            case BattleCommanType.Idel:    return BattleCommand.NewForIdel(b, string.IsNullOrEmpty(p.text) ? "在观望" : p.text);
            case BattleCommanType.HumanItem: return RebuildRemoteItemCommand(b, p);
            case BattleCommanType.HumanWeapon:
            case BattleCommanType.TankWeapon:
            case BattleCommanType.TankAmmo:
            case BattleCommanType.HumanSkill:
            case BattleCommanType.TankComputer:
            {
                // Pages 0..99 of the list for the type are taken. HumanWeapon and TankComputer
                // both use the attack list.
                var list = type == BattleCommanType.TankWeapon ? b.GetBattleCommandPageTankWeapon(0, 99).Item1
                         : type == BattleCommanType.TankAmmo   ? b.GetBattleCommandPageAmmo(0, 99).Item1
                         : type == BattleCommanType.HumanSkill ? b.GetBattleCommandPageSkill(0, 99).Item1
                         : b.GetBattleCommandPageAtk(0, 99).Item1; // HumanWeapon / TankComputer → 取主炮
                if (list == null) return null;
                // Prefers a command with the same id in the same hole, and otherwise the first
                // with that id. Example: "w1" in holes 0 and 2 with payload hole 2 picks the hole
                // 2 entry. With hole 5 it picks hole 0.
                BattleCommand firstSameId = null;
                BattleCommand match = null;
                foreach (var c in list)
                {
                    if (c == null) continue;
                    var cid = OriginIdOf(c);
                    // Two empty ids also count as the same, so a command without an id can still
                    // be matched by hole.
                    bool same = (string.IsNullOrEmpty(cid) && string.IsNullOrEmpty(p.id)) || (!string.IsNullOrEmpty(cid) && cid == p.id);
                    if (!same) continue;
                    if (firstSameId == null) firstSameId = c;
                    if (c.holeIndex == p.hole) { match = c; break; }
                }
                if (match == null) match = firstSameId;
                if (match == null) return null;
                // Applied to the matched list entry itself, so the uploaded times and item copy
                // override that entry's values.
                ApplyCmdExtras(match, p);
                if (type == BattleCommanType.TankWeapon && !string.IsNullOrEmpty(p.skillId) && !AttachWeaponSkill(match, p.skillId))
                    return null;   // 没有这个技能就宁可退回自动；不能断定成功
                return match;
            }
            default:
                // Unhandled types return null, which makes the caller auto-confirm the unit
                // instead.
                Debug.LogWarning($"[TeamBattle] ★远程指令重建：这个类型没接住（type={type}（{type}）id={p.id} who={p.who}）→ 退回自动出招（玩家侧表现：特技/C装置用不了，且不消耗次数）");
                return null;
        }
    }

    /// <summary>
    /// Applies only to a tank weapon command that has a tank user and an item instance, and only
    /// for the two skill ids listed. The user must own the skill and be able to use it, and the
    /// item data must exist. Otherwise it returns false and leaves the command unchanged.
    /// </summary>
    internal static bool AttachWeaponSkill(BattleCommand command, string skillId)
    {
        if (command?.user?.tankStat == null || command.itemInstance == null
            || command.originType != BattleCommanType.TankWeapon
            || (skillId != "hunter_0002" && skillId != "hunter_0003")) return false;
        var skill = command.user.actorStat?.skills?.Find(x => x != null && x.id == skillId);
        if (skill == null || !BattleCommand.NewForSkill(command.user, skill).CheckCanUse(false)
            || !DataUtil.TryGetItemData(command.itemInstance.id, out var item)) return false;
        // The item reports its attack count and, through the out parameter, writes the
        // double-affix flag straight into the command.
        var times = item.GetAttackTimes(command.itemInstance, out command.doubleAffixTriggered);
        command.skillInstance = skill;
        // Example: an item giving 2 attacks with the second id gives 2 times
        // DataUtil.hunter_0003(skill). With the first id it gives 2 times 1. originTimesMod keeps
        // the unmultiplied 2.
        command.originTimes = times * (skillId == "hunter_0003" ? DataUtil.hunter_0003(skill) : 1);
        command.originTimesMod = times;
        command.originRange = item.attackRange;
        return true;
    }

    /// <summary>应用指令帧自带的道具副本数值 + 特技挂上指令帧自带的道具副本。
    /// 参战端的背包不在主机上，单靠 id 查主机背包会查不到 ⇒ 用帧里带的字段还原。</summary>
    static void ApplyCmdExtras(BattleCommand c, CmdPayload p)
    {
        // Only positive uploaded counts override the rebuilt command. A zero keeps the host's own
        // value.
        if (c == null || p == null) return;
        if (p.times > 0) c.originTimes = p.times;
        if (p.timesMod > 0) c.originTimesMod = p.timesMod;
        // A skill command without an item gets an item copy rebuilt from the frame fields, because
        // the host cannot look up the participant's bag.
        if (c.originType == BattleCommanType.HumanSkill && c.itemInstance == null && !string.IsNullOrEmpty(p.itemId))
        {
            c.itemInstance = ItemInstanceFromPayload(p.itemId, p);
            Debug.Log($"[TeamBattle] 主机为远程特技 {p.id} 挂上指令帧自带的道具副本 {p.itemId}×{(p.times > 0 ? p.times : c.originTimes)}（二级菜单特技同步）");
        }
    }

    /// <summary>指令帧自描述重建（参战端没有主机背包，但指令帧带了全量字段 ⇒ 由帧还原）。</summary>
    static ItemInstance ItemInstanceFromPayload(string id, CmdPayload p) => new ItemInstance
    {
        id = id, num = p.num > 0 ? p.num : 1,
        itemType = (ItemType)p.itemType, affixId = p.affixId, affixStar = p.affixStar,
    };

    /// <summary>
    /// First looks for an item with that id in the unit's remote owner snapshot and queues a copy.
    /// If the snapshot has none, it builds the item from the frame fields. An empty id returns
    /// null.
    /// </summary>
    static BattleCommand RebuildRemoteItemCommand(Battler b, CmdPayload p)
    {
        if (b == null || string.IsNullOrEmpty(p.id)) return null;
        // 回放身份没有本机背包（对端账号不同）——先从**已同步**的宿主快照背包取物品对象
        var bag = b.remoteSpOwner != null ? b.remoteSpOwner.items : null;
        if (bag != null)
            foreach (var it in bag)
                if (it != null && it.id == p.id)
                {
                    var copy = new ItemInstance(it);   // 与原版拖放路径一致：副本入队
                    return BattleCommand.NewForHumanItem(b, copy);   // 与 OnEffectIconCommandGetTarget 同构
                }
        // 兜底：宿主快照里没有 ⇒ 用指令帧自描述重建
        var fallback = ItemInstanceFromPayload(p.id, p);
        UnityEngine.Debug.Log($"[TeamBattle] 道具指令自描述重建 {p.id} num={fallback.num} itemType={fallback.itemType}（新参战端不带背包）");
        return BattleCommand.NewForHumanItem(b, fallback);
    }

    /// <summary>参战端执行**本机玩家单位**的实际行动时扣本机消耗（次数/道具数量）。
    /// 不改主机基线：次数/背包快照同步照旧接手。</summary>
    static void ConsumeOwnUseForAct(Battler actor, ActPayload p)
    {
        // Deducts this account's own skill uses or bag items when an act frame for one of its
        // units is played or dropped. Frames for other accounts and frames without an arg are
        // ignored. Exceptions are logged and swallowed.
        try
        {
            if (actor == null || p == null) return;
            if (!IsSelfWho(p.who)) return;
            if (string.IsNullOrEmpty(p.arg)) return;
            var sig = p.who + "|" + p.kind + "|" + p.arg;   // 同一场战斗内去重
            // The who, kind and arg signature is deducted at most once until the set is cleared.
            // That happens on a type 3 frame and in ResetParticipantState. Example: two frames
            // "1:0|HumanItem|x" in one turn deduct x once.
            if (_ownCostDone.Contains(sig)) return;
            _ownCostDone.Add(sig);
            // Both skill kinds deduct from the actor's own skill list. The count never goes below
            // 0. A skill already at 0 is logged and left alone.
            if (p.kind == "HumanSkill" || p.kind == "TankFeature")
            {
                if (actor.actorStat == null || actor.actorStat.skills == null)
                { Debug.LogWarning($"[TeamBattle] 参战端扣技能次数失败：actorStat 或 skills 为空（who={p.who} skillId={p.arg}）→ 屏幕上的次数不会减少"); return; }
                var found = false;
                foreach (var sk in actor.actorStat.skills)
                {
                    if (sk == null || sk.id != p.arg) continue;
                    found = true;
                    if (sk.useTimesLeft <= 0)
                    { Debug.LogWarning($"[TeamBattle] 参战端扣技能次数：找到了 {p.arg} 但剩余次数已经是 0 → 不再减（主机那边可能已经扣过了）"); return; }
                    sk.useTimesLeft--;
                    Debug.Log($"[TeamBattle] 参战端扣技能次数 {p.arg} → 剩 {sk.useTimesLeft}");
                    return;
                }
                if (!found)
                    Debug.LogWarning($"[TeamBattle] 参战端扣技能次数失败：技能列表里**找不到** {p.arg}（who={p.who}，本机有 {actor.actorStat.skills.Count} 个特技）⇒ 屏幕上的次数不会减少");
            }
            else if (p.kind == "HumanItem")
            {
                // Items are deducted from the save player's bag, not from the unit. The first
                // stack with the id loses one, and AfterUseItem runs when it reaches 0 or less.
                var sp = SaveManager.GetSavePlayer();
                if (sp == null || sp.items == null) return;
                foreach (var item in sp.items)
                {
                    if (item == null || item.id != p.arg) continue;
                    item.num--;
                    Debug.Log($"[TeamBattle] 参战端扣道具 {p.arg} → 剩 {item.num}");
                    if (item.num <= 0) sp.AfterUseItem(item);
                    return;
                }
            }
        }
        catch (System.Exception ex)
        {
            Debug.LogWarning($"[TeamBattle] 参战端扣消耗异常（已忽略，不影响战斗）：{ex.Message}");
        }
    }

    /// <summary>
    /// Splits on '|', skips empty parts and drops whos that cannot be found. Example: "a||b" with b
    /// unknown gives [a]. Null or empty input gives an empty list, never null.
    /// </summary>
    static List<Battler> ResolveWhoList(string whoList)
    {
        var result = new List<Battler>();
        if (string.IsNullOrEmpty(whoList)) return result;
        foreach (var who in whoList.Split('|'))
        {
            if (string.IsNullOrEmpty(who)) continue;
            var b = TeamBattleClient.FindByWho(who);
            if (b != null) result.Add(b);
        }
        return result;
    }

    // ---------------- 参战端上传真实指令 ----------------

    static void SendRealCommand(Battler user, BattleCommand bc)
    {
        // Builds the detailed type 14 frame from the local command: origin id, targets, hole,
        // text, a description of the item, counts, skill id and the world-boss round and phase. A
        // failure is logged, and the legacy auto frame sent after it still goes out.
        try
        {
            var item = bc.itemInstance;
            // The hole is clamped to at least 0, so a negative holeIndex is sent as hole 0.
            var payload = new CmdPayload
            {
                who = TeamBattleClient.WhoOf(user),
                type = (int)bc.originType,
                id = OriginIdOf(bc),
                targets = JoinWho(bc.targets),
                hole = Mathf.Max(0, bc.holeIndex),
            };
            payload.text = string.IsNullOrEmpty(bc.bcText) ? "" : bc.bcText;
            payload.itemType = item != null ? (int)item.itemType : 0;
            payload.affixId = item == null ? "" : item.affixId ?? "";
            payload.affixStar = item != null ? item.affixStar : 0;
            payload.num = item != null ? item.num : 0;
            payload.itemId = item == null ? "" : item.id ?? "";
            payload.times = bc.originTimes;
            payload.timesMod = bc.originTimesMod;
            payload.skillId = bc.skillInstance?.id ?? "";
            // Always sent, even outside a world-boss battle. The host checks these fields only
            // while a world boss is active.
            payload.wbRound = TorsaVia.WorldBoss.WorldBossBreakBenefits.Round;
            payload.wbPhase = TorsaVia.WorldBoss.WorldBossBreakBenefits.CommandPhase;
            // Type 14 frames are handled by OnFrameCmd on the host.
            TeamBattleClient.SendCmd(14, JsonUtility.ToJson(payload));
            Debug.Log($"[TeamBattle] 参战端上传真实指令 type={bc.originType} id={payload.id} 目标={(string.IsNullOrEmpty(payload.targets) ? "(空)" : payload.targets)}" +
                (string.IsNullOrEmpty(payload.itemId) ? "" : " 附带道具=" + payload.itemId + "×" + payload.times));
        }
        catch (System.Exception ex)
        {
            Debug.LogWarning($"[TeamBattle] 上传真实指令失败（已退回 auto 兜底）：{ex.Message}");
        }
    }

    /// <summary>
    /// Origin id first, then the item id, then the skill id. If none is set, the result is "". Null
    /// commands also give "".
    /// </summary>
    static string OriginIdOf(BattleCommand bc)
    {
        if (bc == null) return "";
        if (!string.IsNullOrEmpty(bc.originId)) return bc.originId;
        if (bc.itemInstance != null) return bc.itemInstance.id;
        if (bc.skillInstance != null) return bc.skillInstance.id;
        return "";
    }

    /// <summary>
    /// Joins the non-null targets' who strings with '|'. Example: [A, null, B] gives "whoA|whoB". A
    /// null or empty list gives "".
    /// </summary>
    static string JoinWho(List<Battler> targets)
    {
        if (targets == null || targets.Count == 0) return "";
        var s = "";
        foreach (var t in targets)
        {
            if (t == null) continue;
            s = s + (s.Length > 0 ? "|" : "") + TeamBattleClient.WhoOf(t);
        }
        return s;
    }

    // ---------------- 帧接收与回放队列 ----------------

    static void OnFrame(int type, string dataJson)
    {
        // Every frame first retries a pending setup, so frames also drive entry.
        if (_setupPending) TryEnterFromSetup();
        // The host handles only 16 (state request), 3 (clear received commands for the new round),
        // 4 (participant act) and 14 (detailed command). It never queues frames for replay.
        if (TeamBattleClient.IsHostMode)
        {
            if (type == 16)
            {
                Debug.Log("[TeamBattle] 收到参战端的状态同步请求 → 回一份当前状态");
                TeamBattleClient.BroadcastState();
                TorsaVia.WorldBoss.WorldBossBattle.BroadcastMechanics(BattleManager.GetInstance());
                return;
            }
            if (type == 3) _cmdDoneWho.Clear();
            if (type == 4) OnFrameAct(dataJson);
            if (type == 14) OnFrameCmd(dataJson);
            return;
        }
        // Type 12 counts as an end. If it arrives after a setup or commit but before replay
        // starts, the entry is cancelled instead of queued.
        if (ShouldCancelEntry(_queueRunning, EntryPending, type == 12))
        {
            CancelEntry(type, "", "入场前收到 TEnd（主机那场已结束）");
            return;
        }
        // The own-cost dedup is cleared on every type 3 frame, so each turn deducts afresh.
        if (type == 3) _ownCostDone.Clear();
        // Only these types are queued. Every other type is dropped after the setup retry.
        if (type != 4 && type != 6 && type != 7 && type != 3 && type != 12 && type != 13 && type != 17 && type != 23 && type != 26) return;

        // The end frame closes any open turn or window at once, marks the end as seen and records
        // win or loss before it is played. Unplayed action frames are dropped, while damage,
        // death, state and cost frames stay.
        if (type == 12)
        {
            _waitingMyTurn = false;
            _myTurnWho = "";
            ClearLockstepWindow();
            // An end frame with no entry in progress and no battle scene is dropped, so it cannot
            // end the next battle.
            if (!_queueRunning && !_entryCommitted && !_setupPending && !TeamBattleClient.InBattleNow)
            {
                WarnDrop("OnFrame", type, "", "未入场就收到 TEnd（本场没有回放对象）→ 丢弃，不留给下一场");
                return;
            }
            _endSeen = true;
            DropUnplayedActionFrames("收到 TEnd");
            try
            {
                var end = JsonUtility.FromJson<EndPayload>(dataJson);
                _lastEndWin = end != null && end.isWin > 0;
                if (end != null && end.isWin > 0)
                {
                    // An empty drop list is created on a win except for a solo-chapter group in
                    // online mode. That keeps HandleEnd off its server settlement branch.
                    var soloOnline = SaveManager.OnlineMode && BattleParam.enemyGroupPrefab != null
                        && BattleParam.enemyGroupPrefab.name.StartsWith("EG_SOLU_", System.StringComparison.Ordinal);
                    if (!soloOnline) _dropMsgs = new List<string>();
                }
            }
            catch { }
            TeamBattleClient.NoteEndFrameQueued();
        }
        var preview = dataJson;
        // Only the first 70 characters go into the log.
        if (preview != null && preview.Length > 70) preview = preview.Substring(0, 70);
        Debug.Log($"[TeamBattle][帧] 入队 type={type} {preview}");
        EnqueueFrame(type, dataJson);
    }

    static void EnqueueFrame(int type, string dataJson)
    {
        // Takes the client's current frame seq, registers it as received and stores it on the
        // entry.
        var seq = TeamBattleClient.CurrentFrameSeq;
        TeamBattleClient.NoteInboundSeq(seq);
        // A newer host frame means the host has moved on, so the resend of the older playback-done
        // is stopped.
        if (_playbackDoneRetryPending && seq > _playbackDoneRetrySeq)
        {
            _playbackDoneRetryPending = false;
            Debug.Log($"[TeamBattle] 收到更新的主机帧 seq={seq} → 停止重发旧的播完回执 seq={_playbackDoneRetrySeq}");
        }
        // Older queued snapshots with the same merge key are removed before the new one is
        // appended, so only the newest copy plays.
        MergeEquivalent(type, dataJson);
        var batch = 0;
        // For damage frames the batch id is read from the payload. 0 or a parse failure means it
        // is not batched.
        if (type == 6 && !string.IsNullOrEmpty(dataJson))
        {
            try
            {
                var dmg = JsonUtility.FromJson<DamagePayload>(dataJson);
                if (dmg != null) batch = dmg.batch;
            }
            catch { }
        }
        _queue.Add(new FrameEntry { Type = type, Data = dataJson, Seq = seq, Batch = batch });
        // Warns when the backlog reaches max(2, QueueWarnDepth), at most once every 2 s.
        var warnDepth = Mathf.Max(2, RuntimeTuning.QueueWarnDepth);
        if (_queue.Count >= warnDepth && TeamBattleClient.FrameNow() - _lastWatermarkWarnAt > 2f)
        {
            _lastWatermarkWarnAt = TeamBattleClient.FrameNow();
            var speed = ComputePresentationSpeed(RuntimeTuning.CatchUpEnabled, _queue.Count, RuntimeTuning.QueueWarnDepth, RuntimeTuning.CatchUpSpeed);
            Debug.LogWarning("[TeamBattle] 回放队列积压=" + _queue.Count + "（≥水位 " + warnDepth + "） 演出速度已跟不上主机产出 → 追赶倍速=" + speed.ToString("0.#")
                + "×（本条=按当前积压算出的**生效值**；"
                + (RuntimeTuning.CatchUpEnabled ? "总开关开着，出队前还会再算一次" : "⚠️ 总开关 RuntimeTuning.CatchUpEnabled **是关的** ⇒ 永远 1×") + "）");
        }
    }

    /// <summary>随机挑一个与行动者阵营相反、仍活着的单位（原目标已死时的目标转移）。</summary>
    static Battler PickLivingOpposite(Battler actor)
    {
        // Picks uniformly at random among active units on the other team with HP above 0,
        // excluding the actor. Returns null when there are none.
        if (actor == null) return null;
        var bm = BattleManager.GetInstance();
        if (bm == null || bm.battlers == null) return null;
        var living = new List<Battler>();
        for (var i = 0; i < bm.battlers.Count; i++)
        {
            var b = bm.battlers[i];
            if (b == null || b == actor || b.battlerTeam == actor.battlerTeam) continue;
            if (b.gameObject == null || !b.gameObject.activeInHierarchy || b.GetHp() <= 0) continue;
            living.Add(b);
        }
        if (living.Count == 0) return null;
        // The int overload of Random.Range excludes the upper bound, so the index is always within
        // the list.
        return living[Random.Range(0, living.Count)];
    }

    /// <summary>
    /// Removes queued type 4 frames that IsDroppableActionFrame accepts, deducting own costs as if
    /// they had played. Control and sync kinds stay, as do all other frame types.
    /// </summary>
    static void DropUnplayedActionFrames(string why)
    {
        if (_queue.Count == 0) return;
        var dropped = 0;
        // Iterates from the end so RemoveAt does not shift entries not yet visited.
        for (var i = _queue.Count - 1; i >= 0; i--)
        {
            var entry = _queue[i];
            if (!IsDroppableActionFrame(entry)) continue;
            ActPayload act = null;
            try { act = JsonUtility.FromJson<ActPayload>(entry.Data); } catch { }
            if (act != null)
            {
                var actor = TeamBattleClient.FindByWho(act.who);
                if (actor != null) ConsumeOwnUseForAct(actor, act);   // 不演了，但本机消耗照扣
            }
            _queue.RemoveAt(i);
            dropped++;
        }
        if (dropped > 0)
            Debug.Log($"[TeamBattle] {why}：丢掉队里还没播的行动帧 {dropped} 条（主机已结算，不再多演一轮；伤害/死亡/状态/消耗帧一条不动）");
    }

    /// <summary>
    /// Only type 4 frames that parse can be dropped. Lockstep control, turn, mount and shield,
    /// summon, legend and world-boss state kinds are kept. Any other kind returns true.
    /// </summary>
    static bool IsDroppableActionFrame(FrameEntry e)
    {
        if (e == null || e.Type != 4) return false;
        ActPayload act = null;
        try { act = JsonUtility.FromJson<ActPayload>(e.Data); } catch { }
        if (act == null) return false;
        switch (act.kind)
        {
            case "yourTurn":
            case "cmdOpen":
            case "cmdProgress":
            case "cmdClose":
            case "updown":
            case "tankgone":
            case "shieldbroken":
            case "summon":
            case "legend":
            case "worldBossState":
                return false;
            default:
                return true;
        }
    }

    /// <summary>快照类帧的合并键：同键只保留最新一条。null = 不合并。</summary>
    internal static string MergeKey(int type, string dataJson)
    {
        // Merge keys: every type 17 frame shares "state". Type 13 merges by who, kind, item and
        // hole. Type 23 merges by who, buff id and op. Example: two "u|b|+|..." buff frames merge,
        // but "u|b|-" does not merge with them.
        if (type == 17) return "state";
        if (type == 13)
        {
            CostPayload cost = null;
            try { cost = JsonUtility.FromJson<CostPayload>(dataJson); } catch { }
            if (cost == null) return null;
            return "cost:" + cost.who + ":" + cost.kind + ":" + cost.itemId + ":" + cost.hole;
        }
        if (type == 23)
        {
            var parts = (dataJson ?? "").Split('|');
            if (parts.Length < 3) return null;
            return "buff:" + parts[0] + ":" + parts[1] + ":" + parts[2];
        }
        return null;
    }

    /// <summary>
    /// Removes every older queued entry with the same key. A new frame with a null key removes
    /// nothing.
    /// </summary>
    static void MergeEquivalent(int type, string dataJson)
    {
        var key = MergeKey(type, dataJson);
        if (key == null || _queue.Count == 0) return;
        for (var i = _queue.Count - 1; i >= 0; i--)
        {
            var other = MergeKey(_queue[i].Type, _queue[i].Data);
            if (other == null || other != key) continue;
            Debug.Log($"[TeamBattle] 快照合并：淘汰队中旧条 type={_queue[i].Type} seq={_queue[i].Seq}（键 {key}，只播最新一条）");
            _queue.RemoveAt(i);
        }
    }

    /// <summary>
    /// Runs for as long as the BattleManager that started it exists. Each pass either handles idle
    /// reporting or dequeues one frame and runs its handler to completion before the next.
    /// </summary>
    static IEnumerator QueueLoop()
    {
        while (true)
        {
            // With the queue empty, the speed returns to 1x. After frames have played, one
            // playback-done is sent with the highest received seq, and that same seq is resent
            // every 4 s until a newer frame arrives.
            if (_queue.Count == 0)
            {
                PresentationSpeed = BattleFxReplay.PresentationSpeed = 1f;
                if (_playedSinceReport)
                {
                    _playedSinceReport = false;
                    _playbackDoneRetrySeq = TeamBattleClient.MaxRxSeq;
                    _playbackDoneRetryPending = true;
                    _playbackDoneRetryAt = Time.unscaledTime + PlaybackDoneRetryIntervalSec;
                    Debug.Log($"[TeamBattle] 回放队列已排空 → 报\"播完了\" 固定水位 seq={_playbackDoneRetrySeq}（主机确认后才可开下一轮）");
                    TeamBattleClient.SendPlaybackDone(_playbackDoneRetrySeq);
                }
                else if (_playbackDoneRetryPending && Time.unscaledTime >= _playbackDoneRetryAt)
                {
                    _playbackDoneRetryAt = Time.unscaledTime + PlaybackDoneRetryIntervalSec;
                    Debug.LogWarning($"[TeamBattle] 尚未观察到更高主机帧 → 重发固定播完水位 seq={_playbackDoneRetrySeq}");
                    TeamBattleClient.SendPlaybackDone(_playbackDoneRetrySeq);
                }
                yield return null;
                continue;
            }

            // Recomputed before each frame from the current backlog, so catch-up stops on its own
            // as the queue shrinks.
            PresentationSpeed = ComputePresentationSpeed(RuntimeTuning.CatchUpEnabled, _queue.Count, RuntimeTuning.QueueWarnDepth, RuntimeTuning.CatchUpSpeed);
            BattleFxReplay.PresentationSpeed = PresentationSpeed;
            // Head of the queue. NoteDequeued marks that something played, so the next idle pass
            // reports playback-done.
            var entry = _queue[0];
            _queue.RemoveAt(0);
            NoteDequeued();
            IEnumerator handler;
            // Damage with a batch id and all death frames use gathering handlers that may pull
            // further entries off the queue.
            if (entry.Type == 6 && entry.Batch > 0) handler = HandleDamageBatch(entry);
            else if (entry.Type == 7) handler = HandleDead(entry);
            else
            {
                switch (entry.Type)
                {
                    case 4: handler = HandleAct(entry.Data); break;
                    case 6: handler = HandleDamage(entry.Data, true); break;
                    case 3: handler = HandleTurn(entry.Data); break;
                    case 12: handler = HandleEnd(entry.Data); break;
                    case 13: handler = HandleCost(entry.Data); break;
                    case 17: handler = HandleState(entry.Data); break;
                    case 23: handler = HandleBuff(entry.Data); break;
                    case 26: handler = HandleHeal(entry.Data); break;
                    default: handler = null; break;
                }
            }
            // Types with no handler are skipped without a yield, so the loop moves straight on.
            if (handler == null) continue;
            // 单个事件的异常就地隔离，不拖垮整条回放队列
            while (true)
            {
                // The handler is stepped by hand because C# does not allow yield return inside a
                // try block that has a catch clause. An exception ends only this frame's handler.
                bool moved;
                try { moved = handler.MoveNext(); }
                catch (System.Exception ex)
                {
                    Debug.LogWarning($"[TeamBattle] 回放事件异常（已隔离）type={entry.Type} {ex.Message}\n{ex.StackTrace}");
                    break;
                }
                if (!moved) break;
                // Yielding the handler's Current lets Unity run nested IEnumerators and wait
                // objects as usual.
                yield return handler.Current;
            }
        }
    }

    /// <summary>
    /// Plays one type 4 act frame. Control kinds (world-boss cast and state, lockstep open,
    /// progress and close, mount and shield, yourTurn) are handled and return before the battle
    /// beat. Then come summon, legend and auto, then text-only acts, and finally animated acts with
    /// targets.
    /// </summary>
    static IEnumerator HandleAct(string dataJson)
    {
        ActPayload p = null;
        try { p = JsonUtility.FromJson<ActPayload>(dataJson); } catch { }
        if (p == null) yield break;
        var bm = BattleManager.GetInstance();
        if (bm == null) yield break;

        // Played only when the who is the fixed boss, this client is not the world-boss reporter
        // and arg is a non-negative skill index. An index above 3 is ignored.
        if (p.kind == "worldBossCast")
        {
            var boss = TeamBattleClient.FindByWho(p.who);
            if (TorsaVia.WorldBoss.WorldBossBattle.IsFixed(boss) && !TorsaVia.WorldBoss.WorldBossBattle.Ledger.Reporter
                && int.TryParse(p.arg, out var skillIndex) && skillIndex >= 0)
            {
                if (skillIndex > 3) yield break;
                var castTargets = new List<Battler>();
                foreach (var w in (p.targets ?? "").Split('|'))
                {
                    var t = TeamBattleClient.FindByWho(w);
                    // Only player-team units are kept as cast targets. With none, nothing is
                    // played.
                    if (t != null && t.battlerTeam == BattlerTeam.Player) castTargets.Add(t);
                }
                if (castTargets.Count > 0)
                    yield return TorsaVia.WorldBoss.WorldBossSkillVisual.Play(boss, castTargets, skillIndex);
            }
            yield break;
        }
        if (p.kind == "worldBossState")
        {
            TorsaVia.WorldBoss.WorldBossBattle.ReceiveMechanics(p.arg);
            yield break;
        }
        // Opens the lockstep window. Mirror enemies are made visible, own progress is cleared and
        // the own menu is advanced for the first unit without a command.
        if (p.kind == "cmdOpen")
        {
            if (TeamBattleClient.IsHostMode) yield break;
            bm.EnsureAllMirrorEnemiesAppeared("轮到本机出招（锁步窗口）");
            _cmdWindowOpen = true;
            _myCmdDone.Clear();
            ResetLockstepProgress();
            bm.NoteLockstepWindow();
            Debug.Log("[TeamBattle] ★t53 收到锁步 cmdOpen → 本机整队一起选招（不再等逐方 yourTurn）");
            AdvanceOwnCommandMenu(bm);
            yield break;
        }
        // The arg has the form "done/total", for example "2/3". Anything else leaves the mate
        // badge unchanged.
        if (p.kind == "cmdProgress")
        {
            if (TeamBattleClient.IsHostMode) yield break;
            var parts = string.IsNullOrEmpty(p.arg) ? new string[0] : p.arg.Split('/');
            if (parts.Length == 2 && int.TryParse(parts[0], out var doneCount) && int.TryParse(parts[1], out var totalCount))
                bm.SetMateCmdProgress(doneCount, totalCount);
            else
                Debug.Log($"[TeamBattle] 锁步进度帧载荷看不懂（{p.arg}）→ 提示数字维持上一次");
            yield break;
        }
        // Closes the window, zeroing both badges, and ends the command phase. Uploads after this
        // are refused until the next cmdOpen.
        if (p.kind == "cmdClose")
        {
            if (TeamBattleClient.IsHostMode) yield break;
            CloseLockstepWindow(bm, "主机收招完成、本轮开打");
            bm.EndCommandPhase();
            yield break;
        }
        // Applied on participants only. On the host, OnFrameAct handles and relays these kinds
        // instead.
        if (p.kind == "updown" || p.kind == "tankgone" || p.kind == "shieldbroken")
        {
            if (TeamBattleClient.IsHostMode) yield break;
            HandleUpDownFrame(p.kind, p.arg);
            yield break;
        }
        // The single-unit turn path. An unknown unit is ignored. While AutoRestOfPhase is on, the
        // unit is auto-confirmed at once and the wait flags cleared. Otherwise its menu and idle
        // timer start.
        if (p.kind == "yourTurn")
        {
            var mine = TeamBattleClient.FindByWho(p.who);
            if (mine == null) yield break;
            bm.EnsureAllMirrorEnemiesAppeared("轮到本机出招");
            Debug.Log($"[TeamBattle] 参战端轮到我 {p.who}");
            _waitingMyTurn = true;
            _myTurnWho = p.who;
            if (bm.AutoRestOfPhase)
            {
                _waitingMyTurn = false;
                _myTurnWho = "";
                bm.AutoConfirm(mine);
            }
            else
            {
                var msg = BattleMsgPanel.GetInstance();
                if (msg != null) msg.Close();
                var menu = BattleMenuPanel.GetInstance();
                if (menu != null) menu.Active(mine);
                bm.StartIdleTimer(mine);
            }
            yield break;
        }

        // Frames played while a window is open count as a flow beat. All others mark the battle as
        // executing.
        if (_cmdWindowOpen) bm.NoteFlowBeat();
        else bm.NoteBattleExecuting();

        // Example arg "e1|1.5,2|Name|2" summons e1 at (1.5,2) named Name with legend 2. An empty
        // first field falls back to the frame's who.
        if (p.kind == "summon")
        {
            // arg = 敌人id|x,y|名字|变异等级
            var parts = string.IsNullOrEmpty(p.arg) ? new string[0] : p.arg.Split('|');
            var enemyId = parts.Length != 0 && parts[0].Length > 0 ? parts[0] : p.who;
            var x = 0f;
            var y = 0f;
            if (parts.Length > 1)
            {
                var xy = parts[1].Split(',');
                if (xy.Length == 2 && float.TryParse(xy[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var px) && float.TryParse(xy[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var py))
                {
                    x = px;
                    y = py;
                }
            }
            var name = parts.Length > 2 && !string.IsNullOrEmpty(parts[2]) ? parts[2] : null;
            if (!string.IsNullOrEmpty(enemyId))
            {
                var countBefore = bm.battlers.Count;
                bm.EnsureRemoteEnemy(enemyId, x, y, name);
                // The legend level is applied only if EnsureRemoteEnemy added a unit, to the last
                // battler in the list, and only for values 0..3.
                if (bm.battlers.Count > countBefore && parts.Length > 3 && int.TryParse(parts[3], out var legend) && legend >= 0 && legend <= 3)
                    bm.battlers[bm.battlers.Count - 1].legendLevel = legend;
            }
            yield break;
        }
        // Example arg "2@500@affix" sets legend 2, max HP 500 with current HP filled to 500, and
        // the affix. Missing or unparsable parts leave those fields unchanged.
        if (p.kind == "legend")
        {
            // arg = 变异等级@血量上限@词条
            var unit = TeamBattleClient.FindByWho(p.who);
            if (unit != null)
            {
                var parts = string.IsNullOrEmpty(p.arg) ? new string[0] : p.arg.Split('@');
                if (parts.Length != 0 && int.TryParse(parts[0], out var legend)) unit.legendLevel = legend;
                if (parts.Length > 1 && int.TryParse(parts[1], out var hpMax))
                {
                    unit.enemyHpMax = hpMax;
                    unit.enemyHp = hpMax;
                }
                if (parts.Length > 2 && !string.IsNullOrEmpty(parts[2])) unit.legendAffixId = parts[2];
                Debug.Log($"[TeamBattle] 参战端变异同步 {p.who} lv={unit.legendLevel}{(string.IsNullOrEmpty(unit.legendAffixId) ? "" : " 词条=" + unit.legendAffixId)}");
            }
            yield break;
        }
        // Auto frames carry no presentation.
        if (p.kind == "auto") yield break;

        // Without the message panel the frame cannot play and is dropped with a one-time warning.
        var panel = BattleMsgPanel.GetInstance();
        if (panel == null)
        {
            WarnDrop("HandleAct", 4, p.who, "战斗面板尚未就绪（还没进战斗画面，入队的事件等进场后播）");
            yield break;
        }
        // The action name shown depends only on the suffix of arg (_0, _1, _2, anything else).
        if (p.actObj == "WorldBossBossAction")
        {
            var actionName = p.arg.EndsWith("_0") ? "护盾召唤" : p.arg.EndsWith("_1") ? "冻结" : p.arg.EndsWith("_2") ? "强力单体攻击" : "群体攻击";
            panel.OpenAuto("世界BOSS：" + actionName, true, () => { }, MirrorMsgAutoCloseSec, false);
            yield break;
        }
        // An act with no arg is shown as one line of text chosen by kind, with a generic line for
        // unknown kinds.
        if (string.IsNullOrEmpty(p.arg))
        {
            // 纯文本行动（防御/掩护/逃跑/观望）
            var unit = TeamBattleClient.FindByWho(p.who);
            if (unit == null)
            {
                WarnDrop("HandleAct(纯文本行动)", 4, p.who, "FindByWho 找不到该单位（who 失配）");
                yield break;
            }
            string text;
            if (p.kind == "Fangyu") text = unit.GetBattlerName() + " 在防御";
            else if (p.kind == "Yanhu") text = unit.GetBattlerName() + " 在掩护";
            else if (p.kind == "Escape") text = unit.GetBattlerName() + " 逃跑了...";
            else if (p.kind == "EscapeFail") text = "但" + unit.GetBattlerName() + "被怪物包围了！";
            else if (p.kind == "Idel") text = unit.GetBattlerName() + " 正在观望";
            else text = unit.GetBattlerName() + " 行动！";
            panel.OpenAuto(text, true, () => { }, MirrorMsgAutoCloseSec, false);
            yield break;
        }

        var actor = TeamBattleClient.FindByWho(p.who);
        // Acts from unknown or already dead actors are skipped, so no animation plays for a
        // corpse.
        if (actor == null || actor.GetHp() <= 0)
        {
            WarnDrop("HandleAct", 4, p.who, actor == null ? "FindByWho 找不到行动者（who 失配 / 未注入主机队）" : "行动者 HP<=0（已阵亡，演出跳过）");
            yield break;
        }
        bm.EnsureMirrorEnemyAppeared(actor);
        // Own costs are deducted when the act plays. The dedup set keeps a dropped-then-played
        // frame from deducting twice.
        ConsumeOwnUseForAct(actor, p);
        var targets = new List<Battler>();
        // whoCount counts every non-empty listed target, found or not. It separates "all targets
        // gone" from "no targets given".
        var whoCount = 0;
        if (!string.IsNullOrEmpty(p.targets))
        {
            foreach (var w in p.targets.Split('|'))
            {
                if (string.IsNullOrEmpty(w)) continue;
                whoCount++;
                var t = TeamBattleClient.FindByWho(w);
                if (t != null) targets.Add(t);
            }
        }
        panel.Open(actor.GetBattlerName() + (p.kind == "enemy" ? " 发动攻击！" : " 行动！"), true, () => { }, false);
        // 世界BOSS：打固定 BOSS 的攻击按命中帧逐段驱动演出
        if (TorsaVia.WorldBoss.WorldBossBattle.Active
            && (targets.Count == 0 || targets.All(TorsaVia.WorldBoss.WorldBossBattle.IsFixed))
            && BattleFxReplay.SupportsHitDrivenPlayback(actor, p.arg, p.kind, p.actObj))
        {
            // For hit-driven world-boss playback, earlier entries for this actor are replaced,
            // with HitsLeft set to max(1, times). Nothing plays now. Each later damage frame from
            // this actor plays one hit.
            _fxPendings.RemoveAll(x => x.Who == p.who);
            _fxPendings.Add(new FxPending { Who = p.who, Key = p.arg, Obj = p.actObj, Hole = p.hole, Kind = p.kind, HitDriven = true, HitsLeft = Mathf.Max(1, p.times) });
            yield break;
        }
        // When targets were listed but none resolve, one random living opponent stands in, so the
        // attack still has a trajectory.
        if (targets.Count == 0 && whoCount > 0)
        {
            var fallback = PickLivingOpposite(actor);
            if (fallback != null)
            {
                targets.Add(fallback);
                Debug.Log($"[TeamBattle][Fx] ★**目标转移**（原版口径）：帧里带了 {whoCount} 个 who，但本机都解析不到（目标已死）⇒ 转移到还活着的目标：{TeamBattleClient.WhoOf(fallback)}（2026-10-05 修：原来一律\"不猜\" ⇒ 只播枪口没弹道 ⇒ 双重看起来只有一炮）");
            }
        }
        // Still no target: only the firing part plays now, and the hit part waits in the pending
        // list for a damage frame from this actor.
        if (targets.Count == 0)
        {
            PushFxPending(p.who, p.arg, p.actObj, p.hole);
            Debug.Log($"[TeamBattle][Fx] act 没带目标（who={p.who} kind={p.kind} 帧里who数={whoCount}）⇒ 只播开火，命中段等伤害帧用真目标补（不猜）");
        }
        Debug.Log($"[TeamBattle][Fx] act kind={p.kind} who={p.who} arg={p.arg} obj={p.actObj} 目标数={targets.Count} times={p.times} hole={p.hole}");
        // The finally block clears the held weapon even if playback throws or the coroutine is
        // stopped.
        try
        {
            yield return BattleFxReplay.PlayAct(actor, p.arg, p.kind, targets, p.times, p.hole, p.actObj);
        }
        finally
        {
            BattleFxReplay.CleanupHoldWeapon(actor);
        }
    }

    /// <summary>
    /// Cost sync. Skill costs apply to any player-team unit. Ammo and shell costs apply only to
    /// this account's units riding a tank, and only ever lower local counts.
    /// </summary>
    static IEnumerator HandleCost(string dataJson)
    {
        CostPayload cost = null;
        try { cost = JsonUtility.FromJson<CostPayload>(dataJson); } catch { }
        if (cost == null) yield break;
        var unit = TeamBattleClient.FindByWho(cost.who);
        if (unit == null) yield break;
        if (cost.kind == "Skill")
        {
            if (unit.battlerTeam == BattlerTeam.Player)
                TeamBattleClient.ApplySkillCost(unit, cost.itemId, cost.value, cost.full == 1);
            yield break;
        }
        if (!IsSelfWho(cost.who)) yield break;
        if (unit.tankStat == null) yield break;
        var tank = unit.tankStat;
        // Lowers the weapon's ammo to the host's value. A host value above the local one is logged
        // and ignored.
        if (cost.kind == "Ammo")
        {
            var weapon = FindHoleAmmo(tank, cost.itemId, cost.hole);
            if (weapon == null)
            {
                Debug.LogWarning($"[TeamBattle] 消耗同步：本机找不到武器实例 {cost.itemId}（hole={cost.hole}）");
                yield break;
            }
            if (cost.value < weapon.ammoNum)
            {
                Debug.Log($"[TeamBattle] 参战端同步弹仓 {cost.itemId} {weapon.ammoNum} → {cost.value}");
                weapon.ammoNum = cost.value;
            }
            else if (cost.value > weapon.ammoNum)
            {
                Debug.LogWarning($"[TeamBattle] 消耗同步异常：主机说弹仓剩 {cost.value}，本机只有 {weapon.ammoNum}（已按本机为准，不增加）");
            }
        }
        else if (cost.kind == "Shell")
        {
            // Removes shells from the end of the list until the total reaches the target. Example:
            // stacks [2,3], have 5, target 2: the last stack gives 3 and is removed, leaving 2.
            var target = Mathf.Max(0, cost.value);
            var have = TeamBattleClient.CountTankAmmo(tank, cost.itemId);
            if (have <= target) yield break;
            for (var i = tank.ammos.Count - 1; i >= 0 && have > target; i--)
            {
                var shell = tank.ammos[i];
                if (shell == null || shell.id != cost.itemId) continue;
                var take = Mathf.Min(shell.num, have - target);
                shell.num -= take;
                have -= take;
                if (shell.num <= 0) tank.ammos.RemoveAt(i);
            }
            Debug.Log($"[TeamBattle] 参战端同步炮弹 {cost.itemId} → 剩余 {target}");
        }
    }

    /// <summary>
    /// Matching the item id wins over the hole index. The index is used only when no hole holds
    /// that id and it is in range.
    /// </summary>
    static ItemInstance FindHoleAmmo(TankStat ts, string itemId, int hole)
    {
        if (ts == null || ts.holes == null) return null;
        if (!string.IsNullOrEmpty(itemId))
            foreach (var w in ts.holes)
                if (w != null && w.id == itemId) return w;
        if (hole >= 0 && hole < ts.holes.Length) return ts.holes[hole];
        return null;
    }

    /// <summary>
    /// Example payload "u|b|+|3|2|fx|r" adds buff b to u for 3 turns at intensity 2 with effect
    /// object fx and remark r. Any op other than "-" adds. Fewer than 3 fields drop the frame.
    /// </summary>
    static IEnumerator HandleBuff(string dataJson)
    {
        // 载荷：who|id|op|turnLeft|intensity|animId|remark（op="-" 为移除）
        var parts = (dataJson ?? "").Split('|');
        if (parts.Length < 3)
        {
            WarnDrop("HandleBuff", 23, "", "载荷段数不足（期望 who|id|op|turnLeft|intensity|animId|remark）");
            yield break;
        }
        var who = parts[0];
        var id = parts[1];
        var remove = parts[2] == "-";
        var turnLeft = 0;
        var intensity = 0;
        // Unparsable numbers stay 0. ApplyBuffState turns a turnLeft of 0 into 1.
        if (parts.Length > 3) int.TryParse(parts[3], out turnLeft);
        if (parts.Length > 4) int.TryParse(parts[4], out intensity);
        var animId = parts.Length > 5 ? parts[5] : "";
        var remark = parts.Length > 6 ? parts[6] : "";
        var unit = TeamBattleClient.FindByWho(who);
        if (unit == null)
        {
            WarnDrop("HandleBuff", 23, who, "FindByWho 找不到该单位（who 失配 / 未注入主机队）");
            yield break;
        }
        if (remove)
        {
            // On removal, the effect object named on the existing buff is preferred over the one
            // in the frame.
            var existing = unit.GetBuffNum(id);
            var anim = existing != null && !string.IsNullOrEmpty(existing.animId) ? existing.animId : animId;
            unit.RemoveBuff(id);
            DestroyBuffAnimObj(unit, anim);
            // The UnderTheGround buff also switches the sprite: index 0 when it is removed, 1 when
            // it is added.
            if (id == BuffID.UnderTheGround) unit.UpdateSpriteForIndex(0);
            Debug.Log($"[TeamBattle] 参战端状态同步：移除 {id} who={who}");
            yield break;
        }
        if (ApplyBuffState(unit, id, turnLeft, intensity, animId, remark))
        {
            if (id == BuffID.UnderTheGround) unit.UpdateSpriteForIndex(1);
            Debug.Log($"[TeamBattle] 参战端状态同步：{id} who={who} 剩余={turnLeft} 强度={intensity}{(string.IsNullOrEmpty(animId) ? "" : " 特效=" + animId)}");
        }
        else
        {
            WarnDrop("HandleBuff", 23, who, "本机加不上这个状态（该单位已阵亡 / 状态互斥）");
        }
    }

    /// <summary>
    /// Shows the attacker's and defender's affix labels, and the extra critical effect only when
    /// both critical flags are set.
    /// </summary>
    internal static void ReplayAffixes(DamagePayload payload, Battler target)
    {
        if (payload == null) return;
        BattleCombatText.ShowLabel(TeamBattleClient.FindByWho(payload.atk), payload.affixText);
        BattleCombatText.ShowLabel(target, payload.defenderAffixText);
        if (payload.critical && payload.superCritical)
            BattleCombatText.SuperCritical(TeamBattleClient.FindByWho(payload.atk));
    }

    /// <summary>
    /// Example payload "u|80|20|text" sets u's HP to 80, logs +20 and shows "text" as combat text.
    /// Non-numeric values or an amount of 0 or less drop the frame.
    /// </summary>
    static IEnumerator HandleHeal(string dataJson)
    {
        // 载荷：who|绝对hp|回量[|文字]
        var parts = (dataJson ?? "").Split('|');
        if (parts.Length < 3)
        {
            WarnDrop("HandleHeal", 26, "", "载荷段数不足（期望 who|绝对hp|回量）");
            yield break;
        }
        var who = parts[0];
        if (!int.TryParse(parts[1], out var hp) || !int.TryParse(parts[2], out var amount) || amount <= 0)
        {
            WarnDrop("HandleHeal", 26, who, "数值解析失败/回量非正（" + dataJson + "）");
            yield break;
        }
        var unit = TeamBattleClient.FindByWho(who);
        if (unit == null)
        {
            WarnDrop("HandleHeal", 26, who, "FindByWho 找不到该单位（who 失配 / 未注入主机队）");
            yield break;
        }
        var bm = BattleManager.GetInstance();
        if (bm != null) bm.NoteBattleExecuting();
        if (unit.battlerTeam == BattlerTeam.Enemy)
        {
            // The absolute HP is floored at 1, so a heal frame never leaves a unit at 0.
            unit.enemyHp = Mathf.Max(1, hp);
        }
        else if (unit.actorStat != null)
        {
            unit.actorStat.hp = Mathf.Max(1, hp);
            var menu = BattleMenuPanel.GetInstance();
            if (menu != null) menu.RefreshBottom();
        }
        // The fourth field, when present, is shown as combat text over the unit.
        if (parts.Length > 3) BattleCombatText.Trigger(unit, parts[3]);
        Debug.Log($"[TeamBattle] 参战端回血同步 {who} +{amount} → 绝对值={hp}");
        var panel = BattleMsgPanel.GetInstance();
        if (panel != null)
            panel.OpenAuto(unit.GetBattlerName() + " 恢复了 " + amount + " 点生命！", true, () => { }, MirrorMsgAutoCloseSec, false);
    }

    /// <summary>
    /// A turnLeft of 0 or less becomes 1. After AddBuff, turnLeft, intensity and remark are
    /// overwritten with the host values, so a buff that already exists is reset to them. Returns
    /// false on exception or a null buff.
    /// </summary>
    static bool ApplyBuffState(Battler b, string id, int turnLeft, int intensity, string animId, string remark)
    {
        if (b == null || string.IsNullOrEmpty(id)) return false;
        if (turnLeft <= 0) turnLeft = 1;
        BuffInstance buff;
        try { buff = b.AddBuff(id, turnLeft); }
        catch (System.Exception ex)
        {
            Debug.LogWarning($"[TeamBattle] 状态同步：本机加不上 {id}（{ex.Message}）");
            return false;
        }
        if (buff == null) return false;
        buff.turnLeft = turnLeft;
        buff.intensity = intensity;
        buff.remark = remark;
        if (!string.IsNullOrEmpty(animId))
        {
            buff.animId = animId;
            // The effect object is created only when the unit has no child with that name, so
            // repeated syncs do not stack effects.
            if (b.transform.Find(animId) == null) ActionUtil.CreateBuffAnimObj(b, animId);
        }
        return true;
    }

    /// <summary>
    /// The object is hidden before Destroy because Unity destroys it only at the end of the frame.
    /// </summary>
    static void DestroyBuffAnimObj(Battler b, string animId)
    {
        if (b == null || string.IsNullOrEmpty(animId)) return;
        var anim = b.transform.Find(animId);
        if (anim == null) return;
        anim.gameObject.SetActive(false);
        Object.Destroy(anim.gameObject);
    }

    /// <summary>AoE 同批伤害帧：短暂聚批后一次播完（最后一条才停顿）。</summary>
    static IEnumerator HandleDamageBatch(FrameEntry head)
    {
        // While a world boss is active, a batched frame with wbKind above 0 plays alone. Its batch
        // mates stay queued and each takes the same path.
        if (TorsaVia.WorldBoss.WorldBossBattle.Active)
        {
            DamagePayload first = null;
            try { first = JsonUtility.FromJson<DamagePayload>(head.Data); } catch { }
            if (first != null && first.wbKind > 0)
            {
                yield return HandleDamage(head.Data, true);
                yield break;
            }
        }
        // Gathers entries with the same batch id from the front of the queue until another frame
        // type is waiting, the queue has been quiet for 0.5 s, or 2 s have passed in total.
        var batch = new List<FrameEntry> { head };
        var startedAt = TeamBattleClient.FrameNow();
        var lastArrival = startedAt;
        while (true)
        {
            var took = false;
            while (_queue.Count > 0 && _queue[0].Type == 6 && _queue[0].Batch == head.Batch)
            {
                batch.Add(_queue[0]);
                _queue.RemoveAt(0);
                took = true;
            }
            if (took)
            {
                lastArrival = TeamBattleClient.FrameNow();
                continue;
            }
            // Another frame waiting at the front ends gathering at once, so order with other types
            // is kept.
            if (_queue.Count > 0) break;
            var now = TeamBattleClient.FrameNow();
            if (now - lastArrival >= BatchGatherQuietSec || now - startedAt >= BatchGatherCapSec) break;
            yield return null;
        }
        if (batch.Count > 1)
            Debug.Log($"[TeamBattle] AoE 同批合并演出：batch={head.Batch} 伤害帧={batch.Count} 条一次播完 聚批={((TeamBattleClient.FrameNow() - startedAt) * 1000f):F0}ms");
        // Only the last damage frame of the batch waits afterwards. The others play back to back.
        for (var i = 0; i < batch.Count; i++)
            yield return HandleDamage(batch[i].Data, i == batch.Count - 1);
    }

    /// <summary>
    /// Plays one damage frame: the world-boss ledger path, or the pending hit tail followed by a
    /// miss or by damage, float text, tank overflow and the host HP correction. hold adds a short
    /// pause scaled by the catch-up speed.
    /// </summary>
    static IEnumerator HandleDamage(string dataJson, bool hold = true)
    {
        DamagePayload p = null;
        try { p = JsonUtility.FromJson<DamagePayload>(dataJson); } catch { }
        if (p == null) yield break;
        var bm = BattleManager.GetInstance();
        if (bm == null) yield break;
        var msgPanel = BattleMsgPanel.GetInstance();
        if (msgPanel == null)
        {
            WarnDrop("HandleDamage", 6, p.who, "战斗面板尚未就绪（还没进战斗画面）");
            yield break;
        }
        var target = TeamBattleClient.FindByWho(p.who);
        if (target == null)
        {
            WarnDrop("HandleDamage", 6, p.who, "FindByWho 找不到目标（who 失配 / 未注入主机队）");
            yield break;
        }
        bm.EnsureMirrorEnemyAppeared(target);
        bm.NoteBattleExecuting();
        Debug.Log($"[TeamBattle][Fx] damage who={p.who} atk={p.atk} dmg={p.dmg} miss={p.miss} 待补={_fxPendings.Count}");

        // 世界BOSS：打在固定 BOSS 上的伤害交给 BOSS 账本结算
        if (p.wbKind > 0 && TorsaVia.WorldBoss.WorldBossBattle.IsFixed(target))
        {
            // The impact closure runs at most once, whether PlayAct invokes it or it is called
            // directly after.
            var applied = false;
            System.Action<Battler> impact = _ =>
            {
                if (applied) return;
                applied = true;
                ReplayAffixes(p, target);
                var text = TorsaVia.WorldBoss.WorldBossBattle.ReceiveHit(p);
                // wbKind 3 records damage, reaction and the float number. wbKind 5 shows a miss.
                // Any other kind shows the ReceiveHit text.
                if (p.wbKind == 3)
                {
                    BattleDamageTally.Add(p.atk, p.dmg);
                    BattleHitReaction.Replay(target, TeamBattleClient.FindByWho(p.atk), p.dmg, p.miss > 0, p.critical, 0f);
                    BattleFloatEvent.Emit(target, p.dmg, 3, p.critical, p.superCritical);
                }
                else if (p.wbKind == 5)
                {
                    BattleFloatEvent.EmitMiss(target);
                }
                else
                {
                    TorsaVia.WorldBoss.WorldBossBattleHud.FloatText(target, text);
                }
                msgPanel.OpenAuto(text, true, () => { }, MirrorMsgAutoCloseSec, false);
            };
            var bossPending = TakeFxPending(p.atk);
            var bossAttacker = TeamBattleClient.FindByWho(p.atk);
            if (bossPending != null && bossPending.HitDriven && bossAttacker != null)
                yield return BattleFxReplay.PlayAct(bossAttacker, bossPending.Key, bossPending.Kind, new List<Battler> { target }, 1, bossPending.Hole, bossPending.Obj, impact);
            // Called even after PlayAct. The applied flag makes this a no-op if the animation
            // already triggered it.
            impact(target);
            if (hold) yield return ScaledWait(0.12f);
            yield break;
        }

        // The damage tally here counts only frames with wbKind 0.
        if (p.wbKind == 0) BattleDamageTally.Add(p.atk, p.dmg);
        var reactionPlayed = false;
        // The hit reaction plays at most once, either from the hit tail callback or directly
        // below.
        System.Action<float> hitReaction = delay =>
        {
            if (reactionPlayed) return;
            reactionPlayed = true;
            ReplayAffixes(p, target);
            if (p.wbKind == 0)
                BattleHitReaction.Replay(target, TeamBattleClient.FindByWho(p.atk), p.dmg, p.miss > 0, p.critical, delay);
        };
        var pending = TakeFxPending(p.atk);
        if (pending != null)
        {
            var attacker = TeamBattleClient.FindByWho(p.atk);
            if (attacker != null)
            {
                bm.EnsureMirrorEnemyAppeared(attacker);
                // Only the first damage frame for a pending entry plays it as the first hit.
                var firstHit = pending.FirstHit;
                pending.FirstHit = false;
                Debug.Log($"[TeamBattle][Fx] 命中段补播（按 who 配对）：atk={p.atk} key={pending.Key} → 真目标 {target.GetBattlerName()}");
                yield return BattleFxReplay.PlayHitTail(attacker, pending.Key, target, firstHit, pending.Obj, pending.Hole, hitReaction);
            }
        }
        // A miss shows a zero-damage animation and a miss float. It does not apply damage.
        if (p.miss > 0)
        {
            bm.TakeDamageAnim(0, target);
            BattleFloatEvent.EmitMiss(target);
            msgPanel.OpenAuto(target.GetBattlerName() + " 躲开了攻击！", true, () => { }, MirrorMsgAutoCloseSec, false);
            if (hold) yield return ScaledWait(0.12f);
            yield break;
        }
        var source = string.IsNullOrEmpty(p.atk) ? null : TeamBattleClient.FindByWho(p.atk);
        if (!reactionPlayed) hitReaction(0f);
        // Damage is floored at 1, so a frame with dmg 0 still deals 1 locally. The host HP check
        // below then corrects the result.
        var result = target.TakeDamage(Mathf.Max(1, p.dmg), source);
        int floatKind;
        // Float kind: a tank with overflow damage is 1, a tank without is 0, a player on foot is
        // 2, an enemy is 3.
        if (target.tankStat != null) floatKind = result.Item2 > 0 ? 1 : 0;
        else if (target.battlerTeam == BattlerTeam.Player) floatKind = 2;
        else floatKind = 3;
        BattleFloatEvent.Emit(target, Mathf.Max(1, p.dmg), floatKind, p.critical, p.superCritical);
        if (target.tankStat != null && result.Item2 > 0)
        {
            try
            {
                var hidden = target.tankStat.OnGetOverDamage(result.Item2, false);
                if (hidden != null)
                {
                    msgPanel.OpenAuto(hidden.GetMsgStr(), false, () => { }, MirrorMsgAutoCloseSec, false);
                    target.RefreshTankMaoyanAnim();
                    if (BattleMenuPanel.GetInstance() != null) BattleMenuPanel.GetInstance().RefreshBottom();
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogWarning($"[TeamBattle][Fx] 战车损坏提示跳过 {target.GetBattlerName()} {ex.Message}");
            }
        }
        // The host HP wins. Example: local 40, host 35, so HP is set to 35 and the animation uses
        // 35.
        if (p.hp != result.Item1)
        {
            Debug.LogWarning($"[TeamBattle] 参战端血量与主机不一致 → 采用权威值 {target.GetBattlerName()} 本机={result.Item1} 主机={p.hp}");
            target.SetExternalHp(p.hp);
            result = (p.hp, result.Item2);
        }
        bm.TakeDamageAnim(result.Item1, target);
        msgPanel.OpenAuto(string.Format("{0} 损伤了 {1}！", target.GetBattlerName(), p.dmg), true, () => { }, MirrorMsgAutoCloseSec, false);
        if (hold) yield return ScaledWait(0.12f);
    }

    /// <summary>
    /// Example: 0.12 s at speed 2 waits 0.06 s. Speeds below 1 are treated as 1, so a wait never
    /// grows.
    /// </summary>
    static WaitForSeconds ScaledWait(float sec) => new WaitForSeconds(sec / Mathf.Max(1f, PresentationSpeed));

    /// <summary>同一波阵亡帧聚齐后一次同时播。</summary>
    static IEnumerator HandleDead(FrameEntry head)
    {
        // Gathers every consecutive type 7 frame, whatever its batch, until another frame waits,
        // 0.25 s pass quietly or 0.8 s in total, then plays all deaths in one animation.
        var batch = new List<FrameEntry> { head };
        var startedAt = TeamBattleClient.FrameNow();
        var lastArrival = startedAt;
        while (true)
        {
            var took = false;
            while (_queue.Count > 0 && _queue[0].Type == 7)
            {
                batch.Add(_queue[0]);
                _queue.RemoveAt(0);
                took = true;
            }
            if (took)
            {
                lastArrival = TeamBattleClient.FrameNow();
                continue;
            }
            if (_queue.Count > 0) break;
            var now = TeamBattleClient.FrameNow();
            if (now - lastArrival >= DeadGatherQuietSec || now - startedAt >= DeadGatherCapSec) break;
            yield return null;
        }
        var bm = BattleManager.GetInstance();
        if (bm == null) yield break;
        var panel = BattleMsgPanel.GetInstance();
        if (panel == null) yield break;
        bm.NoteBattleExecuting();
        var dead = new List<Battler>();
        foreach (var entry in batch)
        {
            DeadPayload d = null;
            try { d = JsonUtility.FromJson<DeadPayload>(entry.Data); } catch { }
            if (d == null) continue;
            var unit = TeamBattleClient.FindByWho(d.who);
            if (unit == null)
            {
                WarnDrop("HandleDead", 7, d.who, "FindByWho 找不到阵亡单位（who 失配 / 未注入主机队）");
                continue;
            }
            // A unit listed twice in one wave is handled once.
            if (dead.Contains(unit)) continue;
            var text = unit.battlerTeam == BattlerTeam.Player ? unit.GetBattlerName() + " 倒下了！" : "打倒了" + unit.GetBattlerName() + "！";
            panel.OpenAuto(text, true, () => { }, MirrorMsgAutoCloseSec, false);
            bm.EnsureMirrorEnemyAppeared(unit);
            Debug.Log($"[TeamBattle] 参战端单位阵亡 {d.who}（本批死亡帧={batch.Count}，一次同时播） 提示=\"{text}\"");
            if (unit.battlerTeam == BattlerTeam.Enemy)
            {
                // Each dead enemy with a config rolls its drop locally. The death is recorded for
                // gold only outside no-drop rules and when it is not the fixed world boss.
                if (DataUtil.TryGetEnemyConfig(unit.id, out var config))
                {
                    if (!BattleRules.NoDrop && !TorsaVia.WorldBoss.WorldBossBattle.IsFixed(unit))
                        GoldBattleFacts.Record(unit.GetInstanceID(), config.id, unit.legendLevel, config.hpMax);
                    bm.HandleEnemyDrop(unit.legendLevel, config, GameSetting.LEGEND_DROP_ITEM, unit.legendLevel);
                }
                else
                {
                    WarnDrop("HandleDead", 7, d.who, "阵亡敌人缺配置（DataUtil.TryGetEnemyConfig 落空）→ 本机不掷这件掉落（本场掉落会偏少）");
                }
            }
            dead.Add(unit);
        }
        if (dead.Count == 0) yield break;
        // Played only if at least one unit resolved, followed by a 0.9 s scaled wait.
        bm.DeadAnimOnly(dead, () => { });
        yield return ScaledWait(0.9f);
    }

    /// <summary>
    /// Turn start: records the turn number when above 0, shows the round trait, closes any lockstep
    /// window with badges zeroed, enters the wait-for-remote phase and notes the turn start for
    /// snapshots.
    /// </summary>
    static IEnumerator HandleTurn(string dataJson)
    {
        TurnPayload turn = null;
        try { turn = JsonUtility.FromJson<TurnPayload>(dataJson); } catch { }
        if (turn == null) yield break;
        Debug.Log($"[TeamBattle] 参战端回合 {turn.turnNum}");
        var beat = BattleManager.GetInstance();
        if (beat != null) beat.NoteFlowBeat();
        var bm = BattleManager.GetInstance();
        if (bm != null && turn.turnNum > 0) bm.turnNum = turn.turnNum;
        TeamBattleClient.NoteTurnNum(turn.turnNum);
        if (bm != null)
        {
            bm.ShowDesertRoundTrait();
            ClearLockstepWindow();
            bm.SetMineCmdProgress(0, 0);
            bm.SetMateCmdProgress(0, 0);
            bm.BeginWaitRemotePhase();
        }
        BattleSnapshotFeature.NoteTurnStart(bm);
        yield return null;
    }

    /// <summary>主机掉线：本机接管为主机，原主机那队单位交给自动出招，起本地回合循环。</summary>
    public static void TakeOverAsHost(long oldHostId)
    {
        // Clears participant state, then hands every player-team unit owned by the old host to
        // remote control and AI takeover, and starts the local loop. Without a BattleManager only
        // the state is cleared.
        PurgeForHostTakeover();
        var bm = BattleManager.GetInstance();
        _setupPending = false;
        _waitingMyTurn = false;
        _myTurnWho = "";
        ClearLockstepWindow();
        ClearFxPendings();
        if (bm == null)
        {
            Debug.LogWarning("[TeamBattle] 主机迁移：本机没有 BattleManager（不在战斗里？）→ 只切了角色标记");
            return;
        }
        var count = 0;
        foreach (var b in bm.battlers)
        {
            if (b == null || b.battlerTeam != BattlerTeam.Player || TeamBattleClient.GetUnitOwner(b) != oldHostId) continue;
            TeamBattleClient.RegisterRemoteControlled(b);
            bm.MarkAiTakeover(b);
            count++;
        }
        Debug.Log($"[TeamBattle] ★主机迁移：原主机那队 {count} 个单位已交给自动出招 → 起本地回合循环");
        bm.TakeOverLocalLoopAsHost();
    }

    /// <summary>主机权威状态对账：回合、血量（units=who@hp|…）、战车（tanks）、状态（buffs=who,turnLeft,intensity,id,animId,remark|…）。</summary>
    static IEnumerator HandleState(string dataJson)
    {
        // Reconciles with the host snapshot. The turn is taken when above 0. Units in the form
        // who@hp get their HP set when it differs, tank entries are applied as mount frames, and
        // buffs are synced per listed unit. Units that reach 0 here play a death animation.
        StatePayload state = null;
        try { state = JsonUtility.FromJson<StatePayload>(dataJson); } catch { }
        if (state == null) yield break;
        var bm = BattleManager.GetInstance();
        if (bm == null) yield break;
        bm.NoteFlowBeat();
        if (state.turn > 0)
        {
            bm.turnNum = state.turn;
            TeamBattleClient.NoteTurnNum(state.turn);
        }
        var fixedUnits = 0;
        var newlyDead = new List<Battler>();
        var missing = new List<string>();
        if (!string.IsNullOrEmpty(state.units))
        {
            foreach (var entry in state.units.Split('|'))
            {
                if (string.IsNullOrEmpty(entry)) continue;
                // Splits at the last '@', so a who containing '@' still parses. Example:
                // "123:2@45" gives who "123:2" and hp 45.
                var at = entry.LastIndexOf('@');
                if (at <= 0) continue;
                var who = entry.Substring(0, at);
                if (!int.TryParse(entry.Substring(at + 1), out var hp)) continue;
                var unit = TeamBattleClient.FindByWho(who);
                if (unit == null) { missing.Add(who); continue; }
                var oldHp = unit.GetExternalHp();
                if (oldHp == hp) continue;
                unit.SetExternalHp(hp);
                fixedUnits++;
                Debug.Log($"[TeamBattle] 状态同步：{who} HP {oldHp} → {hp}{(hp <= 0 ? "（掉线期间被打死，补死亡处理）" : "")}");
                // Only a change from alive to 0 or less counts as a new death. A unit already at 0
                // is not animated again.
                if (hp <= 0 && oldHp > 0) newlyDead.Add(unit);
            }
        }
        if (state.tanks != null)
        {
            foreach (var t in state.tanks.Split('|'))
                if (!string.IsNullOrEmpty(t)) HandleUpDownFrame("updown", t);
        }
        // A non-null buffs field, even an empty one, makes every unit listed in units lose any
        // local buff the host does not list. An empty field therefore clears all their buffs.
        if (state.buffs != null)
        {
            var byWho = new Dictionary<string, List<string[]>>();
            if (!string.IsNullOrEmpty(state.buffs))
            {
                foreach (var entry in state.buffs.Split('|'))
                {
                    if (string.IsNullOrEmpty(entry)) continue;
                    var fields = entry.Split(',');
                    // Each buff entry needs 6 comma fields: who, turnLeft, intensity, id, animId,
                    // remark. Shorter entries are skipped.
                    if (fields.Length < 6) continue;
                    if (!byWho.TryGetValue(fields[0], out var list))
                    {
                        list = new List<string[]>();
                        byWho[fields[0]] = list;
                    }
                    list.Add(fields);
                }
            }
            var applied = 0;
            var removed = 0;
            // Only units in the units list are reconciled. Buff entries for units not listed there
            // are ignored.
            foreach (var entry in string.IsNullOrEmpty(state.units) ? new string[0] : state.units.Split('|'))
            {
                if (string.IsNullOrEmpty(entry)) continue;
                var at = entry.LastIndexOf('@');
                var who = at > 0 ? entry.Substring(0, at) : entry;
                var unit = TeamBattleClient.FindByWho(who);
                if (unit == null) continue;
                byWho.TryGetValue(who, out var hostBuffs);
                var hostIds = new HashSet<string>();
                if (hostBuffs != null)
                    foreach (var f in hostBuffs) hostIds.Add(f[3]);
                var stale = new List<string>();
                // Stale ids are collected first and removed afterwards, so the collection is not
                // changed while it is being enumerated.
                foreach (var kv in unit.battleBuffDic)
                    if (kv.Value != null && !hostIds.Contains(kv.Key)) stale.Add(kv.Key);
                foreach (var id in stale)
                {
                    var buff = unit.GetBuffNum(id);
                    var anim = buff != null ? buff.animId : null;
                    unit.RemoveBuff(id);
                    DestroyBuffAnimObj(unit, anim);
                    removed++;
                }
                if (hostBuffs != null)
                {
                    foreach (var f in hostBuffs)
                    {
                        int.TryParse(f[1], out var turnLeft);
                        int.TryParse(f[2], out var intensity);
                        // Every host buff is reapplied, which overwrites turnLeft, intensity and
                        // remark even on buffs that already exist.
                        if (ApplyBuffState(unit, f[3], turnLeft, intensity, f[4], f[5])) applied++;
                    }
                }
            }
            Debug.Log($"[TeamBattle] 状态对账：按主机写回 {applied} 条、清掉 {removed} 条（主机已经没有的）");
        }
        Debug.Log($"[TeamBattle] 状态同步完成：回合={state.turn} 修正单位={fixedUnits} 补死亡={newlyDead.Count}" +
            (missing.Count <= 0 ? "" : $"（⚠️ 有 {missing.Count} 个单位在本机找不到、权威值没写进去：{string.Join(",", missing.ToArray())}）"));
        if (newlyDead.Count > 0)
        {
            bm.DeadAnimOnly(newlyDead, () => { });
            yield return ScaledWait(0.9f);
        }
        yield return null;
    }

    /// <summary>
    /// Plays the end frame. A world boss finishes through its own battle object. Otherwise a win
    /// grants gold, experience and drops and shows them in sequence, then the battle ends, the
    /// player returns to the battle position and all participant state is reset.
    /// </summary>
    static IEnumerator HandleEnd(string dataJson)
    {
        EndPayload p = null;
        try { p = JsonUtility.FromJson<EndPayload>(dataJson); } catch { }
        var win = p != null && p.isWin > 0;
        var bm = BattleManager.GetInstance();
        if (TorsaVia.WorldBoss.WorldBossBattle.Active)
        {
            _endSeen = true;
            _lastEndWin = win;
            if (bm != null)
                TorsaVia.WorldBoss.WorldBossBattle.Finish(bm, GameManager.GetInstance().IsAlive(), win, "组队挑战已结束");
            yield break;
        }
        // The payload's gold source id wins. Otherwise the drop client's id is used.
        var goldSourceId = p != null && !string.IsNullOrEmpty(p.goldSourceId) ? p.goldSourceId : ServerBattleDropClient.GoldSourceId;
        var roomId = TeamBattleClient.CurrentRoomId;
        TeamBattleClient.ReportBattleEnding();
        if (win && p != null && bm != null)
        {
            var sp = SaveManager.GetSavePlayer();
            if (sp != null)
            {
                // With verified income enabled, gold is queued for verification instead of being
                // added to the save, and a failure to queue only logs a warning.
                if (p.gold > 0 || (VerifiedIncomeClient.Enabled && p.goldProofVersion == 1))
                {
                    if (VerifiedIncomeClient.Enabled)
                    {
                        if (!VerifiedIncomeClient.QueueNativeBattle(p.gold, goldSourceId, roomId, null, 0, p.nativeSummary, p.nativeSignature))
                            Debug.LogWarning("[战斗收益] 组队金币尚未同步，请保留本场记录");
                    }
                    else sp.gold += p.gold;
                    Debug.Log($"[TeamBattle] 参战端获得金币 {p.gold}");
                }
                if (p.exp > 0)
                {
                    // Experience goes to living units of this account in the battle. If there are
                    // none, every living actor in the save gets it. With a level cap enabled,
                    // actors at or above the cap get nothing.
                    var members = new List<ActorStat>();
                    foreach (var b in bm.battlers)
                        if (b != null && b.battlerTeam == BattlerTeam.Player && b.actorStat != null && b.actorStat.hp > 0 && TeamBattleClient.IsMyUnit(b))
                            members.Add(b.actorStat);
                    if (members.Count == 0 && sp.actors != null)
                        foreach (var a in sp.actors)
                            if (a != null && a.hp > 0) members.Add(a);
                    foreach (var a in members)
                        if (!RuntimeTuning.MaxLevelEnabled || a.level < RuntimeTuning.MaxLevel)
                            a.exp += p.exp;
                    Debug.Log($"[TeamBattle] 参战端获得经验 {p.exp} × {members.Count} 名本队存活成员{(RuntimeTuning.MaxLevelEnabled ? $"（等级上限 {RuntimeTuning.MaxLevel} 级，满级成员已跳过）" : "")}");
                }
            }
        }
        _endSeen = true;
        _lastEndWin = win;
        Debug.Log($"[TeamBattle] 参战端结束 win={win} exp={(p == null ? -1 : p.exp)} gold={(p == null ? -1 : p.gold)}");
        float dropWait;
        // The server settlement runs only when no drop list exists yet. It waits up to 6 s of
        // unscaled time, then local drops are added first and server messages after them.
        if (win && p != null && _dropMsgs == null)
        {
            List<string> serverMsgs = null;
            var serverDone = false;
            ServerBattleDropClient.SettleAndGrantNow(win, p != null && p.escaped > 0, msgs =>
            {
                serverMsgs = msgs;
                serverDone = true;
            });
            dropWait = 0f;
            while (!serverDone && dropWait < 6f)
            {
                yield return null;
                dropWait += Time.unscaledDeltaTime;
            }
            _dropMsgs = GrantLocalDrops();
            if (serverMsgs != null && serverMsgs.Count > 0) _dropMsgs.AddRange(serverMsgs);
        }
        else if (win && p != null) _dropMsgs.AddRange(GrantLocalDrops());
        // Message chain: experience, then gold, then level-ups, then each drop, then finish. It
        // waits up to 60 s. On timeout the coroutine returns without ending the battle or
        // resetting state.
        if (win && p != null)
        {
            var msgEnd = BattleMsgPanel.GetInstance();
            if (msgEnd != null)
            {
                var seqDone = false;
                System.Action finish = () => { seqDone = true; };
                msgEnd.Open(string.Format("获得了{0}点经验值！", p.exp), true, () =>
                {
                    msgEnd.Open(string.Format("{0}G 到手了！", p.gold), false, () =>
                    {
                        ActionUtil.HandleLevelUp(() => { ShowDroppedItems(msgEnd, finish); }, true);
                    }, false);
                }, false);
                dropWait = 0f;
                while (!seqDone && dropWait < 60f)
                {
                    yield return null;
                    dropWait += Time.deltaTime;
                }
                if (!seqDone)
                {
                    Debug.LogWarning("[TeamBattle] 参战端结算提示等待超时，保留战斗场景，不静默卸载；等待用户确认或后续恢复");
                    yield break;
                }
            }
        }
        if (bm != null)
        {
            var alive = GameManager.GetInstance() != null && GameManager.GetInstance().IsAlive();
            // An escaped battle always ends as alive.
            if (p != null && p.escaped > 0) alive = true;
            bm.OnBattleEnd(alive, win);
        }
        // The player is returned to the recorded world position only if one was recorded at entry.
        if (_hasBattlePos)
        {
            var gm = GameManager.GetInstance();
            if (gm != null && gm.player != null) gm.player.transform.position = _battlePos;
        }
        // The reset comes before OnRemoteBattleEnded, so any callback there sees a clean
        // participant state.
        ResetParticipantState();
        TeamBattleClient.OnRemoteBattleEnded();
    }

    /// <summary>本机独立掷出的掉落（BattleParam.getItems）入档，返回播报文字。</summary>
    static List<string> GrantLocalDrops()
    {
        // Grants drops the local client rolled. Human equipment counts as 1 and keeps its legend
        // flag. Other human items keep their count but lose the legend flag. Non-human items count
        // as 1. Nothing is granted while a world boss is active.
        var msgs = new List<string>();
        if (TorsaVia.WorldBoss.WorldBossBattle.Active) return msgs;
        var items = BattleParam.getItems;
        if (items == null || items.Count == 0) return msgs;
        foreach (var kv in items)
        {
            if (!DataUtil.itemDataDic.TryGetValue(kv.Key, out var data))
            {
                Debug.LogWarning($"[TeamBattle][掉落] 本机掷出未知物品 id={kv.Key}（物品表没有）→ 跳过该件");
                continue;
            }
            var drop = kv.Value;
            var num = drop.num;
            var isLegend = drop.isLegend;
            if (DataUtil.IsHumanItem(data.itemType))
            {
                if (DataUtil.IsHumanEquip(data.itemType)) num = 1;
                else isLegend = false;
            }
            else num = 1;
            var shown = new ItemInstance(kv.Key, num, isLegend, drop.enemyLevel, drop.enemyLegend);
            // Equipment ids are granted through a server call. Its message is added right away,
            // even though the grant completes in a callback or is skipped with a warning.
            if (ItemUtil.IsEquipId(kv.Key))
            {
                ItemUtil.GrantBattleDropItem("team", kv.Key, num, isLegend, drop.enemyLevel, drop.enemyLegend,
                    list => { foreach (var it in list) ItemGrant.GrantToBagOrWarehouse(it); },
                    () => { Debug.LogWarning("[TeamBattle][掉落] 服务端未签发，跳过 " + kv.Key); });
            }
            else
            {
                // Other items go straight to the bag or warehouse, always without legend data.
                ItemGrant.GrantToBagOrWarehouse(new ItemInstance(kv.Key, num, false, 0, 0));
            }
            msgs.Add(num > 1 ? "从残骸中发现了" + shown.GetShowName() + "×" + num + "！" : "从残骸中发现了" + shown.GetShowName() + "！");
        }
        if (msgs.Count > 0)
            Debug.Log($"[TeamBattle] 参战端掉落已入档（★ 本机独立掷）{msgs.Count} 件");
        return msgs;
    }

    /// <summary>
    /// Shows each drop message in turn, each one opening the next on close. Only the first call
    /// passes true as its second argument. onDone runs after the last message, or at once when
    /// there are none.
    /// </summary>
    static void ShowDroppedItems(BattleMsgPanel panel, System.Action onDone)
    {
        if (_dropMsgs == null || _dropMsgs.Count == 0)
        {
            onDone();
            return;
        }
        System.Action<int> show = null;
        show = idx =>
        {
            if (idx >= _dropMsgs.Count)
            {
                onDone();
                return;
            }
            var last = idx == _dropMsgs.Count - 1;
            panel.Open(_dropMsgs[idx], idx == 0, () =>
            {
                if (last) { onDone(); return; }
                show(idx + 1);
            }, true);
        };
        show(0);
    }

    /// <summary>
    /// The broadest reset. It clears the queue, end state, catch-up speed, playback-done reporting,
    /// turn and lockstep state, entry flags, mirror room, parked re-entry, enemy-group wait,
    /// warning dedup, pending hits, cost dedup and remote setup, and turns remote sync off.
    /// </summary>
    static void ResetParticipantState()
    {
        _queue.Clear();
        _endSeen = false;
        _lastEndWin = false;
        _dropMsgs = null;
        PresentationSpeed = BattleFxReplay.PresentationSpeed = 1f;
        _lastWatermarkWarnAt = -999f;
        _playedSinceReport = false;
        _playbackDoneRetryPending = false;
        _playbackDoneRetrySeq = 0;
        _playbackDoneRetryAt = 0f;
        TeamBattleClient.ResetPlaybackCounters();
        _waitingMyTurn = false;
        _myTurnWho = "";
        ClearLockstepWindow();
        _setupPending = false;
        _queueRunning = false;
        _entryCommitted = false;
        _entryCancelled = false;
        MirrorRoomId = 0;
        _reentrySetupJson = null;
        _reentryAt = 0f;
        ResetEnemyGroupWait();
        _dropWarned.Clear();
        _enemies = "";
        ClearFxPendings();
        _ownCostDone.Clear();
        TeamBattleClient.ClearRemoteSetup();
        TeamBattleClient.RemoteSyncMode = false;
    }

    /// <summary>主机收到参战端的行动帧：上下车/战车作废/破盾转播、撤销指令、老格式 auto 指令。</summary>
    static void OnFrameAct(string dataJson)
    {
        // Host handler for participant type 4 frames. Mount and shield kinds are applied and
        // relayed, cmdcancel undoes a command, and legacy auto frames auto-confirm the unit. Other
        // kinds are ignored.
        ActPayload p = null;
        try { p = JsonUtility.FromJson<ActPayload>(dataJson); } catch { }
        if (p == null) return;
        if (p.kind == "updown" || p.kind == "tankgone" || p.kind == "shieldbroken")
        {
            HandleUpDownFrame(p.kind, p.arg);
            TeamBattleClient.RelayUpDownFrame(p.kind, p.arg);
            return;
        }
        if (p.kind == "cmdcancel")
        {
            HandleCmdCancel(p);
            return;
        }
        // An auto frame from a world-boss battle needs the current window key. A unit already in
        // the received set is ignored, which is how it yields to an earlier type 14 command.
        if (p.kind != "auto") return;
        if (TorsaVia.WorldBoss.WorldBossBattle.Active && p.arg != TorsaVia.WorldBoss.WorldBossBreakBenefits.CommandWindowKey) return;
        var bm = BattleManager.GetInstance();
        if (bm == null) return;
        var b = TeamBattleClient.FindByWho(p.who);
        if (b == null) return;
        if (_cmdDoneWho.Contains(p.who))
        {
            Debug.Log($"[TeamBattle] 主机忽略重复指令 {p.who}");
            return;
        }
        _cmdDoneWho.Add(p.who);
        // The idle timer stops only outside lockstep. Inside a window the host keeps timing its
        // own units.
        if (!bm.LockstepWindow) bm.StopIdleTimer();
        Debug.Log($"[TeamBattle] 主机收远程指令 auto（老格式，按自动出招处理）{p.who}");
        try
        {
            if (bm.LockstepWindow)
            {
                // Inside a window the auto-confirm uses dual false and the flow advances only when
                // the host's own units are done.
                bm.AutoConfirm(b, false);
                FlowAfterRemoteCmd(bm);
                return;
            }
            bm.AutoConfirm(b);
        }
        catch (System.Exception ex)
        {
            Debug.LogWarning($"[TeamBattle] ★远程 auto 自动出招抛异常（who={p.who}）→ 保住推送链，交给看门狗自救：{ex.Message}");
            if (bm.LockstepWindow) FlowAfterRemoteCmd(bm);
        }
    }

    /// <summary>上下车 / 战车作废 / 破盾帧。arg = who@tankId（tankId 为空 = 下车）。</summary>
    internal static void HandleUpDownFrame(string kind, string arg)
    {
        // arg is "who@tankId". tankgone and shieldbroken go to their own handlers. For a plain
        // mount frame, own units are ignored, an empty tankId dismounts and anything else mounts.
        // Errors drop only this frame.
        try
        {
            if (string.IsNullOrEmpty(arg)) return;
            var parts = arg.Split('@');
            var who = parts.Length != 0 ? parts[0] : "";
            var tankId = parts.Length > 1 ? parts[1] : "";
            if (string.IsNullOrEmpty(who)) return;
            if (kind == "tankgone")
            {
                ApplyTankGone(who, tankId);
                return;
            }
            if (kind == "shieldbroken")
            {
                ApplyShieldBroken(parts.Length != 0 ? parts[0] : "");
                return;
            }
            if (IsSelfWho(who)) return;
            var unit = TeamBattleClient.FindByWho(who);
            if (unit == null)
            {
                Debug.LogWarning($"[TeamBattle] 上下车帧找不到单位 {who}（还没入场/已退场）→ 忽略");
                return;
            }
            // Dismounting a unit already on foot, or mounting the tank it already rides, does
            // nothing.
            if (string.IsNullOrEmpty(tankId))
            {
                if (unit.tankStat == null) return;
                Debug.Log($"[TeamBattle] 收到上下车 → {who} 下车（步行）");
                DismountMirror(unit);
            }
            else
            {
                if (unit.tankStat != null && unit.tankStat.id == tankId) return;
                Debug.Log($"[TeamBattle] 收到上下车 → {who} 上车 {tankId}");
                MountMirror(unit, tankId);
            }
        }
        catch (System.Exception ex)
        {
            Debug.LogWarning($"[TeamBattle] 上下车帧处理失败（已忽略这一帧）：{ex.Message}");
        }
    }

    /// <summary>
    /// Clears the tank and hides the TankInstance child if it exists, then updates the sprite.
    /// </summary>
    static void DismountMirror(Battler b)
    {
        b.tankStat = null;
        var tankObj = b.transform != null ? b.transform.Find("TankInstance") : null;
        if (tankObj != null) tankObj.gameObject.SetActive(false);
        b.UpdateSprite();
    }

    /// <summary>
    /// The tank is taken from the unit's remote owner snapshot. A missing owner, unknown tank or
    /// broken tank leaves the unit on foot. Without a TankInstance child only the riding state
    /// changes.
    /// </summary>
    static void MountMirror(Battler b, string tankId)
    {
        var owner = b.remoteSpOwner;
        if (owner == null)
        {
            Debug.LogWarning($"[TeamBattle] 上下车帧：单位 {tankId} 的宿主快照不可用（本机不是他的镜像端？）→ 跳过");
            return;
        }
        var tank = owner.GetTankStatById(tankId);
        if (tank == null || tank.tankSituation == TankEquipSituation.Broken)
        {
            Debug.LogWarning($"[TeamBattle] 上下车帧：快照里找不到可乘坐的战车 {tankId} → 保持步行");
            return;
        }
        b.tankStat = tank;
        var tankObj = b.transform != null ? b.transform.Find("TankInstance") : null;
        if (tankObj != null)
        {
            tankObj.gameObject.SetActive(true);
            b.UpdateSprite();
            return;
        }
        Debug.Log("[TeamBattle] 上下车帧：本机没有该单位的战车载体 → 只改乘坐状态，外观仍是步行");
    }

    /// <summary>
    /// Applies only to this account. The first actor with that tankId loses it, the rented tank is
    /// deleted from the save and, if the unit still rides it, the unit dismounts.
    /// </summary>
    static void ApplyTankGone(string who, string tankId)
    {
        if (string.IsNullOrEmpty(tankId)) return;
        if (!IsSelfWho(who))
        {
            Debug.Log($"[TeamBattle] 战车作废帧（{who} 的车 {tankId}）不是本机账号的 → 不动本档");
            return;
        }
        var sp = SaveManager.GetSavePlayer();
        if (sp == null) return;
        Debug.Log($"[TeamBattle] ★本机战车作废：{tankId} → 清 tankId 并删掉自己的租车");
        foreach (var actor in sp.actors)
        {
            if (tankId.Equals(actor.tankId))
            {
                actor.tankId = null;
                break;
            }
        }
        var tank = sp.GetTankStatById(tankId);
        if (tank != null) sp.OnDeleteRentTank(tank, true);
        var unit = TeamBattleClient.FindByWho(who);
        if (unit != null && unit.tankStat != null && unit.tankStat.id == tankId) DismountMirror(unit);
    }

    /// <summary>
    /// First tries to break the unit's armor in battle for any account. If that fails for one of
    /// this account's units, equipment slot 4 is replaced with the ec_5000 item, keeping the affix,
    /// star, instance id and drop token.
    /// </summary>
    static void ApplyShieldBroken(string who)
    {
        try
        {
            if (string.IsNullOrEmpty(who)) return;
            var unit = TeamBattleClient.FindByWho(who);
            if (unit != null && unit.BreakSilverArmor())
            {
                BattleMenuPanel.GetInstance()?.RefreshBottom();
                return;
            }
            if (!IsSelfWho(who))
            {
                Debug.Log($"[TeamBattle] 破盾帧（{who}）不是本机账号的 → 不动本档");
                return;
            }
            var self = TeamBattleClient.FindByWho(who);
            if (self == null || self.actorStat == null || self.actorStat.equiped == null || self.actorStat.equiped.Length <= 4)
            {
                Debug.LogWarning($"[TeamBattle] 破盾帧找不到本机单位 {who}（已退场/未入场）→ 忽略");
                return;
            }
            var armor = self.actorStat.equiped[4];
            // An empty slot, or one already holding the replacement, is left as it is.
            if (armor == null || "ec_5000".Equals(armor.id)) return;
            var broken = new ItemInstance("ec_5000", 1, false, 0, 0);
            broken.affixId = armor.affixId;
            broken.affixStar = armor.affixStar;
            broken.instanceId = armor.instanceId;
            broken.dropToken = armor.dropToken;
            self.actorStat.equiped[4] = broken;
            Debug.Log($"[TeamBattle] ★本机 {self.GetBattlerName()} 的防具 {armor.id} 盾已破 → 换 {broken.id}");
            if (BattleMenuPanel.GetInstance() != null) BattleMenuPanel.GetInstance().RefreshBottom();
        }
        catch (System.Exception ex)
        {
            Debug.LogWarning($"[TeamBattle] 破盾帧处理失败（已忽略这一帧）：{ex.Message}");
        }
    }

    /// <summary>
    /// Host only. Cleared by type 3 frames, ClearCmdDedup and ResetWorldBossCommandWindow. Single
    /// entries are removed by HandleCmdCancel.
    /// </summary>
    static readonly HashSet<string> _cmdDoneWho = new HashSet<string>();                   // 主机：已收过指令的远端 who（防重复覆盖）
    /// <summary>
    /// Cleared on each type 3 frame and in ResetParticipantState, so costs are deduplicated per
    /// turn.
    /// </summary>
    static readonly HashSet<string> _ownCostDone = new HashSet<string>();                 // 参战端：已扣过消耗的（who|kind|arg）
    /// <summary>
    /// PushFxPending caps it at 24. Hit-driven entries from HandleAct are added without that cap,
    /// and only one per actor is kept.
    /// </summary>
    static readonly List<FxPending> _fxPendings = new List<FxPending>();                   // act 未带目标时暂存，等伤害帧补播命中段
    /// <summary>
    /// Cleared only by ResetParticipantState, so each warning is shown once per battle.
    /// </summary>
    static readonly HashSet<string> _dropWarned = new HashSet<string>();                  // 丢弃告警去重（where|reason）
    /// <summary>
    /// Starts far in the past so the first backlog warning is not throttled.
    /// </summary>
    static float _lastWatermarkWarnAt = -999f;   // 监控水位限流

    /// <summary>
    /// One hit the actor still owes. Key and Obj identify the effect, Hole the weapon slot.
    /// HitsLeft and HitDriven apply only to world-boss playback.
    /// </summary>
    private sealed class FxPending
    {
        public string Who;
        public string Key;
        public string Obj;
        public bool FirstHit;
        public int Hole;
        public string Kind;
        public int HitsLeft;
        public bool HitDriven;
    }

    /// <summary>
    /// Seq is the frame seq at enqueue time and Batch the damage batch id. Batch is 0 for every
    /// frame that is not type 6 or has no batch.
    /// </summary>
    private sealed class FrameEntry
    {
        public int Type;
        public string Data;
        public int Seq;
        public int Batch;
    }
}
