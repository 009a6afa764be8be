/*
 * Holds one static copy of the save's actors, tanks and items, plus the save object it came from.
 * Restore clears both fields before checking anything, so a second call finds no snapshot. The
 * three lists are swapped back only when the current save is still that same object. A null save
 * at Capture leaves nothing to restore.
 */
using UnityEngine;
using UnityEngine.Scripting;

/// <summary>
/// 友好对战（BattleRules.Friendly）前后的存档快照：开战前 Capture 深拷贝一份队伍/战车/背包，
/// 收尾时 Restore 把这三样换回快照 —— 友好对战里掉的 HP、SP、弹药、道具和部件损坏都不算数。
/// 快照只用一次，Restore 后清空。
/// </summary>
[Preserve]
public static class BattleFriendlySnapshot
{
    private static SavePlayer snapshot;
    private static SavePlayer owner;

    /// <summary>开战前调用：记下当前存档里的队伍、战车和背包。</summary>
    [Preserve]
    public static void Capture()
    {
        SavePlayer sp = SaveManager.GetSavePlayer();
        if (sp == null)
        {
            snapshot = null;
            owner = null;
            return;
        }
        snapshot = SaveManager.CaptureMailLocalSnapshot(sp);
        owner = sp;
        Debug.Log("[PVP] 友好对战快照已记录：角色 " + sp.actors.Count + " 个，战车 " + sp.tanks.Count + " 辆，道具 " + sp.items.Count + " 件");
    }

    /// <summary>收尾时调用：把队伍、战车、背包换回开战前的快照（存档已换人时不动）。</summary>
    public static void Restore()
    {
        SavePlayer saved = snapshot;
        SavePlayer target = owner;
        snapshot = null;
        owner = null;
        if (saved == null)
        {
            Debug.Log("[PVP] 友好对战收尾：没有快照，不回滚");
            return;
        }
        SavePlayer sp = SaveManager.GetSavePlayer();
        // This is a reference check, not a content check: a reloaded or switched save is left
        // alone even if its contents match.
        if (sp == null || !ReferenceEquals(sp, target))
        {
            Debug.LogWarning("[PVP] 友好对战收尾：存档已不是开战时那份 → 不回滚");
            return;
        }
        sp.actors = saved.actors;
        sp.tanks = saved.tanks;
        sp.items = saved.items;
        Debug.Log("[PVP] 友好对战收尾：队伍/战车/背包已回滚到开战前");
    }
}
