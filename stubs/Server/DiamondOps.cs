// Part of the game-server stand-in: the diamond tank catalogue (46), spoken as ChatSendReq{channel:0,
// target:"__diamond_catalog__", content}. Diamonds are the account's server-side balance (see EconomyOps).
// content "status" -> {purchases:[Receipt]}; content "buy:<goods>" or a JSON object {"action":"buy", "goods", "price",
// "slots":[{container, index, id, affixId, affixStar}]} -> Receipt{goods, tankId, receiptId, owned:1, recoverable,
// charged, price, slots:[{container ("holes" | "computer" | "engine"), index, id, instanceId ("EQ-..."), affixId,
// affixStar}]}. The server's price is 600 diamonds for each of tank_smzz, tank_xslm, tank_ltcj; a purchase is charged
// once per account (buying again answers the first receipt). The parts come from the tank's TankConfig when the server
// has the game data, else from the slots the request lists; every part gets an instance id. recoverable is 1 until
// the account's archive holds the tank (TankStat.id = tankId).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace ProgramServer
{
    partial class GameServer
    {
        const string DiamondCatalogTarget = "__diamond_catalog__";
        const int DiamondTankPrice = 600;
        static readonly string[] DiamondTanks = { "tank_smzz", "tank_xslm", "tank_ltcj" };

        void RegisterDiamondOps()
        {
            m_Ops[46] = DiamondCatalog;
        }

        JObject DiamondReceipts(Account a) { return State(a, "diamondTanks"); }

        JObject WithRecoverable(Account a, JToken receipt)
        {
            var r = (JObject)receipt.DeepClone();
            var tanks = ArchiveJson(a)?["tanks"] as JArray;
            bool delivered = tanks != null && tanks.Any(t => (string)t?["id"] == (string)r["tankId"]);
            r["recoverable"] = delivered ? 0 : 1;
            return r;
        }

        Reply DiamondCatalog(Session s, JToken d)
        {
            if (s.Account == null || !s.InZone) return NeedLogin();
            if ((string)d["target"] != DiamondCatalogTarget) return Reply.Err(1301, "未知的商品目录");
            var a = s.Account;
            string content = ((string)d["content"] ?? "").Trim();
            if (content == "status")
                return Reply.Ok(new JObject { ["purchases"] = new JArray(DiamondReceipts(a).Properties().Select(p => WithRecoverable(a, p.Value))) });
            JObject buy;
            if (content.StartsWith("buy:")) buy = new JObject { ["action"] = "buy", ["goods"] = content.Substring(4).Trim() };
            else
            {
                try { buy = JObject.Parse(content); }
                catch (Exception) { return Reply.Err(1301, "未知的商品操作"); }
            }
            if ((string)buy["action"] != "buy") return Reply.Err(1301, "未知的商品操作");
            string goods = (string)buy["goods"] ?? "";
            if (!DiamondTanks.Contains(goods)) return Reply.Err(1301, "该战车不在钻石商品中");
            if (buy["price"] != null && (int)buy["price"] != DiamondTankPrice) return Reply.Err(1301, "价格已变化，请重新打开图鉴");
            var receipts = DiamondReceipts(a);
            if (receipts[goods] != null) return Reply.Ok(WithRecoverable(a, receipts[goods]));
            if (Diamonds(a) < DiamondTankPrice) return Reply.Err(1322, "钻石不足");
            var parts = new List<(string container, int index, string id, string affixId, int affixStar)>();
            if (Data.Tanks.TryGetValue(goods, out var tank))
            {
                for (int i = 0; i < tank.holes.Length; i++)
                {
                    if (string.IsNullOrEmpty(tank.holes[i])) continue;
                    int star = i < tank.holesAffixStar.Length ? tank.holesAffixStar[i] : 0;
                    var pool = Data.AffixPool(Data.TypeOf(tank.holes[i]));
                    bool affixed = star > 0 && pool != null && pool.Count > 0;
                    parts.Add(("holes", i, tank.holes[i], affixed ? pool[m_Random.Next(pool.Count)] : "", affixed ? Math.Min(star, 10) : 0));
                }
                for (int i = 0; i < tank.computer.Length; i++)
                    if (!string.IsNullOrEmpty(tank.computer[i])) parts.Add(("computer", i, tank.computer[i], "", 0));
                for (int i = 0; i < tank.engine.Length; i++)
                    if (!string.IsNullOrEmpty(tank.engine[i])) parts.Add(("engine", i, tank.engine[i], "", 0));
            }
            else
            {
                foreach (var sl in buy["slots"] as JArray ?? new JArray())
                {
                    string container = (string)sl["container"] ?? "", id = (string)sl["id"] ?? "";
                    int index = (int?)sl["index"] ?? -1, star = Math.Clamp((int?)sl["affixStar"] ?? 0, 0, 10);
                    if ((container != "holes" && container != "computer" && container != "engine") || index < 0 || id.Length == 0)
                        return Reply.Err(1301, "战车部件清单无效");
                    parts.Add((container, index, id, star > 0 ? (string)sl["affixId"] ?? "" : "", star));
                }
                if (parts.Count == 0) return Reply.Err(1301, "服务器没有这辆战车的配置");
                if (parts.Select(p => p.container + p.index).Distinct().Count() != parts.Count) return Reply.Err(1301, "战车部件清单无效");
            }
            AddDiamonds(a, -DiamondTankPrice);
            string receiptId = "dt-" + Store.NewToken();
            var slots = new JArray();
            foreach (var p in parts)
            {
                var instanceId = NewInstanceId();
                RegisterInstance(a, instanceId, p.id, p.affixId, p.affixStar, "diamond:" + receiptId);
                slots.Add(new JObject
                {
                    ["container"] = p.container, ["index"] = p.index, ["id"] = p.id, ["instanceId"] = instanceId,
                    ["affixId"] = p.affixId, ["affixStar"] = p.affixStar
                });
            }
            var receipt = new JObject
            {
                ["goods"] = goods, ["tankId"] = goods + m_Random.Next(100000, 1000000), ["receiptId"] = receiptId, ["owned"] = 1,
                ["recoverable"] = 1, ["charged"] = DiamondTankPrice, ["price"] = DiamondTankPrice, ["slots"] = slots,
                ["atMs"] = Store.NowMs()
            };
            receipts[goods] = receipt;
            Save();
            return Reply.Ok(WithRecoverable(a, receipt));
        }
    }
}
