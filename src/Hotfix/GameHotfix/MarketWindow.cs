/*
 * Drives the trading window. It has three tabs: listings on sale, the player's own listings, and
 * selling from the bag. Show records the tab and clears the status, and every path then reaches
 * Refresh. Refresh always reloads the wallet line, then either lists the bag locally (tab 2) or
 * asks the server for the first 20 listings of tab 0 or 1. Buy, take-down, claim and sell all go
 * through MailFeature.Commit and reload when they finish. The shared statics (_tab, _currency, the
 * input fields) live as long as the window object, which is built once.
 */
using System;
using Newtonsoft.Json.Linq;
using TorsaVia;
using UnityEngine;
using UnityEngine.UI;

namespace GameHotfix
{
    /// <summary>
    /// 交易行（op 18 列表 MarketListReq{filter 0 在售 / 1 我的上架, keyword}，22 钱包；上架 19、下架 20、购买 21、领取货款 34
    /// 都经 MailFeature.Commit 带存档检查点）。三页：在售（可买）、我的上架（可下架）、出售（背包里的物品按表头的价格和币种上架）。
    /// 上架先从背包拿走物品再备检查点，失败就放回；上架费按 EconomyAuthorityClient.MarketSale 的回执记账。推送 9302（卖出）到了就重拉。
    /// </summary>
    static class MarketWindow
    {
        const int OpList = 18, OpSell = 19, OpOff = 20, OpBuy = 21, OpWallet = 22, OpClaim = 34;
        static HotWindow _win;
        static Text _wallet;
        static InputField _keyword, _price;
        static Text _currencyText;
        /// <summary>
        /// _currency is 0 for gold and 1 for diamonds, and Money uses the same mapping. _tab is 0
        /// for on sale, 1 for my listings and 2 for sell.
        /// </summary>
        static int _currency, _tab;

        public static void Open()
        {
            if (_win == null)
            {
                _win = new HotWindow("MarketWindow", "交易行");
                var row = _win.HeadRow("Wallet", "钱包");
                _wallet = row.GetComponentInChildren<Text>();
                HotWindow.Button(row, "Claim", "领取货款", () => Commit(OpClaim, new JObject { ["id"] = 0 }, "货款已领取"));
                row = _win.HeadRow("Tabs", null);
                HotWindow.Button(row, "Browse", "在售", () => Show(0));
                HotWindow.Button(row, "Mine", "我的上架", () => Show(1));
                HotWindow.Button(row, "Sell", "出售", () => Show(2));
                row = _win.HeadRow("Search", "搜索物品名：");
                _keyword = HotWindow.Input(row, "Keyword", true);
                HotWindow.Button(row, "Go", "搜索", () => Show(0));
                row = _win.HeadRow("Price", "出售价格：");
                _price = HotWindow.Input(row, "Amount");
                _currencyText = HotWindow.Button(row, "Currency", "金币", () =>
                {
                    // 1 - x flips between 0 and 1: gold (0) becomes diamonds (1), and diamonds
                    // become gold again.
                    _currency = 1 - _currency;
                    _currencyText.text = Money(_currency);
                }).GetComponentInChildren<Text>();
            }
            _win.Show();
            Show(_tab);
        }

        /// <summary>推送 9302：自己的东西卖出了。</summary>
        public static void Changed() { if (_win != null && _win.IsOpen) Show(_tab); }

        static string Money(int currency) { return currency == 0 ? "金币" : "钻石"; }

        static void Show(int tab)
        {
            _tab = tab;
            _win.Status = "";
            Refresh();
        }

