// Part of the game-server stand-in: server-settled battles and the battle snapshot.
// 59 battle run open BattleRunOpenReq{battleNonce, roomId, enemyGroup, enemyIds, isBoss, dungeonTag, members (ids)}
//    -> BattleRunOpenResult{battleId, goldSourceId (Guid "N"), seed}; the same nonce gets the same run again. A run
//    for a team room (roomId > 0) also sends the opener push 9152 (devour rights of the room's members).
// 60 client settle BattleClientSettleReq{battleId, roomId, enemyIds, goldProofVersion, goldEnemyIds, goldOpening,
//    goldGroup, goldDungeon, goldRentedCount, win, escaped, resultHash} -> BattleClientSettleResult{battleId, dup, win,
//    gold, exp, drops:[{itemId, num, star, affixId, instanceId, dropToken}]}. Defeated enemies are "id@legend@hp[@n]"
//    joined by "|" (goldEnemyIds when present, else enemyIds). On a win the server pays each known enemy's gold and exp
//    x (legend + 1) and rolls the equipment of its drop list (the client keeps non-equipment drops local); a legend
//    enemy or a dungeon run gives the piece an affix; outside the world map only one drop per non-boss run. A settled
//    run answers its first result again with dup = true.
// 41 battle snapshot set BattleSnapshotReqDto{data, clear} -> {updatedAtMs}; 42 get -> BattleSnapshotResultDto{data,
//    updatedAtMs} (data "" when none). A snapshot tagged "world-boss-presence" only records the team presence
//    (account state "battlePresence") and leaves the stored snapshot alone.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ProgramServer
{
    partial class GameServer
    {
        const int SnapshotMaxLength = 64 * 1024;
        const int RunsKept = 100;

        void RegisterBattleRunOps()
        {
            m_Ops[59] = OpenBattleRun;
            m_Ops[60] = SettleBattleRun;
            m_Ops[41] = SetBattleSnapshot;
            m_Ops[42] = GetBattleSnapshot;
        }

        Reply OpenBattleRun(Session s, JToken d)
        {
            if (s.Account == null || !s.InZone) return NeedLogin();
            var a = s.Account;
            string nonce = (string)d["battleNonce"] ?? "";
            if (nonce.Length == 0) return Reply.Err(1301, "缺少开局编号");
            var runs = State(a, "battleRuns");
            var same = runs.Properties().Select(p => p.Value).FirstOrDefault(r => (string)r["nonce"] == nonce);
            if (same != null) return Reply.Ok(new { battleId = (string)same["battleId"], goldSourceId = (string)same["goldSourceId"], seed = (long)same["seed"] });
            long roomId = (long?)d["roomId"] ?? 0;
            // members: account ids as an array, or one string joined by ',' or '|'
            var memberTokens = d["members"] is JArray arr ? arr.Select(x => (string)x) : ((string)d["members"] ?? "").Split(',', '|');
            var members = memberTokens.Select(x => long.TryParse(x, out var v) ? v : 0).Where(v => v > 0).ToList();
            string battleId = "br-" + Store.NewToken(), source = Guid.NewGuid().ToString("N");
            long seed = m_Random.Next(1, int.MaxValue);
            runs[battleId] = new JObject
            {
                ["battleId"] = battleId, ["nonce"] = nonce, ["roomId"] = roomId, ["enemyGroup"] = (string)d["enemyGroup"] ?? "",
                ["enemyIds"] = (string)d["enemyIds"] ?? "", ["isBoss"] = (bool?)d["isBoss"] ?? false, ["dungeonTag"] = (string)d["dungeonTag"] ?? "",
                ["members"] = new JArray(members), ["goldSourceId"] = source, ["seed"] = seed, ["openedMs"] = Store.NowMs()
            };
            Trim(runs, RunsKept);
            var holders = new JArray(members.Append(a.id).Distinct());
            World("goldSources")[source] = new JObject { ["owner"] = a.id, ["members"] = holders, ["roomId"] = roomId, ["battleId"] = battleId, ["openedMs"] = Store.NowMs() };
            Trim(World("goldSources"), 5000);
            if (roomId > 0)
            {
                var room = World("rooms")[roomId.ToString()] as JObject ?? new JObject();
                room["goldSourceId"] = source;
                World("rooms")[roomId.ToString()] = room;
                Trim(World("rooms"), 2000);
                if (members.Count > 0) PushDevourRights(roomId, a, holders.Select(x => (long)x));
            }
            Save();
            return Reply.Ok(new { battleId, goldSourceId = source, seed });
        }

        /// <summary>Defeated enemies "id@legend@hp[@n]" joined by "|".</summary>
        static List<(string id, int legend)> Defeated(string text)
        {
            var list = new List<(string, int)>();
            foreach (var part in (text ?? "").Split('|'))
            {
                var f = part.Split('@');
                if (f[0].Length == 0) continue;
                list.Add((f[0], f.Length > 1 && int.TryParse(f[1], out var l) ? Math.Max(0, l) : 0));
            }
            return list;
        }

        /// <summary>The gold of defeated enemies by the game data, or null when an enemy is not known to the server.</summary>
        long? EnemyGold(string facts)
        {
            var list = Defeated(facts);
            if (list.Count == 0 || list.Any(e => !Data.Enemies.ContainsKey(e.id))) return null;
            return list.Sum(e => (long)Data.Enemies[e.id].gold * (e.legend + 1));
        }

        Reply SettleBattleRun(Session s, JToken d)
        {
            if (s.Account == null || !s.InZone) return NeedLogin();
            var a = s.Account;
            string battleId = (string)d["battleId"] ?? "";
            if (!(State(a, "battleRuns")[battleId] is JObject run)) return Reply.Err(1301, "战斗不存在或已过期");
            if (run["result"] is JObject first)
            {
                var again = (JObject)first.DeepClone();
                again["dup"] = true;
                return Reply.Ok(again);
            }
            bool win = (bool?)d["win"] ?? false, escaped = (bool?)d["escaped"] ?? false;
            string facts = string.IsNullOrEmpty((string)d["goldEnemyIds"]) ? (string)d["enemyIds"] : (string)d["goldEnemyIds"];
            var enemies = Defeated(facts);
            long gold = 0, exp = 0;
            var drops = new JArray();
            if (win && !escaped)
            {
                string tag = (string)run["dungeonTag"] ?? "";
                bool dungeon = tag.Length > 0 && tag != "world" && !tag.StartsWith("world:") && !tag.StartsWith("chapter:");
                bool cap = dungeon && !((bool?)run["isBoss"] ?? false);
                var rng = new Random((int)((long)run["seed"] ^ battleId.GetHashCode()));
                foreach (var (id, legend) in enemies)
                {
                    if (!Data.Enemies.TryGetValue(id, out var e)) continue;
                    gold += (long)e.gold * (legend + 1);
                    exp += (long)e.exp * (legend + 1);
                    foreach (var (itemId, rate) in e.drops)
                    {
                        if (cap && drops.Count >= 1) break;
                        int type = Data.TypeOf(itemId);
                        if (!Catalog.IsEquipment(type) || rng.NextDouble() >= Math.Min(1f, rate)) continue;
                        string affix = "";
                        int star = 0;
                        var pool = Data.AffixPool(type);
                        if ((legend > 0 || dungeon) && pool != null && pool.Count > 0)
                        {
                            affix = pool[rng.Next(pool.Count)];
                            star = AffixStar(rng, e.level, legend);
                        }
                        string instanceId = NewInstanceId(), token = "dt-" + Store.NewToken();
                        RegisterInstance(a, instanceId, itemId, affix, star, "battle:" + battleId);
                        ((JObject)World("equipment")[instanceId])["dropToken"] = token;
                        drops.Add(new JObject { ["itemId"] = itemId, ["num"] = 1, ["star"] = star, ["affixId"] = affix, ["instanceId"] = instanceId, ["dropToken"] = token });
                    }
                }
            }
            var result = new JObject { ["battleId"] = battleId, ["dup"] = false, ["win"] = win, ["gold"] = gold, ["exp"] = exp, ["drops"] = drops };
            run["result"] = result;
            run["settledMs"] = Store.NowMs();
            if (World("goldSources")[(string)run["goldSourceId"]] is JObject src)
            {
                // the canonical gold of this source, when every defeated enemy is known to the server
                bool known = enemies.Count > 0 && enemies.All(e => Data.Enemies.ContainsKey(e.id));
                src["gold"] = !win || escaped ? 0 : known ? gold : JValue.CreateNull();
                src["opening"] = (string)d["goldOpening"] ?? "";
                src["rented"] = Math.Clamp((int?)d["goldRentedCount"] ?? 0, 0, 3);
            }
            Save();
            return Reply.Ok(result);
        }

        Reply SetBattleSnapshot(Session s, JToken d)
        {
            if (s.Account == null || !s.InZone) return NeedLogin();
            var a = s.Account;
            string data = (string)d["data"] ?? "";
            if (((int?)d["clear"] ?? 0) == 1)
            {
                a.state.Remove("battleSnapshot");
                Save();
                return Reply.Ok(new { updatedAtMs = Store.NowMs() });
            }
            if (data.Length == 0) return Reply.Err(1301, "快照为空");
            if (data.Length > SnapshotMaxLength) return Reply.Err(1301, "快照太大");
            JObject snap;
            try { snap = JObject.Parse(data); }
            catch (JsonException) { return Reply.Err(1301, "快照格式错误"); }
            long now = Store.NowMs();
            if ((string)snap["tag"] == "world-boss-presence")
            {
                // a liveness mark every few seconds: kept in memory with the account, written with the next save
                a.state["battlePresence"] = new JObject { ["role"] = snap["role"], ["turn"] = snap["turn"], ["atMs"] = now };
                return Reply.Ok(new { updatedAtMs = now });
            }
            a.state["battleSnapshot"] = new JObject { ["data"] = data, ["updatedAtMs"] = now };
            Save();
            return Reply.Ok(new { updatedAtMs = now });
        }

        Reply GetBattleSnapshot(Session s, JToken d)
        {
            if (s.Account == null || !s.InZone) return NeedLogin();
            var snap = s.Account.state["battleSnapshot"];
            return Reply.Ok(new { data = (string)snap?["data"] ?? "", updatedAtMs = (long?)snap?["updatedAtMs"] ?? 0 });
        }
    }
}
