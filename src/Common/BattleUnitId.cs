/*
 * Maps battlers to identity strings and back through one shared dictionary. KeyOf computes the key
 * and records the battler under it, and Lookup returns the recorded battler only while it still
 * yields that same key.
 */
using System.Collections.Generic;

/// <summary>
/// 战场单位的身份串：同一场战斗里各端（主机/参战端/竞技场执行端）对同一个单位算出同一个串，可以互相指认目标、比对状态。
///   人员单位：阵营 + 归属账号 + 角色 id，例如 "p:10001:actor_0001"（队友同角色 id 靠账号区分）；
///             竞技场里两边各是一整队登记阵容，只用阵营 + 角色 id，例如 "e:actor_0001"。
///   怪物单位：阵营 + 本场编号 battleSeq + 怪物 id，例如 "e:3:WA_0003"。
/// KeyOf 顺带把单位登记进身份表，Lookup 按串查回单位（单位已销毁或串已变的表项视为无效）。
/// </summary>
public static class BattleUnitId
{
    private static readonly Dictionary<string, Battler> table = new Dictionary<string, Battler>();

    public static string KeyOf(Battler battler)
    {
        if (battler == null)
        {
            return "";
        }
        string side = battler.battlerTeam == BattlerTeam.Player ? "p:" : "e:";
        string key;
        // Units with actor stats are keyed by actor id; the owner part is left out when
        // BattleRules.LocalArena is set.
        if (battler.actorStat != null)
        {
            key = BattleRules.LocalArena
                ? side + battler.actorStat.id
                : side + TeamBattleClient.OwnerOf(battler) + ":" + battler.actorStat.id;
        }
        else
        {
            key = side + battler.battleSeq + ":" + battler.id;
        }
        table[key] = battler;
        return key;
    }

    public static Battler Lookup(string key)
    {
        if (string.IsNullOrEmpty(key))
        {
            return null;
        }
        Battler battler;
        if (!table.TryGetValue(key, out battler))
        {
            return null;
        }
        // Recomputing the key also records the battler under its current key, and a mismatch
        // removes the stale entry. For example, if a unit's team changes, its old "p:" key stops
        // matching.
        if (battler == null || KeyOf(battler) != key)
        {
            table.Remove(key);
            return null;
        }
        return battler;
    }
}
