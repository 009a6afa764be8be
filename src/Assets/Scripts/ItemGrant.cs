/*
 * Routes granted item instances by item type. Tank equipment goes to the save's warehouse list,
 * and everything else goes to the player through ItemUtil. Both paths normalize ammo first and
 * call BattleSettlementRecovery.MarkReceived only after the item is added.
 */
using UnityEngine;

/// <summary>
/// 奖励物品统一入口：战车装备类 → 仓库；其余 → 背包。
/// </summary>
public static class ItemGrant
{
    /// <summary>是否为战车装备。</summary>
    public static bool IsTankEquip(string itemId)
    {
        if(string.IsNullOrEmpty(itemId))
            return false;
        var dic = DataUtil.itemDataDic;
        if(dic == null)
            return false;
        ItemData id;
        // Unknown ids, or a missing item table, count as not tank equipment, so those items go to
        // the bag.
        if(!dic.TryGetValue(itemId, out id) || id == null)
            return false;
        return DataUtil.IsTankItem(id.itemType);
    }

    /// <summary>奖励分发：战车装备 → 仓库；其余 → 玩家背包。</summary>
    public static void GrantToBagOrWarehouse(ItemInstance item)
    {
        if(item == null || string.IsNullOrEmpty(item.id))
            return;
        item.NormalizeAmmo();
        if(IsTankEquip(item.id))
            GrantToWarehouse(item);
        else
        {
            ItemUtil.AddItemInstanceToPlayer(item);
            BattleSettlementRecovery.MarkReceived(item);
        }
    }

    /// <summary>强制入仓。</summary>
    public static void GrantToWarehouse(ItemInstance item)
    {
        if(item == null || string.IsNullOrEmpty(item.id))
            return;
        item.NormalizeAmmo();
        var sp = SaveManager.GetSavePlayer();
        // With no save loaded, the item is dropped with only a warning and is not marked received.
        if(sp == null)
        {
            Debug.LogWarning("[ItemGrant] 无法入仓库：SavePlayer 为空 " + item.id);
            return;
        }
        // OnTujianItem is called before the item enters the warehouse list.
        sp.OnTujianItem(item);
        sp.warehouseList.Add(item);
        BattleSettlementRecovery.MarkReceived(item);
    }
}
