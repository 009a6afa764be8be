// Part of the game-server stand-in: the account's money as the server sees it, and the ops that report or reconcile it.
// Gold and legend factors live in the cloud archive; what the server grants or charges after the last archive is kept
// as a change on top of that archive (a newer archive already carries it, so older changes drop out). Diamonds and
// the market wallet are server-side only. The fee revision (SavePlayer eventDic "__market_fee_revision_v1") counts
// the receipts that changed gold; the client applies a receipt only when its revision is its own + 1.
// 94 equipment operation report EquipmentOperationReport{reqId, op, instanceId, itemId, affixBefore, affixAfter, note,
//    starBefore, starAfter, costStone, costGold, costLegend, costDiamond, consumed[]} -> {reqId, authority}
// 95 authority query {} -> EconomyAuthoritySnapshot{mode, goldAuth, corrected, gold, reason}
// 96 authority sync ValueBox<int>{value: the client's gold} -> the same snapshot, corrected when it differs from the
//    server's; a correction is also pushed as 9423 EconomyAuthorityEnvelope{authority, reason}.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace ProgramServer
{
    partial class GameServer
    {
        const string RevisionKey = "__market_fee_revision_v1";
        const string StoneId = "tjs_0001";
        readonly int m_StartDiamonds = Program.Setting("PROGRAM_START_DIAMONDS", 0);

        void RegisterEconomyOps()
        {
            m_Ops[94] = EquipmentOperation;
            m_Ops[95] = (s, d) => s.Account == null || !s.InZone ? NeedLogin() : Reply.Ok(Authority(s.Account));
            m_Ops[96] = SyncAuthority;
        }

        JObject Economy(Account a)
        {
            var e = State(a, "economy");
            if (e["deltas"] == null) e["deltas"] = new JArray();
            if (e["diamond"] == null) e["diamond"] = m_StartDiamonds;
            return e;
        }

        long LedgerBase(Account a) { return a.archive?.updatedAtMs ?? 0; }

        /// <summary>What was granted or charged on top of the current archive.</summary>
        (long gold, long legend, long stones) Pending(Account a)
        {
            long b = LedgerBase(a), gold = 0, legend = 0, stones = 0;
            foreach (var d in (JArray)Economy(a)["deltas"])
            {
                if ((long?)d["base"] != b) continue;
                gold += (long?)d["gold"] ?? 0; legend += (long?)d["legend"] ?? 0; stones += (long?)d["stones"] ?? 0;
            }
            return (gold, legend, stones);
        }

        long Gold(Account a) { return Math.Max(0, (a.archive?.gold ?? 0) + Pending(a).gold); }

        long Legend(Account a) { return Math.Max(0, ((long?)ArchiveJson(a)?["legend"] ?? 0) + Pending(a).legend); }

        long Stones(Account a)
        {
            long n = ArchiveItems(ArchiveJson(a)).Where(x => x.store && (string)x.item["id"] == StoneId).Sum(x => (long?)x.item["num"] ?? 0);
            return Math.Max(0, n + Pending(a).stones);
        }

        /// <summary>Records a grant (+) or charge (-) made after the current archive.</summary>
        void Change(Account a, long gold, long legend, long stones, string why)
        {
            long b = LedgerBase(a);
            var deltas = (JArray)Economy(a)["deltas"];
            foreach (var old in deltas.Where(x => (long?)x["base"] != b).ToList()) old.Remove();
            deltas.Add(new JObject { ["base"] = b, ["gold"] = gold, ["legend"] = legend, ["stones"] = stones, ["why"] = why, ["atMs"] = Store.NowMs() });
        }

        int FeeRevision(Account a)
        {
            var e = Economy(a);
            return Math.Max((int?)e["feeRevision"] ?? 0, EventStat(ArchiveJson(a), RevisionKey));
        }

        int NextFeeRevision(Account a)
        {
            int r = FeeRevision(a) + 1;
            Economy(a)["feeRevision"] = r;
            return r;
        }

        long Diamonds(Account a) { return (long?)Economy(a)["diamond"] ?? 0; }

        void AddDiamonds(Account a, long n) { Economy(a)["diamond"] = Math.Max(0, Diamonds(a) + n); }

        /// <summary>EconomyAuthoritySnapshot: gold is authoritative once the account has a cloud archive.</summary>
        JObject Authority(Account a, bool corrected = false, string reason = "")
        {
            return new JObject
            {
                ["mode"] = 1, ["goldAuth"] = a.archive != null, ["corrected"] = corrected,
                ["gold"] = a.archive != null ? (JToken)Gold(a) : JValue.CreateNull(), ["reason"] = reason ?? ""
            };
        }

        /// <summary>EconomyAuthorityEnvelope, the shape mutation replies carry for EconomyAuthorityClient.SaveReceipt.</summary>
        JObject Envelope(Account a, bool corrected = false, string reason = "")
        {
            return new JObject { ["authority"] = Authority(a, corrected, reason), ["reason"] = reason ?? "" };
        }

        void PushAuthority(Account a, string reason)
        {
            PushTo(a.id, 9423, Envelope(a, true, reason).ToString(Newtonsoft.Json.Formatting.None));
        }

        Reply SyncAuthority(Session s, JToken d)
        {
            if (s.Account == null || !s.InZone) return NeedLogin();
            var a = s.Account;
            // ValueBox<int> is written by JsonUtility as {"value": n}; a bare number is read the same way
            JToken v = d.Type == JTokenType.Object ? d["value"] ?? ((JObject)d).Properties().Select(p => p.Value).FirstOrDefault(x => x.Type == JTokenType.Integer) : d;
            if (v == null || v.Type != JTokenType.Integer) return Reply.Err(1301, "金币数值缺失");
            if (a.archive == null) return Reply.Ok(Authority(a));
            bool corrected = (long)v != Gold(a);
            const string reason = "金币已按服务器记录校正";
            if (!corrected) return Reply.Ok(Authority(a));
            PushAuthority(a, reason);
            return Reply.Ok(Authority(a, true, reason));
        }

        Reply EquipmentOperation(Session s, JToken d)
        {
            if (s.Account == null || !s.InZone) return NeedLogin();
            var a = s.Account;
            string reqId = (string)d["reqId"] ?? "", instanceId = (string)d["instanceId"] ?? "", itemId = (string)d["itemId"] ?? "";
            if (reqId.Length == 0 || instanceId.Length == 0) return Reply.Err(1301, "装备操作记录不完整");
            var done = State(a, "equipmentOps");
            if (done[reqId] != null) return Reply.Ok(new JObject { ["reqId"] = reqId, ["replay"] = 1, ["authority"] = Authority(a) });
            long gold = Math.Max(0, (long?)d["costGold"] ?? 0), legend = Math.Max(0, (long?)d["costLegend"] ?? 0);
            long diamond = Math.Max(0, (long?)d["costDiamond"] ?? 0), stones = Math.Max(0, (long?)d["costStone"] ?? 0);
            var reg = World("equipment");
            var rec = reg[instanceId] as JObject;
            if (rec != null && (long?)rec["owner"] != a.id) return Reply.Err(1301, "装备不属于当前账号");
            if (diamond > Diamonds(a)) return Reply.Err(1301, "钻石不足");
            var consumed = (d["consumed"] as JArray)?.Select(x => (string)x).Where(x => !string.IsNullOrEmpty(x)).ToList() ?? new List<string>();
            foreach (var c in consumed)
                if (reg[c] is JObject cr && (long?)cr["owner"] != a.id) return Reply.Err(1301, "材料不属于当前账号");
            if (rec == null) RegisterInstance(a, instanceId, itemId, (string)d["affixAfter"], (int?)d["starAfter"] ?? 0, "report");
            else { rec["affixId"] = (string)d["affixAfter"] ?? ""; rec["affixStar"] = (int?)d["starAfter"] ?? 0; }
            foreach (var c in consumed)
            {
                if (!(reg[c] is JObject cr)) { RegisterInstance(a, c, "", "", 0, "report"); cr = (JObject)reg[c]; }
                cr["consumed"] = reqId;
            }
            // the client has already spent these locally; the server follows so its balance stays the archive's + changes
            if (gold > 0 || legend > 0 || stones > 0) Change(a, -gold, -legend, -stones, "equipment:" + (string)d["op"]);
            if (diamond > 0) AddDiamonds(a, -diamond);
            done[reqId] = new JObject { ["op"] = (string)d["op"] ?? "", ["instanceId"] = instanceId, ["atMs"] = Store.NowMs() };
            Trim(done, 500);
            Save();
            return Reply.Ok(new JObject { ["reqId"] = reqId, ["replay"] = 0, ["authority"] = Authority(a) });
        }
    }
}
