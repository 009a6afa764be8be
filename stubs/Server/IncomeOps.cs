// Part of the game-server stand-in: income (58). One op carries four requests, told apart by their fields:
// - opening {roomId, group, opening, dungeon, incomeProtocol:2, kind:"nativeBattleOpening"} -> {roomId}: kept with the room;
// - source query {roomId, incomeProtocol:2, kind:"nativeBattleSource"} -> {goldSourceId}: the room's latest battle run
//   (op 59) source, 1301 when the room has none;
// - verified claim (protocol 2) {reqId, items:[{src, gold, legend, proofIds, acceptCanonical, nativeFacts, nativeRented,
//   nativeVersion, nativeSummary, nativeSignature, nativeOpening, nativeGroup, nativeDungeon}], incomeProtocol:2}
//   -> {granted:[{src, reportedGold, grantedGold, canonicalGold}], rejected:[], verifiedIncomeReceipt:{incomeProtocol:2,
//   reqId, goldDelta, balanceAfter, feeRevision}}. One item per claim. reqId must be the client's identity of
//   (account, zone, src, sorted proofIds) (VerifiedIncomeJournalStore.Identity); a proof id is paid once. A battle claim
//   (acceptCanonical 1, proof "income-battle-native-<goldSourceId>") is paid the server's own figure: the settled
//   run's gold (op 60), else the gold of nativeFacts by the game data, else the reported gold; a nativeSignature must be
//   NativeSignature(nativeSummary). Other sources are paid what they report. The grant is added to the server's gold
//   and a paid receipt takes the next fee revision. The same reqId gets the same receipt again;
// - report (protocol 1, IncomeReportClient) {reqId, items:[{src, gold, legend, note, battleIds}], incomeProtocol:1}
//   -> {granted:[{src, reportedGold, grantedGold, reportedLegend, grantedLegend}], rejected:[{src, reportedGold,
//   grantedGold:0, reason}]}: income the client has already booked; recorded, battle ids must be this account's runs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ProgramServer
{
    partial class GameServer
    {
        const long IncomeMaxGold = 500000000;
        static readonly string[] IncomeSources = { "battle", "task", "bounty", "story", "decompose", "garvimex", "event" };

        void RegisterIncomeOps()
        {
            m_Ops[58] = Income;
        }

        /// <summary>The signature a battle server puts on a native battle summary (nativeSignature).</summary>
        internal static string NativeSignature(string summary) { return Sign("native-battle:" + (summary ?? "")); }

        /// <summary>VerifiedIncomeJournalStore.Identity: "ir-" + the first 16 bytes of SHA-256 of the request's identity.</summary>
        static string IncomeIdentity(long account, int zone, string src, string[] proofIds)
        {
            var sorted = (string[])proofIds.Clone();
            Array.Sort(sorted, StringComparer.Ordinal);
            var hash = SHA256.HashData(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { account, zone, src, proofIds = sorted })));
            return "ir-" + Convert.ToHexString(hash, 0, 16).ToLowerInvariant();
        }

        JObject IncomeState(Account a)
        {
            var st = State(a, "income");
            foreach (var k in new[] { "receipts", "proofs", "reports" })
                if (!(st[k] is JObject)) st[k] = new JObject();
            return st;
        }

        Reply Income(Session s, JToken d)
        {
            if (s.Account == null || !s.InZone) return NeedLogin();
            string kind = (string)d["kind"] ?? "";
            if (kind == "nativeBattleOpening") return BattleOpening(s, d);
            if (kind == "nativeBattleSource") return BattleSource(s, d);
            if (((int?)d["incomeProtocol"] ?? 1) == 2) return ClaimIncome(s, d);
            return ReportIncome(s, d);
        }

        Reply BattleOpening(Session s, JToken d)
        {
            long roomId = (long?)d["roomId"] ?? 0;
            if (roomId <= 0) return Reply.Err(1301, "缺少房间号");
            var rooms = World("rooms");
            var room = rooms[roomId.ToString()] as JObject ?? new JObject();
            room["opening"] = (string)d["opening"] ?? "";
            room["group"] = (string)d["group"] ?? "";
            room["dungeon"] = (string)d["dungeon"] ?? "";
            room["openedBy"] = s.Account.id;
            rooms[roomId.ToString()] = room;
            Trim(rooms, 2000);
            Save();
            return Reply.Ok(new { roomId });
        }

        Reply BattleSource(Session s, JToken d)
        {
            long roomId = (long?)d["roomId"] ?? 0;
            var source = (string)World("rooms")[roomId.ToString()]?["goldSourceId"];
            if (string.IsNullOrEmpty(source)) return Reply.Err(1301, "该房间没有战斗收益记录");
            var holders = World("goldSources")[source]?["members"] as JArray;
            if (holders != null && !holders.Any(x => (long)x == s.Account.id)) return Reply.Err(1301, "你不在该房间");
            return Reply.Ok(new { goldSourceId = source });
        }

        Reply ClaimIncome(Session s, JToken d)
        {
            var a = s.Account;
            string reqId = (string)d["reqId"] ?? "";
            var st = IncomeState(a);
            if (st["receipts"][reqId] is JObject before) return Reply.Ok(before);
            if (!(d["items"] is JArray items) || items.Count != 1) return Reply.Err(1301, "每次只能核对一笔收益");
            var it = items[0];
            string src = (string)it["src"] ?? "";
            long gold = (long?)it["gold"] ?? -1;
            bool canonical = ((int?)it["acceptCanonical"] ?? 0) == 1;
            var proofs = (it["proofIds"] as JArray)?.Select(x => (string)x ?? "").ToArray() ?? new string[0];
            if (src.Length == 0 || proofs.Length == 0 || proofs.Length > 100 || proofs.Distinct().Count() != proofs.Length
                || proofs.Any(p => p.Length == 0 || p.Length > 100 || !p.StartsWith("income-" + src + "-", StringComparison.Ordinal)))
                return Reply.Err(1301, "收益来源凭据不一致");
            if (gold < 0 || gold > IncomeMaxGold || (gold == 0 && !canonical)) return Reply.Err(1301, "金币收益超出范围");
            if (IncomeIdentity(a.id, s.ServerId, src, proofs) != reqId) return Reply.Err(1301, "收益请求编号与凭据不符");
            var used = (JObject)st["proofs"];
            if (proofs.Any(p => used[p] != null)) return Reply.Err(1301, "该收益已经入账");
            long granted = gold;
            if (canonical)
            {
                const string prefix = "income-battle-native-";
                if (src != "battle" || proofs.Length != 1 || !proofs[0].StartsWith(prefix, StringComparison.Ordinal))
                    return Reply.Err(1301, "战斗收益凭据无效");
                var source = World("goldSources")[proofs[0].Substring(prefix.Length)] as JObject;
                if (source == null || !(source["members"] as JArray ?? new JArray()).Any(x => (long)x == a.id))
                    return Reply.Err(1301, "未知的战斗收益来源");
                string signature = (string)it["nativeSignature"];
                if (!string.IsNullOrEmpty(signature) && signature != NativeSignature((string)it["nativeSummary"]))
                    return Reply.Err(1301, "战斗收益签名无效");
                granted = (long?)source["gold"] ?? EnemyGold((string)it["nativeFacts"]) ?? gold;
            }
            if (Gold(a) + granted > int.MaxValue) return Reply.Err(1301, "金币已达上限");
            if (granted != 0) Change(a, granted, 0, 0, "income:" + src);
            int revision = granted > 0 ? NextFeeRevision(a) : FeeRevision(a);
            var receipt = new JObject
            {
                ["granted"] = new JArray(new JObject { ["src"] = src, ["reportedGold"] = gold, ["grantedGold"] = granted, ["canonicalGold"] = canonical ? 1 : 0 }),
                ["rejected"] = new JArray(),
                ["verifiedIncomeReceipt"] = new JObject
                {
                    ["incomeProtocol"] = 2, ["reqId"] = reqId, ["goldDelta"] = granted, ["balanceAfter"] = Gold(a), ["feeRevision"] = revision
                }
            };
            foreach (var p in proofs) used[p] = reqId;
            ((JObject)st["receipts"])[reqId] = receipt;
            Trim((JObject)st["receipts"], 500);
            Trim(used, 5000);
            Save();
            return Reply.Ok(receipt);
        }

        Reply ReportIncome(Session s, JToken d)
        {
            var a = s.Account;
            string reqId = (string)d["reqId"] ?? "";
            if (reqId.Length == 0 || !(d["items"] is JArray items)) return Reply.Err(1301, "收入上报不完整");
            var reports = (JObject)IncomeState(a)["reports"];
            if (reports[reqId] is JObject before) return Reply.Ok(before);
            var runs = State(a, "battleRuns");
            var granted = new JArray();
            var rejected = new JArray();
            foreach (var it in items)
            {
                string src = (string)it["src"] ?? "";
                long gold = (long?)it["gold"] ?? 0, legend = (long?)it["legend"] ?? 0;
                var battles = (it["battleIds"] as JArray)?.Select(x => (string)x).ToList() ?? new List<string>();
                string why = !IncomeSources.Contains(src) ? "未知的收入来源"
                    : gold < 0 || legend < 0 || gold > IncomeMaxGold ? "金额超出范围"
                    : battles.Any(b => runs[b ?? ""] == null) ? "未知的战斗编号" : null;
                if (why != null)
                    rejected.Add(new JObject { ["src"] = src, ["reportedGold"] = gold, ["grantedGold"] = 0, ["reason"] = why });
                else
                    granted.Add(new JObject { ["src"] = src, ["reportedGold"] = gold, ["grantedGold"] = gold, ["reportedLegend"] = legend, ["grantedLegend"] = legend });
            }
            var resp = new JObject { ["granted"] = granted, ["rejected"] = rejected };
            reports[reqId] = resp;
            Trim(reports, 500);
            Save();
            return Reply.Ok(resp);
        }
    }
}