        static void Refresh()
        {
            // The wallet request is separate from the list request, and a failure in either one
            // only writes the status.
            HotNet.Ask(OpWallet, "{}", w => _wallet.text = "金币 " + w["gold"] + "｜钻石 " + w["diamond"] + "｜待领货款：金币 " + w["marketGold"] + " 钻石 " + w["marketDiamond"], Fail);
            if (_tab == 2)
            {
                ListBag();
                return;
            }
            int tab = _tab;
            // The keyword applies only to the on-sale tab. The my-listings tab always asks with an
            // empty keyword.
            var req = new MarketListReq { page = 1, size = 20, filter = tab, keyword = tab == 0 ? _keyword.text.Trim() : "" };
            HotNet.Ask(OpList, req, d =>
            {
                if (tab != _tab) return;   // 回包到时已换了页
                _win.ClearList();
                var list = d["list"] as JArray ?? new JArray();
                if (list.Count == 0) _win.ListRow("Empty", _tab == 0 ? "没有在售的商品" : "你没有上架的商品");
                foreach (JToken x in list)
                {
                    long id = (long)x["id"];
                    string state = (string)x["state"];
                    // On the on-sale tab the row names the seller. On my listings, state "on"
                    // shows the expiry, "sold" says payment is waiting, and any other state is
                    // shown as expired.
                    string text = (string)x["itemName"] + "｜" + x["price"] + " " + Money((int)x["currency"]) + "｜" +
                        (_tab == 0 ? "卖家 " + x["sellerName"] : state == "on" ? "在售至 " + x["expireAt"] : state == "sold" ? "已售出，货款待领取" : "已过期，领取货款时退回");
                    var row = _win.ListRow("L" + id, text);
                    // Buying is offered on every on-sale row. On my listings only rows still in
                    // state "on" can be taken down.
                    if (_tab == 0) HotWindow.Button(row, "Buy", "购买", () => Commit(OpBuy, new JObject { ["id"] = id }, "已买下，物品已放进背包"));
                    else if (state == "on") HotWindow.Button(row, "Off", "下架", () => Commit(OpOff, new JObject { ["id"] = id }, "已下架，物品已放回背包"));
                }
            }, Fail);
        }

        static void ListBag()
        {
            _win.ClearList();
            SavePlayer save = Native.Save();
            // A missing save, a null list or an empty list all show the same empty-bag row. Null
            // slots are skipped but still keep their index in the row key.
            if (save == null || save.items == null || save.items.Count == 0) { _win.ListRow("Empty", "背包是空的"); return; }
            for (int i = 0; i < save.items.Count; i++)
            {
                ItemInstance item = save.items[i];
                if (item == null) continue;
                var row = _win.ListRow("I" + i, Native.ItemName(item.id) + " ×" + item.num);
                // The button captures the item instance, not its index. Sell looks the item up
                // again when clicked, because the bag may have changed since.
                HotWindow.Button(row, "Sell", "上架", () => Sell(item));
            }
        }

        static void Sell(ItemInstance item)
        {
            long price;
            // The price must parse as a long greater than 0. For example, "", "abc", "0" and "-5"
            // all stop here with a prompt.
            if (!long.TryParse(_price.text.Trim(), out price) || price <= 0) { _win.Status = "请先填写出售价格"; return; }
            SavePlayer save = Native.Save();
            int index = save.items.IndexOf(item);
            // If the item has left the bag since the list was drawn, the click only redraws the
            // list.
            if (index < 0) { Refresh(); return; }
            var body = new JObject
            {
                ["itemJson"] = JsonUtility.ToJson(item), ["itemName"] = Native.ItemName(item.id), ["itemColor"] = 0,
                ["category"] = (int)item.itemType, ["price"] = price, ["currency"] = _currency
            };
            // 先从背包拿走，检查点里就没有它；服务器没收下就放回原处
            save.items.RemoveAt(index);
            // Gold is read after the item is removed and before the request. That amount goes to
            // EconomyAuthorityClient.MarketSale together with the reply data.
            int sent = save.gold;
            MailFeature.Commit(OpSell, body, data => EconomyAuthorityClient.MarketSale(data, sent), why =>
            {
                // The item is put back only on failure, and only if it is not already there.
                // Math.Min keeps the slot in range if the bag shrank: an item from index 5 in a
                // bag now holding 3 items is appended at index 3.
                if (why != null && !save.items.Contains(item)) save.items.Insert(Math.Min(index, save.items.Count), item);
                _win.Status = why ?? "已上架「" + Native.ItemName(item.id) + "」";
                Refresh();
            });
        }

        static void Commit(int op, JObject body, string done)
        {
            // The other commits credit the reply through MailFeature.Credit. Success shows the
            // given text, failure shows the error, and both reload.
            MailFeature.Commit(op, body, MailFeature.Credit, why => { _win.Status = why ?? done; Refresh(); });
        }

        static void Fail(string why) { if (_win != null) _win.Status = why; }
    }
}
