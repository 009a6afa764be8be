/*
 * Lazily loads one JSON region description from Resources and uses it in two ways. IsYierPosition
 * tests whether a map id and a world-map point fall inside any of its rectangles. Ensure builds a
 * matching trigger collider with an AreaConfig encounter table under a world map object for each
 * valid rectangle. Both read the same cached Config, so when the asset is absent every position
 * test returns false and Ensure does nothing.
 */
using System;
using UnityEngine;

// 伊尔地区：大地图上伊尔镇周边的区域遇敌带。区域边界与敌群来自 Resources/TownRegions/YierWorld。
// 区域敌人（Enemy_REGION_*）只能从这块区域里遇到，掉落（YierEquipmentDrops）也只认这块区域里的战斗。
public static class TownRegionWorld
{
    public const string Resource = "TownRegions/YierWorld";
    /// <summary>
    /// Ensure looks for a child with this name under the world map and skips building when it finds
    /// one, so a second call on the same map adds nothing.
    /// </summary>
    const string RootName = "伊尔地区遇敌区";
    static Region region;
    /// <summary>
    /// Set only after a successful load, so a missing asset is looked up again on the next access
    /// instead of being cached as null.
    /// </summary>
    static bool loaded;

    static Region Config
    {
        get
        {
            if (!loaded)
            {
                var asset = Resources.Load<TextAsset>(Resource);
                if (null != asset)
                {
                    region = JsonUtility.FromJson<Region>(asset.text);
                }
                loaded = null != asset;
            }
            return region;
        }
    }

    // 坐标为大地图坐标（地图根在原点，世界坐标即地图坐标），与 BattleParam.locX/locY 相同。
    public static bool IsYierPosition(string locId, Vector2 position)
    {
        var data = Config;
        // The map id must match exactly; an empty id or a different map returns false before any
        // rectangle is tested.
        if (null == data || null == data.areas || string.IsNullOrEmpty(locId) || locId != data.map)
        {
            return false;
        }
        foreach (var area in data.areas)
        {
            // Rectangles are half-open, inclusive on the low edges and exclusive on the high ones:
            // with x=10 and width=5, x=10 is inside and x=15 is not. A zero-width rectangle never
            // matches.
            if (null != area && position.x >= area.x && position.x < area.x + area.width
                && position.y >= area.y && position.y < area.y + area.height)
            {
                return true;
            }
        }
        return false;
    }

    // 在大地图上挂伊尔地区的遇敌区（层 15 AreaZone，触发器 + AreaConfig）；同一张地图只挂一次。
    public static void Ensure(GameObject worldMap)
    {
        var data = Config;
        if (null == worldMap || null == data || null == data.areas || worldMap.transform.Find(RootName) != null)
        {
            return;
        }
        var root = new GameObject(RootName);
        root.transform.SetParent(worldMap.transform, false);
        foreach (var area in data.areas)
        {
            // Rectangles with no area are skipped, so they get no collider.
            if (null == area || area.width <= 0 || area.height <= 0)
            {
                continue;
            }
            var zone = new GameObject(data.name);
            zone.transform.SetParent(root.transform, false);
            zone.layer = 15;
            var box = zone.AddComponent<BoxCollider2D>();
            box.isTrigger = true;
            // The collider offset is the rectangle centre: x=10, y=20, width=4, height=6 gives
            // offset (12,23) and size (4,6).
            box.offset = new Vector2(area.x + area.width * 0.5f, area.y + area.height * 0.5f);
            box.size = new Vector2(area.width, area.height);
            var config = zone.AddComponent<AreaConfig>();
            config.areaName = data.name;
            config.sort = data.sort;
            config.enemyGroupList = new System.Collections.Generic.List<AreaEnemyConfig>();
            // When no groups are configured, the zone is kept with an empty enemy list.
            if (null == data.groups)
            {
                continue;
            }
            foreach (var group in data.groups)
            {
                // A group with an empty id, or one whose prefab can't be found, is logged and left
                // out. Any weight of 0 or less is raised to 1.
                var prefab = null == group || string.IsNullOrEmpty(group.id) ? null : PrefabUtil.GetEnemyGroupObj(group.id);
                if (null == prefab)
                {
                    Debug.LogWarning("[YIER_REGION] 区域敌群缺失：" + (null == group ? "null" : group.id));
                    continue;
                }
                config.enemyGroupList.Add(new AreaEnemyConfig { weight = Mathf.Max(1, group.weight), enemyGroup = prefab });
            }
        }
    }

    [Serializable]
    private sealed class Region
    {
        // 区域所在地图（大地图）、显示名、与地图原有遇敌区比较的优先级、矩形列表与敌群权重。
        public string map;
        public string name;
        public int sort;
        public Area[] areas;
        public Group[] groups;
    }

    [Serializable]
    private sealed class Area
    {
        // 左下角与宽高（地图单位 = 格）
        public float x;
        public float y;
        public float width;
        public float height;
    }

    [Serializable]
    private sealed class Group
    {
        public string id;
        /// <summary>
        /// Ensure clamps weight to at least 1, so values of 0 or less from the JSON still give a
        /// usable weight.
        /// </summary>
        public int weight = 1;
    }
}
