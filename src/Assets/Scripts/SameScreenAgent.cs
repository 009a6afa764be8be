/*
 * Reports the local player's scene, snapped grid cell, facing, vehicle look, skin and follower set
 * to the server, and draws other players in the same scene as local sprite clones that walk cell
 * by cell. Each frame, Update runs the periodic scene and state probe, then the per-frame
 * cell-change check, then the clones' queue draining and walking, in that order. _reportedLoc and
 * _lastReportedCell are the shared gate: move reports go out only after an enter has been sent for
 * the active scene, and clearing either one forces a fresh enter. Server pushes come in through
 * HandleScenePush, are filtered to the active scene and to other accounts, and map onto
 * RemoteAvatar entries keyed "accountId:unitId". Each RemoteAvatar queues pushed cells, releases
 * them by server timestamp or by an adaptive beat, inserts corner points on turns, and leads a
 * chain of RemoteFollower clones.
 */
using System.Collections.Generic;
using TorsaVia;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// 同屏代理：把本地玩家“在哪一张图、在哪一格、坐什么车、带哪些随行”上报给服务器，
/// 再把同图的其他玩家画成本地残影（按服务器推送的格子插值行走）。
/// </summary>
public class SameScreenAgent : MonoBehaviour
{
    /// <summary>
    /// Set in Awake to the first live instance; every static entry point returns at once while it
    /// is null.
    /// </summary>
    public static SameScreenAgent Instance { get; private set; }

    /// <summary>
    /// Next unscaled time at which TickReport may run, so the 0.1 s probe keeps running even when
    /// Time.timeScale is zero.
    /// </summary>
    private float _nextTick;
    /// <summary>
    /// Scene id last sent in an enter report; an empty value makes the next TickReport send an
    /// enter, and TickMoveReport stays silent until this equals the active scene id.
    /// </summary>
    private string _reportedLoc = "";
    /// <summary>
    /// Compared by exact equality in TickMoveReport; this works only because both sides are snapped
    /// to cell centres before they are stored.
    /// </summary>
    private Vector3 _lastReportedCell = ReportedCellVoid;   // 最近一次上报给服务器的格子
    /// <summary>
    /// Its x of float.MinValue never matches a snapped cell, and the distance from it to any real
    /// cell comes out infinite, so the next TickMoveReport takes the enter branch rather than a
    /// plain move.
    /// </summary>
    private static readonly Vector3 ReportedCellVoid = new Vector3(float.MinValue, 0f, 0f);
    /// <summary>
    /// Battle flag as of the last tick; TickMoveReport sends nothing while it is true, and newly
    /// created avatars start hidden when it is set.
    /// </summary>
    private bool _lastBattle;
    /// <summary>
    /// NotifyVehicleChange also writes this field, so the next poll in TickReport does not report
    /// the same look a second time.
    /// </summary>
    private string _lastVehicleId = ""; // 驾驶员当前乘坐的战车外观（徒步为空）
    /// <summary>
    /// Lets TickReport clear remote avatars only once, on the tick where the online conditions stop
    /// holding.
    /// </summary>
    private bool _online;
    /// <summary>
    /// Scene root seen on the previous tick; a different transform means the game scene was
    /// rebuilt.
    /// </summary>
    private Transform _lastSceneRoot;
    /// <summary>
    /// Follower signature as last sent; null differs from every signature, including the empty one,
    /// so setting it to null forces a resend.
    /// </summary>
    private string _reportedFollowers;
    /// <summary>
    /// Looked up by linear search on RemoteAvatar.Key; entries whose Root has been destroyed are
    /// removed in TickAvatars.
    /// </summary>
    private readonly List<RemoteAvatar> _avatars = new List<RemoteAvatar>();
    /// <summary>
    /// Seconds between TickReport probes.
    /// </summary>
    private const float TickInterval = 0.1f;
    private const float MoveReportThreshold = 0.1f;
    private const float MoveSmoothSpeed = 5f;
    private const float AnimFrameInterval = 0.1f;
    private const float TeleportJumpCells = 2f;     // 位置跳变超过这么多格改走进图上报
    /// <summary>
    /// Incremented once per ReportMove call and sent on both the UDP and the TCP path, so receivers
    /// can drop the copy that arrives second.
    /// </summary>
    private int _moveSeq;
    private const float TcpMoveKeepAliveSec = 3f;   // UDP 通畅时也至少每隔这么久补一次 TCP move
    /// <summary>
    /// Unscaled time of the last TCP move report; used for the keep-alive rule in ReportMove.
    /// </summary>
    private float _lastTcpMoveAt;
    /// <summary>
    /// Parent for all avatar clones, created on the first CreateAvatar; ClearRemote destroys the
    /// avatars but keeps this object.
    /// </summary>
    private Transform _container;

