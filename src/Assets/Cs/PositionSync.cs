/*
 * Writes the player's active map id and cell-snapped target position into a SavePlayer. The save
 * is left unchanged when it is null or equals NewCycle, or when there is no game manager, active
 * map or player.
 */
using UnityEngine;

/// <summary>
/// 把角色在当前地图（GameManager.activeGameSceneId）内的格坐标写进传进来的 SavePlayer：
/// locId=活跃地图 id，locX/locY=角色目标格（有 PlayerContorlNew 时取 targetPosition，否则取 transform），并对齐到格心。
/// 没有活跃地图或没有玩家时不改 sp。
/// </summary>
public static class PositionSync
{
    /// <summary>进入新周目的存档（SavePlayer.OnNewZhoumu）：角色还站在上一周目的地图上，不再记它的坐标。</summary>
    internal static SavePlayer NewCycle;

    public static void Apply(SavePlayer sp)
    {
        if (sp == null || sp == NewCycle) return;
        try
        {
            var gm = GameManager.GetInstance();
            if (gm == null) return;
            if (string.IsNullOrEmpty(gm.activeGameSceneId)) return;//没有活跃地图（比如主界面）就不记坐标
            if (gm.player == null) return;
            // locId is written before the position is read, so an exception after this line leaves
            // the new map id with the old coordinates.
            sp.locId = gm.activeGameSceneId;
            Vector3 p = gm.player.transform.position;
            var pc = gm.player.GetComponent<PlayerContorlNew>();
            if (pc != null) p = pc.targetPosition;//记下角色目标格，而不是瞬时 transform
            p.x = PlayerContorlNew.SnapCellCenter(p.x);//对齐到格心
            p.y = PlayerContorlNew.SnapCellCenter(p.y);
            sp.locX = p.x;
            sp.locY = p.y;
        }
        catch
        {
            //还没初始化 / 无玩家就跳过（保留 sp 原坐标）
        }
    }
}
