/*
 * Builds an area's enemy roster from its AreaEnemyConfig entries, each pointing at a group prefab
 * whose EnemyGroupConfig holds a youdiEnemyId. GetEnemyListPage drops entries hidden by a save
 * event stage, keeps one entry per youdiEnemyId and slices the result into pages.
 * ChooseLureGroupId gathers the entries for one youdiEnemyId and hands them to GetRandomByWeight,
 * which applies the same hide rule before a weighted draw.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 区域配置组件
/// </summary>
public class AreaConfig : MonoBehaviour {
    /// <summary>
    /// 区域名称
    /// </summary>
    public string areaName;
    /// <summary>
    /// 小地图顺序
    /// </summary>
    public int sort;
    /// <summary>
    /// 敌人组列表
    /// </summary>
    public List<AreaEnemyConfig> enemyGroupList;

    /// <summary>
    /// 获取敌人显示信息
    /// </summary>
    /// <param name="pageNum">页码 0开始</param>
    /// <param name="pageCount">每页数量</param>
    /// <returns>敌人列表，总页数，总数量</returns>
    internal (List<EnemyListItem>, int, int) GetEnemyListPage(int pageNum, int pageCount) {
        // A null or empty list returns an empty page with zero pages and zero total, not null.
        if(enemyGroupList == null || enemyGroupList.Count == 0) {
            return (new List<EnemyListItem>(), 0, 0);
        }
        List<EnemyListItem> list = new List<EnemyListItem>();
        HashSet<string> dedup = new HashSet<string>(System.StringComparer.Ordinal);
        // Fetched once for the loop; if it is null, the conditional access below yields a null
        // stage, which never equals hideEventValue, so no entry is hidden.
        SavePlayer savePlayer = SaveManager.GetSavePlayer();
        foreach (AreaEnemyConfig areaEnemyConfig in enemyGroupList) {
            if (areaEnemyConfig == null || areaEnemyConfig.enemyGroup == null) {
                continue;
            }
            if (!string.IsNullOrEmpty(areaEnemyConfig.hideEventId)) {
                int? stat = savePlayer?.GetEventStat(areaEnemyConfig.hideEventId);
                // An entry is skipped only when its event is exactly at hideEventValue; any other
                // stage keeps it listed.
                if (stat == areaEnemyConfig.hideEventValue) {
                    continue;
                }
            }
            EnemyGroupConfig enemyGroupConfig = areaEnemyConfig.enemyGroup.GetComponent<EnemyGroupConfig>();
            if (enemyGroupConfig == null || string.IsNullOrEmpty(enemyGroupConfig.youdiEnemyId)) {
                continue;
            }
            // HashSet.Add returns false for an id already seen, so only the first entry per
            // youdiEnemyId is listed, in list order.
            if (dedup.Add(enemyGroupConfig.youdiEnemyId)) {
                list.Add(new EnemyListItem(enemyGroupConfig));
            }
        }
        // Example: 7 enemies, pageCount 3, pageNum 2 gives start 6 and end min(7, 9) = 7, so one
        // item; a page past the end has start >= end and comes back empty.
        int start = pageNum * pageCount;
        int end = Mathf.Min(list.Count, (pageNum + 1) * pageCount);
        List<EnemyListItem> resList = new List<EnemyListItem>();
        for(int i = start; i < end; i++) {
            resList.Add(list[i]);
        }
        // Rounds up: 7 enemies at 3 per page gives ceil(2.33) = 3 pages.
        int totalPageNum = (int) System.Math.Ceiling((float)list.Count / (float)pageCount);
        return (resList, totalPageNum, list.Count);
    }

    /// <summary>
    /// 按诱敌物品名随机选一个敌人组。
    /// 与 GetEnemyListPage 同一过滤口径：跳过 enemyGroup 为空 / 引用脚本里
    /// youdiEnemyId 为空 / hideEventId 命中 hideEventValue 的条目。
    /// </summary>
    /// <param name="enemyId">引用脚本(EnemyGroupConfig)里的 youdiEnemyId，如 pink_cash</param>
    /// <returns>被选中组的 GameObject.name；未匹配返回 null</returns>
    internal string ChooseLureGroupId(string enemyId) {
        if (enemyGroupList == null || string.IsNullOrEmpty(enemyId)) {
            return null;
        }
        // Every entry with a matching youdiEnemyId goes into the pool with its own weight, so
        // duplicates raise that group's chance.
        List<AreaEnemyConfig> pool = new List<AreaEnemyConfig>();
        foreach (AreaEnemyConfig item in enemyGroupList) {
            if (item == null || item.enemyGroup == null) {
                continue;
            }
            EnemyGroupConfig cfg = item.enemyGroup.GetComponent<EnemyGroupConfig>();
            if (cfg != null && cfg.youdiEnemyId == enemyId) {
                pool.Add(item);
            }
        }
        AreaEnemyConfig hit = AreaEnemyConfig.GetRandomByWeight(pool); // 已处理 hideEventId 判定 + 空候选兜底
        // The prefab's GameObject name, or null when the pool was empty or every candidate was
        // hidden.
        return hit?.enemyGroup.name;
    }
}

/// <summary>
/// 区域敌人配置
/// </summary>
[System.Serializable]
public class AreaEnemyConfig {
    /// <summary>
    /// 权重——未填写默认1
    /// </summary>
    public int weight = 1;
    /// <summary>
    /// 敌人组Prefab
    /// </summary>
    public GameObject enemyGroup;
    /// <summary>
    /// 隐藏需要的事件Id
    /// </summary>
    public string hideEventId;
    /// <summary>
    /// 隐藏需要的阶段
    /// </summary>
    public int hideEventValue;

    /// <summary>
    /// 根据权重随机配置
    /// </summary>
    /// <param name="enemyGroupList">配置列表</param>
    /// <returns>1个配置</returns>
    internal static AreaEnemyConfig GetRandomByWeight(List<AreaEnemyConfig> enemyGroupList) {
        if (enemyGroupList == null || enemyGroupList.Count == 0) {
            return null;
        }

        // Keeps entries with no hide event or whose stage differs from hideEventValue, the same
        // rule GetEnemyListPage uses.
        List<AreaEnemyConfig> validEnemyGroupList = new List<AreaEnemyConfig>();
        foreach (AreaEnemyConfig areaEnemyConfig in enemyGroupList) {
            if (!string.IsNullOrEmpty(areaEnemyConfig.hideEventId)) {
                if (SaveManager.GetSavePlayer().GetEventStat(areaEnemyConfig.hideEventId) != areaEnemyConfig.hideEventValue) {
                    validEnemyGroupList.Add(areaEnemyConfig);
                }
            } else {
                validEnemyGroupList.Add(areaEnemyConfig);
            }
        }

        if(validEnemyGroupList.Count == 0) {
            return null;
        }

        int maxWeightSum = 0;
        foreach (AreaEnemyConfig areaEnemyConfig in validEnemyGroupList) {
            maxWeightSum += areaEnemyConfig.weight;
        }
        // Integer Random.Range excludes its maximum, so val runs 1..sum; with weights 3 and 1, val
        // 1-3 picks the first entry and 4 picks the second.
        int val = UnityEngine.Random.Range(0, maxWeightSum) + 1;
        foreach (AreaEnemyConfig areaEnemyConfig in validEnemyGroupList) {
            val -= areaEnemyConfig.weight;
            if (val <= 0) {
                return areaEnemyConfig;
            }
        }
        // Reached when no entry brings val to zero or below, for example when all weights are
        // zero; the first valid entry is returned then.
        return validEnemyGroupList[0];
    }
}
