/*
 * Hands item rewards to callers and files items into the player's bag, tank slots and warehouse.
 * Types that ItemInstance.NeedsInstanceId flags are issued by EquipmentGrantClient, and the
 * server's list reaches the caller only through onGranted; other items are built locally and
 * delivered at once. AddItemInstanceToList then merges counts into existing stacks up to the
 * item's stack limit and refuses an instance ID already in the list. Most methods read and change
 * the save from SaveManager.GetSavePlayer, and item lookups go through DataUtil.itemDataDic, so
 * both must be ready before any call.
 */
using TorsaVia;
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.UIElements;

public class ItemUtil : MonoBehaviour {
    /// <summary>需要实例 ID 的装备只来自服务端签发；其余物品直接交付。</summary>
    public static void GrantEquipment(string src, ItemInstance template, Action<List<ItemInstance>> onGranted, Action onFail = null) {
        if (onGranted == null) return;
        if (template == null) { onFail?.Invoke(); return; }
        if (!ItemInstance.NeedsInstanceId(template.itemType)) {
            onGranted(new List<ItemInstance> { template }); // 道具/车零件：无实例 ID
            return;
        }
        if (EquipmentGrantClient.Supported) {
            EquipmentGrantClient.Grant(src, template.id, Mathf.Max(1, template.num),
                list => { if (list == null || list.Count == 0) { onFail?.Invoke(); } else { onGranted(list); } });
            return;
        }
        Debug.LogWarning("[装备签发] 本区不支持服务端签发（未进区/老服务端？）⇒ 拒绝发放：" + template.id);
        onFail?.Invoke();
    }

    /// <summary>
    /// Any id that IsEquipId rejects, including unknown or empty ids, is delivered locally as one
    /// plain item. Equipment is requested in roll mode with the enemy level and legend factor, and
    /// the result is handled as in GrantEquipment.
    /// </summary>
    public static void GrantLegendEquipment(string src, string itemId, int enemyLevel, int enemyLegend, Action<List<ItemInstance>> onGranted, Action onFail = null) {
        if (onGranted == null) return;
        if (!IsEquipId(itemId)) { onGranted(new List<ItemInstance> { new ItemInstance(itemId, 1) }); return; }
        if (EquipmentGrantClient.Supported) {
            EquipmentGrantClient.Grant(src,
                new List<EquipmentGrantClient.Ask> { new EquipmentGrantClient.Ask(itemId, 1) { mode = "roll", enemyLevel = enemyLevel, enemyLegend = enemyLegend } },
                list => { if (list == null || list.Count == 0) { onFail?.Invoke(); } else { onGranted(list); } });
            return;
        }
        Debug.LogWarning("[装备签发] 本区不支持服务端签发（未进区/老服务端？）⇒ 拒绝发放：" + itemId);
        onFail?.Invoke();
    }

    public static void GrantAffixEquipment(string src, string itemId, string affixId, int enemyLevel, int enemyLegend, Action<List<ItemInstance>> onGranted, Action onFail = null) {
        if (onGranted == null) return;
        // An empty or null affixId falls back to the roll-mode grant instead of asking for a fixed
        // affix.
        if (string.IsNullOrEmpty(affixId)) { GrantLegendEquipment(src, itemId, enemyLevel, enemyLegend, onGranted, onFail); return; }
        if (!IsEquipId(itemId)) { onGranted(new List<ItemInstance> { new ItemInstance(itemId, 1) }); return; }
        if (EquipmentGrantClient.Supported) {
            EquipmentGrantClient.Grant(src,
                new List<EquipmentGrantClient.Ask> { new EquipmentGrantClient.Ask(itemId, 1) { mode = "affix", affixId = affixId, enemyLevel = enemyLevel, enemyLegend = enemyLegend } },
                list => { if (list == null || list.Count == 0) { onFail?.Invoke(); } else { onGranted(list); } });
            return;
        }
        Debug.LogWarning("[装备签发] 本区不支持服务端签发（未进区/老服务端？）⇒ 拒绝发放：" + itemId);
        onFail?.Invoke();
    }

