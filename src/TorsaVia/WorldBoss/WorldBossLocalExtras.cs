/*
 * Stands in for the world boss server when playing offline in local test mode, answering a few
 * request ops from static in-memory state and the local save. TryRequest is the entry point: it
 * declines unless local test is active and the game is offline, then dispatches on op to build
 * treasure status, a preview skin inventory, skin equip or unequip receipts, energy status, shadow
 * lists or energy-gain receipts. Inventory seeds two preview cannons into the save and reads skin
 * bindings back from eventDic. Shadows places energy shadows once per scene and refreshes them
 * from the shared energy total and respawn timers; Reset clears all of it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace TorsaVia.WorldBoss
{
    /// <summary>无本地 Server 时模拟世界BOSS的宝藏、试玩皮肤与全服能量请求。</summary>
    public static class WorldBossLocalExtras
    {
        /// <summary>
        /// Shared energy total; op 105 caps it at 100.
        /// </summary>
        private static long energy;
        /// <summary>
        /// Counter used to make each shadow key unique across all maps.
        /// </summary>
        private static int serial;
        /// <summary>
        /// Energy receipts by reqId, so a repeated request gets the same receipt and adds no energy
        /// twice.
        /// </summary>
        private static readonly Dictionary<string, WbEnergyReceipt> energyReceipts = new Dictionary<string, WbEnergyReceipt>();
        /// <summary>
        /// Shadow key mapped to the realtimeSinceStartup time at which that shadow comes back.
        /// </summary>
        private static readonly Dictionary<string, double> respawns = new Dictionary<string, double>();
        private static readonly Dictionary<string, WbSkinReceipt> skinReceipts = new Dictionary<string, WbSkinReceipt>();
        /// <summary>
        /// Scene ids that already have shadows, so each scene is populated once.
        /// </summary>
        private static string[] pointsMap = Array.Empty<string>();
        private static WbEnergyShadow[] points = Array.Empty<WbEnergyShadow>();

        public static void Reset()
        {
            energy = 0;
            serial = 0;
            energyReceipts.Clear();
            respawns.Clear();
            skinReceipts.Clear();
            pointsMap = Array.Empty<string>();
            points = Array.Empty<WbEnergyShadow>();
        }

        static SavePlayer Save => SaveManager.GetSavePlayer();

        static WbSkinInventory Inventory()
        {
            // Without the cannon's data or a non-empty affix pool for its type, the inventory is
            // reported closed and has no skins.
            if (!DataUtil.TryGetItemData("lqc_pao815", out var cannon) || !DataUtil.affixPool.TryGetValue(cannon.itemType, out var affixes) || affixes.Count == 0)
                return new WbSkinInventory { open = 0, cannonItemId = "lqc_pao815" };
            for (var i = 1; i <= 2; i++)
            {
                var id = "local-preview-cannon-" + i;
                // Adds a preview cannon only when its instance id is absent, so repeated calls do
                // not duplicate items.
                if (!Save.items.Any(x => x != null && x.instanceId == id))
                    Save.items.Add(new ItemInstance("lqc_pao815", 1, false, 0, 0) { instanceId = id, affixId = DataUtil.GetRandomAffixId(cannon.itemType), affixStar = 1 });
            }
            var skins = new List<WbSkin>();
            var bindings = new List<WbSkinBinding>();
            for (var i = 1; i <= 2; i++)
            {
                var id = "local-preview-skin-" + i;
                // The eventDic value records the cannon a skin is bound to: 1 or 2 selects
                // local-preview-cannon-1 or -2; any other value, including a missing key read as
                // 0, means unbound.
                var bound = Save.eventDic.TryGetValue(id, out var so) ? so : 0;
                var weapon = bound == 1 || bound == 2 ? "local-preview-cannon-" + bound : "";
                skins.Add(new WbSkin { skinInstanceId = id, itemId = "skin_boss_01", state = weapon.Length > 0 ? 1 : 0, weaponInstanceId = weapon, source = 9 });
                if (weapon.Length > 0) bindings.Add(new WbSkinBinding { weaponInstanceId = weapon, itemId = "lqc_pao815", skinItemId = "skin_boss_01", skinInstanceId = id });
            }
            return new WbSkinInventory { open = 1, cannonItemId = "lqc_pao815", skins = skins.ToArray(), bindings = bindings.ToArray(), cannons = new[] { "local-preview-cannon-1", "local-preview-cannon-2" }, serverTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds() };
        }

        static WbEnergyShadows Shadows()
        {
            var game = GameManager.GetInstance();
            var map = game == null ? "" : game.activeGameSceneId;
            // Populates only when a scene id is set, that scene has no shadows yet and a player
            // exists.
            if (map.Length > 0 && !pointsMap.Contains(map) && game.player != null)
            {
                var floor = game.gameSceneRoot.transform.Find(map);
                var created = new List<WbEnergyShadow>();
                if (floor != null)
                {
                    for (var i = 0; i < 2; i++)
                    {
                        // Candidate spots lie 2 units to the right and left of the player;
                        // FindFree supplies the actual free point.
                        var near = game.player.transform.position + new Vector3(i == 0 ? 2 : -2, 0, 0);
                        if (WorldBossPreludeScene.FindFree(floor, near, out var at))
                        {
                            // Stored in floor-local space and floored to ints, e.g. 3.7 becomes 3
                            // and -0.2 becomes -1.
                            var local = floor.InverseTransformPoint(at);
                            created.Add(new WbEnergyShadow { shadowKey = "999000001:" + ++serial, type = i + 1, mapId = map, x = (int)Math.Floor(local.x), y = (int)Math.Floor(local.y) });
                        }
                    }
                    // The map is recorded only when its floor was found, so a missing floor is
                    // retried on the next call.
                    points = points.Concat(created).ToArray();
                    pointsMap = pointsMap.Concat(new[] { map }).ToArray();
                }
            }
            foreach (var item in points)
            {
                // A shadow whose respawn time has passed gets a fresh key, so requests still
                // carrying the old key no longer match it.
                if (respawns.TryGetValue(item.shadowKey, out var at) && Time.realtimeSinceStartupAsDouble >= at)
                {
                    respawns.Remove(item.shadowKey);
                    item.shadowKey = "999000001:" + ++serial;
                }
                // State 2 when energy is full, 1 while waiting to respawn, 0 when available.
                item.state = energy >= 100 ? 2 : respawns.ContainsKey(item.shadowKey) ? 1 : 0;
                // Remaining seconds rounded up, e.g. 3.2 left reports 4.
                item.respawnIn = item.state == 1 ? (int)Math.Ceiling(respawns[item.shadowKey] - Time.realtimeSinceStartupAsDouble) : 0;
            }
            return new WbEnergyShadows { open = 1, sessionId = 999000001, shadows = points, serverTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds() };
        }

        public static bool TryRequest(int op, JObject request, out object result)
        {
            result = null;
            // Returning false leaves the request to the normal path.
            if (!WorldBossLocalTest.Active || SaveManager.OnlineMode || Save == null) return false;
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var prepared = WorldBossPreludeScene.Model?.Step == WbPreludeStep.Complete;
            if (op == 97)
            {
                var claimed = WorldBossTreasure.HasClaimed(Save, WorldBossPreludeScene.Model?.State);
                result = new WbTreasureStatus { open = 1, claimed = claimed ? 1 : 0, canDig = claimed ? 0 : 1, gridX = 90, gridY = 15, cellCenterX = 90.5f, cellCenterY = 15.5f, mapItemId = "wb_shadow_treasure_map", shovelItemId = "chanzi", rewardItemId = "se_wb_old_laser", rewardNum = 1, costMapNum = 1, costShovelNum = 1, serverTime = now };
                return true;
            }
            if (op == 100) { result = Inventory(); return true; }
            if (op == 101 || op == 102)
            {
                var reqId = (string)request["reqId"]; var skin = (string)request["skinInstanceId"]; var weapon = (string)request["weaponInstanceId"];
                if (skinReceipts.TryGetValue(reqId, out var cached)) { result = cached; return true; }
                var inventory = Inventory();
                if (!inventory.skins.Any(s => s.skinInstanceId == skin)) throw new WbException(1513, "本地试玩皮肤不存在");
                // Equip level is the 1-based position of the weapon in cannons; an unknown weapon
                // gives -1 + 1 = 0, which op 101 rejects, and op 102 always stores 0 to unbind.
                var level = op == 102 ? 0 : Array.IndexOf(inventory.cannons, weapon) + 1;
                if (op == 101 && level <= 0) throw new WbException(1514, "本地试玩815炮不存在");
                // Unbinds any other skin on the same weapon, so a weapon keeps at most one preview
                // skin.
                foreach (var item in inventory.skins) if (item.weaponInstanceId == weapon && item.skinInstanceId != skin) Save.eventDic[item.skinInstanceId] = 0;
                Save.eventDic[skin] = level; SaveManager.Save();
                result = new WbSkinReceipt { ok = true, message = op == 102 ? "试玩皮肤已卸下" : "试玩皮肤已装备" }; skinReceipts[reqId] = (WbSkinReceipt)result; return true;
            }
            if (op == 104)
            {
                result = new WbEnergy { open = prepared ? 1 : 0, stage = 2, sessionId = 999000001, energy = energy, myContribution = energy, fullEnergy = 100, percent = (int)energy, canInvestigate = prepared && energy < 100 ? 1 : 0, bossSummoned = 0, bossId = "local-preview", serverTime = now };
                return true;
            }
            if (op == 106) { var all = Shadows(); all.open = prepared ? 1 : 0; if (!prepared) all.shadows = Array.Empty<WbEnergyShadow>(); result = all; return true; }
            if (op == 105)
            {
                if (!prepared) throw new WbException(1521, "请先完成第一阶段调查");
                var reqId = (string)request["reqId"]; var key = (string)request["shadowKey"];
                if (energyReceipts.TryGetValue(reqId, out var cached)) { result = cached; return true; }
                // Refreshing shadows first applies respawned keys and the full-energy state; only
                // an available shadow with the exact key matches.
                var target = Shadows().shadows.SingleOrDefault(s => s.shadowKey == key && s.state == 0);
                if (target == null) throw new WbException(1524, "试玩残影已消失");
                // Type 1 shadows always give 10; other types give 20 on a win and nothing on a
                // loss.
                var win = (bool)request["win"]; long gain = target.type == 1 ? 10 : win ? 20 : 0;
                // Capped at 100, e.g. 95 plus 20 gives 100; the used key respawns 10 seconds
                // later.
                energy = Math.Min(100, energy + gain); respawns[key] = Time.realtimeSinceStartupAsDouble + 10;
                result = new WbEnergyReceipt { ok = true, gain = gain, energy = energy, fullEnergy = 100, percent = (int)energy, bossSummoned = 0, bossId = "local-preview", serverTime = now, message = energy >= 100 ? "试玩能量已满，可从世界BOSS入口挑战。" : "试玩全服能量 +" + gain }; energyReceipts[reqId] = (WbEnergyReceipt)result; return true;
            }
            // Unhandled ops return false.
            return false;
        }
    }
}
