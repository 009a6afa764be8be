/*
 * Defines world-boss energy regions, loaded once from a JSON resource and validated before
 * caching. Each region has a spawn cell, the cells it may roam and five hidden cells. After a
 * successful Load, Find, Allows and SelectHidden can rely on every spawn and hidden cell lying
 * inside roam.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace TorsaVia.WorldBoss
{
    [Serializable]
    public sealed class WbEnergyCell
    {
        public int x;
        public int y;
        [JsonIgnore]
        public Vector3 Center => new Vector3(x + 0.5f, y + 0.5f);
        public bool Same(int gridX, int gridY) => x == gridX && y == gridY;
    }

    [Serializable]
    public sealed class WbEnergyRegion
    {
        public string id;
        public string name;
        public string mapId;
        public string kind;
        public string[] members;
        public int respawnSeconds;
        public WbEnergyCell spawn;
        public WbEnergyCell[] roam;
        public WbEnergyCell[] hidden;

        public int[] SelectHidden(int refreshSeed)
        {
            if (hidden == null || hidden.Length != 5) throw new InvalidOperationException("残影隐藏点配置不完整");
            var random = new System.Random(refreshSeed);
            // Picks two distinct indices from five without retrying: the second draw covers only
            // four slots and skips past the first. For example, first 2 and raw second 2 give 3,
            // while raw second 1 stays 1. The same seed always yields the same pair.
            var first = random.Next(hidden.Length);
            var second = random.Next(hidden.Length - 1);
            if (second >= first) second++;
            return new[] { first, second };
        }

        public bool Allows(int x, int y) => roam != null && roam.Any(c => c != null && c.Same(x, y));
    }

    [Serializable]
    public sealed class WorldBossEnergyLayout
    {
        public int schemaVersion;
        public WbEnergyRegion[] regions;
        static WorldBossEnergyLayout cached;

        public static WorldBossEnergyLayout Load()
        {
            // Only a non-null layout is cached, so a missing asset (null) or a failed validation
            // (exception) is tried again on the next call.
            return cached ?? (cached = LoadNow());
        }

        static WorldBossEnergyLayout LoadNow()
        {
            var asset = Resources.Load<TextAsset>("WorldBoss/EnergyRegions");
            if (asset == null) return null;
            var data = JsonConvert.DeserializeObject<WorldBossEnergyLayout>(asset.text);
            // Requires exactly 42 regions with no duplicate ids.
            if (data?.regions == null || data.regions.Length != 42 || data.regions.Select(r => r.id).Distinct().Count() != data.regions.Length)
                throw new InvalidOperationException("残影区域配置不完整");
            // Each region needs a spawn and five distinct hidden cells, all inside roam; Find
            // depends on spawn being non-null.
            foreach (var region in data.regions)
                if (region.spawn == null || region.hidden == null || region.hidden.Length != 5
                    || region.roam == null || !region.Allows(region.spawn.x, region.spawn.y)
                    || region.hidden.Any(c => c == null || !region.Allows(c.x, c.y))
                    || region.hidden.Select(c => c.x + ":" + c.y).Distinct().Count() != 5)
                    throw new InvalidOperationException("残影区域点位无效：" + region.id);
            return data;
        }

        public WbEnergyRegion Find(string mapId, int x, int y)
        {
            var regions = this.regions;
            // Returns the first region on the map whose spawn cell matches, or null.
            return regions == null ? null : regions.FirstOrDefault(r => r.mapId == mapId && r.spawn.Same(x, y));
        }
    }
}
