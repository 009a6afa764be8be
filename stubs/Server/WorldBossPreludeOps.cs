// Part of the game-server stand-in: the world-boss prelude investigation (WbMessageId 2501-2509, sent through
// WorldBossClient.Call by WorldBossPreludeApi / WorldBossPreludeNetwork; replies are the Dz* classes).
// The story runs per account and campaign in server steps 0-8 (the client maps them to WbPreludeStep):
//   0 rumor -> 2503 {step 1, from "bar"}; 1 association -> {step 2, from "guild"}; 2 swamp: battle 0 (2505 / 2506, a win
//   gives wb_remnant_weak) -> 3; 3 report -> {step 4, from "guild"} takes wb_remnant_weak -> 4; at 4 {step 4, from "rock"}
//   gives the hospital clue, then battle 1 (a win gives wb_remnant_anger and, once per account, the treasure map) -> 5;
//   5 headquarters -> {step 6, from "hq"} takes wb_remnant_anger, gives the residue detector, the negative collector and
//   an association sonic gun (tb_wb_sonic, grantedInstances) and unlocks phase two (WbEnergy.preludeUnlocked);
//   6 collect: 2507 {human:[...], tank:[...]} (fire, ice, electric, sound, gas, laser; all six on both sides completes it,
//   the reward tb_wb_sonic goes by mail) -> 8; 7 (older flow) claim 2508 -> 8; 8 complete.
// Every reply that the client applies to the bag carries storyFlowVersion 3, inventoryRevision and the 7 story items
// (bagItems [{id, num 0|1, location bag|warehouse}]): the server's bag is the truth, the client mirrors it.
// 2501 {} -> DzActivity{enabled, inWindow (campaign running), stage (1 prelude | 2 hunt), stageName, notice, startAt,
//      endAt, weaponAttrCount 6, humanWeaponNeed 6, tankWeaponNeed 6, rewardItemId, rewardItemNum}
// 2502 {} -> DzProgress{step, stepName, objective, needSubmitItemId, hospitalClue, hasPowerless, hasAnger, weaponHave,
//      weaponNeed, humanHave, humanNeed, tankHave, tankNeed, humanAttrs, tankAttrs, canClaim, claimed, rewardItemId,
//      rewardItemNum, shardCount, storyFlowVersion, inventoryRevision, bagItems, grantedInstances}
// 2503 {step, from} -> DzStep{ok, step (the new step), stepName, message, consumedItemId, consumedNum, humanHave ...,
//      storyFlowVersion, inventoryRevision, bagItems, grantedInstances}
// 2504 {stage} -> DzShadows{stage, shadows[{index 0 swamp (大地图 83.5,31.5) | 1 hospital (无敌医院B1 -5.5,-9.5), shard,
//      state 0 | 1 respawning (30 s after a lost battle), respawnInSec, mapId, x, y}]}
// 2505 {index} -> DzEngage{ok, token (32 hex), message}; 2506 {index, token, win, rounds} -> DzResult{ok, replay, step,
//      dropItemId, dropToken, resultToken, treasureClaimed, goldGranted 0, expGranted (100 for a win), message, bag ...}
//      (the same token again answers the first result with replay; an unknown token is 2521)
// 2507 -> DzCollection{need 12, have, step, humanHave, humanNeed, tankHave, tankNeed, source 0 (the request), attrs,
//      humanAttrs, humanMissing, tankAttrs, tankMissing, complete}; 2508 {} -> DzReward{ok, rewardItemId, rewardItemNum,
//      message}; 2509 {} -> DzRed{red (something to do), step}
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace ProgramServer
{
    partial class GameServer
    {
        static readonly string[] WbAttrs = { "fire", "ice", "electric", "sound", "gas", "laser" };
        static readonly string[] WbStepNames = { "打听怪事", "神秘事件调查", "麦基沼泽调查", "沼泽报告", "罗克镇与无敌医院调查", "总部报告", "收集属性武器", "领取收集奖励", "调查完成" };
        static readonly string[] WbObjectives =
        {
            "前往任意酒吧打听废土怪事", "到任意猎人事务所，选择“神秘事件调查”", "在麦基沼泽调查陆青鱼的踪迹（大地图 X83、Y31）",
            "带着无力之残念回猎人事务所报告", "前往罗克镇酒吧调查，再到无敌医院地下调查陆青鱼的踪迹", "带着愤怒之残念回猎人协会总部报告",
            "收集人员、战车各六种属性武器（包括仓库中的武器）", "到猎人协会总部领取收集奖励", "调查完成，等待真身入侵"
        };
        const string PreludeReward = SonicItem;
        const int PreludeRespawn = 30;

        void RegisterWorldBossPreludeOps()
        {
            m_Ops[2501] = (s, d) => WbGuard(s, () => Reply.Ok(DzActivity()), false);
            m_Ops[2502] = (s, d) => WbGuard(s, () => Reply.Ok(DzProgress(s.Account)), false);
            m_Ops[2503] = (s, d) => WbGuard(s, () => DzStep(s.Account, d));
            m_Ops[2504] = (s, d) => WbGuard(s, () => Reply.Ok(DzShadows(s.Account)), false);
            m_Ops[2505] = (s, d) => WbGuard(s, () => DzEngage(s.Account, d));
            m_Ops[2506] = (s, d) => WbGuard(s, () => DzResult(s.Account, d));
            m_Ops[2507] = (s, d) => WbGuard(s, () => DzCollect(s.Account, d));
            m_Ops[2508] = (s, d) => WbGuard(s, () => DzClaim(s.Account));
            m_Ops[2509] = (s, d) => WbGuard(s, () => Reply.Ok(DzRed(s.Account)), false);
        }

        JObject DzActivity()
        {
            var c = WbCurrent;
            long now = UnixNow;
            int stage = WbStage(c, now);
            bool running = (stage == 1 || stage == 2) && !WbEnded(c, now);
            return new JObject
            {
                ["enabled"] = true, ["inWindow"] = running, ["stage"] = Math.Clamp(stage, 0, 2), ["stageName"] = stage <= 1 ? "预热调查" : "正式讨伐",
                ["notice"] = running ? "断章残影出没，猎人协会正在招募人手调查" : "本期活动已结束", ["startAt"] = c["start"], ["endAt"] = c["end"],
                ["weaponAttrCount"] = 6, ["humanWeaponNeed"] = 6, ["tankWeaponNeed"] = 6, ["rewardItemId"] = PreludeReward, ["rewardItemNum"] = 1
            };
        }

        JObject DzCampaignState(Account a) { return WbC(a, (long)WbCurrent["id"]); }

        /// <summary>The fields every bag-carrying Dz reply has.</summary>
        void DzBag(Account a, JObject ac, JObject reply)
        {
            reply["storyFlowVersion"] = WbStoryFlow;
            reply["inventoryRevision"] = ac["bagRev"];
            reply["bagItems"] = WbStoryBag(a, ac);
            reply["grantedInstances"] = WbGrantedInstances(a, ac);
        }

        static (List<string> human, List<string> tank) DzAttrs(JObject ac)
        {
            var p = (JObject)ac["prelude"];
            return ((p["human"] as JArray)?.Select(x => (string)x).ToList() ?? new List<string>(), (p["tank"] as JArray)?.Select(x => (string)x).ToList() ?? new List<string>());
        }

        void DzCounts(JObject ac, JObject reply)
        {
            var (human, tank) = DzAttrs(ac);
            reply["humanHave"] = human.Count;
            reply["humanNeed"] = 6;
            reply["tankHave"] = tank.Count;
            reply["tankNeed"] = 6;
        }

        JObject DzProgress(Account a)
        {
            var ac = DzCampaignState(a);
            int step = (int)ac["step"];
            var bag = (JObject)ac["bag"];
            var (human, tank) = DzAttrs(ac);
            var p = (JObject)ac["prelude"];
            var reply = new JObject
            {
                ["step"] = step, ["stepName"] = WbStepNames[step], ["objective"] = WbObjectives[step], ["hospitalClue"] = (bool)ac["hospitalClue"],
                ["needSubmitItemId"] = step == 3 ? "wb_remnant_weak" : step == 5 ? "wb_remnant_anger" : "",
                ["hasPowerless"] = (int)bag["wb_remnant_weak"] > 0, ["hasAnger"] = (int)bag["wb_remnant_anger"] > 0,
                ["weaponHave"] = human.Count + tank.Count, ["weaponNeed"] = 12, ["shardCount"] = (int)bag["wb_remnant_weak"] + (int)bag["wb_remnant_anger"],
                ["humanAttrs"] = string.Join(",", human), ["tankAttrs"] = string.Join(",", tank), ["canClaim"] = step == 7,
                ["claimed"] = (bool?)p["rewarded"] == true, ["rewardItemId"] = PreludeReward, ["rewardItemNum"] = 1
            };
            DzCounts(ac, reply);
            DzBag(a, ac, reply);
            return reply;
        }

        JObject DzStepReply(Account a, JObject ac, string message, string consumed = "", int consumedNum = 0)
        {
            int step = (int)ac["step"];
            var reply = new JObject
            {
                ["ok"] = true, ["step"] = step, ["stepName"] = WbStepNames[step], ["message"] = message, ["consumedItemId"] = consumed, ["consumedNum"] = consumedNum
            };
            DzCounts(ac, reply);
            DzBag(a, ac, reply);
            return reply;
        }

        bool DzRunning()
        {
            var c = WbCurrent;
            int stage = WbStage(c, UnixNow);
            return (stage == 1 || stage == 2) && !WbEnded(c, UnixNow);
        }

        Reply DzStep(Account a, JToken d)
        {
            if (!DzRunning()) return Reply.Err(2520, "断章残影活动尚未开启");
            var ac = DzCampaignState(a);
            int step = (int)ac["step"], want = (int?)d["step"] ?? 0;
            string from = (string)d["from"] ?? "";
            var bag = (JObject)ac["bag"];
            if (want == 4 && from == "rock" && step == 4)
            {
                ac["hospitalClue"] = true;
                return Reply.Ok(DzStepReply(a, ac, "听说有人在西边阴森的医院里见过那个猎人，浑身冒着火。"));
            }
            if (want == step && step > 0)
                return Reply.Ok(DzStepReply(a, ac, "任务已推进"));
            if (want != step + 1) return Reply.Err(2522, "任务进度已变化，请刷新");
            switch (want)
            {
                case 1:
                    if (from != "bar") return Reply.Err(2523, "请到酒吧打听怪事");
                    ac["step"] = 1;
                    return Reply.Ok(DzStepReply(a, ac, "听说了么，有个叫陆青鱼的猎人同时出现在好多地方，去猎人事务所看看。"));
                case 2:
                    if (from != "guild") return Reply.Err(2523, "请到猎人事务所接受调查");
                    ac["step"] = 2;
                    return Reply.Ok(DzStepReply(a, ac, "有情报说陆青鱼在麦基的沼泽，带上「火瓶」可能有用。"));
                case 4:
                    if (from != "guild") return Reply.Err(2523, "请回猎人事务所报告");
                    if ((int)bag["wb_remnant_weak"] <= 0) return Reply.Err(2524, "没有携带「无力之残念」");
                    bag["wb_remnant_weak"] = 0;
                    ac["bagRev"] = (long)ac["bagRev"] + 1;
                    ac["step"] = 4;
                    return Reply.Ok(DzStepReply(a, ac, "单是这些还不能确认是什么，罗克镇酒吧有人见过他，继续调查。", "wb_remnant_weak", 1));
                case 6:
                {
                    if (from != "hq") return Reply.Err(2523, "请到猎人协会总部报告");
                    if ((int)bag["wb_remnant_anger"] <= 0) return Reply.Err(2524, "没有携带「愤怒之残念」");
                    bag["wb_remnant_anger"] = 0;
                    bag["wb_residue_detector"] = 1;
                    bag["wb_negative_collector"] = 1;
                    ac["bagRev"] = (long)ac["bagRev"] + 1;
                    var sonic = WbEquipment(a, SonicItem, "worldboss:association");
                    ((JArray)ac["granted"]).Add(sonic);
                    ac["step"] = 6;
                    return Reply.Ok(DzStepReply(a, ac, "目标是传说中的稀有怪物“断章之影”。协会为你提供了老式战车声波武器、负面能量收集器和残念探测器。", "wb_remnant_anger", 1));
                }
                default:
                    return Reply.Err(2522, "这一步需要完成调查战或收集");
            }
        }

        JObject DzShadows(Account a)
        {
            var ac = DzCampaignState(a);
            var p = (JObject)ac["prelude"];
            long now = UnixNow;
            var list = new JArray();
            foreach (int index in new[] { 0, 1 })
            {
                long until = (long?)p["respawn" + index] ?? 0;
                list.Add(new JObject
                {
                    ["index"] = index, ["shard"] = index, ["state"] = until > now ? 1 : 0, ["respawnInSec"] = Math.Max(0, until - now),
                    ["mapId"] = index == 0 ? "大地图" : "无敌医院B1", ["x"] = index == 0 ? 83.5 : -5.5, ["y"] = index == 0 ? 31.5 : -9.5
                });
            }
            return new JObject { ["stage"] = Math.Clamp(WbStage(WbCurrent, now), 0, 2), ["shadows"] = list };
        }

        Reply DzEngage(Account a, JToken d)
        {
            if (!DzRunning()) return Reply.Err(2520, "断章残影活动尚未开启");
            var ac = DzCampaignState(a);
            int index = (int?)d["index"] ?? -1, step = (int)ac["step"];
            if (index == 0 ? step != 2 : index == 1 ? step != 4 || !(bool)ac["hospitalClue"] : true)
                return Reply.Err(2525, "现在不能调查这只残影");
            var p = (JObject)ac["prelude"];
            if (((long?)p["respawn" + index] ?? 0) > UnixNow) return Reply.Err(2526, "残影还没有重新出现");
            string token = Store.NewToken();
            p["token"] = token;
            p["tokenIndex"] = index;
            return Reply.Ok(new JObject { ["ok"] = true, ["token"] = token, ["message"] = index == 0 ? "衰毒残影出现了！" : "怒火残影出现了！" });
        }

        Reply DzResult(Account a, JToken d)
        {
            var ac = DzCampaignState(a);
            var p = (JObject)ac["prelude"];
            string token = (string)d["token"] ?? "";
            int index = (int?)d["index"] ?? -1;
            var results = (JObject)p["results"];
            if (results[token] is JObject first)
            {
                var again = (JObject)first.DeepClone();
                again["replay"] = true;
                DzBag(a, ac, again);
                again["step"] = ac["step"];
                return Reply.Ok(again);
            }
            if (token.Length == 0 || (string)p["token"] != token || (int?)p["tokenIndex"] != index) return Reply.Err(2521, "调查凭据已失效");
            bool win = (bool?)d["win"] ?? false;
            p.Remove("token");
            p.Remove("tokenIndex");
            var bag = (JObject)ac["bag"];
            string drop = "";
            bool treasureClaimed = (bool?)Wb(a)["treasure"]["claimed"] == true;
            if (win)
            {
                if (index == 0 && (int)ac["step"] == 2) { drop = "wb_remnant_weak"; bag[drop] = 1; ac["step"] = 3; }
                else if (index == 1 && (int)ac["step"] == 4)
                {
                    drop = "wb_remnant_anger";
                    bag[drop] = 1;
                    if (!treasureClaimed) bag[MapItem] = 1;
                    ac["step"] = 5;
                }
                ac["bagRev"] = (long)ac["bagRev"] + 1;
            }
            else p["respawn" + index] = UnixNow + PreludeRespawn;
            var reply = new JObject
            {
                ["ok"] = true, ["replay"] = false, ["step"] = ac["step"], ["dropItemId"] = drop, ["dropToken"] = drop.Length > 0 ? "dz-" + Store.NewToken() : "",
                ["resultToken"] = "dr-" + Store.NewToken(), ["treasureClaimed"] = treasureClaimed, ["goldGranted"] = 0, ["expGranted"] = win ? 100 : 0,
                ["message"] = win ? "调查胜利！" : "调查战失败，残影将在" + PreludeRespawn + "秒后重新出现"
            };
            DzBag(a, ac, reply);
            results[token] = reply.DeepClone();
            Trim(results, 20);
            return Reply.Ok(reply);
        }

        Reply DzCollect(Account a, JToken d)
        {
            var ac = DzCampaignState(a);
            IEnumerable<string> Keys(JToken t) { return (t as JArray)?.Select(x => ((string)x ?? "").Trim().ToLowerInvariant()).Where(WbAttrs.Contains) ?? Enumerable.Empty<string>(); }
            var human = Keys(d["human"]).Concat(Keys(d["properties"])).Distinct().OrderBy(x => Array.IndexOf(WbAttrs, x)).ToList();
            var tank = Keys(d["tank"]).Concat(Keys(d["properties"])).Distinct().OrderBy(x => Array.IndexOf(WbAttrs, x)).ToList();
            var p = (JObject)ac["prelude"];
            p["human"] = new JArray(human);
            p["tank"] = new JArray(tank);
            int step = (int)ac["step"];
            bool complete = human.Count == 6 && tank.Count == 6;
            if (complete && (step == 6 || step == 7) && DzRunning())
            {
                DzGrantReward(a, p);
                ac["step"] = 8;
            }
            var reply = new JObject
            {
                ["need"] = 12, ["have"] = human.Count + tank.Count, ["step"] = ac["step"], ["source"] = 0,
                ["attrs"] = new JArray(human.Union(tank).OrderBy(x => Array.IndexOf(WbAttrs, x))), ["humanAttrs"] = new JArray(human),
                ["humanMissing"] = new JArray(WbAttrs.Except(human)), ["tankAttrs"] = new JArray(tank), ["tankMissing"] = new JArray(WbAttrs.Except(tank)),
                ["complete"] = complete
            };
            DzCounts(ac, reply);
            return Reply.Ok(reply);
        }

        void DzGrantReward(Account a, JObject p)
        {
            if ((bool?)p["rewarded"] == true) return;
            SendMail(a, "断章残影调查奖励", "属性武器收集完成，协会奖励声波武器", new JObject { ["items"] = new JArray(WbEquipment(a, PreludeReward, "worldboss:prelude")) });
            p["rewarded"] = true;
        }

        Reply DzClaim(Account a)
        {
            var ac = DzCampaignState(a);
            var p = (JObject)ac["prelude"];
            if ((int)ac["step"] != 7) return Reply.Err(2527, "暂不可领取收集奖励");
            DzGrantReward(a, p);
            ac["step"] = 8;
            return Reply.Ok(new JObject { ["ok"] = true, ["rewardItemId"] = PreludeReward, ["rewardItemNum"] = 1, ["message"] = "奖励已发放，请到邮箱领取" });
        }

        JObject DzRed(Account a)
        {
            var ac = DzCampaignState(a);
            int step = (int)ac["step"];
            return new JObject { ["red"] = DzRunning() && step < 8, ["step"] = step };
        }
    }
}
