/*
 * Keeps a copy of an unfinished ordinary battle on the server and resumes it after re-entry. In
 * battle, `NoteTurnStart` throttles pushes and sends what `Capture` records, and `FlushOnQuit`
 * sends one last copy on exit. Outside battle, `Tick` starts at most one `AskAsync` at a time, and
 * after a success or giving up it does not ask again for the same server id. A found snapshot is
 * held in `_pending`/`_pendingDto`, and `RestoreNow` starts a battle from it. Once the battle
 * scene exists, `TryApplyPending` writes HP and names onto the new enemies by index, and
 * `ClearOnBattleEnd` wipes both the local and the server copy.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using TorsaVia;
using TorsaVia.WorldBoss;
using UnityEngine;
using UnityEngine.SceneManagement;

#nullable disable

// ============================================================
// BattleSnapshotFeature.cs — 战斗现场快照/续战
// ------------------------------------------------------------
// 战斗中每回合把敌方现场（id/等级/血量/名字/位置、回合、tag）上报服务器；
// 重新进区后拉取一次，若有没打完的战斗就重建敌群、进 Battle 场景，
// 再由 TryApplyPending 把怪的残余血量贴回去；战斗结束时清掉服务器现场。
// 所有异常一律本地兜底，不影响正常战斗。
// ============================================================
public static class BattleSnapshotFeature
{
    [Serializable]
    public class BattleSnapshotDto
    {
        public int ver = 1;
        /// <summary>
        /// Written by `Capture` as 0 for a host with no remote mate, 1 for a host with one, and 2
        /// otherwise.
        /// </summary>
        public int role;
        public int isBoss;
        public string tag;
        public int turn;
        /// <summary>
        /// Entries of the form `id@legendLevel@hpMax` joined by `|`; `BuildSpec` reads only the
        /// first two fields. The `hp`, `names` and `pos` lists line up with this one by index.
        /// </summary>
        public string enemies;
        public string hp;
        public string names;
        public string pos;

        public BattleSnapshotDto()
        {
        }
    }

    [Serializable]
    public class BattleSnapshotReqDto
    {
        public string data;
        /// <summary>
        /// `ClearAsync` sends 1 with empty data to delete the stored copy.
        /// </summary>
        public int clear;

        public BattleSnapshotReqDto()
        {
        }
    }

    [Serializable]
    public class BattleSnapshotResultDto
    {
        public string data;
        public long updatedAtMs;

        public BattleSnapshotResultDto()
        {
        }
    }

    private const float PushMinIntervalSec = 1.5f;
    private const int SnapshotSetMsgId = 41;
    private const int SnapshotGetMsgId = 42;

    /// <summary>
    /// Server id for which fetching is finished, whether it succeeded or gave up; -1 means none,
    /// and a different server id enables a new fetch.
    /// </summary>
    private static long _askedForServer = -1;
    private static bool _asking;
    /// <summary>
    /// Recorded when the request starts, so the finish is booked to the server that was asked even
    /// if `NetSession.ServerId` changes meanwhile.
    /// </summary>
    private static long _askingForServer = -1;
    private static int _askRetryWaitFrames;
    private static int _askRetryCount;
    private const int AskMaxRetry = 4;
    private const int AskRetryMaxFrames = 600;

    private static bool _pending;
    private static BattleSnapshotDto _pendingDto;

    /// <summary>
    /// Starts 10 seconds in the past so the first push is never throttled.
    /// </summary>
    private static float _lastPushAt = -10f;

    public static bool HasPending => _pending;
    public static int PendingTurn => _pendingDto == null ? 0 : _pendingDto.turn;

    // ---------- 拉取现场 → 重建战场 ----------

    public static void Tick()
    {
        // 世界 Boss 战斗进行中不拉取快照
        if (WorldBossBattle.Active)
        {
            return;
        }
        var sid = NetSession.ServerId;
        if (sid <= 0)
        {
            return;
        }
        if (TeamBattleClient.RejoinPending)
        {
            // 队伍续战进行中，不同时启动单人快照续战
            return;
        }
        if (_asking)
        {
            return;
        }
        if (!SaveManager.OnlineMode)
        {
            return;
        }
        // 还在战斗里就不拉取
        if (IsInBattleScene())
        {
            return;
        }
        if (GameManager.GetInstance() == null)
        {
            return;
        }
        // 同一区只成功拉取一次；失败后按等待帧数重试
        if (_askedForServer == sid)
        {
            return;
        }
        if (_askRetryWaitFrames > 0)
        {
            _askRetryWaitFrames -= 1;
            return;
        }

        // Set before the request, which is not awaited, so later ticks do not start a second one
        // while it runs; `AskAsync` clears it in `finally`.
        _asking = true;
        _askingForServer = sid;
        _ = AskAsync();
    }

    private static async Task AskAsync()
    {
        try
        {
            var mgr = NetManager.Instance;
            if (mgr == null || !mgr.Connected)
            {
                AskFailed("还没连上");
                return;
            }

            NetMsg resp = await mgr.RequestAsync(SnapshotGetMsgId, null, 8000);
            if (resp == null || resp.code != 0)
            {
                AskFailed($"code={resp?.code ?? -1} msg={resp?.msg ?? ""}");
                return;
            }

            // Booked as done before parsing, so a reply that parses badly is not fetched again for
            // this server.
            MarkAsked();

            BattleSnapshotResultDto r = null;
            try
            {
                r = JsonUtility.FromJson<BattleSnapshotResultDto>(resp.data);
            }
            catch
            {
            }

            // 无现场时 data 为空
            if (r == null || string.IsNullOrEmpty(r.data))
            {
                Debug.Log("[战斗快照] 没有没打完的战斗");
                return;
            }

            BattleSnapshotDto d = null;
            try
            {
                d = JsonUtility.FromJson<BattleSnapshotDto>(r.data);
            }
            catch
            {
            }

            if (d == null || string.IsNullOrEmpty(d.enemies))
            {
                Debug.LogWarning("[战斗快照] 服务端给的现场解析不出来（已忽略）");
                return;
            }

            // 世界 Boss 等不可恢复的现场：交给其自身的恢复流程并清掉服务器现场
            if (WorldBossRuntimeRecovery.IsNonRestorable(d.tag, d.enemies))
            {
                WorldBossRuntimeRecovery.Interrupted(d.enemies);
                _pending = false;
                _pendingDto = null;
                // A non-restorable snapshot is cleared on the server so it is not offered again on
                // the next entry.
                await ClearAsync();
                Debug.Log("[战斗快照] 活动调查使用独立凭据恢复，未按普通怪物重建。回原处重试，不推断胜利。");
                return;
            }

            _pendingDto = d;
            _pending = true;
            Debug.Log($"[战斗快照] 发现没打完的战斗：回合={d.turn} 敌数={d.enemies.Split('|').Length} tag={d.tag} → 正在重建战场");
            // `_pending` stays true here; `RestoreNow` clears it on every path that does not start
            // the battle.
            RestoreNow();
        }
        catch (Exception e)
        {
            AskFailed($"异常 {e.Message}");
        }
        finally
        {
            _asking = false;
        }
    }

    private static void MarkAsked()
    {
        _askedForServer = _askingForServer;
        _askRetryCount = 0;
        _askRetryWaitFrames = 0;
    }

    private static void AskFailed(string why)
    {
        _askRetryCount++;
        if (_askRetryCount >= AskMaxRetry)
        {
            _askedForServer = _askingForServer;
            _askRetryWaitFrames = 0;
            Debug.LogWarning($"[战斗快照] 拉取失败已达 {_askRetryCount} 次（{why}）→ 本区不再重试（不影响正常玩；下次进区再问）");
            return;
        }
        // Waits 60 frames per failure so far: 60 after the first, 120 after the second, 180 after
        // the third, and the fourth failure gives up. The 600 cap only matters if `AskMaxRetry` is
        // raised.
        _askRetryWaitFrames = Mathf.Min(30 * 2 * _askRetryCount, AskRetryMaxFrames);
        Debug.Log($"[战斗快照] 拉取失败（{why}）→ 等 {_askRetryWaitFrames} 帧后重试（第 {_askRetryCount}/{AskMaxRetry - 1} 次）");
    }

    // ---------- 续战：开战 ----------

    private static void RestoreNow()
    {
        if (TeamBattleClient.RejoinPending)
        {
            // 已在等待队伍续战，不再启动单人续战
            Debug.Log("[战斗快照] 已被告知回房（等主机 setup）→ 本次不启动单人续战");
            _pending = false;
            return;
        }
        try
        {
            var gm = GameManager.GetInstance();
            if (gm == null)
            {
                _pending = false;
                return;
            }
            if (IsInBattleScene())
            {
                _pending = false;
                return;
            }

            var spec = BuildSpec(_pendingDto);
            if (spec == null || spec.units == null || spec.units.Count == 0)
            {
                Debug.LogWarning("[战斗快照] 现场里没有可重建的敌人（已放弃续战）");
                _pending = false;
                return;
            }

            // Restores the battle tag before the battle starts; an old snapshot without a tag
            // gives an empty one.
            BattleResult.MarkStart(_pendingDto.tag ?? "");
            Debug.Log($"[战斗快照] 续战开战：tag={_pendingDto.tag} 回合={_pendingDto.turn}");
            gm.OnBattleForEnemyGroup(RuntimeEnemyGroup.Build(spec));
        }
        catch (Exception e)
        {
            Debug.LogWarning("[战斗快照] 重建战场失败（已放弃续战）：" + e);
            _pending = false;
        }
    }

    private static string[] Split(string s) => string.IsNullOrEmpty(s) ? (new string[0]) : s.Split('|');

    /// <summary>
    /// Builds the enemy list from the `|` lists; entries with an empty id are skipped, but `pos` is
    /// still read at the same index `i`. A level that fails to parse stays 0, and a missing or
    /// malformed position stays (0, 0). For example, `a@3@500` with `1.00,2.00` gives `Add("a", 3,
    /// 1, 2)`.
    /// </summary>
    private static BattleSpec BuildSpec(BattleSnapshotDto d)
    {
        var ids = Split(d.enemies);
        var pos = Split(d.pos);
        var spec = BattleSpec.New();
        spec.isBoss = d.isBoss != 0;
        for (var i = 0; i < ids.Length; i++)
        {
            var kv = ids[i].Split('@');
            var id = kv.Length > 0 ? kv[0] : "";
            if (string.IsNullOrEmpty(id))
            {
                continue;
            }
            var lv = 0;
            if (kv.Length > 1)
            {
                int.TryParse(kv[1], out lv);
            }
            var x = 0f;
            var y = 0f;
            if (i < pos.Length)
            {
                var xy = pos[i].Split(',');
                if (xy.Length == 2)
                {
                    float.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x);
                    float.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y);
                }
            }
            spec.Add(id, lv, x, y);
        }
        return spec;
    }

    // ---------- 续战：战斗场景里把残余血量贴回去 ----------

    public static bool TryApplyPending(BattleManager bm)
    {
        if (!_pending || bm == null || _pendingDto == null)
        {
            return false;
        }

        // Cleared first, so a failure below never applies the same snapshot twice.
        _pending = false;
        try
        {
            // 只贴敌方，按生成顺序和服务器记下的顺序一一对应
            var enemies = new System.Collections.Generic.List<Battler>();
            foreach (var b in bm.battlers)
            {
                if (b != null && b.battlerTeam == BattlerTeam.Enemy)
                {
                    enemies.Add(b);
                }
            }

            var hps = Split(_pendingDto.hp);
            var names = Split(_pendingDto.names);
            var applied = 0;
            for (var i = 0; i < enemies.Count && i < hps.Length; i++)
            {
                var e = enemies[i];
                if (!int.TryParse(hps[i], out var hp))
                {
                    continue;
                }
                var max = e.enemyHpMax;
                // Without a known maximum the saved HP becomes the maximum, at least 1; otherwise
                // HP is clamped, so 150 saved against a maximum of 100 becomes 100.
                if (max <= 0)
                {
                    max = Mathf.Max(1, hp);
                }
                e.enemyHpMax = max;
                e.enemyHp = Mathf.Clamp(hp, 0, max);
                // 恢复怪名
                if (i < names.Length && !string.IsNullOrEmpty(names[i]))
                {
                    e.battlerName = names[i];
                }
                applied++;
            }
            Debug.Log($"[战斗快照] 续战：贴回 {applied} 只怪的残余血量，回合={_pendingDto.turn}");
            if (enemies.Count != hps.Length)
            {
                Debug.LogWarning($"[战斗快照] 怪数不一致：现场记了 {hps.Length} 只，重建出 {enemies.Count} 只（多出来的按满血，少掉的已忽略）");
            }

            _pendingDto = null;
            // Returns true even if no entry parsed, because the snapshot is used up either way.
            return true;
        }
        catch (Exception e)
        {
            Debug.LogWarning("[战斗快照] 贴回现场失败（按新战斗继续）：" + e.Message);
            _pendingDto = null;
            return false;
        }
    }

    // ---------- 战斗中：每回合把现场报给服务器 ----------

    public static void NoteTurnStart(BattleManager bm)
    {
        if (WorldBossBattle.Active)
        {
            return;
        }
        if (bm == null)
        {
            return;
        }
        if (!SaveManager.OnlineMode)
        {
            return;
        }
        if (NetSession.ServerId <= 0)
        {
            return;
        }
        if (Time.realtimeSinceStartup - _lastPushAt < PushMinIntervalSec)
        {
            return;
        }
        // The time is stamped before `Capture`, so a failed or empty capture still uses up the
        // 1.5-second window.
        _lastPushAt = Time.realtimeSinceStartup;

        var dto = Capture(bm);
        if (dto == null)
        {
            return;
        }
        Debug.Log($"[战斗快照] 上报现场：回合={dto.turn} 敌数={dto.enemies.Split('|').Length} tag={dto.tag} role={dto.role}");
        _ = PushAsync(JsonUtility.ToJson(dto));
    }

    private static BattleSnapshotDto Capture(BattleManager bm)
    {
        try
        {
            var ids = "";
            var hps = "";
            var names = "";
            var pos = "";
            var n = 0;
            var skipped = 0;
            // The four strings are built together, so index `i` refers to the same enemy in each
            // of them.
            foreach (var b in bm.battlers)
            {
                if (b == null || b.battlerTeam != BattlerTeam.Enemy)
                {
                    continue;
                }

                // 召唤物没有稳定 id，续战无法重建，跳过
                if (b.isSummon)
                {
                    skipped++;
                    continue;
                }
                if (string.IsNullOrEmpty(b.id))
                {
                    skipped++;
                    continue;
                }
                // 只记录敌人配置表里存在的怪
                if (DataUtil.enemyConfigDic == null || !DataUtil.enemyConfigDic.ContainsKey(b.id))
                {
                    skipped++;
                    continue;
                }
                // 已死的怪不记录
                if (b.enemyHp <= 0)
                {
                    skipped++;
                    continue;
                }
                ids += (n > 0 ? "|" : "") + b.id + "@" + b.legendLevel + "@" + b.enemyHpMax;
                hps += (n > 0 ? "|" : "") + b.enemyHp;
                names += (n > 0 ? "|" : "") + (string.IsNullOrEmpty(b.battlerName) ? b.id : b.battlerName);
                var p = b.transform.localPosition;
                // Two decimals with the invariant culture keep `.` as the decimal mark and avoid a
                // `,` that would clash with the x,y separator, matching how `BuildSpec` parses.
                pos += (n > 0 ? "|" : "") + p.x.ToString("F2", CultureInfo.InvariantCulture) + "," + p.y.ToString("F2", CultureInfo.InvariantCulture);
                n++;
            }
            if (n == 0)
            {
                // With no recordable enemy nothing is pushed, so whatever the server already holds
                // stays as it was.
                return null;
            }
            if (skipped > 0)
            {
                Debug.Log($"[战斗快照] 本次跳过 {skipped} 只不可重建的怪（召唤/运行时/已死）");
            }
            return new BattleSnapshotDto
            {
                ver = 1,
                role = TeamBattleClient.IsHostMode ? (TeamBattleClient.HasRemoteMate ? 1 : 0) : 2,
                isBoss = BattleParam.isBoss ? 1 : 0,
                tag = BattleResult.Tag ?? "",
                turn = bm.turnNum,
                enemies = ids,
                hp = hps,
                names = names,
                pos = pos,
            };
        }
        catch (Exception e)
        {
            Debug.LogWarning("[战斗快照] 抓取现场失败（本轮不上报）：" + e.Message);
            return null;
        }
    }

    private static async Task PushAsync(string json)
    {
        try
        {
            var mgr = NetManager.Instance;
            if (mgr == null || !mgr.Connected)
            {
                return;
            }
            var resp = await mgr.RequestAsync(SnapshotSetMsgId, new BattleSnapshotReqDto { data = json }, 8000);
            // A null reply is ignored quietly; only an explicit non-zero code is logged.
            if (resp != null && resp.code != 0)
            {
                Debug.Log("[战斗快照] 上报被拒：" + resp.msg + "（本场将无法续战，不影响正常玩）");
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning("[战斗快照] 上报异常：" + e.Message);
        }
    }

    // ---------- 战斗结束时清掉服务器现场 ----------

    public static void ClearOnBattleEnd()
    {
        // Local state is cleared even offline, so a stale snapshot cannot be applied to a later
        // battle.
        _pending = false;
        _pendingDto = null;
        if (!SaveManager.OnlineMode || NetSession.ServerId <= 0)
        {
            return;
        }
        _ = ClearAsync();
    }

    private static async Task ClearAsync()
    {
        try
        {
            var mgr = NetManager.Instance;
            if (mgr == null || !mgr.Connected)
            {
                return;
            }
            var resp = await mgr.RequestAsync(SnapshotSetMsgId, new BattleSnapshotReqDto { data = "", clear = 1 }, 8000);
            if (resp != null && resp.code != 0)
            {
                Debug.Log("[战斗快照] 清除失败：" + resp.msg);
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning("[战斗快照] 清除异常：" + e.Message);
        }
    }

    // ---------- 退出前：如果还在打，把现场先记下来 ----------

    public static void FlushOnQuit()
    {
        try
        {
            var bm = BattleManager.GetInstance();
            if (bm == null || !IsInBattleScene())
            {
                return;
            }
            var dto = Capture(bm);
            if (dto == null)
            {
                return;
            }
            var mgr = NetManager.Instance;
            if (mgr == null || !mgr.Connected)
            {
                return;
            }
            // 退出路径不等回应：用极短超时发一条
            mgr.RequestAsync(SnapshotSetMsgId, new BattleSnapshotReqDto { data = JsonUtility.ToJson(dto) }, 1500);
            Debug.Log($"[战斗快照] 退出前已记一笔现场（回合={dto.turn}）");
        }
        catch
        {
        }
    }

    private static bool IsInBattleScene()
    {
        try
        {
            // A scene that is not loaded comes back invalid with `isLoaded` false, which counts as
            // not in battle.
            var s = SceneManager.GetSceneByName(SceneID.Battle);
            return s.isLoaded;
        }
        catch
        {
            return false;
        }
    }

}
