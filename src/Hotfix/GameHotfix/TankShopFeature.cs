/*
 * Handles a diamond tank purchase requested by the catalog panel. Buy splits "id|price", validates
 * it and starts BuyAsync. BuyAsync sends op 46 and sorts the outcome into success, server refusal
 * or unknown. Every path reports back through DiamondTankCatalogPanel.CompletePurchase exactly
 * once. A receipt counts as success only when DiamondTankPurchaseState.ApplyReceipt accepts it.
 */
using System;
using TorsaVia;
using UnityEngine;

namespace GameHotfix
{
    /// <summary>
    /// 钻石战车购买（DiamondTankCatalogPanel.Purchase 调 Buy("战车id|价格")）。
    /// 服务端须知：op 46 ChatSendReq{channel:0, target:"__diamond_catalog__", content:"buy:&lt;战车id&gt;"}
    ///   → 回执 DiamondTankPurchaseState.Receipt（重复购买回第一次的回执）；1322 = 钻石不足。
    /// 回执交给 DiamondTankPurchaseState.ApplyReceipt（记账并把战车放进存档），结果回给 DiamondTankCatalogPanel.CompletePurchase。
    /// </summary>
    public static class TankShopFeature
    {
        const int OpCatalog = 46;
        const string CatalogTarget = "__diamond_catalog__";
        const string Unconfirmed = "购买结果待确认，请先检查余额和战车列表。";

        public static void Buy(string goodsAndPrice)
        {
            // Split always returns at least one element, so parts[0] is safe even for null or
            // empty input.
            string[] parts = (goodsAndPrice ?? "").Split('|');
            string goods = parts[0].Trim();
            int price;
            // For example, "T01|300" gives goods "T01" and price 300. "T01", "|300" and "T01|0"
            // are all rejected. The price is only used in the log line below.
            if (goods.Length == 0 || parts.Length < 2 || !int.TryParse(parts[1], out price) || price <= 0)
            {
                DiamondTankCatalogPanel.CompletePurchase(goods, false, "购买参数无效，请重新打开图鉴。");
                return;
            }
            BuyAsync(goods, price);
        }

        static async void BuyAsync(string goods, int price)
        {
            // This is async void, so nothing awaits it. Every path must report to the panel
            // itself, and request exceptions are caught below.
            NetManager net = NetManager.Instance;
            if (net == null || !net.Connected)
            {
                DiamondTankCatalogPanel.CompletePurchase(goods, false, "网络未连接，请联网后重试。");
                return;
            }
            NetMsg reply;
            try
            {
                reply = await net.RequestAsync(OpCatalog, new ChatSendReq { channel = 0, target = CatalogTarget, content = "buy:" + goods }, 10000);
            }
            catch (Exception ex)
            {
                Debug.LogWarning("[Hotfix] 钻石战车购买请求异常：" + ex.Message);
                reply = null;
            }
            if (reply == null || reply.code < 0)
            {
                // 请求可能已到服务器：结果未知，让面板提示玩家先核对
                DiamondTankCatalogPanel.CompletePurchase(goods, false, Unconfirmed);
                return;
            }
            // A positive code is a refusal the server decided. Its message, if any, is shown to
            // the player, for example for code 1322 when diamonds are short.
            if (reply.code != 0)
            {
                HotfixBridge.Log("钻石战车 " + goods + " 购买被拒：" + reply.code + " " + reply.msg);
                DiamondTankCatalogPanel.CompletePurchase(goods, false, string.IsNullOrEmpty(reply.msg) ? "购买未完成，请稍后再试。" : reply.msg);
                return;
            }
            HotfixBridge.Log("钻石战车 " + goods + " 购买回执（" + price + " 钻石）：" + reply.data);
            // If the receipt is not applied but the tank is already recorded as purchased, the
            // player is told to re-log. Otherwise the result is treated as unconfirmed.
            if (DiamondTankPurchaseState.ApplyReceipt(goods, reply.data))
                DiamondTankCatalogPanel.CompletePurchase(goods, true, null);
            else if (DiamondTankPurchaseState.Purchased(goods))
                DiamondTankCatalogPanel.CompletePurchase(goods, false, "已购买，战车待同步，请重登后重新打开图鉴。");
            else
                DiamondTankCatalogPanel.CompletePurchase(goods, false, Unconfirmed);
        }
    }
}
