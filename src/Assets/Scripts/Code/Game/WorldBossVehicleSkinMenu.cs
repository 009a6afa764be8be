/*
 * Runs a text-menu flow for viewing, equipping, unequipping, unlocking and merging vehicle skins,
 * using AsidePanel and ChoicePanel screens and a WorldBossSkinWarehouse view. Only one instance is
 * active at a time: Open closes any previous one, and Live ties the menu to the service and
 * account captured when it was built. Every server change stores its parameters with a fresh GUID
 * in the pending fields. Those fields are kept until the server answers or raises a positive error
 * code, so Retry can resend the same id. busy blocks new actions, and Close refuses while a
 * request is in flight and the menu is still live.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine.Events;

namespace TorsaVia.WorldBoss
{
    public sealed class WorldBossVehicleSkinMenu
    {
        /// <summary>
        /// The one open menu; CheckSession closes it once it stops being Live.
        /// </summary>
        private static WorldBossVehicleSkinMenu active;
        private readonly WorldBossOnlineServices service;
        private readonly long account;
        private readonly UnityAction returned;
        private WorldBossSkinWarehouse warehouse;
        private int warehousePage;
        private string family = "";
        private string mergeMessage;
        private bool closed, busy;
        /// <summary>
        /// Describe the last request sent; a non-null pendingId means no answer has been confirmed
        /// yet, and every resend reuses these values unchanged.
        /// </summary>
        private string pendingAction, pendingSkin, pendingTank, pendingMaterial, pendingId;
        private string pendingMergePolicyVersion;

        internal static void CheckSession()
        {
            if (active != null && !active.Live)
                active.Close();
        }

        private WorldBossVehicleSkinMenu(UnityAction done)
        {
            returned = done; service = WorldBossOnlineServices.Current; account = NetSession.AccountId;
        }

        public static void Open(UnityAction done)
        {
            active?.Close();
            active = new WorldBossVehicleSkinMenu(done);
            active.Load();
        }

        /// <summary>
        /// False after Close, or once the current service or account differs from those captured in
        /// the constructor.
        /// </summary>
        private bool Live { get { return !closed && service != null && service.Live && service == WorldBossOnlineServices.Current && account == NetSession.AccountId; } }
        private WbVehicleSkins State { get { return service.VehicleSkins; } }

        private void Show(string text, List<ChoiceItem> choices)
        {
            if (!Live) return;
            if (warehouse != null) warehouse.Hide();
            MenuPanel.GetInstance().activeUI = null;
            GameManager manager = GameManager.GetInstance();
            if (manager != null) manager.isPause = true;
            AsidePanel.GetInstance().OpenImmediate(text);
            ChoicePanel.GetInstance().Open(choices, 0);
        }

        private void Info(string text, UnityAction next = null)
        {
            Show(text, new List<ChoiceItem>
            {
                new ChoiceItem("返回", next ?? (UnityAction)(() => Main()))
            });
        }

        private async void Load()
        {
            if (!Live) { Close(); return; }
            busy = true;
            Show("正在读取战车皮肤…", new List<ChoiceItem>());
            try
            {
                await service.RefreshVehicleSkins();
                if (!Live) return;
                // Cleared before Main because Copies passes busy to the warehouse view.
                busy = false;
                Main();
            }
            catch (Exception exception)
            {
                // A failed load offers only a choice that closes the menu; if the menu is no
                // longer live, nothing is shown.
                if (Live) Info(exception.GetBaseException().Message, Close);
            }
            finally { busy = false; }
        }

        private void Main()
        {
            Copies(family, warehousePage);
        }

        private void Copies(string selectedFamily, int page)
        {
            if (!Live) { Close(); return; }
            // Remembered so that Main and later redraws return to this family and page.
            family = selectedFamily; warehousePage = page;
            ChoicePanel.GetInstance().Close(); AsidePanel.GetInstance().Close();
            MenuPanel.GetInstance().activeUI = null;
            GameManager manager = GameManager.GetInstance();
            if (manager != null) manager.isPause = true;
            if (warehouse == null) warehouse = new WorldBossSkinWarehouse(account, () => Live, Close);
            // Changing family or page clears the merge message. Detail, the trial change,
            // ChooseTheme and Breakthrough are the other actions wired to the view, and the last
            // flag tells it a request is still unconfirmed.
            warehouse.Show(State, family, page, (f, p) => { mergeMessage = null; Copies(f, p); },
                Detail, () => Change("trial", "", "", "", Main), ChooseTheme, Breakthrough,
                busy, mergeMessage, pendingId != null);
            warehousePage = warehouse.Page;
        }

        private void ChooseTheme()
        {
            // Owning any "no6" skin skips the unlock offer and keeps the player on that family's
            // page.
            if ((State.skins ?? new WbVehicleSkin[0]).Any(x => x.family == "no6"))
            {
                Info("已拥有" + WorldBossVehicleSkins.SkinName("no6") + "皮肤，奖励资格继续保留。", () => Copies("no6", 0));
                return;
            }
            string text = "解锁" + WorldBossVehicleSkins.SkinName("no6") + "皮肤。";
            Show(text, new List<ChoiceItem>
            {
                new ChoiceItem("解锁", () => Change("choice", "wb_effect_electric", "", "", () => Copies("no6", 0))),
                new ChoiceItem("返回", () => Copies("no6", 0))
            });
        }

        private void Detail(WbVehicleSkin skin)
        {
            List<ChoiceItem> choices = new List<ChoiceItem>
            {
                new ChoiceItem("装备", () => Tanks(skin))
            };
            if (!string.IsNullOrEmpty(skin.tankId))
                choices.Add(new ChoiceItem("卸下", () => Change("unequip", skin.id, "", "", () => Copies(skin.family, 0))));
            // Merging is offered only for families that CanMerge accepts and only below 7 stars.
            if (WorldBossVehicleSkins.CanMerge(skin.family) && skin.star < 7)
                choices.Add(new ChoiceItem("合成升星", () => Merge(skin)));
            choices.Add(new ChoiceItem(WorldBossSkinWarehouse.IsPinned(account, skin.id) ? "取消置顶" : "置顶",
                () => { WorldBossSkinWarehouse.TogglePin(account, skin.id); Detail(skin); }));
            choices.Add(new ChoiceItem("返回", Main));
            ChoicePanel.GetInstance().Close(); AsidePanel.GetInstance().Close();
            MenuPanel.GetInstance().activeUI = null;
            if (warehouse == null) warehouse = new WorldBossSkinWarehouse(account, () => Live, Close);
            warehouse.ShowDetail(skin, choices);
        }

        private void Tanks(WbVehicleSkin skin)
        {
            List<ChoiceItem> choices = new List<ChoiceItem>();
            // Offers only tanks of the skin's own family; a null State or tank list gives no
            // choices and the "not owned" text.
            foreach (WbVehicleTank t in (State?.tanks ?? new WbVehicleTank[0]).Where(x => x.family == skin.family))
                choices.Add(new ChoiceItem(WorldBossVehicleSkins.Name(t.family), () =>
                    Change("equip", skin.id, t.tankId, "", () => Copies(skin.family, 0))));
            bool empty = choices.Count == 0;
            choices.Add(new ChoiceItem("返回", () => Detail(skin)));
            Show(empty ? "尚未拥有对应战车。" : "选择装备的战车", choices);
        }

        /// <summary>
        /// Sends nothing; it preselects the skin as the first pick in the warehouse and shows its
        /// family from page 0.
        /// </summary>
        private void Merge(WbVehicleSkin skin, int page = 0)
        {
            if (warehouse == null) return;
            warehouse.SelectFirst(skin);
            Copies(skin.family, 0);
        }

        private async void Breakthrough(WbVehicleSkin main, WbVehicleSkin material)
        {
            if (busy || !Live) return;
            // An unconfirmed non-merge request blocks merging until it is retried.
            if (pendingId != null && pendingAction != "merge")
            {
                Info("上次操作尚未确认，请先重试。", () => Retry(Main));
                return;
            }
            // With a merge already pending, the stored ids are resent under the same pendingId and
            // the main and material arguments are ignored.
            if (pendingId == null)
            {
                if (!WorldBossSkinWarehouse.ValidPair(main, material)) return;
                pendingMergePolicyVersion = warehouse.MergePolicyVersion;
                pendingAction = "merge"; pendingSkin = main.id; pendingMaterial = material.id;
                pendingTank = ""; pendingId = Guid.NewGuid().ToString("N");
            }
            // Redraws with busy set before awaiting, so the view shows the in-flight state.
            busy = true; mergeMessage = null; Copies(family, warehousePage);
            try
            {
                WbVehicleSkins response = await service.ChangeVehicleSkin(pendingAction, pendingId,
                    pendingSkin, pendingTank, pendingMaterial, pendingMergePolicyVersion);
                // Cleared before the Live check so a confirmed merge is not resent even if the
                // menu closed meanwhile.
                pendingId = null; busy = false;
                if (!Live) return;
                if (response.merge == null)
                {
                    warehouse.ClearSelection();
                    mergeMessage = "结果已确认，请检查皮肤星级";
                    Copies(family, warehousePage);
                    return;
                }
                warehouse.Result(response.merge, () => { mergeMessage = null; Copies(family, warehousePage); });
            }
            catch (Exception exception)
            {
                WbException ambiguous = exception as WbException;
                // Code 1593 drops the pending merge and reloads the skin list before the general
                // handling below; if the reload fails, the player is offered Load instead.
                if (ambiguous != null && ambiguous.Code == 1593)
                {
                    pendingId = null; if (warehouse != null) warehouse.ClearSelection();
                    try { await service.RefreshVehicleSkins(); }
                    catch (Exception refreshException)
                    {
                        busy = false;
                        if (Live) Info(refreshException.GetBaseException().Message, Load);
                        return;
                    }
                }
                busy = false;
                WbException definitive = exception as WbException;
                // A positive WbException code ends the request; any other error keeps pendingId,
                // and the message asks the player to confirm again with the same id.
                if (definitive != null && definitive.Code > 0) { pendingId = null; if (warehouse != null) warehouse.ClearSelection(); }
                if (Live) { mergeMessage = pendingId == null ? exception.GetBaseException().Message : "确认超时，请重试确认"; Copies(family, warehousePage); }
            }
        }

        private async void Change(string action, string skin, string tank, string material, UnityAction next)
        {
            if (busy || !Live) return;
            if (pendingId != null) { Info("上次操作尚未确认，请先重试。", () => Retry(next)); return; }
            // Non-merge actions send an empty merge policy version.
            pendingMergePolicyVersion = "";
            pendingAction = action; pendingSkin = skin; pendingTank = tank;
            pendingMaterial = material; pendingId = Guid.NewGuid().ToString("N");
            await Send(next);
        }

        private async void Retry(UnityAction next) { if (!busy && Live) await Send(next); }

        /// <summary>
        /// On success the pending request is cleared and the server message is shown. On failure
        /// the player can resend the same id or close; busy is cleared in finally whichever way the
        /// request ends.
        /// </summary>
        private async Task Send(UnityAction next)
        {
            busy = true; Show("正在确认…", new List<ChoiceItem>());
            try
            {
                WbVehicleSkins response = await service.ChangeVehicleSkin(pendingAction,
                    pendingId, pendingSkin, pendingTank, pendingMaterial,
                    pendingMergePolicyVersion);
                pendingId = null;
                if (Live) Info(response.message, next);
            }
            catch (Exception exception)
            {
                WbException definitive = exception as WbException;
                if (definitive != null && definitive.Code > 0) pendingId = null;
                if (Live) Show(exception.GetBaseException().Message, new List<ChoiceItem>
                {
                    new ChoiceItem("重试", () => Retry(next)), new ChoiceItem("返回", Close)
                });
            }
            finally { busy = false; }
        }

        private void Close()
        {
            // Ignored while a request is in flight unless the session has already changed, so an
            // answer is never left without a screen.
            if (closed || (busy && Live)) return;
            closed = true;
            if (active == this) active = null;
            if (warehouse != null) { warehouse.Dispose(); warehouse = null; }
            ChoicePanel.GetInstance().Close();
            AsidePanel.GetInstance().Close();
            // After a session change the panels close, but neither the return callback nor the
            // unpause runs.
            if (account != NetSession.AccountId || service != WorldBossOnlineServices.Current) return;
            // A return callback takes over from unpausing; without one the game unpauses only if
            // BattleSceneBusy reports false.
            if (returned != null) { returned(); return; }
            GameManager manager = GameManager.GetInstance();
            if (manager != null && !manager.BattleSceneBusy()) manager.isPause = false;
        }
    }
}
