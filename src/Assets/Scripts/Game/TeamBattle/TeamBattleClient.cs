/*
 * Runs this machine's side of a co-op battle room: it tracks team membership via op 26, opens or
 * joins a room for each battle, sends and receives frame envelopes, and decides whether this
 * machine is the authority for the battle. As host it numbers playback frames, holds act frames
 * until their targets are resolved, and buffers damage frames so that a batch goes out together in
 * a fixed order. As participant it forwards commands to the host and passes inbound frames on to
 * OnBattleFrame subscribers. Per-frame ticks from the world loop and the battle loop drive
 * retries, resend timers and room cleanup after the battle scene unloads. All state is static and
 * is reset in layers by SetRoom, ClearRoom, ResetBattleBroadcast and ResetForLocalPreview.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TorsaVia;
using UnityEngine;

/// <summary>
/// 组队（PvE 协同）战斗会话。
/// 主机：遇敌时向服务器开房（op 29），把 setup / 行动 / 伤害 / 状态等帧广播给房里的队友（op 32）；
/// 参战端：受邀（push 9402）后锁住世界移动、等主机 setup，入场后由 TeamBattleRemote 回放主机帧，
///         本机指令经 op 31 交给主机。入站帧一律来自 push 9403 的信封（NetManager 转发前交给 NoteInboundEnvelope）。
/// 没有房间时（没组队 / 队友都不在协同范围）一切照单人打：所有广播都是空操作，本机就是权威方（IsHostMode=true）。
///
/// 服务端须知（线格式，另见 /tmp/team/PROTOCOL.md 的 team 段）：
///   op 26 TeamState     null → {teamId, members:[{accountId,name,isLeader,inRange,locId}]}
///   op 29 BattleStart   主机 {enemyPrefab,isBoss,enemies,enemyPos,locId,teamId} → {roomId,hostId,members:[{accountId,name}]}（roomId=0 = 没有队友入房，照单人打）
///                       参战端入场 {roomId,join:1} → code 0；非 0 = 进不去（按 TNoJoin 处理）
///   op 30 BattleEnd     {roomId,reason:"end"|"leave"|"abort"|"busy",text} 回包不看
///   op 31 BattleCmd     {roomId,type,seq,data} 参战端 → 只转给房主（走 SendRealtime，不等回包）
///   op 32 BattleEvent   {roomId,type,seq,data} → 转给房里除发送者外的所有人（同上）
///   push 9401           队伍有变 → 本机重新拉 op 26
///   push 9402           {action,roomId,member:{accountId,name},text}：1 受邀(member=房主) 2 房间解散/中止 3 有人离房 4 有人入房 5 回房(重连后仍在房里)
///   push 9403           {roomId,from,type,seq,data[,goldSourceId]}：from=0 为服务器自己发的帧
///                       （15 TNoJoin data=原因；18 TYouAreHost data={"oldHost":id}；19/20 队友掉线/回来 data={"accountId":id}；21 TYouAreParticipant data={"host":id}）
/// </summary>
public static class TeamBattleClient
{
    const int OpTeamState = 26;
    const int OpBattleStart = 29;
    const int OpBattleEnd = 30;
    const int OpBattleCmd = 31;
    const int OpBattleEvent = 32;
    const int PushTeam = 9401;
    const int PushRoom = 9402;

    /// <summary>
    /// Setup resends are counted per room (SetRoom resets the count), so a host resends at most 20
    /// times, which is about 60 s of waiting.
    /// </summary>
    const float ReadyResendSec = 3f;          // 主机：队友迟迟不回 ready ⇒ 重发 setup 的间隔
    const int ReadyResendMax = 20;
    const float HelloResendSec = 5f;          // 参战端：受邀后等 setup 期间重发 hello 的间隔
    const float InviteGiveUpSec = 30f;        // 参战端：受邀后这么久还没有 setup ⇒ 放弃入场
    /// <summary>
    /// After a rejoin, RejoinPending is dropped after this long even if the host never sends a new
    /// setup.
    /// </summary>
    const float RejoinGiveUpSec = 20f;
    /// <summary>
    /// Measured from when the act was deferred; after this the act goes out with whatever targets
    /// its command holds at that point, possibly none.
    /// </summary>
    const float DeferredActLimitSec = 1.5f;   // 行动帧等目标的上限（超时照发，不带目标）
    const float FloatsFlushLimitSec = 0.5f;   // 伤害帧缓冲的保底冲刷
    const float RoomClosedGraceSec = 5f;      // 参战端：房间解散后给结束帧留的时间
    /// <summary>
    /// Multiplied by the failure count: the retry comes after 10 s on the first failure and after
    /// 20 s on the second; the third failure stops polling.
    /// </summary>
    const float TeamRetrySec = 10f;

    /// <summary>遇敌被拒时的提示（热更层读来给玩家看，也会改写）。</summary>
    public static string EncounterRejectTip = "";

    /// <summary>入站的战斗帧（type, data），TeamBattleRemote 订阅后回放。</summary>
    public static event Action<int, string> OnBattleFrame;

    // ───────── 队伍（op 26）─────────
    static long _teamId;
    /// <summary>
    /// Count of members other than this account from the last successful op 26 reply; it drives
    /// HasRemoteMate and whether a room is opened at all.
    /// </summary>
    static int _teamMates;
    static readonly Dictionary<long, string> _teamNames = new Dictionary<long, string>();
    /// <summary>
    /// Starts true so the first tick with a connection queries the team.
    /// </summary>
    static bool _teamDirty = true;
    static bool _teamQuerying;
    /// <summary>
    /// The server id the team data belongs to; a different server id clears the team and forces a
    /// fresh query.
    /// </summary>
    static int _teamZone;
    static float _teamRetryAt;
    static int _teamFailures;

    // ───────── 房间 ─────────
    static long _roomId;
    /// <summary>
    /// Participant frames from any other sender are dropped in Dispatch, so this must track host
    /// changes.
    /// </summary>
    static long _hostId;
    static bool _participant;                 // 本机是房里的参战端（不是权威方）
    /// <summary>
    /// Kept apart from _roomId because a participant invited to the next room can still be playing
    /// out the previous battle; inbound frames for either room are accepted.
    /// </summary>
    static long _battleRoomId;                // 正在打的那一场属于哪个房间
    static readonly Dictionary<long, string> _members = new Dictionary<long, string>();   // 房里除本机外的成员
    /// <summary>
    /// Offline mates are excluded from the watermark, the caught-up check and the unready check, so
    /// a dropped player does not stall the host.
    /// </summary>
    static readonly HashSet<long> _offline = new HashSet<long>();
    /// <summary>
    /// Filled by ready, hello and playback-done frames; mates not in here do not hold back playback
    /// windows.
    /// </summary>
    static readonly HashSet<long> _ready = new HashSet<long>();
    /// <summary>
    /// The highest playback sequence each mate reported finished; it only grows within a room.
    /// </summary>
    static readonly Dictionary<long, int> _matePlayed = new Dictionary<long, int>();
    static readonly Dictionary<long, string> _mateTeams = new Dictionary<long, string>();
    /// <summary>
    /// Incremented on every battle start; async replies compare against it and drop their result if
    /// a newer battle has begun.
    /// </summary>
    static int _battleSerial;
    /// <summary>
    /// Prevents a second op 29 request while one is still awaiting.
    /// </summary>
    static bool _opening;
    /// <summary>
    /// Set once the end has been sent to the server; TickFinalize then waits for the scene to
    /// unload before clearing the room.
    /// </summary>
    static bool _endingReported;
    /// <summary>
    /// Zero means no pending invite; otherwise the invite time that the give-up and hello timers
    /// count from.
    /// </summary>
    static float _inviteAt;
    static float _helloAt;
    static float _rejoinAt;
    /// <summary>
    /// Zero means no grace timer is running.
    /// </summary>
    static float _roomClosedAt;
    static string _roomClosedText;

    // ───────── 主机 setup ─────────
    static string _setupJson;
    /// <summary>
    /// Cached for the whole battle and cleared by ResetBattleBroadcast, so a new battle picks up a
    /// fresh save snapshot.
    /// </summary>
    static string _myTeamJson;
    static float _setupSentAt;
    static int _setupResends;
    static bool _battleReadyNoted;
    /// <summary>
    /// Compared by reference each battle tick so a new BattleManager instance resets the per-battle
    /// ready flag.
    /// </summary>
    static BattleManager _tickedBm;
    /// <summary>
    /// Set from the host's setup while this machine is a participant; SendSetupNow uses it if this
    /// machine later becomes host and has no enemy group of its own.
    /// </summary>
    static string _remotePrefab;
    static int _remoteIsBoss;
    static string _remoteEnemies;
    static string _remoteEnemyPos;
    static int _turnNum;

    // ───────── 序号 ─────────
    static int _seq;
    static int _maxRx;
    /// <summary>
    /// Batch ids are assigned only to flushes with more than one entry and are never reset, so ids
    /// keep rising across rooms.
    /// </summary>
    static int _batchSeq;

    // ───────── 本场广播 ─────────
    static bool _endSent;
    /// <summary>
    /// Kept so a mate who says hello after the end can be sent the same end frame again.
    /// </summary>
    static string _lastEndJson;
    static DropEntry[] _stashedItems;
    /// <summary>
    /// Guarantees a single dead frame per who per battle.
    /// </summary>
    static readonly HashSet<string> _deadSent = new HashSet<string>();
    static readonly HashSet<string> _deathNoted = new HashSet<string>();
    /// <summary>
    /// The last hp told to mates for each who; FlushPendingBars compares current hp against it to
    /// send corrections.
    /// </summary>
    static readonly Dictionary<string, int> _lastHpSent = new Dictionary<string, int>();
    static readonly List<DeferredAct> _deferred = new List<DeferredAct>();
    static readonly List<PendingDamage> _pendingFloats = new List<PendingDamage>();
    static readonly List<Battler> _pendingBars = new List<Battler>();
    /// <summary>
    /// The time the first entry entered an empty damage buffer; the flush limit counts from here,
    /// not from the latest entry.
    /// </summary>
    static float _floatsAt;

    // ───────── 退战 ─────────
    static bool _abortAtTurn;
    static string _abortTip;
    static bool _localEndStarted;
    static bool _skipEntryFx;
    /// <summary>
    /// Starts far in the past so the first sync request is never throttled.
    /// </summary>
    static float _askSyncAt = -999f;

    // ───────── 单位归属 ─────────
    static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Battler, OwnerBox> _owners =
        new System.Runtime.CompilerServices.ConditionalWeakTable<Battler, OwnerBox>();
    /// <summary>
    /// Held strongly; entries whose battler was destroyed are removed when a new BattleManager is
    /// seen.
    /// </summary>
    static readonly HashSet<Battler> _remoteControlled = new HashSet<Battler>();

    // ───────── 入站信封去重（热更层 OnFrame 与本机解析同一条） ─────────
    static int _envFrame = -1;
    /// <summary>
    /// Together with _envFrame these identify the envelope dispatched this frame, so OnFrame can
    /// skip the same frame passed in again.
    /// </summary>
    static int _envType;
    static long _envFrom;
    static string _envData;
    /// <summary>
    /// Frame count of the last TickOncePerFrame run; both tick entry points share it.
    /// </summary>
    static int _tickFrame = -1;
    /// <summary>
    /// The client whose push event is hooked; a different client object causes an unhook and
    /// rehook.
    /// </summary>
    static NetClient _pushClient;
    static bool _subscribed;

    // ================= 状态 =================

    public static bool RemoteSyncMode { get; set; }
    public static bool InBattleNow { get; private set; }
    public static bool WorldMoveLocked { get; private set; }
    public static bool RoomConfirmed { get; private set; }
    public static bool RejoinPending { get; private set; }
    public static bool HasAbortPending { get; private set; }
    public static bool EndFrameSeen { get; private set; }
    public static string RemoteSetupJson { get; private set; }
    public static long CurrentRoomId => _roomId;
    public static long GoldSourceRoom { get; private set; }
    public static string GoldSourceId { get; private set; }

    /// <summary>本机是本场的权威方：单人或房主为真，房里的参战端为假。</summary>
    public static bool IsHostMode => !_participant;

    /// <summary>在房里：房里还有别人；不在房里：队伍里还有别人。</summary>
    public static bool HasRemoteMate => _roomId > 0 ? _members.Count > 0 : _teamMates > 0;

    /// <summary>本机正在派发的那一条入站帧的序号。</summary>
    public static int CurrentFrameSeq { get; private set; }

    /// <summary>主机：本机最后一条回放帧的序号。</summary>
    public static int LastSentSeq { get; private set; }

    /// <summary>参战端：收到的主机帧最大序号；主机：在线队友里最慢的完播水位。</summary>
    public static int MaxRxSeq
    {
        // Participant: the highest host sequence received. Host: the lowest finished sequence
        // among online, ready mates, or 0 when there are none. Example: A finished 12, B finished
        // 9 and C is offline at 3, so the result is 9.
        get
        {
            if (_participant) return _maxRx;
            var min = -1;
            foreach (var id in _members.Keys)
            {
                if (_offline.Contains(id) || !_ready.Contains(id)) continue;
                _matePlayed.TryGetValue(id, out var s);
                if (min < 0 || s < min) min = s;
            }
            return min < 0 ? 0 : min;
        }
    }

    /// <summary>主机：已入场且在线的队友都已播完本机发出的全部回放帧（还没报到的队友不挡开窗，入场后按倍速追上）。</summary>
    public static bool MatePlaybackCaughtUp
    {
        get
        {
            // Participants and solo play never wait on mates.
            if (_participant || _roomId <= 0) return true;
            foreach (var id in _members.Keys)
            {
                if (_offline.Contains(id) || !_ready.Contains(id)) continue;
                // A ready mate with no recorded progress counts as not caught up.
                if (!_matePlayed.TryGetValue(id, out var s) || s < LastSentSeq) return false;
            }
            return true;
        }
    }

    /// <summary>队伍里除本机外的人数（op 26）。</summary>
    internal static int TeamMateCount => _teamMates;

    /// <summary>主机：队友 ready/hello 帧带来的队伍快照（TeamSnapshotWrap.team），供战斗核心注入队友单位（BattleManager.PlaceMateTeams）。</summary>
    internal static IReadOnlyDictionary<long, string> MateTeams => _mateTeams;

    /// <summary>
    /// Unscaled time, so every timer here ignores Time.timeScale changes.
    /// </summary>
    public static float FrameNow() => Time.unscaledTime;

    static long Me => NetSession.AccountId;

    /// <summary>
    /// Every request path checks this first, so nothing is queued while the connection is down.
    /// </summary>
    static bool NetReady
    {
        get
        {
            var nm = NetManager.Instance;
            return nm != null && nm.Connected;
        }
    }

    /// <summary>本机是房主且房里有人：广播才有意义。</summary>
    static bool Broadcasting => !_participant && _roomId > 0 && _members.Count > 0;

    // ================= 单位归属 =================

    public static void RegisterUnit(Battler b, long accountId)
    {
        if (b == null) return;
        // ConditionalWeakTable.Add throws on an existing key, so any earlier owner is removed
        // first. Re-registering therefore replaces the owner.
        _owners.Remove(b);
        _owners.Add(b, new OwnerBox { Id = accountId });
        // Ownership is only tracked for devouring while in a room.
        if (_roomId > 0) EquipmentDevourParty.Track(b, accountId);
    }

    /// <summary>
    /// Units added here count as remote-controlled regardless of owner, until destroyed and pruned.
    /// </summary>
    public static void RegisterRemoteControlled(Battler b)
    {
        if (b != null) _remoteControlled.Add(b);
    }

    /// <summary>
    /// Unlike OwnerOf, this reports only explicit registrations, with no fallbacks.
    /// </summary>
    public static bool TryOwnerOf(Battler b, out long owner)
    {
        owner = 0;
        if (b == null || !_owners.TryGetValue(b, out var box)) return false;
        owner = box.Id;
        return true;
    }

    /// <summary>
    /// Fallback chain: registered owner, then 0 for enemies, then this account when the unit has no
    /// remote owner, then the only other room member. When there are two or more other members the
    /// owner cannot be inferred, so 0 is returned.
    /// </summary>
    public static long OwnerOf(Battler b)
    {
        if (b == null) return 0;
        if (_owners.TryGetValue(b, out var box)) return box.Id;
        if (b.battlerTeam == BattlerTeam.Enemy) return 0;
        if (b.remoteSpOwner == null) return Me;
        // 没登记的远端单位：房里只有一位别人时就是他的
        if (_roomId > 0 && _members.Count == 1)
            foreach (var id in _members.Keys) return id;
        return 0;
    }

    public static long GetUnitOwner(Battler b) => OwnerOf(b);

    /// <summary>
    /// Enemies are never this machine's; unregistered players are this machine's only when they
    /// have no remote owner.
    /// </summary>
    public static bool IsMyUnit(Battler b)
    {
        if (b == null || b.battlerTeam != BattlerTeam.Player) return false;
        if (_owners.TryGetValue(b, out var box)) return box.Id == Me;
        return b.remoteSpOwner == null;
    }

    /// <summary>这个单位的出招不归本机：主机眼里的队友单位；参战端眼里的主机单位与敌人。</summary>
    public static bool IsRemoteControlled(Battler b)
    {
        if (b == null) return false;
        if (_remoteControlled.Contains(b)) return true;
        // Enemies are driven remotely only for a participant in sync mode; the host and solo play
        // run enemy turns locally.
        if (b.battlerTeam == BattlerTeam.Enemy) return RemoteSyncMode && _participant;
        // Outside a room and outside sync mode every unit is local.
        if (_roomId <= 0 && !RemoteSyncMode) return false;
        return !IsMyUnit(b);
    }

    public static bool IsMateOffline(long accountId) => accountId > 0 && _offline.Contains(accountId);

    /// <summary>who = 账号:角色id（我方）/ e:敌人名（敌方，战斗内临时编号，名字本场唯一）。</summary>
    public static string WhoOf(Battler b)
    {
        // Format example: account 42 with actor id "a1" gives "42:a1"; an enemy gives "e:" plus
        // its name, or plus its id when the name is empty.
        if (b == null) return "";
        if (b.battlerTeam == BattlerTeam.Enemy)
            return "e:" + (string.IsNullOrEmpty(b.battlerName) ? b.id : b.battlerName);
        // The save-data actor id is preferred because it is stable across machines; the battler id
        // is used when that id is missing.
        var actorId = b.actorStat != null && !string.IsNullOrEmpty(b.actorStat.id) ? b.actorStat.id : b.id;
        return OwnerOf(b) + ":" + actorId;
    }

    /// <summary>
    /// Matches by recomputing WhoOf for every battler, so the result follows the current ownership
    /// registrations.
    /// </summary>
    public static Battler FindByWho(string who)
    {
        if (string.IsNullOrEmpty(who)) return null;
        var bm = BattleManager.GetInstance();
        if (bm == null || bm.battlers == null) return null;
        foreach (var b in bm.battlers)
            if (b != null && WhoOf(b) == who) return b;
        return null;
    }

    /// <summary>
    /// Lookup order is room members, then team names, then this account's username; an unknown id
    /// gives "".
    /// </summary>
    public static string AccountDisplayName(long accountId)
    {
        if (accountId <= 0) return "";
        if (_members.TryGetValue(accountId, out var name) && !string.IsNullOrEmpty(name)) return name;
        if (_teamNames.TryGetValue(accountId, out name) && !string.IsNullOrEmpty(name)) return name;
        if (accountId == Me) return NetSession.Username ?? "";
        return "";
    }

    /// <summary>服务器掉落的受益人：房里所有人（本机在前）；单人就是本机。</summary>
    public static long[] MemberIdsForServerDrop()
    {
        // This account is listed first even outside a room; room members are added without
        // duplicates or non-positive ids.
        var list = new List<long>();
        if (Me > 0) list.Add(Me);
        if (_roomId > 0)
            foreach (var id in _members.Keys)
                if (id > 0 && !list.Contains(id)) list.Add(id);
        return list.ToArray();
    }

    /// <summary>
    /// Sums every ammo entry with a matching id, so split stacks count together.
    /// </summary>
    public static int CountTankAmmo(TankStat tank, string itemId)
    {
        if (tank == null || tank.ammos == null || string.IsNullOrEmpty(itemId)) return 0;
        var n = 0;
        foreach (var a in tank.ammos)
            if (a != null && a.id == itemId) n += a.num;
        return n;
    }

    /// <summary>参战端：按主机的技能次数同步。full=整值覆盖；否则只减不增。</summary>
    public static void ApplySkillCost(Battler unit, string skillId, int value, bool full)
    {
        // Only the first skill with a matching id is touched. Example: with 5 uses left, value 3
        // sets 3, value 7 leaves 5, and value 7 with full set sets 7. Negative values clamp to 0.
        if (unit == null || unit.actorStat == null || unit.actorStat.skills == null || string.IsNullOrEmpty(skillId)) return;
        foreach (var sk in unit.actorStat.skills)
        {
            if (sk == null || sk.id != skillId) continue;
            var target = Mathf.Max(0, value);
            if (full || target < sk.useTimesLeft)
            {
                Debug.Log($"[TeamBattle] 技能次数同步 {WhoOf(unit)} {skillId} {sk.useTimesLeft} → {target}");
                sk.useTimesLeft = target;
            }
            return;
        }
    }

    // ================= 每帧 =================

    /// <summary>世界每帧（GameManager.Update）：挂推送、拉队伍、入场重试、ready/hello 重发、超时收尾。</summary>
    public static void ReadyResendTick()
    {
        // The push hook comes first so a new client is subscribed before any request made later in
        // this tick.
        EnsurePushHook();
        TickTeamState();
        TickFinalize();
        TickOncePerFrame();
    }

    /// <summary>房间的超时类事务（世界与战斗里都跑，一帧一次）。</summary>
    static void TickRoom()
    {
        // Runs from either loop through TickOncePerFrame; outside a room there is nothing to time
        // out.
        var now = FrameNow();
        if (_roomId <= 0) return;
        if (!_participant)
        {
            // The host resends only while in battle, after a first setup went out, under the
            // resend cap, at 3 s spacing, and while some online mate is still unready.
            if (InBattleNow && _setupJson != null && _setupResends < ReadyResendMax && now - _setupSentAt >= ReadyResendSec && HasUnreadyMate())
            {
                _setupResends++;
                Debug.Log($"[TeamBattle] 主机等队友 ready 超时（{ReadyResendSec}s）→ 重发 setup（第 {_setupResends} 次）");
                SendSetupNow();
            }
            return;
        }
        if (RejoinPending && now - _rejoinAt >= RejoinGiveUpSec)
        {
            Debug.LogWarning($"[TeamBattle] 回房等主机 setup 超时（>{RejoinGiveUpSec}s）→ 不再等");
            RejoinPending = false;
        }
        // A pending invite: not yet in battle, invited, and no host setup received so far.
        if (!InBattleNow && _inviteAt > 0f && RemoteSetupJson == null)
        {
            if (now - _inviteAt >= InviteGiveUpSec)
            {
                Debug.LogWarning($"[TeamBattle] 受邀后 {InviteGiveUpSec}s 仍没收到主机 setup → 放弃入场并解锁");
                _inviteAt = 0f;
                CancelPendingEntry("队友的战斗没能开始");
                return;
            }
            // Hello repeats every 5 s until setup arrives or the 30 s give-up fires.
            if (now - _helloAt >= HelloResendSec) SendHello();
        }
        TickRoomClosedGrace(now);
    }

    /// <summary>战斗每帧（BattleManager.Update）：行动帧等目标超时、伤害缓冲冲刷、主机正式 setup、参战端延迟退战。</summary>
    public static void BattleTick()
    {
        // A new BattleManager instance clears the ready flag, so setup with real enemies is sent
        // once for each battle scene.
        var bm = BattleManager.GetInstance();
        if (!ReferenceEquals(bm, _tickedBm))
        {
            _tickedBm = bm;
            _battleReadyNoted = false;
            _remoteControlled.RemoveWhere(x => x == null);
        }
        TickOncePerFrame();
        if (bm == null) return;
        var now = FrameNow();
        if (_deferred.Count > 0)
        {
            // Walks backwards so RemoveAt does not shift entries that have not been checked yet.
            for (var i = _deferred.Count - 1; i >= 0; i--)
            {
                var d = _deferred[i];
                if (now - d.At < DeferredActLimitSec) continue;
                _deferred.RemoveAt(i);
                Debug.Log($"[TeamBattle] 行动帧等目标超时（{DeferredActLimitSec}s）→ 照发 who={WhoOf(d.User)} kind={d.Kind}");
                SendAct(d.User, d.Kind, d.Arg, d.Bc != null ? d.Bc.targets : null, d.Times, d.Hole, d.ActObj);
            }
        }
        // Buffered damage flushes 0.5 s after the first entry even if nothing else forces it.
        if (_pendingFloats.Count > 0 && now - _floatsAt >= FloatsFlushLimitSec)
        {
            FlushPendingFloats();
            FlushPendingBars();
        }
        // The first tick with battlers sends the host's setup again, now with actual enemy info
        // rather than the tentative list sent at room open.
        if (!_battleReadyNoted && bm.battlers != null && bm.battlers.Count > 0)
        {
            _battleReadyNoted = true;
            if (_roomId > 0)
            {
                TrackDevourOwners(bm);
                if (!_participant && InBattleNow) SendSetupNow();
            }
        }
        // A participant's pending abort runs as soon as the battle has units.
        if (_abortAtTurn && _participant && bm.battlers != null && bm.battlers.Count > 0) ConsumeAbortAtTurn();
    }

    static void TickOncePerFrame()
    {
        // Both ReadyResendTick and BattleTick call this; only the first call in a frame does the
        // work.
        if (_tickFrame == Time.frameCount) return;
        _tickFrame = Time.frameCount;
        // Subscribes the remote replayer once per process.
        if (!_subscribed)
        {
            _subscribed = true;
            TeamBattleRemote.EnsureSubscribe();
        }
        TeamBattleRemote.RetryEnterTick();
        TeamBattleRemote.DeferredReentryTick();
        TickRoom();
    }

    /// <summary>
    /// Finishes only after the end has been reported, the battle manager is gone and the scene is
    /// no longer busy.
    /// </summary>
    static void TickFinalize()
    {
        if (!_endingReported) return;
        if (BattleManager.GetInstance() != null) return;
        var gm = GameManager.GetInstance();
        if (gm != null && gm.BattleSceneBusy()) return;
        _endingReported = false;
        _localEndStarted = false;
        InBattleNow = false;
        var ended = _battleRoomId;
        _battleRoomId = 0;
        Debug.Log($"[TeamBattle] 房间 {ended} 的战斗已收尾（场景已卸载）");
        // The room is cleared only if it is still the one that battle belonged to; a newer invite
        // keeps its room.
        if (ended > 0 && _roomId == ended) ClearRoom();
    }

    static void TickRoomClosedGrace(float now)
    {
        // Acts once, 5 s after the room closed, and then disarms.
        if (_roomClosedAt <= 0f || now - _roomClosedAt < RoomClosedGraceSec) return;
        _roomClosedAt = 0f;
        // If the end flow has started or the battle is over, the real end frame arrived in time
        // and nothing is forced.
        if (!InBattleNow || TeamBattleRemote.EndFlowStarted) return;
        var tip = string.IsNullOrEmpty(_roomClosedText) ? "队伍战斗已中止" : _roomClosedText;
        Debug.LogWarning($"[TeamBattle] 房间已解散 {RoomClosedGraceSec}s 仍没等到结束帧 → 本机收掉镜像战斗（{tip}）");
        NoteAbortWhenEntered(tip);
        // Without a battle manager, the pending abort is picked up later by BattleTick.
        if (BattleManager.GetInstance() != null) ConsumeAbortAtTurn();
    }

    /// <summary>
    /// Offline mates are ignored so a dropped mate does not keep the setup resend loop running.
    /// </summary>
    static bool HasUnreadyMate()
    {
        foreach (var id in _members.Keys)
            if (!_ready.Contains(id) && !_offline.Contains(id)) return true;
        return false;
    }

    // ================= 队伍状态 =================

    static void EnsurePushHook()
    {
        var nm = NetManager.Instance;
        var client = nm != null ? nm.Client : null;
        // Rehooks when NetManager's client object changes; the old handler is removed first so
        // pushes are not handled twice.
        if (client == null || ReferenceEquals(client, _pushClient)) return;
        if (_pushClient != null) _pushClient.OnServerPush -= OnRawPush;
        _pushClient = client;
        _pushClient.OnServerPush += OnRawPush;
    }

    static void OnRawPush(NetMsg msg)
    {
        if (msg == null) return;
        // A team push marks the team for requery and resets the backoff, even after three failures
        // stopped polling.
        if (msg.op == PushTeam)
        {
            _teamDirty = true;
            _teamFailures = 0;
            return;
        }
        // Room pushes with a non-zero code are ignored.
        if (msg.op == PushRoom && msg.code == 0) HandleRoomPush(msg.data);
    }

    static void TickTeamState()
    {
        // In offline mode or with no server, team data is cleared so HasRemoteMate falls back to
        // false.
        if (!SaveManager.OnlineMode || NetSession.ServerId <= 0)
        {
            if (_teamId != 0 || _teamMates != 0) ResetTeam();
            return;
        }
        if (_teamZone != NetSession.ServerId)
        {
            ResetTeam();
            _teamZone = NetSession.ServerId;
            _teamDirty = true;
            _teamFailures = 0;
        }
        // Queries only when marked dirty, not already querying, past the backoff time and
        // connected.
        if (!_teamDirty || _teamQuerying || FrameNow() < _teamRetryAt || !NetReady) return;
        QueryTeamState();
    }

    static void ResetTeam()
    {
        _teamId = 0;
        _teamMates = 0;
        _teamNames.Clear();
    }

    static async void QueryTeamState()
    {
        // Flags are set before the await so ticks during the request do not start another one.
        _teamQuerying = true;
        _teamDirty = false;
        NetMsg resp = null;
        try { resp = await NetManager.Instance.RequestAsync(OpTeamState, null); }
        catch (Exception ex) { Debug.LogWarning("[TeamBattle] 拉队伍状态失败：" + ex.Message); }
        finally { _teamQuerying = false; }
        if (resp == null || resp.code != 0)
        {
            // 退避重试；连着失败三次就等下一条队伍推送 / 重连再拉，别一直占着请求队列
            _teamFailures++;
            // Example: failures 1 and 2 keep the team dirty with retry delays of 10 s and 20 s;
            // failure 3 leaves it clean until a team push or a reconnect marks it dirty again.
            _teamDirty = _teamFailures < 3;
            _teamRetryAt = FrameNow() + TeamRetrySec * _teamFailures;
            Debug.LogWarning($"[TeamBattle] 拉队伍状态失败（code={(resp == null ? -1 : resp.code)} {(resp == null ? "" : resp.msg)}，第 {_teamFailures} 次）");
            return;
        }
        _teamFailures = 0;
        var jo = Parse(resp.data);
        _teamNames.Clear();
        // A missing or zero teamId skips the member list, leaving 0 mates.
        _teamId = jo != null ? Long(jo["teamId"]) : 0;
        var mates = 0;
        if (_teamId > 0 && jo["members"] is JArray arr)
        {
            foreach (var m in arr)
            {
                var id = Long(m["accountId"]);
                if (id <= 0) continue;
                _teamNames[id] = (string)m["name"] ?? "";
                // This account's name is stored but not counted as a mate.
                if (id != Me) mates++;
            }
        }
        _teamMates = mates;
        Debug.Log($"[TeamBattle] 队伍状态：teamId={_teamId} 队友={_teamMates}");
    }

    // ================= 开房 / 入场 =================

    /// <summary>GameManager 开战时调：主机有队友就开房；参战端告诉服务器已入场；单人什么都不做。</summary>
    public static void ReportBattleStart()
    {
        // Every call starts a new serial and clears last battle's broadcast buffers, whichever
        // role this machine has.
        _battleSerial++;
        ResetBattleBroadcast();
        if (_participant)
        {
            // A participant only confirms entry to its existing room; it never opens one.
            if (_roomId > 0 && RemoteSyncMode) JoinRoom(_roomId, _battleSerial);
            return;
        }
        // A room left over from the previous battle is closed with "end" (unless already reported)
        // before a new one can be opened.
        if (_roomId > 0 || _battleRoomId > 0)
        {
            // 上一场的房间还没收尾：先关掉
            if (!_endingReported) SendEnd(_roomId > 0 ? _roomId : _battleRoomId, "end", "");
            _endingReported = false;
            InBattleNow = false;
            _battleRoomId = 0;
            ClearRoom();
        }
        // A room is opened only online, on a server, with at least one teammate and a live
        // connection.
        if (!SaveManager.OnlineMode || NetSession.ServerId <= 0 || _teamMates <= 0 || !NetReady) return;
        // Arena, PvP and story-solo battles always stay single-player.
        if (BattleRules.LocalArena || BattleRules.PvpMode || !string.IsNullOrEmpty(BattleParam.storySoloActorId)) return;
        OpenRoom(_battleSerial);
    }

    static async void OpenRoom(int serial)
    {
        if (_opening) return;
        _opening = true;
        // The encounter group takes precedence over the default enemy group prefab; the same
        // choice is made in SendSetupNow.
        var group = BattleParam.encounterEnemyGroup != null ? BattleParam.encounterEnemyGroup : BattleParam.enemyGroupPrefab;
        var tentative = BattleManager.BuildTentativeEnemiesInfo();
        var gm = GameManager.GetInstance();
        var req = new JObject
        {
            ["enemyPrefab"] = group != null ? group.name : "",
            ["isBoss"] = BattleParam.isBoss ? 1 : 0,
            ["enemies"] = tentative.enemies ?? "",
            ["enemyPos"] = tentative.enemyPos ?? "",
            ["locId"] = gm != null ? gm.activeGameSceneId ?? "" : "",
            ["teamId"] = _teamId,
        };
        NetMsg resp = null;
        try { resp = await NetManager.Instance.RequestAsync(OpBattleStart, req.ToString(Formatting.None)); }
        catch (Exception ex) { Debug.LogWarning("[TeamBattle] 开房请求失败：" + ex.Message); }
        finally { _opening = false; }
        if (resp == null || resp.code != 0)
        {
            // The server's refusal message is kept for display; a failed request leaves it empty.
            EncounterRejectTip = resp != null ? resp.msg ?? "" : "";
            Debug.Log($"[TeamBattle] 服务器没开房（code={(resp == null ? -1 : resp.code)} {EncounterRejectTip}）→ 本场单人打");
            return;
        }
        var jo = Parse(resp.data);
        var roomId = jo != null ? Long(jo["roomId"]) : 0;
        // roomId 0 means no teammate could join, so the battle goes on solo with no room.
        if (roomId <= 0)
        {
            Debug.Log("[TeamBattle] 队友都不在协同范围 → 本场单人打");
            return;
        }
        // If another battle started, or this one ended and no battle scene is loading, the room
        // just opened is closed again so it does not linger.
        if (serial != _battleSerial || BattleManager.GetInstance() == null && !(gm != null && gm.BattleSceneBusy()))
        {
            Debug.Log($"[TeamBattle] 房间 {roomId} 开好时本场已经结束 → 关房");
            SendEnd(roomId, "end", "");
            return;
        }
        // SetRoom resets all per-room state, so members must be read after it.
        SetRoom(roomId, Me, false);
        ReadMembers(jo["members"]);
        RoomConfirmed = true;
        InBattleNow = true;
        _battleRoomId = roomId;
        _endingReported = false;
        TeamBattleRemote.EnsureSubscribe();
        var bm = BattleManager.GetInstance();
        if (bm != null && bm.battlers != null && bm.battlers.Count > 0) TrackDevourOwners(bm);
        Debug.Log($"[TeamBattle] ★开房成功 room={roomId} 队友={_members.Count} → 发 setup");
        // Sent immediately with whatever enemy info exists; BattleTick sends it again once
        // battlers exist.
        SendSetupNow();
    }

    static async void JoinRoom(long roomId, int serial)
    {
        NetMsg resp = null;
        try { resp = await NetManager.Instance.RequestAsync(OpBattleStart, new JObject { ["roomId"] = roomId, ["join"] = 1 }.ToString(Formatting.None)); }
        catch (Exception ex) { Debug.LogWarning("[TeamBattle] 入场上报失败：" + ex.Message); }
        // Replies are ignored if the room changed or a newer battle started while awaiting.
        if (resp == null || roomId != _roomId || serial != _battleSerial) return;
        if (resp.code == 0)
        {
            RoomConfirmed = true;
            return;
        }
        var why = string.IsNullOrEmpty(resp.msg) ? "没能进入队友的战斗" : resp.msg;
        Debug.LogWarning($"[TeamBattle] 服务器拒绝入场（code={resp.code} {why}）");
        // Only positive codes count as refusal. A committed entry is cancelled through the remote
        // side first; if that does not handle it, the pending entry is cancelled here.
        if (resp.code > 0 && !TeamBattleRemote.CancelCommittedEntryOnNoJoin(why)) CancelPendingEntry(why);
    }

    /// <summary>受邀进队友的战斗（push 9402 action 1，或热更层转来）。</summary>
    public static void OnInvitedToBattle(long roomId, long hostId, string text)
    {
        // Ignores invalid ids, invites from this account, and repeats for the room already held.
        if (roomId <= 0 || hostId <= 0 || hostId == Me) return;
        if (roomId == _roomId) return;
        var gm = GameManager.GetInstance();
        // A host currently running a room with mates declines.
        if (!_participant && _roomId > 0 && InBattleNow && _members.Count > 0)
        {
            RejectInvite(roomId, "本机正在主持另一场队伍战斗");
            return;
        }
        // A local battle outside any room also declines.
        if (!InBattleNow && gm != null && gm.BattleSceneBusy())
        {
            RejectInvite(roomId, "本机正在战斗中");
            return;
        }
        // An earlier invite that was never entered gives way to this one: its room is left first.
        if (_roomId > 0 && !InBattleNow)
        {
            // 上一份邀请还没进场：让给新的
            TeamBattleRemote.CancelPendingEntryIfAny("收到新的邀请");
            SendEnd(_roomId, "leave", "");
        }
        // A participant still playing the previous room's battle keeps playing; the world lock,
        // preload and entry effect wait for the new setup.
        var nextBattle = InBattleNow && _participant;
        var hostName = _teamNames.TryGetValue(hostId, out var n) ? n : "";
        SetRoom(roomId, hostId, true);
        // The host is added as a member so Dispatch accepts its frames.
        _members[hostId] = hostName;
        RejoinPending = false;
        _inviteAt = FrameNow();
        TeamBattleRemote.EnsureSubscribe();
        Debug.Log($"[TeamBattle] ★受邀入战 room={roomId} 房主={hostId}{(nextBattle ? "（本机还在上一场，setup 到时再让位）" : "")} {text}");
        if (!nextBattle)
        {
            WorldMoveLocked = true;
            if (gm != null) gm.PreloadBattleScene("受邀入战");
            var canvas = CanvasManager.GetInstance();
            if (canvas != null) canvas.PlayMirrorEntryFx("受邀入战");
        }
        SendHello();
    }

    static void RejectInvite(long roomId, string why)
    {
        Debug.Log($"[TeamBattle] 谢绝邀请 room={roomId}：{why}");
        EncounterRejectTip = why;
        SendEnd(roomId, "busy", why);
    }

    static void OnRejoinRoom(long roomId, long hostId)
    {
        // A rejoin for a different room switches to it as participant; a rejoin naming this
        // account as host, or no host, is ignored.
        if (roomId <= 0) return;
        if (roomId != _roomId)
        {
            if (hostId == Me || hostId <= 0) return;
            SetRoom(roomId, hostId, true);
            _members[hostId] = _teamNames.TryGetValue(hostId, out var n) ? n : "";
        }
        // A host that rejoins needs nothing more here; OnReconnected resends its setup.
        if (!_participant) return;
        RejoinPending = true;
        _rejoinAt = FrameNow();
        TeamBattleRemote.EnsureSubscribe();
        Debug.Log($"[TeamBattle] 回房 room={roomId} → 等主机重发 setup");
        SendHello();
    }

    public static void NoteEnteredBattleRoom()
    {
        // Binds the battle to the current room and clears invite, end and grace timers, so a late
        // room-closed push is judged against this battle.
        InBattleNow = true;
        _battleRoomId = _roomId;
        WorldMoveLocked = false;
        _inviteAt = 0f;
        _endingReported = false;
        _localEndStarted = false;
        _roomClosedAt = 0f;
    }

    public static void ClearRejoinPendingForEntry() => RejoinPending = false;

    public static void SetSkipEntryFx(bool skip) => _skipEntryFx = skip;

    /// <summary>
    /// One-shot read: the flag is cleared as it is returned.
    /// </summary>
    public static bool ConsumeSkipEntryFx()
    {
        var v = _skipEntryFx;
        _skipEntryFx = false;
        return v;
    }

    public static void RestoreRemoteSetup(string json) => RemoteSetupJson = json;

    public static void ClearRemoteSetup() => RemoteSetupJson = null;

    /// <summary>参战端入场前记下主机的敌群（本机接管为主机后重发 setup 用），并按主机只数编队。</summary>
    public static void NoteRemoteSetupForResend(string enemyPrefab, int isBoss, string enemies, string enemyPos)
    {
        // Stored even while in battle so that a later takeover can resend the host's enemy group.
        _remotePrefab = enemyPrefab ?? "";
        _remoteIsBoss = isBoss;
        _remoteEnemies = enemies ?? "";
        _remoteEnemyPos = enemyPos ?? "";
        if (!InBattleNow && !string.IsNullOrEmpty(enemies))
            BattleManager.ForceEnemyPickForNextBattle(enemies.Split('|').Length);
    }

    public static void NoteTurnNum(int turn)
    {
        // Non-positive turns are ignored so a missing value does not overwrite a known turn.
        if (turn > 0) _turnNum = turn;
    }

    // ================= 退战 / 离房 =================

    /// <summary>请求结束本场（roomId=0 为当前房）：没进场 ⇒ 解锁并离房；战斗中 ⇒ 通知服务器并安全收掉本地战斗。</summary>
    public static void RequestAbort(long roomId, string reason)
    {
        // Only the current room or the room of the running battle can be aborted; any other id is
        // ignored.
        var room = roomId > 0 ? roomId : _roomId;
        if (room <= 0 || (room != _roomId && room != _battleRoomId)) return;
        var inThisBattle = InBattleNow && _battleRoomId == room;
        // Not in this battle yet: the server is told "abort" and the pending entry is unwound.
        if (!inThisBattle)
        {
            SendEnd(room, "abort", reason);
            CancelPendingEntry(reason);
            return;
        }
        // Once the local end has begun, further aborts do nothing.
        if (_localEndStarted) return;
        Debug.LogWarning($"[TeamBattle] 退战 room={room}（{reason}）");
        if (_participant)
        {
            // A participant whose scene has not loaded defers the abort to BattleTick.
            if (BattleManager.GetInstance() == null)
            {
                // 场景还在加载：进场后在安全点收尾
                NoteAbortWhenEntered(reason);
                return;
            }
            SendEnd(room, "leave", reason);
            // Marking the end as reported stops ReportBattleEnding from sending a second end
            // message.
            _endingReported = true;
            TeamBattleRemote.OnLocalAbort();
        }
        else
        {
            // 主机：先把结局发给队友，OnBattleEnd 里再关房
            var gm = GameManager.GetInstance();
            // The host's result is a loss, counted as an escape when the player is still alive.
            BroadcastEnd(false, gm == null || gm.IsAlive());
        }
        EndLocalBattle(reason, false);
    }

    public static void LeaveRoom(long roomId)
    {
        var room = roomId > 0 ? roomId : _roomId;
        if (room <= 0 || (room != _roomId && room != _battleRoomId)) return;
        // Leaving during this room's battle goes through the full abort path.
        if (InBattleNow && _battleRoomId == room)
        {
            RequestAbort(room, "已离开队伍战斗");
            return;
        }
        SendEnd(room, "leave", "");
        TeamBattleRemote.CancelPendingEntryIfAny("离开房间");
        WorldMoveLocked = false;
        if (room == _roomId) ClearRoom();
    }

    /// <summary>没进场就取消：解锁世界、离房、给玩家一句提示。</summary>
    public static void CancelPendingEntry(string tip)
    {
        // Clears every pending-entry flag first so the world is unlocked even when there is no
        // room.
        var room = _roomId;
        WorldMoveLocked = false;
        HasAbortPending = false;
        RejoinPending = false;
        _inviteAt = 0f;
        // A room whose battle is running is not left here; that goes through RequestAbort instead.
        if (room > 0 && !(InBattleNow && _battleRoomId == room))
        {
            SendEnd(room, "leave", tip);
            ClearRoom();
        }
        ShowTip(tip);
    }

    /// <summary>入场已提交但场景还在加载：进场后在安全点收尾。</summary>
    public static void NoteAbortWhenEntered(string tip)
    {
        // Consumed by ConsumeAbortAtTurn on the participant's battle tick or at a turn start.
        _abortAtTurn = true;
        _abortTip = tip;
        HasAbortPending = false;
        WorldMoveLocked = false;
    }

    /// <summary>回合开头（或参战端进场后）执行挂起的退战；执行了返回 true。</summary>
    public static bool ConsumeAbortAtTurn()
    {
        // Runs once; the pending flag and tip are cleared before acting.
        if (!_abortAtTurn) return false;
        _abortAtTurn = false;
        var tip = string.IsNullOrEmpty(_abortTip) ? "队伍战斗已中止" : _abortTip;
        _abortTip = null;
        // The battle's room takes priority over the current room, which may already point at a
        // newer invite.
        var room = _battleRoomId > 0 ? _battleRoomId : _roomId;
        if (_participant)
        {
            if (room > 0 && !_endingReported) SendEnd(room, "leave", tip);
            // Marks the end as reported whenever a room exists, even if it was already reported
            // earlier.
            _endingReported = room > 0 || _endingReported;
        }
        else
        {
            var gm = GameManager.GetInstance();
            BroadcastEnd(false, gm == null || gm.IsAlive());
        }
        if (_participant || RemoteSyncMode) TeamBattleRemote.OnLocalAbort();
        EndLocalBattle(tip, false);
        return true;
    }

    /// <summary>参战端：队友进了下一场 ⇒ 收掉本机还在演的上一场（不离开新房间）。</summary>
    public static void AbortLocalBattleForReentry(long newRoomId, string tip)
    {
        // The old room is left with "leave" only when it differs from the new room, so the new
        // room stays joined.
        var old = _battleRoomId;
        if (old > 0 && old != newRoomId) SendEnd(old, "leave", tip);
        _endingReported = true;
        // Keeps a win only when the end flow had already started with a win result.
        var win = TeamBattleRemote.EndFlowStarted && TeamBattleRemote.LastEndWasWin;
        TeamBattleRemote.OnLocalAbort();
        EndLocalBattle(tip, win);
    }

    static void EndLocalBattle(string tip, bool win)
    {
        var bm = BattleManager.GetInstance();
        if (_localEndStarted) return;
        // With no battle scene yet, the end is queued as a pending abort instead.
        if (bm == null)
        {
            // 战斗场景还没起来：进场后在安全点收尾
            _abortAtTurn = true;
            _abortTip = tip;
            return;
        }
        _localEndStarted = true;
        var gm = GameManager.GetInstance();
        var alive = gm == null || gm.IsAlive();
        var panel = BattleMsgPanel.GetInstance();
        // When there is a tip, the battle ends only after the message panel calls back.
        if (panel != null && !string.IsNullOrEmpty(tip))
            panel.Open(tip, true, () => bm.OnBattleEnd(alive, win), false);
        else
            bm.OnBattleEnd(alive, win);
    }

    /// <summary>本场结束（主机 OnBattleEnd / 参战端结算）：告诉服务器，场景卸载后清房。</summary>
    public static void ReportBattleEnding()
    {
        var room = _battleRoomId;
        // Sent at most once per battle and only when the battle belongs to a room.
        if (room <= 0 || _endingReported) return;
        _endingReported = true;
        if (!_participant)
        {
            // The host flushes held acts and damage so the last hits go out before the room
            // closes.
            FlushDeferredActs();
            FlushPendingFloats();
        }
        SendEnd(room, _participant ? "leave" : "end", "");
        Debug.Log($"[TeamBattle] 本场结束上报 room={room}（{(_participant ? "参战端离房" : "主机关房")}）");
    }

    public static void OnRemoteBattleEnded() => ReportBattleEnding();

    /// <summary>
    /// Seeing the end frame cancels the rejoin wait and the room-closed grace timer.
    /// </summary>
    public static void NoteEndFrameQueued()
    {
        EndFrameSeen = true;
        RejoinPending = false;
        _roomClosedAt = 0f;
    }

    static void RoomClosed(long roomId, string text)
    {
        // Any deferred reentry into the closed room is dropped even if the room is not current.
        if (TeamBattleRemote.HasDeferredReentry && TeamBattleRemote.DeferredReentryRoomId == roomId)
            TeamBattleRemote.ClearDeferredReentry("房间已解散");
        if (roomId != _roomId && roomId != _battleRoomId) return;
        Debug.Log($"[TeamBattle] 房间 {roomId} 已解散/中止：{text}");
        // The host keeps playing solo; clearing members makes Broadcasting false, so no more
        // frames are sent.
        if (!_participant)
        {
            // 主机：队友都不在了，本场照常单人打完
            _members.Clear();
            _offline.Clear();
            if (!InBattleNow && roomId == _roomId) ClearRoom();
            return;
        }
        // A participant mid-battle waits 5 s for the host's end frame before forcing an end.
        if (InBattleNow && _battleRoomId == roomId)
        {
            if (TeamBattleRemote.EndFlowStarted || _endingReported) return;
            _roomClosedAt = FrameNow();
            _roomClosedText = text;
            return;
        }
        // The local cancel below runs only if this flag is still set after the remote cancel and
        // the room is still current and not in battle.
        HasAbortPending = true;
        TeamBattleRemote.CancelPendingEntryIfAny("房间已解散（9402）");
        if (HasAbortPending && _roomId == roomId && !InBattleNow)
            CancelPendingEntry(string.IsNullOrEmpty(text) ? "队友那场已经打完了，本次不用入场" : text);
    }

    // ================= 重连 / 预览 =================

    public static void OnReconnected()
    {
        // A reconnect always requeries the team and resets the backoff.
        _teamDirty = true;
        _teamFailures = 0;
        if (_roomId <= 0) return;
        // A participant asks the host for setup again and waits under the rejoin timer.
        if (_participant)
        {
            RejoinPending = true;
            _rejoinAt = FrameNow();
            Debug.Log($"[TeamBattle] 重连成功 → 回房 room={_roomId}，向主机要 setup");
            SendHello();
            return;
        }
        // The host resends setup and a full state snapshot so mates can resynchronize.
        if (InBattleNow)
        {
            Debug.Log($"[TeamBattle] 主机重连成功 → 重发 setup 与状态 room={_roomId}");
            SendSetupNow();
            BroadcastState();
        }
    }

    /// <summary>世界 BOSS 本地试玩：清掉一切会话状态。</summary>
    public static void ResetForLocalPreview()
    {
        // Clears room, team, broadcast buffers and battle flags; _teamZone 0 forces a team reload
        // on the next online tick.
        ClearRoom();
        ResetTeam();
        ResetBattleBroadcast();
        InBattleNow = false;
        _battleRoomId = 0;
        _endingReported = false;
        _localEndStarted = false;
        _abortAtTurn = false;
        _abortTip = null;
        WorldMoveLocked = false;
        RemoteSyncMode = false;
        RemoteSetupJson = null;
        EndFrameSeen = false;
        _skipEntryFx = false;
        _remoteControlled.Clear();
        _teamDirty = true;
        _teamZone = 0;
        GoldSourceId = null;
        GoldSourceRoom = 0;
    }

    /// <summary>
    /// All per-room counters restart, so the first playback frame in a new room gets sequence 1.
    /// </summary>
    static void SetRoom(long roomId, long hostId, bool participant)
    {
        _roomId = roomId;
        _hostId = hostId;
        _participant = participant;
        _members.Clear();
        _offline.Clear();
        _ready.Clear();
        _matePlayed.Clear();
        _mateTeams.Clear();
        RoomConfirmed = false;
        HasAbortPending = false;
        _seq = 0;
        LastSentSeq = 0;
        _maxRx = 0;
        _setupJson = null;
        _setupSentAt = 0f;
        _setupResends = 0;
        _roomClosedAt = 0f;
        _helloAt = 0f;
    }

    /// <summary>
    /// Leaves this machine as a roomless, non-participant authority.
    /// </summary>
    static void ClearRoom()
    {
        SetRoom(0, 0, false);
        RejoinPending = false;
        _inviteAt = 0f;
    }

    /// <summary>
    /// This account and invalid ids are skipped, so _members only ever holds others.
    /// </summary>
    static void ReadMembers(JToken token)
    {
        if (!(token is JArray arr)) return;
        foreach (var m in arr)
        {
            var id = Long(m["accountId"]);
            if (id <= 0 || id == Me) continue;
            _members[id] = (string)m["name"] ?? "";
        }
    }

    static void ResetBattleBroadcast()
    {
        // Per-battle state; room membership and sequence counters survive across battles in the
        // same room.
        _endSent = false;
        _lastEndJson = null;
        _stashedItems = null;
        _deadSent.Clear();
        _deathNoted.Clear();
        _lastHpSent.Clear();
        _deferred.Clear();
        _pendingFloats.Clear();
        _pendingBars.Clear();
        _myTeamJson = null;
        _battleReadyNoted = false;
        _localEndStarted = false;
    }

    static void TrackDevourOwners(BattleManager bm)
    {
        // Re-registers devour tracking for units whose owner was set before the room existed.
        foreach (var b in bm.battlers)
            if (b != null && _owners.TryGetValue(b, out var box)) EquipmentDevourParty.Track(b, box.Id);
    }

    // ================= 入站 =================

    /// <summary>push 9403 的信封（NetManager 转发给热更层之前调用）：记序号/金币来源，并派发这一帧。</summary>
    public static void NoteInboundEnvelope(string json)
    {
        var jo = Parse(json);
        if (jo == null) return;
        var roomId = Long(jo["roomId"]);
        var from = Long(jo["from"]);
        var type = (int)Long(jo["type"]);
        var seq = (int)Long(jo["seq"]);
        var token = jo["data"];
        // Data is normalized to a string: null becomes "", a string is unwrapped, and an object or
        // array is reserialized compactly.
        var data = token == null || token.Type == JTokenType.Null ? "" : token.Type == JTokenType.String ? (string)token : token.ToString(Formatting.None);
        var gold = (string)jo["goldSourceId"];
        // The gold source is recorded before the room filter, so a frame for another room can
        // still set it.
        if (!string.IsNullOrEmpty(gold) && roomId > 0)
        {
            GoldSourceId = gold;
            GoldSourceRoom = roomId;
        }
        // Recorded before the room filter, so the relayed copy of a dropped frame is skipped as
        // well.
        _envFrame = Time.frameCount;
        _envType = type;
        _envFrom = from;
        _envData = data;
        if (roomId <= 0 || (roomId != _roomId && roomId != _battleRoomId))
        {
            Debug.Log($"[TeamBattle] 丢弃别的房间的帧 room={roomId}（本机={_roomId}）type={type}");
            return;
        }
        Dispatch(type, from, seq, data);
    }

    /// <summary>热更层转来的入站帧；与刚由信封派发过的同一条不重复处理。</summary>
    public static void OnFrame(int type, long from, string data)
    {
        // Matches type, sender and data within the same frame. A relayed frame carries no
        // sequence, so it dispatches with 0.
        if (_envFrame == Time.frameCount && _envType == type && _envFrom == from && _envData == (data ?? "")) return;
        if (_roomId <= 0) return;
        Dispatch(type, from, 0, data ?? "");
    }

    static void Dispatch(int type, long from, int seq, string data)
    {
        // Only the host and server frames are taken, because op 32 also delivers other
        // participants' frames.
        if (_participant)
        {
            // 参战端只认房主与服务器的帧（其他参战端的上行帧也会被广播到这里）
            if (from != 0 && from != _hostId) return;
        }
        else if (from != 0 && from != Me && !_members.ContainsKey(from))
        {
            // The host adopts an unknown sender as a member so its later frames count toward
            // readiness.
            _members[from] = _teamNames.TryGetValue(from, out var n) ? n : "";
        }
        CurrentFrameSeq = seq;
        switch (type)
        {
            case BattleFrameTypes.TSetup:
                OnSetupFrame(data);
                return;
            case BattleFrameTypes.TReady:
            case BattleFrameTypes.THello:
                OnMateHello(type, from, data);
                return;
            case BattleFrameTypes.TNoJoin:
                // TNoJoin only concerns a participant waiting to enter.
                if (!_participant) return;
                var why = string.IsNullOrEmpty(data) ? "没能进入队友的战斗" : data;
                if (!TeamBattleRemote.CancelCommittedEntryOnNoJoin(why)) CancelPendingEntry(why);
                return;
            case BattleFrameTypes.TYouAreHost:
                OnBecomeHost(data);
                return;
            case BattleFrameTypes.TYouAreParticipant:
                OnBecomeParticipant(data);
                return;
            case BattleFrameTypes.TMateOffline:
            case BattleFrameTypes.TMateBack:
                OnMatePresence(type, from, data);
                return;
            case BattleFrameTypes.TPlayDone:
                OnMatePlayed(from, data);
                return;
            case BattleFrameTypes.TEnd:
                // TEnd records the gold source and then falls through to subscribers; only TEnd
                // and unlisted types reach OnBattleFrame.
                if (_participant)
                {
                    var end = FromJson<EndPayload>(data);
                    if (end != null && !string.IsNullOrEmpty(end.goldSourceId))
                    {
                        GoldSourceId = end.goldSourceId;
                        GoldSourceRoom = _roomId;
                    }
                }
                break;
        }
        // Subscriber exceptions are logged and swallowed so one bad frame cannot break dispatch.
        try { OnBattleFrame?.Invoke(type, data); }
        catch (Exception ex) { Debug.LogWarning($"[TeamBattle] 帧处理异常（已隔离）type={type}：{ex.Message}"); }
    }

    static void OnSetupFrame(string data)
    {
        if (!_participant || string.IsNullOrEmpty(data)) return;
        var p = FromJson<SetupPayload>(data);
        if (p == null) return;
        // A setup from another known member becomes the new host, which tracks host changes inside
        // the room.
        if (p.accountId > 0 && p.accountId != _hostId && _members.ContainsKey(p.accountId)) _hostId = p.accountId;
        RemoteSetupJson = data;
        RoomConfirmed = true;
        NoteTurnNum(p.turn);
        if (InBattleNow && _battleRoomId == _roomId) RejoinPending = false;
        Debug.Log($"[TeamBattle] 收到主机 setup room={_roomId} enemies={p.enemies} turn={p.turn}");
        // Ready is answered for every setup, including resends, which is what ends the host's
        // resend loop.
        SendReady();
        TeamBattleRemote.EnsureSubscribe();
        TeamBattleRemote.EnterFromSetup();
    }

    static void OnMateHello(int type, long from, string data)
    {
        if (_participant || from <= 0) return;
        var wrap = FromJson<TeamSnapshotWrap>(data);
        if (wrap != null && !string.IsNullOrEmpty(wrap.team)) _mateTeams[from] = wrap.team;
        // first is true only the first time this mate reports in this room; it only affects the
        // log.
        var first = _ready.Add(from);
        // Mate team snapshots are placed into the running battle as they arrive.
        if (InBattleNow && BattleManager.GetInstance() != null) BattleManager.GetInstance().PlaceMateTeams();
        if (!_matePlayed.ContainsKey(from)) _matePlayed[from] = 0;
        // Ready frames stop here; only hello triggers the catch-up below.
        if (type != BattleFrameTypes.THello) return;
        Debug.Log($"[TeamBattle] 队友 {from} 打招呼（{(first ? "新来" : "回房")}）→ 补发 setup");
        // A hello from an offline mate brings it back: AI takeover ends and any pending turn
        // prompt is resent.
        if (_offline.Remove(from))
        {
            var bm = BattleManager.GetInstance();
            if (bm != null)
            {
                bm.ClearAiTakeoverFor(from);
                bm.ResendPendingYourTurnFor(from);
            }
        }
        if (!InBattleNow) return;
        SendSetupNow();
        // A mate saying hello after the end gets the stored end frame; otherwise it gets a full
        // state snapshot.
        if (_endSent && _lastEndJson != null) Broadcast(BattleFrameTypes.TEnd, _lastEndJson);
        else BroadcastState();
    }

    static void OnBecomeHost(string data)
    {
        var jo = Parse(data);
        var oldHost = jo != null ? Long(jo["oldHost"]) : 0;
        if (oldHost <= 0) oldHost = _hostId;
        Debug.LogWarning($"[TeamBattle] ★服务器指定本机接管为主机（原主机 {oldHost}）");
        _participant = false;
        _hostId = Me;
        // The old host is marked offline so it does not hold back the watermark or the ready
        // check.
        if (oldHost > 0 && oldHost != Me) _offline.Add(oldHost);
        RoomConfirmed = true;
        _ready.Clear();
        _matePlayed.Clear();
        // Sequence numbering restarts under the new host, matching the reset of mates' progress.
        _seq = 0;
        LastSentSeq = 0;
        RejoinPending = false;
        TeamBattleRemote.TakeOverAsHost(oldHost);
        if (InBattleNow) SendSetupNow();
    }

    static void OnBecomeParticipant(string data)
    {
        var jo = Parse(data);
        var host = jo != null ? Long(jo["host"]) : 0;
        // Ignored when no host is given or this account is named.
        if (host <= 0 || host == Me) return;
        Debug.Log($"[TeamBattle] 服务器通知本机为参战端，主机={host}");
        _participant = true;
        _hostId = host;
        if (!_members.ContainsKey(host)) _members[host] = _teamNames.TryGetValue(host, out var n) ? n : "";
        // Received counters restart because the new host numbers its frames from scratch.
        ResetPlaybackCounters();
        SendHello();
    }

    static void OnMatePresence(int type, long from, string data)
    {
        var jo = Parse(data);
        var id = jo != null ? Long(jo["accountId"]) : 0;
        // Without an accountId in the data, the frame's sender is taken.
        if (id <= 0) id = from;
        if (id <= 0 || id == Me) return;
        var bm = BattleManager.GetInstance();
        if (type == BattleFrameTypes.TMateOffline)
        {
            // Repeated offline notices are ignored; the first forces offline handling on the host.
            if (!_offline.Add(id)) return;
            Debug.Log($"[TeamBattle] 队友 {id} 掉线");
            if (!_participant && bm != null) bm.ForceRemoteOfflineNow();
            return;
        }
        // A back notice for a mate not marked offline is ignored.
        if (!_offline.Remove(id)) return;
        Debug.Log($"[TeamBattle] 队友 {id} 回来了");
        if (!_participant && bm != null)
        {
            bm.ClearAiTakeoverFor(id);
            bm.ResendPendingYourTurnFor(id);
        }
    }

    static void OnMatePlayed(long from, string data)
    {
        if (_participant || from <= 0) return;
        var jo = Parse(data);
        var seq = jo != null ? (int)Long(jo["seq"]) : 0;
        _matePlayed.TryGetValue(from, out var old);
        // Progress only moves forward; an older or repeated report does not lower it.
        if (seq > old) _matePlayed[from] = seq;
        // A playback report also counts as ready.
        _ready.Add(from);
        var bm = BattleManager.GetInstance();
        if (bm != null) bm.NoteMatePlaybackDone(seq);
    }

    public static void NoteInboundSeq(int seq)
    {
        // Keeps the highest sequence seen; out-of-order frames do not lower it.
        if (seq > _maxRx) _maxRx = seq;
    }

    public static void ResetPlaybackCounters()
    {
        _maxRx = 0;
        CurrentFrameSeq = 0;
    }

    // ================= 参战端上行 =================

    /// <summary>参战端 → 主机（op 31）。</summary>
    public static void SendCmd(int type, string json)
    {
        // Only a participant inside a room sends commands; everything else is a no-op.
        if (_roomId <= 0 || !_participant) return;
        Send(OpBattleCmd, type, 0, json);
    }

    /// <summary>发给房里其他人（op 32）。</summary>
    public static void SendEvent(int type, string json)
    {
        // Either role may send an event; it carries sequence 0, so it never counts toward playback
        // watermarks.
        if (_roomId <= 0) return;
        Send(OpBattleEvent, type, 0, json);
    }

    /// <summary>
    /// Tells the host how far this side has played; it feeds _matePlayed there.
    /// </summary>
    public static void SendPlaybackDone(int seq) => SendCmd(BattleFrameTypes.TPlayDone, "{\"seq\":" + seq + "}");

    public static void AskStateSync()
    {
        // Throttled to one request per second.
        if (!_participant || _roomId <= 0 || FrameNow() - _askSyncAt < 1f) return;
        _askSyncAt = FrameNow();
        SendCmd(BattleFrameTypes.TSyncAsk, "");
    }

    static void SendHello()
    {
        // The time is stamped even when SendCmd drops the frame, so the resend waits a full
        // interval either way.
        _helloAt = FrameNow();
        SendCmd(BattleFrameTypes.THello, JsonUtility.ToJson(MyTeamWrap()));
    }

    static void SendReady() => SendCmd(BattleFrameTypes.TReady, JsonUtility.ToJson(MyTeamWrap()));

    /// <summary>
    /// Carries the highest sequence received and this account's team snapshot.
    /// </summary>
    static TeamSnapshotWrap MyTeamWrap() => new TeamSnapshotWrap { accountId = Me, seq = _maxRx, team = MyTeamJson() };

    static string MyTeamJson()
    {
        if (_myTeamJson == null)
        {
            // Without a save player the snapshot is "{}".
            var sp = SaveManager.GetSavePlayer();
            _myTeamJson = sp != null ? CloudSaveManager.SerializeTeamSnapshot(sp) : "{}";
        }
        return _myTeamJson;
    }

    static void Send(int op, int type, int seq, string data)
    {
        var nm = NetManager.Instance;
        // Frames are dropped silently when disconnected; SendRealtime sends without waiting for a
        // reply.
        if (nm == null || !nm.Connected) return;
        var req = new FrameReq { roomId = _roomId, type = type, seq = seq, data = data ?? "" };
        nm.Client.SendRealtime(op, JsonConvert.SerializeObject(req));
    }

    static void SendEnd(long roomId, string reason, string text)
    {
        var nm = NetManager.Instance;
        if (roomId <= 0 || nm == null || !nm.Connected) return;
        var req = new JObject { ["roomId"] = roomId, ["reason"] = reason ?? "", ["text"] = text ?? "" };
        // Fire-and-forget: the reply is discarded and failures are not retried.
        _ = nm.RequestAsync(OpBattleEnd, req.ToString(Formatting.None));
    }

    // ================= 主机广播 =================

    static bool IsPlaybackFrame(int type)
    {
        // Only these types get a sequence number; setup, hello, ready and sync frames are sent
        // with 0.
        switch (type)
        {
            case BattleFrameTypes.TTurnStart:
            case BattleFrameTypes.TAct:
            case BattleFrameTypes.TDamage:
            case BattleFrameTypes.TDead:
            case BattleFrameTypes.TEnd:
            case BattleFrameTypes.TCost:
            case BattleFrameTypes.TState:
            case BattleFrameTypes.TBuff:
            case BattleFrameTypes.THeal:
                return true;
        }
        return false;
    }

    /// <summary>房主广播一帧。回放帧编号（队友完播回执按它对水位）；行动/伤害类帧前先把压着的行动帧与伤害帧发掉，保住先后。</summary>
    static void Broadcast(int type, string data, bool flush = true)
    {
        if (!Broadcasting) return;
        // Ordering frames first send any held act; a damage frame leaves buffered damage in place
        // so a batch still collecting is not forced out.
        if (flush && (type == BattleFrameTypes.TTurnStart || type == BattleFrameTypes.TAct || type == BattleFrameTypes.TDead
            || type == BattleFrameTypes.TEnd || type == BattleFrameTypes.THeal || type == BattleFrameTypes.TDamage))
        {
            FlushDeferredActs();
            if (type != BattleFrameTypes.TDamage) FlushPendingFloats();
        }
        // Example: after frames 1 to 4, an act becomes 5 and LastSentSeq becomes 5; a following
        // setup goes out with 0.
        var seq = IsPlaybackFrame(type) ? ++_seq : 0;
        if (seq > 0) LastSentSeq = seq;
        Send(OpBattleEvent, type, seq, data);
    }

    static void SendSetupNow()
    {
        if (!Broadcasting) return;
        var bm = BattleManager.GetInstance();
        var group = BattleParam.encounterEnemyGroup != null ? BattleParam.encounterEnemyGroup : BattleParam.enemyGroupPrefab;
        var p = new SetupPayload
        {
            accountId = Me,
            enemyPrefab = group != null ? group.name : _remotePrefab ?? "",
            isBoss = BattleParam.isBoss ? 1 : _remoteIsBoss,
            team = MyTeamJson(),
            turn = bm != null ? bm.turnNum : _turnNum,
            sentUtcMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
        };
        (string enemies, string enemyPos) info = ("", "");
        // Enemy info is taken from live enemies first, then the tentative list, then the host
        // setup stored before takeover.
        if (bm != null && bm.battlers != null && bm.battlers.Exists(b => b != null && b.battlerTeam == BattlerTeam.Enemy)) info = bm.BuildEnemiesInfo();
        if (string.IsNullOrEmpty(info.enemies)) info = BattleManager.BuildTentativeEnemiesInfo();
        if (string.IsNullOrEmpty(info.enemies)) info = (_remoteEnemies ?? "", _remoteEnemyPos ?? "");
        p.enemies = info.enemies;
        p.enemyPos = info.enemyPos;
        // Stored so the resend timer knows a setup exists and when it was last sent.
        _setupJson = JsonUtility.ToJson(p);
        _setupSentAt = FrameNow();
        Broadcast(BattleFrameTypes.TSetup, _setupJson);
    }

    public static void BroadcastAct(Battler who, string kind, string arg = "", List<Battler> targets = null, int times = 1, int hole = 0, string actObj = null)
    {
        if (!Broadcasting) return;
        // Sent at once; acts that must wait for targets use the deferred methods instead.
        SendAct(who, kind, arg, targets, times, hole, actObj);
    }

    static void SendAct(Battler who, string kind, string arg, List<Battler> targets, int times, int hole, string actObj, bool flush = true)
    {
        var p = new ActPayload
        {
            who = WhoOf(who),
            kind = kind ?? "",
            arg = arg ?? "",
            targets = JoinWho(targets),
            hole = hole,
            actObj = actObj ?? "",
            times = times,
        };
        // Deferred and timed-out acts pass flush false so sending them does not recurse into
        // another flush.
        Broadcast(BattleFrameTypes.TAct, JsonUtility.ToJson(p), flush);
    }

    public static void BroadcastCmdWindow(string kind, string arg)
    {
        if (!Broadcasting) return;
        // A command window has no actor, so who is "".
        SendAct(null, kind, arg, null, 1, 0, null);
    }

    public static void BroadcastTurnStart(int turnNum)
    {
        // The turn is recorded even when not broadcasting, for a later setup.
        NoteTurnNum(turnNum);
        if (!Broadcasting) return;
        Broadcast(BattleFrameTypes.TTurnStart, JsonUtility.ToJson(new TurnPayload { turnNum = turnNum }));
    }

    /// <summary>行动帧要等目标定下来再发（命中段要用真目标）；NoteActionTargetsResolved 或超时后发出。</summary>
    public static void BeginDeferredPlayerAct(Battler user, string kind, string actId, int times, int hole, string actObj, BattleCommand bc)
    {
        if (!Broadcasting) return;
        // Each deferral flushes older ones first, so at most one act is held at a time.
        FlushDeferredActs();
        _deferred.Add(new DeferredAct { User = user, Kind = kind, Arg = actId, Times = times, Hole = hole, ActObj = actObj, Bc = bc, At = FrameNow() });
    }

    public static void BeginDeferredEnemyAct(Battler user, BattleCommand bc, string actName, string actObj)
    {
        if (!Broadcasting) return;
        FlushDeferredActs();
        _deferred.Add(new DeferredAct { User = user, Kind = "enemy", Arg = actName, Times = 1, Hole = 0, ActObj = actObj, Bc = bc, At = FrameNow() });
    }

    public static void NoteActionTargetsResolved(BattleCommand bc)
    {
        // Matches the held act by command reference. Removing it first keeps the flush below from
        // sending it without targets; earlier buffered damage still goes out before it.
        if (bc == null || _deferred.Count == 0) return;
        for (var i = 0; i < _deferred.Count; i++)
        {
            var d = _deferred[i];
            if (!ReferenceEquals(d.Bc, bc)) continue;
            _deferred.RemoveAt(i);
            // 更早压着的行动帧与伤害帧先走，保住先后
            FlushPendingFloats();
            SendAct(d.User, d.Kind, d.Arg, bc.targets, d.Times, d.Hole, d.ActObj, false);
            return;
        }
    }

    static void FlushDeferredActs()
    {
        if (_deferred.Count == 0) return;
        // Copied and cleared before sending, so acts deferred during the sends are not lost or
        // sent twice.
        var list = _deferred.ToArray();
        _deferred.Clear();
        foreach (var d in list)
            SendAct(d.User, d.Kind, d.Arg, d.Bc != null ? d.Bc.targets : null, d.Times, d.Hole, d.ActObj, false);
    }

    /// <summary>伤害帧先缓冲：同一动作打出的几条（AoE）在 FlushPendingFloats 时同批发出，期间冒出的词条字样一并带上。</summary>
    public static void BroadcastDamage(Battler defer, Battler atker, int damage, int hp, bool isMiss, bool critical = false, bool superCritical = false)
    {
        if (!Broadcasting || defer == null) return;
        // The flush timer starts only when the buffer goes from empty to non-empty.
        if (_pendingFloats.Count == 0) _floatsAt = FrameNow();
        _pendingFloats.Add(new PendingDamage
        {
            Target = defer,
            Attacker = atker,
            Payload = new DamagePayload
            {
                who = WhoOf(defer),
                atk = atker != null ? WhoOf(atker) : "",
                dmg = damage,
                hp = hp,
                miss = isMiss ? 1 : 0,
                critical = critical,
                superCritical = superCritical,
                affixText = BattleCombatText.Recent(atker) ?? "",
                defenderAffixText = BattleCombatText.Recent(defer) ?? "",
            },
        });
        // Each hit unit is queued once for the later hp reconciliation.
        if (!_pendingBars.Contains(defer)) _pendingBars.Add(defer);
    }

    public static void FlushPendingFloats()
    {
        if (_pendingFloats.Count == 0) return;
        // Held acts go first so mates see the action before its damage.
        FlushDeferredActs();
        var list = _pendingFloats.ToArray();
        _pendingFloats.Clear();
        // Entries of one flush share a batch id: an AoE hitting 3 units sends all three with the
        // next id, while a single hit sends 0.
        var batch = list.Length > 1 ? ++_batchSeq : 0;
        foreach (var pd in list)
        {
            var p = pd.Payload;
            p.batch = batch;
            // Affix text that appeared after buffering replaces the text captured at the time of
            // the hit.
            var late = BattleCombatText.Recent(pd.Attacker);
            if (!string.IsNullOrEmpty(late)) p.affixText = late;
            late = BattleCombatText.Recent(pd.Target);
            if (!string.IsNullOrEmpty(late)) p.defenderAffixText = late;
            // Records the hp sent, which is the baseline for FlushPendingBars.
            _lastHpSent[p.who] = p.hp;
            Broadcast(BattleFrameTypes.TDamage, JsonUtility.ToJson(p), false);
        }
    }

    /// <summary>血条对账：缓冲发出后，受击单位的血量又被别的效果改过（吸血/反伤/词条回复）⇒ 补一帧让队友的血条跟上。</summary>
    public static void FlushPendingBars()
    {
        if (_pendingBars.Count == 0) return;
        // Damage is flushed first so the comparison uses the hp just sent.
        if (_pendingFloats.Count > 0) FlushPendingFloats();
        var list = _pendingBars.ToArray();
        _pendingBars.Clear();
        // The list is cleared even when not broadcasting, so stale units do not carry over.
        if (!Broadcasting) return;
        foreach (var b in list)
        {
            if (b == null) continue;
            var who = WhoOf(b);
            // Units never sent an hp value are skipped.
            if (!_lastHpSent.TryGetValue(who, out var sent)) continue;
            var cur = b.GetHp();
            if (cur == sent) continue;
            // A rise is sent as a heal; a drop is sent as an unattributed damage frame. Example:
            // sent 100, now 80, gives dmg 20 and hp 80.
            if (cur > sent)
            {
                BroadcastHeal(b, cur, cur - sent);
                continue;
            }
            _lastHpSent[who] = cur;
            Broadcast(BattleFrameTypes.TDamage, JsonUtility.ToJson(new DamagePayload { who = who, atk = "", dmg = sent - cur, hp = cur }), false);
        }
    }

    public static void BroadcastWorldBossHit(Battler target, Battler actor, int damage, int kind, int shield, int property, bool critical = false, bool superCritical = false)
    {
        if (!Broadcasting || target == null) return;
        // World boss hits are sent immediately, not buffered; kind 5 is marked as a miss.
        FlushDeferredActs();
        var p = new DamagePayload
        {
            who = WhoOf(target),
            atk = actor != null ? WhoOf(actor) : "",
            dmg = damage,
            hp = target.GetHp(),
            miss = kind == 5 ? 1 : 0,
            critical = critical,
            superCritical = superCritical,
            affixText = BattleCombatText.Recent(actor) ?? "",
            defenderAffixText = BattleCombatText.Recent(target) ?? "",
            wbKind = kind,
            wbShieldHp = shield,
            wbProperty = property,
        };
        Broadcast(BattleFrameTypes.TDamage, JsonUtility.ToJson(p), false);
    }

    /// <summary>单位倒下的登记：把打死它的那一击先发出去（阵亡帧等死亡动画演完才由 BroadcastDead 发）。</summary>
    public static void ReportDeath(object battlerId, string who)
    {
        if (string.IsNullOrEmpty(who)) return;
        // The killing blow goes out before the later dead frame so mates see hp reach zero first.
        FlushPendingFloats();
        FlushPendingBars();
        // Only the first registration for a who is logged.
        if (_deathNoted.Add(who) && Broadcasting)
            Debug.Log($"[TeamBattle] 单位阵亡登记 who={who} id={battlerId}");
    }

    public static void BroadcastDead(Battler b)
    {
        if (!Broadcasting || b == null) return;
        var who = WhoOf(b);
        // A second dead frame for the same unit is never sent.
        if (!_deadSent.Add(who)) return;
        Broadcast(BattleFrameTypes.TDead, JsonUtility.ToJson(new DeadPayload { who = who }));
    }

    public static void BroadcastHeal(Battler who, int hp, int amount, string text = null)
    {
        // Zero or negative amounts send nothing.
        if (!Broadcasting || who == null || amount <= 0) return;
        var w = WhoOf(who);
        _lastHpSent[w] = hp;
        // Example payload "42:a1|80|20"; the text field is appended only when present, with '|'
        // replaced.
        var data = w + "|" + hp + "|" + amount + (string.IsNullOrEmpty(text) ? "" : "|" + Clean(text));
        Broadcast(BattleFrameTypes.THeal, data);
    }

    public static void BroadcastCost(Battler user, string kind, string itemId, int value, int hole)
    {
        if (!Broadcasting || user == null) return;
        var p = new CostPayload { who = WhoOf(user), kind = kind ?? "", itemId = itemId ?? "", value = value, hole = hole };
        Broadcast(BattleFrameTypes.TCost, JsonUtility.ToJson(p));
    }

    /// <summary>
    /// The value is the tank's total remaining ammo of that id, not the amount spent.
    /// </summary>
    public static void BroadcastShellCost(Battler user, TankStat tank, string itemId, int hole)
    {
        if (!Broadcasting || user == null) return;
        BroadcastCost(user, "Shell", itemId, CountTankAmmo(tank, itemId), hole);
    }

    /// <summary>载荷：who|id|op|turnLeft|intensity|animId|remark（op="-" 为移除）。</summary>
    public static void BroadcastBuff(Battler b, string id, bool remove, int turnLeft, int intensity, string animId, string remark)
    {
        // Text fields are cleaned so a '|' inside them cannot shift fields; the id is required.
        if (!Broadcasting || b == null || string.IsNullOrEmpty(id)) return;
        var data = WhoOf(b) + "|" + Clean(id) + "|" + (remove ? "-" : "+") + "|" + turnLeft + "|" + intensity + "|" + Clean(animId) + "|" + Clean(remark);
        Broadcast(BattleFrameTypes.TBuff, data);
    }

    /// <summary>上下车：主机广播；参战端自己的单位上下车交给主机转播。</summary>
    public static void BroadcastUpdown(Battler b)
    {
        if (b == null) return;
        var who = WhoOf(b);
        // The arg packs who and tank id as "who@tankId"; an empty tank id means no tank.
        var p = new ActPayload { who = who, kind = "updown", arg = who + "@" + (b.tankStat != null ? b.tankStat.id : ""), targets = "", actObj = "" };
        if (Broadcasting)
        {
            Broadcast(BattleFrameTypes.TAct, JsonUtility.ToJson(p));
            return;
        }
        // A participant reports only its own units' switches to the host, which relays them.
        if (_participant && RemoteSyncMode && IsMyUnit(b)) SendCmd(BattleFrameTypes.TAct, JsonUtility.ToJson(p));
    }

    public static void BroadcastShieldBroken(Battler b)
    {
        if (!Broadcasting || b == null) return;
        var who = WhoOf(b);
        Broadcast(BattleFrameTypes.TAct, JsonUtility.ToJson(new ActPayload { who = who, kind = "shieldbroken", arg = who, targets = "", actObj = "" }));
    }

    /// <summary>主机把参战端报来的上下车/战车作废/破盾转播给其余队友。</summary>
    public static void RelayUpDownFrame(string kind, string arg)
    {
        if (!Broadcasting || string.IsNullOrEmpty(arg)) return;
        // The who is the part of arg before the first '@'.
        var who = arg.Split('@')[0];
        Broadcast(BattleFrameTypes.TAct, JsonUtility.ToJson(new ActPayload { who = who, kind = kind ?? "", arg = arg, targets = "", actObj = "" }));
    }

    /// <summary>整份权威状态：回合、血量（who@hp|…）、状态（who,turnLeft,intensity,id,animId,remark|…）、战车（who@tankId|…）。</summary>
    public static void BroadcastState()
    {
        // Also resets the hp baselines, so the bar reconciliation compares against this snapshot.
        if (!Broadcasting) return;
        var bm = BattleManager.GetInstance();
        if (bm == null || bm.battlers == null) return;
        var units = new List<string>();
        var buffs = new List<string>();
        var tanks = new List<string>();
        foreach (var b in bm.battlers)
        {
            if (b == null) continue;
            var who = WhoOf(b);
            var hp = b.GetHp();
            units.Add(who + "@" + hp);
            _lastHpSent[who] = hp;
            if (b.battleBuffDic != null)
                foreach (var kv in b.battleBuffDic)
                {
                    var bi = kv.Value;
                    if (bi == null) continue;
                    // Fields are cleaned because ',' and '|' are the separators of this format.
                    buffs.Add(who + "," + bi.turnLeft + "," + bi.intensity + "," + CleanField(kv.Key) + "," + CleanField(bi.animId) + "," + CleanField(bi.remark));
                }
            // Tanks are listed only for player units.
            if (b.battlerTeam == BattlerTeam.Player) tanks.Add(who + "@" + (b.tankStat != null ? b.tankStat.id : ""));
        }
        var p = new StatePayload
        {
            turn = bm.turnNum,
            units = string.Join("|", units),
            buffs = string.Join("|", buffs),
            tanks = string.Join("|", tanks),
        };
        Broadcast(BattleFrameTypes.TState, JsonUtility.ToJson(p));
    }

    /// <summary>本场结局（只发一次）：胜负、逃脱、经验与金币，队友按它结算。</summary>
    public static void BroadcastEnd(bool isWin, bool isAlive)
    {
        // Sent once per battle; a repeat for rejoining mates uses the stored JSON.
        if (!Broadcasting || _endSent) return;
        _endSent = true;
        // On a loss, exp and gold are 0, and escaped is set when the player is alive.
        var p = new EndPayload
        {
            isWin = isWin ? 1 : 0,
            escaped = !isWin && isAlive ? 1 : 0,
            exp = isWin ? BattleParam.exp : 0,
            gold = isWin ? BattleParam.gold : 0,
            items = _stashedItems,
            goldSourceId = ServerBattleDropClient.GoldSourceId ?? "",
        };
        _lastEndJson = JsonUtility.ToJson(p);
        Broadcast(BattleFrameTypes.TEnd, _lastEndJson);
    }

    /// <summary>胜利后把本机的战利品清单留一份（补发给回房队友的结束帧带上）。</summary>
    public static void StashWinItems()
    {
        // Only a host in a room keeps items.
        if (_roomId <= 0 || _participant || BattleParam.getItems == null) return;
        var list = new List<DropEntry>();
        foreach (var kv in BattleParam.getItems)
        {
            var g = kv.Value;
            if (g == null) continue;
            list.Add(new DropEntry { id = kv.Key, num = g.num, isLegend = g.isLegend ? 1 : 0, enemyLevel = g.enemyLevel, enemyLegend = g.enemyLegend });
        }
        _stashedItems = list.ToArray();
        // If the end was already sent, only the stored copy is updated, so later resends include
        // the items while the frame already sent stays unchanged.
        if (_lastEndJson == null) return;
        var p = FromJson<EndPayload>(_lastEndJson);
        if (p == null) return;
        p.items = _stashedItems;
        _lastEndJson = JsonUtility.ToJson(p);
    }

    // ================= 工具 =================

    static string JoinWho(List<Battler> list)
    {
        // Null targets are skipped; an empty list gives "".
        if (list == null || list.Count == 0) return "";
        var parts = new List<string>();
        foreach (var t in list)
            if (t != null) parts.Add(WhoOf(t));
        return string.Join("|", parts);
    }

    /// <summary>
    /// Keeps '|' out of fields in pipe-separated payloads.
    /// </summary>
    static string Clean(string s) => string.IsNullOrEmpty(s) ? "" : s.Replace('|', '/');

    /// <summary>
    /// Also turns ',' into a full-width comma for the comma-separated buff fields.
    /// </summary>
    static string CleanField(string s) => string.IsNullOrEmpty(s) ? "" : s.Replace('|', '/').Replace(',', '，');

    static void ShowTip(string tip)
    {
        if (string.IsNullOrEmpty(tip)) return;
        // Display failures are logged rather than thrown into the caller's flow.
        try { HotfixBridge.Tip(tip); }
        catch (Exception ex) { Debug.LogWarning("[TeamBattle] 提示失败：" + ex.Message + "（" + tip + "）"); }
    }

    static void HandleRoomPush(string json)
    {
        var jo = Parse(json);
        if (jo == null) return;
        var action = (int)Long(jo["action"]);
        var roomId = Long(jo["roomId"]);
        var member = jo["member"];
        // Member fields are read only when member is a JSON object.
        var memberId = member != null && member.Type == JTokenType.Object ? Long(member["accountId"]) : 0;
        var memberName = member != null && member.Type == JTokenType.Object ? (string)member["name"] ?? "" : "";
        var text = (string)jo["text"] ?? "";
        switch (action)
        {
            case 1:
                // The inviter's name is cached so OnInvitedToBattle can label the host.
                if (memberId > 0 && !string.IsNullOrEmpty(memberName)) _teamNames[memberId] = memberName;
                OnInvitedToBattle(roomId, memberId, text);
                break;
            case 2:
                RoomClosed(roomId, text);
                break;
            case 3:
                // Leave notices for other rooms or with no member id are ignored.
                if (roomId != _roomId || memberId <= 0) break;
                // This account's own leave is handled as the room closing.
                if (memberId == Me)
                {
                    RoomClosed(roomId, string.IsNullOrEmpty(text) ? "已离开房间" : text);
                    break;
                }
                _members.Remove(memberId);
                _ready.Remove(memberId);
                _matePlayed.Remove(memberId);
                _offline.Remove(memberId);
                Debug.Log($"[TeamBattle] 队友 {memberId} 离开了房间 {roomId}（剩 {_members.Count}）");
                break;
            case 4:
                // Join notices add the member only for the current room.
                if (roomId == _roomId && memberId > 0 && memberId != Me) _members[memberId] = memberName;
                break;
            case 5:
                OnRejoinRoom(roomId, memberId);
                break;
        }
    }

    static JObject Parse(string json)
    {
        if (string.IsNullOrEmpty(json)) return null;
        // Invalid JSON or a non-object root gives null.
        try { return JToken.Parse(json) as JObject; }
        catch { return null; }
    }

    static long Long(JToken t)
    {
        if (t == null) return 0;
        // Integers pass through and floats are truncated (3.9 becomes 3); a numeric string like
        // "12" is parsed, and anything that does not parse gives 0.
        if (t.Type == JTokenType.Integer) return (long)t;
        if (t.Type == JTokenType.Float) return (long)(double)t;
        return long.TryParse((string)t, out var v) ? v : 0;
    }

    static T FromJson<T>(string json) where T : class
    {
        if (string.IsNullOrEmpty(json)) return null;
        // Unity JsonUtility is used, with any parse failure returned as null.
        try { return JsonUtility.FromJson<T>(json); }
        catch { return null; }
    }

    /// <summary>
    /// Boxes the id because ConditionalWeakTable values must be reference types.
    /// </summary>
    private sealed class OwnerBox
    {
        public long Id;
    }

    private sealed class DeferredAct
    {
        public Battler User;
        public string Kind;
        public string Arg;
        public int Times;
        public int Hole;
        public string ActObj;
        /// <summary>
        /// The command whose targets are read when the act is finally sent.
        /// </summary>
        public BattleCommand Bc;
        public float At;
    }

    /// <summary>
    /// Keeps both battlers so affix text can be read again at flush time.
    /// </summary>
    private sealed class PendingDamage
    {
        public Battler Target;
        public Battler Attacker;
        public DamagePayload Payload;
    }

    /// <summary>
    /// Serialized with Newtonsoft as the op 31 and op 32 request body.
    /// </summary>
    [Serializable]
    private sealed class FrameReq
    {
        public long roomId;
        public int type;
        public int seq;
        public string data;
    }
}
