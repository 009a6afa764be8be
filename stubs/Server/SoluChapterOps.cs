// Part of the game-server stand-in: the Solu chapter (SoluChapterClient; replies are SoluChapterStateDto, by Newtonsoft).
// 2601 {} -> {flags{key: int}, canChallenge{boss: bool}, rewards [], tankId null, replay false, goldReward 0}
// 2602 SoluChapterActionDto{action} -> the same state after the action, with the action's receipt:
//   henchman-1|2|3 (before Varu is beaten), pump / pump-off, car-request, chest-6 (solu_glasses), chest-8
//   (solu_iron_boots), car-claim (after the crocodile is beaten: tankId "no4" and exactly ta_0001, td_0001, te_0040),
//   bounty-claim (after the mystery man is beaten: 20 diamonds on the server's balance).
//   Rewards are SoluChapterReward{itemId, num 1, star 1, affixId (a pool affix of the item's type), instanceId, dropToken}.
//   An action done before answers its first receipt again with replay = true (the client applies a receipt once).
// Flags: henchman-N, pump, car-request, car-claim, chest-6, chest-8, bounty-claim and kill:varu | kill:crocodile |
// kill:mystery. A kill is a won battle run of the account (ops 59/60, enemy group EG_SOLU_*) whose enemies hold
// Enemy_SOLU_VARU / Enemy_SOLU_CROCODILE / Enemy_SOLU_MYSTERY; a boss can be challenged until it is beaten.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace ProgramServer
{
    partial class GameServer
    {
        const int SoluBountyDiamonds = 20;
        static readonly (string enemy, string boss)[] SoluBosses = { ("Enemy_SOLU_VARU", "varu"), ("Enemy_SOLU_CROCODILE", "crocodile"), ("Enemy_SOLU_MYSTERY", "mystery") };

        void RegisterSoluChapterOps()
        {
            m_Ops[2601] = (s, d) => s.Account == null || !s.InZone ? NeedLogin() : Reply.Ok(SoluState(s.Account, null));
            m_Ops[2602] = SoluAction;
        }

        JObject Solu(Account a)
        {
            var st = State(a, "solu");
            if (!(st["flags"] is JObject)) st["flags"] = new JObject();
            if (!(st["receipts"] is JObject)) st["receipts"] = new JObject();
            // boss kills come from the account's settled battle runs (ops 59/60)
            var flags = (JObject)st["flags"];
            foreach (var run in State(a, "battleRuns").Properties().Select(p => p.Value))
            {
                if (!((string)run["enemyGroup"] ?? "").StartsWith("EG_SOLU_") || (bool?)run["result"]?["win"] != true) continue;
                string enemies = (string)run["enemyIds"] ?? "";
                foreach (var (enemy, boss) in SoluBosses)
                    if (enemies.Contains(enemy) || ((string)run["enemyGroup"]).EndsWith("_" + boss.ToUpperInvariant())) flags["kill:" + boss] = 1;
            }
            return st;
        }

        JObject SoluState(Account a, JObject receipt)
        {
            var flags = (JObject)Solu(a)["flags"];
            var reply = new JObject
            {
                ["tankId"] = receipt?["tankId"] ?? JValue.CreateNull(), ["replay"] = receipt?["replay"] ?? false, ["goldReward"] = 0, ["goldBalance"] = JValue.CreateNull(),
                ["flags"] = flags.DeepClone(),
                ["canChallenge"] = new JObject(SoluBosses.Select(b => new JProperty(b.boss, ((int?)flags["kill:" + b.boss] ?? 0) == 0))),
                ["rewards"] = receipt?["rewards"]?.DeepClone() ?? new JArray()
            };
            return reply;
        }

        JObject SoluReward(Account a, string itemId)
        {
            int type = WbItemType(itemId);
            string instanceId = NewInstanceId(), affix = WbAffix(type), token = "dt-" + Store.NewToken();
            RegisterInstance(a, instanceId, itemId, affix, 1, "solu");
            ((JObject)World("equipment")[instanceId])["dropToken"] = token;
            return new JObject { ["itemId"] = itemId, ["affixId"] = affix, ["instanceId"] = instanceId, ["dropToken"] = token, ["num"] = 1, ["star"] = 1 };
        }

        Reply SoluAction(Session s, JToken d)
        {
            if (s.Account == null || !s.InZone) return NeedLogin();
            var a = s.Account;
            string action = ((string)d["action"] ?? "").Trim();
            var st = Solu(a);
            var flags = (JObject)st["flags"];
            var receipts = (JObject)st["receipts"];
            int Flag(string key) { return (int?)flags[key] ?? 0; }
            bool once = action == "car-claim" || action.StartsWith("chest-") || action == "bounty-claim";
            if (once && receipts[action] is JObject first)
            {
                var again = (JObject)first.DeepClone();
                again["replay"] = true;
                return Reply.Ok(SoluState(a, again));
            }
            var receipt = new JObject { ["replay"] = false, ["rewards"] = new JArray() };
            switch (action)
            {
                case "henchman-1":
                case "henchman-2":
                case "henchman-3":
                    if (Flag("kill:varu") > 0) return Reply.Err(2610, "瓦鲁一伙已经被打败了");
                    flags[action] = 1;
                    break;
                case "pump":
                    flags["pump"] = 1;
                    break;
                case "pump-off":
                    flags["pump"] = 0;
                    break;
                case "car-request":
                    flags["car-request"] = 1;
                    break;
                case "chest-6":
                case "chest-8":
                    ((JArray)receipt["rewards"]).Add(SoluReward(a, action == "chest-6" ? "solu_glasses" : "solu_iron_boots"));
                    flags[action] = 1;
                    break;
                case "car-claim":
                    if (Flag("kill:crocodile") == 0) return Reply.Err(2611, "得先干掉下水道里的怪物");
                    receipt["tankId"] = "no4";
                    foreach (var id in new[] { "ta_0001", "td_0001", "te_0040" }) ((JArray)receipt["rewards"]).Add(SoluReward(a, id));
                    flags["car-claim"] = 1;
                    break;
                case "bounty-claim":
                    if (Flag("kill:mystery") == 0) return Reply.Err(2612, "神秘人还没有被击败");
                    AddDiamonds(a, SoluBountyDiamonds);
                    flags["bounty-claim"] = 1;
                    break;
                default:
                    return Reply.Err(1301, "未知的索鲁章节操作 " + action);
            }
            if (once) receipts[action] = receipt.DeepClone();
            Save();
            return Reply.Ok(SoluState(a, receipt));
        }
    }
}
