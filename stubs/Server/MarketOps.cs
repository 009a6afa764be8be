// Part of the game-server stand-in: the players' market and the account wallet.
// MarketItemDto{id, price, currency (0 gold, 1 diamond), itemJson (ItemInstance JSON), itemName, sellerName,
// expireAt ("yyyy-MM-dd HH:mm"), itemColor, category, state ("on" | "sold" | "off" | "expired"), claimed}.
// 18 list MarketListReq{page (from 1), size, filter (0 on sale, 1 my own listings), keyword (in itemName), category
//    (0 all)} -> MarketListResult{list, total, page, pages}; 1323 keyword too long.
// 19 on sell {itemJson, itemName, itemColor, category, price, currency} -> {id, fee, feeCurrency, balanceAfter, authority}:
//    the listing fee is 5% of the price (at least 1) in the listing's currency, charged at once (balanceAfter is the
//    gold after a gold fee, else null); 1322 when the seller cannot pay it. A listing lasts 48 hours.
// 20 off sell MarketOpReq{id} -> {id, itemJson}: the seller takes an unsold piece back.
// 21 buy MarketOpReq{id} -> {id, itemJson, price, currency, authority, wallet}: the buyer pays at once and gets the
//    piece in the reply; the price goes to the seller's wallet, and the seller is told by push 9302 MarketPushMsg{action
//    (1 sold), id, itemName, price, currency, text}. 1320 no such listing, 1321 no longer on sale, 1322 not enough money.
// 22 wallet {} -> WalletDto{gold (the server's gold), diamond, marketGold, marketDiamond (sales not yet claimed)}
// 34 claim MarketOpReq{id (0: everything)} -> {gold, diamond, items:[itemJson of expired pieces], claimed:[id],
//    authority, wallet}: sales move from the wallet to the account, expired pieces go back to the seller.
// 19, 21 and 34 may carry the archive they are based on ("checkpoint" / "archiveHash", see MailOps).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ProgramServer
{
    partial class GameServer
    {
        const long MarketListMs = 48L * 3600 * 1000;
        const int MarketMaxListings = 20;
        const long MarketMaxPrice = 1000000000;

        void RegisterMarketOps()
        {
            m_Ops[18] = MarketList;
            m_Ops[19] = MarketOnSell;
            m_Ops[20] = MarketOffSell;
            m_Ops[21] = MarketBuy;
            m_Ops[22] = (s, d) => s.Account == null || !s.InZone ? NeedLogin() : Reply.Ok(Wallet(s.Account));
            m_Ops[34] = MarketClaim;
        }

        JArray Listings()
        {
            var m = World("market");
            if (!(m["listings"] is JArray l)) m["listings"] = l = new JArray();
            long now = Store.NowMs();
            foreach (var x in l.Where(x => (string)x["state"] == "on" && (long)x["expireMs"] <= now)) x["state"] = "expired";
            return l;
        }

        JObject Wallet(Account a)
        {
            var e = Economy(a);
            return new JObject
            {
                ["gold"] = Gold(a), ["diamond"] = Diamonds(a), ["marketGold"] = (long?)e["marketGold"] ?? 0, ["marketDiamond"] = (long?)e["marketDiamond"] ?? 0
            };
        }

        static JObject MarketDto(JToken x)
        {
            return new JObject
            {
                ["id"] = x["id"], ["price"] = x["price"], ["currency"] = x["currency"], ["itemJson"] = x["itemJson"], ["itemName"] = x["itemName"],
                ["sellerName"] = x["sellerName"], ["expireAt"] = DateTimeOffset.FromUnixTimeMilliseconds((long)x["expireMs"]).LocalDateTime.ToString("yyyy-MM-dd HH:mm"),
                ["itemColor"] = x["itemColor"], ["category"] = x["category"], ["state"] = x["state"], ["claimed"] = x["claimed"]
            };
        }

        Reply MarketList(Session s, JToken d)
        {
            if (s.Account == null || !s.InZone) return NeedLogin();
            string keyword = ((string)d["keyword"] ?? "").Trim();
            if (keyword.Length > 20) return Reply.Err(1323, "关键字太长");
            int filter = (int?)d["filter"] ?? 0, category = (int?)d["category"] ?? 0;
            var (page, size) = Paging(d, 20);
            var rows = Listings().Reverse()
                .Where(x => filter == 1 ? (long)x["seller"] == s.Account.id && !(bool)x["claimed"] : (string)x["state"] == "on")
                .Where(x => category == 0 || (int)x["category"] == category)
                .Where(x => keyword.Length == 0 || ((string)x["itemName"] ?? "").Contains(keyword))
                .ToList();
            int pages = Math.Max(1, (rows.Count + size - 1) / size);
            page = Math.Clamp(page, 1, pages);
            return Reply.Ok(new JObject
            {
                ["list"] = new JArray(rows.Skip((page - 1) * size).Take(size).Select(MarketDto)), ["total"] = rows.Count, ["page"] = page, ["pages"] = pages
            });
        }

        Reply MarketOnSell(Session s, JToken d)
        {
            if (s.Account == null || !s.InZone) return NeedLogin();
            var a = s.Account;
            long price = (long?)d["price"] ?? 0;
            int currency = (int?)d["currency"] ?? 0;
            string name = ((string)d["itemName"] ?? "").Trim();
            if (price <= 0 || price > MarketMaxPrice || (currency != 0 && currency != 1)) return Reply.Err(1301, "价格无效");
            if (name.Length > 30) return Reply.Err(1323, "名称太长");
            JObject item;
            try { item = JObject.Parse((string)d["itemJson"] ?? ""); }
            catch (JsonException) { return Reply.Err(1301, "物品数据无效"); }
            if (string.IsNullOrEmpty((string)item["id"]) || ((int?)item["num"] ?? 1) <= 0) return Reply.Err(1301, "物品数据无效");
            var listings = Listings();
            if (listings.Count(x => (long)x["seller"] == a.id && (string)x["state"] == "on") >= MarketMaxListings)
                return Reply.Err(1301, "同时上架的商品已达上限");
            string instanceId = (string)item["instanceId"] ?? "";
            var reg = World("equipment");
            if (instanceId.Length > 0)
            {
                if (reg[instanceId] is JObject rec && ((long?)rec["owner"] != a.id || rec["sold"] != null || rec["consumed"] != null))
                    return Reply.Err(1301, "这件装备不能上架");
                if (listings.Any(x => (string)x["state"] == "on" && (string)x["instanceId"] == instanceId)) return Reply.Err(1301, "这件装备已经在售");
            }
            long fee = Math.Max(1, (price * 5 + 99) / 100);
            if (currency == 0 ? Gold(a) < fee : Diamonds(a) < fee) return Reply.Err(1322, "手续费不足");
            var rejected = AcceptCheckpoint(s, d);
            if (rejected != null) return rejected;
            if (currency == 0 ? Gold(a) < fee : Diamonds(a) < fee) return Reply.Err(1322, "手续费不足");
            if (currency == 0) Change(a, -fee, 0, 0, "market-fee");
            else AddDiamonds(a, -fee);
            long id = ((long?)World("market")["nextId"] ?? 1);
            World("market")["nextId"] = id + 1;
            long now = Store.NowMs();
            listings.Add(new JObject
            {
                ["id"] = id, ["seller"] = a.id, ["sellerName"] = NameOf(a), ["itemJson"] = item.ToString(Formatting.None),
                ["instanceId"] = instanceId, ["itemName"] = name.Length > 0 ? name : (string)item["id"], ["itemColor"] = (int?)d["itemColor"] ?? 0,
                ["category"] = (int?)d["category"] ?? 0, ["price"] = price, ["currency"] = currency, ["fee"] = fee,
                ["listedMs"] = now, ["expireMs"] = now + MarketListMs, ["state"] = "on", ["claimed"] = false
            });
            if (instanceId.Length > 0)
            {
                if (!(reg[instanceId] is JObject rec)) RegisterInstance(a, instanceId, (string)item["id"], (string)item["affixId"], (int?)item["affixStar"] ?? 0, "unregistered");
            }
            Save();
            return Reply.Ok(new JObject
            {
                ["id"] = id, ["fee"] = fee, ["feeCurrency"] = currency, ["balanceAfter"] = currency == 0 ? (JToken)Gold(a) : JValue.CreateNull(),
                ["authority"] = Authority(a)
            });
        }

        JToken FindListing(long id) { return Listings().FirstOrDefault(x => (long)x["id"] == id); }

        Reply MarketOffSell(Session s, JToken d)
        {
            if (s.Account == null || !s.InZone) return NeedLogin();
            var x = FindListing((long?)d["id"] ?? 0);
            if (x == null || (long)x["seller"] != s.Account.id) return Reply.Err(1320, "商品不存在");
            if ((string)x["state"] != "on") return Reply.Err(1321, "商品已不在售");
            x["state"] = "off";
            x["claimed"] = true;
            Save();
            return Reply.Ok(new JObject { ["id"] = x["id"], ["itemJson"] = x["itemJson"] });
        }

        Reply MarketBuy(Session s, JToken d)
        {
            if (s.Account == null || !s.InZone) return NeedLogin();
            var a = s.Account;
            var x = FindListing((long?)d["id"] ?? 0);
            if (x == null) return Reply.Err(1320, "商品不存在");
            if ((string)x["state"] != "on") return Reply.Err(1321, "商品已下架或售出");
            if ((long)x["seller"] == a.id) return Reply.Err(1301, "不能购买自己的商品");
            long price = (long)x["price"];
            int currency = (int)x["currency"];
            if (currency == 0 ? Gold(a) < price : Diamonds(a) < price) return Reply.Err(1322, currency == 0 ? "金币不足" : "钻石不足");
            var rejected = AcceptCheckpoint(s, d);
            if (rejected != null) return rejected;
            if (currency == 0 ? Gold(a) < price : Diamonds(a) < price) return Reply.Err(1322, currency == 0 ? "金币不足" : "钻石不足");
            if (currency == 0) Change(a, -price, 0, 0, "market-buy");
            else AddDiamonds(a, -price);
            var seller = m_Store.ById((long)x["seller"]);
            if (seller != null)
            {
                var e = Economy(seller);
                string key = currency == 0 ? "marketGold" : "marketDiamond";
                e[key] = ((long?)e[key] ?? 0) + price;
            }
            x["state"] = "sold";
            x["buyer"] = a.id;
            x["soldMs"] = Store.NowMs();
            string instanceId = (string)x["instanceId"] ?? "";
            if (instanceId.Length > 0 && World("equipment")[instanceId] is JObject rec) rec["owner"] = a.id;
            if (seller != null)
                PushTo(seller.id, 9302, new JObject
                {
                    ["action"] = 1, ["id"] = x["id"], ["itemName"] = x["itemName"], ["price"] = price, ["currency"] = currency,
                    ["text"] = "你的「" + x["itemName"] + "」已售出，" + price + (currency == 0 ? " 金币" : " 钻石") + "待领取"
                }.ToString(Formatting.None));
            Save();
            return Reply.Ok(new JObject
            {
                ["id"] = x["id"], ["itemJson"] = x["itemJson"], ["price"] = price, ["currency"] = currency, ["authority"] = Authority(a), ["wallet"] = Wallet(a)
            });
        }

        Reply MarketClaim(Session s, JToken d)
        {
            if (s.Account == null || !s.InZone) return NeedLogin();
            var a = s.Account;
            long id = (long?)d["id"] ?? 0;
            var mine = Listings().Where(x => (long)x["seller"] == a.id && !(bool)x["claimed"] && ((string)x["state"] == "sold" || (string)x["state"] == "expired"))
                .Where(x => id == 0 || (long)x["id"] == id).ToList();
            if (mine.Count == 0) return Reply.Err(id == 0 ? 1301 : 1320, "没有可领取的款项或物品");
            var rejected = AcceptCheckpoint(s, d);
            if (rejected != null) return rejected;
            var e = Economy(a);
            long gold = 0, diamond = 0;
            var items = new JArray();
            foreach (var x in mine)
            {
                if ((string)x["state"] == "sold")
                {
                    if ((int)x["currency"] == 0) gold += (long)x["price"]; else diamond += (long)x["price"];
                }
                else items.Add(x["itemJson"]);
                x["claimed"] = true;
            }
            e["marketGold"] = Math.Max(0, ((long?)e["marketGold"] ?? 0) - gold);
            e["marketDiamond"] = Math.Max(0, ((long?)e["marketDiamond"] ?? 0) - diamond);
            if (gold > 0) Change(a, gold, 0, 0, "market-claim");
            if (diamond > 0) AddDiamonds(a, diamond);
            Save();
            return Reply.Ok(new JObject
            {
                ["gold"] = gold, ["diamond"] = diamond, ["items"] = items, ["claimed"] = new JArray(mine.Select(x => x["id"])),
                ["authority"] = Authority(a), ["wallet"] = Wallet(a)
            });
        }
    }
}