    public static void GrantDesignEquipment(string src, string itemId, string affixId, int affixStar, Action<List<ItemInstance>> onGranted, Action onFail = null) {
        if (onGranted == null) return;
        if (!IsEquipId(itemId)) { onGranted(new List<ItemInstance> { new ItemInstance(itemId, 1) }); return; }
        if (EquipmentGrantClient.Supported) {
            // A null affixId is sent as an empty string, and the requested affix star goes to the
            // server with design mode.
            EquipmentGrantClient.Grant(src,
                new List<EquipmentGrantClient.Ask> { new EquipmentGrantClient.Ask(itemId, 1) { mode = "design", affixId = affixId ?? "", affixStar = affixStar } },
                list => { if (list == null || list.Count == 0) { onFail?.Invoke(); } else { onGranted(list); } });
            return;
        }
        Debug.LogWarning("[装备签发] 本区不支持服务端签发（未进区/老服务端？）⇒ 拒绝发放：" + itemId);
        onFail?.Invoke();
    }

    /// <summary>
    /// Equipment drops always ask for one piece and ignore num; isLegend picks the roll-mode grant
    /// over the plain one, and other items arrive locally with the full num.
    /// </summary>
    public static void GrantBattleDropItem(string src, string itemId, int num, bool isLegend, int enemyLevel, int enemyLegend, Action<List<ItemInstance>> onGranted, Action onFail = null) {
        if (onGranted == null) return;
        if (IsEquipId(itemId)) {
            if (isLegend) { GrantLegendEquipment(src, itemId, enemyLevel, enemyLegend, onGranted, onFail); }
            else { GrantEquipment(src, new ItemInstance(itemId, 1), onGranted, onFail); }
        } else { onGranted(new List<ItemInstance> { new ItemInstance(itemId, num) }); }
    }

    internal static bool CanEquipWithoutSplitting(ItemInstance item) {
        // Splitting is allowed offline, for single pieces and for types without instance IDs. Only
        // an online equipment stack with num above 1, such as num 3, shows the tip and returns
        // false.
        if (!SaveManager.OnlineMode || item.num <= 1 || !ItemInstance.NeedsInstanceId(item.itemType)) return true;
        TorsaVia.HotfixBridge.Tip("这件旧装备需要先核对编号，暂时不能拆开装备。");
        return false;
    }

    internal static bool IsEquipId(string itemId) {
        // False for null or empty ids, for ids missing from the item table and for entries whose
        // data is null.
        return !string.IsNullOrEmpty(itemId) && DataUtil.itemDataDic.TryGetValue(itemId, out var d) && d != null && ItemInstance.NeedsInstanceId(d.itemType);
    }

    /// <summary>清单里【整组】是否已含 item 这一件（instanceId 撞号）——装备必有唯一 instanceId。</summary>
    internal static bool AlreadyHasInstanceId(List<ItemInstance> list, ItemInstance item) {
        if (list == null || item == null) return false;
        string id = item.instanceId;
        if (string.IsNullOrEmpty(id)) return false; // 纯外观槽（衰减装甲/零件）位置即一种，不做身份约束
        for (int i = 0; i < list.Count; i++) {
            var x = list[i];
            // The item's own reference is skipped, so checking an item that already sits in the
            // list does not match itself; IDs compare ordinally.
            if (x != null && !ReferenceEquals(x, item) && string.Equals(x.instanceId, id, System.StringComparison.Ordinal)) return true;
        }
        return false;
    }

