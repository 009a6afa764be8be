/*
 * Checks the player's saved state when a world is entered and after battles, and repairs two
 * problems. A party with no living leader, outside battle, is sent through the GameManager revive
 * flow. A player standing off a cell centre or overlapping a solid collider is moved to an
 * authored floor cell. RunOnce guards itself with a static flag that ResetForWorldEntry clears,
 * while RunAfterBattle has no flag and does only the position repair. Repair tries the snapped
 * cell centre, optionally the eight neighbours, then (0.5, 0.5), and Place writes the position,
 * runs the move-end step and syncs the save.
 */
using UnityEngine;

/// <summary>
/// 登录体检+自愈（存档 / 战后共用）。
/// 目前查两类：
///  1) "全员阵亡"且不在战斗中 → 走复活动画流程。
///  2) 坐标不是格心 / 卡墙里 → 把玩家挪到最近的合法空位。
/// 都不满足就什么都不做。
/// 幂等：检测条件自然收敛（落点已合法 ⇒ 不再被判脏），无需额外标记。
/// </summary>
public static class LoginSanityCheck
{
    /// <summary>
    /// Early returns (in battle, or no GameManager or player) leave this false, so a later RunOnce
    /// call retries.
    /// </summary>
    static bool _done;         // 本次进程只跑一次 RunOnce（开局）
    const float ProbeRadius = 0.28f;     // 略比角色碰撞框小，免得贴边误判
    const float CellCenterEpsilon = 0.02f; // x/y 离格心超过这个才算"脏坐标"

    /// <summary>新开一局 / 换档 / 从标题重进世界时重置，让下一次进地图也会体检。</summary>
    public static void ResetForWorldEntry()
    {
        _done = false;
    }

    /// <summary>开局只体检一次（世界加载时调）。</summary>
    public static void RunOnce()
    {
        if (_done) return;
        try
        {
            if (IsAllDead())
            {
                // 本队正在战斗里时，"全员阵亡"可能是真实的战斗状态，不要误判去复活。
                // 等战斗结束后再来体检。
                if (InTeamBattleNow() || IsInBattleScene())
                {
                    Debug.Log("[体检] 全员阵亡，但本队正在同战战斗里 → 保持死亡状态（不改血），等本场结束再演复活");
                    return;
                }
                Debug.Log("[体检] 全员阵亡且不在战斗中 → 走复活动画（明奇复活流程）");
                GameManager gm = GameManager.GetInstance();
                if (gm == null || gm.player == null) return;
                // Marked done before the revive flow starts, so RunOnce will not start it again
                // even if the flow throws into the catch below.
                _done = true;
                gm.ReviveAllDeadFlow();
                return;
            }
            // Passing true allows the eight-neighbour search and the fallback cell.
            if (UnstickIfOffGridOrInsideWall(true))
                Debug.Log("[体检] 坐标不在格心或卡墙 → 已挪到最近空位");

            _done = true;
        }
        catch (System.Exception ex)
        {
            Debug.LogWarning("[体检] 跳过（异常）：" + ex.Message);
            // A throwing check also counts as done and is not retried until ResetForWorldEntry.
            _done = true;
        }
    }

    /// <summary>
    /// 战后体检：只做位移自愈，且只尝试原格心，不向邻格搜索。
    /// 全员阵亡或仍在战斗中时不处理。
    /// </summary>
    public static void RunAfterBattle()
    {
        try
        {
            if (IsAllDead()) return;
            if (InTeamBattleNow()) return;
            if (IsInBattleScene()) return;
            // Passing false limits repair to the snapped cell centre; if that cell is blocked, the
            // player stays where they are.
            if (UnstickIfOffGridOrInsideWall(false))
                Debug.Log("[战后体检] 坐标不在格心或卡墙 → 已挪到最近空位（战后位移自愈）");
        }
        catch (System.Exception ex)
        {
            Debug.LogWarning("[战后体检] 跳过（异常）：" + ex.Message);
        }
    }

    /// <summary>本机正处于战斗场景中时返回 true；查询异常时也按"在战斗中"处理。</summary>
    static bool IsInBattleScene()
    {
        try
        {
            GameManager gm = GameManager.GetInstance();
            if (gm == null) return false;
            return gm.BattleSceneBusy();
        }
        catch { return true; }
    }

    /// <summary>存档里有角色，但没有存活的队长 → 全员阵亡。</summary>
    static bool IsAllDead()
    {
        SavePlayer p = SaveManager.GetSavePlayer();
        if (p == null) return false;
        // A null or empty actor list returns false, so a save with no characters is never treated
        // as all dead.
        return p.actors != null && p.actors.Count > 0 && !p.HasLivingPartyLeader();
    }

