/*
 * Applies a confirmed upgrade receipt to the local save. It first checks that every material is
 * still in some store and that enough stones are held. It then removes the materials, takes stones
 * from the stores in order, copies the receipt's values into the save and the item, and saves both
 * locally and to the cloud. Both checks run before any change, so a false result leaves the save
 * untouched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorsaVia;

// 吞噬强化回执落地（EquipmentDevourOnline.UpgradeAsync 核对回执后调用）。
internal static partial class EquipmentDevourOnline {
    // 扣掉材料和本级所需强化石，写入回执里的金币/传说因子/修订号，更新装备的强化等级与成长记录，
    // 同步钱包后立即存档上云。本地对不上（材料已不在、强化石不够）返回 false，由调用方按「结果待同步」处理。
    private static bool Apply(SavePlayer save, ItemInstance main, IReadOnlyCollection<ItemInstance> materials, Receipt receipt) {
        // Null stores are dropped so that the Contains calls and enumeration below never touch a
        // null store.
        var stores = EquipmentDevourRules.Stores(save).Where(store => store != null).ToList();
        if (materials.Any(material => !stores.Any(store => store.Contains(material)))) {
            return false;
        }
        // The price is looked up for level receipt.before + 1, the step being paid for. The held
        // stones are summed as long values.
        var stones = EquipmentDevourRules.Cost(receipt.before + 1).Stones;
        if (stores.SelectMany(store => store).Where(item => item?.id == StoneId && item.num > 0).Sum(item => (long)item.num) < stones) {
            return false;
        }
        foreach (var material in materials) {
            stores.First(store => store.Contains(material)).Remove(material);
        }
        var left = stones;
        foreach (var store in stores) {
            // Stones are taken in store order. For example, needing 5 stones with stacks of 3 and
            // 4 empties and removes the first stack and leaves 2 in the second. The i-- after
            // RemoveAt keeps the next item from being skipped.
            for (var i = 0; i < store.Count && left > 0; i++) {
                var item = store[i];
                if (item?.id != StoneId || item.num <= 0) {
                    continue;
                }
                var used = Math.Min(left, item.num);
                item.num -= used;
                left -= used;
                if (item.num <= 0) {
                    store.RemoveAt(i--);
                }
            }
        }
        // These values are overwritten with the receipt's numbers rather than adjusted from the
        // current ones.
        save.gold = receipt.gold;
        save.legend = receipt.legend;
        save.eventDic = save.eventDic ?? new Dictionary<string, int>();
        save.eventDic[RevisionKey] = receipt.revision;
        main.devourLevel = receipt.after;
        main.devourSteps = receipt.steps;
        state.stones = receipt.stones;
        state.diamonds = receipt.diamonds;
        // The local save is written before the cloud push.
        SaveManager.Save();
        CloudSaveManager.PushCheckpointNow();
        return true;
    }
}
