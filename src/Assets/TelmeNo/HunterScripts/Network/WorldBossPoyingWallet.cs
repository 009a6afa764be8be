/*
 * Keeps the latest poying ammo balance per owner account and shows the ammo shop menu. Server
 * states pass through Accept, which rejects malformed data and ignores older revisions. Available
 * then merges those balances into a battler's physical item list as two virtual ammo items. Open
 * pauses the game and runs an async chain: Load fetches state and builds choices, Confirm asks,
 * and Change posts the purchase, exchange or refund before reloading. A shared working flag keeps
 * two requests from running at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace TorsaVia.WorldBoss {
    [Serializable]
    public sealed class WbPoyingRequest {
        public string action, itemId, battleId, reqId;
        public long ownerAccountId;
        public int count = 1;
    }

    [Serializable]
    public sealed class WbPoyingState {
        public bool ok, replay;
        public string paidItemId, residueItemId, message;
        public long ownerAccountId, revision, expiresAt, serverTime, refundUntil;
        public int paid, residue, refundable, refundDiamondPerAmmo, refundDays, consumed, refundDiamond;
    }

    public static class WorldBossPoyingWallet {
        /// <summary>
        /// Item ids for the virtual ammo; IsVirtual uses them to tell these entries apart from real
        /// inventory.
        /// </summary>
        public const string Paid = "am_wb_shadow_paid", Residue = "am_wb_shadow_residue";
        /// <summary>
        /// Keyed by owner account id and shared by all callers; AcceptBattle replaces the whole
        /// set.
        /// </summary>
        private static readonly Dictionary<long, WbPoyingState> balances = new Dictionary<long, WbPoyingState>();
        private static bool working;

        public static bool IsVirtual(string id) => id == Paid || id == Residue;

        public static void Names() {
            DataUtil.nameDataDic[Paid] = new NameXmlData(Paid, "付费破影弹");
            DataUtil.nameDataDic[Residue] = new NameXmlData(Residue, "残念破影弹");
        }

        public static void Accept(WbPoyingState state) {
            // Any failed check throws WbException(-3) and keeps the stored balance; refundable may
            // never exceed paid.
            if (state == null || !state.ok || state.ownerAccountId <= 0 || state.revision < 1L ||
                state.paid < 0 || state.residue < 0 || state.refundable < 0 || state.refundable > state.paid ||
                state.paidItemId != Paid || state.residueItemId != Residue)
                throw new WbException(-3, "破影弹余额返回异常");
            // An older revision is dropped silently, while an equal or newer one replaces the
            // stored state.
            if (balances.TryGetValue(state.ownerAccountId, out WbPoyingState old) && old.revision > state.revision) return;
            balances[state.ownerAccountId] = state;
            Names();
        }

        public static void AcceptBattle(WbPoyingState[] states) {
            // Clearing first drops owners who are not in this battle; a null entry still throws
            // through Accept.
            balances.Clear();
            foreach (WbPoyingState state in states ?? new WbPoyingState[0]) Accept(state);
        }

        public static WbPoyingState Of(long owner) => balances.TryGetValue(owner, out WbPoyingState state) ? state : null;

        public static List<ItemInstance> Available(Battler actor, IEnumerable<ItemInstance> physical) {
            // Null entries and any virtual ids already present are dropped, so the virtual entries
            // are never counted twice.
            List<ItemInstance> list = (physical ?? new ItemInstance[0]).Where(x => x != null && !IsVirtual(x.id)).ToList();
            // Outside an online world boss battle, or for an owner with no stored balance, only
            // the physical items are returned.
            if (!WorldBossBattle.Active || !SaveManager.OnlineMode || !TeamBattleClient.TryOwnerOf(actor, out long owner) ||
                !balances.TryGetValue(owner, out WbPoyingState state)) return list;
            // Residue is appended before paid, and zero balances add no entry.
            if (state.residue > 0) list.Add(new ItemInstance(Residue, state.residue, false, 0, 0));
            if (state.paid > 0) list.Add(new ItemInstance(Paid, state.paid, false, 0, 0));
            return list;
        }

        public static void Open(bool refundsOnly) {
            GameManager game = GameManager.GetInstance();
            // Load unpauses through Close; the message-only early exit in Load does not unpause.
            if (game != null) game.isPause = true;
            Load(refundsOnly);
        }

        private static void Display(string text, List<ChoiceItem> choices) {
            MenuPanel panel = MenuPanel.GetInstance();
            // Clearing the menu's active UI lets the aside and choice panels take input.
            if (panel != null) panel.activeUI = null;
            AsidePanel.GetInstance().OpenImmediate(text);
            ChoicePanel.GetInstance().Open(choices, 0);
        }

        private static void Close() {
            ChoicePanel.GetInstance().Close();
            AsidePanel.GetInstance().Close();
            GameManager game = GameManager.GetInstance();
            if (game != null) game.isPause = false;
        }

        private static async void Load(bool refund) {
            // A reentrant call while a request is in flight is ignored rather than queued.
            if (working) return;
            WorldBossOnlineServices services = WorldBossOnlineServices.Current;
            if (services == null || !services.Live) {
                WorldBossPreludeScene.Message("请连接活动服务器后查看破影弹。", null);
                return;
            }
            working = true;
            try {
                WbPoyingState state = await services.Poying("ammo-state", "", 1, "", 0L);
                // If the service went offline during the await, nothing is shown; finally still
                // clears working.
                if (!services.Live) return;
                List<ChoiceItem> choices = new List<ChoiceItem>();
                // Buy and exchange choices appear only outside refund mode, before the campaign
                // ends and once ammo is unlocked.
                if (!refund && services.Energy?.campaignEnded != true && services.Energy?.ammoUnlocked == true) {
                    foreach (int value in new[] { 1, 10, 100 }) {
                        // Each lambda captures its own copy of count, so every button keeps its
                        // own amount: 10 shots costs 10 * 3 = 30 diamonds.
                        int count = value;
                        choices.Add(new ChoiceItem("买" + count + "发：" + (count * 3) + "钻", () => Confirm("ammo-buy", Paid, count, refund)));
                    }
                    if (services.Energy?.ammoUnlocked == true) choices.Add(new ChoiceItem("残念兑换", () => SelectResidue()));
                }
                if (state.refundable > 0) {
                    choices.Add(new ChoiceItem("退1发：返3钻", () => Confirm("ammo-refund", Paid, 1, refund)));
                    // The bulk refund is capped at 999; with 1500 refundable it offers 999 (2997
                    // diamonds), and with 1 refundable only the single option appears.
                    int many = Math.Min(999, state.refundable);
                    if (many > 1) choices.Add(new ChoiceItem("退" + many + "发：返" + (many * 3) + "钻", () => Confirm("ammo-refund", Paid, many, refund)));
                }
                choices.Add(new ChoiceItem("返回", Close));
                Display("付费破影弹：" + state.paid + "发\n残念破影弹：" + state.residue + "发\n可退付费余弹：" + state.refundable + "发\n独立活动弹药，不占战车弹仓。\n付费弹在活动结束后7天内可退还，3钻/发。\n残念弹第二阶段结束清理，不可退钻。", choices);
            } catch (Exception error) {
                // The error menu offers Refresh, which reruns Load with the same refund mode.
                string text = error.GetBaseException().Message;
                Display(text, new List<ChoiceItem> { new ChoiceItem("刷新", () => Load(refund)), new ChoiceItem("返回", Close) });
            } finally {
                working = false;
            }
        }

        private static void SelectResidue() {
            // A missing or non-positive server cost falls back to 40, so 10 shots show 400.
            int cost = WorldBossOnlineServices.Current?.Energy?.ammoResidueCost ?? 40;
            if (cost <= 0) cost = 40;
            List<ChoiceItem> choices = new List<ChoiceItem>();
            foreach (int value in new[] { 1, 10, 100 }) {
                int count = value;
                choices.Add(new ChoiceItem("换" + count + "发：" + (count * cost) + "残念", () => Confirm("ammo-exchange", Residue, count, false)));
            }
            choices.Add(new ChoiceItem("返回", () => Load(false)));
            Display("残念破影弹：" + cost + "残念/发。", choices);
        }

        /// <summary>
        /// Cancel returns to Load in the same mode; only the ammo-refund prompt mentions diamonds.
        /// </summary>
        private static void Confirm(string action, string item, int count, bool refund) {
            string text = action == "ammo-refund" ? "退还付费破影弹" + count + "发，返还" + (count * 3) + "钻。" : "确认" + (action == "ammo-buy" ? "购买" : "兑换") + count + "发破影弹？";
            Display(text, new List<ChoiceItem> { new ChoiceItem("确认", () => Change(action, item, count, refund)), new ChoiceItem("取消", () => Load(refund)) });
        }

        private static async void Change(string action, string item, int count, bool refund) {
            if (working) return;
            WorldBossOnlineServices services = WorldBossOnlineServices.Current;
            if (services == null || !services.Live) return;
            working = true;
            // Closing the choices before the await removes the buttons, so the same change cannot
            // be submitted twice.
            ChoicePanel.GetInstance().Close();
            try {
                WbPoyingState result = await services.Poying(action, item, count, "", 0L);
                if (!services.Live) return;
                // Energy points are refreshed after buys and exchanges but not after refunds.
                if (action != "ammo-refund") await services.RefreshEnergyPoints();
                string text = result.message + (action == "ammo-refund" ? "\n返还钻石：" + result.refundDiamond : "");
                Display(text, new List<ChoiceItem> { new ChoiceItem("返回", () => Load(refund)) });
            } catch (Exception error) {
                // After a failure the option reloads state rather than resending the change,
                // because the server may already have applied it.
                string text = error.GetBaseException().Message;
                Display(text, new List<ChoiceItem> { new ChoiceItem("刷新确认", () => Load(refund)), new ChoiceItem("返回", Close) });
            } finally {
                working = false;
            }
        }
    }
}
