/*
 * Sums damage per source key for the current session in a static dictionary and skips enemy keys
 * that start with "e:". Correct applies signed adjustments that can't push a total below zero.
 * Both snapshots group keys by the number before the first colon: SnapshotAccounts gives rows
 * sorted by account, and SnapshotText gives a delimited string. Reset clears all totals.
 */
using System;
using System.Collections.Generic;
using System.Text;
using TorsaVia.WorldBoss;
using UnityEngine;

/// <summary>
/// 伤害统计：按来源累计本会话战斗伤害，并可按账号汇总成快照。
/// </summary>
public static class BattleDamageTally
{
    /// <summary>本会话战斗伤害，按来源键累计；e:{enemyId} = 敌方，不入账</summary>
    private static readonly Dictionary<string, long> _byWho = new Dictionary<string, long>();

    public static void Add(string who, int dmg)
    {
        // Zero or negative damage and empty keys are ignored, so totals only grow through Add.
        if (dmg <= 0 || string.IsNullOrEmpty(who)) return;
        // 敌方是战斗内临时编号，永不入账
        if (who.Length > 1 && who[0] == 'e' && who[1] == ':') return;
        // TryGetValue leaves cur at 0 for a new key, so the first hit starts the total at dmg.
        long cur; _byWho.TryGetValue(who, out cur); _byWho[who] = cur + dmg;
    }

    public static void Correct(string who, long adjustment)
    {
        if (string.IsNullOrEmpty(who) || who.StartsWith("e:")) return;
        // Example: total 100 and adjustment -150 store 0, not -50. Because of checked, a long
        // overflow throws OverflowException.
        long cur; _byWho.TryGetValue(who, out cur); _byWho[who] = Math.Max(0, checked(cur + adjustment));
    }

    public static WbAccountDamage[] SnapshotAccounts()
    {
        Dictionary<long, long> byAccount = new Dictionary<long, long>();
        foreach (KeyValuePair<string, long> e in _byWho)
        {
            int colon = e.Key.IndexOf(':');
            long id;
            // Example: "12:tank" counts for account 12, while ":x", "abc:x" and "0:x" are skipped,
            // as is any key without a colon.
            if (colon <= 0 || !long.TryParse(e.Key.Substring(0, colon), out id) || id <= 0) continue;
            long c; byAccount.TryGetValue(id, out c); byAccount[id] = checked(c + e.Value);
        }
        List<WbAccountDamage> rows = new List<WbAccountDamage>();
        foreach (KeyValuePair<long, long> item in byAccount)
            rows.Add(new WbAccountDamage { accountId = item.Key, damage = item.Value });
        // Rows are sorted by accountId ascending, so the array order doesn't depend on dictionary
        // order.
        rows.Sort((a, b) => a.accountId.CompareTo(b.accountId));
        return rows.ToArray();
    }

    public static string SnapshotText()
    {
        if (_byWho.Count == 0) return "";
        var byAccount = new Dictionary<long, long>(_byWho.Count);
        foreach (var e in _byWho)
        {
            var colon = e.Key.IndexOf(':');
            // Unlike SnapshotAccounts, this keeps account ids of zero or below as long as they
            // parse.
            if (colon <= 0 || !long.TryParse(e.Key.Substring(0, colon), out var accountId)) continue;
            byAccount.TryGetValue(accountId, out var old);
            byAccount[accountId] = old + e.Value;
        }
        var sb = new StringBuilder(byAccount.Count * 24);
        foreach (var e in byAccount)
        {
            if (sb.Length > 0) sb.Append('\u0002');
            sb.Append(e.Key).Append('\u0001').Append(e.Value);
        }
        return sb.ToString();
    }

    public static void Reset() { _byWho.Clear(); }
}
