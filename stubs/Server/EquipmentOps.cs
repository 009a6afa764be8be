// Part of the game-server stand-in: equipment the server issues and grows.
// 61 grant EquipmentGrantClient.Req{reqId, src, items:[{itemId, num, mode, affixId, affixStar, enemyLevel, enemyLegend,
//    dungeon}]} -> Resp{granted:[{itemId, num:1, itemJson, instanceId, affixId, affixStar}], rejected:[itemId], replay}.
//    Every piece gets its own instance id ("EQ-" + 32 hex). mode "" no affix; "design" the asked affix and star;
//    "affix" the asked affix with a rolled star; "roll" an affix from the item type's pool with a rolled star
//    (1 .. legend + level/20, so 1 without an enemy). The same reqId answers the same pieces again with replay = 1.
// 153 equipment devour (zone 1): "{}" -> Status{protocol:2, levels:{instanceId: level}, steps:{instanceId: [[points]]},
//    stones, diamonds, unavailable:[instanceId]}; an upgrade {version:2, requestId, saveHash, target, before,
//    materials:[instanceId], paid} -> Receipt{requestId, target, success, before, after, gold, legend, stones, revision,
//    diamonds, materials, steps}. saveHash must be the archive the server holds (the checkpoint saved just before);
//    the costs are EquipmentDevourRules' (gold 100000 x level, stones 4 x level, legend 400 x level, diamonds when paid).
// push 9152 devour rights {version:1, zoneId:1, recipient, roomId, players:{accountId:{instanceId:{model, level, steps}}}}
//    goes to the account that opens a battle run for a team room (op 59).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ProgramServer
{
    partial class GameServer
    {
        const int GrantMaxPieces = 40;
        static readonly int[] DevourChances = { 90, 80, 71, 61, 52, 42, 33, 23, 14, 5 };
        static readonly int[] DevourPortions = { 1, 1, 2, 2, 3, 3, 4, 4, 4, 5 };
        static readonly int[] DevourDiamonds = { 20, 30, 50, 80, 100, 150, 240, 380, 580, 880 };

        void RegisterEquipmentOps()
        {
            m_Ops[61] = GrantEquipment;
            m_Ops[153] = Devour;
        }

        static JObject ItemJson(string itemId, int type, string instanceId, string affixId, int affixStar, string dropToken = "")
        {
            return new JObject
            {
                ["id"] = itemId, ["instanceId"] = instanceId, ["dropToken"] = dropToken ?? "", ["itemType"] = Math.Max(0, type),
                ["num"] = 1, ["ammoNum"] = -1, ["affixId"] = affixId ?? "", ["affixStar"] = affixStar
            };
        }

        Reply GrantEquipment(Session s, JToken d)
        {
            if (s.Account == null || !s.InZone) return NeedLogin();
            var a = s.Account;
            string reqId = (string)d["reqId"] ?? "", src = (string)d["src"] ?? "";
            if (reqId.Length == 0) return Reply.Err(1301, "缺少请求编号");
            var done = State(a, "equipmentGrants");
            if (done[reqId] is JObject before)
            {
                var again = (JObject)before.DeepClone();
                again["replay"] = 1;
                return Reply.Ok(again);
            }
            var asks = d["items"] as JArray;
            if (asks == null || asks.Count == 0) return Reply.Err(1301, "没有要签发的装备");
            if (asks.Sum(x => Math.Max(1, (int?)x["num"] ?? 1)) > GrantMaxPieces) return Reply.Err(1301, "一次签发的装备太多");
            var granted = new JArray();
            var rejected = new JArray();
            foreach (var ask in asks)
            {
                string itemId = (string)ask["itemId"] ?? "", mode = (string)ask["mode"] ?? "", askedAffix = (string)ask["affixId"] ?? "";
                int num = Math.Max(1, (int?)ask["num"] ?? 1), askedStar = (int?)ask["affixStar"] ?? 0;
                int level = (int?)ask["enemyLevel"] ?? 0, legend = (int?)ask["enemyLegend"] ?? 0;
                int type = Data.TypeOf(itemId);
                if (itemId.Length == 0 || (type >= 0 && !Catalog.IsEquipment(type))) { rejected.Add(itemId); continue; }
                var pool = Data.AffixPool(type);
                for (int k = 0; k < num; k++)
                {
                    string affix = "";
                    int star = 0;
                    if (mode == "design")
                    {
                        if (askedStar > 0 && askedAffix.Length == 0) { rejected.Add(itemId); continue; }
                        affix = askedStar > 0 ? askedAffix : "";
                        star = Math.Clamp(askedStar, 0, 10);
                    }
                    else if (mode == "affix")
                    {
                        if (askedAffix.Length == 0) { rejected.Add(itemId); continue; }
                        affix = askedAffix;
                        star = AffixStar(m_Random, level, legend);
                    }
                    else if (mode == "roll")
                    {
                        if (pool == null || pool.Count == 0) { rejected.Add(itemId); continue; }
                        affix = pool[m_Random.Next(pool.Count)];
                        star = AffixStar(m_Random, level, legend);
                    }
                    var id = NewInstanceId();
                    RegisterInstance(a, id, itemId, affix, star, src);
                    granted.Add(new JObject
                    {
                        ["itemId"] = itemId, ["num"] = 1, ["itemJson"] = ItemJson(itemId, type, id, affix, star).ToString(Formatting.None),
                        ["instanceId"] = id, ["affixId"] = affix, ["affixStar"] = star
                    });
                }
            }
            var resp = new JObject { ["granted"] = granted, ["rejected"] = rejected, ["replay"] = 0 };
            done[reqId] = resp;
            Trim(done, 300);
            Save();
            return Reply.Ok(resp);
        }

        // ---- devour ----

        JObject DevourState(Account a)
        {
            var st = State(a, "devour");
            if (!(st["levels"] is JObject)) st["levels"] = new JObject();
            if (!(st["steps"] is JObject)) st["steps"] = new JObject();
            if (!(st["unavailable"] is JArray)) st["unavailable"] = new JArray();
            if (!(st["receipts"] is JObject)) st["receipts"] = new JObject();
            return st;
        }

        /// <summary>EquipmentDevourGrowth.Stats(type).Length: the stats a devour step adds points to.</summary>
        static int DevourStats(int type)
        {
            if (type == Catalog.TankMain) return 3;
            return (type >= Catalog.HumanWeapon && type <= Catalog.HumanJewelry) || (type > Catalog.TankMain && type <= Catalog.TankEngine) ? 4 : 0;
        }

        /// <summary>EquipmentDevourGrowth.Roll: one step, every stat between Minimum and Maximum of the type.</summary>
        int[] DevourStep(int type)
        {
            bool armour = type > Catalog.HumanWeapon && type <= Catalog.HumanJewelry;
            int min = type == Catalog.TankEngine || armour ? 100 : 150, max = type == Catalog.TankEngine ? 300 : 200;
            return Enumerable.Range(0, DevourStats(type)).Select(_ => m_Random.Next(min, max + 1)).ToArray();
        }

        static bool DevourSupported(JObject item)
        {
            int type = item["itemType"]?.Type == JTokenType.Integer ? (int)item["itemType"] : -1;
            return ((int?)item["num"] ?? 1) == 1 && !string.IsNullOrEmpty((string)item["instanceId"]) && DevourStats(type) > 0;
        }

        Reply Devour(Session s, JToken d)
        {
            if (s.Account == null || !s.InZone) return NeedLogin();
            if (s.ServerId != 1) return Reply.Err(1202, "本区未开放装备强化");
            var a = s.Account;
            var st = DevourState(a);
            if (d.Type != JTokenType.Object || d["requestId"] == null)
                return Reply.Ok(new JObject
                {
                    ["protocol"] = 2, ["levels"] = st["levels"], ["steps"] = st["steps"], ["stones"] = Stones(a),
                    ["diamonds"] = Diamonds(a), ["unavailable"] = st["unavailable"]
                });
            string requestId = (string)d["requestId"] ?? "", target = (string)d["target"] ?? "";
            if (((int?)d["version"] ?? 0) != 2) return Reply.Err(1301, "强化协议版本不符");
            if (st["receipts"][requestId] is JObject before) return Reply.Ok(before);
            if (!string.Equals((string)d["saveHash"], ArchiveHashOf(a), StringComparison.OrdinalIgnoreCase))
                return Reply.Err(1301, "强化前存档未同步，请重试");
            var save = ArchiveJson(a);
            var main = FindInstance(save, target);
            if (main == null || !DevourSupported(main)) return Reply.Err(1301, "找不到要强化的装备");
            int type = (int)main["itemType"];
            var levels = (JObject)st["levels"];
            int level = (int?)levels[target] ?? 0, askedBefore = (int?)d["before"] ?? -1;
            if (askedBefore != level) return Reply.Err(1301, "强化等级已变化");
            if (level >= 10) return Reply.Err(1301, "已经强化到顶了");
            int next = level + 1;
            long costGold = 100000L * next, costStones = 4L * next, costLegend = 400L * next, costDiamonds = DevourDiamonds[next - 1];
            bool paid = (bool?)d["paid"] ?? false;
            var unavailable = new HashSet<string>(((JArray)st["unavailable"]).Select(x => (string)x));
            var stores = ArchiveItems(save).Where(x => x.store).Select(x => x.item).ToList();
            var chosen = (d["materials"] as JArray)?.Select(x => (string)x).ToList() ?? new List<string>();
            if (chosen.Count != chosen.Distinct().Count() || chosen.Contains(target)) return Reply.Err(1301, "材料重复");
            int units = 0;
            foreach (var id in chosen)
            {
                var m = stores.FirstOrDefault(x => (string)x["instanceId"] == id);
                if (m == null || unavailable.Contains(id) || (string)m["id"] != (string)main["id"] || !DevourSupported(m))
                    return Reply.Err(1301, "材料不可用：" + id);
                units += string.Equals((string)m["affixId"] ?? "", (string)main["affixId"] ?? "", StringComparison.Ordinal) ? 3 : 1;
            }
            if (units < DevourPortions[next - 1]) return Reply.Err(1301, "材料不足");
            if (Gold(a) < costGold || Legend(a) < costLegend || Stones(a) < costStones || (paid && Diamonds(a) < costDiamonds))
                return Reply.Err(1301, "余额不足");
            bool success = paid || m_Random.Next(100) < DevourChances[next - 1];
            var steps = (JObject)st["steps"];
            var path = steps[target] as JArray ?? new JArray();
            if (success)
            {
                path.Add(new JArray(DevourStep(type)));
                steps[target] = path;
                levels[target] = next;
            }
            foreach (var id in chosen) ((JArray)st["unavailable"]).Add(id);
            var reg = World("equipment");
            foreach (var id in chosen)
                if (reg[id] is JObject rec) rec["consumed"] = "devour:" + requestId;
            Change(a, -costGold, -costLegend, -costStones, "devour");
            if (paid) AddDiamonds(a, -costDiamonds);
            var receipt = new JObject
            {
                ["requestId"] = requestId, ["target"] = target, ["success"] = success, ["before"] = level, ["after"] = success ? next : level,
                ["gold"] = Gold(a), ["legend"] = Legend(a), ["stones"] = Stones(a), ["revision"] = NextFeeRevision(a),
                ["diamonds"] = Diamonds(a), ["materials"] = new JArray(chosen), ["steps"] = path.DeepClone()
            };
            ((JObject)st["receipts"])[requestId] = receipt;
            Trim((JObject)st["receipts"], 100);
            Save();
            return Reply.Ok(receipt);
        }

        /// <summary>Push 9152: the grown equipment of a team room's players, for the account that hosts its battle.</summary>
        void PushDevourRights(long roomId, Account recipient, IEnumerable<long> players)
        {
            var parts = new JObject();
            foreach (var id in players.Distinct())
            {
                var acct = m_Store.ById(id);
                if (acct == null) continue;
                var st = DevourState(acct);
                var save = ArchiveJson(acct);
                var mine = new JObject();
                foreach (var p in ((JObject)st["levels"]).Properties())
                {
                    var model = (string)(World("equipment")[p.Name]?["itemId"]) ?? (string)FindInstance(save, p.Name)?["id"];
                    if (string.IsNullOrEmpty(model)) continue;
                    mine[p.Name] = new JObject { ["model"] = model, ["level"] = p.Value, ["steps"] = st["steps"][p.Name] ?? new JArray() };
                }
                parts[id.ToString()] = mine;
            }
            var msg = new JObject { ["version"] = 1, ["zoneId"] = ZoneOf(recipient.id), ["recipient"] = recipient.id, ["roomId"] = roomId, ["players"] = parts };
            PushTo(recipient.id, 9152, msg.ToString(Formatting.None));
        }
    }
}