    /// <summary>
    /// Returns the same list it was given after changing it in place. The caller's object has num
    /// reset to 1 before stacking, even when its whole count ends up merged into an existing stack.
    /// </summary>
    public static List<ItemInstance> AddItemInstanceToList(List<ItemInstance> input, ItemInstance itemInstance) {
        string itemId = itemInstance.id;
        ItemType itemType = itemInstance.itemType;
        int num = itemInstance.num;
        // Only equipment is checked here, and a rejected item leaves the list unchanged.
        if (ItemInstance.NeedsInstanceId(itemType) && AlreadyHasInstanceId(input, itemInstance)) {
            Debug.LogWarning("[装备ID] 拒绝把重复 instanceId 再放入容器：" + itemInstance.instanceId + "（id=" + itemId + "）");
            return input;
        }
        itemInstance.num = 1;
        int maxStack = DataUtil.itemDataDic[itemId].stack;
        if (maxStack > 1) {
            foreach (ItemInstance item in input) {
                // Only the first matching stack with room is topped up, since both branches break.
                // For example, with stack limit 10, an existing stack of 7 and an incoming 5, add
                // is 3, the stack becomes 10 and 2 remain; with an incoming 2, the stack becomes 9
                // and nothing remains.
                if (itemId.Equals(item.id) && item.num < maxStack) {
                    int add = maxStack - item.num;
                    if (add <= num) { 
                        item.num += add;
                        num -= add;
                        break;
                    } else {
                        item.num += num;
                        num = 0;
                        break;
                    }
                }
            }
            // The remaining count becomes new entries of at most maxStack each, so 25 with limit
            // 10 gives entries of 10, 10 and 5. Equipment is added as the passed object itself,
            // cut to one piece.
            while (num > 0) {
                ItemInstance copy = itemInstance;
                if (ItemInstance.NeedsInstanceId(itemType) && num > 1) {
                    // 多件入包必须各自持有 instanceId；同一实例复制会让服务端校验和升级状态失效。
                    Debug.LogWarning("[装备ID] AddItemInstanceToList 收到带 instanceId 的装备批量数量=" + num + "，拒绝复制同一 ID；调用方必须逐件使用服务端签发对象");
                    num = 1;
                } else if (!ItemInstance.NeedsInstanceId(itemType)) copy = itemInstance.Copy(); // 道具/车零件：无实例 ID，复制即可
                if (num <= maxStack) { 
                    copy.num = num;
                    input.Add(copy);
                    num -= num;
                } else {
                    copy.num = maxStack;
                    input.Add(copy);
                    num -= maxStack;
                } 
            }
        } else {
            // With a stack limit of 1 or less, each piece is its own entry with num 1. Equipment
            // stops after the first piece, which is the passed object itself, while other items
            // are copied each time.
            for (int i = 0; i < num; i++) {
                if (ItemInstance.NeedsInstanceId(itemType) && i > 0) {
                    Debug.LogWarning("[装备ID] AddItemInstanceToList 收到带 instanceId 的装备批量数量=" + num + "，跳过重复 ID 副本；调用方必须逐件使用服务端签发对象");
                    break;
                }
                ItemInstance toAdd = (i == 0 && ItemInstance.NeedsInstanceId(itemType)) ? itemInstance : itemInstance.Copy();
                toAdd.num = 1;
                input.Add(toAdd);
            }
        }
        return input;
    }

    /// <summary>
    /// A protected tower-mission item is dropped when the player already holds one with the same
    /// id. The item is recorded with OnTujianItem before the add, even if AddItemInstanceToList
    /// then refuses a duplicate instance ID.
    /// </summary>
    public static void AddItemInstanceToPlayer(ItemInstance itemInstance) {
        if (GuanghuanTowerMission.IsProtectedItem(itemInstance.id)
            && SaveManager.GetSavePlayer().items.Exists(it => it != null && it.id == itemInstance.id)) {
            return;
        }
        SaveManager.GetSavePlayer().OnTujianItem(itemInstance);
        AddItemInstanceToList(SaveManager.GetSavePlayer().items, itemInstance);
    }

    public static void AddItemInstanceToTankAmmo(TankStat tankStat, ItemInstance itemInstance) {
        AddItemInstanceToList(tankStat.ammos, itemInstance);
    }

    internal static void RemoveItemFromPlayer(ItemInstance item, int returnNum) {
        RemoveItemFromList(SaveManager.GetSavePlayer().items, item, returnNum);
    }

    public static List<ItemInstance> RemoveItemFromList(List<ItemInstance> list, ItemInstance item, int returnNum) {
        // 光环塔任务书守卫：作为兜底，任何途径的回收都挡住任务书（WarehousePage 删除等）
        if (item != null && GuanghuanTowerMission.IsProtectedItem(item.id)) return list;
        ItemData itemData = DataUtil.itemDataDic[item.id];
        // The item must be in the list. The entry's num drops by returnNum and the entry is
        // removed at zero or below, so num 5 with returnNum 5 removes it from the list.
        ItemInstance newData = list.Find(o => o == item);
        newData.num -= returnNum;
        if (newData.num <= 0) {
            list.Remove(newData);
        }
        return list;
    }

    /// <summary>
    /// Both checks depend on the declaration order of ItemType: human types run up to HumanJewelry,
    /// and tank types run from TankArmor through TankAmmo inclusive.
    /// </summary>
    public static bool IsHumanItem(ItemType itemType) {
        return itemType <= ItemType.HumanJewelry;
    }

    public static bool IsTankItem(ItemType itemType) {
        return ItemType.TankArmor <= itemType && itemType <= ItemType.TankAmmo;
    }

