// Part of the game-server stand-in: NPC trade (57). TradeReq{kind (0 quote, 1 commit), biz (1 sell, 2 decompose),
// reqId, items:[{id, star, instanceId, num}]} -> TradeResp{ok, kind, biz, reqId, quotes:[{id, num, star, gold, legend,
// unknown, reason}], gold, legend, count, logId}. The server prices every line itself: selling pays 40% of the item's
// price (ItemData.GetSellGold) per piece, decomposing pays legendDropLevel x star per piece (ItemInstance.GetLegendNum).
// A commit is refused when a line has no price (unknown = 1) or an equipment piece was already sold or belongs to
// another account; an accepted commit mails the proceeds (rewardJson {gold} or {legend}) and is kept under its reqId,
// so the same reqId gets the same answer again without paying twice.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace ProgramServer
{
    partial class GameServer
    {
        const int TradeMaxLines = 100;

        void RegisterTradeOps()
        {
            m_Ops[57] = NpcTrade;
        }

        JObject Quote(Account a, JToken line, int biz)
        {
            string id = (string)line["id"] ?? "", instanceId = (string)line["instanceId"] ?? "";
            int num = (int?)line["num"] ?? 1, star = (int?)line["star"] ?? 0;
            var q = new JObject { ["id"] = id, ["num"] = num, ["star"] = star, ["gold"] = 0L, ["legend"] = 0L, ["unknown"] = 0, ["reason"] = "" };
            if (id.Length == 0 || num <= 0) { q["unknown"] = 1; q["reason"] = "物品或数量无效"; return q; }
            if (instanceId.Length > 0 && World("equipment")[instanceId] is JObject rec)
            {
                if ((long?)rec["owner"] != a.id) { q["unknown"] = 1; q["reason"] = "这件装备不属于你"; return q; }
                if (rec["sold"] != null || rec["consumed"] != null) { q["unknown"] = 1; q["reason"] = "这件装备已经处理过了"; return q; }
            }
            if (biz == 1)
            {
                int each = Data.SellGold(id);
                if (each < 0) { q["unknown"] = 1; q["reason"] = "服务器没有这件物品的牌价"; return q; }
                q["gold"] = (long)each * num;
                q["reason"] = "单价 " + each;
            }
            else
            {
                if (!Data.Items.TryGetValue(id, out var item)) { q["unknown"] = 1; q["reason"] = "服务器没有这件物品的资料"; return q; }
                if (star <= 0) { q["unknown"] = 1; q["reason"] = "没有传说词条，不能分解"; return q; }
                q["legend"] = (long)item.legendDropLevel * star * num;
                q["reason"] = "传说因子 " + item.legendDropLevel + "×" + star;
            }
            return q;
        }

        Reply NpcTrade(Session s, JToken d)
        {
            if (s.Account == null || !s.InZone) return NeedLogin();
            var a = s.Account;
            int kind = (int?)d["kind"] ?? 0, biz = (int?)d["biz"] ?? 0;
            string reqId = (string)d["reqId"] ?? "";
            if (biz != 1 && biz != 2) return Reply.Err(1301, "不支持的交易类型");
            var lines = d["items"] as JArray;
            if (lines == null || lines.Count == 0) return Reply.Err(1301, "没有选中任何东西");
            if (lines.Count > TradeMaxLines) return Reply.Err(1301, "一次最多处理 " + TradeMaxLines + " 件");
            var log = State(a, "npcTrade");
            if (kind == 1)
            {
                if (reqId.Length == 0) return Reply.Err(1301, "缺少请求编号");
                if (log[reqId] is JObject before) return Reply.Ok(before);
            }
            var quotes = lines.Select(l => Quote(a, l, biz)).ToList();
            var instances = lines.Select(l => (string)l["instanceId"] ?? "").Where(x => x.Length > 0).ToList();
            if (instances.Count != instances.Distinct().Count()) return Reply.Err(1301, "同一件装备出现了两次");
            long gold = quotes.Sum(q => (long)q["gold"]), legend = quotes.Sum(q => (long)q["legend"]);
            int count = quotes.Sum(q => (int)q["num"]);
            var resp = new JObject
            {
                ["ok"] = 1, ["kind"] = kind, ["biz"] = biz, ["reqId"] = reqId, ["quotes"] = new JArray(quotes),
                ["gold"] = gold, ["legend"] = legend, ["count"] = count, ["logId"] = 0L
            };
            if (kind != 1) return Reply.Ok(resp);
            var bad = quotes.Where(q => (int)q["unknown"] != 0).ToList();
            if (bad.Count > 0) return Reply.Err(1301, "无法处理：" + string.Join("，", bad.Select(q => q["id"] + "（" + q["reason"] + "）")));
            var reg = World("equipment");
            foreach (var l in lines)
            {
                var instanceId = (string)l["instanceId"] ?? "";
                if (instanceId.Length == 0) continue;
                if (!(reg[instanceId] is JObject rec)) { RegisterInstance(a, instanceId, (string)l["id"], "", (int?)l["star"] ?? 0, "unregistered"); rec = (JObject)reg[instanceId]; }
                rec[biz == 1 ? "sold" : "consumed"] = reqId;
            }
            long logId = ((long?)m_Store.world["nextTradeLogId"] ?? 1);
            m_Store.world["nextTradeLogId"] = logId + 1;
            resp["logId"] = logId;
            if (biz == 1 && gold > 0) SendMail(a, "NPC 收购款", "金币 " + gold, new JObject { ["gold"] = gold });
            else if (biz == 2 && legend > 0) SendMail(a, "装备分解所得", "传说因子 " + legend, new JObject { ["legend"] = legend });
            log[reqId] = resp;
            Trim(log, 200);
            Save();
            return Reply.Ok(resp);
        }
    }
}
