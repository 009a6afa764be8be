/*
 * Rebuilds server drop records as ItemInstance objects and hands them out in one of two ways.
 * GrantNow puts them straight into the bag or warehouse; ApplyToBattleParam stores them in
 * BattleParam.getItems for the result screen. Both run each record through MarkGranted first, so
 * an instanceId already in the set is skipped on either path, while records without one are never
 * deduplicated. The set comes from the constructor and is kept by reference, so Reset also clears
 * the caller's set.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 副本/世界 BOSS 结算掉落的发放。
///
/// 持有已入账 instanceId 集合（同一凭证可能被重复投递，按 instanceId 去重保证只入一次背包/锁库）。
/// </summary>
internal sealed class BattleDropDelivery
{
    /// <summary>已入账 instanceId——重复 instanceId 不再二次入库。</summary>
    private readonly HashSet<string> grantedInstanceIds;

    internal BattleDropDelivery(HashSet<string> grantedInstanceIds)
    {
        this.grantedInstanceIds = grantedInstanceIds;
    }

    /// <summary>战斗开始清集合</summary>
    internal void Reset()
    {
        grantedInstanceIds.Clear();
    }

    /// <summary>把掉落的道具立刻落回主背包/锁库，返回得物描述供战果画面展示。</summary>
    internal List<string> GrantNow(List<BattleClientDropDto> drops)
    {
        List<string> lines = new List<string>();
        foreach (BattleClientDropDto d in drops)
        {
            // The instanceId is marked before BuildItem runs, so a record whose item can't be
            // built still uses up its id, and a later copy is skipped too.
            if (!MarkGranted(d)) continue;
            ItemInstance item = BuildItem(d);
            if (item == null) continue;
            ItemGrant.GrantToBagOrWarehouse(item);
            // The result line shows ×count only when the number is above 1.
            lines.Add(item.num > 1 ? "从残骸中发现了" + item.GetShowName() + "×" + item.num + "！" : "从残骸中发现了" + item.GetShowName() + "！");
        }
        return lines;
    }

    /// <summary>把掉落拼成 "道具ID,数量" 以 "|" 连接的串；跳过空项与数量不为正的项。</summary>
    internal static string BuildDropText(List<BattleClientDropDto> drops)
    {
        if (drops == null || drops.Count == 0) return "";
        List<string> parts = new List<string>();
        foreach (BattleClientDropDto d in drops)
        {
            // Example: drops (a,2), (b,0) and (c,1) give "a,2|c,1"; null entries, empty ids and
            // counts of zero or below are left out.
            if (d == null || string.IsNullOrEmpty(d.itemId) || d.num <= 0) continue;
            parts.Add(d.itemId + "," + d.num);             // "道具ID,数量"
        }
        return string.Join("|", parts);
    }

    /// <summary>把凭证写进 BattleParam.getItems，由结算画面发放。</summary>
    internal void ApplyToBattleParam(List<BattleClientDropDto> drops)
    {
        if (drops == null || drops.Count == 0) return;
        if (BattleParam.getItems == null) BattleParam.getItems = new Dictionary<string, BattleParamGetItem>();
        foreach (BattleClientDropDto d in drops)
        {
            if (!MarkGranted(d)) continue;
            ItemInstance item = BuildItem(d);
            if (item == null) continue;
            // Records with an instanceId are keyed "SERVER:" + instanceId; the rest are keyed
            // "SERVER#" plus the current entry count, so the first such record in an empty
            // dictionary gets "SERVER#0".
            BattleParam.getItems[string.IsNullOrEmpty(d.instanceId) ? "SERVER#" + BattleParam.getItems.Count : "SERVER:" + d.instanceId] = new BattleParamGetItem(item.num, item.affixStar > 0, 0, item.affixStar)
            {
                // 保留原实例词条与 instanceId
                instanceId = item.instanceId,
                dropToken = item.dropToken,
                item = item
            };
        }
    }

    /// <summary>首个即返 true（由调用方入账），同一 instanceId 再来返 false；没有 instanceId 的不去重，返 true。</summary>
    private bool MarkGranted(BattleClientDropDto dto)
    {
        // Null records and empty ids return true without touching the set, so they pass through
        // every time.
        if (dto == null || string.IsNullOrEmpty(dto.instanceId)) return true;
        // HashSet.Add returns false when the id is already there, which turns a repeated delivery
        // into a skip.
        return grantedInstanceIds.Add(dto.instanceId);
    }

    /// <summary>凭证重建道具实例，保留服务器凭证 instanceId；有 star 时带上词条</summary>
    internal static ItemInstance BuildItem(BattleClientDropDto dto)
    {
        if (dto == null || string.IsNullOrEmpty(dto.itemId)) return null;
        ItemData data;
        if (!DataUtil.itemDataDic.TryGetValue(dto.itemId, out data) || data == null)
        {
            Debug.LogWarning("[ServerDrop] unknown item " + dto.itemId);
            return null;
        }
        // A count below 1 is raised to 1, so a record with 0 or a negative count still yields one
        // item.
        ItemInstance item = new ItemInstance(dto.itemId, Mathf.Max(1, dto.num), false, 0, 0);
        item.instanceId = dto.instanceId;
        // Affix id and star are copied only when star is above 0; otherwise the item keeps the
        // defaults the constructor gave it.
        if (dto.star > 0) { item.affixId = dto.affixId; item.affixStar = dto.star; }
        item.dropToken = dto.dropToken;
        return item;
    }
}