    private void Awake()
    {
        // A second agent destroys its whole GameObject, and the registered one stays in place.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }

    private void OnDestroy()
    {
        // Only the registered instance clears the slot, so a destroyed duplicate cannot null the
        // live agent.
        if (Instance == this) Instance = null;
    }

    // ===== 掉线/重登后的状态清零 =====
    /// <summary>
    /// 重连成功后调用：把“已上报状态”清零，下一轮 TickReport 会重新发送进图与状态（车辆、位置、跟随组）。
    /// </summary>
    public static void OnReconnected()
    {
        // Without an instance nothing is reset and the UDP channel is not restarted either.
        if (Instance == null) return;
        // With these cleared, the next tick treats the scene as new: it sends an enter carrying
        // the current cell and followers, and if the game is still in battle, it reports battle
        // state again because _lastBattle is now false.
        Instance._reportedLoc = "";
        Instance._lastReportedCell = ReportedCellVoid;
        Instance._lastBattle = false;
        Instance._reportedFollowers = null;
        Instance.Log2("重连成功：将在下一 tick 重新上报进图/在屏状态");

        // 重新启动实时 UDP 通道
        TorsaVia.RealtimeUdpClient.Start(TorsaVia.NetSession.ZoneHost, TorsaVia.NetSession.UdpPort, TorsaVia.NetSession.ResumeToken);
    }

    /// <summary>
    /// 强制下一 tick 走一次“进图上报”（位置覆盖），用于瞬移/重定位之后。
    /// 只作废上报状态，不动玩家对象。
    /// </summary>
    public static void ResetReportedCell()
    {
        if (Instance == null) return;
        // _lastVehicleId is kept, and ReportEnter sends it with the enter, so the server gets the
        // current look again.
        Instance._reportedLoc = "";                 // 下一 tick 视作换场景：发一次进图上报
        Instance._lastReportedCell = ReportedCellVoid;
        Instance.Log2("瞬移/重定位：已作废上报状态，下一帧走进图上报（位置覆盖）");
    }

    private void Log2(string msg) { Debug.Log("[SameScreen] " + msg); }

    private void Update()
    {
        // TickReport runs first so that an enter and its _lastReportedCell are in place before
        // TickMoveReport compares cells in the same frame; that comparison then finds no change
        // and sends no duplicate move.
        TickReport();
        TickMoveReport();
        TickAvatars();
    }

    // ================= 上行：周期探针 = 我是谁、在哪一张图 =================
    private void TickReport()
    {
        // Throttles the probe to one run per TickInterval of unscaled time.
        if (Time.unscaledTime < _nextTick) return;
        _nextTick = Time.unscaledTime + TickInterval;

        GameManager gm = GameManager.GetInstance();
        // The agent takes part only when online mode is on, a server id has been assigned and a
        // local player object exists.
        bool inGroup = SaveManager.OnlineMode && NetSession.ServerId > 0 && gm != null && gm.player != null;

        if (!inGroup)
        {
            // Avatars are cleared only on the transition to offline, not on every offline tick.
            if (_online)
            {
                _online = false;
                ClearRemote();
            }
            // Forgetting the root makes the scene-root check fire when the player comes back
            // online, which resets _reportedLoc and triggers an enter.
            _lastSceneRoot = null;
            return;
        }
        _online = true;

        // 场景根换了 → 作废上报缓存并清掉残影
        if (gm.gameSceneRoot == null || gm.gameSceneRoot.transform != _lastSceneRoot)
        {
            // While the root is null this branch runs on every tick, so _reportedLoc stays empty
            // and no enter goes out until a root exists.
            _lastSceneRoot = gm.gameSceneRoot != null ? gm.gameSceneRoot.transform : null;
            _reportedLoc = "";
            ClearRemote();
        }

        // 进出战斗场景：重报状态并切换残影可见性
        bool inBattle = IsBattleScene();
        // Only a change is reported: state 1 on entering battle and 0 on leaving it, sent with the
        // current vehicle look; avatars are hidden or shown at the same time.
        if (inBattle != _lastBattle)
        {
            _lastBattle = inBattle;
            ReportState(inBattle ? 1 : 0, _lastVehicleId, "main1");
            ApplyBattleVisibility(inBattle);
        }

        // 战斗中不再上报；驾驶员换了战车外观 → 重报状态
        if (inBattle) return;
        // The raw tank id is mapped to its look first, so two tank ids that share a look do not
        // cause a report.
        string curVehicle = ResolveVehicleLook(GetLocalVehicleId(gm));
        if (curVehicle != _lastVehicleId)
        {
            _lastVehicleId = curVehicle;
            ReportState(0, curVehicle, "main1");
        }

        string cur = gm.activeGameSceneId;
        // Without an active scene id there is no enter and no follower check.
        if (string.IsNullOrEmpty(cur)) return;
        // A scene change sends an enter with the snapped cell and facing, and stores that cell so
        // TickMoveReport starts from it; avatars of the previous scene are destroyed first.
        if (cur != _reportedLoc)
        {
            _reportedLoc = cur;
            // 进图上报带上当前所在格（量化到格中心）
            Vector3 here = PlayerStepCellSnapped(gm);
            _lastReportedCell = here;
            _reportedFollowers = null;         // 新图重报跟随组
            ClearRemote();                     // 过图：清掉上一张图的残影
            ReportEnter(cur, here, GetLocalDir(gm), "main1");
        }
        else
        {
            // 本图内：跟随组有变化（换车/换皮肤/增减）→ 重报 state
            CheckFollowerVehicleChanges(gm);
        }
    }

    /// <summary>
    /// 取玩家当前步格：优先 PlayerContorlNew.targetPosition，取不到则用玩家 transform 位置。
    /// </summary>
    private static Vector3 PlayerStepCell(GameManager gm)
    {
        // Returns Vector3.zero without a player, which then snaps to a cell centre like any other
        // value.
        if (gm == null || gm.player == null) return Vector3.zero;
        PlayerContorlNew pc = gm.player.GetComponent<PlayerContorlNew>();
        // The controller's targetPosition is used in preference to the transform, and the
        // transform is used only when the controller component is absent.
        if (pc != null) return pc.targetPosition;
        return gm.player.transform.position;            // 兜底
    }

    /// <summary>
    /// 步格量化到格中心，作为上报与比较用的格子键，避免浮点抖动导致重复上报。
    /// </summary>
    private static Vector3 PlayerStepCellSnapped(GameManager gm)
    {
        Vector3 rt = PlayerStepCell(gm);
        // Only x and y are snapped; z passes through, so the exact-equality check in
        // TickMoveReport also depends on z staying fixed.
        rt.x = PlayerContorlNew.SnapCellCenter(rt.x);
        rt.y = PlayerContorlNew.SnapCellCenter(rt.y);
        return rt;
    }

    /// <summary>
    /// 只在格子真的变了才发 move；一次跳变超过 TeleportJumpCells 格改走进图上报（位置覆盖）。
    /// </summary>
    private void TickMoveReport()
    {
        // Runs every frame without the probe interval, but sends only when the snapped cell
        // changes.
        if (!SaveManager.OnlineMode || NetSession.ServerId <= 0) return;
        GameManager gm = GameManager.GetInstance();
        if (gm == null || gm.player == null) return;
        if (_lastBattle) return;
        // No move is reported until an enter for the active scene has been recorded, which keeps
        // moves from going out against a stale scene.
        if (string.IsNullOrEmpty(_reportedLoc) || _reportedLoc != gm.activeGameSceneId) return;

        Vector3 cell = PlayerStepCellSnapped(gm);
        if (cell == _lastReportedCell) return;

        // Worked values: (3.5,4.5) to (6.5,4.5) is 3 cells, which is more than 2, so an enter is
        // sent; (3.5,4.5) to (5.5,4.5) is exactly 2 and the diagonal (3.5,4.5) to (4.5,5.5) is
        // about 1.41, so both go out as moves.
        if (Vector3.Distance(cell, _lastReportedCell) > TeleportJumpCells)
        {
            Vector3 oldCell = _lastReportedCell;
            _lastReportedCell = cell;
            Log2("位置跳变 >" + TeleportJumpCells + " 格（" + oldCell.x + "," + oldCell.y + " → " + cell.x + "," + cell.y + "）：改走进图上报（位置覆盖）");
            ReportEnter(_reportedLoc, cell, GetLocalDir(gm), "main1");
            return;
        }

        // The cell is recorded before sending; if the TCP reply rejects the move, the callback
        // resets it to the void cell, so the next frame sends an enter.
        _lastReportedCell = cell;
        ReportMove(_reportedLoc, cell, GetLocalDir(gm), "main1");
    }

    // ================= 残影表现：出队 + 走格插值 =================
    private void TickAvatars()
    {
        // Walks the list backwards so RemoveAt does not skip entries; an avatar whose clone Unity
        // has destroyed is cleaned up and dropped.
        for (int i = _avatars.Count - 1; i >= 0; i--)
        {
            RemoteAvatar av = _avatars[i];
            if (av == null || av.Root == null)
            {
                if (av != null) av.DestroyAll();
                _avatars.RemoveAt(i);
                continue;
            }
            // Draining runs before walking, so a cell released this frame starts moving within the
            // same frame.
            av.DrainMove();
            av.Tick(Time.deltaTime);
        }
    }

    // ================= 上行报文 =================

    private void ReportEnter(string loc, Vector3 pos, string dir, string unitId)
    {
        // The caller has already recorded _reportedLoc, so an enter dropped here is sent again
        // only after a scene change, OnReconnected or ResetReportedCell clears that gate.
        NetManager net = NetManager.Instance;
        if (net == null || !net.Connected) return;

        // The follower signature is stored together with the send, so CheckFollowerVehicleChanges
        // does not resend an identical set.
        FollowerWrap[] followers = CollectFollowers(GameManager.GetInstance());   // 进图即带整套随行
        _reportedFollowers = FollowerSignature(followers);
        net.Client.SendRealtime(12, new EnterSceneReq
        {
            locId = loc, x = pos.x, y = pos.y, dir = dir, state = 0,
            vehicleId = (unitId == "main1") ? _lastVehicleId : "",
            unitId = unitId,
            followers = followers,
            skinId = ActorSkinResolver.CurrentSkinId(unitId)
        }, (resp) =>
        {
            GameManager g = GameManager.GetInstance();
            // Drops the reply if the active scene or the reported scene has changed since the
            // request, so a late snapshot cannot fill the new scene with the old scene's players.
            if (g == null || g.activeGameSceneId != loc || _reportedLoc != loc) return; // 回包晚了，已换图
            if (resp == null || resp.code != 0)
            {
                // One specific response code logs the server's message as a warning; every other
                // failure is dropped without a log.
                if (resp != null && resp.code == 1309)
                    Debug.LogWarning("[SameScreen] " + resp.msg);
                return;
            }
            // The reply carries a snapshot of players; each player is filtered to the current
            // scene and then created or refreshed with a non-smooth apply.
            EnterSceneResult res = JsonUtility.FromJson<EnterSceneResult>(resp.data);
            if (res != null && res.players != null)
            {
                foreach (ScenePlayerInfo p in res.players)
                    if (IsCurrentScene(p)) UpsertAvatar(p);     // 快照也过滤当前图
            }
        });
    }

    private void ReportMove(string loc, Vector3 pos, string dir, string unitId)
    {
        NetManager net = NetManager.Instance;
        if (net == null || !net.Connected) return;

        // 优先走 UDP；UDP 发送成功且距上次 TCP move 未超过保活间隔时不再补发 TCP
        _moveSeq++;
        // If the UDP send succeeds and the last TCP move was 3 s ago or less, TCP is skipped. For
        // example, with a successful UDP send and the last TCP move 1.2 s ago, nothing more is
        // sent; at 3.5 s, a TCP copy also goes out. A failed UDP send always falls through to TCP.
        if (TorsaVia.RealtimeUdpClient.TrySendMove(_moveSeq, Time.unscaledTime, pos.x, pos.y, unitId, dir) && Time.unscaledTime - _lastTcpMoveAt <= TcpMoveKeepAliveSec) return;

        _lastTcpMoveAt = Time.unscaledTime;
        net.Client.SendRealtime(13, new SceneMoveReq
        {
            x = pos.x, y = pos.y, dir = dir, unitId = unitId,
            skinId = ActorSkinResolver.CurrentSkinId(unitId),
            seq = _moveSeq, ts = Time.unscaledTime
        }, (resp) =>
        {
            // A null or non-zero reply resets the reported cell to void; the next TickMoveReport
            // then sees an infinite jump and sends an enter with the real cell.
            if (resp == null || resp.code != 0)
            {
                if (Instance != null) Instance._lastReportedCell = ReportedCellVoid;   // 下一帧重发真实位置
                Debug.LogWarning("[SameScreen] 移动上报被拒 code=" + (resp == null ? -1 : resp.code) + " msg=" + (resp == null ? "无响应" : resp.msg) + " → 已作废上报格子，下一帧重发真实位置");
            }
        });
    }

    /// <summary>上报车辆/状态变化（如驾驶员坐上/下车、战斗开始/结束）。</summary>
    private void ReportState(int state, string vehicleId, string unitId = "main1")
    {
        // Sent without a reply callback, so a rejected state report is not retried here.
        NetManager net = NetManager.Instance;
        if (net == null || !net.Connected) return;
        // The whole follower set is sent with every state report, and its signature becomes the
        // new baseline.
        FollowerWrap[] followers = CollectFollowers(GameManager.GetInstance());   // 重报整队
        _reportedFollowers = FollowerSignature(followers);
        net.Client.SendRealtime(14, new SceneStateReq
        {
            state = state, vehicleId = vehicleId ?? "",
            unitId = unitId,
            followers = followers,
            skinId = ActorSkinResolver.CurrentSkinId(unitId)
        }, null);
    }

    // ---------------- vehicleId 状态辅助 ----------------
    /// <summary>驾驶员当前的 tank_id（取不到为空）。</summary>
    private static string GetLocalVehicleId(GameManager gm)
    {
        // Any exception while reading the controller counts as on foot and returns an empty
        // string.
        try
        {
            if (gm == null || gm.player == null) return "";
            PlayerContorlNew pcn = gm.player.GetComponent<PlayerContorlNew>();
            if (pcn == null || pcn.actorStat == null) return "";
            return pcn.actorStat.tankId ?? "";
        }
        catch { return ""; }
    }

    /// <summary>
    /// tank_id 对应的实际外观：优先配置里的 dipan id；查不到时 taxi_ 系列退回 taxi_01，否则原样返回。
    /// </summary>
    private static string ResolveVehicleLook(string tankId)
    {
        if (string.IsNullOrEmpty(tankId)) return "";
        try
        {
            // A configured dipan id takes priority; if the lookup throws or finds nothing, the
            // taxi rule and then the raw id are used.
            string dip = StringUtil.GetDipanIdByTankId(tankId);
            if (!string.IsNullOrEmpty(dip)) return dip;
        }
        catch { }
        // Example: "taxi_07" with no dipan entry resolves to "taxi_01", while any other unknown id
        // is returned unchanged.
        if (tankId.StartsWith("taxi_")) return "taxi_01";
        return tankId;
    }

    /// <summary>换车/上下车时调用，外观有变化就立刻上报。</summary>
    public static void NotifyVehicleChange(string tankId, string tankIdOld)
    {
        if (Instance == null) return;
        // The literal "no" means on foot and maps to an empty look.
        string v = (tankId == "no") ? "" : ResolveVehicleLook(tankId);
        // The comparison uses the resolved look, and storing it here keeps the next TickReport
        // poll from reporting the same change again.
        if (v == Instance._lastVehicleId) return;   // 同一外观，不用重报
        Instance._lastVehicleId = v;
        Debug.Log("[SameScreen] 驾驶员车辆状态上报 vehicleId=[" + v + "] 旧车=" + tankIdOld);
        // During battle the state is reported as 1, matching what TickReport sends on entering
        // battle.
        Instance.ReportState(IsBattleScene() ? 1 : 0, v, "main1");
    }

    /// <summary>
    /// 玩家换了皮肤：立刻重报 state，带上新 skinId 与跟随组。
    /// </summary>
    public static void NotifySkinChange()
    {
        if (Instance == null) return;
        // Unlike NotifyVehicleChange, this does nothing when offline or without a server id.
        if (!SaveManager.OnlineMode || NetSession.ServerId <= 0) return;
        Instance.ReportState(IsBattleScene() ? 1 : 0, Instance._lastVehicleId, "main1");
        Instance.Log2("皮肤变化：立刻重报状态（带皮肤 id + 跟随组）");
    }

    /// <summary>当前跟随组与上次上报不同时重报 state。</summary>
    private void CheckFollowerVehicleChanges(GameManager gm)
    {
        // Called only when the scene is unchanged; a difference in any follower's unitId, vehicle
        // look or skin triggers a full state report.
        string sig = FollowerSignature(CollectFollowers(gm));
        if (sig == _reportedFollowers) return;
        ReportState(IsBattleScene() ? 1 : 0, _lastVehicleId, "main1");
    }

    private static string FollowerSignature(FollowerWrap[] followers)
    {
        // Both a null set and an empty set produce "", which still differs from the null baseline
        // left by OnReconnected.
        if (followers == null || followers.Length == 0) return "";
        List<string> parts = new List<string>();
        foreach (FollowerWrap f in followers)
            parts.Add(f.unitId + ":" + f.vehicleId + ":" + f.skinId);
        return string.Join("|", parts.ToArray());
    }

    /// <summary>收集本地随行单位（GameManager.teamFollower）。</summary>
    private FollowerWrap[] CollectFollowers(GameManager gm)
    {
        // Returns null rather than an empty array when there are no followers or when every slot
        // is null.
        if (gm == null || gm.teamFollower == null || gm.teamFollower.Count == 0) return null;
        List<FollowerWrap> list = new List<FollowerWrap>();
        for (int i = 0; i < gm.teamFollower.Count; i++)
        {
            GameObject f = gm.teamFollower[i];
            // Null slots are skipped, but the fallback id still uses the slot index, so slot 1
            // becomes "main3" even if slot 0 is empty.
            if (f == null) continue;
            list.Add(new FollowerWrap
            {
                unitId = FollowerUnitId(f, i),
                vehicleId = ResolveVehicleLook(FollowerVehicleId(gm, i, f)),
                skinId = ActorSkinResolver.CurrentSkinId(FollowerUnitId(f, i))
            });
        }
        return list.Count > 0 ? list.ToArray() : null;
    }

    private static string FollowerUnitId(int index) { return "main" + (index + 2); }

    // teamFollower[n] 当前绑定的单位 → 取 TeamFollowerControl.actorId，取不到按序号推
    private static string FollowerUnitId(GameObject follower, int index)
    {
        try
        {
            TeamFollowerControl tf = follower.GetComponent<TeamFollowerControl>();
            if (tf != null && !string.IsNullOrEmpty(tf.actorId)) return tf.actorId;
        }
        catch { }
        return "main" + (index + 2);
    }

    private static string FollowerDir(GameObject follower)
    {
        try
        {
            TeamFollowerControl tf = follower.GetComponent<TeamFollowerControl>();
            if (tf != null && !string.IsNullOrEmpty(tf.directionRecord)) return tf.directionRecord;
        }
        catch { }
        return "Down";
    }

    // teamFollower[n] 的车型 = TeamFollowerControl.tankId
    private static string FollowerVehicleId(GameManager gm, int index, GameObject follower)
    {
        try
        {
            TeamFollowerControl tf = follower.GetComponent<TeamFollowerControl>();
            if (tf != null) return tf.tankId ?? "";
        }
        catch { }
        return "";
    }

    /// <summary>
    /// The try block also catches a null gm or a null player, and the fallback facing is "Down".
    /// </summary>
    private static string GetLocalDir(GameManager gm)
    {
        try
        {
            PlayerContorlNew pc = gm.player.GetComponent<PlayerContorlNew>();
            if (pc != null && !string.IsNullOrEmpty(pc.directionRecord)) return pc.directionRecord;
        }
        catch { }
        return "Down";
    }

    /// <summary>从配置取四向行走图：kind 0 = 角色（按皮肤），kind 1 = 战车（查不到时按 dipan id 再查一次）。</summary>
    internal static bool TrySheetsFromConfig(int kind, string key, out Sprite[] up, out Sprite[] down, out Sprite[] left, out Sprite[] right)
    {
        // Same lookup with no skin id, which means the default appearance for kind 0.
        return TrySheetsFromConfig(kind, key, null, out up, out down, out left, out right);
    }

    /// <summary>
    /// Returns true only when all four arrays are non-null; the out values are assigned before that
    /// check, so a false result can still leave some arrays filled.
    /// </summary>
    internal static bool TrySheetsFromConfig(int kind, string key, string skinId, out Sprite[] up, out Sprite[] down, out Sprite[] left, out Sprite[] right)
    {
        up = down = left = right = null;
        try
        {
            if (key == null) return false;
            if (kind == 0)
            {
                ActorAppearance ap = ActorSkinResolver.Of(key, skinId);
                if (ap == null) return false;
                up = ap.Up; down = ap.Down; left = ap.Left; right = ap.Right;
            }
            else
            {
                TankConfig tc;
                // For kind 1, the key is tried as a tank config key first and then as the dipan id
                // mapped from it.
                if (!DataUtil.tankConfigDic.TryGetValue(key, out tc) || tc == null)
                {
                    string dip = StringUtil.GetDipanIdByTankId(key);
                    if (dip == null || !DataUtil.tankConfigDic.TryGetValue(dip, out tc) || tc == null) return false;
                }
                up = tc.spriteArrUp; down = tc.spriteArrDown; left = tc.spriteArrLeft; right = tc.spriteArrRight;
            }
            return up != null && down != null && left != null && right != null;
        }
        catch { return false; }
    }

    /// <summary>
    /// If the configured default for "main1" is not found, this copies the local player's current
    /// walk arrays, which are all null when there is no player.
    /// </summary>
    private static void LoadDefaultSheets(out Sprite[] up, out Sprite[] down, out Sprite[] left, out Sprite[] right)
    {
        // 先配置，读不到就沿用场景里的玩家行走图
        if (TrySheetsFromConfig(0, "main1", out up, out down, out left, out right)) return;
        GrabPlayerSheets(GameManager.GetInstance(), out up, out down, out left, out right);
    }

    private static void GrabPlayerSheets(GameManager gm, out Sprite[] up, out Sprite[] down, out Sprite[] left, out Sprite[] right)
    {
        up = down = left = right = null;
        if (gm == null || gm.player == null) return;
        PlayerContorlNew pc = gm.player.GetComponent<PlayerContorlNew>();
        if (pc == null) return;
        up = pc.spriteArrUp; down = pc.spriteArrDown; left = pc.spriteArrLeft; right = pc.spriteArrRight;
    }

    // ================= 下行：同屏推送 =================

    /// <summary>只收当前场景的推送（换图前的推送晚到了不会污染当前图）。</summary>
    private static bool IsCurrentScene(ScenePlayerInfo p)
    {
        // Rejects every push when the local scene id is empty, and otherwise accepts only an exact
        // locId match.
        GameManager gm = GameManager.GetInstance();
        return p != null && gm != null && !string.IsNullOrEmpty(gm.activeGameSceneId) && p.locId == gm.activeGameSceneId;
    }

    /// <summary>同图推送分拣入口：1=进图 2=移动 3=状态 4=移除 5=离开。</summary>
    public static void HandleScenePush(NetMsg msg)
    {
        if (Instance == null) return;
        try
        {
            // A parse failure or any exception in the handlers below is logged as a warning and
            // the push is dropped.
            ScenePushMsg p = JsonUtility.FromJson<ScenePushMsg>(msg.data);
            if (p == null || !IsCurrentScene(p.player)) return;
            // The check is by account, so pushes for the local account's followers are ignored as
            // well.
            if (p.player.accountId == NetSession.AccountId) return;    // 忽略自己

            switch (p.action)
            {
                case 1: Instance.UpsertAvatar(p.player); break;
                case 2: Instance.MoveAvatar(p.player); break;
                case 3: Instance.SetAvatarState(p.player); break;
                // Action 4 destroys the avatar, while action 5 keeps it and marks it as left on
                // its name plate.
                case 4: Instance.RemoveAvatar(p.player.accountId, UnitOf(p.player)); break;
                case 5: Instance.MarkAvatarLeft(p.player); break;
            }
        }
        catch (System.Exception e) { Debug.LogWarning("[SameScreen] 推送解析失败: " + e.Message); }
    }

    /// <summary>
    /// Creation can fail when no scene root or player prefab exists, and then the push is ignored;
    /// otherwise the apply is non-smooth, so position snaps and the move queue is cleared.
    /// </summary>
    private void UpsertAvatar(ScenePlayerInfo p)
    {
        RemoteAvatar av = FindAvatar(p.accountId, UnitOf(p));
        if (av == null)
        {
            av = CreateAvatar(p.accountId, UnitOf(p));
            if (av == null) return;
            _avatars.Add(av);
        }
        av.Apply(p, false);
    }

    private void MoveAvatar(ScenePlayerInfo p)
    {
        RemoteAvatar av = FindAvatar(p.accountId, UnitOf(p));
        if (av == null)
        {
            // A move for an unknown avatar is treated as an enter, so the avatar appears at that
            // cell without walking.
            UpsertAvatar(p);                 // 还没有残影就当 enter 补一次
            return;
        }
        av.QueueMove(p);
    }

    private void MarkAvatarLeft(ScenePlayerInfo p)
    {
        RemoteAvatar av = FindAvatar(p.accountId, UnitOf(p));
        if (av == null)
        {
            // Apply clears Left, so the flag is set only after the avatar has been created and
            // applied.
            UpsertAvatar(p);        // 残影不在 = 先补齐再标记
            av = FindAvatar(p.accountId, UnitOf(p));
        }
        if (av == null) return;
        av.Left = true;
        av.RefreshNamePlate();
    }

    private void SetAvatarState(ScenePlayerInfo p)
    {
        // A state push goes through the full non-smooth apply, which also snaps position and
        // clears any queued moves.
        UpsertAvatar(p);
    }

    private void RemoveAvatar(long accountId, string unitId)
    {
        RemoteAvatar av = FindAvatar(accountId, unitId);
        if (av == null) return;
        // The avatar leaves the list before its objects are destroyed, so TickAvatars never
        // touches it again.
        _avatars.Remove(av);
        av.DestroyAll();
    }

    private void ApplyBattleVisibility(bool inBattle)
    {
        foreach (RemoteAvatar av in _avatars)
        {
            if (av == null || av.Root == null) continue;
            // Hidden avatars keep their data; SyncActive toggles the clones, and showing them
            // again realigns the formation.
            av.BattleHidden = inBattle;
            av.SyncActive();
        }
    }

    private void ClearRemote()
    {
        foreach (RemoteAvatar av in _avatars)
        {
            if (av != null) av.DestroyAll();
        }
        // Every avatar and its follower clones are destroyed.
        _avatars.Clear();
    }

    private RemoteAvatar FindAvatar(long accountId, string unitId)
    {
        // Built in the same "accountId:unitId" format that CreateAvatar stores in Key, with a null
        // unitId counted as "main1".
        string key = AvatarKey(accountId, unitId);
        foreach (RemoteAvatar av in _avatars)
            if (av.Key == key) return av;
        return null;
    }

    // 残影 key = accountId + ":" + unitId
    private static string AvatarKey(long accountId, string unitId) { return accountId + ":" + (unitId ?? "main1"); }
    /// <summary>
    /// An empty unitId in a push is treated as the main unit.
    /// </summary>
    private static string UnitOf(ScenePlayerInfo p) { return string.IsNullOrEmpty(p.unitId) ? "main1" : p.unitId; }

    // 隐藏克隆体上的角色名牌（HeadName + HeadNameText；都找不到时隐藏子节点上的 HeadNamePlate）
    private static void HideNamePlate(GameObject clone)
    {
        // The HeadNamePlate component is searched for only when neither named child exists, and a
        // plate on the clone root itself is left active.
        if (clone == null) return;
        Transform hn = clone.transform.Find("HeadName");
        if (hn != null) hn.gameObject.SetActive(false);
        Transform hn2 = clone.transform.Find("HeadNameText");
        if (hn2 != null) hn2.gameObject.SetActive(false);
        if (hn == null && hn2 == null)
        {
            HeadNamePlate plate = clone.GetComponentInChildren<HeadNamePlate>(true);
            if (plate != null && plate.gameObject != clone) plate.gameObject.SetActive(false);
        }
    }

    // ===== 同屏残影的创建：克隆玩家预制体，去掉控制与物理，只留视觉 =====
    private RemoteAvatar CreateAvatar(long accountId, string unitId)
    {
        GameManager gm = GameManager.GetInstance();
        // Without a scene root no avatar is created; callers then skip the player.
        if (gm == null || gm.gameSceneRoot == null) return null;
        GameObject prefab = PrefabUtil.GetPlayerObj();
        if (prefab == null) return null;

        // The null check also recreates the container if Unity destroyed it together with its
        // parent.
        if (_container == null)
        {
            // 挂到游戏场景根的父级下
            Transform parent = gm.gameSceneRoot.transform.parent;
            GameObject c = new GameObject("RemotePlayers");
            if (parent != null) c.transform.SetParent(parent, false);
            _container = c.transform;
        }

        GameObject clone = Object.Instantiate(prefab, _container);
        // Clones are named by account only, so several units of one account share a name; lookups
        // use Key, not the name.
        clone.name = "Remote_" + accountId;

        // 去掉玩家控制组件：位置全由插值驱动
        PlayerContorlNew pcn = clone.GetComponent<PlayerContorlNew>();
        // The player controller, colliders and rigidbody are removed so that only the
        // interpolation code moves the clone.
        if (pcn != null) Object.Destroy(pcn);
        // 去掉碰撞体和刚体，避免物理把残影弹开
        foreach (Collider2D col in clone.GetComponentsInChildren<Collider2D>(true))
            Object.Destroy(col);
        Rigidbody2D rb = clone.GetComponent<Rigidbody2D>();
        if (rb != null) Object.Destroy(rb);

        // 非主角单位不显示名牌
        if ((unitId ?? "main1") != "main1")
        {
            HideNamePlate(clone);
        }

        // Key must stay in the AvatarKey format, or FindAvatar will never match this entry.
        RemoteAvatar av = new RemoteAvatar
        {
            Key = accountId + ":" + (unitId ?? "main1"),
            UnitId = unitId ?? "main1",
            AccountId = accountId,
            Root = clone,
            TargetPos = clone.transform.position,
            BattleHidden = _lastBattle
        };
        // SkinId is still empty here, so the default walk sheets load; the first Apply switches
        // sheets once a skin or vehicle arrives.
        if (!TrySheetsFromConfig(0, av.UnitId, av.SkinId, out av.SpUp, out av.SpDown, out av.SpLeft, out av.SpRight))
            LoadDefaultSheets(out av.SpUp, out av.SpDown, out av.SpLeft, out av.SpRight);

        // An existing RemoteAnimDriver in the prefab is reused, and one is added only if none is
        // found.
        RemoteAnimDriver drv = clone.GetComponentInChildren<RemoteAnimDriver>(true);
        if (drv == null) drv = clone.AddComponent<RemoteAnimDriver>();
        av.Driver = drv;
        return av;
    }

    private static bool IsBattleScene()
    {
        // Battle means that any loaded scene, including additively loaded ones, is named "Battle".
        for (int i = 0; i < SceneManager.sceneCount; i++)
        {
            Scene s = SceneManager.GetSceneAt(i);
            if (s.isLoaded && s.name == "Battle") return true;
        }
        return false;
    }

    // =====================================================================
    // 同屏残影：远程玩家的本地替身。按服务器推送的格子排队出队，逐格插值行走，
    // 拐弯时插入拐角点；随行伙伴沿跟随链跟在后面。1 格 = 1 个 Unity 单位。
    // =====================================================================
    private class RemoteAvatar
    {
        /// <summary>
        /// Must match the "accountId:unitId" form built by AvatarKey.
        /// </summary>
        public string Key = "";
        public string UnitId = "main1";
        public long AccountId;
        public GameObject Root;
        /// <summary>
        /// Followers holds every clone owned by this avatar, and _order is the chain order rebuilt
        /// by SyncFollowers.
        /// </summary>
        public readonly List<RemoteFollower> Followers = new List<RemoteFollower>();   // 随行伙伴
        private readonly List<RemoteFollower> _order = new List<RemoteFollower>();     // 跟随链顺序
        public string Dir = "Down";
        public string VehicleId = "";   // 当前乘坐的战车外观（徒步为空）
        public string SkinId = "";      // 当前皮肤 id（空=默认）
        public string DisplayName = "";
        public string TitleId = "";

        /// <summary>
        /// End point of the current straight leg; DrainMove releases the next queued cell only
        /// after the clone reaches it.
        /// </summary>
        public Vector3 TargetPos;
        /// <summary>
        /// Parallel lists of waypoints and their facings, consumed from index 0 by Tick after the
        /// current leg and any second leg.
        /// </summary>
        private readonly List<Vector3> _pathPos = new List<Vector3>();
        private readonly List<string> _pathDir = new List<string>();
        /// <summary>
        /// Cells per second, snapped to tiers by NotePushForSpeed and starting at 5.
        /// </summary>
        private float _measuredSpeed = 5f;

        private readonly List<Vector3> _recentCells = new List<Vector3>();   // 最近走过的格子（最新在前），用于队形对齐
        /// <summary>
        /// Holds at most MaxQueuedCells snapshots, and the oldest are dropped first.
        /// </summary>
        private readonly Queue<MoveSnap> _moveQueue = new Queue<MoveSnap>();
        public int State;
        public float AnimTimer;
        public int AnimIndex;
        public RemoteAnimDriver Driver;
        public Sprite[] SpUp, SpDown, SpLeft, SpRight;
        public bool BattleHidden;
        public bool Left;

        /// <summary>
        /// Last applied cell; adjacency and jump checks compare each new cell with it.
        /// </summary>
        private Vector3 _lastCell;
        private bool _hasLastCell;
        private float _lastChainLog;
        /// <summary>
        /// A pending second leg used when the avatar turns mid-cell: the clone walks to the turn
        /// point first and then to this target.
        /// </summary>
        private Vector3 _seg2Target;
        private string _seg2Dir;
        private bool _hasSeg2;
        /// <summary>
        /// Used as a fraction of the step interval when playback restarts, so the first cell after
        /// a pause is released slightly later than now.
        /// </summary>
        private const float LookaheadDist = 0.35f;
        private const int MaxQueuedCells = 8;
        /// <summary>
        /// A push more than 4 cells from the last cell snaps the avatar into place instead of
        /// queuing the cell.
        /// </summary>
        private const float SnapJumpCells = 4f;    // 超过这么多格直接瞬移归位
        private Vector3 _speedRefPos;
        private float _speedRefTime;
        private const int MinBufferCells = 2;      // 无时间戳时起步至少攒 2 格再动
        private const float BufferWaitTimeout = 0.25f; // 攒格不足时最多等这么久
        /// <summary>
        /// _playDue, _lastApplyTime and _playInterval are used only for untimed pushes and scaled
        /// Time.time; timed pushes use their own Due in unscaled time.
        /// </summary>
        private float _playDue;                    // 下一格出队时刻
        private float _lastApplyTime;              // 上次出队时刻
        private float _playInterval;               // 当前播放间隔（跟着队列水位自适应）
        /// <summary>
        /// The avatar walks 5% faster than cells arrive, so it usually finishes a cell before the
        /// next one is due.
        /// </summary>
        private const float WalkMargin = 1.05f;
        private struct MoveSnap { public ScenePlayerInfo P; public float Due; public bool Timed; }
        /// <summary>
        /// Static, so this switch turns timestamp playback on or off for every avatar at once.
        /// </summary>
        public static bool UseSnapshotTimeline = true;
        /// <summary>
        /// Timed cells are played 0.22 s after their estimated arrival, which absorbs jitter
        /// between pushes.
        /// </summary>
        private const float SnapshotDelay = 0.22f;
        private const float ClockResyncPeriod = 10f;
        private int _lastSeq;
        /// <summary>
        /// float.MaxValue means no offset has been measured yet.
        /// </summary>
        private float _clockOffset = float.MaxValue;
        private float _clockOffsetAt;
        private float _timelineInterval;
        private bool _hasPushTs;
        private float _lastPushTs;
        private int _lostPushCount;
        private int _speedWinCells;
        private float _speedWinStart;
        private bool _hasPushCell;
        private Vector3 _pushCell;
        /// <summary>
        /// One animation frame per half cell walked, which is two frames per cell.
        /// </summary>
        private const float AnimPerFrameDistance = 0.5f;
        private float _animTravelled;
        private float _idleTime;
        private float _leaderIdleTime;

        private static Vector3 CornerOf(Vector3 from, string fromDir, Vector3 to)
        {
            // Example: going Up from (2.5,3.5) towards (4.5,6.5), the corner is (2.5,6.5); going
            // horizontally it would be (4.5,3.5). z is always -1.
            if (!IsVertical(fromDir)) return new Vector3(to.x, from.y, -1f);
            return new Vector3(from.x, to.y, -1f);
        }

        // 跟随链逐个推进：每个伙伴走到前一个伙伴让出的格子
        private void DriveFollowerChain(Vector3 startCell)
        {
            // The value returned by each follower's MoveToPos becomes the destination of the next
            // follower in the chain.
            Vector3 cell = startCell;
            for (int i = 0; i < _order.Count; i++)
            {
                RemoteFollower fol = _order[i];
                if (fol == null || fol.Controller == null) continue;
                cell = fol.MoveToPos(cell);
            }
        }

        public float MeasuredSpeed { get { return _measuredSpeed; } }

        public void QueueMove(ScenePlayerInfo p)
        {
            // 按 seq 去重（UDP/TCP 双路可能收到同一条），并统计丢包
            if (p.seq > 0)
            {
                // Duplicate or older seq numbers are dropped; a seq of 0 skips this check
                // entirely.
                if (_lastSeq > 0 && p.seq <= _lastSeq) return;
                // Example: with last seq 10 and incoming 13, the lost count grows by 2.
                if (_lastSeq > 0 && p.seq > _lastSeq + 1) _lostPushCount += (p.seq - _lastSeq - 1);
                _lastSeq = p.seq;
            }
            Vector3 targetV = SnapCell(new Vector3(p.x, p.y, -1f));

            // 战斗隐藏中：不排队，直接就位
            if (BattleHidden)
            {
                _moveQueue.Clear();
                _hasPushCell = false;
                Apply(p, false);
                return;
            }

            if (_hasLastCell && Vector3.Distance(_lastCell, targetV) > SnapJumpCells)
            {
                float jump = Vector3.Distance(_lastCell, targetV);
                _moveQueue.Clear();     // 瞬移：丢弃陈旧格子
                _hasPushCell = false;   // 重新开始测速
                Debug.Log("[SameScreen] 化身跳变瞬移 (" + _lastCell.x.ToString("0.#") + "," + _lastCell.y.ToString("0.#") + ") → (" + targetV.x.ToString("0.#") + "," + targetV.y.ToString("0.#") + ") 落差 " + jump.ToString("0.#") + " 格 → 清缓冲并整队归位");
                Apply(p, false);
                return;
            }

            // A push is timed only when it carries both a seq and a server timestamp; otherwise
            // the adaptive beat paces it.
            bool timed = UseSnapshotTimeline && p.seq > 0 && p.ts > 0f;
            NotePushForSpeed(targetV);
            float due = 0f;
            if (timed)
            {
                // The smallest local-minus-server offset seen is kept as the lowest-delay
                // estimate; every 10 s the latest offset replaces it even if larger, so clock
                // drift cannot pin it.
                float offset = Time.unscaledTime - p.ts;
                if (_clockOffset == float.MaxValue || Time.unscaledTime - _clockOffsetAt > ClockResyncPeriod)
                { _clockOffset = offset; _clockOffsetAt = Time.unscaledTime; }
                else if (offset < _clockOffset) _clockOffset = offset;   // 取最小偏移
                // Example: ts 100.0 with offset 5.03 gives due 105.25 local unscaled seconds.
                due = p.ts + _clockOffset + SnapshotDelay;
                // 相邻两次服务器 ts 之差平滑成行走间隔
                if (_hasPushTs)
                {
                    // Gaps outside 0.05 to 1 s are ignored. The first valid gap is taken directly
                    // and later ones are blended at 25%, so 0.2 then 0.3 gives 0.225.
                    float d = p.ts - _lastPushTs;
                    if (d > 0.05f && d < 1f)
                        _timelineInterval = (_timelineInterval <= 0.02f) ? d : Mathf.Lerp(_timelineInterval, d, 0.25f);
                }
                _lastPushTs = p.ts; _hasPushTs = true;
            }
            _moveQueue.Enqueue(new MoveSnap { P = p, Due = due, Timed = timed });
            while (_moveQueue.Count > MaxQueuedCells) _moveQueue.Dequeue();     // 积压过多丢最旧的

            // After 0.45 s with no cell applied, untimed playback restarts from the current speed;
            // for example, speed 5 gives an interval of 0.2 s and the first cell due 0.07 s from
            // now.
            if (!timed && Time.time - _lastApplyTime > 0.45f)                 // 停了一阵后重新起步
            {
                _playInterval = StepInterval;
                _playDue = Time.time + _playInterval * LookaheadDist;
            }
        }

        /// <summary>
        /// Seconds per cell from the measured speed, with speed floored at 1.2: speed 5 gives 0.2
        /// s, and the longest interval is about 0.83 s.
        /// </summary>
        private float StepInterval { get { return 1f / Mathf.Max(1.2f, _measuredSpeed); } }

        public float WalkSpeed
        {
            get
            {
                // The timeline interval takes priority, then the adaptive interval, then
                // StepInterval. Example: an interval of 0.2 gives 1.05/0.2 = 5.25 cells/s, clamped
                // to the range 1.5 to 12.
                float step = _timelineInterval > 0.02f
                    ? _timelineInterval
                    : (_playInterval > 0.02f ? _playInterval : StepInterval);
                return Mathf.Clamp(WalkMargin / step, 1.5f, 12f);
            }
        }

        /// <summary>走到当前目标格后，按时间线或播放节拍从队列取下一格。</summary>
        public void DrainMove()
        {
            if (Root == null)
            {
                // With the clone gone, the queue is emptied and playback timing is reset.
                _moveQueue.Clear();
                _lastApplyTime = 0f;
                return;
            }
            if (_moveQueue.Count == 0) return;
            // Only TargetPos is checked; corner and path legs are advanced by Tick.
            if ((TargetPos - Root.transform.position).sqrMagnitude > 1e-06f) return;   // 还在走当前格

            MoveSnap head = _moveQueue.Peek();
            bool timed = head.Timed;
            if (timed)
            {
                // A timed head waits for its due time and ignores the queue level.
                if (Time.unscaledTime < head.Due) return;
            }
            else
            {
                // Untimed playback waits for 2 queued cells, or for 0.25 s after the last apply,
                // before it releases a cell.
                if (_moveQueue.Count < MinBufferCells && Time.time - _lastApplyTime < BufferWaitTimeout) return;
                if (_playInterval <= 0.02f) _playInterval = StepInterval;
                // If the due time has fallen more than two intervals behind, it restarts from now,
                // so a backlog is not flushed in one burst.
                if (_playDue < Time.time - _playInterval * 2f) _playDue = Time.time;
                if (Time.time < _playDue) return;
            }

            // The queue level is read before dequeuing and drives the interval adjustment below.
            int queued = _moveQueue.Count;
            Apply(_moveQueue.Dequeue().P, true);
            _lastApplyTime = Time.time;
            if (timed) return;

            // 按队列水位微调播放间隔
            float step = StepInterval;
            // Example: with interval 0.2, step 0.2 and 3 queued, the interval becomes 0.196; the
            // clamp keeps it between 0.14 and 0.28.
            if (queued >= 2) _playInterval *= 0.98f;
            else if (queued == 0) _playInterval *= 1.02f;
            _playInterval = Mathf.Clamp(_playInterval, step * 0.7f, step * 1.4f);
            _playDue = Mathf.Max(Time.time, _playDue) + _playInterval;
        }

        // 量化到格中心（N.5）
        private static Vector3 SnapCell(Vector3 p)
        {
            // Example: 3.2 gives Round(2.7)+0.5 = 3.5, and -0.2 gives Round(-0.7)+0.5 = -0.5.
            return new Vector3(Mathf.Round(p.x - 0.5f) + 0.5f, Mathf.Round(p.y - 0.5f) + 0.5f, p.z);
        }

        // 按单位时间内新到的格数测速，吸附到最近的标准档位
        private void NotePushForSpeed(Vector3 target)
        {
            // The first push only starts the measuring window.
            if (!_hasPushCell)
            {
                _hasPushCell = true;
                _pushCell = target;
                _speedWinStart = Time.time;
                _speedWinCells = 0;
                return;
            }
            // A repeat of the same cell neither counts as a new cell nor restarts the window.
            if ((target - _pushCell).sqrMagnitude <= 0.01f) return;
            _pushCell = target;
            _speedWinCells++;
            float elapsed = Time.time - _speedWinStart;
            // Speed is measured only after at least 0.8 s and 3 new cells.
            if (elapsed < 0.8f || _speedWinCells < 3) return;
            // Example: 4 cells in 0.9 s is 4.44, which snaps to tier 5; from 2.5 the measured
            // speed moves 60% of the way, to 4.0. Rates outside 1.2 to 12 are discarded, but the
            // window still restarts.
            float speed = _speedWinCells / elapsed;
            if (speed > 1.2f && speed < 12f)
            {
                float[] tiers = { 2.5f, 5f, 7.5f };
                int best = 0;
                for (int t = 1; t < tiers.Length; t++)
                    if (Mathf.Abs(speed - tiers[t]) < Mathf.Abs(speed - tiers[best])) best = t;
                speed = tiers[best];
                _measuredSpeed = Mathf.Lerp(_measuredSpeed, speed, 0.6f);
            }
            _speedWinStart = Time.time;
            _speedWinCells = 0;
        }

        private void ClearPath()
        {
            // Drops the second leg and every queued waypoint, but not TargetPos.
            _hasSeg2 = false;
            _pathPos.Clear();
            _pathDir.Clear();
        }

        /// <summary>清掉时间线（含 seq），之后从服务端时刻重新校时</summary>
        private void ResetTimeline()
        {
            // _timelineInterval is not cleared here, so walking speed carries over a reset.
            _lastSeq = 0;
            _clockOffset = float.MaxValue;
            _clockOffsetAt = 0f;
            _hasPushTs = false;
        }

        // 名牌刷新成“昵称 +（离开）”与称号；非主角单位不显示名牌
        public void RefreshNamePlate()
        {
            if (Root == null) return;
            HeadNamePlate plate = Root.GetComponentInChildren<HeadNamePlate>(true);
            if (plate == null) return;
            // Non-main units hide their plate each time instead of showing a name.
            if (UnitId != "main1")
            {
                HideNamePlate(Root);
                return;
            }
            // Only the main unit shows the nickname, with a suffix added while Left is set, plus
            // the title.
            string shown = (DisplayName ?? "") + (Left ? "（离开）" : "");
            plate.SetName(shown);
            plate.SetTitle(TitleId);
        }

        /// <summary>战斗中整队隐藏；state!=0 时只有有车的单位显示。</summary>
        public void SyncActive()
        {
            if (Root == null) return;
            // Example: State 1 on foot hides the unit, while State 1 with a vehicle keeps it
            // visible; battle hides everything.
            bool wantMain = !BattleHidden && (State == 0 || !string.IsNullOrEmpty(VehicleId));
            bool was = Root.activeSelf;
            if (was != wantMain) Root.SetActive(wantMain);
            foreach (RemoteFollower fol in Followers)
            {
                if (fol == null || fol.Root == null) continue;
                bool wantFollower = !BattleHidden && (State == 0 || !string.IsNullOrEmpty(fol.VehicleId));
                fol.Root.SetActive(wantFollower);
                // Followers are snapped to their target when they are not walking, so hidden or
                // stationary units do not drift.
                if (State != 0 || BattleHidden)
                    fol.PlaceAt(fol.Controller != null ? fol.Controller.targetPosition : fol.Root.transform.position);
            }
            // Becoming visible again realigns followers onto the leader's recent trail.
            if (wantMain && !was)
            {
                // 刚显示出来：整队对齐
                AlignFormation();
            }
        }

        private static Vector3 DirVecOf(string dir)
        {
            // Any unknown or null facing maps to down.
            switch (dir)
            {
                case "Up":
                    return Vector3.up;
                case "Left":
                    return Vector3.left;
                case "Right":
                    return Vector3.right;
                default:
                    return Vector3.down;
            }
        }

        // 把随行伙伴依次放到最近走过的格子上（格子不可走则沿用前一个位置）
        private void AlignFormation()
        {
            if (Root == null) return;
            // The trail starts at the last applied cell, and at the clone's position if no cell
            // has been applied yet.
            Vector3 trail = _hasLastCell ? _lastCell : Root.transform.position;
            for (int i = 0; i < _order.Count; i++)
            {
                RemoteFollower fol = _order[i];
                if (fol == null || fol.Controller == null || fol.Root == null) continue;
                // Follower i goes to the i-th most recent cell if CanMove accepts it for the
                // listed ids; otherwise it reuses the previous follower's spot.
                if (i < _recentCells.Count)
                {
                    Vector3 c = _recentCells[i];
                    if (TransformUtil.CanMove(c, Vector2.zero, new[] { 3, 5, 23 })) trail = c;
                }
                fol.PlaceAt(trail);
            }
        }

        private static bool IsVertical(string dir) { return dir == "Up" || dir == "Down"; }

        /// <summary>
        /// 应用一条位置更新。
        /// - smooth = false（进图/状态/瞬移）或非相邻跳格：就地归位并整队对齐；
        /// - smooth = true 且相邻一格：推进跟随链，把目标格加入路径，方向轴变化时插入拐角点。
        /// </summary>
        public void Apply(ScenePlayerInfo p, bool smooth)
        {
            if (Root == null) return;

            // Every update refreshes the name and title and clears the left mark.
            DisplayName = p.name;
            TitleId = p.titleId ?? "";
            Left = false;
            RefreshNamePlate();

            string dir = string.IsNullOrEmpty(p.dir) ? "Down" : p.dir;
            State = p.state;

            // The sheets are swapped only when the vehicle look changes.
            string newVehicle = string.IsNullOrEmpty(p.vehicleId) ? "" : p.vehicleId;
            if (newVehicle != VehicleId)
            {
                VehicleId = newVehicle;
                ApplyVehicleSheets(newVehicle);   // 上车 / 下车切换外观
            }

            string newSkin = p.skinId ?? "";
            // A new skin changes the walk sheets only while on foot; the stored SkinId is used
            // later when the unit leaves the vehicle.
            if (newSkin != SkinId)
            {
                SkinId = newSkin;
                // 皮肤只影响徒步外观；在车上时保持战车行走图
                if (string.IsNullOrEmpty(VehicleId))
                {
                    ApplyVehicleSheets("");
                }
            }

            Vector3 target = SnapCell(new Vector3(p.x, p.y, -1f));

            Vector3 dest = target;
            Vector3 newCell = dest;
            Vector3 from = _lastCell;
            // Example: from (2.5,2.5) to (3.5,2.5) is one step; to (3.5,3.5) is two, so it is not
            // adjacent; repeating the same cell is neither.
            Vector3 delta = newCell - from;
            bool contigDist = _hasLastCell && delta.sqrMagnitude > 0.01f;
            bool contigStep = contigDist && Mathf.Abs(delta.x) + Mathf.Abs(delta.y) <= 1.01f;  // 相邻一格
            bool plainSmooth = smooth && contigDist && !contigStep;    // 平滑更新但跳了不止一格
            // The trail history is dropped when there is no previous cell or when the unit jumped.
            if (!_hasLastCell || (contigDist && !contigStep))
                _recentCells.Clear();
            if (contigStep)
            {
                // The cell just left is pushed to the front of the history, which is capped at 16
                // entries; only smooth steps advance the follower chain.
                _recentCells.Insert(0, from);
                if (_recentCells.Count > 16) _recentCells.RemoveAt(_recentCells.Count - 1);
                if (smooth) DriveFollowerChain(from);
            }
            _lastCell = newCell;
            _hasLastCell = true;

            // Followers are synced before SyncActive, so newly created followers get the right
            // visibility straight away.
            SyncFollowers(p.followers);   // 先对齐随行列表，再处理位置
            SyncActive();

            // Snap path: the queue, timeline and path are cleared, and seq is kept, so older
            // pushes still arriving are dropped.
            if (!smooth || plainSmooth)
            {
                _moveQueue.Clear();
                ResetTimeline();
                _lastSeq = p.seq;     // 时间线从这一格重新计算
                _lastApplyTime = 0f;
                Dir = dir;
                ClearPath();
                TargetPos = dest;
                Root.transform.position = TargetPos;
                if (Driver != null) Driver.Stop(SheetsOf(Dir));
                AlignFormation();
                return;
            }

            // True when the clone is still between its position and TargetPos.
            bool midCell = (Root.transform.position - TargetPos).sqrMagnitude > 0.0001f;

            // 已有排队路径：同轴则改写最后一段，否则先补拐角
            if (_pathPos.Count > 0)
            {
                int last = _pathPos.Count - 1;
                if (IsVertical(_pathDir[last]) == IsVertical(dir))
                {
                    _pathPos[last] = dest;
                    _pathDir[last] = dir;
                    return;
                }
                Vector3 corner = CornerOf(_pathPos[last], _pathDir[last], dest);
                if (Vector2.Distance(_pathPos[last], corner) > 0.05f)
                {
                    _pathPos.Add(corner);
                    _pathDir.Add(_pathDir[last]);
                }
                _pathPos.Add(dest);
                _pathDir.Add(dir);
                return;
            }

            // 已有第二段：同轴则改写第二段，否则转成路径并补拐角
            if (_hasSeg2)
            {
                if (IsVertical(dir) == IsVertical(_seg2Dir))
                {
                    _seg2Target = dest;
                    _seg2Dir = dir;
                    return;
                }
                _pathPos.Add(_seg2Target);
                _pathDir.Add(_seg2Dir);
                Vector3 corner2 = CornerOf(_seg2Target, _seg2Dir, dest);
                if (Vector2.Distance(_seg2Target, corner2) > 0.05f)
                {
                    _pathPos.Add(corner2);
                    _pathDir.Add(_seg2Dir);
                }
                _pathPos.Add(dest);
                _pathDir.Add(dir);
                _hasSeg2 = false;
                return;
            }

            // At the cell, or moving along the same axis, the target is just moved to the new
            // cell.
            if (!midCell || IsVertical(Dir) == IsVertical(dir))
            {
                Dir = dir;
                TargetPos = dest;
                return;
            }

            // 走在格子中途且换了方向轴：先沿原方向走到拐角，再走第二段
            bool vertical = IsVertical(Dir);
            // Checks whether dest lies forward of TargetPos along the current facing; the turn
            // point keeps TargetPos on the old axis and takes dest's coordinate on the other.
            bool ahead = vertical
                ? (Dir == "Up" ? dest.y >= TargetPos.y : dest.y <= TargetPos.y)
                : (Dir == "Right" ? dest.x >= TargetPos.x : dest.x <= TargetPos.x);
            Vector3 turn = vertical ? new Vector3(TargetPos.x, dest.y, -1f) : new Vector3(dest.x, TargetPos.y, -1f);
            // If dest is behind, or the turn point coincides with TargetPos, the clone heads
            // straight for dest.
            if (!ahead || Vector2.Distance(TargetPos, turn) < 0.05f)
            {
                Dir = dir;
                TargetPos = dest;
                return;
            }
            _seg2Target = dest;
            _seg2Dir = dir;
            _hasSeg2 = true;
            TargetPos = turn;
        }

        /// <summary>
        /// 替换行走图：有战车用战车行走图（taxi_ 系列查不到退回 taxi_01），徒步用角色行走图（按皮肤）。
        /// </summary>
        public void ApplyVehicleSheets(string vehicleId)
        {
            // If no vehicle sheet is found, the previous sprites are kept and a warning is logged;
            // on foot, the unit's skinned sheets load, or the defaults if those are missing.
            if (!string.IsNullOrEmpty(vehicleId))
            {
                Sprite[] up, down, left, right;
                if (!TrySheetsFromConfig(1, vehicleId, out up, out down, out left, out right))
                {
                    if (vehicleId.StartsWith("taxi_")) TrySheetsFromConfig(1, "taxi_01", out up, out down, out left, out right);
                }
                if (up != null) { SpUp = up; SpDown = down; SpLeft = left; SpRight = right; }
                else Debug.LogWarning("[SameScreen] 找不到战车图 vehicleId=" + vehicleId);
            }
            else if (!TrySheetsFromConfig(0, UnitId, SkinId, out SpUp, out SpDown, out SpLeft, out SpRight))
                LoadDefaultSheets(out SpUp, out SpDown, out SpLeft, out SpRight);
            // Shows frame 0 of the current facing, so the new look appears without waiting for a
            // step.
            if (Driver != null) Driver.Stop(SheetsOf(Dir));
        }

        private Sprite[] SheetsOf(string dir)
        {
            switch (dir)
            {
                case "Up": return SpUp;
                case "Left": return SpLeft;
                case "Right": return SpRight;
                default: return SpDown;
            }
        }

        // 逐帧按 WalkSpeed 走向目标格，走完接着走第二段/排队路径；按走过的距离换帧，停住一会儿切回站立帧。
        public void Tick(float dt)
        {
            // A non-zero state stops all walking and animation, and followers are not pumped
            // during that time.
            if (Root == null || !Root.activeSelf || State != 0) return;   // state!=0 不播走路
            Transform tr = Root.transform;
            // A per-frame distance budget carried across legs. Example: WalkSpeed 5.25 and dt 0.1
            // give 0.525; finishing a leg 0.3 away leaves 0.225 for the next leg.
            float spd = WalkSpeed * dt;
            bool moving = false;
            float walkedDist = 0f;
            while (spd > 0f)
            {
                Vector3 d = TargetPos - tr.position;
                float dist = d.magnitude;
                // At a leg's end, the second leg is taken first, then the path queue; with neither
                // left, the loop stops.
                if (dist <= 0.0001f)
                {
                    if (_hasSeg2)
                    {
                        TargetPos = _seg2Target;
                        Dir = _seg2Dir;
                        _hasSeg2 = false;
                    }
                    else if (_pathPos.Count > 0)
                    {
                        TargetPos = _pathPos[0];
                        Dir = _pathDir[0];
                        _pathPos.RemoveAt(0);
                        _pathDir.RemoveAt(0);
                    }
                    else break;
                }
                else if (dist <= spd)
                {
                    tr.position = TargetPos;      // 本帧走完这一段
                    spd -= dist;
                    walkedDist += dist;
                    moving = true;
                }
                else
                {
                    tr.position = tr.position + d / dist * spd;
                    walkedDist += spd;
                    spd = 0f;
                    moving = true;
                }
            }

            if (moving)
            {
                _idleTime = 0f;
                _animTravelled += walkedDist;
                // Example: 0.525 walked advances one frame and leaves 0.025 for the next frame.
                while (_animTravelled >= AnimPerFrameDistance)
                {
                    _animTravelled -= AnimPerFrameDistance;
                    AnimIndex++;
                    if (Driver != null) Driver.PlayFrame(SheetsOf(Dir), AnimIndex);
                }
            }
            else
            {
                _idleTime += dt;
                // After 0.15 s without movement, the standing frame is shown.
                if (_idleTime > 0.15f)
                {
                    _animTravelled = 0f;
                    if (Driver != null) Driver.Stop(SheetsOf(Dir));
                }
            }

            // 领队停下一小会儿后通知伙伴停步；伙伴速度跟随领队
            if (moving || _hasSeg2 || _pathPos.Count > 0) _leaderIdleTime = 0f;
            else _leaderIdleTime += dt;
            // Followers are told to stop only after the leader has had no pending legs for 0.12 s;
            // each frame they also take the leader's speed.
            bool leaderStopped = _leaderIdleTime > 0.12f;
            for (int i = 0; i < Followers.Count; i++)
            {
                RemoteFollower fol = Followers[i];
                if (fol == null) continue;
                fol.SetSpeed(WalkSpeed);
                if (leaderStopped) fol.OnMoveEnd();
                fol.Pump();
            }
        }

        public void DestroyAll()
        {
            // Follower clones are destroyed first, then the avatar's own clone.
            foreach (RemoteFollower fol in Followers)
            {
                if (fol != null && fol.Root != null) Object.Destroy(fol.Root);
            }
            Followers.Clear();
            if (Root != null) Object.Destroy(Root);
        }

        /// <summary>
        /// 对齐随行列表：多出来的销毁，新出现的创建；更新车型与皮肤，并按顺序串成跟随链。
        /// </summary>
        public void SyncFollowers(FollowerWrap[] list)
        {
            // Followers with an empty unitId are ignored, and for duplicates the last entry wins.
            Dictionary<string, FollowerWrap> want = new Dictionary<string, FollowerWrap>();
            if (list != null)
                foreach (FollowerWrap w in list)
                    if (w != null && !string.IsNullOrEmpty(w.unitId)) want[w.unitId] = w;

            bool changed = false;
            // 删除不再需要的伙伴
            for (int i = Followers.Count - 1; i >= 0; i--)
            {
                if (!want.ContainsKey(Followers[i].UnitId))
                {
                    if (Followers[i].Root != null) Object.Destroy(Followers[i].Root);
                    Followers.RemoveAt(i);
                    changed = true;
                }
            }
            // 建造/更新
            List<RemoteFollower> built = new List<RemoteFollower>();
            // Chain order follows the enumeration order of the dictionary's keys.
            List<string> keys = new List<string>(want.Keys);
            for (int idx = 0; idx < keys.Count; idx++)
            {
                RemoteFollower fol = Followers.Find(x => x.UnitId == keys[idx]);
                if (fol == null)
                {
                    // New followers are placed at the leader's position by Create.
                    fol = RemoteFollower.Create(Root, keys[idx]);
                    if (fol == null) continue;
                    Followers.Add(fol);
                    changed = true;
                }
                fol.SetVehicle(want[keys[idx]].vehicleId ?? "");
                fol.SetSkin(want[keys[idx]].skinId ?? "");
                // 第一个伙伴跟主体，其余跟前一个伙伴
                Transform leader = (idx == 0) ? Root.transform : built[idx - 1].Root.transform;
                bool rebind = fol.Controller == null || fol.FaceTeamer != leader.gameObject;
                if (rebind) changed = true;
                fol.SetLeader(leader);
                // Sorting order drops by one down the chain, so each unit draws over the one
                // behind it.
                fol.SetSortingOrder(28 - idx);   // 从前往后 28, 27, 26...
                built.Add(fol);
            }
            _order.Clear();
            _order.AddRange(built);
            // Followers are realigned only when membership or a leader binding changed.
            if (changed) AlignFormation();
        }
    }

    /// <summary>
    /// 同屏随行伙伴：克隆玩家预制体，去掉控制与物理，由 TeamFollowerControl 跟随前一个单位行走。
    /// </summary>
    public class RemoteFollower
    {
        public string UnitId = "";
        public string SkinId = "";
        public string VehicleId = "";   // 当前车型（空 = 徒步）
        public GameObject Root;
        public TeamFollowerControl Controller;
        public GameObject FaceTeamer;
        public const float GridStep = 1f;
        private Sprite[] _up;
        private Sprite[] _down;
        private Sprite[] _left;
        private Sprite[] _right;
        private bool _inited;
        /// <summary>
        /// Static, so the failed-Init warning is logged at most once across all followers.
        /// </summary>
        private static bool _initWarnLogged;    // Init 失败警告只打一次
        private bool _wantStop;
        private float _stuckTime;
        private Vector3 _stuckPos;
        private bool _moveableWant;

        public static RemoteFollower Create(GameObject hostRoot, string unitId)
        {
            GameObject prefab = PrefabUtil.GetPlayerObj();
            if (prefab == null) return null;

            // The clone sits beside the host under the host's parent, or at the scene root if
            // there is none.
            Transform parent = (hostRoot.transform.parent != null) ? hostRoot.transform.parent : null;
            GameObject clone = Object.Instantiate(prefab, parent);
            clone.name = "Follower_" + unitId;
            clone.transform.position = hostRoot.transform.position;     // 先放在主体位置

            PlayerContorlNew pcn = clone.GetComponent<PlayerContorlNew>();
            if (pcn != null) Object.Destroy(pcn);
            // 去掉碰撞体和刚体，只留视觉
            foreach (Collider2D col in clone.GetComponentsInChildren<Collider2D>(true))
                Object.Destroy(col);
            Rigidbody2D rb = clone.GetComponent<Rigidbody2D>();
            if (rb != null) Object.Destroy(rb);

            // Only the named children are hidden; unlike HideNamePlate, there is no HeadNamePlate
            // fallback.
            Transform hn = clone.transform.Find("HeadName");
            if (hn != null) hn.gameObject.SetActive(false);
            Transform hn2 = clone.transform.Find("HeadNameText");
            if (hn2 != null) hn2.gameObject.SetActive(false);

            RemoteFollower fol = new RemoteFollower { UnitId = unitId, Root = clone };
            fol.Controller = clone.GetComponent<TeamFollowerControl>();
            if (fol.Controller == null) fol.Controller = clone.AddComponent<TeamFollowerControl>();
            fol.Rebind();
            return fol;
        }

        /// <summary>
        /// 以 FaceTeamer（未设置时用自己）重新 Init 跟随组件，保留已有目标位置，再套用行走图。
        /// </summary>
        private void Rebind()
        {
            // The clone follows FaceTeamer, or itself when unset. The first bind targets its own
            // position, and later binds keep the existing target so a leader change does not make
            // it jump.
            if (Controller == null || Root == null) return;
            GameObject followTo = FaceTeamer != null ? FaceTeamer : Root;
            bool first = !_inited;
            Vector3 keep = Controller.targetPosition;
            try
            {
                Controller.Init(followTo, null, null);
            }
            catch (System.Exception e)
            {
                if (!_initWarnLogged)
                {
                    _initWarnLogged = true;
                    Debug.LogWarning("[SameScreen] 伙伴 Init 查本地配置失败（正常：远端单位不在本地存档，行走图由 SetSheets 兜底灌入；本条整场只提示一次）：" + e.Message);
                }
            }
            Controller.targetPosition = first ? Root.transform.position : keep;
            _inited = true;
            ApplySheets();
        }

        private void ApplySheets()
        {
            if (Controller == null) return;
            // The controller stays disabled until a down sheet exists.
            if (_down == null || _down.Length == 0)
            {
                Controller.enabled = false;      // 还没有行走图时先不启用
                return;
            }
            if (!Controller.enabled)
            {
                Controller.enabled = true;
                Debug.Log("[SameScreen] 伙伴就绪 unitId=" + UnitId + " 帧数=" + _down.Length + " 速度=" + Controller.moveSpeed + " 位置=" + Root.transform.position);
            }
            Controller.spriteArrUp = _up;
            Controller.spriteArrDown = _down;
            Controller.spriteArrLeft = _left;
            Controller.spriteArrRight = _right;
            try
            {
                Controller.UpdateSprite();                     // 立刻刷新朝向图
                // A follower already at its target is stopped so that it shows the idle frame.
                if (AtTarget)
                {
                    SetMoveable(false);
                    Controller.OnPlayerMoveEnd();
                }
            }
            catch (System.Exception e) { Debug.LogWarning("[SameScreen] 伙伴刷行走图异常：" + e.Message); }
        }

        /// <summary>是否已走到目标格</summary>
        public bool AtTarget { get { return Controller == null || Root == null ? true : (Root.transform.position - Controller.targetPosition).sqrMagnitude < 0.000001f; } }

        /// <summary>设置行走速度（只接受合理范围）</summary>
        public void SetSpeed(float s)
        {
            // Only values between 1 and 20 are accepted; WalkSpeed never goes above 12.
            if (Controller != null && s > 1f && s < 20f) Controller.moveSpeed = s;
        }

        public Vector3 MoveToPos(Vector3 newPos)
        {
            if (Controller == null || Root == null)
            {
                // Without a controller, the follower's own position, or zero, is passed down the
                // chain.
                return Root != null ? Root.transform.position : Vector3.zero;
            }
            _wantStop = false;
            SetMoveable(true);
            return Controller.MoveToPos(newPos);
        }

        /// <summary>领队停下：已到格则立即停，否则走到格子后再停</summary>
        public void OnMoveEnd()
        {
            if (Controller == null) return;
            // If the follower is mid-cell, the stop is deferred until Pump sees it arrive.
            if (AtTarget)
            {
                SetMoveable(false);
                Controller.OnPlayerMoveEnd();
                return;
            }
            _wantStop = true;
        }

        /// <summary>每帧检查卡死；到格且有待停请求时停下。</summary>
        public void Pump()
        {
            if (Controller == null || Root == null) return;
            // The stuck check runs every frame, before the deferred stop.
            CheckStuck();
            if (!AtTarget)
            {
                return;
            }
            if (_wantStop && AtTarget)
            {
                _wantStop = false;
                SetMoveable(false);
                Controller.OnPlayerMoveEnd();
            }
        }

        private void SetMoveable(bool v)
        {
            _moveableWant = v;
            if (Controller != null) Controller.SwitchMoveable(v);
        }

        // 停在两格之间超过 3 秒未到目标：吸附回目标格
        private void CheckStuck()
        {
            // The timer restarts whenever the clone moves or reaches its target. Only 3 s
            // stationary away from the target snaps it onto the target.
            Vector3 curPos = Root.transform.position;
            if ((curPos - _stuckPos).sqrMagnitude > 0.0001f)
            {
                _stuckPos = curPos;
                _stuckTime = Time.unscaledTime;
                return;
            }
            if (AtTarget) { _stuckTime = Time.unscaledTime; return; }
            float dur = Time.unscaledTime - _stuckTime;
            if (dur < 3f) return;
            _stuckTime = Time.unscaledTime;
            Debug.LogWarning("[SameScreen] 远程伙伴卡死自愈：停在两格之间 " + dur.ToString("0.0") + "s 未到目标点 pos=" + curPos.ToString("F2") + " 目标格=" + Controller.targetPosition.ToString("F2") + " moveable=" + _moveableWant + " → 吸附回目标格（单位=" + Root.name + "）");
            Root.transform.position = Controller.targetPosition;
            _stuckPos = Controller.targetPosition;
        }

        public void PlaceAt(Vector3 pos)
        {
            if (Root == null || Controller == null) return;
            _wantStop = false;
            // Resets the trail, then stops movement; exceptions from the stop are logged, not
            // rethrown.
            Controller.ResetTrailPosition(pos);
            try
            {
                SetMoveable(false);
                Controller.OnPlayerMoveEnd();
            }
            catch (System.Exception e) { Debug.LogWarning("[SameScreen] 伙伴放置异常：" + e.Message); }
        }

        public void Snap(Vector3 pos)
        {
            PlaceAt(pos);
        }

        public void SetSheets(string unitId, string vehicleId)
        {
            Sprite[] up, down, left, right;
            if (!string.IsNullOrEmpty(vehicleId))
            {
                // Any vehicle without its own sheets falls back to "taxi_01". On foot, the skinned
                // sheets load, or the default "main1" sheets; if all are null, ApplySheets
                // disables the controller.
                if (!SameScreenAgent.TrySheetsFromConfig(1, vehicleId, out up, out down, out left, out right))
                {
                    SameScreenAgent.TrySheetsFromConfig(1, "taxi_01", out up, out down, out left, out right);
                }
            }
            else
            {
                string skinSnapshot = SkinId;
                if (!SameScreenAgent.TrySheetsFromConfig(0, unitId, skinSnapshot, out up, out down, out left, out right))
                {
                    SameScreenAgent.TrySheetsFromConfig(0, "main1", out up, out down, out left, out right);
                }
            }

            _up = up; _down = down; _left = left; _right = right;
            ApplySheets();
        }

        public void SetVehicle(string vehicleId)
        {
            VehicleId = vehicleId ?? "";
            SetSheets(UnitId, VehicleId);    // vehicleId 空 = 换回徒步角色
        }

        /// <summary>
        /// 换皮肤：只替换行走图。
        /// </summary>
        public void SetSkin(string skinId)
        {
            string next = skinId ?? "";
            // An unchanged skin skips the sheet reload.
            if (next == SkinId) return;
            SkinId = next;
            SetSheets(UnitId, VehicleId);
        }

        public void SetLeader(Transform leader)
        {
            GameObject target = leader != null ? leader.gameObject : null;
            // Rebinds only when the leader actually changes.
            if (target == FaceTeamer) return;
            FaceTeamer = target;
            Rebind();
        }

        public void SetSortingOrder(int v)
        {
            if (Root == null || Root.transform.childCount == 0) return;
            // Only the first child's SpriteRenderer is reordered.
            SpriteRenderer sr = Root.transform.GetChild(0).GetComponent<SpriteRenderer>();
            if (sr != null) sr.sortingOrder = v;
        }
    }

    /// <summary>残影帧驱动：把指定帧画到第一个子节点的 SpriteRenderer 上，停住时显示第 0 帧</summary>
    public class RemoteAnimDriver : MonoBehaviour
    {
        private SpriteRenderer _sr;

        private SpriteRenderer Sr()
        {
            // Caches the first child's renderer; Unity's null check also catches a renderer that
            // has been destroyed.
            if (_sr == null && transform != null && transform.childCount > 0)
                _sr = transform.GetChild(0).GetComponent<SpriteRenderer>();
            return _sr;
        }

        public void PlayFrame(Sprite[] sheet, int frame)
        {
            SpriteRenderer sr = Sr();
            if (sr == null || sheet == null || sheet.Length == 0) return;
            // Example: frame 7 with 4 sprites shows index 3, and negative frames wrap the same
            // way.
            sr.sprite = sheet[Mathf.Abs(frame) % sheet.Length];
        }

        public void Stop(Sprite[] idleSheet)
        {
            SpriteRenderer sr = Sr();
            if (sr == null) return;
            // An empty or null sheet leaves the current sprite in place.
            if (idleSheet != null && idleSheet.Length > 0) sr.sprite = idleSheet[0];
        }
    }
}
