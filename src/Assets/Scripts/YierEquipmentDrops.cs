using System;
using UnityEngine;

// Yier-only equipment drop: a configured enemy kill carries the item(s) as ordinary battle reward.
public static class YierEquipmentDrops
{
    private static Pool pool;

    /// <summary>
    /// Loaded lazily once. If the asset is missing, pool stays null and the load is retried on
    /// every access. Every query then reports no drop.
    /// </summary>
    private static Pool Config
    {
        get
        {
            if (null == pool)
            {
                var asset = Resources.Load<TextAsset>("TownRegions/YierEquipmentDrops");
                if (null != asset)
                {
                    pool = JsonUtility.FromJson<Pool>(asset.text);
                }
            }
            return pool;
        }
    }

    // Only exact configured enemy ids are eligible.
    internal static bool AppliesTo(EnemyConfig enemy)
    {
        var data = Config;
        return null != enemy && null != data && null != data.enemyIds
            && Array.IndexOf(data.enemyIds, enemy.id) >= 0;
    }

    /// <summary>
    /// The rage guaranteed item counts as exclusive even when it is not listed in itemIds.
    /// </summary>
    internal static bool IsExclusiveItem(string id)
    {
        var data = Config;
        return !string.IsNullOrEmpty(id) && null != data
            && (id == data.rageGuaranteedItemId || null != data.itemIds && Array.IndexOf(data.itemIds, id) >= 0);
    }

    internal static bool IsBattleInYier
    {
        get { return TownRegionWorld.IsYierPosition(BattleParam.locId, new Vector2(BattleParam.locX, BattleParam.locY)); }
    }

    // Rolls the drop. Returns the granted item ids, or null for a miss.
    internal static string[] Roll(EnemyConfig enemy)
    {
        var data = Config;
        if (!IsBattleInYier || BattleRules.NoDrop || null == enemy || null == data || null == data.enemyIds
            || null == data.itemIds || data.itemIds.Length == 0 || Array.IndexOf(data.enemyIds, enemy.id) < 0)
        {
            return null;
        }
        // The rage enemy gets the guaranteed item plus one shared-pool item. With no guaranteed id
        // configured, it never drops anything.
        var rage = enemy.id == data.rageEnemyId;
        if (rage && string.IsNullOrEmpty(data.rageGuaranteedItemId))
        {
            return null;
        }
        // A non-rage enemy with its own pool must own an equal slice of the shared pool.
        var activeItemIds = data.itemIds;
        if (!rage && null != data.enemyPools)
        {
            activeItemIds = null;
            foreach (var candidate in data.enemyPools)
            {
                if (null != candidate && candidate.enemyId == enemy.id)
                {
                    activeItemIds = candidate.itemIds;
                    break;
                }
            }
            // The shared pool length must divide evenly by the enemy's pool length, or there is no
            // drop. For example, 12 shared items and 4 own items means each own item covers 3
            // slots.
            if (null == activeItemIds || activeItemIds.Length == 0 || data.itemIds.Length % activeItemIds.Length != 0)
            {
                return null;
            }
        }
        // The rate is clamped to [0,1], so a rate of 0 or less never drops.
        var rate = Mathf.Clamp01(rage ? data.rageRate : data.rate);
        if (UnityEngine.Random.Range(0f, 1f) >= rate)
        {
            return null;
        }
        // One uniform index drives both grants.
        var slot = UnityEngine.Random.Range(0, data.itemIds.Length);
        // The slot is mapped proportionally with integer division. With 12 shared and 4 own items,
        // slot 7 gives 7 × 4 / 12 = 2.
        var chosenIndex = slot * activeItemIds.Length / data.itemIds.Length;
        var result = rage ? new[] { data.rageGuaranteedItemId, data.itemIds[slot] } : new[] { activeItemIds[chosenIndex] };
        // Granting is all-or-nothing: one missing or blocked id cancels the whole roll.
        foreach (var chosen in result)
        {
            // Every granted item must exist and not be blocked; otherwise there is no drop.
            if (!DataUtil.TryGetItemData(chosen, out var configured) || null == configured
                || ServerBattleDropClient.BlockLocalEquipment(chosen))
            {
                return null;
            }
        }
        return result;
    }

    // Folds the drop into the BattleParamGetItem map the battle victory turns into loot.
    internal static void AddDrop(EnemyConfig enemy, bool dungeonLoot, int starLegend)
    {
        var chosenItems = Roll(enemy);
        if (null == chosenItems)
        {
            return;
        }
        foreach (var itemId in chosenItems)
        {
            // A repeated id adds 1 to the count, and isLegend is ORed so a true value is never
            // cleared. Level and star come only from the first entry.
            if (BattleParam.getItems.TryGetValue(itemId, out var existing))
            {
                existing.num++;
                existing.isLegend |= dungeonLoot;
            }
            else
            {
                BattleParam.getItems.Add(itemId, new BattleParamGetItem(1, dungeonLoot, enemy.level, starLegend));
            }
        }
    }

    [Serializable]
    private sealed class Pool
    {
        // Exact enemy ids that share the equipment pool plus the Rage-only item and drop rates.
        public string[] enemyIds;
        public string[] itemIds;
        public float rate;
        public string doubleDropEnemyId;
        public string rageEnemyId;
        public float rageRate;
        public string rageGuaranteedItemId;
        public EnemyPool[] enemyPools;
    }

    [Serializable]
    private sealed class EnemyPool
    {
        public string enemyId;
        public string[] itemIds;
    }
}