    /// <summary>
    /// The item is recorded with OnTujianItem before the capacity test, so a false return still
    /// records it. ignoreLimit skips the itemMax limit, and the item is appended without stacking.
    /// </summary>
    internal static bool AddItemInstanceToTankId(ItemInstance itemcopy, string id, bool ignoreLimit = false) {
        SaveManager.GetSavePlayer().OnTujianItem(itemcopy);
        TankStat tankStat = SaveManager.GetSavePlayer().GetTankStatById(id);
        if (!ignoreLimit && tankStat.items.Count >= tankStat.itemMax) return false;
        tankStat.items.Add(itemcopy); 
        return true;
    }

    /// <summary>
    /// Builds the weapon locally with an affix star rolled from the enemy level and legend factor,
    /// 99 and 3 by default, then adds it through AddItemInstanceToPlayer.
    /// </summary>
    internal static void AddHumanWeapon(string affixId, string weapongId, int enemyLevel = 99, int enemyLegend = 3) {
        var itemInstance = new ItemInstance(weapongId, 1);
        itemInstance.affixId = affixId;
        itemInstance.affixStar = DataUtil.GetRandomAffixStar(enemyLevel, enemyLegend);
        AddItemInstanceToPlayer(itemInstance);
    }

    /// <summary>
    /// Appends straight to the warehouse list, bypassing stacking, the duplicate-ID check and
    /// OnTujianItem.
    /// </summary>
    internal static void AddTankEquipToWareHouse(string itemId, string affixId, int enemyLevel = 99, int enemyLegend = 3) {
        var itemInstance = new ItemInstance(itemId, 1);
        itemInstance.affixId = affixId;
        itemInstance.affixStar = DataUtil.GetRandomAffixStar(enemyLevel, enemyLegend);
        SaveManager.GetSavePlayer().warehouseList.Add(itemInstance);
    }

    internal static void AddHumanEquip(string affixId, string weapongId, int enemyLevel = 99, int enemyLegend = 3) {
        var itemInstance = new ItemInstance(weapongId, 1);
        itemInstance.affixId = affixId;
        itemInstance.affixStar = DataUtil.GetRandomAffixStar(enemyLevel, enemyLegend);
        AddItemInstanceToPlayer(itemInstance);
    }

    /// <summary>
    /// Adds six fixed pieces that share affixId; each piece rolls its own affix star, so stars can
    /// differ within the suit.
    /// </summary>
    internal static void AddHumanFangjuOneSuit(string affixId, int enemyLevel = 99, int enemyLegend = 3) {
        AddItemInstanceToPlayer(new ItemInstance("eb_0002", 1) {
            affixId = affixId,
            affixStar = DataUtil.GetRandomAffixStar(enemyLevel, enemyLegend)
        });
        AddItemInstanceToPlayer(new ItemInstance("ec_0002", 1) {
            affixId = affixId,
            affixStar = DataUtil.GetRandomAffixStar(enemyLevel, enemyLegend)
        });
        AddItemInstanceToPlayer(new ItemInstance("ed_0002", 1) {
            affixId = affixId,
            affixStar = DataUtil.GetRandomAffixStar(enemyLevel, enemyLegend)
        });
        AddItemInstanceToPlayer(new ItemInstance("ee_0002", 1) {
            affixId = affixId,
            affixStar = DataUtil.GetRandomAffixStar(enemyLevel, enemyLegend)
        });
        AddItemInstanceToPlayer(new ItemInstance("ef_0002", 1) {
            affixId = affixId,
            affixStar = DataUtil.GetRandomAffixStar(enemyLevel, enemyLegend)
        });
        AddItemInstanceToPlayer(new ItemInstance("eg_0002", 1) {
            affixId = affixId,
            affixStar = DataUtil.GetRandomAffixStar(enemyLevel, enemyLegend)
        });
    }

    /// <summary>
    /// Issues the item under the source event. Tank items from the grant go straight to the
    /// warehouse list, others go through AddItemInstanceToPlayer, and a failure shows a network
    /// tip.
    /// </summary>
    internal static void AddItem(string id) {
        ItemData itemData = DataUtil.itemDataDic[id];
        GrantEquipment("event", new ItemInstance(id, 1),
            list => {
                if (DataUtil.IsTankItem(itemData.itemType)) {
                    foreach (var item in list) SaveManager.GetSavePlayer().warehouseList.Add(item);
                } else {
                    foreach (var item in list) AddItemInstanceToPlayer(item);
                }
            },
            () => TorsaVia.HotfixBridge.Tip("网络异常，未能取得物品，请稍后再试"));
    }
}