    /// <summary>本队正在战斗、世界移动被锁，或有远端队友时返回 true，此时体检不动存档和坐标。</summary>
    static bool InTeamBattleNow()
    {
        try
        {
            if (TeamBattleClient.InBattleNow) return true;
            if (TeamBattleClient.WorldMoveLocked) return true;
            if (TeamBattleClient.HasRemoteMate) return true;
        }
        catch { }
        return false;
    }

    /// <summary>
    /// 若玩家挤在墙里 / x、y 不在整数格心 → 吸附到最近的合法空位。
    /// 返回是否改动。
    /// 落点必须是作者亲绘过的地板格（PlayerContorlNew.IsAuthoredFloor）且不卡墙：
    /// 先试所在格心，再（允许时）试周围八格，最后试 (0.5, 0.5)。
    /// </summary>
    static bool UnstickIfOffGridOrInsideWall(bool allowNeighbourSearch = true)
    {
        GameManager gm = GameManager.GetInstance();
        if (gm == null || gm.player == null) return false;
        Transform tr = gm.player.transform;

        Vector3 p = tr.position;
        Vector3 snappedCenter = new Vector3(PlayerContorlNew.SnapCellCenter(p.x), PlayerContorlNew.SnapCellCenter(p.y), p.z);
        // A 0.01 drift from the snapped centre is tolerated, while 0.03 on either axis marks the
        // position as off-centre.
        bool offCenter = Mathf.Abs(p.x - snappedCenter.x) > CellCenterEpsilon ||
                         Mathf.Abs(p.y - snappedCenter.y) > CellCenterEpsilon;
        // Probes the snapped centre too, so a position that looks clean but whose cell centre is
        // blocked still triggers repair.
        bool inWall = InWall(p) || InWall(snappedCenter);
        if (!offCenter && !inWall) return false; // 已经站在合法空位上

        // 只改 x / y，保留原来的 z
        Vector3 floorCell = snappedCenter;
        if (!InWall(floorCell) && PlayerContorlNew.IsAuthoredFloor(floorCell))
        {
            Place(gm, floorCell);
            return true;
        }

        if (!allowNeighbourSearch) return false;

        // 原格不可用 → 依次找周围八格中作者亲绘且不卡墙的格
        Vector3[] around = new Vector3[]
        {
            new Vector3(0f, 1f), new Vector3(0f, -1f), new Vector3(-1f, 0f), new Vector3(1f, 0f),
            new Vector3(-1f, 1f), new Vector3(1f, 1f), new Vector3(-1f, -1f), new Vector3(1f, -1f),
        };
        for (int i = 0; i < around.Length; i++)
        {
            // The offsets have z of 0, so the original z is kept. Straight neighbours are tried
            // before diagonals, and the first usable cell wins.
            Vector3 c = floorCell + around[i];
            if (InWall(c)) continue;
            if (!PlayerContorlNew.IsAuthoredFloor(c)) continue;
            Place(gm, c);
            return true;
        }

        Vector3 fallback = new Vector3(0.5f, 0.5f, floorCell.z);
        if (!InWall(fallback) && PlayerContorlNew.IsAuthoredFloor(fallback))
        {
            Place(gm, fallback);
            return true;
        }
        // Every candidate failed, so the position is left unchanged.
        return false;
    }

    static void Place(GameManager gm, Vector3 p)
    {
        gm.player.transform.position = p;
        PlayerContorlNew pc = gm.player.GetComponent<PlayerContorlNew>();
        // The controller's movement target is set to the same point as the transform.
        if (pc != null) pc.targetPosition = p;
        // 写回坐标后走一次普通的移动收尾，再同步位置。
        try { gm.OnPlayerMoveEnd(); } catch { }
        try { PositionSync.Apply(SaveManager.GetSavePlayer()); }
        catch { }
    }

    /// <summary>探测范围内有非触发碰撞体即算卡墙；玩家自身和队友的碰撞体不算。</summary>
    static bool InWall(Vector3 pos)
    {
        Collider2D[] hit = Physics2D.OverlapCircleAll(pos, ProbeRadius);
        if (hit == null) return false;
        for (int k = 0; k < hit.Length; k++)
        {
            Collider2D c = hit[k];
            if (c == null || c.isTrigger) continue;
            // Colliders on or under the player or a follower are skipped, so the player's own body
            // never counts as a wall.
            if (c.GetComponentInParent<PlayerContorlNew>() != null) continue;
            if (c.GetComponentInParent<TeamFollowerControl>() != null) continue;
            return true;
        }
        return false;
    }
}
