// Part of the game-server stand-in: world-boss skins (WorldBossOnlineApi.Skins/Equip/Unequip/VehicleSkins/SkinLottery).
// 815 nuclear skins (skin_boss_01, from chests and rank rewards) bound to lqc_pao815 cannons of the account's archive:
// 100 {} -> WbSkinInventory{open 1, cannonItemId, skins[{skinInstanceId, itemId, weaponInstanceId, state 1 bound | 0,
//     source}], cannons[instanceId], bindings[{weaponInstanceId, itemId, skinInstanceId, skinItemId}], serverTime}
// 101 {reqId, skin, weapon} -> WbSkinReceipt{ok, replay, binding, replacedSkinInstanceId, unequipped[], message}: one skin
//     per cannon (a skin already on the cannon is taken off); 102 {reqId, skin} -> the same receipt, skin taken off.
// Vehicle skins (zone 1: WorldBossVehicleSkins.Enabled), op 151 with {action, reqId, skinId, tankId, materialId,
// mergePolicyVersion} -> WbVehicleSkins{version 1, ownerZone, ok, testOnly false, replay, message, effectChoicesAvailable,
// mergePolicyVersion, mergeChanceByStars[6][6], skins[{id, family, theme, tankId, star, ownerAccountId}], tanks[{tankId,
// chassis, family}] (the archive's tanks of a skin family), merge{success, chancePercent, beforeStar, afterStar, keepId,
// materialId}}; action query | equip (one skin per tank) | unequip | merge (main = higher star, material must be
// unequipped and is used up; another policy version is 1593) | choice (uses a wb_effect_choice for the HU光爆 skin) |
// trial (test zone only: refused here).
// Op 151 with {pool, action lottery-query|lottery-draw, reqId, count 1|10, pay 0|1, policyVersion} -> WbSkinLotteryState
// {version 1, ownerZone, ownerAccountId, pool, reqId, ok, enabled, replay, freeLeft (1 a day), price1 35, price10 315,
// pityDiamond 1980, paidSinceTop, costDiamond, diamond (balance after), policyVersion, baseTopPercent, publicity,
// results[{tier top|grand|normal, name, skinId, family, itemId, charge, num, gold, legend, diamond, guaranteed}],
// inventory}; pools crimson|thunder|desert; top = the pool's skin, grand = HU光爆; the paid draw that brings the paid
// total since the last top to 1980 is a top and costs only the rest (so ten draws cost 315 or less); skins go to the
// warehouse, other prizes by one mail; another policy version is 1592 (nothing charged); not enough diamonds 1322.
// Push 9411 WbVehicleBattleRights{version 1, zoneId, recipient, roomId, skins} to every member of a team battle room
// when it opens (op 29) or a member joins: the equipped vehicle skins of all its members.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ProgramServer
{
    partial class GameServer
    {
        const string MergePolicy = "mp-1", LotteryPolicy = "lp-1";
        const int LotteryPrice1 = 35, LotteryPrice10 = 315, LotteryPity = 1980;
        static readonly string[] LotteryPools = { "crimson", "thunder", "desert" };
        static readonly int[][] MergeChances =
        {
            new[] { 100, 48, 20, 8, 3, 1 }, new[] { 48, 100, 40, 16, 6, 2 }, new[] { 20, 40, 100, 32, 12, 4 },
            new[] { 8, 16, 32, 100, 24, 8 }, new[] { 3, 6, 12, 24, 100, 16 }, new[] { 1, 2, 4, 8, 16, 100 }
        };
        /// <summary>Normal prizes of a lottery draw (weights out of what is left after top 1.5% and grand 0.5%).</summary>
        static readonly (string id, string name, long num, int weight)[] LotteryPrizes =
        {
            ("gold", "金币×5000", 5000, 40), ("legend", "因子×100", 100, 25), ("diamond", "钻石×10", 10, 8), (StoneId, "破限石×1", 1, 27)
        };
        const double LotteryTopPercent = 1.5, LotteryGrandPercent = 0.5;

        void RegisterWorldBossSkinOps()
        {
            m_Ops[100] = (s, d) => WbGuard(s, () => Reply.Ok(WbSkinInventory(s.Account)), false);
            m_Ops[101] = (s, d) => WbGuard(s, () => WbBindSkin(s.Account, d, true));
            m_Ops[102] = (s, d) => WbGuard(s, () => WbBindSkin(s.Account, d, false));
            m_Ops[151] = (s, d) => WbGuard(s, () => d["pool"] != null || ((string)d["action"] ?? "").StartsWith("lottery-") ? WbLottery(s, d) : WbVehicleSkinOp(s, d),
                !(((string)d["action"] ?? "query") is "query" or "lottery-query"));
            // battle rooms (BattleRoomOps) tell their members which vehicle skins are worn in the room
            if (m_Ops.TryGetValue(29, out var roomStart))
                m_Ops[29] = (s, d) =>
                {
                    var r = roomStart(s, d);
                    if (r.code == 0 && s.Account != null && RoomOf(s.Account.id) is Room room && room.members.Count > 1)
                        foreach (long m in ((int?)d["join"] ?? 0) == 1 ? new List<long> { s.Account.id } : room.members) WbPushRoomRights(room, m);
                    return r;
                };
        }

        // ---------------- 815 skins ----------------

        /// <summary>The lqc_pao815 pieces of the account's archive (instance ids).</summary>
        List<string> WbCannons(Account a)
        {
            return ArchiveItems(ArchiveJson(a)).Select(x => x.item).Where(i => (string)i["id"] == CannonItem && !string.IsNullOrEmpty((string)i["instanceId"]))
                .Select(i => (string)i["instanceId"]).Distinct().ToList();
        }

        JObject WbSkinInventory(Account a)
        {
            var skins = (JArray)Wb(a)["skins815"];
            return new JObject
            {
                ["open"] = 1, ["cannonItemId"] = CannonItem, ["cannons"] = new JArray(WbCannons(a)), ["serverTime"] = UnixNow,
                ["skins"] = new JArray(skins.Select(x => new JObject
                {
                    ["skinInstanceId"] = x["skinInstanceId"], ["itemId"] = x["itemId"], ["weaponInstanceId"] = x["weaponInstanceId"],
                    ["state"] = string.IsNullOrEmpty((string)x["weaponInstanceId"]) ? 0 : 1, ["source"] = x["source"]
                })),
                ["bindings"] = new JArray(skins.Where(x => !string.IsNullOrEmpty((string)x["weaponInstanceId"])).Select(x => new JObject
                {
                    ["weaponInstanceId"] = x["weaponInstanceId"], ["itemId"] = CannonItem, ["skinInstanceId"] = x["skinInstanceId"], ["skinItemId"] = x["itemId"]
                }))
            };
        }

        Reply WbBindSkin(Account a, JToken d, bool equip)
        {
            string reqId = (string)d["reqId"] ?? "", skinId = (string)d["skin"] ?? (string)d["skinInstanceId"] ?? "";
            string weapon = (string)d["weapon"] ?? (string)d["weaponInstanceId"] ?? "";
            if (reqId.Length == 0) return Reply.Err(1301, "缺少请求编号");
            string key = (equip ? "101:" : "102:") + reqId;
            var done = WbReceipt(a, key);
            if (done != null) return Reply.Ok(done);
            var skins = (JArray)Wb(a)["skins815"];
            var skin = skins.FirstOrDefault(x => (string)x["skinInstanceId"] == skinId);
            if (skin == null) return Reply.Err(1513, "皮肤不存在");
            var unequipped = new JArray();
            string replaced = "";
            if (equip)
            {
                if (!WbCannons(a).Contains(weapon)) return Reply.Err(1514, "这门815炮不在存档里，请先同步存档");
                foreach (var other in skins.Where(x => x != skin && (string)x["weaponInstanceId"] == weapon))
                {
                    replaced = (string)other["skinInstanceId"];
                    unequipped.Add(replaced);
                    other["weaponInstanceId"] = "";
                }
                skin["weaponInstanceId"] = weapon;
            }
            else
            {
                if (string.IsNullOrEmpty((string)skin["weaponInstanceId"])) return Reply.Err(1515, "这份皮肤尚未装备");
                unequipped.Add(skinId);
                skin["weaponInstanceId"] = "";
            }
            var reply = new JObject
            {
                ["ok"] = true, ["replay"] = false, ["replacedSkinInstanceId"] = replaced, ["unequipped"] = unequipped,
                ["message"] = equip ? "已装备核爆皮肤" : "已卸下皮肤",
                ["binding"] = equip ? new JObject { ["weaponInstanceId"] = weapon, ["itemId"] = CannonItem, ["skinInstanceId"] = skinId, ["skinItemId"] = SkinItem } : JValue.CreateNull()
            };
            WbKeepReceipt(a, key, reply);
            return Reply.Ok(reply);
        }

        /// <summary>WbCosmeticRight rows of an account: its bound 815 skins and its attack effect on a weapon.</summary>
        IEnumerable<JObject> WbCosmeticRights(Account a, long activityId)
        {
            var w = Wb(a);
            foreach (var x in ((JArray)w["skins815"]).Where(x => !string.IsNullOrEmpty((string)x["weaponInstanceId"])))
                yield return new JObject
                {
                    ["scope"] = "account", ["actorId"] = "", ["effectId"] = "", ["skinInstanceId"] = x["skinInstanceId"], ["weaponInstanceId"] = x["weaponInstanceId"],
                    ["receiptId"] = x["skinInstanceId"], ["ownerAccountId"] = a.id, ["activityId"] = activityId, ["expiresAt"] = 0, ["rank"] = 0,
                    ["activityWon"] = false, ["permanent"] = true, ["equipped"] = true
                };
            if (w["effect"] is JObject e && !string.IsNullOrEmpty((string)e["weaponInstanceId"]))
                yield return new JObject
                {
                    ["scope"] = "account", ["actorId"] = "", ["effectId"] = e["id"], ["skinInstanceId"] = "", ["weaponInstanceId"] = e["weaponInstanceId"],
                    ["receiptId"] = "effect-" + a.id, ["ownerAccountId"] = a.id, ["activityId"] = activityId, ["expiresAt"] = 0, ["rank"] = 0,
                    ["activityWon"] = false, ["permanent"] = true, ["equipped"] = true
                };
        }

        IEnumerable<JObject> WbTitleRights(Account a)
        {
            var t = (JObject)Wb(a)["titles"];
            if ((bool?)t["fisher"] == true && !string.IsNullOrEmpty((string)t["fisherActor"]))
                yield return new JObject { ["ownerAccountId"] = a.id, ["actorId"] = t["fisherActor"], ["titleId"] = FisherItem };
            if ((bool?)t["final"] == true && !string.IsNullOrEmpty((string)t["finalActor"]))
                yield return new JObject { ["ownerAccountId"] = a.id, ["actorId"] = t["finalActor"], ["titleId"] = FinalItem };
        }

        // ---------------- vehicle skins ----------------

        static string WbFamily(string chassis)
        {
            switch (chassis)
            {
                case "tank_xslm": return "crimson";
                case "tank_ltcj": return "thunder";
                case "no6": return "no6";
                case "tank_smzz": return "desert";
                default: return "";
            }
        }

        static string WbSkinName(string family)
        {
            return family == "crimson" ? "815核爆" : family == "thunder" ? "苍雷贯星" : family == "no6" ? "HU光爆" : family == "desert" ? "漠神赐福" : family;
        }

        IEnumerable<JObject> WbEquippedVehicleSkins(Account a)
        {
            return ((JArray)Wb(a)["vskins"]).Where(x => !string.IsNullOrEmpty((string)x["tankId"])).Select(x => (JObject)x.DeepClone());
        }

        JObject WbNewVehicleSkin(Account a, string family)
        {
            var skin = new JObject { ["id"] = "VS-" + Store.NewToken(), ["family"] = family, ["theme"] = family, ["tankId"] = "", ["star"] = 1, ["ownerAccountId"] = a.id };
            ((JArray)Wb(a)["vskins"]).Add(skin);
            return skin;
        }

        JObject WbVehicleState(Account a, string message = "", JObject merge = null)
        {
            var tanks = (ArchiveJson(a)?["tanks"] as JArray ?? new JArray()).Where(t => t is JObject && WbFamily((string)t["dipanId"]) != "")
                .Select(t => new JObject { ["tankId"] = t["id"], ["chassis"] = t["dipanId"], ["family"] = WbFamily((string)t["dipanId"]) });
            return new JObject
            {
                ["version"] = 1, ["ownerZone"] = ZoneOf(a.id), ["effectChoicesAvailable"] = WbBagCount(a, ChoiceItem), ["ok"] = true, ["testOnly"] = false,
                ["replay"] = false, ["message"] = message, ["mergePolicyVersion"] = MergePolicy, ["mergeChanceByStars"] = JArray.FromObject(MergeChances),
                ["skins"] = new JArray(((JArray)Wb(a)["vskins"]).Select(x => x.DeepClone())), ["tanks"] = new JArray(tanks),
                ["merge"] = (JToken)merge ?? JValue.CreateNull()
            };
        }

        Reply WbVehicleSkinOp(Session s, JToken d)
        {
            var a = s.Account;
            string action = (string)d["action"] ?? "query", reqId = (string)d["reqId"] ?? "";
            string skinId = (string)d["skinId"] ?? "", tankId = (string)d["tankId"] ?? "", material = (string)d["materialId"] ?? "";
            if (action == "query") return Reply.Ok(WbVehicleState(a));
            if (reqId.Length == 0) return Reply.Err(1301, "缺少请求编号");
            var done = WbReceipt(a, "151:" + reqId);
            if (done != null) return Reply.Ok(done);
            var skins = (JArray)Wb(a)["vskins"];
            var skin = skins.FirstOrDefault(x => (string)x["id"] == skinId) as JObject;
            JObject reply;
            switch (action)
            {
                case "equip":
                {
                    if (skin == null) return Reply.Err(1590, "皮肤不存在");
                    var tank = (ArchiveJson(a)?["tanks"] as JArray ?? new JArray()).FirstOrDefault(t => (string)(t as JObject)?["id"] == tankId);
                    if (tank == null || WbFamily((string)tank["dipanId"]) != (string)skin["family"]) return Reply.Err(1591, "没有对应的战车");
                    foreach (var other in skins.Where(x => x != skin && (string)x["tankId"] == tankId)) other["tankId"] = "";
                    skin["tankId"] = tankId;
                    reply = WbVehicleState(a, "已装备" + WbSkinName((string)skin["family"]));
                    break;
                }
                case "unequip":
                    if (skin == null) return Reply.Err(1590, "皮肤不存在");
                    skin["tankId"] = "";
                    reply = WbVehicleState(a, "已卸下" + WbSkinName((string)skin["family"]));
                    break;
                case "merge":
                {
                    if ((string)d["mergePolicyVersion"] != MergePolicy) return Reply.Err(1593, "合卡概率已更新，请重新选择");
                    var other = skins.FirstOrDefault(x => (string)x["id"] == material) as JObject;
                    if (skin == null || other == null || skin == other) return Reply.Err(1590, "皮肤不存在");
                    var main = (int)skin["star"] >= (int)other["star"] ? skin : other;
                    var used = main == skin ? other : skin;
                    if ((string)main["family"] != (string)used["family"] || (string)main["family"] == "" || (int)main["star"] >= 7)
                        return Reply.Err(1594, "只能用同款皮肤突破");
                    if (!string.IsNullOrEmpty((string)used["tankId"])) return Reply.Err(1595, "材料卡需先卸下");
                    int before = (int)main["star"], chance = MergeChances[before - 1][Math.Clamp((int)used["star"], 1, 6) - 1];
                    bool success = m_Random.Next(100) < chance;
                    if (success) main["star"] = before + 1;
                    used.Remove();
                    reply = WbVehicleState(a, success ? "突破成功" : "突破失败", new JObject
                    {
                        ["success"] = success, ["chancePercent"] = chance, ["beforeStar"] = before, ["afterStar"] = (int)main["star"],
                        ["keepId"] = main["id"], ["materialId"] = used["id"]
                    });
                    break;
                }
                case "choice":
                    if (skins.Any(x => (string)x["family"] == "no6")) return Reply.Err(1596, "已拥有HU光爆皮肤");
                    if (WbBagCount(a, ChoiceItem) <= 0) return Reply.Err(1597, "没有可用的主题三选一");
                    WbAddBag(a, ChoiceItem, -1);
                    WbNewVehicleSkin(a, "no6");
                    reply = WbVehicleState(a, "已解锁HU光爆皮肤");
                    break;
                case "trial":
                    return Reply.Err(1598, "试用皮肤仅在测试区开放");
                default:
                    return Reply.Err(1301, "未知的皮肤操作 " + action);
            }
            WbKeepReceipt(a, "151:" + reqId, reply);
            return Reply.Ok(reply);
        }

        void WbPushRoomRights(Room room, long to)
        {
            var skins = room.members.Select(m => m_Store.ById(m)).Where(m => m != null).SelectMany(WbEquippedVehicleSkins);
            SessionOf(to)?.Push(9411, new JObject
            {
                ["version"] = 1, ["zoneId"] = ZoneOf(to), ["recipient"] = to, ["roomId"] = room.id, ["skins"] = new JArray(skins)
            }.ToString(Formatting.None));
        }

        // ---------------- lottery ----------------

        string LotteryPublicity(string pool)
        {
            double normal = 100 - LotteryTopPercent - LotteryGrandPercent;
            int total = LotteryPrizes.Sum(p => p.weight);
            return "概率公示（" + WbSkinName(pool) + "）\n特赏 " + WbSkinName(pool) + "皮肤：" + LotteryTopPercent + "%\n大赏 HU光爆皮肤：" + LotteryGrandPercent + "%\n"
                + string.Join("\n", LotteryPrizes.Select(p => p.name + "：" + Math.Round(normal * p.weight / total, 2) + "%"))
                + "\n付费抽奖累计" + LotteryPity + "钻必得本台特赏；每日1次免费抽奖不计入保底。普通奖品通过邮件发放，皮肤直接进入皮肤仓库。";
        }

        JObject LotteryState(Account a, string pool, string reqId, int cost, JArray results)
        {
            var lot = State(a, "wbLottery");
            if (!(lot[pool] is JObject p)) lot[pool] = p = new JObject();
            long today = WbDayOf(UnixNow);
            return new JObject
            {
                ["version"] = 1, ["ownerZone"] = ZoneOf(a.id), ["ownerAccountId"] = a.id, ["pool"] = pool, ["reqId"] = reqId, ["ok"] = true, ["enabled"] = true,
                ["replay"] = false, ["freeLeft"] = (long?)p["freeDay"] == today ? 0 : 1, ["paidSinceTop"] = (int?)p["paidSinceTop"] ?? 0,
                ["pityDiamond"] = LotteryPity, ["price1"] = LotteryPrice1, ["price10"] = LotteryPrice10, ["costDiamond"] = cost, ["diamond"] = Diamonds(a),
                ["policyVersion"] = LotteryPolicy, ["baseTopPercent"] = LotteryTopPercent, ["publicity"] = LotteryPublicity(pool),
                ["results"] = results ?? new JArray(), ["inventory"] = WbVehicleState(a)
            };
        }

        Reply WbLottery(Session s, JToken d)
        {
            var a = s.Account;
            string pool = (string)d["pool"] ?? "", action = (string)d["action"] ?? "lottery-query", reqId = (string)d["reqId"] ?? "";
            if (!LotteryPools.Contains(pool)) return Reply.Err(1301, "没有这台抽奖机");
            if (action == "lottery-query") return Reply.Ok(LotteryState(a, pool, "", 0, null));
            if (action != "lottery-draw") return Reply.Err(1301, "未知的抽奖操作 " + action);
            if (reqId.Length == 0) return Reply.Err(1301, "缺少请求编号");
            var done = WbReceipt(a, "lottery:" + reqId);
            if (done != null) return Reply.Ok(done);
            if ((string)d["policyVersion"] != LotteryPolicy) return Reply.Err(1592, "抽奖规则已更新，本次未扣钻，请重新抽奖");
            int count = (int?)d["count"] ?? 1, pay = (int?)d["pay"] ?? 1;
            var lot = State(a, "wbLottery");
            if (!(lot[pool] is JObject p)) lot[pool] = p = new JObject();
            long today = WbDayOf(UnixNow);
            if (pay == 0)
            {
                if (count != 1) return Reply.Err(1301, "免费抽奖每次1抽");
                if ((long?)p["freeDay"] == today) return Reply.Err(1599, "今日免费次数已用完");
            }
            else if (count != 1 && count != 10) return Reply.Err(1301, "只能单抽或十连");
            int price = pay == 0 ? 0 : count == 10 ? LotteryPrice10 : LotteryPrice1;
            if (Diamonds(a) < price) return Reply.Err(1322, "钻石不足");
            int paidSinceTop = (int?)p["paidSinceTop"] ?? 0, cost = 0;
            var results = new JArray();
            long gold = 0, legend = 0, diamond = 0;
            var items = new JArray();
            for (int i = 0; i < count; i++)
            {
                // the ten-draw price is spread over its draws (31 or 32 each)
                int charge = pay == 0 ? 0 : count == 1 ? LotteryPrice1 : LotteryPrice10 / 10 + (i < LotteryPrice10 % 10 ? 1 : 0);
                bool guaranteed = pay != 0 && paidSinceTop + charge >= LotteryPity;
                if (guaranteed) charge = LotteryPity - paidSinceTop;
                cost += charge;
                double roll = m_Random.NextDouble() * 100;
                string tier = guaranteed || roll < LotteryTopPercent ? "top" : roll < LotteryTopPercent + LotteryGrandPercent ? "grand" : "normal";
                var r = new JObject { ["tier"] = tier, ["charge"] = charge, ["guaranteed"] = guaranteed, ["num"] = 1, ["gold"] = 0, ["legend"] = 0, ["diamond"] = 0, ["skinId"] = "", ["family"] = "", ["itemId"] = "" };
                if (tier != "normal")
                {
                    string family = tier == "top" ? pool : "no6";
                    var skin = WbNewVehicleSkin(a, family);
                    r["name"] = WbSkinName(family) + "皮肤";
                    r["skinId"] = skin["id"];
                    r["family"] = family;
                }
                else
                {
                    int w = m_Random.Next(LotteryPrizes.Sum(x => x.weight));
                    var prize = LotteryPrizes.First(x => (w -= x.weight) < 0);
                    r["name"] = prize.name;
                    r["itemId"] = prize.id;
                    if (prize.id == "gold") { r["gold"] = prize.num; gold += prize.num; }
                    else if (prize.id == "legend") { r["legend"] = prize.num; legend += prize.num; }
                    else if (prize.id == "diamond") { r["diamond"] = prize.num; diamond += prize.num; }
                    else { r["num"] = prize.num; items.Add(WbItem(prize.id, (int)prize.num)); }
                }
                paidSinceTop = tier == "top" ? 0 : paidSinceTop + charge;
                results.Add(r);
            }
            AddDiamonds(a, -cost);
            p["paidSinceTop"] = paidSinceTop;
            if (pay == 0) p["freeDay"] = today;
            if (gold + legend + diamond > 0 || items.Count > 0)
                SendMail(a, "皮肤抽奖奖品", WbSkinName(pool) + "抽奖所得", new JObject { ["gold"] = gold, ["legend"] = legend, ["diamond"] = diamond, ["items"] = items });
            var reply = LotteryState(a, pool, reqId, cost, results);
            WbKeepReceipt(a, "lottery:" + reqId, reply);
            return Reply.Ok(reply);
        }
    }
}
